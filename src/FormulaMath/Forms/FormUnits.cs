/*
 * Lists the selection's formulas as rows in a details grid, with unit and precedents read from the
 * links that UnitsHelper.ConvertUnits builds in linear-format mode over the selected range.
 * Everything happens once, in the constructor, so the list shows the selection as it was when the
 * form was made.
 */
using System.Linq;
using System.Windows.Forms;
using FormulaEvaluation;
using FormulaMath.Utilities;
using JalbeVex.CommonForExcelAddins.Parsers;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.Forms
{
	/// <summary>
	/// The formulas of the selection and the cells they depend on, as UnitsHelper links them, each with the
	/// unit in the cell to its right.
	/// </summary>
	internal sealed class FormUnits : Form
	{
		public FormUnits()
		{
			Name = "FormUnits";
			Text = "Check Units";
			Width = 640;
			Height = 360;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			ListView listLinks = new ListView { Name = "listLinks", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
			listLinks.Columns.Add("Cell", 90);
			listLinks.Columns.Add("Formula", 220);
			listLinks.Columns.Add("Unit", 80);
			listLinks.Columns.Add("Depends on", 220);
			// When the selection is a chart, picture or anything other than a range, no rows are
			// added and only the column headers show.
			if (((Excel._Application)ServiceLocator.GetHost().App).Selection is Excel.Range selection)
			{
				UnitsHelper unitsHelper = new UnitsHelper();
				unitsHelper.ConvertUnits(UnicodeMathEquationProcessor.Modes.LinearFormat, selection);
				foreach (UnitsHelper.FormulaLink link in unitsHelper.LinksByAddress.Values)
				{
					// Offset[0, 1] is the cell one column to the right; when that cell is empty
					// the value is null and the Unit column stays blank.
					object unit = link.Cell.Offset[0, 1].Value;
					listLinks.Items.Add(new ListViewItem(new[] { link.Address, link.Formula, unit?.ToString() ?? "", string.Join(", ", link.GetPrecedents().Select(precedent => precedent.Address)) }));
				}
			}
			Controls.Add(listLinks);
		}
	}
}
