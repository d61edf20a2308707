/*
 * A tool window tied to one workbook window that shows the formulas of the current Excel selection
 * as one linear-format equation. ReadSelection stores up to MathViewer_MaxFormulas formula cells
 * in the cells field, and ShowEquation rebuilds the text from them using the chosen template,
 * reference style and multiplication sign. Every option change reruns ShowEquation, and while
 * tracking is on, every selection change in the same workbook reruns both. Insert and Copy act on
 * those same cells through Run, which puts the outcome or the error message in the status line.
 * InsertEquation picks the next free shape name, then either hands a ShowEquation_v4 formula to
 * the workbook's MathManager or inserts a static equation at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ExcelAddinHelpers;
using FormulaEvaluation;
using FormulaMath.Forms.UserControls;
using FormulaMath.Math;
using FormulaMath.Models.MathView;
using FormulaMath.Models.MathView.Enums;
using FormulaMath.Ribbon;
using FormulaMath.Services;
using JalbeVex.Common.Services;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using JalbeVex.CommonForExcelAddins.Parsers;
using MathViewInterop;
using static JalbeVex.Common.Services.Enums.SettingsEnums;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.Forms
{
	/// <summary>
	/// Shows the formulas of the selected cells (at most MathViewer_MaxFormulas) as one equation built from a display
	/// template, and inserts it beside the first of them, static or live, or copies it.
	/// </summary>
	internal sealed class FormMathViewer : Form
	{
		private readonly WorkbookWindowIdentifier identifier;

		private readonly ComboBox comboTemplate = TemplateComboBox();

		private readonly ComboBox comboStyle = StyleComboBox();

		private readonly ComboBox comboMultiplication = new ComboBox { Name = "comboMultiplication", DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };

		private readonly InsertLocationComboBox comboLocation = new InsertLocationComboBox { Name = "comboLocation", Width = 130 };

		private readonly CheckBox checkLive = LiveCheckBox();

		private readonly CheckBox checkTrack = new CheckBox { Name = "checkTrack", Text = "Track active cell", AutoSize = true, Checked = Settings.Instance.MathViewer_TrackActiveCell };

		private readonly CheckBox checkPicture = new CheckBox { Name = "checkPicture", Text = "Copy as picture", AutoSize = true, Checked = Settings.Instance.CopyMathEquationAsImage };

		private readonly TextBox textEquation = new TextBox { Name = "textEquation", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };

		private readonly Label labelStatus = new Label { Name = "labelStatus", Dock = DockStyle.Bottom, Height = 20 };

		private readonly Button buttonInsert;

		private readonly Button buttonCopy;

		/// <summary>
		/// The formula cells read last. Insert and Copy use these rather than the current
		/// selection, so they act on what the text box shows.
		/// </summary>
		private List<Excel.Range> cells = new List<Excel.Range>();

		/// <summary>
		/// True while OnSheetSelectionChange is attached to Excel's SheetSelectionChange, letting
		/// Track attach or detach the handler only once.
		/// </summary>
		private bool tracking;

		public FormMathViewer(WorkbookWindowIdentifier identifier)
		{
			this.identifier = identifier;
			Name = "FormMathViewer";
			Text = "Math Viewer";
			Width = 600;
			Height = 260;
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			ShowInTaskbar = false;
			comboLocation.Init();
			comboMultiplication.Items.AddRange(Enum.GetValues(typeof(MultiplicationSymbols)).Cast<object>().ToArray());
			// This initial selection happens before the handler below is attached, so it does not
			// write the setting back.
			comboMultiplication.SelectedItem = MathViewerSettings.MultiplicationSymbol;
			comboTemplate.SelectedIndexChanged += (sender, e) => ShowEquation();
			comboStyle.SelectedIndexChanged += (sender, e) => ShowEquation();
			comboMultiplication.SelectedIndexChanged += (sender, e) =>
			{
				// The chained assignment updates the session value and the saved setting together.
				Settings.Instance.Math_MultiplicationSymbol = MathViewerSettings.MultiplicationSymbol = (MultiplicationSymbols)comboMultiplication.SelectedItem;
				ShowEquation();
			};
			checkTrack.CheckedChanged += (sender, e) =>
			{
				Settings.Instance.MathViewer_TrackActiveCell = checkTrack.Checked;
				// Tracking runs only while the form is visible; OnVisibleChanged switches it on
				// show and off on hide.
				Track(Visible && checkTrack.Checked);
			};
			checkPicture.CheckedChanged += (sender, e) => Settings.Instance.CopyMathEquationAsImage = checkPicture.Checked;
			buttonInsert = Button("buttonInsert", "Insert", Insert);
			buttonCopy = Button("buttonCopy", "Copy", Copy);
			// The fill text box is added first, so the rows docked after it claim their edges and
			// it takes the remaining space.
			Controls.Add(textEquation);
			Controls.Add(Row("panelOptions", DockStyle.Top, comboTemplate, comboStyle, comboMultiplication, checkTrack, Button("buttonRefresh", "Refresh", ReadSelection)));
			Controls.Add(Row("panelInsert", DockStyle.Bottom, comboLocation, checkLive, buttonInsert, buttonCopy, checkPicture));
			Controls.Add(labelStatus);
			FormPlacement.SetOwner(this, ServiceLocator.GetHost().AppHwnd);
			FormPlacement.CenterOnScreen(this);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			// Every time the form is shown it reads the selection again, so the text is current
			// even if the selection changed while the form was hidden.
			Track(Visible && checkTrack.Checked);
			if (Visible)
				ReadSelection();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// The Excel event handler is detached before the form goes away, so no further
			// selection changes reach it.
			Track(false);
			base.OnFormClosed(e);
			FormulaMathRibbon.InvalidateRibbon();
		}

		private void Track(bool on)
		{
			// This guard makes repeated calls harmless; attaching twice would run ReadSelection
			// twice per selection change.
			if (on == tracking)
				return;
			tracking = on;
			if (on)
				ServiceLocator.GetHost().App.SheetSelectionChange += OnSheetSelectionChange;
			else
				ServiceLocator.GetHost().App.SheetSelectionChange -= OnSheetSelectionChange;
		}

		private void OnSheetSelectionChange(object sheet, Excel.Range target)
		{
			// Selection changes in other workbooks are ignored; only the workbook of this viewer's
			// identifier counts.
			if (RangeAddressHelper.GetParentWorkbook(target.Worksheet).GetWorkbookId() == identifier.WorkbookId)
				ReadSelection();
		}

		private void ReadSelection()
		{
			try
			{
				Excel.Application app = ServiceLocator.GetHost().App;
				// When the selection is not a Range, such as a shape, the as-cast gives null and
				// the active cell is used. Take keeps the first formula cells, for example 3 of 10
				// when the limit is 3.
				cells = FormulaCells(app.Selection as Excel.Range ?? app.ActiveCell).Take(Settings.Instance.MathViewer_MaxFormulas).ToList();
			}
			catch (Exception ex)
			{
				// On failure the viewer falls back to the no-formula message rather than keeping
				// the old cells.
				cells = new List<Excel.Range>();
				ServiceLocator.GetLogger()?.LogErrorSilent(ex);
			}
			ShowEquation();
		}

		private void ShowEquation()
		{
			labelStatus.Text = "";
			bool built = false;
			try
			{
				List<EquationPart> parts = new List<EquationPart>();
				// An empty cell list shows the message without calling the converter.
				textEquation.Text = cells.Count == 0 ? "No formula in the selection." : EquationConverter.BuildTextForRanges(UnicodeMathEquationProcessor.Modes.LinearFormat, TemplateText(comboTemplate), (MathViewRangeStyles)comboStyle.SelectedItem, ref parts, cells, MathViewerSettings.CurrentMultiplcationChar, Settings.Instance.Math_DecimalPlaceRules);
				built = cells.Count > 0;
			}
			catch (Exception ex)
			{
				textEquation.Text = ex.Message;
			}
			// Insert and Copy are enabled only after a successful build from at least one cell. An
			// exception leaves its message in the box and disables both buttons.
			buttonInsert.Enabled = buttonCopy.Enabled = built;
		}

		private void Insert()
		{
			// The shape name returned by InsertEquation is shown in the status line.
			Run(() => "Inserted " + InsertEquation(identifier, cells, TemplateText(comboTemplate), (MathViewRangeStyles)comboStyle.SelectedItem, comboLocation.SelectedInsertLocation, checkLive.Checked));
		}

		/// <summary>
		/// The text always; with CopyMathEquationAsImage also the picture of the first cell's equation.
		/// </summary>
		private void Copy()
		{
			Run(() =>
			{
				DataObject data = new DataObject(DataFormats.UnicodeText, textEquation.Text);
				System.Drawing.Image picture = checkPicture.Checked ? EquationHelper.GetFormulaAsEquationImage(cells[0].FormulaLocal.ToString(), cells[0], (MathViewRangeStyles)comboStyle.SelectedItem, MathViewerSettings.CurrentMultiplcationChar, Settings.Instance.Math_DecimalPlaceRules) : null;
				if (picture != null)
					data.SetImage(picture);
				// Passing true keeps the data on the clipboard after the process exits.
				System.Windows.Forms.Clipboard.SetDataObject(data, true);
				return picture != null ? "Copied with picture" : checkPicture.Checked ? "Copied; the picture could not be read from the clipboard" : "Copied";
			});
		}

		/// <summary>
		/// Every error becomes the status text and is logged silently, so a failing insert or copy
		/// never opens a dialog.
		/// </summary>
		private void Run(Func<string> action)
		{
			try
			{
				labelStatus.Text = action();
			}
			catch (Exception ex)
			{
				labelStatus.Text = ex.Message;
				ServiceLocator.GetLogger()?.LogErrorSilent(ex);
			}
		}

		/// <summary>
		/// Static: a text box named EqFDs_n beside the first cell. Live: a ShowEquation_v4 formula on the live sheet
		/// that keeps a text box named EqFDl_n beside it current. Returns the name.
		/// </summary>
		internal static string InsertEquation(WorkbookWindowIdentifier identifier, IList<Excel.Range> cells, string template, MathViewRangeStyles style, MathViewInsertLocations location, bool live)
		{
			MathManager manager = Global.GetMathManager(identifier);
			string prefix = live ? "EqFDl_" : "EqFDs_";
			// The next number is the highest suffix with this prefix among the workbook's shapes,
			// the manager's equation names and its pending entries. Names that do not parse count
			// as 0, and DefaultIfEmpty gives 0 when there are no names.
			int number = RangeAddressHelper.GetParentWorkbook(cells[0].Worksheet).GetShapesStatesByWorksheet().SelectMany(pair => pair.Value).Select(shape => shape.Name)
				.Concat(manager.GetEquationNames()).Concat(manager.GetPendingEntries().Select(entry => entry.GetShapeName()))
				.Select(name => name != null && name.StartsWith(prefix) && int.TryParse(name.Substring(prefix.Length), out int n) ? n : 0)
				.DefaultIfEmpty().Max();
			// For example, existing EqFDs_2 and EqFDs_7 give the name EqFDs_8.
			string shapeName = prefix + (number + 1);
			string multiplication = MathViewerSettings.CurrentMultiplcationChar;
			if (live)
			{
				// Text arguments are quoted as formula strings, and the third argument is the
				// literal TRUE.
				string[] arguments = { Quote(template), Quote(multiplication), "TRUE", Quote(shapeName), Quote(style.ToString()), Quote(location.ToString()) };
				// At most five cell addresses follow the fixed arguments. Everything is joined
				// with the host's list separator so Excel can parse the formula.
				manager.AddLiveEquation("ShowEquation_v4(" + string.Join(ServiceLocator.GetHost().ListSeparatorString, arguments.Concat(cells.Take(5).Select(cell => cell.GetExternalAddress(false)))) + ")");
			}
			else
			{
				List<EquationPart> parts = new List<EquationPart>();
				string text = EquationConverter.BuildTextForRanges(UnicodeMathEquationProcessor.Modes.LinearFormat, template, style, ref parts, cells, multiplication, Settings.Instance.Math_DecimalPlaceRules);
				// The static equation is placed relative to the first cell at the chosen location.
				EquationConverter.InsertEquationIntoRange(text, cells[0], shapeName, false, out List<string> _, null, false, location);
			}
			return shapeName;
		}

		/// <summary>
		/// Embedded quotes are doubled as Excel formula strings require; for example, a"b becomes
		/// "a""b".
		/// </summary>
		private static string Quote(string text) => "\"" + text.Replace("\"", "\"\"") + "\"";

		internal static List<Excel.Range> FormulaCells(Excel.Range selection)
		{
			// A null selection, or one without formula cells, gives an empty list.
			return selection != null && selection.TryGetFormulaCells(out Excel.Range formulas) ? formulas.Cells.Cast<Excel.Range>().ToList() : new List<Excel.Range>();
		}

		internal static string TemplateText(ComboBox comboTemplate) => ((DisplayTemplate)comboTemplate.SelectedItem).TemplateText;

		/// <summary>
		/// The display templates; the choice is kept, by name, in MathViewerSettings.DisplayTemplate.
		/// </summary>
		internal static ComboBox TemplateComboBox()
		{
			IList<DisplayTemplate> templates = Settings.Instance.EquationDisplayTemplates;
			ComboBox combo = new ComboBox { Name = "comboTemplate", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name", Width = 160 };
			combo.Items.AddRange(templates.ToArray());
			// Falls back from the saved name to the template marked as default, then to the first
			// template.
			combo.SelectedItem = templates.FirstOrDefault(template => template.Name == MathViewerSettings.DisplayTemplate) ?? templates.FirstOrDefault(template => template.IsDefault) ?? templates.FirstOrDefault();
			// The handler is attached after the initial choice, so a fallback choice is only saved
			// once the user changes it.
			combo.SelectedIndexChanged += (sender, e) => MathViewerSettings.DisplayTemplate = ((DisplayTemplate)combo.SelectedItem).Name;
			return combo;
		}

		/// <summary>
		/// The reference styles, without AddressOnly, which only the label of a cell knows.
		/// </summary>
		internal static ComboBox StyleComboBox()
		{
			ComboBox combo = new ComboBox { Name = "comboStyle", DropDownStyle = ComboBoxStyle.DropDownList, Width = 150 };
			// AddressOnly is filtered out here, so the cast in ShowEquation only ever sees the
			// remaining styles.
			combo.Items.AddRange(Enum.GetValues(typeof(MathViewRangeStyles)).Cast<object>().Where(style => (MathViewRangeStyles)style != MathViewRangeStyles.AddressOnly).ToArray());
			combo.SelectedItem = MathViewRangeStyles.Address;
			return combo;
		}

		internal static CheckBox LiveCheckBox()
		{
			CheckBox check = new CheckBox { Name = "checkLive", Text = "Live equation", AutoSize = true, Checked = Settings.Instance.MathViewer_InsertLiveEquations };
			// The live option is saved as soon as it changes, not only when inserting.
			check.CheckedChanged += (sender, e) => Settings.Instance.MathViewer_InsertLiveEquations = check.Checked;
			return check;
		}

		internal static Button Button(string name, string text, Action action)
		{
			Button button = new Button { Name = name, Text = text, AutoSize = true };
			button.Click += (sender, e) => action();
			return button;
		}

		internal static FlowLayoutPanel Row(string name, DockStyle dock, params Control[] controls)
		{
			// AutoSize lets the row's height follow its controls when it is docked to the top or
			// bottom.
			FlowLayoutPanel row = new FlowLayoutPanel { Name = name, Dock = dock, AutoSize = true };
			row.Controls.AddRange(controls);
			return row;
		}
	}
}
