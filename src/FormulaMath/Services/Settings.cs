/*
 * Holds the add-in's user settings in one lazily created instance, loads them during construction
 * and writes them back as a single XML string under the current user's registry key whenever a
 * setter calls Save. Construction runs SetDefaultValues and then LoadSettings with
 * BusyLoadingSettings raised, so every Save triggered by a setter returns early until loading
 * ends. Loading tries the registry value first, then a settings file, and otherwise parses an
 * empty settings element, which seeds the default number formats and display templates. Form sizes
 * and feature flags travel inside that XML as packed strings that Save builds and the loaders
 * split apart. Many backing fields are static, so their values belong to the type rather than to
 * one instance.
 */
using JalbeVex.Common;
using JalbeVex.CommonForExcelAddins.Globalization.Enums;
using JalbeVex.CommonForExcelAddins.Services;
using FormulaMath.Models.Enums;
using FormulaMath.Models.MathView;
using FormulaMath.Models.MathView.Enums;
using FormulaMath.Ribbon;
using Extensions;
using FormulaEvaluation;
using Translations;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using static JalbeVex.Common.Services.Enums.SettingsEnums;

namespace FormulaMath.Services
{
	internal sealed partial class Settings : ISettingsProvider, ILoggingSettings
	{
		#region None Singleton versions of these classes
		/// <summary>
		/// Named NumberFormat rather than FormatRule to avoid conflict with JalbeVex.CommonForExcelAddins.Models.FormatRule
		/// </summary>
		internal sealed class NumberFormat
		{
			/// <summary>
			/// Holds one number format text. Loading compares entries by this text to skip
			/// duplicates, and Save writes it as the format attribute of a NumberFormat element.
			/// </summary>
			public string Format;
			public NumberFormat(string format)
			{
				Format = format;
			}
		}
		#endregion

		#region static fields
		/// <summary>
		/// Written as the prefix before the '|' in FormSettingsCSV, so a stored value begins with
		/// "1|". The FormSettings getter parses this prefix as an integer and requires exactly one
		/// '|'.
		/// </summary>
		private const int FORMSETTINGSCSV_VERSION = 1;

		/// <summary>
		/// Per-instance list, created empty on the first read of NumberFormats. Its setter does not
		/// call Save, so edits to the list reach storage only when some later Save runs.
		/// </summary>
		private List<NumberFormat> _NumberFormats;         
		/// <summary>
		/// Starts from the Math cutover default of 1, because DefaultValues has no separate
		/// word-writer cutover; the loader falls back to that same default.
		/// </summary>
		private static double _WordWriter_DecimalPlaces_Cutover = DefaultValues.Math_DecimalPlaces_Cutover;		
		/// <summary>
		/// Static, like most fields in this block, so these values belong to the type rather than
		/// to any one Settings object.
		/// </summary>
		private static bool _Track_ArrowsEnabled = DefaultValues.Track_ArrowsEnabled;
		private static Color _Track_ArrowsColor = DefaultValues.Track_ArrowsColor;
		private static int _Track_ArrowsWidth = DefaultValues.Track_ArrowsWidth;
		private static bool _Track_CellBorderEnabled = DefaultValues.Track_CellBorderEnabled;
		private static Color _Track_CellBorderColor = DefaultValues.Track_CellBorderColor;
		private static int _Track_CellBorderWidth = DefaultValues.Track_CellBorderWidth;
		private static bool _Track_RowsColumnsEnabled = DefaultValues.Track_RowsColumnsEnabled;
		private static Color _Track_RowsColumnsColor = DefaultValues.Track_RowsColumnsColor;
		private static bool _TrackSelectedRange = DefaultValues.TrackSelectedRange;		
		private static bool _MathViewer_InsertLiveEquations = DefaultValues.MathViewer_InsertLiveEquations;
		private static int  _MathViewer_MaxFormulas = DefaultValues.MathViewer_MaxFormulas;
		private static bool _MathViewer_TrackActiveCell = DefaultValues.MathViewer_TrackActiveCell;
		private static bool _LiveEquations_PauseAutoUpdates = DefaultValues.LiveEquations_PauseAutoUpdates;
		private static double _Math_DecimalPlaces_Cutover = DefaultValues.Math_DecimalPlaces_Cutover;
		private static int _Math_DecimalPlaces_DecimalPlacesForSmallNumbers = DefaultValues.Math_DecimalPlaces_DecimalPlacesForSmallNumbers;
		private static int _Math_DecimalPlaces_DecimalPlacesForLargeNumbers = DefaultValues.Math_DecimalPlaces_DecimalPlacesForLargeNumbers;
		private static string _FormSettingsCSV = DefaultValues.FormSettingsCSV;
		/// <summary>
		/// Null means the form list has not been parsed yet. The FormSettings getter fills it once
		/// from FormSettingsCSV, and later reads return the same list.
		/// </summary>
		private static List<FormSettings> _FormSettings = null;
		private static MathViewInsertLocations _MathViewInsertLocation = DefaultValues.MathViewInsertLocation;
		/// <summary>
		/// Replaced in SetDefaultValues by DefaultValues.FeatureFlags, which holds one false entry
		/// per FeatureFlagNames member.
		/// </summary>
		private static Dictionary<FeatureFlagNames, bool> _FeatureFlags = new Dictionary<FeatureFlagNames, bool>();

		/// <summary>
		/// Sets all settings to their default value. Purpose of setting defaults this way instead of straigh assignment is that setters will handle validation and other logic.
		/// </summary>
		private void SetDefaultValues()
		{
			// Each Save triggered here returns at once, because InitSettings raises
			// BusyLoadingSettings before calling this method. Setters that compare first, such as
			// the column-character ones, skip values that equal their field initializers.
			ShortcutKeys_ShowSheetViewer = DefaultValues.ShortcutKeys_ShowSheetViewer;
			ShortcutKeys_ConvertCellText = DefaultValues.ShortcutKeys_ConvertCellText;
			IsNewSheetButtonFirst = DefaultValues.IsNewSheetButtonFirst;
			LastUpdateCheck = DefaultValues.LastUpdateCheck;
			UpdateCheckUrl = DefaultValues.UpdateCheckUrl;
			LastExpiredLicenseAlert = DefaultValues.LastExpiredLicenseAlert;
			LicenseAcceptVersion = DefaultValues.LicenseAcceptVersion;
			EnableLogging = DefaultValues.EnableLogging;
			MathViewerFontSize = DefaultValues.MathViewerFontSize;
			CopyMathEquationAsImage = DefaultValues.CopyMathEquationAsImage;
			TextTransformGroupingCharacters = DefaultValues.TextTransformGroupingCharacters;
			ColumnCharComment = DefaultValues.ColumnCharComment;
			ColumnCharDescription = DefaultValues.ColumnCharDescription;
			ColumnCharName = DefaultValues.ColumnCharName;
			ColumnCharRef = DefaultValues.ColumnCharRef;
			ColumnCharFormula = DefaultValues.ColumnCharFormula;
			ColumnCharUnit = DefaultValues.ColumnCharUnit;
			ColumnCharSection = DefaultValues.ColumnCharSection;
			ColumnCharTopic = DefaultValues.ColumnCharTopic;
			FieldRuleForComment = DefaultValues.FieldRuleForComment;
			FieldRuleForRef = DefaultValues.FieldRuleForRef;
			PrefixForComment = DefaultValues.PrefixForComment;
			PrefixForRef = DefaultValues.PrefixForRef;
			WordWriter_DecimalPlaces_Small = DefaultValues.WordWriter_DecimalPlaces_Small;
			WordWriter_DecimalPlaces_Large = DefaultValues.WordWriter_DecimalPlaces_Large;
			WordWriter_AutoConvertGreekLetters = DefaultValues.WordWriter_AutoConvertGreekLetters;
			WordWriter_ShowFormulaWithValues = DefaultValues.WordWriter_ShowFormulaWithValues;
			WordWriter_ShowCellAddresses = DefaultValues.WordWriter_ShowCellAddresses;
			WordWriter_MakeUpdatable = DefaultValues.WordWriter_MakeUpdatable;
			WordWriter_AutoConvertSubSuperScripts = DefaultValues.WordWriter_AutoConvertSubSuperScripts;
			Math_MultiplicationSymbol = DefaultValues.Math_MultiplicationSymbol;
			// Assigned to the field directly because EquationDisplayTemplates exposes only a
			// read-only view and has no setter.
			_EquationDisplayTemplates = DefaultValues.EquationDisplayTemplates;
			EquationFontSizeWhenCopy = DefaultValues.EquationFontSizeWhenCopy;
			Track_ArrowsEnabled = DefaultValues.Track_ArrowsEnabled;
			Track_ArrowsColor = DefaultValues.Track_ArrowsColor;
			Track_ArrowsWidth = DefaultValues.Track_ArrowsWidth;
			Track_CellBorderEnabled = DefaultValues.Track_CellBorderEnabled;
			Track_CellBorderColor = DefaultValues.Track_CellBorderColor;
			Track_CellBorderWidth = DefaultValues.Track_CellBorderWidth;
			Track_RowsColumnsEnabled = DefaultValues.Track_RowsColumnsEnabled;
			Track_RowsColumnsColor = DefaultValues.Track_RowsColumnsColor;
			TrackSelectedRange = DefaultValues.TrackSelectedRange;
			MathViewer_InsertLiveEquations = DefaultValues.MathViewer_InsertLiveEquations;
			MathViewer_MaxFormulas = DefaultValues.MathViewer_MaxFormulas;
			MathViewer_TrackActiveCell = DefaultValues.MathViewer_TrackActiveCell;
			LiveEquations_PauseAutoUpdates = DefaultValues.LiveEquations_PauseAutoUpdates;
			Math_DecimalPlaces_Cutover = DefaultValues.Math_DecimalPlaces_Cutover;
			Math_DecimalPlaces_DecimalPlacesForSmallNumbers = DefaultValues.Math_DecimalPlaces_DecimalPlacesForSmallNumbers;
			Math_DecimalPlaces_DecimalPlacesForLargeNumbers = DefaultValues.Math_DecimalPlaces_DecimalPlacesForLargeNumbers;
			MathViewInsertLocation = DefaultValues.MathViewInsertLocation;
			// Goes through the FeatureFlags setter, which saves without comparing; that Save also
			// returns early while loading.
			FeatureFlags = DefaultValues.FeatureFlags;
		}

		/// <summary>
		/// The setter swaps the whole dictionary and saves. FeatureFlagsEnabledCSV and the
		/// feature-flag loader instead write single entries through the dictionary indexer, which
		/// does not call Save.
		/// </summary>
		public Dictionary<FeatureFlagNames, bool> FeatureFlags
		{
			get { return _FeatureFlags; }
			set
			{
				_FeatureFlags = value;
				Save();
			}
		}
		/// <summary>
		/// Private and without Save. The three Math decimal-place values change together through
		/// Math_DecimalPlaceRules, which compares all of them and saves once.
		/// </summary>
		private double Math_DecimalPlaces_Cutover
		{
			get { return _Math_DecimalPlaces_Cutover; }
			set
			{
				if (_Math_DecimalPlaces_Cutover != value)
				{
					_Math_DecimalPlaces_Cutover = value;
				}
			}
		}
		private int Math_DecimalPlaces_DecimalPlacesForSmallNumbers
		{
			get { return _Math_DecimalPlaces_DecimalPlacesForSmallNumbers; }
			set
			{
				if (_Math_DecimalPlaces_DecimalPlacesForSmallNumbers != value)
				{
					_Math_DecimalPlaces_DecimalPlacesForSmallNumbers = value;
				}
			}
		}
		/// <summary>
		/// Compares before saving, so assigning the current location writes nothing. The loader
		/// reads this value with GetEnumSetting and falls back to CellToRight.
		/// </summary>
		public MathViewInsertLocations MathViewInsertLocation
		{
			get { return _MathViewInsertLocation; }
			set
			{
				if (_MathViewInsertLocation != value)
				{
					_MathViewInsertLocation = value;
					Save();
				}
			}
		}
		private int Math_DecimalPlaces_DecimalPlacesForLargeNumbers
		{
			get { return _Math_DecimalPlaces_DecimalPlacesForLargeNumbers; }
			set
			{
				if (_Math_DecimalPlaces_DecimalPlacesForLargeNumbers != value)
				{
					_Math_DecimalPlaces_DecimalPlacesForLargeNumbers = value;
				}
			}
		}
		public bool LiveEquations_PauseAutoUpdates
		{
			get { return _LiveEquations_PauseAutoUpdates; }
			set
			{
				if (_LiveEquations_PauseAutoUpdates != value)
				{
					_LiveEquations_PauseAutoUpdates = value;
					Save();
				}
			}
		}
		public bool MathViewer_TrackActiveCell
		{
			get { return _MathViewer_TrackActiveCell; }
			set
			{
				if (_MathViewer_TrackActiveCell != value)
				{
					_MathViewer_TrackActiveCell = value;
					Save();
				}
			}
		}
		/// <summary>
		/// Stored and loaded as an int with a default of 3. No range check is applied here, so zero
		/// or negative values are kept and saved as given.
		/// </summary>
		public int MathViewer_MaxFormulas
		{
			get { return _MathViewer_MaxFormulas; }
			set
			{
				if (_MathViewer_MaxFormulas != value)
				{
					_MathViewer_MaxFormulas = value;
					Save();
				}
			}
		}
		public bool Track_RowsColumnsEnabled
		{
			get { return _Track_RowsColumnsEnabled; }
			set
			{
				if (_Track_RowsColumnsEnabled != value)
				{
					_Track_RowsColumnsEnabled = value;
					Save();
				}
			}
		}
		/// <summary>
		/// System.Drawing.Color equality compares the name and known-color state as well as the
		/// ARGB channels. A named color and an ARGB color with the same channels therefore count as
		/// different and cause a save.
		/// </summary>
		public Color Track_RowsColumnsColor
		{
			get { return _Track_RowsColumnsColor; }
			set
			{
				if (_Track_RowsColumnsColor != value)
				{
					_Track_RowsColumnsColor = value;
					Save();
				}
			}
		}
		public bool Track_CellBorderEnabled
		{
			get { return _Track_CellBorderEnabled; }
			set
			{
				if (_Track_CellBorderEnabled != value)
				{
					_Track_CellBorderEnabled = value;
					Save();
				}
			}
		}
		public Color Track_CellBorderColor
		{
			get { return _Track_CellBorderColor; }
			set
			{
				if (_Track_CellBorderColor != value)
				{
					_Track_CellBorderColor = value;
					Save();
				}
			}
		}
		public int Track_CellBorderWidth
		{
			get { return _Track_CellBorderWidth; }
			set
			{
				if (_Track_CellBorderWidth != value)
				{
					_Track_CellBorderWidth = value;
					Save();
				}
			}
		}
		public bool Track_ArrowsEnabled
		{
			get { return _Track_ArrowsEnabled; }
			set
			{
				if (_Track_ArrowsEnabled != value)
				{
					_Track_ArrowsEnabled = value;
					Save();
				}
			}
		}
		/// <summary>
		/// The default is Color.FromArgb(180, Color.Red): red's channels with an alpha of 180 out
		/// of 255, a partly transparent red.
		/// </summary>
		public Color Track_ArrowsColor
		{
			get { return _Track_ArrowsColor; }
			set
			{
				if (_Track_ArrowsColor != value)
				{
					_Track_ArrowsColor = value;
					Save();
				}
			}
		}
		public int Track_ArrowsWidth
		{
			get { return _Track_ArrowsWidth; }
			set
			{
				if (_Track_ArrowsWidth != value)
				{
					_Track_ArrowsWidth = value;
					Save();
				}
			}
		}
		/// <summary>
		/// The loader always assigns false to this property, whatever the stored value, while Save
		/// still writes it. A stored true therefore does not carry into the next load.
		/// </summary>
		public  bool TrackSelectedRange
		{
			get { return _TrackSelectedRange; }
			set
			{
				if (_TrackSelectedRange != value)
				{
					_TrackSelectedRange = value;
					Save();
				}
			}
		}		
		public bool MathViewer_InsertLiveEquations
		{
			get { return _MathViewer_InsertLiveEquations; }
			set
			{
				if (_MathViewer_InsertLiveEquations != value)
				{
					_MathViewer_InsertLiveEquations = value;
					Save();
				}
			}
		}

		/// <summary>
		/// Font Size for Equations when copied 
		/// </summary>
		public double EquationFontSizeWhenCopy
		{
			get { return _EquationFontSizeWhenCopy; }
			set
			{
				if (_EquationFontSizeWhenCopy != value)
				{
					_EquationFontSizeWhenCopy = value;
					Save();
				}
			}
		}

		/// <summary>
		/// Appends without checking for an equal template, so adding the same template twice stores
		/// two entries, and Save writes each one as its own Template element.
		/// </summary>
		public void EquationDisplayTemplates_Add(DisplayTemplate template)
		{
			_EquationDisplayTemplates.Add(template);
			Save();
		}
		/// <summary>
		/// List.Remove drops only the first entry equal to the argument and does nothing if none
		/// matches, but Save runs either way.
		/// </summary>
		public void EquationDisplayTemplates_Remove(DisplayTemplate template)
		{
			_EquationDisplayTemplates.Remove(template);
			Save();
		}

		public ReadOnlyCollection<DisplayTemplate> EquationDisplayTemplates
		{
			get
			{
				return _EquationDisplayTemplates.AsReadOnly();              // better than returning the list directly, but could also make it readonly when here loading; helps to avoid programming error of setting individual propoerites (like many we do in these classes)
			}
		}
		/// <summary>
		/// Saves on every assignment, even when the symbol is unchanged. The loader reads it by
		/// enum name with a default of x, and Enum.Parse throws on a name that is not a member.
		/// </summary>
		public MultiplicationSymbols Math_MultiplicationSymbol
		{
			get { return _Math_MultiplicationSymbol; }
			set
			{
				_Math_MultiplicationSymbol = value;
				Save();
			}
		}
		public JalbeVex.Common.Utility.DecimalPlaceRules Math_DecimalPlaceRules
		{
			get
			{
				return new JalbeVex.Common.Utility.DecimalPlaceRules(Math_DecimalPlaces_Cutover, Math_DecimalPlaces_DecimalPlacesForSmallNumbers, Math_DecimalPlaces_DecimalPlacesForLargeNumbers);       // logic within constructor								
			}
			// Compares each of the three parts and saves at most once. With a stored cutover of 1,
			// 4 small-number places and 2 large-number places, assigning (1, 3, 2) changes only
			// the small-number places and produces one Save.
			set
			{
				bool shouldSave = false;
				if (value.Cutover != Math_DecimalPlaces_Cutover)
				{
					shouldSave = true;
					Math_DecimalPlaces_Cutover = value.Cutover;
				}
				if (value.DecimalPlacesForSmallNumbers != Math_DecimalPlaces_DecimalPlacesForSmallNumbers)
				{
					shouldSave = true;
					Math_DecimalPlaces_DecimalPlacesForSmallNumbers = value.DecimalPlacesForSmallNumbers;
				}
				if (value.DecimalPlacesForLargeNumbers != Math_DecimalPlaces_DecimalPlacesForLargeNumbers)
				{
					shouldSave = true;
					Math_DecimalPlaces_DecimalPlacesForLargeNumbers = value.DecimalPlacesForLargeNumbers;
				}
				if (shouldSave)
					Save();
			}
		}
		public JalbeVex.Common.Utility.DecimalPlaceRules WordWriter_DecimalPlaceRules
		{
			get
			{
				return new JalbeVex.Common.Utility.DecimalPlaceRules(WordWriter_DecimalPlaces_Cutover, WordWriter_DecimalPlaces_Small, WordWriter_DecimalPlaces_Large);       // logic within constructor								
			}
			// Unlike the Math version, the Small and Large setters save on their own, so a change
			// to both of them plus the final check can write three times. The Cutover setter does
			// not save.
			set
			{
				bool shouldSave = false;
				if (value.Cutover != WordWriter_DecimalPlaces_Cutover)
				{
					shouldSave = true;
					WordWriter_DecimalPlaces_Cutover = value.Cutover;
				}
				if (value.DecimalPlacesForSmallNumbers != WordWriter_DecimalPlaces_Small)
				{
					shouldSave = true;
					WordWriter_DecimalPlaces_Small = value.DecimalPlacesForSmallNumbers;
				}
				if (value.DecimalPlacesForLargeNumbers != WordWriter_DecimalPlaces_Large)
				{
					shouldSave = true;
					WordWriter_DecimalPlaces_Large = value.DecimalPlacesForLargeNumbers;
				}
				if (shouldSave)
					Save();
			}
		}
		/// <summary>
		/// Private and without Save. It is written only through WordWriter_DecimalPlaceRules or by
		/// the loader, whose default for it is the Math cutover of 1.
		/// </summary>
		private double WordWriter_DecimalPlaces_Cutover
		{
			get { return _WordWriter_DecimalPlaces_Cutover; }
			set
			{
				if (_WordWriter_DecimalPlaces_Cutover != value)
				{
					_WordWriter_DecimalPlaces_Cutover = value;
				}
			}
		}
		public bool WordWriter_ShowFormulaWithValues
		{
			get { return _WordWriter_ShowFormulaWithValues; }
			set
			{
				if (_WordWriter_ShowFormulaWithValues != value)
				{
					_WordWriter_ShowFormulaWithValues = value;
					Save();
				}
			}
		}
		public bool WordWriter_ShowCellAddresses
		{
			get { return _WordWriter_ShowCellAddresses; }
			set
			{
				if (_WordWriter_ShowCellAddresses != value)
				{
					_WordWriter_ShowCellAddresses = value;
					Save();
				}
			}
		}

		public bool WordWriter_AutoConvertGreekLetters
		{
			get { return _WordWriter_AutoConvertGreekLetters; }
			set
			{
				if (_WordWriter_AutoConvertGreekLetters != value)
				{
					_WordWriter_AutoConvertGreekLetters = value;
					Save();
				}
			}
		}
		public bool WordWriter_AutoConvertSubSuperScripts
		{
			get { return _WordWriter_AutoConvertSubSuperScripts; }
			set
			{
				if (_WordWriter_AutoConvertSubSuperScripts != value)
				{
					_WordWriter_AutoConvertSubSuperScripts = value;
					Save();
				}
			}
		}

		/// <summary>
		/// Saves on change even though it is private, so both the loader (where Save returns early)
		/// and WordWriter_DecimalPlaceRules reach storage through here.
		/// </summary>
		private int WordWriter_DecimalPlaces_Small
		{
			get { return _WordWriter_DecimalPlaces_Small; }
			set
			{
				if (_WordWriter_DecimalPlaces_Small != value)
				{
					_WordWriter_DecimalPlaces_Small = value;
					Save();
				}
			}
		}

		private int WordWriter_DecimalPlaces_Large
		{
			get { return _WordWriter_DecimalPlaces_Large; }
			set
			{
				if (_WordWriter_DecimalPlaces_Large != value)
				{
					_WordWriter_DecimalPlaces_Large = value;
					Save();
				}
			}
		}
		public bool WordWriter_MakeUpdatable
		{
			get { return _WordWriter_MakeUpdatable; }
			set
			{
				if (_WordWriter_MakeUpdatable != value)
				{
					_WordWriter_MakeUpdatable = value;
					Save();
				}
			}
		}

		/// <summary>
		/// String inequality here is ordinal and case-sensitive, so a change in letter case alone
		/// still counts as new and saves.
		/// </summary>
		internal string PrefixForRef
		{
			get { return _PrefixForRef; }
			set
			{
				if (_PrefixForRef != value)
				{
					_PrefixForRef = value;
					Save();
				}
			}
		}
		internal string PrefixForComment
		{
			get { return _PrefixForComment; }
			set
			{
				if (_PrefixForComment != value)
				{
					_PrefixForComment = value;
					Save();
				}
			}
		}
		/// <summary>
		/// Loaded by enum name through Enum.Parse with a default of None. A stored name that is not
		/// a FieldRules member throws, and the loader wraps that error together with the XML text.
		/// </summary>
		internal FieldRules FieldRuleForComment
		{
			get { return _FieldRuleForComment; }
			set
			{
				if (_FieldRuleForComment != value)
				{
					_FieldRuleForComment = value;
					Save();
				}
			}
		}
		internal FieldRules FieldRuleForRef
		{
			get { return _FieldRuleForRef; }
			set
			{
				if (_FieldRuleForRef != value)
				{
					_FieldRuleForRef = value;
					Save();
				}
			}
		}
		/// <summary>
		/// Defaults to an empty string. The loader reads it as plain text, and no format check is
		/// applied on assignment.
		/// </summary>
		internal string ColumnCharComment
		{
			get { return _ColumnCharComment; }
			set
			{
				if (_ColumnCharComment != value)
				{
					_ColumnCharComment = value;
					Save();
				}
			}
		}
		internal string ColumnCharDescription
		{
			get { return _ColumnCharDescription; }
			set
			{
				if (_ColumnCharDescription != value)
				{
					_ColumnCharDescription = value;
					Save();
				}
			}
		}
		internal string ColumnCharName
		{
			get { return _ColumnCharName; }
			set
			{
				if (_ColumnCharName != value)
				{
					_ColumnCharName = value;
					Save();
				}
			}
		}
		internal string ColumnCharRef
		{
			get { return _ColumnCharRef; }
			set
			{
				if (_ColumnCharRef != value)
				{
					_ColumnCharRef = value;
					Save();
				}
			}
		}
		internal string ColumnCharFormula
		{
			get { return _ColumnCharFormula; }
			set
			{
				if (_ColumnCharFormula != value)
				{
					_ColumnCharFormula = value;
					Save();
				}
			}
		}
		internal string ColumnCharUnit
		{
			get { return _ColumnCharUnit; }
			set
			{
				if (_ColumnCharUnit != value)
				{
					_ColumnCharUnit = value;
					Save();
				}
			}
		}
		internal string ColumnCharSection
		{
			get { return _ColumnCharSection; }
			set
			{
				if (_ColumnCharSection != value)
				{
					_ColumnCharSection = value;
					Save();
				}
			}
		}
		internal string ColumnCharTopic
		{
			get { return _ColumnCharTopic; }
			set
			{
				if (_ColumnCharTopic != value)
				{
					_ColumnCharTopic = value;
					Save();
				}
			}
		}


		/// <summary>
		/// Creates the list on first read, so callers never see null. The loader's duplicate check
		/// and its seeding both go through this getter.
		/// </summary>
		internal List<NumberFormat> NumberFormats
		{
			get
			{
				if (_NumberFormats == null)
					_NumberFormats = new List<NumberFormat>();

				return _NumberFormats;
			}
			// Compares by reference only: assigning the same list object is ignored, and a new
			// list replaces the old one without saving.
			set
			{
				if (_NumberFormats == value)
					return;

				_NumberFormats = value;
			}
		}

		/// <summary>
		/// Grouping characters to use in the unit conversion helper
		/// </summary>
		internal string TextTransformGroupingCharacters
		{
			get { return _TextTransformGroupingCharacters; }
			set
			{
				if (_TextTransformGroupingCharacters == value)
					return;

				// Runs after the equality test, so the current value never reaches validation.
				// Values that GroupingCharacterRules.IsOneOf rejects against "()", "[]" and "{}"
				// throw NotImplementedException. During loading, that exception aborts every
				// assignment after this one.
				if (!GroupingCharacterRules.IsOneOf(value, new[] { "()", "[]", "{}" }))
					throw new NotImplementedException("Unexpected value for TextTransformGroupingCharacters: " + value);

				_TextTransformGroupingCharacters = value;
				Save();
			}
		}

		/// <summary>
		/// When equation is copied & pasted into Word, should we also paste an image of it? This would take care of fonts and spacing.
		/// </summary>
		internal bool CopyMathEquationAsImage
		{
			get { return _CopyMathEquationAsImage; }
			set
			{
				if (_CopyMathEquationAsImage == value)
					return;

				_CopyMathEquationAsImage = value;
				Save();
			}
		}
		/// <summary>
		/// Default 0. The equality test is an exact double comparison, so any difference, however
		/// small, saves.
		/// </summary>
		internal double MathViewerFontSize
		{
			get { return _MathViewerFontSize; }
			set
			{
				if (_MathViewerFontSize == value)
					return;

				_MathViewerFontSize = value;
				Save();
			}
		}
		internal string ShortcutKeys_ShowSheetViewer
		{
			get { return _ShortcutKeys_ShowSheetViewer; }
			set
			{
				if (_ShortcutKeys_ShowSheetViewer == value)
					return;

				_ShortcutKeys_ShowSheetViewer = value;
				Save();
			}
		}
		internal string ShortcutKeys_ConvertCellText
		{
			get { return _ShortcutKeys_ConvertCellText; }
			set
			{
				if (_ShortcutKeys_ConvertCellText == value)
					return;

				_ShortcutKeys_ConvertCellText = value;
				Save();
			}
		}
		/// <summary>
		/// Saves on every assignment without comparing with the current value.
		/// </summary>
		internal bool IsNewSheetButtonFirst
		{
			get { return _IsNewSheetButtonFirst; }
			set
			{
				_IsNewSheetButtonFirst = value;
				Save();
			}
		}


		/// <summary>
		/// Internal read-write form of the quick-navigator switch. Save and the loader use it under
		/// the element name EnableQuickNavigator, while the public EnableQuickNavigator only reads
		/// it.
		/// </summary>
		internal bool EnableQuickNavigatorX
		{
			get { return _EnableQuickNavigator; }
			set
			{
				if (_EnableQuickNavigator != value)
				{
					_EnableQuickNavigator = value;
					Save();
				}
			}
		}


		/// <summary>
		/// Saves on every assignment; the default is DateTime.MinValue.
		/// </summary>
		public DateTime LastUpdateCheck
		{
			get { return _LastUpdateCheck; }
			set
			{
				_LastUpdateCheck = value;
				Save();
			}
		}

		/// <summary>
		/// Where UpdateHelper reads the latest version (plain text); http(s) or file://.
		/// </summary>
		public string UpdateCheckUrl
		{
			// The scheme is not checked here; the text is stored as given and saved on every
			// assignment.
			get { return _UpdateCheckUrl; }
			set
			{
				_UpdateCheckUrl = value;
				Save();
			}
		}


		public DateTime LastExpiredLicenseAlert
		{
			get { return _LastExpiredLicenseAlert; }
			set
			{
				_LastExpiredLicenseAlert = value;
				Save();
			}
		}


		/// <summary>
		/// Saves without comparing. Code that reads logging through ILoggingSettings does not see
		/// this value, because that interface member is implemented separately below.
		/// </summary>
		public bool EnableLogging
		{
			get { return _EnableLogging; }
			set
			{
				_EnableLogging = value;
				Save();
			}
		}

		public string FeatureFlagsEnabledCSV
		{
			get
			{
				// Lists the names of flags whose value is true, joined by comma and space: with
				// flags A and C on, the result is "A, C". It reads through Instance rather than
				// this.
				var list =
					Instance.FeatureFlags
					.Where(keyValuePair => keyValuePair.Value == true)
					.Select(keyValuePair => keyValuePair.Key.ToString())
					.ToList();
				return string.Join(", ", list);
			}
			set
			{
				// Snapshot of the enabled names before the change, joined with a bare comma. It is
				// compared with the snapshot taken after the loop to decide whether to refresh the
				// ribbon and save.
				string originalValue = string.Join(",", Instance.FeatureFlags.Where(keyValuePair => keyValuePair.Value == true).Select(keyValuePair => keyValuePair.Key.ToString()).ToList());
				// Splits on commas, trims each piece and drops blanks, so "  b, ,c " becomes ["b",
				// "c"].
				List<string> valueList = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(item => item.Trim()).Where(item => !string.IsNullOrWhiteSpace(item)).ToList();
				// Loops by index and fetches each key with ElementAt, so every pass starts a fresh
				// enumeration and the indexer writes happen outside any open enumerator. Every
				// known flag is rewritten: names absent from the value turn off, and names that
				// match no flag are ignored.
				for (int index = 0; index < FeatureFlags.Keys.Count; index++)
				{
					var flag = FeatureFlags.Keys.ElementAt(index);
					// Matches case-insensitively. With flags A and B and only A on, assigning "b"
					// turns A off and B on. The snapshots "A" and "B" then differ, so the ribbon
					// refreshes and settings save.
					bool newValue = valueList.Any(item => item.Equals(flag.ToString(), StringComparison.InvariantCultureIgnoreCase));
					FeatureFlags[flag] = newValue;
				}

				var newValueString = string.Join(",", Instance.FeatureFlags.Where(keyValuePair => keyValuePair.Value == true).Select(keyValuePair => keyValuePair.Key.ToString()).ToList());
				if (originalValue != newValueString)
				{
					// The ribbon refresh comes before Save. Neither runs when the enabled set is
					// unchanged, and writes through the indexer do not save on their own.
					FormulaMathRibbon.InvalidateRibbon();
					Save();
				}
			}
		}

		/// <summary>
		/// Packed form of the form-size list. Its setter saves on change, and Save itself assigns
		/// this property.
		/// </summary>
		private string FormSettingsCSV
		{
			get { return _FormSettingsCSV; }
			set
			{
				if (_FormSettingsCSV == value)
					return;

				_FormSettingsCSV = value;
				Save();
			}
		}

		public List<FormSettings> FormSettings
		{
			get
			{
				if (_FormSettings != null)               // if it's already loaded (it's a static list) then just return it
					return _FormSettings;

				// An empty or blank packed string yields an empty list, which is cached like a
				// parsed one.
				if (string.IsNullOrWhiteSpace(FormSettingsCSV))
				{
					_FormSettings = new List<FormSettings>();
					return _FormSettings;
				}

				// Expected shape: the version, a '|', then rows each ended by ';'. A '|' anywhere
				// in a form name or its other settings produces more than two parts and throws.
				var splitBy = FormSettingsCSV.Split('|');
				if (splitBy.Length != 2)
					throw new Exception("Invalid FormSettingsCSV: " + FormSettingsCSV);

				// int.Parse throws on a non-numeric prefix; the parsed number does not change how
				// the rows below are read.
				var version = int.Parse(splitBy[0]);

				string innerCsv = splitBy[1];

				List<FormSettings> i_formSettingsList = new List<FormSettings>();

				// The trailing ';' that Save writes leaves an empty last piece, which
				// RemoveEmptyEntries drops.
				var lines = innerCsv.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
				foreach (var formCsv in lines)
				{
					// The limit of 4 keeps commas inside the fourth field: "Main,800,600,a=1,b=2"
					// splits into "Main", "800", "600" and "a=1,b=2".
					var splitByComma = formCsv.Split(new[] { ',' }, 4);
					// Rows need name, width and height; a fourth field holds other settings and is
					// optional, and keeps any commas of its own. A name containing a comma would
					// shift the fields and break parsing.
					if (splitByComma.Length < 3 || splitByComma.Length > 4)                    // 4 is greater for forward compatability
						throw new Exception("Invalid formCsv: " + formCsv);

					var name = splitByComma[0];
					// Width and height must be integers, or int.Parse throws. The parse puts no
					// bounds on them; ApplyFormSettings compares them with the screen.
					var sizeX = int.Parse(splitByComma[1]);
					var sizeY = int.Parse(splitByComma[2]);
					// A three-field row gets an empty string. A row saved with null other settings
					// also comes back empty, because Save formats null as empty text.
					var otherSettings = splitByComma.Length > 3 ? splitByComma[3] : "";
					i_formSettingsList.Add(new FormSettings(name, new Size(sizeX, sizeY), otherSettings));
				}

				// Cached in the static field only after every row has parsed, so a throw leaves it
				// null and the next read tries again.
				_FormSettings = i_formSettingsList;

				return _FormSettings;
			}
		}

		/// <summary>
		/// Update the FormSettings, or add as a new row if not exists
		/// </summary>
		public void UpsertFormSettings(Form form, string otherSettingsCsv = null)
		{
			// Reading FormSettings first ensures _FormSettings is loaded and non-null before the
			// Add below uses the field. SingleOrDefault throws if two rows share the form's Name.
			var existingFormSettings = FormSettings.SingleOrDefault(formSettings => formSettings.Name == form.Name);
			if (existingFormSettings == null)
				_FormSettings.Add(new FormSettings(form.Name, form.Size, otherSettingsCsv));
			else
			{
				// Returns without saving when both the size and the other settings already match;
				// Size equality compares width and height.
				if (existingFormSettings.Size == form.Size && existingFormSettings.OtherSettings == otherSettingsCsv)
					return;
				existingFormSettings.Size = form.Size;
				existingFormSettings.OtherSettings = otherSettingsCsv;
			}
			Save();
		}

		/// <summary>
		/// Looks up the stored row by form Name and, if one is found, sizes the form against the
		/// screen that holds it and centers it. With no row, the form is left untouched and
		/// otherSettingsCsv stays null.
		/// </summary>
		public void ApplyFormSettings(Form form, out string otherSettingsCsv)
		{
			otherSettingsCsv = null;		// assume
			var formSettings = FormSettings.SingleOrDefault(i_formSettings => i_formSettings.Name == form.Name);
			if (formSettings == null)
				return;
			otherSettingsCsv = formSettings.OtherSettings;

			Screen screen = Screen.FromControl(form);
			// Both saved dimensions must be strictly below the working area. With a 1920x1040
			// area, 800x600 is applied and centered, but 1920x900 fails on width, and the form
			// fills the area and is maximized instead.
			if (formSettings.Size.Width < screen.WorkingArea.Width && formSettings.Size.Height < screen.WorkingArea.Height)
			{

				form.Width = System.Math.Min(formSettings.Size.Width, screen.WorkingArea.Width);
				form.Height = System.Math.Min(formSettings.Size.Height, screen.WorkingArea.Height);
				FormPlacement.CenterOnScreen(form);
			}
			else
			{
				// Sizing to the working area and centering before maximizing means that restoring
				// from maximized returns to a form that fills the working area.
				form.Width = screen.WorkingArea.Width;
				form.Height = screen.WorkingArea.Height;
				FormPlacement.CenterOnScreen(form);
				form.WindowState = FormWindowState.Maximized;
			}
		}

		/// <summary>
		/// Whether the app has been run for the first time.
		/// </summary>
		public bool IsFirstRun
		{
			// Its setter does not save, and Save does not write it. Both loaders set it false
			// before parsing, and LoadSettings(string) then assigns it again from the XML with a
			// default of false.
			get { return _IsFirstRun; }
			set
			{
				_IsFirstRun = value;
			}
		}


		/// <summary>
		/// Recomputed only when LicenseAcceptVersion changes, so it stays false until a version
		/// equal to the running assembly's is assigned or loaded.
		/// </summary>
		internal bool IsLicenseAccepted { get; set; }
		internal string LicenseAcceptVersion
		{
			get { return _LicenseAcceptVersion; }
			set
			{
				if (_LicenseAcceptVersion != value)
				{
					_LicenseAcceptVersion = value;
					var currentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
					IsLicenseAccepted = _LicenseAcceptVersion.Equals(currentVersion, StringComparison.InvariantCultureIgnoreCase);
					Save();
				}
			}
		}

		private LanguageSetting Language
		{
			// Always English; each read builds a new LanguageSetting.
			get { return new LanguageSetting(Languages.en); }
		}

		bool ILoggingSettings.EnableLogging
		{
			// Explicit interface member: callers that hold this object as ILoggingSettings read
			// false whatever EnableLogging holds.
			get { return false; }
		}

		public bool EnableQuickNavigator
		{
			get { return EnableQuickNavigatorX; }
		}

		/// <summary>
		/// Accepts only the two shortcut names, matched case-sensitively; any other name returns
		/// false and changes nothing. A value that is not a string throws InvalidCastException.
		/// True is returned even when the value equals the current one and no save happens.
		/// </summary>
		public bool TryUpdateSetting(string settingName, object value)
		{
			if (settingName == "ShortcutKeys_ShowSheetViewer")
				ShortcutKeys_ShowSheetViewer = (string)value;
			else if (settingName == "ShortcutKeys_ConvertCellText")
				ShortcutKeys_ConvertCellText = (string)value;
			else
				return false;

			return true;
		}


		#endregion

		#region instance fields
		/// <summary>
		/// Instance backing fields. They are set per object, although Instance creates only one
		/// object while it has not been killed.
		/// </summary>
		private string _ShortcutKeys_ShowSheetViewer = DefaultValues.ShortcutKeys_ShowSheetViewer;
		private string _ShortcutKeys_ConvertCellText = DefaultValues.ShortcutKeys_ConvertCellText;
		private bool _IsNewSheetButtonFirst = DefaultValues.IsNewSheetButtonFirst;
		private DateTime _LastUpdateCheck = DefaultValues.LastUpdateCheck;
		private string _UpdateCheckUrl = DefaultValues.UpdateCheckUrl;
		private DateTime _LastExpiredLicenseAlert = DefaultValues.LastExpiredLicenseAlert;
		/// <summary>
		/// Starts true and is set false by either loader that finds stored settings.
		/// </summary>
		private bool _IsFirstRun = true;
		private string _LicenseAcceptVersion = DefaultValues.LicenseAcceptVersion;
		private bool _EnableLogging = DefaultValues.EnableLogging;
		private bool _EnableQuickNavigator = DefaultValues.EnableQuickNavigator;
		private double _MathViewerFontSize = DefaultValues.MathViewerFontSize;
		private bool _CopyMathEquationAsImage = DefaultValues.CopyMathEquationAsImage;
		private string _TextTransformGroupingCharacters = DefaultValues.TextTransformGroupingCharacters;


		private string _ColumnCharComment = DefaultValues.ColumnCharComment;
		private string _ColumnCharDescription = DefaultValues.ColumnCharDescription;
		private string _ColumnCharName = DefaultValues.ColumnCharName;
		private string _ColumnCharRef = DefaultValues.ColumnCharRef;
		private string _ColumnCharUnit = DefaultValues.ColumnCharUnit;
		private string _ColumnCharFormula = DefaultValues.ColumnCharFormula;
		private string _ColumnCharSection = DefaultValues.ColumnCharSection;
		private string _ColumnCharTopic = DefaultValues.ColumnCharTopic;
		private FieldRules _FieldRuleForComment = DefaultValues.FieldRuleForComment;
		private FieldRules _FieldRuleForRef = DefaultValues.FieldRuleForRef;
		private string _PrefixForComment = DefaultValues.PrefixForComment;
		private string _PrefixForRef = DefaultValues.PrefixForRef;
		private int _WordWriter_DecimalPlaces_Small = DefaultValues.Math_DecimalPlaces_DecimalPlacesForSmallNumbers;						// to make editing the CSV easier
		private int _WordWriter_DecimalPlaces_Large = DefaultValues.Math_DecimalPlaces_DecimalPlacesForLargeNumbers;						// to make editing the CSV easier
		private bool _WordWriter_AutoConvertGreekLetters = DefaultValues.WordWriter_AutoConvertGreekLetters;
		private bool _WordWriter_AutoConvertSubSuperScripts = DefaultValues.WordWriter_AutoConvertSubSuperScripts;
		private bool _WordWriter_ShowFormulaWithValues = DefaultValues.WordWriter_ShowFormulaWithValues;
		private bool _WordWriter_ShowCellAddresses = DefaultValues.WordWriter_ShowCellAddresses;
		private bool _WordWriter_MakeUpdatable = DefaultValues.WordWriter_MakeUpdatable;
		private MultiplicationSymbols _Math_MultiplicationSymbol = DefaultValues.Math_MultiplicationSymbol;
		private List<DisplayTemplate> _EquationDisplayTemplates = DefaultValues.EquationDisplayTemplates;

		private double _EquationFontSizeWhenCopy = DefaultValues.EquationFontSizeWhenCopy;
		 #endregion

		/// <summary>
		/// Private constructor, reached only through Instance. All loading happens here, so the
		/// first read of Instance pays for the registry or file access.
		/// </summary>
		Settings()
		{
			InitSettings();
		}
		#region inner classes

		internal sealed class DefaultValues
		{
			internal static string ShortcutKeys_ShowSheetViewer = "^+1";
			internal static string ShortcutKeys_ConvertCellText = "^+2";
			internal static bool IsNewSheetButtonFirst = true;
			internal static DateTime LastUpdateCheck = DateTime.MinValue;
			/// <summary>
			/// Used when no UpdateCheckUrl element is stored.
			/// </summary>
			internal static string UpdateCheckUrl = "https://api.jalbevex.example/update/FD_MATH";
			internal static DateTime LastExpiredLicenseAlert = DateTime.MinValue;
			internal static string LicenseAcceptVersion = string.Empty;
			internal static bool EnableLogging = false;
			internal static bool EnableQuickNavigator = true;
			internal static double MathViewerFontSize = 0;
			internal static bool CopyMathEquationAsImage = true;
			internal static string TextTransformGroupingCharacters = "()";


			internal static string ColumnCharComment = string.Empty;
			internal static string ColumnCharDescription = string.Empty;
			internal static string ColumnCharName = string.Empty;
			internal static string ColumnCharRef = string.Empty;
			internal static string ColumnCharFormula = string.Empty;
			internal static string ColumnCharUnit = string.Empty;
			internal static string ColumnCharSection = string.Empty;
			internal static string ColumnCharTopic = string.Empty;
			internal static FieldRules FieldRuleForComment = FieldRules.None;
			internal static FieldRules FieldRuleForRef = FieldRules.None;
			internal static string PrefixForComment = string.Empty;
			internal static string PrefixForRef = string.Empty;
			internal static bool WordWriter_AutoConvertGreekLetters = true;
			internal static bool WordWriter_AutoConvertSubSuperScripts = true;
			internal static bool WordWriter_ShowFormulaWithValues = true;
			internal static bool WordWriter_ShowCellAddresses = true;
			internal static bool WordWriter_MakeUpdatable = true;
			internal static MultiplicationSymbols Math_MultiplicationSymbol = MultiplicationSymbols.x;			
			internal static List<DisplayTemplate> EquationDisplayTemplates = new List<DisplayTemplate>();

			internal static double EquationFontSizeWhenCopy = 12;

			internal static bool Track_ArrowsEnabled = false;
			internal static Color Track_ArrowsColor = Color.FromArgb(180, Color.Red);
			internal static int Track_ArrowsWidth = 1;

			internal static bool Track_CellBorderEnabled = false;
			internal static Color Track_CellBorderColor = Color.FromArgb(70, Color.Maroon);
			internal static int Track_CellBorderWidth = 1;

			internal static bool Track_RowsColumnsEnabled = false;
			internal static Color Track_RowsColumnsColor = Color.FromArgb(50, Color.Green);

			internal static bool TrackSelectedRange = false;

			internal static bool MathViewer_InsertLiveEquations = true;
			internal static int MathViewer_MaxFormulas = 3;

			internal static bool MathViewer_TrackActiveCell = true;
			internal static bool LiveEquations_PauseAutoUpdates = false;
			internal static double Math_DecimalPlaces_Cutover = 1;
			/// <summary>
			/// Static initializers run in text order, so these two Math defaults, 4 and 2, must
			/// stay above the WordWriter defaults that copy them, or those copies would read 0.
			/// </summary>
			internal static int Math_DecimalPlaces_DecimalPlacesForSmallNumbers = 4;
			internal static int Math_DecimalPlaces_DecimalPlacesForLargeNumbers = 2;
			/// <summary>
			/// Copies the Math values declared just above, 4 and 2.
			/// </summary>
			internal static int WordWriter_DecimalPlaces_Small = DefaultValues.Math_DecimalPlaces_DecimalPlacesForSmallNumbers;
			internal static int WordWriter_DecimalPlaces_Large = DefaultValues.Math_DecimalPlaces_DecimalPlacesForLargeNumbers;
			internal static string FormSettingsCSV = "";
			internal static MathViewInsertLocations MathViewInsertLocation = MathViewInsertLocations.CellToRight;
			/// <summary>
			/// Calls the outer class's InitFeatureFlags, which gives every FeatureFlagNames member
			/// a false entry.
			/// </summary>
			internal static Dictionary<FeatureFlagNames, bool> FeatureFlags = InitFeatureFlags();

		}
		#endregion
		#region static properties
		/// <summary>
		/// Static and checked at the start of Save, so any Save during construction returns before
		/// building XML.
		/// </summary>
		private static bool BusyLoadingSettings = false;
		/// <summary>
		/// Raised only around the registry write at the end of Save.
		/// </summary>
		private static bool BusySaving = false;
		private static Settings _Instance = null;
		/// <summary>
		/// Once KillResources sets it, nothing clears it, so Instance returns null from then on
		/// instead of rebuilding the settings.
		/// </summary>
		private static bool IsKilled;
		/// <summary>
		/// Creates the object on first read while not killed; later reads return the same object.
		/// </summary>
		public static Settings Instance
		{
			get
			{
				if (_Instance == null && !IsKilled)
					_Instance = new Settings();

				return _Instance;
			}
		}
		/// <summary>
		/// After this call, Instance returns null, so code that reads it afterwards must handle
		/// null.
		/// </summary>
		public static void KillResources()
		{
			IsKilled = true;
			_Instance = null;
		}
		#endregion

		#region instance methods

		/// <summary>
		/// The flag brackets both steps and keeps setters from writing storage while defaults and
		/// stored values are applied.
		/// </summary>
		private void InitSettings()
		{
			BusyLoadingSettings = true;
			SetDefaultValues();				// this method is the latest in a series of decisions regarding how Settings should be initialized
			LoadSettings();
			BusyLoadingSettings = false;
		}
		private void LoadSettings()
		{
			// Key path under the current user's hive. The product part comes from UpdateHelper,
			// and Save writes to the same path.
			string REGISTRY_ROOT = "Software\\JalbeVex\\" + UpdateHelper.GetRegistryProductName();

			// Opened read-only. A missing key gives null and falls through to the file check.
			RegistryKey regKey = Registry.CurrentUser.OpenSubKey(REGISTRY_ROOT, RegistryKeyPermissionCheck.ReadSubTree);
			if (regKey != null)
			{
				object oSettings = regKey.GetValue("Settings");
				if (oSettings != null)
				{
					// Any failure while applying the registry value is swallowed, and the file
					// branch runs next. Properties assigned before the failure keep the values
					// already read.
					try
					{
						IsFirstRun = false;						// FormulaMath has been run before
						string settings = (string)oSettings;
						LoadSettings(settings);
						// Returns so the file is not read once the registry value has been
						// applied.
						return;
					}
					catch
					{
					}
				}
			}
			// The file is only read here; Save writes to the registry and never to this file.
			if (File.Exists(JalbeVex.Common.Utility.GetSettingsFilePath()))// loading from a flat file storage
			{
				try
				{
					IsFirstRun = false;			// FormulaMath has been run before
					string settings = File.ReadAllText(JalbeVex.Common.Utility.GetSettingsFilePath());
					LoadSettings(settings);
				}
				catch
				{
				}

			}
			else
				LoadSettings("<settings />");	// first run: the default unit formats and templates are seeded there
		}
		/// <summary>
		/// Applies one XML document: it reads each child setting with a default, then rebuilds the
		/// number formats, display templates and feature flags. Errors after the first parse are
		/// wrapped with the full XML text and rethrown, and the registry and file callers swallow
		/// them.
		/// </summary>
		private void LoadSettings(string xml)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				try
				{
					// Malformed XML returns here with nothing applied, so neither number formats
					// nor templates are seeded.
					doc.LoadXml(xml);
				}
				catch
				{
					return;
				}


				doc.LoadXml(xml); 
				// The root element must be named settings; every read below looks at children of
				// that node.
				XmlNode node = doc.SelectSingleNode("settings");

				IsFirstRun = node.GetBoolSetting("IsFirstRun", false);			// FormulaMath has been run before
				LastUpdateCheck = node.GetDateTimeSetting("LastUpdateCheck", DefaultValues.LastUpdateCheck);
				UpdateCheckUrl = node.GetStringSetting("UpdateCheckUrl", DefaultValues.UpdateCheckUrl);
				LastExpiredLicenseAlert = node.GetDateTimeSetting("LastExpiredLicenseAlert", DefaultValues.LastExpiredLicenseAlert);
				LicenseAcceptVersion = node.GetStringSetting("LicenseAcceptVersion", DefaultValues.LicenseAcceptVersion);

				// Written through the internal property because the public EnableQuickNavigator
				// has no setter.
				EnableQuickNavigatorX = node.GetBoolSetting("EnableQuickNavigator", DefaultValues.EnableQuickNavigator);
				EnableLogging = node.GetBoolSetting("EnableLogging", DefaultValues.EnableLogging);
				MathViewerFontSize = node.GetDecimalSetting("MathViewerFontSize", DefaultValues.MathViewerFontSize);
				CopyMathEquationAsImage = node.GetBoolSetting("CopyMathEquationAsImage", DefaultValues.CopyMathEquationAsImage);
				// A stored value outside the allowed pairs throws from the setter and aborts every
				// assignment after this one.
				TextTransformGroupingCharacters = node.GetStringSetting("TextTransformGroupingCharacters", DefaultValues.TextTransformGroupingCharacters);

				ColumnCharComment = node.GetStringSetting("ColumnCharComment", DefaultValues.ColumnCharComment);
				ColumnCharDescription = node.GetStringSetting("ColumnCharDescription", DefaultValues.ColumnCharDescription);
				ColumnCharName = node.GetStringSetting("ColumnCharName", DefaultValues.ColumnCharName);
				ColumnCharRef = node.GetStringSetting("ColumnCharRef", DefaultValues.ColumnCharRef);
				ColumnCharFormula = node.GetStringSetting("ColumnCharFormula", DefaultValues.ColumnCharFormula);
				ColumnCharUnit = node.GetStringSetting("ColumnCharUnit", DefaultValues.ColumnCharUnit);
				ColumnCharSection = node.GetStringSetting("ColumnCharSection", DefaultValues.ColumnCharSection);
				ColumnCharTopic = node.GetStringSetting("ColumnCharTopic", DefaultValues.ColumnCharTopic);
				// Enum.Parse without the ignore-case flag is case-sensitive and throws on an
				// unknown name. The default is passed as its name so that both paths go through
				// the same parse.
				FieldRuleForComment = (FieldRules)(Enum.Parse(typeof(FieldRules), node.GetStringSetting("FieldRuleForComment", Settings.DefaultValues.FieldRuleForComment.ToString())));
				FieldRuleForRef = (FieldRules)(Enum.Parse(typeof(FieldRules), node.GetStringSetting("FieldRuleForRef", Settings.DefaultValues.FieldRuleForRef.ToString())));
				PrefixForComment = node.GetStringSetting("PrefixForComment", DefaultValues.PrefixForComment);
				PrefixForRef = node.GetStringSetting("PrefixForRef", DefaultValues.PrefixForRef);
				// Falls back to the Math cutover default because the WordWriter cutover has no
				// default of its own.
				WordWriter_DecimalPlaces_Cutover = node.GetDecimalSetting("WordWriter_DecimalPlaces_Cutover", DefaultValues.Math_DecimalPlaces_Cutover);
				WordWriter_DecimalPlaces_Small = node.GetNumberSetting<int>("WordWriter_DecimalPlaces_Small", DefaultValues.WordWriter_DecimalPlaces_Small);
				WordWriter_DecimalPlaces_Large = node.GetNumberSetting<int>("WordWriter_DecimalPlaces_Large", DefaultValues.WordWriter_DecimalPlaces_Large);
				WordWriter_ShowFormulaWithValues = node.GetBoolSetting("WordWriter_ShowFormulaWithValues", DefaultValues.WordWriter_ShowFormulaWithValues);
				WordWriter_ShowCellAddresses = node.GetBoolSetting("WordWriter_ShowCellAddresses", DefaultValues.WordWriter_ShowCellAddresses);
				WordWriter_AutoConvertGreekLetters = node.GetBoolSetting("WordWriter_AutoConvertGreekLetters", DefaultValues.WordWriter_AutoConvertGreekLetters);
				WordWriter_AutoConvertSubSuperScripts = node.GetBoolSetting("WordWriter_AutoConvertSubSuperScripts", DefaultValues.WordWriter_AutoConvertSubSuperScripts);
				WordWriter_MakeUpdatable = node.GetBoolSetting("WordWriter_MakeUpdatable", DefaultValues.WordWriter_MakeUpdatable);
				Math_MultiplicationSymbol = (MultiplicationSymbols)(Enum.Parse(typeof(MultiplicationSymbols), node.GetStringSetting("Math_MultiplicationSymbol", DefaultValues.Math_MultiplicationSymbol.ToString())));
				ShortcutKeys_ShowSheetViewer = node.GetStringSetting("ShortcutKeys_ShowSheetViewer", DefaultValues.ShortcutKeys_ShowSheetViewer);
				ShortcutKeys_ConvertCellText = node.GetStringSetting("ShortcutKeys_ConvertCellText", DefaultValues.ShortcutKeys_ConvertCellText);
				EquationFontSizeWhenCopy = node.GetDecimalSetting("EquationFontSizeWhenCopy", DefaultValues.EquationFontSizeWhenCopy);
				Track_ArrowsColor = node.GetColorSetting("Track_ArrowsColor", DefaultValues.Track_ArrowsColor);
				Track_ArrowsEnabled = node.GetBoolSetting("Track_ArrowsEnabled", DefaultValues.Track_ArrowsEnabled);
				Track_ArrowsWidth = node.GetNumberSetting<int>("Track_ArrowsWidth", DefaultValues.Track_ArrowsWidth);
				Track_CellBorderColor = node.GetColorSetting("Track_CellBorderColor", DefaultValues.Track_CellBorderColor);
				Track_CellBorderEnabled = node.GetBoolSetting("Track_CellBorderEnabled", DefaultValues.Track_CellBorderEnabled);
				Track_CellBorderWidth = node.GetNumberSetting<int>("Track_CellBorderWidth", DefaultValues.Track_CellBorderWidth);
				Track_RowsColumnsColor = node.GetColorSetting("Track_RowsColumnsColor", DefaultValues.Track_RowsColumnsColor);
				Track_RowsColumnsEnabled = node.GetBoolSetting("Track_RowsColumnsEnabled", DefaultValues.Track_RowsColumnsEnabled);
				TrackSelectedRange = false;		// deprecated in 1.15, started this so that when user turned tracking off in a previous version they will have to turn this on as well (considering this the default behavior)
				MathViewer_InsertLiveEquations = node.GetBoolSetting("MathViewer_InsertLiveEquations", DefaultValues.MathViewer_InsertLiveEquations);
				MathViewer_MaxFormulas = node.GetNumberSetting<int>("MathViewer_MaxFormulas", DefaultValues.MathViewer_MaxFormulas);
				MathViewer_TrackActiveCell = node.GetBoolSetting("MathViewer_TrackActiveCell", DefaultValues.MathViewer_TrackActiveCell);
				LiveEquations_PauseAutoUpdates = node.GetBoolSetting("LiveEquations_PauseAutoUpdates", DefaultValues.LiveEquations_PauseAutoUpdates);
				// These private setters do not save. Nothing would be written here anyway, because
				// loading is in progress.
				Math_DecimalPlaces_Cutover = node.GetDecimalSetting("Math_DecimalPlaces_Cutover", DefaultValues.Math_DecimalPlaces_Cutover);
				Math_DecimalPlaces_DecimalPlacesForLargeNumbers = node.GetNumberSetting<int>("Math_DecimalPlaces_DecimalPlacesForLargeNumbers", DefaultValues.Math_DecimalPlaces_DecimalPlacesForLargeNumbers);
				Math_DecimalPlaces_DecimalPlacesForSmallNumbers = node.GetNumberSetting<int>("Math_DecimalPlaces_DecimalPlacesForSmallNumbers", DefaultValues.Math_DecimalPlaces_DecimalPlacesForSmallNumbers);
				// Only the packed string is set here. FormSettings parses it on first read, unless
				// a list from an earlier load is already cached in the static field.
				FormSettingsCSV = node.GetStringSetting("FormSettingsCSV", DefaultValues.FormSettingsCSV);
				MathViewInsertLocation = node.GetEnumSetting<MathViewInsertLocations>("MathViewInsertLocation", DefaultValues.MathViewInsertLocation);


				// Each NumberFormat element must carry a format attribute. A missing one throws
				// NullReferenceException, which the outer catch wraps.
				XmlNodeList numberFormatNodes = node.SelectNodes("NumberFormats/NumberFormat");
				foreach (XmlNode numberFormatNode in numberFormatNodes)
				{
					var format = numberFormatNode.Attributes["format"].Value;
					// Format texts are compared exactly, so " m" and "m" count as different
					// entries.
					if (!NumberFormats.Any(numberFormat => numberFormat.Format == format))			// skip duplicates
					{
						var numberFormat = new NumberFormat(format);
						NumberFormats.Add(numberFormat);
					}
				}
				// Seeds four default formats when the XML held none, as happens with the
				// "<settings />" document.
				if (NumberFormats.Count == 0)
				{
					NumberFormats = new List<NumberFormat>();
					NumberFormats.Add(new NumberFormat(" m"));
					NumberFormats.Add(new NumberFormat(" m²"));
					NumberFormats.Add(new NumberFormat("°C"));
					NumberFormats.Add(new NumberFormat("°F"));
				}

				// Templates load through EquationDisplayTemplates_Add, whose Save returns early
				// during loading. A missing name or text attribute throws.
				XmlNodeList equationDisplayTemplateNodes = node.SelectNodes("EquationDisplayTemplates/Template");
				foreach (XmlNode templateNode in equationDisplayTemplateNodes)
				{
					var name = templateNode.Attributes["name"].Value;
					var text = templateNode.Attributes["text"].Value;
					var template = new DisplayTemplate(name, text);
					EquationDisplayTemplates_Add(template);
				}
				// The three defaults are added only when no template was loaded. Loaded templates
				// are not filtered for duplicates the way number formats are.
				if (EquationDisplayTemplates.Count == 0)
				{
					EquationDisplayTemplates_Add(new DisplayTemplate("Formula", "{Formula}"));
					EquationDisplayTemplates_Add(new DisplayTemplate("Result = Formula", "{Result} = {Formula}"));
					EquationDisplayTemplates_Add(new DisplayTemplate("Formula = Result", "{Formula} = {Result}"));
				}

				// Expected form is "Name=True,Other=False", as Save writes it.
				var strFeatureFlagsCSV = node.GetStringSetting("FeatureFlagsCSV", "");
				foreach (var keyval in strFeatureFlagsCSV.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					// An entry without '=' makes splitByEquals[1] throw, and the outer catch wraps
					// the error. Text after a second '=' is ignored.
					var splitByEquals = keyval.Split('=');
					var name = splitByEquals[0];
					var strValue = splitByEquals[1];
					FeatureFlagNames flag;
					// Enum.TryParse is case-sensitive here, and Boolean.TryParse accepts True or
					// False in any case. Entries that fail either parse are skipped and leave that
					// flag as it was.
					bool isParsed = Enum.TryParse(name, out flag);
					bool value;
					bool isFlagVal = Boolean.TryParse(strValue, out value);
					if (isParsed && isFlagVal)
						FeatureFlags[flag] = value;
				}
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error processing settings file. XML: {0}", xml), ex);
			}




		}
		/// <summary>
		/// Builds a new dictionary with one false entry per FeatureFlagNames member;
		/// DefaultValues.FeatureFlags is initialized from it.
		/// </summary>
		private static Dictionary<FeatureFlagNames, bool> InitFeatureFlags()
		{
			var dictionary = new Dictionary<FeatureFlagNames, bool>();
			foreach (var name in Enum.GetValues(typeof(FeatureFlagNames)))
				dictionary.Add((FeatureFlagNames)name, false);
			return dictionary;
		}

		/// <summary>
		/// Rebuilds the whole settings document from the current property values on every call and
		/// overwrites the single registry value, so each setter that saves rewrites everything.
		/// </summary>
		internal void Save()
		{
			// Returns during construction so that partly applied settings are not written back.
			if (BusyLoadingSettings)
				return;

			XmlDocument doc = new XmlDocument();
			XmlNode node = doc.CreateElement("settings");
			doc.AppendChild(node);


			// Element names here must match the names LoadSettings reads. Renaming only one side
			// makes that value fall back to its default on the next load.
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "LastUpdateCheck", LastUpdateCheck));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "UpdateCheckUrl", UpdateCheckUrl));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "LastExpiredLicenseAlert", LastExpiredLicenseAlert));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "LicenseAcceptVersion", LicenseAcceptVersion));

			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "EnableQuickNavigator", EnableQuickNavigatorX));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "EnableLogging", EnableLogging));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "MathViewerFontSize", MathViewerFontSize));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "CopyMathEquationAsImage", CopyMathEquationAsImage));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "TextTransformGroupingCharacters", TextTransformGroupingCharacters));

			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "ColumnCharComment", ColumnCharComment));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "ColumnCharDescription", ColumnCharDescription));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "ColumnCharName", ColumnCharName));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "ColumnCharRef", ColumnCharRef));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "ColumnCharFormula", ColumnCharFormula));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "ColumnCharUnit", ColumnCharUnit));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "ColumnCharSection", ColumnCharSection));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "ColumnCharTopic", ColumnCharTopic));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "FieldRuleForComment", FieldRuleForComment));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "FieldRuleForRef", FieldRuleForRef));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "PrefixForComment", PrefixForComment));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "PrefixForRef", PrefixForRef));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "WordWriter_DecimalPlaces_Cutover", WordWriter_DecimalPlaces_Cutover));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "WordWriter_DecimalPlaces_Small", WordWriter_DecimalPlaces_Small));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "WordWriter_DecimalPlaces_Large", WordWriter_DecimalPlaces_Large));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "WordWriter_ShowFormulaWithValues", WordWriter_ShowFormulaWithValues));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "WordWriter_ShowCellAddresses", WordWriter_ShowCellAddresses));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "WordWriter_AutoConvertGreekLetters", WordWriter_AutoConvertGreekLetters));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "WordWriter_AutoConvertSubSuperScripts", WordWriter_AutoConvertSubSuperScripts));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "WordWriter_MakeUpdatable", WordWriter_MakeUpdatable));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "ShortcutKeys_ShowSheetViewer", ShortcutKeys_ShowSheetViewer));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "ShortcutKeys_ConvertCellText", ShortcutKeys_ConvertCellText));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "Math_MultiplicationSymbol", Math_MultiplicationSymbol));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "EquationFontSizeWhenCopy", EquationFontSizeWhenCopy));
			// Written even though the loader sets TrackSelectedRange to false without reading this
			// element.
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "TrackSelectedRange", TrackSelectedRange));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "Track_ArrowsColor", Track_ArrowsColor));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "Track_ArrowsEnabled", Track_ArrowsEnabled));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "Track_ArrowsWidth", Track_ArrowsWidth));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "Track_CellBorderColor", Track_CellBorderColor));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "Track_CellBorderEnabled", Track_CellBorderEnabled));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "Track_CellBorderWidth", Track_CellBorderWidth));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "Track_RowsColumnsColor", Track_RowsColumnsColor));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "Track_RowsColumnsEnabled", Track_RowsColumnsEnabled));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "MathViewer_InsertLiveEquations", MathViewer_InsertLiveEquations));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "MathViewer_MaxFormulas", MathViewer_MaxFormulas));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "MathViewer_TrackActiveCell", MathViewer_TrackActiveCell));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "LiveEquations_PauseAutoUpdates", LiveEquations_PauseAutoUpdates));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "Math_DecimalPlaces_Cutover", Math_DecimalPlaces_Cutover));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "Math_DecimalPlaces_DecimalPlacesForLargeNumbers", Math_DecimalPlaces_DecimalPlacesForLargeNumbers));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "Math_DecimalPlaces_DecimalPlacesForSmallNumbers", Math_DecimalPlaces_DecimalPlacesForSmallNumbers));
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "MathViewInsertLocation", MathViewInsertLocation));


			StringBuilder formSettingsBuilder = new StringBuilder(100);
			// Layout is "1|" followed by one "Name,Width,Height,Other;" row per form; for example,
			// "1|Main,800,600,;" describes one form with empty other settings.
			formSettingsBuilder.Append(String.Format("{0}|", FORMSETTINGSCSV_VERSION));
			// Reading FormSettings here parses the stored string if no list is cached yet, so the
			// rows written reflect the parsed or updated list.
			foreach (FormSettings formSettings in FormSettings)           // FormSettings
				formSettingsBuilder.Append(String.Format("{0},{1},{2},{3};", formSettings.Name, formSettings.Size.Width, formSettings.Size.Height, formSettings.OtherSettings));
			// When the string differs, the setter's own Save runs inside this one. That inner pass
			// builds the same string from the cached list, finds it equal and goes no deeper.
			FormSettingsCSV = formSettingsBuilder.ToString();

			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "FormSettingsCSV", FormSettingsCSV));

			// FeatureFlags
			string featureFlagsCSV = "";
			// Writes every flag, on or off, as Name=True or Name=False joined by commas; the
			// trailing comma is trimmed below.
			foreach (var key in FeatureFlags.Keys)
				featureFlagsCSV += string.Format("{0}={1},", key, FeatureFlags[key]);
			featureFlagsCSV = featureFlagsCSV.TrimEnd(',');
			node.AppendChild(SettingsXmlHelper.CreateSettingNode(doc, "FeatureFlagsCSV", featureFlagsCSV));


			// NumberFormats
			XmlNode formatNode = doc.CreateElement("NumberFormats");
			// Each format becomes a NumberFormat child with a format attribute, matching the
			// NumberFormats/NumberFormat path the loader selects.
			node.AppendChild(formatNode);
			foreach (NumberFormat numberFormat in NumberFormats)
			{
				XmlNode singleNumberFormatNode = doc.CreateElement("NumberFormat");
				formatNode.AppendChild(singleNumberFormatNode);
				XmlAttribute numberFormatAttribute = doc.CreateAttribute("format");
				numberFormatAttribute.Value = numberFormat.Format;
				singleNumberFormatNode.Attributes.Append(numberFormatAttribute);
			}


			// EquationDisplayTemplates
			XmlNode equationTemplateNodes = doc.CreateElement("EquationDisplayTemplates");
			// Each template becomes a Template element whose name and text attributes are the ones
			// the loader reads back.
			node.AppendChild(equationTemplateNodes);
			foreach (DisplayTemplate template in EquationDisplayTemplates)
			{
				XmlNode singleTemplateNode = doc.CreateElement("Template");
				equationTemplateNodes.AppendChild(singleTemplateNode);
				XmlAttribute templateNameAttribute = doc.CreateAttribute("name");
				templateNameAttribute.Value = template.Name;
				singleTemplateNode.Attributes.Append(templateNameAttribute);
				XmlAttribute templateTextAttribute = doc.CreateAttribute("text");
				templateTextAttribute.Value = template.TemplateText;
				singleTemplateNode.Attributes.Append(templateTextAttribute);
			}


			// The document is written only when the key opens or is created; if RegistryHelper
			// returns null, nothing is stored.
			BusySaving = true;
			string REGISTRY_ROOT = "Software\\JalbeVex\\" + UpdateHelper.GetRegistryProductName();

			// Same path that LoadSettings reads first, opened with write access.
			RegistryKey regKey = RegistryHelper.OpenOrCreateSubKey(Registry.CurrentUser, REGISTRY_ROOT, RegistryKeyPermissionCheck.ReadWriteSubTree);
			if (regKey != null)
				regKey.SetValue("Settings", doc.OuterXml);
			BusySaving = false;
		}
		#endregion
	}
}
