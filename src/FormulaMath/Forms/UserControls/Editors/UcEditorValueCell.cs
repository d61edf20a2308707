/*
 * Edits one documentation value cell. A drop-down offers a blank entry plus column-offset
 * templates sorted by name, and choosing one stores the template Id on the cell and raises
 * OnColumnOffsetSchemeChanged. A button selects the cell in Excel and brings Excel's window
 * forward. Init must run before either control is used, because both handlers read docValueCell.
 */
using static JalbeVex.Common.Services.Events.ExcelInfoServiceEvents;
using FormulaMath.Models.Documentation;
using Microsoft.Office.Interop.Excel;
using ExcelSupport;
using FormulaEvaluation;
using Native;
using System;
using System.Linq;
using System.Windows.Forms;

namespace FormulaMath.Forms.UserControls.Editors
{
    public class UcEditorValueCell : UserControl
    {
        public UcEditorValueCell()
        {
            InitializeComponent();
            // The list is filled at construction, and Init fills it again so it reflects the
            // templates available at that moment.
            PopulateColumnOffsets();
        }

        private DocValueCell docValueCell;
        public EmptyEvent OnColumnOffsetSchemeChanged;
        /// <summary>
        /// This flag is true while Init fills and selects the list, so the SelectedIndexChanged
        /// handler neither writes back to the cell nor raises the event.
        /// </summary>
        private bool updatingValues;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox comboBoxColumnOffsets;
        private System.Windows.Forms.Label labelColumnOffsets;
        private System.Windows.Forms.Button buttonGoTo;
        private TableLayoutPanel tableLayoutPanel1;

        public void Init(DocValueCell cell)
        {
            updatingValues = true;
            docValueCell = cell;
            PopulateColumnOffsets();
            comboBoxColumnOffsets.SelectedItem = docValueCell.ExtraColumnInfo;
            updatingValues = false;
        }

        private void PopulateColumnOffsets()
        {
            comboBoxColumnOffsets.Items.Clear();
            comboBoxColumnOffsets.DisplayMember = "Name";
            // The blank string entry is not a ColumnOffsets, so choosing it makes the "as" cast
            // yield null and clears ExtraColumnInfoId.
            comboBoxColumnOffsets.Items.Add("");
            foreach (ColumnOffsets offset in DocumentationManager.ColumnOffsetTemplates.OrderBy(columnOffsets => columnOffsets.Name))
            {
                comboBoxColumnOffsets.Items.Add(offset);
            }
        }

        private void comboBoxColumnOffsets_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (updatingValues)
                return;
            docValueCell.ExtraColumnInfoId = (comboBoxColumnOffsets.SelectedItem as ColumnOffsets)?.Id;
            OnColumnOffsetSchemeChanged?.Invoke();
        }

        private void buttonGoTo_Click(object sender, EventArgs e)
        {
            Range currentCell = docValueCell.UnderlyingCell;
            currentCell.Show();
            currentCell.Select();
            
            // TopMost is cleared first so that Excel's window can come in front of this form.
            ParentForm.TopMost = false;
            IntPtr mainWindowHandle = new IntPtr(((Microsoft.Office.Interop.Excel._Application)ServiceLocator.GetHost().App).Hwnd);

            // Only a minimized window is passed to ShowWindow before it is brought to the top.
            if (NativeWindowMethods.IsIconic(mainWindowHandle))
                NativeWindowMethods.ShowWindow(mainWindowHandle, 9);
            NativeWindowMethods.BringWindowToTop(mainWindowHandle, false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            comboBoxColumnOffsets = new System.Windows.Forms.ComboBox();
            labelColumnOffsets = new System.Windows.Forms.Label();
            buttonGoTo = new System.Windows.Forms.Button();
            tableLayoutPanel1 = new TableLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            comboBoxColumnOffsets.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxColumnOffsets.FormattingEnabled = true;
            comboBoxColumnOffsets.Location = new System.Drawing.Point(240, 3);
            comboBoxColumnOffsets.Name = "comboBoxColumnOffsets";
            comboBoxColumnOffsets.Size = new System.Drawing.Size(220, 21);
            comboBoxColumnOffsets.TabIndex = 40;
            comboBoxColumnOffsets.SelectedIndexChanged += new EventHandler(comboBoxColumnOffsets_SelectedIndexChanged);

            labelColumnOffsets.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            labelColumnOffsets.Location = new System.Drawing.Point(3, 0);
            labelColumnOffsets.Name = "labelColumnOffsets";
            labelColumnOffsets.Size = new System.Drawing.Size(231, 23);
            labelColumnOffsets.TabIndex = 41;
            labelColumnOffsets.Text = "Override default column offset scheme:";
            labelColumnOffsets.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            buttonGoTo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            buttonGoTo.Location = new System.Drawing.Point(3, 32);
            buttonGoTo.Name = "buttonGoTo";
            buttonGoTo.Size = new System.Drawing.Size(75, 23);
            buttonGoTo.TabIndex = 42;
            buttonGoTo.Text = "Show cell";
            buttonGoTo.UseVisualStyleBackColor = true;
            buttonGoTo.Click += new EventHandler(buttonGoTo_Click);

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(labelColumnOffsets, 0, 0);
            tableLayoutPanel1.Controls.Add(buttonGoTo, 0, 1);
            tableLayoutPanel1.Controls.Add(comboBoxColumnOffsets, 1, 0);
            tableLayoutPanel1.Dock = DockStyle.Top;
            tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
            tableLayoutPanel1.Size = new System.Drawing.Size(718, 58);
            tableLayoutPanel1.TabIndex = 43;

            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tableLayoutPanel1);
            Name = "UcEditorValueCell";
            Size = new System.Drawing.Size(718, 250);
            tableLayoutPanel1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
