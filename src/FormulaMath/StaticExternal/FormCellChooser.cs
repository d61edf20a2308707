using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FormulaEvaluation;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.StaticExternal
{
	/// <summary>
	/// Lists the cells of an address of the active sheet with a tick each. Numbers and formulas start ticked; text
	/// and empty cells (the labels beside the values) start unticked.
	/// </summary>
	public class FormCellChooser : Form
	{
		private readonly CheckedListBox listCells = new CheckedListBox { Name = "listCells", Dock = DockStyle.Fill, CheckOnClick = true };

		private readonly List<string> cellAddresses = new List<string>();

		public FormCellChooser(string addresses)
		{
			Name = nameof(FormCellChooser);
			Text = "Choose cells";
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(320, 300);
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			foreach (Excel.Range cell in ServiceLocator.GetHost().App.Range[addresses].Cells)
			{
				cellAddresses.Add(cell.get_Address(false, false));
				listCells.Items.Add(cellAddresses.Last() + "   " + cell.Text, (bool)cell.HasFormula || (cell.Value != null && !(cell.Value is string)));
			}
			var buttonOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
			buttonOk.Click += (sender, e) => { if (listCells.CheckedIndices.Count == 0) DialogResult = DialogResult.Cancel; };
			var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
			var panelButtons = new Panel { Dock = DockStyle.Bottom, Height = 30, Padding = new Padding(3) };
			panelButtons.Controls.AddRange(new Control[] { buttonOk, buttonCancel });
			Controls.Add(listCells);
			Controls.Add(panelButtons);
			AcceptButton = buttonOk;
			CancelButton = buttonCancel;
		}

		/// <summary>
		/// The ticked cells, as "B1,B2,B3".
		/// </summary>
		public string Addresses => string.Join(",", listCells.CheckedIndices.Cast<int>().Select(index => cellAddresses[index]));
	}
}
