/*
 * Builds the Office ribbon and cell context-menu XML for the add-in, and answers the callbacks
 * that Office invokes by name from that XML: images, enabled, visible and pressed states, and
 * button clicks. State is shared through static fields. Init stores the services and subscribes to
 * host info changes, RibbonLoaded captures the IRibbonUI and the loaded instance, and
 * InvalidateRibbon makes Office query every get callback again. Most click handlers check for an
 * active workbook and then pass the work to the controller found by the active workbook name, to a
 * form, or to a text or formatting helper, logging exceptions instead of letting them reach
 * Office. Handlers that change many cells wrap the work in SuspendScreenAndEvents and
 * RestoreScreenAndEvents, which save and restore Excel's screen updating and event states in
 * instance fields.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;
using JalbeVex;
using JalbeVex.Common;
using JalbeVex.Common.Services;
using JalbeVex.Common.Services.Events;
using JalbeVex.CommonForExcelAddins;
using static JalbeVex.CommonForExcelAddins.BaseRibbon;
using JalbeVex.CommonForExcelAddins.Globalization;
using JalbeVex.CommonForExcelAddins.Services;
using JalbeVex.CommonForExcelAddins.Utilities;
using Microsoft.Office.Interop.Excel;
using FormulaMath;
using FormulaMath.Forms;
using FormulaMath.Services;
using FormulaMath.Shortcuts;
using FormulaEvaluation;
using ClipboardTools;
using ExcelDialogAutomation;
using ObjectTracking;

namespace FormulaMath.Ribbon
{
	/// <summary>
	/// Must be COM-visible because Office calls the callback names written in the XML from
	/// GetCustomUI on this object through COM. Renaming a public callback without changing the
	/// matching attribute in the XML breaks that control.
	/// </summary>
	[ComVisible(true)]
	public class FormulaMathRibbon : ExcelRibbon, IDisposable, IDisposableEx
	{
		/// <summary>
		/// Keys for images embedded as assembly resources. GetImage(Images) turns each value into a
		/// resource name and throws for any value it does not handle.
		/// </summary>
		public enum Images
		{
			Info_16,
		}

		private Guid disposableId;

		/// <summary>
		/// Identifier used by the disposal tracking interface. The setter ignores Guid.Empty, so
		/// once an id is set it can only be replaced by another non-empty value.
		/// </summary>
		public Guid DisposableId
		{
			get
			{
				return disposableId;
			}
			set
			{
				if (!(value == Guid.Empty))
				{
					disposableId = value;
				}
			}
		}

		/// <summary>
		/// Called from the constructor and popped in Dispose, so an instance stays on the
		/// LiveChecker queue from construction until its first completed Dispose.
		/// </summary>
		public void LiveCheckerQueuePush()
		{
			LiveChecker.Push(this);
		}

		public void LiveCheckerQueuePop()
		{
			LiveChecker.Pop(this);
		}

		/// <summary>
		/// Set in RibbonLoaded and shared by all instances. While it is null, InvalidateRibbon does
		/// nothing.
		/// </summary>
		protected static IRibbonUI TheRibbon;

		/// <summary>
		/// The instance on which Office loaded the ribbon, set in RibbonLoaded. DisposeEx disposes
		/// it and clears the field.
		/// </summary>
		private static FormulaMathRibbon instance;

		private bool isDisposed;

		public bool IsDisposed
		{
			get
			{
				return isDisposed;
			}
			private set
			{
				isDisposed = value;
			}
		}

		/// <summary>
		/// Screen updating and event states saved by SuspendScreenAndEvents for
		/// RestoreScreenAndEvents. They start as true, so a restore with no earlier suspend turns
		/// both on.
		/// </summary>
		private bool previousScreenUpdating = true;

		private bool previousEnableEvents = true;

		public FormulaMathRibbon()
		{
			LiveCheckerQueuePush();
		}

		/// <summary>
		/// Static entry point for disposing the ribbon object that Office loaded. Once instance has
		/// been cleared, calling it again does nothing.
		/// </summary>
		public static void DisposeEx()
		{
			if (instance != null)
			{
				instance?.Dispose();
				instance = null;
			}
		}

		/// <summary>
		/// Runs the cleanup at most once, because IsDisposed is set only after both cleanup steps
		/// and a repeat call skips them. If a cleanup step throws, IsDisposed stays false and the
		/// LiveChecker pop is skipped.
		/// </summary>
		public void Dispose()
		{
			if (!IsDisposed)
			{
				DisposeManagedResources();
				DisposeNativeResources();
				IsDisposed = true;
				GC.SuppressFinalize(this);
				LiveCheckerQueuePop();
			}
		}

		/// <summary>
		/// Removes the handler that Init added and clears three of the static service fields;
		/// translator and initialized keep their values. Because the fields are static, every
		/// instance and every static callback then sees null, and GetTabLabel falls back to its
		/// default label through its catch.
		/// </summary>
		public void DisposeManagedResources()
		{
			ServiceLocator.GetHost().RemoveExcelInfoChangedHandler(OnExcelInfoChanged);
			config = null;
			clipboardService = null;
			logger = null;
		}

		public void DisposeNativeResources()
		{
		}

		private static ConfigData config;

		private static IClipboardService clipboardService;

		private static ILoggerService logger;

		private static Translator translator;

		private static bool initialized;

		/// <summary>
		/// Stores the services in static fields and subscribes OnExcelInfoChanged to host changes,
		/// so the host from ServiceLocator must already exist. DisposeManagedResources removes this
		/// same handler.
		/// </summary>
		public static void Init(ConfigData config, IClipboardService clipboardService, ILoggerService logger, Translator translator)
		{
			FormulaMathRibbon.config = config;
			FormulaMathRibbon.clipboardService = clipboardService;
			FormulaMathRibbon.logger = logger;
			FormulaMathRibbon.translator = translator;
			initialized = true;
			ServiceLocator.GetHost().AddExcelInfoChangedHandler(OnExcelInfoChanged);
		}

		/// <summary>
		/// Ignores the flag and invalidates on every notification, so each host change makes Office
		/// query the enabled, pressed and visible states again.
		/// </summary>
		private static void OnExcelInfoChanged(bool changed)
		{
			InvalidateRibbon();
		}

		/// <summary>
		/// Serves getImage for both ribbon and context-menu controls by matching the exact Id that
		/// Office passes. An Id without a branch here throws ArgumentOutOfRangeException, so any
		/// new control that uses getImage in the XML needs a branch. Many controls share an image;
		/// for example, every context-menu button uses the symbol image.
		/// </summary>
		public object GetImage(IRibbonControl control)
		{
			if (control.Id == "ButtonShowMathViewer")
			{
				return RibbonImageService.Images[RibbonImageService.ImageTypes.imgEquations_32];
			}
			if (control.Id == "x:buttonLiveEquations")
			{
				return RibbonImageService.Images[RibbonImageService.ImageTypes.imgEquations_32];
			}
			if (control.Id == "ButtonShowEquationlist")
			{
				return RibbonImageService.Images[RibbonImageService.ImageTypes.imgEquations_32];
			}
			if (control.Id == "ButtonLiveEquationsRefresh")
			{
				return RibbonImageService.Images[RibbonImageService.ImageTypes.imgRefresh_16];
			}
			if (control.Id == "ButtonDocumentor")
			{
				return RibbonImageService.Images[RibbonImageService.ImageTypes.imgCalcSheet_16];
			}
			if (control.Id == "ButtonShowBulkEquationWriter")
			{
				return RibbonImageService.Images[RibbonImageService.ImageTypes.imgCalcSheet_16];
			}
			if (control.Id == "ButtonShowPlotViewer")
			{
				return RibbonImageService.Images[RibbonImageService.ImageTypes.imgPlot_32];
			}
			if (control.Id == "ButtonConvertSubscriptText")
			{
				return RibbonImageService.Images[RibbonImageService.ImageTypes.imgSymbol_16];
			}
			if (control.Id == "ButtonModeller")
			{
				return RibbonImageService.Images[RibbonImageService.ImageTypes.imgWordExport_16];
			}
			if (control.Id == "ButtonCheckUnits")
			{
				return RibbonImageService.Images[RibbonImageService.ImageTypes.imgCheckUnits_16];
			}
			if (control.Id == "ButtonSuperScript")
			{
				return RibbonImageService.Images[RibbonImageService.ImageTypes.imgSuperScript_16];
			}
			if (control.Id == "ButtonSubScript")
			{
				return RibbonImageService.Images[RibbonImageService.ImageTypes.imgSubScript_16];
			}
			if (control.Id == "ContextMenuCell_Button_ConvertCellText")
			{
				return RibbonImageService.Images[RibbonImageService.ImageTypes.imgSymbol_16];
			}
			if (control.Id == "ContextMenuCell_AddToModel")
			{
				return RibbonImageService.Images[RibbonImageService.ImageTypes.imgSymbol_16];
			}
			if (control.Id == "ContextMenuCell_Button_ConvertCellText2")
			{
				return RibbonImageService.Images[RibbonImageService.ImageTypes.imgSymbol_16];
			}
			if (control.Id == "ContextMenuColumn_Button_ConvertCellText")
			{
				return RibbonImageService.Images[RibbonImageService.ImageTypes.imgSymbol_16];
			}
			if (control.Id == "ContextMenuCell_Button_ConvertCellText3")
			{
				return RibbonImageService.Images[RibbonImageService.ImageTypes.imgSymbol_16];
			}
			if (control.Id == "ContextMenuChartArea_AddToModel")
			{
				return RibbonImageService.Images[RibbonImageService.ImageTypes.imgSymbol_16];
			}
			if (control.Id == "ContextMenuPicture_AddToModel")
			{
				return RibbonImageService.Images[RibbonImageService.ImageTypes.imgSymbol_16];
			}
			throw new ArgumentOutOfRangeException(nameof(control), "No image for control: " + control.Id);
		}

		/// <summary>
		/// Returns the ribbon XML that Office requests at load. Callback attribute values name
		/// public methods of this class, and control ids are matched in GetImage, so the XML and
		/// those methods must be edited together. The add-in name from UpdateHelper is placed into
		/// two labels, and GetContextMenusXml supplies the context menus that sit after the ribbon
		/// element inside customUI.
		/// </summary>
		public override string GetCustomUI(string uiName)
		{
			// Controls declared with idQ use the x namespace, so the tab, the About group and its
			// split buttons can be shared with other add-ins that declare the same namespace; this
			// group is placed before that shared About group. onLoad points at RibbonLoaded, which
			// captures the IRibbonUI that invalidation needs. Most controls use the shared
			// GetEnabled, while the superscript and subscript buttons have their own getEnabled
			// callbacks.
			return "\r\n\t\t\t\t\t<customUI xmlns='http://schemas.microsoft.com/office/2009/07/customui' xmlns:x='FDnameSpace' loadImage='LoadImage' onLoad='RibbonLoaded'>\r\n\t\t\t\t\t  <ribbon>\r\n\t\t\t\t\t\t<tabs>\r\n\t\t\t\t\t\t  <tab idQ='x:JalbeVexTab' label='JalbeVex' keytip='FD'>\r\n\t\t\t\t\t\t\t <group id='GroupMath' label='Math' insertBeforeQ='x:JalbeVexAboutGroup'>\r\n"
				+ "\r\n\t\t\t\t\t\t\t\t<box id='BoxMath' boxStyle='vertical'>\r\n\t\t\t\t\t\t\t\t\t<toggleButton \r\n\t\t\t\t\t\t\t\t\t\tid='ButtonShowMathViewer' \r\n\t\t\t\t\t\t\t\t\t\tlabel='Math Viewer' \r\n\t\t\t\t\t\t\t\t\t\tgetImage='GetImage' \r\n\t\t\t\t\t\t\t\t\t\tsize='normal' \r\n\t\t\t\t\t\t\t\t\t\tgetPressed='OnToggleButtonMathML_GetPressed' \r\n\t\t\t\t\t\t\t\t\t\tgetEnabled='GetEnabled' \r\n\t\t\t\t\t\t\t\t\t\tonAction='OnButtonMathML_Clicked' \r\n\t\t\t\t\t\t\t\t\t\tscreentip='Math equation viewer' \r\n\t\t\t\t\t\t\t\t\t\tsupertip='Show the formula as a math equation.' \r\n\t\t\t\t\t\t\t\t\t/>\r\n\r\n\t\t\t\t\t\t\t\t\t<splitButton idQ='x:splitButtonLiveEquations' size='normal' >\r\n\t\t\t\t\t\t\t\t\t\t<button idQ='x:buttonLiveEquations' getImage='GetImage' label='Live Equations' />\r\n\r\n\t\t\t\t\t\t\t\t\t\t<menu id='menuLiveEquations'>\r\n\r\n\t\t\t\t\t\t\t\t\t\t\t<button \r\n\t\t\t\t\t\t\t\t\t\t\t\tid='ButtonShowEquationlist' \r\n\t\t\t\t\t\t\t\t\t\t\t\tlabel='Manage Live Equations...' \r\n\t\t\t\t\t\t\t\t\t\t\t\tgetImage='GetImage' \r\n\t\t\t\t\t\t\t\t\t\t\t\tonAction='OnButtonEquationList_Clicked' \r\n\t\t\t\t\t\t\t\t\t\t\t\tscreentip='View and manage all live equations in this workbook' \r\n\t\t\t\t\t\t\t\t\t\t\t\tsupertip='View and manage all live equations in this workbook.' \r\n\t\t\t\t\t\t\t\t\t\t\t/>\r\n\r\n\t\t\t\t\t\t\t\t\t\t\t<menuSeparator id='menuLiveEquations_separator1' />\r\n\r\n\t\t\t\t\t\t\t\t\t\t\t<checkBox \r\n\t\t\t\t\t\t\t\t\t\t\t\tid='CheckboxLiveEquationsAutoUpdate' \r\n\t\t\t\t\t\t\t\t\t\t\t\tlabel='Auto-Update Live Equations?'  \r\n\t\t\t\t\t\t\t\t\t\t\t\tgetEnabled='GetEnabled'\r\n\t\t\t\t\t\t\t\t\t\t\t\tgetPressed ='CheckboxLiveEquationsAutoUpdate_GetPressed'\r\n\t\t\t\t\t\t\t\t\t\t\t\tonAction='CheckboxLiveEquationsAutoUpdate_Clicked'\r\n\t\t\t\t\t\t\t\t\t\t\t\tscreentip='Auto-update live equations whenever the underlying formulas change' \r\n\t\t\t\t\t\t\t\t\t\t\t\tsupertip='Auto-update live equations whenever the underlying formulas change'\r\n\t\t\t\t\t\t\t\t\t\t\t/>\r\n\r\n\t\t\t\t\t\t\t\t\t\t\t<button\t \r\n\t\t\t\t\t\t\t\t\t\t\t\tid='ButtonLiveEquationsRefresh' \r\n\t\t\t\t\t\t\t\t\t\t\t\tlabel='Refresh All Live Equations' \r\n\t\t\t\t\t\t\t\t\t\t\t\tgetImage='GetImage' \r\n\t\t\t\t\t\t\t\t\t\t\t\tgetEnabled='GetEnabled' \r\n\t\t\t\t\t\t\t\t\t\t\t\tscreentip='Force a refresh of all live equations' \r\n\t\t\t\t\t\t\t\t\t\t\t\tsupertip='Force a refresh of all live equations'\r\n\t\t\t\t\t\t\t\t\t\t\t\tonAction='ButtonLiveEquationsRefresh_Click'\r\n\t\t\t\t\t\t\t\t\t\t\t/>\r\n\r\n\t\t\t\t\t\t\t\t\t\t</menu>\r\n\r\n\t\t\t\t\t\t\t\t\t</splitButton>\r\n\r\n\t\t\t\t\t\t\t\t\t<button\r\n\t\t\t\t\t\t\t\t\t\tid='ButtonDocumentor' \r\n\t\t\t\t\t\t\t\t\t\tlabel='Calculation Sheet' \r\n\t\t\t\t\t\t\t\t\t\tgetImage='GetImage' \r\n\t\t\t\t\t\t\t\t\t\tonAction='OnButtonDocumentor_Click'\r\n\t\t\t\t\t\t\t\t\t/>\r\n\r\n\t\t\t\t\t\t\t\t\t<toggleButton \r\n\t\t\t\t\t\t\t\t\t\tid='ButtonShowBulkEquationWriter' \r\n\t\t\t\t\t\t\t\t\t\tlabel='Bulk Equation Writer' \r\n\t\t\t\t\t\t\t\t\t\tgetImage='GetImage' \r\n\t\t\t\t\t\t\t\t\t\tsize='normal' \r\n\t\t\t\t\t\t\t\t\t\tgetPressed='OnToggleButtonBulkEquationWriter_GetPressed' \r\n\t\t\t\t\t\t\t\t\t\tgetEnabled='GetEnabled' \r\n\t\t\t\t\t\t\t\t\t\tonAction='OnButtonBulkEquationWriter_Clicked' \r\n\t\t\t\t\t\t\t\t\t\tscreentip='Bulk equation writer' \r\n\t\t\t\t\t\t\t\t\t\tsupertip='Add multiple equations to the worksheet at once.' \r\n\t\t\t\t\t\t\t\t\t/>\r\n\r\n\t\t\t\t\t\t\t\t\t<button \r\n\t\t\t\t\t\t\t\t\t\tid='ButtonShowPlotViewer' \r\n\t\t\t\t\t\t\t\t\t\tlabel='Plot' \r\n\t\t\t\t\t\t\t\t\t\tgetImage='GetImage' \r\n\t\t\t\t\t\t\t\t\t\tsize='normal' \r\n\t\t\t\t\t\t\t\t\t\tgetEnabled='GetEnabled' \r\n\t\t\t\t\t\t\t\t\t\tonAction='OnButtonPlot_Clicked' \r\n\t\t\t\t\t\t\t\t\t\tscreentip='Plot viewer' \r\n\t\t\t\t\t\t\t\t\t\tsupertip='Plot the formula.' \r\n\t\t\t\t\t\t\t\t\t/>\r\n\r\n\t\t\t\t\t\t\t\t\t<button \r\n\t\t\t\t\t\t\t\t\t\tid='ButtonConvertSubscriptText' \r\n\t\t\t\t\t\t\t\t\t\tlabel='Transform Text' \r\n\t\t\t\t\t\t\t\t\t\tgetImage='GetImage' \r\n\t\t\t\t\t\t\t\t\t\tsize='normal' \r\n\t\t\t\t\t\t\t\t\t\tonAction='OnButtonConvertSubscriptText_Click' \r\n\t\t\t\t\t\t\t\t\t\tgetEnabled='GetEnabled' \r\n\t\t\t\t\t\t\t\t\t\tscreentip='Convert cell text: Greek names, subscripts, superscripts' \r\n\t\t\t\t\t\t\t\t\t\tsupertip='Convert cell text: (Greek names to symbols and underscores to subscripts).' \r\n\t\t\t\t\t\t\t\t\t/>\r\n\t\t\t\t\t\t\t\t\t<dynamicMenu \r\n\t\t\t\t\t\t\t\t\t\tid='DynamicNumberFormat' \r\n\t\t\t\t\t\t\t\t\t\tlabel='Unit Formats' \r\n\t\t\t\t\t\t\t\t\t\tgetContent='GetNumberFormatMenuContent' \r\n\t\t\t\t\t\t\t\t\t\tinvalidateContentOnDrop='true' \r\n\t\t\t\t\t\t\t\t\t\tgetEnabled='GetEnabled' \r\n\t\t\t\t\t\t\t\t\t\tscreentip='Number formats' \r\n\t\t\t\t\t\t\t\t\t\tsupertip='Custom number formats.' \r\n\t\t\t\t\t\t\t\t\t/>\r\n                                    <button \r\n\t\t\t\t\t\t\t\t\t\tid='ButtonModeller' \r\n\t\t\t\t\t\t\t\t\t\tlabel='Word Writer' \r\n\t\t\t\t\t\t\t\t\t\tgetImage='GetImage' \r\n\t\t\t\t\t\t\t\t\t\tsize='normal' \r\n\t\t\t\t\t\t\t\t\t\tonAction='OnButtonModeller_Click' \r\n\t\t\t\t\t\t\t\t\t\tgetEnabled='GetEnabled' \r\n\t\t\t\t\t\t\t\t\t\tscreentip='Create formula model' \r\n\t\t\t\t\t\t\t\t\t\tsupertip='Create formula model.' \r\n\t\t\t\t\t\t\t\t\t/>\r\n"
				+ "\r\n\t\t\t\t\t\t\t\t</box>\r\n\t\t\t\t\t\t\t\t<separator id='MySubscriptSeparator' />\r\n\t\t\t\t\t\t\t\t<box id='BoxSubscript' boxStyle='vertical'>\r\n\t\t\t\t\t\t\t\t\t<toggleButton \r\n\t\t\t\t\t\t\t\t\t\tid='ButtonSuperScript' \r\n\t\t\t\t\t\t\t\t\t\tgetImage='GetImage' \r\n\t\t\t\t\t\t\t\t\t\tonAction='OnButtonSuperScript_Click' \r\n\t\t\t\t\t\t\t\t\t\tgetPressed='OnToggleButtonSuperScript_GetPressed' \r\n\t\t\t\t\t\t\t\t\t\tgetEnabled='OnToggleButtonSuperScript_GetEnabled' \r\n\t\t\t\t\t\t\t\t\t\tscreentip='Superscript (Ctrl+?)' \r\n\t\t\t\t\t\t\t\t\t\tsupertip='Type very small letters just above the line of text.' \r\n\t\t\t\t\t\t\t\t\t/>\r\n\t\t\t\t\t\t\t\t\t<toggleButton \r\n\t\t\t\t\t\t\t\t\t\tid='ButtonSubScript' \r\n\t\t\t\t\t\t\t\t\t\tgetImage='GetImage' \r\n\t\t\t\t\t\t\t\t\t\tonAction='OnButtonSubScript_Click' \r\n\t\t\t\t\t\t\t\t\t\tgetPressed='OnToggleButtonSubScript_GetPressed' \r\n\t\t\t\t\t\t\t\t\t\tgetEnabled='OnToggleButtonSubScript_GetEnabled' \r\n\t\t\t\t\t\t\t\t\t\tscreentip='Subscript (Ctrl+=)' supertip='Type very small letters just below the line of text.' \r\n\t\t\t\t\t\t\t\t\t/>\r\n\t\t\t\t\t\t\t\t</box>\r\n\t\t\t\t\t\t\t</group>\r\n\t\t\t\t\t\t\t<group idQ='x:JalbeVexAboutGroup' label='About'>\r\n\r\n\t\t\t\t\t\t\t\t<splitButton idQ='x:splitButtonShortcuts' size='normal' >\r\n\t\t\t\t\t\t\t\t\t<button idQ='x:buttonShortcuts' imageMso='CharacterBorder' label='Keyboard Shortcuts' />\r\n\t\t\t\t\t\t\t\t\t<menu idQ='x:menuShortcuts'>\r\n\t\t\t\t\t\t\t\t\t\t<button id='buttonShortcuts' label='"
				+ UpdateHelper.GetAddinName()
				+ " Shortcuts...' onAction='OnButtonShowShortcuts_Click' imageMso='CharacterBorder' />\r\n\t\t\t\t\t\t\t\t\t</menu>\r\n\t\t\t\t\t\t\t\t</splitButton>\r\n\r\n\t\t\t\t\t\t\t\t<splitButton idQ='x:splitButtonHelp' size='normal' >\r\n\t\t\t\t\t\t\t\t\t<button idQ='x:buttonHelp' imageMso='Help' label='Help' />\r\n\t\t\t\t\t\t\t\t\t<menu idQ='x:menuAbout'>\r\n\t\t\t\t\t\t\t\t\t\t<menu id='menuShortcutsFDMATH' label='"
				+ UpdateHelper.GetAddinName()
				+ "'>\r\n\t\t\t\t\t\t\t\t\t\t\t<button id='buttonUpdate' label='Check for Updates...' onAction='OnCheckForUpdates' imageMso='ViewOnlineConnection' />\r\n\t\t\t\t\t\t\t\t\t\t\t<button id='buttonLicenses' label='License...' onAction='OnButtonLicense_Click' imageMso='ShowCertificatesPage' />\r\n\t\t\t\t\t\t\t\t\t\t\t<button id='buttonAbout1' label='About...' onAction='OnButtonAbout_Click' imageMso='Info' />\r\n\t\t\t\t\t\t\t\t\t\t</menu>\r\n\t\t\t\t\t\t\t\t\t</menu>\r\n\t\t\t\t\t\t\t\t</splitButton>\r\n\r\n\t\t\t\t\t\t\t</group>\r\n\t\t\t\t\t\t</tab>\r\n\t\t\t\t\t</tabs>\r\n\t\t\t\t</ribbon>\r\n"
				+ GetContextMenusXml()
				+ "\r\n\t\t\t</customUI>";
		}

		/// <summary>
		/// Adds buttons to Excel's built-in cell, row, column, formula bar, chart area and picture
		/// context menus. The three convert buttons on the cell, row and column menus share one set
		/// of visibility, enabled and click callbacks. The three add-to-model buttons share
		/// GetVisibleForSelectionMode and ContextMenu_AddToMmodel_Click. Each button still needs
		/// its own id and a branch in GetImage.
		/// </summary>
		private string GetContextMenusXml()
		{
			return "\r\n\t\t\t\t\t<contextMenus> \r\n\r\n\t\t\t\t\t\t<contextMenu idMso='ContextMenuCell'>\r\n\t\t\t\t\t\t\t<menuSeparator id='MySeparator_Cell' />\r\n\t\t\t\t\t\t\t<button \r\n\t\t\t\t\t\t\t\tid='ContextMenuCell_Button_ConvertCellText' \r\n\t\t\t\t\t\t\t\t\tlabel='Convert cell text (Greek letters and subscripts)' \r\n\t\t\t\t\t\t\t\t\tscreentip='Transform cell text (Greek names to symbols and underscores to subscripts).' \r\n\t\t\t\t\t\t\t\t\tgetImage='GetImage' \r\n\t\t\t\t\t\t\t\t\tgetVisible='ContextMenuCell_ConvertCellText_GetVisible' \r\n\t\t\t\t\t\t\t\t\tgetEnabled='ContextMenuCell_ConvertCellText_GetEnabled' \r\n\t\t\t\t\t\t\t\t\tonAction='ContextMenuCell_ConvertCellText_Click' \r\n\t\t\t\t\t\t\t\t/>\r\n\t\t\t\t\t\t\t<button \r\n\t\t\t\t\t\t\t\tid='ContextMenuCell_AddToModel' \r\n\t\t\t\t\t\t\t\tgetVisible='GetVisibleForSelectionMode' \r\n\t\t\t\t\t\t\t\tlabel='Add to model' \r\n\t\t\t\t\t\t\t\tscreentip='Add to model' \r\n\t\t\t\t\t\t\t\tgetImage='GetImage' \r\n\t\t\t\t\t\t\t\tonAction='ContextMenu_AddToMmodel_Click' \r\n\t\t\t\t\t\t\t/>\r\n\t\t\t\t\t\t</contextMenu>\r\n\r\n\t\t\t\t\t\t<contextMenu idMso='ContextMenuRow'>\r\n\t\t\t\t\t\t\t<menuSeparator id='MySeparator_Row' />\r\n\t\t\t\t\t\t\t<button \r\n\t\t\t\t\t\t\t\tid='ContextMenuCell_Button_ConvertCellText2' \r\n\t\t\t\t\t\t\t\tlabel='Convert cell text (Greek letters and subscripts)' \r\n\t\t\t\t\t\t\t\tscreentip='Transform cell text (Greek names to symbols and underscores to subscripts).' \r\n\t\t\t\t\t\t\t\tgetImage='GetImage' \r\n\t\t\t\t\t\t\t\tgetVisible='ContextMenuCell_ConvertCellText_GetVisible' \r\n\t\t\t\t\t\t\t\tgetEnabled='ContextMenuCell_ConvertCellText_GetEnabled' \r\n\t\t\t\t\t\t\t\tonAction='ContextMenuCell_ConvertCellText_Click' \r\n\t\t\t\t\t\t\t/>\r\n\t\t\t\t\t\t</contextMenu>\r\n\r\n\t\t\t\t\t\t<contextMenu idMso='ContextMenuColumn'>\r\n\t\t\t\t\t\t\t<menuSeparator id='MySeparator_Colunm' />\r\n\t\t\t\t\t\t\t<button \r\n\t\t\t\t\t\t\t\tid='ContextMenuColumn_Button_ConvertCellText' \r\n\t\t\t\t\t\t\t\tlabel='Convert cell text (Greek letters and subscripts)' \r\n\t\t\t\t\t\t\t\tscreentip='Transform cell text (Greek names to symbols and underscores to subscripts).' \r\n\t\t\t\t\t\t\t\tgetImage='GetImage'  \r\n\t\t\t\t\t\t\t\tgetVisible='ContextMenuCell_ConvertCellText_GetVisible' \r\n\t\t\t\t\t\t\t\tgetEnabled='ContextMenuCell_ConvertCellText_GetEnabled' \r\n\t\t\t\t\t\t\t\tonAction='ContextMenuCell_ConvertCellText_Click' \r\n\t\t\t\t\t\t\t/>\r\n\t\t\t\t\t\t</contextMenu>\r\n\r\n\t\t\t\t\t\t<contextMenu idMso='ContextMenuFormulaBar'>\r\n\t\t\t\t\t\t\t<menuSeparator id='MySeparator_FormulaBar' />\r\n\t\t\t\t\t\t\t<button \r\n\t\t\t\t\t\t\t\tid='ContextMenuCell_Button_ConvertCellText3' \r\n\t\t\t\t\t\t\t\tlabel='Convert to Greek symbols' \r\n\t\t\t\t\t\t\t\tscreentip='Convert selected text (or all text if no selection exists) to Greek symbols.' \r\n\t\t\t\t\t\t\t\tgetImage='GetImage' \r\n\t\t\t\t\t\t\t\tonAction='ContextMenuCell_ConvertFormulaBarText_Click' \r\n\t\t\t\t\t\t\t/>\r\n\t\t\t\t\t\t</contextMenu>\r\n\r\n\t\t\t\t\t\t<contextMenu idMso='ContextMenuChartArea'>\r\n\t\t\t\t\t\t\t<menuSeparator id='MySeparator_ChartArea' />\r\n\t\t\t\t\t\t\t<button \r\n\t\t\t\t\t\t\t\tid='ContextMenuChartArea_AddToModel' \r\n\t\t\t\t\t\t\t\tgetVisible='GetVisibleForSelectionMode' \r\n\t\t\t\t\t\t\t\tlabel='Add to model' \r\n\t\t\t\t\t\t\t\tscreentip='Add to model' \r\n\t\t\t\t\t\t\t\tgetImage='GetImage' \r\n\t\t\t\t\t\t\t\tonAction='ContextMenu_AddToMmodel_Click' \r\n\t\t\t\t\t\t\t/>\r\n\t\t\t\t\t\t</contextMenu>\r\n\r\n\t\t\t\t\t\t<contextMenu idMso='ContextMenuPicture'>\r\n\t\t\t\t\t\t\t<menuSeparator id='MySeparator_Picture' />\r\n\t\t\t\t\t\t\t<button \r\n\t\t\t\t\t\t\t\tid='ContextMenuPicture_AddToModel' \r\n\t\t\t\t\t\t\t\tgetVisible='GetVisibleForSelectionMode' \r\n\t\t\t\t\t\t\t\tlabel='Add to model' screentip='Add to model' \r\n\t\t\t\t\t\t\t\tgetImage='GetImage' \r\n\t\t\t\t\t\t\t\tonAction='ContextMenu_AddToMmodel_Click' \r\n\t\t\t\t\t\t\t/>\r\n\t\t\t\t\t\t</contextMenu>\r\n\r\n<!--\r\nmenus for adding elements to model:\r\nContextMenuPicture\r\nContextMenuChartArea\r\nContextMenuChartPlotArea\r\n\r\nEquations:\r\nContextMenuShape\r\nContextMenuTextEdit\r\n-->\r\n\r\n\t\t\t\t\t</contextMenus>";
		}

		/// <summary>
		/// Calls the static Images overload rather than the IRibbonControl one, because the
		/// argument is an enum value.
		/// </summary>
		public object buttonAboutTop_GetImage(IRibbonControl control)
		{
			return GetImage(Images.Info_16);
		}

		/// <summary>
		/// Loads the image from a manifest resource whose name is the resource prefix plus the
		/// image name; for Info_16 that is FormulaMath.Resources.imgInfo_16. Any other enum value
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		internal static Image GetImage(Images image)
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			string[] manifestResourceNames = executingAssembly.GetManifestResourceNames();
			string resourceName = "FormulaMath.Resources.";
			if (image == Images.Info_16)
			{
				resourceName += "imgInfo_16";
				return Image.FromStream(executingAssembly.GetManifestResourceStream(resourceName));
			}
			throw new ArgumentOutOfRangeException(nameof(image), "Image resource name not handled yet: " + image.ToString());
		}

		/// <summary>
		/// Shows the convert button only when the Excel selection is a Range, so it is hidden for
		/// selections such as shapes or charts. Any COM failure while reading the selection also
		/// hides it.
		/// </summary>
		public bool ContextMenuCell_ConvertCellText_GetVisible(IRibbonControl rControl)
		{
			bool result;
			try
			{
				result = ExcelDnaHelper.Instance.App.Selection is Microsoft.Office.Interop.Excel.Range;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Enabled when the license is valid, the selection is a Range and at least one window of
		/// the active workbook is visible; in that case the license check decides the final value.
		/// Any exception disables the button.
		/// </summary>
		public bool ContextMenuCell_ConvertCellText_GetEnabled(IRibbonControl rControl)
		{
			bool result;
			try
			{
				if (!Global.License.IsValid())
				{
					result = false;
				}
				else
				{
					bool flag = ((Microsoft.Office.Interop.Excel.Application)ExcelDnaHelper.Instance.App).Selection is Microsoft.Office.Interop.Excel.Range;
					if (!IsNoWorkbookWindowVisible() && flag)
					{
						result = Global.License.IsValid();
					}
					else
					{
						result = false;
					}
				}
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Passes the current Excel selection to the word writer held by the modeller form. The
		/// cast to FormWordWriter and the call are not inside a try block here, so any exception
		/// they raise reaches the caller.
		/// </summary>
		public void ContextMenu_AddToMmodel_Click(IRibbonControl control)
		{
			((FormWordWriter)Global.GetModellerForm()).WordWriter.AddExcelSelection();
		}

		/// <summary>
		/// Converts the text of the selected cells while screen updating and events are off. The
		/// finally block restores the saved states even when the conversion throws, and the error
		/// is logged rather than shown to the user.
		/// </summary>
		public void ContextMenuCell_ConvertCellText_Click(IRibbonControl control)
		{
			try
			{
				SuspendScreenAndEvents();
				TextTransformer.ConvertCellText(true, true, Settings.Instance.TextTransformGroupingCharacters);
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
			finally
			{
				RestoreScreenAndEvents();
			}
		}

		/// <summary>
		/// Runs the clipboard copy from the formula-bar menu inside the same suspend and restore
		/// wrapper, logging any exception.
		/// </summary>
		public void ContextMenuCell_ConvertFormulaBarText_Click(IRibbonControl control)
		{
			try
			{
				SuspendScreenAndEvents();
				ClipboardCopier.CopyTextToClipboard();
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
			finally
			{
				RestoreScreenAndEvents();
			}
		}

		public string ContextMenuWorkbook_PinSheet_GetLabel(IRibbonControl control)
		{
			return "Pin sheet";
		}

		public bool ContextMenuWorkbook_PinSheet_GetVisible(IRibbonControl rControl)
		{
			return true;
		}

		public void ContextMenuFormulaBar_Button_Settings_Click(IRibbonControl control)
		{
		}

		/// <summary>
		/// Pressed whenever a workbook is active. A failure while asking the host counts as not
		/// pressed.
		/// </summary>
		public bool ButtonShowNavTab_GetPressed(IRibbonControl rControl)
		{
			bool result;
			try
			{
				result = ServiceLocator.GetHost().ActiveWorkbook != null;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Uses the signature of a repurposed built-in command: setting cancel to false lets
		/// Excel's own command run after SelectCellOnBeforeRenameSheets.
		/// </summary>
		public void SheetRename_Click(IRibbonControl control, ref bool cancel)
		{
			try
			{
				cancel = false;
				Global.GetInstance().SelectCellOnBeforeRenameSheets();
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
		}

		/// <summary>
		/// Leaves cancel false so the built-in command runs unchanged.
		/// </summary>
		public void WorkbookTabs_Click(IRibbonControl control, ref bool cancel)
		{
			cancel = false;
		}

		/// <summary>
		/// Has three outcomes. A failed check shows an error box. A result with an available update
		/// queues the toast through ExcelAsyncUtil.QueueAsMacro, so the toast is created when Excel
		/// can run macro code. Otherwise a box says the installed version is current. The message
		/// boxes are owned by Excel's cached main window handle.
		/// </summary>
		public void OnCheckForUpdates(IRibbonControl control)
		{
			try
			{
				if (ExcelDnaHelper.Instance.TryCheckForUpdates(out UpdateHelper.UpdateInfo updateInfo))
				{
					if (updateInfo != null && updateInfo.IsUpdateAvailable())
					{
						ExcelAsyncUtil.QueueAsMacro(delegate
						{
							new FormUpdateToast(updateInfo, 10, ServiceLocator.GetHost().GetAppCaption()).Show();
						});
					}
					else
					{
						MessageBox.Show(NativeWindow.FromHandle(ExcelDnaHelper.Instance.AppHwndCached), "You have the latest version.", "No updates", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
				}
				else
				{
					MessageBox.Show(NativeWindow.FromHandle(ExcelDnaHelper.Instance.AppHwndCached), "Update check failed. Please check your internet connection.", "Failed", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
		}

		public void OnShowFixUnusedCustomStyles(IRibbonControl control)
		{
		}

		public void OnShowFixBlanksCells(IRibbonControl control)
		{
		}

		public bool OnButtonShowNavForm_GetEnabled(IRibbonControl rControl)
		{
			return IsLicensedWithActiveCell();
		}

		public bool OnCheckForUpdates_GetEnabled(IRibbonControl rControl)
		{
			return IsLicensedWithActiveCell();
		}

		/// <summary>
		/// True when the license is valid, the host has an application with an active cell, a
		/// workbook is active and Excel is not editing a cell. Any exception, such as a COM error
		/// while Excel is busy, gives false.
		/// </summary>
		private static bool IsLicensedWithActiveCell()
		{
			bool result;
			try
			{
				if (!Global.License.IsValid())
				{
					result = false;
				}
				else if (ServiceLocator.GetHost().App != null && ((Microsoft.Office.Interop.Excel.Application)ServiceLocator.GetHost().App).ActiveCell != null)
				{
					result = ServiceLocator.GetHost().ActiveWorkbook != null && !ServiceLocator.GetHost().IsExcelInEditMode;
				}
				else
				{
					result = false;
				}
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// The getEnabled callback shared by most ribbon controls. It needs a valid license, an
		/// active workbook and Excel not in cell edit mode; unlike IsLicensedWithActiveCell, it
		/// does not check for an active cell.
		/// </summary>
		public bool GetEnabled(IRibbonControl rControl)
		{
			bool result;
			try
			{
				if (!Global.License.IsValid())
				{
					result = false;
				}
				else
				{
					result = ServiceLocator.GetHost().ActiveWorkbook != null && !ServiceLocator.GetHost().IsExcelInEditMode;
				}
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Sets the visibility of the add-to-model buttons: they show when the license is valid and
		/// Global reports selection mode. Any exception hides them.
		/// </summary>
		public bool GetVisibleForSelectionMode(IRibbonControl rControl)
		{
			bool result;
			try
			{
				if (!Global.License.IsValid())
				{
					result = false;
				}
				else
				{
					result = Global.IsInSelectionMode();
				}
			}
			catch
			{
				result = false;
			}
			return result;
		}

		public bool OnButtonShowShortcuts_GetEnabled(IRibbonControl rControl)
		{
			return IsLicensedWithActiveCell();
		}

		public bool JalbeVexTab_GetVisible(IRibbonControl rControl)
		{
			return true;
		}

		/// <summary>
		/// Makes Office call every get callback again on its next refresh. Before RibbonLoaded has
		/// run it does nothing, and exceptions from Invalidate are swallowed so that callers such
		/// as click handlers keep running.
		/// </summary>
		internal static void InvalidateRibbon()
		{
			try
			{
				if (TheRibbon != null)
				{
					TheRibbon.Invalidate();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Office calls this when it loads the XML. It stores the IRibbonUI and this object in
		/// static fields, so the most recently loaded instance is the one DisposeEx disposes.
		/// </summary>
		public void RibbonLoaded(IRibbonUI ribbon)
		{
			TheRibbon = ribbon;
			instance = this;
		}

		/// <summary>
		/// Returns the upper-case form of the label when the configured Excel version number is 15,
		/// and the mixed-case form otherwise. If config is null or reading it throws, the
		/// mixed-case form is returned.
		/// </summary>
		public string GetTabLabel(IRibbonControl control)
		{
			string result;
			try
			{
				int excelVersionNumber = config.ExcelVersionNumber;
				string label = "JalbeVex";
				if (excelVersionNumber == 15)
				{
					label = "JALBEVEX";
				}
				result = label;
			}
			catch
			{
				result = "JalbeVex";
			}
			return result;
		}

		public void OnButtonShowShortcuts_Click(IRibbonControl control)
		{
			try
			{
				ShortcutManager.ShowFormShortcutManager();
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
		}

		/// <summary>
		/// With no active workbook, the click only invalidates the ribbon so Office refreshes the
		/// enabled states. Otherwise the controller for the active workbook name shows its equation
		/// list.
		/// </summary>
		public void OnButtonEquationList_Clicked(IRibbonControl control)
		{
			try
			{
				if (ServiceLocator.GetHost().ActiveWorkbook == null)
				{
					InvalidateRibbon();
				}
				else
				{
					Global.GetWorkbookController(ServiceLocator.GetHost().GetActiveWorkbookName()).ShowEquationList();
				}
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
		}

		/// <summary>
		/// pressed is the new toggle state from Office: true shows the math viewer of the active
		/// workbook's controller, and false hides it. With no workbook, the ribbon is invalidated
		/// so that OnToggleButtonMathML_GetPressed resets the button.
		/// </summary>
		public void OnButtonMathML_Clicked(IRibbonControl control, bool pressed)
		{
			try
			{
				if (ServiceLocator.GetHost().ActiveWorkbook == null)
				{
					InvalidateRibbon();
				}
				else if (pressed)
				{
					Global.GetWorkbookController(ServiceLocator.GetHost().GetActiveWorkbookName()).ShowMathViewer();
				}
				else
				{
					Global.GetWorkbookController(ServiceLocator.GetHost().GetActiveWorkbookName()).HideMathViewer();
				}
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
		}

		/// <summary>
		/// Follows the same pattern as the math viewer toggle, for the bulk writer of the active
		/// workbook's controller.
		/// </summary>
		public void OnButtonBulkEquationWriter_Clicked(IRibbonControl control, bool pressed)
		{
			try
			{
				if (ServiceLocator.GetHost().ActiveWorkbook == null)
				{
					InvalidateRibbon();
				}
				else if (pressed)
				{
					Global.GetWorkbookController(ServiceLocator.GetHost().GetActiveWorkbookName()).ShowBulkWriter();
				}
				else
				{
					Global.GetWorkbookController(ServiceLocator.GetHost().GetActiveWorkbookName()).HideBulkWriter();
				}
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
		}

		/// <summary>
		/// Each click opens a new modeless units form.
		/// </summary>
		public void OnButtonCheckUnits_Click(IRibbonControl control)
		{
			try
			{
				FormUnits formUnits = new FormUnits();
				formUnits.Show();
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
		}

		/// <summary>
		/// Each click opens a new modeless documentor form, and the call returns without waiting
		/// for it.
		/// </summary>
		public void OnButtonDocumentor_Click(IRibbonControl control)
		{
			try
			{
				FormDocumentor formDocumentor = new FormDocumentor();
				formDocumentor.Show();
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
		}

		/// <summary>
		/// Passes the request to Global and logs any exception.
		/// </summary>
		public void OnButtonForceGC_Click(IRibbonControl control)
		{
			try
			{
				Global.ForceGarbageCollection();
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
		}

		/// <summary>
		/// Returns quietly when no workbook is active. Exceptions from the refresh are swallowed
		/// without being logged.
		/// </summary>
		public void ButtonLiveEquationsRefresh_Click(IRibbonControl rControl)
		{
			try
			{
				if (ServiceLocator.GetHost().ActiveWorkbook == null)
				{
					return;
				}
				Global.ForceLiveEquationsRefresh();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Opens a new modeless plot form when a workbook is active. Exceptions are swallowed
		/// without being logged.
		/// </summary>
		public void OnButtonPlot_Clicked(IRibbonControl rControl)
		{
			try
			{
				if (ServiceLocator.GetHost().ActiveWorkbook == null)
				{
					return;
				}
				FormPlot formPlot = new FormPlot();
				formPlot.Show();
			}
			catch
			{
			}
		}

		/// <summary>
		/// The checkbox shows the inverse of the pause setting, so a pause value of false shows as
		/// pressed. If the setting cannot be read, the checkbox reports pressed.
		/// </summary>
		public bool CheckboxLiveEquationsAutoUpdate_GetPressed(IRibbonControl rControl)
		{
			bool result;
			try
			{
				result = !Settings.Instance.LiveEquations_PauseAutoUpdates;
			}
			catch
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Pressed when a workbook is active and its controller reports the math viewer as visible.
		/// The &amp;&amp; skips the controller lookup when no workbook is active.
		/// </summary>
		public bool OnToggleButtonMathML_GetPressed(IRibbonControl rControl)
		{
			bool result;
			try
			{
				result = ServiceLocator.GetHost().ActiveWorkbook != null && Global.GetWorkbookController(ServiceLocator.GetHost().GetActiveWorkbookName()).IsMathViewerVisible();
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Mirrors the math viewer getter, asking the controller whether the bulk writer is
		/// visible.
		/// </summary>
		public bool OnToggleButtonBulkEquationWriter_GetPressed(IRibbonControl rControl)
		{
			bool result;
			try
			{
				result = ServiceLocator.GetHost().ActiveWorkbook != null && Global.GetWorkbookController(ServiceLocator.GetHost().GetActiveWorkbookName()).IsBulkWriterVisible();
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Stores the inverse of the new checkbox state to match
		/// CheckboxLiveEquationsAutoUpdate_GetPressed, so checking the box sets the pause to false.
		/// </summary>
		public void CheckboxLiveEquationsAutoUpdate_Clicked(IRibbonControl control, bool pressed)
		{
			try
			{
				Settings.Instance.LiveEquations_PauseAutoUpdates = !pressed;
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
		}

		/// <summary>
		/// Screen updating and events are turned off before the modeller form is shown and restored
		/// in finally. In the no-workbook branch Suspend is not called, so Restore writes back
		/// whatever the fields last held, which is true for both on a new instance.
		/// </summary>
		public void OnButtonModeller_Click(IRibbonControl control)
		{
			try
			{
				if (ServiceLocator.GetHost().ActiveWorkbook == null)
				{
					InvalidateRibbon();
				}
				else
				{
					SuspendScreenAndEvents();
					Global.GetModellerForm().Show();
				}
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
			finally
			{
				RestoreScreenAndEvents();
			}
		}

		/// <summary>
		/// Shows the license dialog modally, then replaces Global.License with the form's License
		/// after the dialog closes. Callbacks that check the license use the new value once Office
		/// queries them again.
		/// </summary>
		public void OnButtonLicense_Click(IRibbonControl control)
		{
			Licensing.FormLicense formLicense = new Licensing.FormLicense(Global.LicenseProductName, Global.LicenseProductId, Global.GetLicenseStorage(), ServiceLocator.GetHost().AppHwnd);
			formLicense.ShowDialog();
			Global.License = formLicense.License;
		}

		/// <summary>
		/// Round-trips the feature flag CSV: it loads the value into the modal About form and
		/// writes back whatever the form returns after it closes.
		/// </summary>
		public void OnButtonAbout_Click(IRibbonControl control)
		{
			FormAbout formAbout = new FormAbout(Global.License);
			formAbout.SetFeatureFlags(Settings.Instance.FeatureFlagsEnabledCSV);
			formAbout.ShowDialog();
			Settings.Instance.FeatureFlagsEnabledCSV = formAbout.GetFeatureFlags();
		}

		/// <summary>
		/// Opens the convert dialog modally while screen updating and events are off. The finally
		/// block restores them after the dialog closes, or if opening it fails.
		/// </summary>
		public void OnButtonConvertSubscriptText_Click(IRibbonControl control)
		{
			try
			{
				if (ServiceLocator.GetHost().ActiveWorkbook == null)
				{
					InvalidateRibbon();
				}
				else
				{
					SuspendScreenAndEvents();
					FormConvertCellText formConvertCellText = new FormConvertCellText();
					formConvertCellText.ShowDialog();
				}
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
			finally
			{
				RestoreScreenAndEvents();
			}
		}

		/// <summary>
		/// Saves the current screen updating and event states into instance fields, then turns both
		/// off. Calls must not nest on one instance, because a second call before the restore would
		/// save the already-off values and the outer restore would leave them off. A failure is
		/// logged, and the fields may then hold partly updated values.
		/// </summary>
		private void SuspendScreenAndEvents()
		{
			try
			{
				previousScreenUpdating = ExcelDnaHelper.Instance.ScreenUpdating;
				previousEnableEvents = ExcelDnaHelper.Instance.EnableEvents;
				ExcelDnaHelper.Instance.ScreenUpdating_And_NoSetCursor = false;
				ExcelDnaHelper.Instance.EnableEvents = false;
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
		}

		/// <summary>
		/// Writes back the saved states. It is called from finally blocks, so it runs even when the
		/// suspend or the action failed.
		/// </summary>
		private void RestoreScreenAndEvents()
		{
			try
			{
				ExcelDnaHelper.Instance.ScreenUpdating_And_NoSetCursor = previousScreenUpdating;
				ExcelDnaHelper.Instance.EnableEvents = previousEnableEvents;
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
		}

		public bool OnToggleButtonSuperScript_GetEnabled(IRibbonControl rControl)
		{
			return IsScriptButtonEnabled();
		}

		public bool OnToggleButtonSubScript_GetEnabled(IRibbonControl rControl)
		{
			return IsScriptButtonEnabled();
		}

		/// <summary>
		/// Enables the superscript and subscript buttons when the license is valid, a workbook
		/// window is visible, there is an active cell and that cell does not hold a formula. Any
		/// exception disables them.
		/// </summary>
		private bool IsScriptButtonEnabled()
		{
			bool result;
			try
			{
				if (!Global.License.IsValid())
				{
					result = false;
				}
				else
				{
					result = !IsNoWorkbookWindowVisible() && ServiceLocator.GetHost().App != null && ((Microsoft.Office.Interop.Excel.Application)ServiceLocator.GetHost().App).ActiveCell != null && !ExcelDnaHelper.Instance.ActiveCellIsFormula;
				}
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// True when Excel reports its application disabled, when no workbook is active, or when
		/// every window of the active workbook is hidden; a workbook with two windows, the second
		/// visible, gives false. COM window collections are indexed from 1. An exception is logged
		/// and gives false, which callers treat as a visible window.
		/// </summary>
		private bool IsNoWorkbookWindowVisible()
		{
			bool result;
			try
			{
				if (ExcelDnaHelper.Instance.IsAppDisabled)
				{
					return true;
				}
				Microsoft.Office.Interop.Excel.Workbook activeWorkbook = ServiceLocator.GetHost().ActiveWorkbook;
				if (activeWorkbook == null)
				{
					return true;
				}
				Microsoft.Office.Interop.Excel.Windows windows = activeWorkbook.Windows;
				result = true;
				for (int i = 1; i <= windows.Count; i++)
				{
					if (windows[i].Visible)
					{
						result = false;
						break;
					}
				}
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
				result = false;
			}
			return result;
		}

		public void OnButtonDropdownAbout_Click(IRibbonControl control)
		{
		}

		/// <summary>
		/// Builds the dynamic menu XML each time the menu opens, because invalidateContentOnDrop is
		/// set. The menu holds a Clear button, one button per saved format and an Add/Edit button.
		/// Each format button id carries its list index; for example, the second format gets
		/// buttonNumberFormat_1, which OnButtonNumberFormatItem_Click parses back. Labels pass
		/// through SecurityElement.Escape so that characters such as &amp; or &lt; do not break the
		/// XML. On error, an empty string is returned.
		/// </summary>
		public string GetNumberFormatMenuContent(IRibbonControl control)
		{
			string result;
			try
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append("<menu xmlns='http://schemas.microsoft.com/office/2009/07/customui'>");
				stringBuilder.Append("<button id=\"buttonNumberFormat_Clear\" label=\"Clear\" onAction=\"OnButtonNumberFormatItem_Click\" />");
				stringBuilder.Append("<menuSeparator id='MyNumberFormatSeparator1' />");
				// lastIndex is the last valid index. With an empty list it is -1, so the loop is skipped
				// and the menu shows only Clear, the separators and the Add/Edit entry.
				int lastIndex = Settings.Instance.NumberFormats.Count - 1;
				for (int i = 0; i <= lastIndex; i++)
				{
					Settings.NumberFormat numberFormat = Settings.Instance.NumberFormats[i];
					stringBuilder.AppendFormat("<button id=\"buttonNumberFormat_{0}\" label=\"{1}\" onAction=\"OnButtonNumberFormatItem_Click\" />", i, System.Security.SecurityElement.Escape(numberFormat.Format));
				}
				stringBuilder.Append("<menuSeparator id='MyNumberFormatSeparator' />");
				stringBuilder.Append("<button id=\"buttonNumberFormat_More\" label=\"Add/Edit Unit Formats...\" onAction=\"OnButtonNumberFormatMore_Click\" />");
				stringBuilder.Append("</menu>");
				result = stringBuilder.ToString();
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
				result = "";
			}
			return result;
		}

		/// <summary>
		/// Opens the unit format editor modally. The menu picks up any changes because it rebuilds
		/// its content each time it is dropped.
		/// </summary>
		public void OnButtonNumberFormatMore_Click(IRibbonControl control)
		{
			try
			{
				FormCustomNumberFormats formCustomNumberFormats = new FormCustomNumberFormats();
				formCustomNumberFormats.ShowDialog();
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
		}

		/// <summary>
		/// Applies a saved unit format to the selected Range and ignores a selection that is not a
		/// Range. The id suffix is either Clear, which resets the format to General, or a list
		/// index.
		/// </summary>
		public void OnButtonNumberFormatItem_Click(IRibbonControl control)
		{
			try
			{
				Microsoft.Office.Interop.Excel.Range range = ServiceLocator.GetHost().App.Selection as Microsoft.Office.Interop.Excel.Range;
				if (range != null)
				{
					string suffix = control.Id.Replace("buttonNumberFormat_", "");
					if (suffix == "Clear")
					{
						range.NumberFormat = "General";
						return;
					}
					// Parses the index from the id built by GetNumberFormatMenuContent. A
					// non-numeric suffix or an index past the end of the list throws, and the
					// error is logged below.
					int index = int.Parse(suffix);
					string format = Settings.Instance.NumberFormats[index].Format;
					// Uses two decimals followed by the unit as a quoted literal. For the format
					// kN the result is 0.00"kN", so 12.345 is shown as 12.35kN.
					range.NumberFormat = string.Format("0.00\"{0}\"", format);
				}
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
		}

		/// <summary>
		/// Passes false to ExcelDialogSuppressor.Suppress. The subscript handler passes true, so
		/// the two handlers differ only in this argument.
		/// </summary>
		public void OnButtonSuperScript_Click(IRibbonControl control, bool pressed)
		{
			try
			{
				ExcelDialogSuppressor.Suppress(false);
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
		}

		/// <summary>
		/// Reads the active cell's Font.Superscript as an object, and anything other than a bool
		/// true, such as the result for mixed formatting, counts as not pressed. A missing
		/// application or active cell, or an exception, gives false.
		/// </summary>
		public bool OnToggleButtonSuperScript_GetPressed(IRibbonControl rControl)
		{
			bool result;
			try
			{
				if (ServiceLocator.GetHost().App != null && ServiceLocator.GetHost().App.ActiveCell != null)
				{
					object superscript = ServiceLocator.GetHost().App.ActiveCell.Font.Superscript;
					result = superscript is bool && (bool)superscript;
				}
				else
				{
					result = false;
				}
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Same as the superscript handler, but passes true.
		/// </summary>
		public void OnButtonSubScript_Click(IRibbonControl control, bool pressed)
		{
			try
			{
				ExcelDialogSuppressor.Suppress(true);
			}
			catch (Exception exception)
			{
				ServiceLocator.GetLogger()?.LogError(exception);
			}
		}

		/// <summary>
		/// Mirrors the superscript getter, using Font.Subscript.
		/// </summary>
		public bool OnToggleButtonSubScript_GetPressed(IRibbonControl rControl)
		{
			bool result;
			try
			{
				if (ServiceLocator.GetHost().App != null && ServiceLocator.GetHost().App.ActiveCell != null)
				{
					object subscript = ServiceLocator.GetHost().App.ActiveCell.Font.Subscript;
					result = subscript is bool && (bool)subscript;
				}
				else
				{
					result = false;
				}
			}
			catch
			{
				result = false;
			}
			return result;
		}
	}
}
