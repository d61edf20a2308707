/*
 * Edits one documented cell. Init, called for each cell shown, rebuilds the row of buttons for the
 * ways the cell can be written to Word, fills the template list and the column offset list, and
 * holds back change reports while doing so. A button click raises OnClicked with the cell, the
 * chosen option and the template selected at that moment; a change of offset scheme is stored on
 * the cell and raised through OnColumnOffsetSchemeChanged. The show-cell button selects the cell
 * in Excel and brings Excel's window forward.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FormulaEvaluation;
using FormulaMath.Models.Documentation;
using FormulaMath.Models.MathView;
using FormulaMath.Services;
using JalbeVex.Common.Services.Events;
using Native;
using Actions = FormulaMath.Models.Documentation.WordActions.WordActions;

namespace FormulaMath.Forms.UserControls.Editors
{
    /// <summary>
    /// Editor of one documented cell: a button for each way of writing it to Word (for a formula cell with the
    /// equation display template to use), the cell's column offset scheme, and a jump to the cell.
    /// </summary>
    public class UcEditorFormulaCell : UserControl
    {
        public UcWordWriter.PropClickEvent OnClicked;
        public ExcelInfoServiceEvents.EmptyEvent OnColumnOffsetSchemeChanged;
        private BaseDocCell docCell;
        /// <summary>
        /// Set while Init fills the combo boxes, so that no change is reported.
        /// </summary>
        private bool updatingValues;
        private readonly Label labelCell = new Label { Dock = DockStyle.Top, Height = 22, TextAlign = ContentAlignment.MiddleLeft, Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold) };
        private readonly FlowLayoutPanel panelOptions = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        private readonly ComboBox comboBoxTemplates = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220, DisplayMember = nameof(DisplayTemplate.Name) };
        private readonly ComboBox comboBoxColumnOffsets = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220, DisplayMember = nameof(ColumnOffsets.Name) };

        public UcEditorFormulaCell()
        {
            var buttonGoTo = new Button { Text = "Show cell" };
            buttonGoTo.Click += buttonGoTo_Click;
            comboBoxColumnOffsets.SelectedIndexChanged += comboBoxColumnOffsets_SelectedIndexChanged;
            var tableLayoutPanel = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
            tableLayoutPanel.Controls.Add(new Label { Text = "Equation template:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            tableLayoutPanel.Controls.Add(comboBoxTemplates, 1, 0);
            tableLayoutPanel.Controls.Add(new Label { Text = "Override default column offset scheme:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            tableLayoutPanel.Controls.Add(comboBoxColumnOffsets, 1, 1);
            tableLayoutPanel.Controls.Add(buttonGoTo, 0, 2);
            Controls.Add(tableLayoutPanel);
            Controls.Add(panelOptions);
            Controls.Add(labelCell);
        }

        public void Init(BaseDocCell cell, DocumentationProject project)
        {
            updatingValues = true;
            docCell = cell;
            labelCell.Text = $"Insert {cell.DisplayName} into Word as:";
            // Formula cells offer every formula option except Plot; all other cells offer the
            // value options.
            var options = cell is DocFormulaCell
                ? Enum.GetValues(typeof(Actions.FormulaCellOptions)).Cast<object>().Where(option => !option.Equals(Actions.FormulaCellOptions.Plot))
                : Enum.GetValues(typeof(Actions.ValueCellOptions)).Cast<object>();
            panelOptions.Controls.Clear();
            foreach (var option in options)
            {
                var button = new Button { Text = option.ToString(), AutoSize = true };
                // Each loop pass captures its own option, and the template is read when the button
                // is clicked, not when it is made.
                button.Click += (sender, e) => OnClicked?.Invoke(docCell, option, comboBoxTemplates.SelectedItem as DisplayTemplate);
                panelOptions.Controls.Add(button);
            }
            var templates = Settings.Instance.EquationDisplayTemplates;
            comboBoxTemplates.Items.Clear();
            comboBoxTemplates.Items.AddRange(templates.ToArray<object>());
            // The template marked default is preselected, else the first one; with no templates
            // nothing is selected.
            comboBoxTemplates.SelectedItem = templates.FirstOrDefault(template => template.IsDefault) ?? templates.FirstOrDefault();
            // The template list stays visible but is disabled for cells that are not formula
            // cells.
            comboBoxTemplates.Enabled = cell is DocFormulaCell;
            // The empty first entry stands for the project's default scheme.
            comboBoxColumnOffsets.Items.Clear();
            comboBoxColumnOffsets.Items.Add("");
            comboBoxColumnOffsets.Items.AddRange(DocumentationManager.ColumnOffsetTemplates.OrderBy(offsets => offsets.Name).ToArray<object>());
            // A cell whose ExtraColumnInfoId matches no scheme, null included, shows the empty
            // entry.
            comboBoxColumnOffsets.SelectedItem = DocumentationManager.ColumnOffsetTemplates.FirstOrDefault(offsets => offsets.Id == cell.ExtraColumnInfoId) ?? (object)"";
            updatingValues = false;
        }

        private void comboBoxColumnOffsets_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (updatingValues)
                return;
            // The empty entry is a string, so the cast yields null and the cell's
            // ExtraColumnInfoId is cleared; picking a scheme stores its Id.
            docCell.ExtraColumnInfoId = (comboBoxColumnOffsets.SelectedItem as ColumnOffsets)?.Id;
            OnColumnOffsetSchemeChanged?.Invoke();
        }

        private void buttonGoTo_Click(object sender, EventArgs e)
        {
            try
            {
                // Show comes first so the cell's sheet is active when Select runs.
                docCell.UnderlyingCell.Show();
                docCell.UnderlyingCell.Select();
                // TopMost is dropped so Excel's window, brought forward next, can cover this form.
                ParentForm.TopMost = false;
                NativeWindowMethods.BringWindowToTop(ServiceLocator.GetHost().GetMainWindowHandle(), false);
            }
            catch (Exception ex)
            {
                ServiceLocator.GetLogger()?.LogError(ex);
            }
        }
    }
}
