namespace FormulaMath.Forms
{
    partial class FormEquationList
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormEquationList));
            this.buttonDelete = new System.Windows.Forms.Button();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.contextMenuStrip2 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.goToCellToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectEquationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectAllEquationsOfCellToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteAllEquationsForCellToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.buttonConvertToStatic = new System.Windows.Forms.Button();
            this.buttonUpdateAll = new System.Windows.Forms.Button();
            this.checkBoxShowDetails = new System.Windows.Forms.CheckBox();
            this.labelFormulaCell = new System.Windows.Forms.Label();
            this.labelCellAddress = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panelDetails = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panelDetailsTop = new System.Windows.Forms.Panel();
            this.labelSelectEquation = new System.Windows.Forms.Label();
            this.checkBoxShowEquation = new System.Windows.Forms.CheckBox();
            this.labelDetailsTitle = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.contextMenuStrip2.SuspendLayout();
            this.panelBottom.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panelDetails.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panelDetailsTop.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonDelete
            // 
            this.buttonDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDelete.AutoSize = true;
            this.buttonDelete.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonDelete.Location = new System.Drawing.Point(208, 53);
            this.buttonDelete.Margin = new System.Windows.Forms.Padding(2);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(48, 23);
            this.buttonDelete.TabIndex = 31;
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonRefresh.AutoSize = true;
            this.buttonRefresh.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonRefresh.BackColor = System.Drawing.SystemColors.Control;
            this.buttonRefresh.Image = ((System.Drawing.Image)(resources.GetObject("buttonRefresh.Image")));
            this.buttonRefresh.Location = new System.Drawing.Point(5, 4);
            this.buttonRefresh.Margin = new System.Windows.Forms.Padding(2);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Padding = new System.Windows.Forms.Padding(2);
            this.buttonRefresh.Size = new System.Drawing.Size(26, 26);
            this.buttonRefresh.TabIndex = 32;
            this.toolTip1.SetToolTip(this.buttonRefresh, "Refresh the list of equations");
            this.buttonRefresh.UseVisualStyleBackColor = false;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // treeView1
            // 
            this.treeView1.ContextMenuStrip = this.contextMenuStrip2;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.HideSelection = false;
            this.treeView1.Location = new System.Drawing.Point(0, 31);
            this.treeView1.Margin = new System.Windows.Forms.Padding(2);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(266, 204);
            this.treeView1.TabIndex = 33;
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            this.treeView1.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView1_NodeMouseClick);
            // 
            // contextMenuStrip2
            // 
            this.contextMenuStrip2.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.contextMenuStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.goToCellToolStripMenuItem,
            this.selectEquationToolStripMenuItem,
            this.selectAllEquationsOfCellToolStripMenuItem,
            this.deleteToolStripMenuItem1,
            this.deleteAllEquationsForCellToolStripMenuItem});
            this.contextMenuStrip2.Name = "contextMenuStrip2";
            this.contextMenuStrip2.Size = new System.Drawing.Size(217, 114);
            this.contextMenuStrip2.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip2_Opening);
            // 
            // goToCellToolStripMenuItem
            // 
            this.goToCellToolStripMenuItem.Name = "goToCellToolStripMenuItem";
            this.goToCellToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.goToCellToolStripMenuItem.Text = "Select cell";
            this.goToCellToolStripMenuItem.Click += new System.EventHandler(this.goToCellToolStripMenuItem_Click);
            // 
            // selectEquationToolStripMenuItem
            // 
            this.selectEquationToolStripMenuItem.Name = "selectEquationToolStripMenuItem";
            this.selectEquationToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.selectEquationToolStripMenuItem.Text = "Select equation";
            this.selectEquationToolStripMenuItem.Click += new System.EventHandler(this.selectEquationToolStripMenuItem_Click);
            // 
            // selectAllEquationsOfCellToolStripMenuItem
            // 
            this.selectAllEquationsOfCellToolStripMenuItem.Name = "selectAllEquationsOfCellToolStripMenuItem";
            this.selectAllEquationsOfCellToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.selectAllEquationsOfCellToolStripMenuItem.Text = "Select all equations of cell";
            this.selectAllEquationsOfCellToolStripMenuItem.Click += new System.EventHandler(this.selectAllEquationsOfCellToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem1
            // 
            this.deleteToolStripMenuItem1.Name = "deleteToolStripMenuItem1";
            this.deleteToolStripMenuItem1.Size = new System.Drawing.Size(216, 22);
            this.deleteToolStripMenuItem1.Text = "Delete equation";
            this.deleteToolStripMenuItem1.Click += new System.EventHandler(this.deleteToolStripMenuItem1_Click);
            // 
            // deleteAllEquationsForCellToolStripMenuItem
            // 
            this.deleteAllEquationsForCellToolStripMenuItem.Name = "deleteAllEquationsForCellToolStripMenuItem";
            this.deleteAllEquationsForCellToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.deleteAllEquationsForCellToolStripMenuItem.Text = "Delete all equations for cell";
            this.deleteAllEquationsForCellToolStripMenuItem.Click += new System.EventHandler(this.deleteAllEquationsForCellToolStripMenuItem_Click);
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.checkBoxShowDetails);
            this.panelBottom.Controls.Add(this.flowLayoutPanel1);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 282);
            this.panelBottom.Margin = new System.Windows.Forms.Padding(2);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(533, 38);
            this.panelBottom.TabIndex = 35;
            // 
            // buttonConvertToStatic
            // 
            this.buttonConvertToStatic.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonConvertToStatic.AutoSize = true;
            this.buttonConvertToStatic.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonConvertToStatic.Location = new System.Drawing.Point(136, 7);
            this.buttonConvertToStatic.Margin = new System.Windows.Forms.Padding(2);
            this.buttonConvertToStatic.Name = "buttonConvertToStatic";
            this.buttonConvertToStatic.Size = new System.Drawing.Size(107, 23);
            this.buttonConvertToStatic.TabIndex = 46;
            this.buttonConvertToStatic.Text = "Convert all to static";
            this.buttonConvertToStatic.UseVisualStyleBackColor = true;
            this.buttonConvertToStatic.Click += new System.EventHandler(this.buttonConvertToStatic_Click);
            // 
            // buttonUpdateAll
            // 
            this.buttonUpdateAll.AutoSize = true;
            this.buttonUpdateAll.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonUpdateAll.Location = new System.Drawing.Point(247, 7);
            this.buttonUpdateAll.Margin = new System.Windows.Forms.Padding(2);
            this.buttonUpdateAll.Name = "buttonUpdateAll";
            this.buttonUpdateAll.Size = new System.Drawing.Size(135, 23);
            this.buttonUpdateAll.TabIndex = 45;
            this.buttonUpdateAll.Text = "Refresh all live equations";
            this.buttonUpdateAll.UseVisualStyleBackColor = true;
            this.buttonUpdateAll.Click += new System.EventHandler(this.buttonUpdateAll_Click);
            // 
            // checkBoxShowDetails
            // 
            this.checkBoxShowDetails.AutoSize = true;
            this.checkBoxShowDetails.Checked = true;
            this.checkBoxShowDetails.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxShowDetails.Location = new System.Drawing.Point(16, 11);
            this.checkBoxShowDetails.Margin = new System.Windows.Forms.Padding(2);
            this.checkBoxShowDetails.Name = "checkBoxShowDetails";
            this.checkBoxShowDetails.Size = new System.Drawing.Size(86, 17);
            this.checkBoxShowDetails.TabIndex = 44;
            this.checkBoxShowDetails.Text = "Show details";
            this.checkBoxShowDetails.UseVisualStyleBackColor = true;
            this.checkBoxShowDetails.CheckedChanged += new System.EventHandler(this.checkBoxShowDetails_CheckedChanged);
            // 
            // labelFormulaCell
            // 
            this.labelFormulaCell.AutoSize = true;
            this.labelFormulaCell.Location = new System.Drawing.Point(8, 8);
            this.labelFormulaCell.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelFormulaCell.Name = "labelFormulaCell";
            this.labelFormulaCell.Size = new System.Drawing.Size(66, 13);
            this.labelFormulaCell.TabIndex = 36;
            this.labelFormulaCell.Text = "Formula cell:";
            // 
            // labelCellAddress
            // 
            this.labelCellAddress.AutoSize = true;
            this.labelCellAddress.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelCellAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelCellAddress.ForeColor = System.Drawing.Color.Blue;
            this.labelCellAddress.Location = new System.Drawing.Point(77, 8);
            this.labelCellAddress.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelCellAddress.Name = "labelCellAddress";
            this.labelCellAddress.Size = new System.Drawing.Size(32, 13);
            this.labelCellAddress.TabIndex = 37;
            this.labelCellAddress.Text = "Cell:";
            this.labelCellAddress.Click += new System.EventHandler(this.labelCellAddress_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(533, 47);
            this.panel1.TabIndex = 38;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(77, 12);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(448, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "View and manage all live equations created by the JalbeVex Math Viewer.";
            // 
            // splitContainer1
            // 
            this.splitContainer1.BackColor = System.Drawing.Color.Navy;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(0, 47);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(2);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.treeView1);
            this.splitContainer1.Panel1.Controls.Add(this.panel2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.panelDetails);
            this.splitContainer1.Size = new System.Drawing.Size(533, 235);
            this.splitContainer1.SplitterDistance = 266;
            this.splitContainer1.SplitterWidth = 3;
            this.splitContainer1.TabIndex = 39;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.label3);
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Margin = new System.Windows.Forms.Padding(2);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(266, 31);
            this.panel2.TabIndex = 34;
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.Navy;
            this.label3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = System.Drawing.Color.White;
            this.label3.Location = new System.Drawing.Point(69, 0);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(197, 31);
            this.label3.TabIndex = 39;
            this.label3.Text = "Live Equations";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.buttonRefresh);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Margin = new System.Windows.Forms.Padding(2);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(69, 31);
            this.panel3.TabIndex = 0;
            // 
            // panelDetails
            // 
            this.panelDetails.BackColor = System.Drawing.SystemColors.Control;
            this.panelDetails.Controls.Add(this.pictureBox1);
            this.panelDetails.Controls.Add(this.panelDetailsTop);
            this.panelDetails.Controls.Add(this.labelDetailsTitle);
            this.panelDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelDetails.Location = new System.Drawing.Point(0, 0);
            this.panelDetails.Margin = new System.Windows.Forms.Padding(2);
            this.panelDetails.Name = "panelDetails";
            this.panelDetails.Size = new System.Drawing.Size(264, 235);
            this.panelDetails.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.White;
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Location = new System.Drawing.Point(0, 116);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(2);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(264, 119);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 42;
            this.pictureBox1.TabStop = false;
            // 
            // panelDetailsTop
            // 
            this.panelDetailsTop.Controls.Add(this.labelSelectEquation);
            this.panelDetailsTop.Controls.Add(this.buttonDelete);
            this.panelDetailsTop.Controls.Add(this.labelFormulaCell);
            this.panelDetailsTop.Controls.Add(this.checkBoxShowEquation);
            this.panelDetailsTop.Controls.Add(this.labelCellAddress);
            this.panelDetailsTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelDetailsTop.Location = new System.Drawing.Point(0, 31);
            this.panelDetailsTop.Margin = new System.Windows.Forms.Padding(2);
            this.panelDetailsTop.Name = "panelDetailsTop";
            this.panelDetailsTop.Size = new System.Drawing.Size(264, 85);
            this.panelDetailsTop.TabIndex = 44;
            // 
            // labelSelectEquation
            // 
            this.labelSelectEquation.AutoSize = true;
            this.labelSelectEquation.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelSelectEquation.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSelectEquation.ForeColor = System.Drawing.Color.Blue;
            this.labelSelectEquation.Location = new System.Drawing.Point(8, 33);
            this.labelSelectEquation.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelSelectEquation.Name = "labelSelectEquation";
            this.labelSelectEquation.Size = new System.Drawing.Size(91, 13);
            this.labelSelectEquation.TabIndex = 44;
            this.labelSelectEquation.Text = "Go to equation";
            this.labelSelectEquation.Click += new System.EventHandler(this.labelSelectEquation_Click);
            // 
            // checkBoxShowEquation
            // 
            this.checkBoxShowEquation.AutoSize = true;
            this.checkBoxShowEquation.Checked = true;
            this.checkBoxShowEquation.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxShowEquation.Location = new System.Drawing.Point(11, 59);
            this.checkBoxShowEquation.Margin = new System.Windows.Forms.Padding(2);
            this.checkBoxShowEquation.Name = "checkBoxShowEquation";
            this.checkBoxShowEquation.Size = new System.Drawing.Size(97, 17);
            this.checkBoxShowEquation.TabIndex = 43;
            this.checkBoxShowEquation.Text = "Show equation";
            this.checkBoxShowEquation.UseVisualStyleBackColor = true;
            this.checkBoxShowEquation.CheckedChanged += new System.EventHandler(this.checkBoxShowEquation_CheckedChanged);
            // 
            // labelDetailsTitle
            // 
            this.labelDetailsTitle.BackColor = System.Drawing.Color.MediumBlue;
            this.labelDetailsTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelDetailsTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDetailsTitle.ForeColor = System.Drawing.Color.White;
            this.labelDetailsTitle.Location = new System.Drawing.Point(0, 0);
            this.labelDetailsTitle.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelDetailsTitle.Name = "labelDetailsTitle";
            this.labelDetailsTitle.Size = new System.Drawing.Size(264, 31);
            this.labelDetailsTitle.TabIndex = 38;
            this.labelDetailsTitle.Text = "Details";
            this.labelDetailsTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.buttonUpdateAll);
            this.flowLayoutPanel1.Controls.Add(this.buttonConvertToStatic);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(144, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 5, 5, 0);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(389, 38);
            this.flowLayoutPanel1.TabIndex = 47;
            // 
            // FormEquationList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(533, 320);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.panelBottom);
            this.Controls.Add(this.panel1);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MinimumSize = new System.Drawing.Size(549, 359);
            this.Name = "FormEquationList";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Manage Live Equations";
            this.contextMenuStrip2.ResumeLayout(false);
            this.panelBottom.ResumeLayout(false);
            this.panelBottom.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panelDetails.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panelDetailsTop.ResumeLayout(false);
            this.panelDetailsTop.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button buttonDelete;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.Panel panelBottom;
        private System.Windows.Forms.Label labelFormulaCell;
        private System.Windows.Forms.Label labelCellAddress;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Panel panelDetails;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip2;
        private System.Windows.Forms.ToolStripMenuItem goToCellToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selectEquationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem deleteAllEquationsForCellToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selectAllEquationsOfCellToolStripMenuItem;
        private System.Windows.Forms.Label labelDetailsTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.CheckBox checkBoxShowEquation;
        private System.Windows.Forms.CheckBox checkBoxShowDetails;
        private System.Windows.Forms.Panel panelDetailsTop;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button buttonUpdateAll;
        private System.Windows.Forms.Label labelSelectEquation;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button buttonConvertToStatic;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
