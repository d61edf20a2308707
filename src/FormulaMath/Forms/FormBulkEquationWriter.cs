/*
 * Inserts one equation per formula cell of Excel's current selection, using the template, style,
 * insert location and live setting chosen in a small tool window. AddEquations, handed to the Add
 * equations button, passes each cell on its own to FormMathViewer.InsertEquation, together with
 * the window identifier given at construction. Closing the form invalidates the ribbon.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FormulaEvaluation;
using FormulaMath.Forms.UserControls;
using FormulaMath.Ribbon;
using JalbeVex.Common.Services;
using static JalbeVex.Common.Services.Enums.SettingsEnums;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.Forms
{
	/// <summary>
	/// Adds multiple equations to the worksheet at once: one beside each formula cell of the selection, inserted as the
	/// Math Viewer inserts them.
	/// </summary>
	internal sealed class FormBulkEquationWriter : Form
	{
		private readonly WorkbookWindowIdentifier identifier;

		private readonly ComboBox comboTemplate = FormMathViewer.TemplateComboBox();

		private readonly ComboBox comboStyle = FormMathViewer.StyleComboBox();

		private readonly InsertLocationComboBox comboLocation = new InsertLocationComboBox { Name = "comboLocation", Width = 130 };

		private readonly CheckBox checkLive = FormMathViewer.LiveCheckBox();

		private readonly Label labelStatus = new Label { Name = "labelStatus", Dock = DockStyle.Bottom, Height = 20 };

		public FormBulkEquationWriter(WorkbookWindowIdentifier identifier)
		{
			this.identifier = identifier;
			Name = "FormBulkEquationWriter";
			Text = "Bulk Equation Writer";
			Width = 480;
			Height = 160;
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ShowInTaskbar = false;
			comboLocation.Init();
			Label hint = new Label { Name = "labelHint", Dock = DockStyle.Top, Height = 20, Text = "Select cells, then add an equation beside each formula cell." };
			Controls.Add(FormMathViewer.Row("panelOptions", DockStyle.Fill, comboTemplate, comboStyle, comboLocation, checkLive, FormMathViewer.Button("buttonAdd", "Add equations", AddEquations)));
			Controls.Add(hint);
			Controls.Add(labelStatus);
			// The form is owned by Excel's window, so it stays in front of Excel and closes with
			// it.
			FormPlacement.SetOwner(this, ServiceLocator.GetHost().AppHwnd);
			FormPlacement.CenterOnScreen(this);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			FormulaMathRibbon.InvalidateRibbon();
		}

		private void AddEquations()
		{
			int added = 0;
			string error = null;
			bool enableEvents = ServiceLocator.GetHost().EnableEvents;
			// Excel events stay off while the equations go in. The previous setting is restored in
			// finally, even when reading the selection throws.
			ServiceLocator.GetHost().EnableEvents = false;
			try
			{
				foreach (Excel.Range cell in FormMathViewer.FormulaCells(ServiceLocator.GetHost().App.Selection as Excel.Range))
				{
					try
					{
						// The controls are read again for each cell. A cell whose insert throws,
						// including when no style is selected, is logged and skipped, and the loop
						// goes on.
						FormMathViewer.InsertEquation(identifier, new List<Excel.Range> { cell }, FormMathViewer.TemplateText(comboTemplate), (MathViewRangeStyles)comboStyle.SelectedItem, comboLocation.SelectedInsertLocation, checkLive.Checked);
						added++;
					}
					catch (Exception ex)
					{
						error = ex.Message;
						ServiceLocator.GetLogger()?.LogErrorSilent(ex);
					}
				}
			}
			finally
			{
				ServiceLocator.GetHost().EnableEvents = enableEvents;
			}
			// Only the last error is shown. For example, three cells added and two failing give "3
			// equation(s) added. Last error: " followed by the second failure's message.
			labelStatus.Text = added + " equation(s) added." + (error == null ? "" : " Last error: " + error);
		}
	}
}
