/*
 * Dialog that asks for a table name and a template from DocumentationManager.XmlTableTemplates. On
 * OK it creates a DocCustomTable for the given project and exposes it through Table. Table stays
 * null unless OK is pressed. The first template is preselected when there are any.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FormulaMath.Models.Documentation;
using FormulaMath.Models.Documentation.Templates;

namespace FormulaMath.Forms
{
	/// <summary>
	/// Asks for the name and the template of a new documentation table.
	/// </summary>
	public class FormNewTable : Form
	{
		private readonly TextBox textBoxName = new TextBox { Dock = DockStyle.Top, Text = "New table" };

		private readonly ComboBox comboBoxTemplates = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = nameof(XmlTable.Name) };

		public FormNewTable(DocumentationProject project)
		{
			Text = "New table";
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(300, 120);
			Padding = new Padding(6);
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			comboBoxTemplates.Items.AddRange(DocumentationManager.XmlTableTemplates.ToArray<object>());
			if (comboBoxTemplates.Items.Count > 0)
				comboBoxTemplates.SelectedIndex = 0;
			var buttonOk = new Button { Text = "OK", Dock = DockStyle.Bottom };
			buttonOk.Click += (sender, e) =>
			{
				// SelectedItem as XmlTable gives null when the list is empty, so the table is then
				// created without a template.
				Table = new DocCustomTable(textBoxName.Text, 0L, null, comboBoxTemplates.SelectedItem as XmlTable, project);
				DialogResult = DialogResult.OK;
			};
			// Top-docked controls are laid out from the last one added, so this order shows the
			// Name label, name box, Template label and template list from the top down, with OK at
			// the bottom.
			Controls.AddRange(new Control[] { buttonOk, comboBoxTemplates, new Label { Text = "Template:", Dock = DockStyle.Top }, textBoxName, new Label { Text = "Name:", Dock = DockStyle.Top } });
			AcceptButton = buttonOk;
		}

		public DocCustomTable Table { get; private set; }
	}
}
