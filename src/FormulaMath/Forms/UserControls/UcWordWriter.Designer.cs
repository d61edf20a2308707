namespace FormulaMath.Forms.UserControls
{
    partial class UcWordWriter
    {
        private System.ComponentModel.IContainer components;
        private BrightIdeasSoftware.OLVColumn olvColumnWorksheet;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ToolStripMenuItem convertToGroupToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem convertToTableToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addPlotToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editCustomTableToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addImageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addChartToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addCellsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newGroupToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newTableToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Panel panelSingleValueActions;
        private System.Windows.Forms.Panel panelEditor;
        private System.Windows.Forms.ToolStripMenuItem gotoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem importImageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem browseToolStripMenuItem;
        private System.Windows.Forms.Button buttonClearTree;
        private System.Windows.Forms.Button buttonAddSelection;
        private System.Windows.Forms.ComboBox comboBoxSort;
        private System.Windows.Forms.Label label2;
        private BrightIdeasSoftware.ObjectListView objectListView1;
        private BrightIdeasSoftware.OLVColumn olvColumnType;
        private BrightIdeasSoftware.OLVColumn olvColumnName;
        private BrightIdeasSoftware.OLVColumn olvColumnRow;
        private BrightIdeasSoftware.OLVColumn olvColumnColumn;
        private BrightIdeasSoftware.OLVColumn olvColumnTypeSort;
        private BrightIdeasSoftware.OLVColumn olvColumnAddress;
        private System.Windows.Forms.Label labelTableActionsStatus;
        private System.Windows.Forms.Button buttonInsertTableRow;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Panel panelTableContainer;
        private System.Windows.Forms.Panel panelTableActionHeader;
        private System.Windows.Forms.ToolTip toolTip1;
        private BrightIdeasSoftware.OLVColumn olvColumnText;
        private System.Windows.Forms.Panel panelTableActions2;
        private System.Windows.Forms.Panel panelLeftTop;
        private System.Windows.Forms.Panel panelAllActions;
        private System.Windows.Forms.Panel panelSingleActionHeader;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel panelSeparator;
        private System.Windows.Forms.Panel panelTop;
        private CustomControls.SplitButton splitButtonNewWordTable;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripNewTable;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem6;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem7;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem8;
        private System.Windows.Forms.Panel panel1;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UcWordWriter));
            this.olvColumnWorksheet = new BrightIdeasSoftware.OLVColumn();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.convertToGroupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.convertToTableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addPlotToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editCustomTableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addChartToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addCellsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newGroupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newTableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.gotoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.browseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.objectListView1 = new BrightIdeasSoftware.ObjectListView();
            this.olvColumnType = new BrightIdeasSoftware.OLVColumn();
            this.olvColumnName = new BrightIdeasSoftware.OLVColumn();
            this.olvColumnRow = new BrightIdeasSoftware.OLVColumn();
            this.olvColumnColumn = new BrightIdeasSoftware.OLVColumn();
            this.olvColumnTypeSort = new BrightIdeasSoftware.OLVColumn();
            this.olvColumnAddress = new BrightIdeasSoftware.OLVColumn();
            this.olvColumnText = new BrightIdeasSoftware.OLVColumn();
            this.panelLeftTop = new System.Windows.Forms.Panel();
            this.buttonAddSelection = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBoxSort = new System.Windows.Forms.ComboBox();
            this.buttonClearTree = new System.Windows.Forms.Button();
            this.panelSingleValueActions = new System.Windows.Forms.Panel();
            this.panelAllActions = new System.Windows.Forms.Panel();
            this.panelEditor = new System.Windows.Forms.Panel();
            this.panelSeparator = new System.Windows.Forms.Panel();
            this.panelTableActions2 = new System.Windows.Forms.Panel();
            this.panelTableContainer = new System.Windows.Forms.Panel();
            this.panelTableActionHeader = new System.Windows.Forms.Panel();
            this.splitButtonNewWordTable = new CustomControls.SplitButton();
            this.contextMenuStripNewTable = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonInsertTableRow = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.labelTableActionsStatus = new System.Windows.Forms.Label();
            this.panelSingleActionHeader = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panelTop = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.contextMenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.objectListView1)).BeginInit();
            this.panelLeftTop.SuspendLayout();
            this.panelSingleValueActions.SuspendLayout();
            this.panelAllActions.SuspendLayout();
            this.panelTableActions2.SuspendLayout();
            this.panelTableActionHeader.SuspendLayout();
            this.contextMenuStripNewTable.SuspendLayout();
            this.panelSingleActionHeader.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // olvColumnWorksheet
            // 
            this.olvColumnWorksheet.AspectName = "WorksheetName";
            this.olvColumnWorksheet.DisplayIndex = 1;
            this.olvColumnWorksheet.IsVisible = false;
            this.olvColumnWorksheet.Text = "Worksheet";
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "assembly.png");
            this.imageList1.Images.SetKeyName(1, "folder.png");
            this.imageList1.Images.SetKeyName(2, "folder_open.png");
            this.imageList1.Images.SetKeyName(3, "cell_style.png");
            this.imageList1.Images.SetKeyName(4, "function.png");
            this.imageList1.Images.SetKeyName(5, "chart_area_2d.png");
            this.imageList1.Images.SetKeyName(6, "picture.png");
            this.imageList1.Images.SetKeyName(7, "table.png");
            this.imageList1.Images.SetKeyName(8, "arrow_right_green_16.png");
            // 
            // convertToGroupToolStripMenuItem
            // 
            this.convertToGroupToolStripMenuItem.Name = "convertToGroupToolStripMenuItem";
            this.convertToGroupToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.convertToGroupToolStripMenuItem.Text = "Convert to group";
            this.convertToGroupToolStripMenuItem.Click += new System.EventHandler(this.convertToGroupToolStripMenuItem_Click);
            // 
            // convertToTableToolStripMenuItem
            // 
            this.convertToTableToolStripMenuItem.Name = "convertToTableToolStripMenuItem";
            this.convertToTableToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.convertToTableToolStripMenuItem.Text = "Convert to table";
            this.convertToTableToolStripMenuItem.Click += new System.EventHandler(this.convertToTableToolStripMenuItem_Click);
            // 
            // addPlotToolStripMenuItem
            // 
            this.addPlotToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addPlotToolStripMenuItem.Image")));
            this.addPlotToolStripMenuItem.Name = "addPlotToolStripMenuItem";
            this.addPlotToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.addPlotToolStripMenuItem.Text = "Add plot";
            this.addPlotToolStripMenuItem.Click += new System.EventHandler(this.addPlotToolStripMenuItem_Click);
            // 
            // editCustomTableToolStripMenuItem
            // 
            this.editCustomTableToolStripMenuItem.Name = "editCustomTableToolStripMenuItem";
            this.editCustomTableToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.editCustomTableToolStripMenuItem.Text = "Edit custom table";
            this.editCustomTableToolStripMenuItem.Click += new System.EventHandler(this.editCustomTableToolStripMenuItem_Click);
            // 
            // addImageToolStripMenuItem
            // 
            this.addImageToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addImageToolStripMenuItem.Image")));
            this.addImageToolStripMenuItem.Name = "addImageToolStripMenuItem";
            this.addImageToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.addImageToolStripMenuItem.Text = "Insert selected image";
            this.addImageToolStripMenuItem.Click += new System.EventHandler(this.addImageToolStripMenuItem_Click);
            // 
            // addChartToolStripMenuItem
            // 
            this.addChartToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addChartToolStripMenuItem.Image")));
            this.addChartToolStripMenuItem.Name = "addChartToolStripMenuItem";
            this.addChartToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.addChartToolStripMenuItem.Text = "Insert selected chart";
            this.addChartToolStripMenuItem.Click += new System.EventHandler(this.addChartToolStripMenuItem_Click);
            // 
            // addCellsToolStripMenuItem
            // 
            this.addCellsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addCellsToolStripMenuItem.Image")));
            this.addCellsToolStripMenuItem.Name = "addCellsToolStripMenuItem";
            this.addCellsToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.addCellsToolStripMenuItem.Text = "Add cells";
            this.addCellsToolStripMenuItem.Click += new System.EventHandler(this.addCellsToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("deleteToolStripMenuItem.Image")));
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.deleteToolStripMenuItem.Text = "Delete";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // newGroupToolStripMenuItem
            // 
            this.newGroupToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("newGroupToolStripMenuItem.Image")));
            this.newGroupToolStripMenuItem.Name = "newGroupToolStripMenuItem";
            this.newGroupToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.newGroupToolStripMenuItem.Text = "New group";
            this.newGroupToolStripMenuItem.Click += new System.EventHandler(this.newGroupToolStripMenuItem_Click);
            // 
            // newTableToolStripMenuItem
            // 
            this.newTableToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("newTableToolStripMenuItem.Image")));
            this.newTableToolStripMenuItem.Name = "newTableToolStripMenuItem";
            this.newTableToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.newTableToolStripMenuItem.Text = "New Word table";
            this.newTableToolStripMenuItem.Click += new System.EventHandler(this.newTableToolStripMenuItem_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newTableToolStripMenuItem,
            this.newGroupToolStripMenuItem,
            this.addCellsToolStripMenuItem,
            this.addChartToolStripMenuItem,
            this.addImageToolStripMenuItem,
            this.editCustomTableToolStripMenuItem,
            this.addPlotToolStripMenuItem,
            this.convertToTableToolStripMenuItem,
            this.convertToGroupToolStripMenuItem,
            this.gotoToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.importImageToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(186, 268);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // gotoToolStripMenuItem
            // 
            this.gotoToolStripMenuItem.Name = "gotoToolStripMenuItem";
            this.gotoToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.gotoToolStripMenuItem.Text = "Goto";
            this.gotoToolStripMenuItem.Click += new System.EventHandler(this.gotoToolStripMenuItem_Click);
            // 
            // importImageToolStripMenuItem
            // 
            this.importImageToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pasteToolStripMenuItem,
            this.browseToolStripMenuItem});
            this.importImageToolStripMenuItem.Name = "importImageToolStripMenuItem";
            this.importImageToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.importImageToolStripMenuItem.Text = "Import image...";
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.Size = new System.Drawing.Size(112, 22);
            this.pasteToolStripMenuItem.Text = "Paste";
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // browseToolStripMenuItem
            // 
            this.browseToolStripMenuItem.Name = "browseToolStripMenuItem";
            this.browseToolStripMenuItem.Size = new System.Drawing.Size(112, 22);
            this.browseToolStripMenuItem.Text = "Browse";
            this.browseToolStripMenuItem.Click += new System.EventHandler(this.browseToolStripMenuItem_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(0, 5);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Control;
            this.splitContainer1.Panel1.Controls.Add(this.objectListView1);
            this.splitContainer1.Panel1.Controls.Add(this.panelLeftTop);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.panelSingleValueActions);
            this.splitContainer1.Size = new System.Drawing.Size(1121, 494);
            this.splitContainer1.SplitterDistance = 328;
            this.splitContainer1.TabIndex = 39;
            // 
            // objectListView1
            // 
            this.objectListView1.AllColumns.Add(this.olvColumnType);
            this.objectListView1.AllColumns.Add(this.olvColumnName);
            this.objectListView1.AllColumns.Add(this.olvColumnRow);
            this.objectListView1.AllColumns.Add(this.olvColumnColumn);
            this.objectListView1.AllColumns.Add(this.olvColumnTypeSort);
            this.objectListView1.AllColumns.Add(this.olvColumnAddress);
            this.objectListView1.AllColumns.Add(this.olvColumnText);
            this.objectListView1.CellEditUseWholeCell = false;
            this.objectListView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.olvColumnType,
            this.olvColumnName,
            this.olvColumnAddress,
            this.olvColumnText});
            this.objectListView1.Cursor = System.Windows.Forms.Cursors.Default;
            this.objectListView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.objectListView1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.objectListView1.FullRowSelect = true;
            this.objectListView1.HideSelection = false;
            this.objectListView1.Location = new System.Drawing.Point(0, 43);
            this.objectListView1.Name = "objectListView1";
            this.objectListView1.ShowGroups = false;
            this.objectListView1.Size = new System.Drawing.Size(326, 449);
            this.objectListView1.SortGroupItemsByPrimaryColumn = false;
            this.objectListView1.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.objectListView1.TabIndex = 35;
            this.objectListView1.UseCellFormatEvents = true;
            this.objectListView1.UseCompatibleStateImageBehavior = false;
            this.objectListView1.UseFilterIndicator = true;
            this.objectListView1.UseFiltering = true;
            this.objectListView1.View = System.Windows.Forms.View.Details;
            this.objectListView1.CellEditStarting += new System.EventHandler<BrightIdeasSoftware.CellEditEventArgs>(this.OnObjectListView_CellEditStarting);
            this.objectListView1.FormatCell += new System.EventHandler<BrightIdeasSoftware.FormatCellEventArgs>(this.OnObjectListView_FormatCell);
            this.objectListView1.SelectionChanged += new System.EventHandler(this.objectListView1_SelectionChanged);
            this.objectListView1.SizeChanged += new System.EventHandler(this.objectListView1_SizeChanged);
            // 
            // olvColumnType
            // 
            this.olvColumnType.AspectName = "ObjectTypeName";
            this.olvColumnType.Text = "Type of cell";
            // 
            // olvColumnName
            // 
            this.olvColumnName.AspectName = "Name";
            this.olvColumnName.Text = "Name";
            // 
            // olvColumnRow
            // 
            this.olvColumnRow.AspectName = "Row";
            this.olvColumnRow.DisplayIndex = 2;
            this.olvColumnRow.IsVisible = false;
            // 
            // olvColumnColumn
            // 
            this.olvColumnColumn.AspectName = "Column";
            this.olvColumnColumn.DisplayIndex = 3;
            this.olvColumnColumn.IsVisible = false;
            // 
            // olvColumnTypeSort
            // 
            this.olvColumnTypeSort.AspectName = "ObjectTypeName";
            this.olvColumnTypeSort.DisplayIndex = 4;
            this.olvColumnTypeSort.IsVisible = false;
            // 
            // olvColumnAddress
            // 
            this.olvColumnAddress.AspectName = "Address";
            this.olvColumnAddress.Text = "Address";
            // 
            // olvColumnText
            // 
            this.olvColumnText.AspectName = "ValueText";
            this.olvColumnText.Text = "Text";
            // 
            // panelLeftTop
            // 
            this.panelLeftTop.AutoSize = true;
            this.panelLeftTop.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelLeftTop.Controls.Add(this.panel1);
            this.panelLeftTop.Controls.Add(this.label2);
            this.panelLeftTop.Controls.Add(this.buttonAddSelection);
            this.panelLeftTop.Controls.Add(this.buttonClearTree);
            this.panelLeftTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelLeftTop.Location = new System.Drawing.Point(0, 0);
            this.panelLeftTop.Name = "panelLeftTop";
            this.panelLeftTop.Padding = new System.Windows.Forms.Padding(3);
            this.panelLeftTop.Size = new System.Drawing.Size(326, 43);
            this.panelLeftTop.TabIndex = 36;
            // 
            // buttonAddSelection
            // 
            this.buttonAddSelection.Dock = System.Windows.Forms.DockStyle.Left;
            this.buttonAddSelection.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonAddSelection.Image = ((System.Drawing.Image)(resources.GetObject("buttonAddSelection.Image")));
            this.buttonAddSelection.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonAddSelection.Location = new System.Drawing.Point(3, 3);
            this.buttonAddSelection.Name = "buttonAddSelection";
            this.buttonAddSelection.Size = new System.Drawing.Size(128, 37);
            this.buttonAddSelection.TabIndex = 31;
            this.buttonAddSelection.Text = "       Add selected cells";
            this.buttonAddSelection.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonAddSelection.UseVisualStyleBackColor = true;
            this.buttonAddSelection.Click += new System.EventHandler(this.buttonAddSelection_Click);
            // 
            // label2
            // 
            this.label2.Dock = System.Windows.Forms.DockStyle.Left;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(131, 3);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(52, 37);
            this.label2.TabIndex = 33;
            this.label2.Text = "Organise:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label2.Visible = false;
            // 
            // comboBoxSort
            // 
            this.comboBoxSort.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.comboBoxSort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSort.FormattingEnabled = true;
            this.comboBoxSort.Location = new System.Drawing.Point(3, 8);
            this.comboBoxSort.Name = "comboBoxSort";
            this.comboBoxSort.Size = new System.Drawing.Size(40, 21);
            this.comboBoxSort.TabIndex = 34;
            this.comboBoxSort.Visible = false;
            this.comboBoxSort.SelectedIndexChanged += new System.EventHandler(this.comboBoxSort_SelectedIndexChanged);
            // 
            // buttonClearTree
            // 
            this.buttonClearTree.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClearTree.AutoSize = true;
            this.buttonClearTree.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonClearTree.Image = ((System.Drawing.Image)(resources.GetObject("buttonClearTree.Image")));
            this.buttonClearTree.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonClearTree.Location = new System.Drawing.Point(444, 3);
            this.buttonClearTree.Name = "buttonClearTree";
            this.buttonClearTree.Size = new System.Drawing.Size(99, 34);
            this.buttonClearTree.TabIndex = 32;
            this.buttonClearTree.Text = "       Clear";
            this.buttonClearTree.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.buttonClearTree, "Remove all cells");
            this.buttonClearTree.UseVisualStyleBackColor = true;
            this.buttonClearTree.Click += new System.EventHandler(this.buttonClearTree_Click);
            // 
            // panelSingleValueActions
            // 
            this.panelSingleValueActions.BackColor = System.Drawing.SystemColors.Control;
            this.panelSingleValueActions.Controls.Add(this.panelAllActions);
            this.panelSingleValueActions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelSingleValueActions.Location = new System.Drawing.Point(0, 0);
            this.panelSingleValueActions.Name = "panelSingleValueActions";
            this.panelSingleValueActions.Size = new System.Drawing.Size(787, 492);
            this.panelSingleValueActions.TabIndex = 40;
            // 
            // panelAllActions
            // 
            this.panelAllActions.Controls.Add(this.panelEditor);
            this.panelAllActions.Controls.Add(this.panelSeparator);
            this.panelAllActions.Controls.Add(this.panelTableActions2);
            this.panelAllActions.Controls.Add(this.panelSingleActionHeader);
            this.panelAllActions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelAllActions.Location = new System.Drawing.Point(0, 0);
            this.panelAllActions.Name = "panelAllActions";
            this.panelAllActions.Size = new System.Drawing.Size(787, 492);
            this.panelAllActions.TabIndex = 38;
            // 
            // panelEditor
            // 
            this.panelEditor.BackColor = System.Drawing.Color.DarkGray;
            this.panelEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelEditor.Location = new System.Drawing.Point(0, 1);
            this.panelEditor.Name = "panelEditor";
            this.panelEditor.Size = new System.Drawing.Size(787, 390);
            this.panelEditor.TabIndex = 34;
            this.panelEditor.Paint += new System.Windows.Forms.PaintEventHandler(this.panelEditor_Paint);
            // 
            // panelSeparator
            // 
            this.panelSeparator.BackColor = System.Drawing.Color.Navy;
            this.panelSeparator.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelSeparator.Location = new System.Drawing.Point(0, 391);
            this.panelSeparator.Name = "panelSeparator";
            this.panelSeparator.Size = new System.Drawing.Size(787, 1);
            this.panelSeparator.TabIndex = 37;
            // 
            // panelTableActions2
            // 
            this.panelTableActions2.Controls.Add(this.panelTableContainer);
            this.panelTableActions2.Controls.Add(this.panelTableActionHeader);
            this.panelTableActions2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelTableActions2.Location = new System.Drawing.Point(0, 392);
            this.panelTableActions2.Name = "panelTableActions2";
            this.panelTableActions2.Size = new System.Drawing.Size(787, 100);
            this.panelTableActions2.TabIndex = 43;
            // 
            // panelTableContainer
            // 
            this.panelTableContainer.AutoScroll = true;
            this.panelTableContainer.BackColor = System.Drawing.Color.DarkGray;
            this.panelTableContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelTableContainer.Location = new System.Drawing.Point(0, 29);
            this.panelTableContainer.Name = "panelTableContainer";
            this.panelTableContainer.Size = new System.Drawing.Size(787, 71);
            this.panelTableContainer.TabIndex = 3;
            // 
            // panelTableActionHeader
            // 
            this.panelTableActionHeader.AutoSize = true;
            this.panelTableActionHeader.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelTableActionHeader.Controls.Add(this.splitButtonNewWordTable);
            this.panelTableActionHeader.Controls.Add(this.buttonInsertTableRow);
            this.panelTableActionHeader.Controls.Add(this.label5);
            this.panelTableActionHeader.Controls.Add(this.labelTableActionsStatus);
            this.panelTableActionHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTableActionHeader.Location = new System.Drawing.Point(0, 0);
            this.panelTableActionHeader.Name = "panelTableActionHeader";
            this.panelTableActionHeader.Size = new System.Drawing.Size(787, 29);
            this.panelTableActionHeader.TabIndex = 4;
            // 
            // splitButtonNewWordTable
            // 
            this.splitButtonNewWordTable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.splitButtonNewWordTable.AutoSize = true;
            this.splitButtonNewWordTable.ContextMenuStrip = this.contextMenuStripNewTable;
            this.splitButtonNewWordTable.Enabled = false;
            this.splitButtonNewWordTable.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.splitButtonNewWordTable.Image = ((System.Drawing.Image)(resources.GetObject("splitButtonNewWordTable.Image")));
            this.splitButtonNewWordTable.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.splitButtonNewWordTable.Location = new System.Drawing.Point(1294, 3);
            this.splitButtonNewWordTable.Name = "splitButtonNewWordTable";
            this.splitButtonNewWordTable.Size = new System.Drawing.Size(104, 23);
            this.splitButtonNewWordTable.SplitMenuStrip = this.contextMenuStripNewTable;
            this.splitButtonNewWordTable.TabIndex = 4;
            this.splitButtonNewWordTable.Text = "       New table";
            this.splitButtonNewWordTable.UseVisualStyleBackColor = true;
            this.splitButtonNewWordTable.Click += new System.EventHandler(this.splitButtonNewWordTable_Click);
            // 
            // contextMenuStripNewTable
            // 
            this.contextMenuStripNewTable.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.toolStripMenuItem2,
            this.toolStripMenuItem3,
            this.toolStripMenuItem4,
            this.toolStripMenuItem5,
            this.toolStripMenuItem6,
            this.toolStripMenuItem7,
            this.toolStripMenuItem8});
            this.contextMenuStripNewTable.Name = "contextMenuStripNewTable";
            this.contextMenuStripNewTable.Size = new System.Drawing.Size(130, 180);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(129, 22);
            this.toolStripMenuItem1.Text = "1 column";
            this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem1_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(129, 22);
            this.toolStripMenuItem2.Text = "2 columns";
            this.toolStripMenuItem2.Click += new System.EventHandler(this.toolStripMenuItem2_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(129, 22);
            this.toolStripMenuItem3.Text = "3 columns";
            this.toolStripMenuItem3.Click += new System.EventHandler(this.toolStripMenuItem3_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(129, 22);
            this.toolStripMenuItem4.Text = "4 columns";
            this.toolStripMenuItem4.Click += new System.EventHandler(this.toolStripMenuItem4_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(129, 22);
            this.toolStripMenuItem5.Text = "5 columns";
            this.toolStripMenuItem5.Click += new System.EventHandler(this.toolStripMenuItem5_Click);
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            this.toolStripMenuItem6.Size = new System.Drawing.Size(129, 22);
            this.toolStripMenuItem6.Text = "6 columns";
            this.toolStripMenuItem6.Click += new System.EventHandler(this.toolStripMenuItem6_Click);
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            this.toolStripMenuItem7.Size = new System.Drawing.Size(129, 22);
            this.toolStripMenuItem7.Text = "7 columns";
            this.toolStripMenuItem7.Click += new System.EventHandler(this.toolStripMenuItem7_Click);
            // 
            // toolStripMenuItem8
            // 
            this.toolStripMenuItem8.Name = "toolStripMenuItem8";
            this.toolStripMenuItem8.Size = new System.Drawing.Size(129, 22);
            this.toolStripMenuItem8.Text = "8 columns";
            this.toolStripMenuItem8.Click += new System.EventHandler(this.toolStripMenuItem8_Click);
            // 
            // buttonInsertTableRow
            // 
            this.buttonInsertTableRow.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonInsertTableRow.Enabled = false;
            this.buttonInsertTableRow.Image = ((System.Drawing.Image)(resources.GetObject("buttonInsertTableRow.Image")));
            this.buttonInsertTableRow.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonInsertTableRow.Location = new System.Drawing.Point(668, 0);
            this.buttonInsertTableRow.Name = "buttonInsertTableRow";
            this.buttonInsertTableRow.Size = new System.Drawing.Size(119, 29);
            this.buttonInsertTableRow.TabIndex = 2;
            this.buttonInsertTableRow.Text = "Insert row per cell";
            this.buttonInsertTableRow.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonInsertTableRow.UseVisualStyleBackColor = true;
            this.buttonInsertTableRow.Click += new System.EventHandler(this.buttonInsertTableRow_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(3, 3);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(127, 15);
            this.label5.TabIndex = 0;
            this.label5.Text = "Insert table row(s):";
            // 
            // labelTableActionsStatus
            // 
            this.labelTableActionsStatus.AutoSize = true;
            this.labelTableActionsStatus.ForeColor = System.Drawing.Color.Red;
            this.labelTableActionsStatus.Location = new System.Drawing.Point(165, 5);
            this.labelTableActionsStatus.Name = "labelTableActionsStatus";
            this.labelTableActionsStatus.Size = new System.Drawing.Size(303, 13);
            this.labelTableActionsStatus.TabIndex = 0;
            this.labelTableActionsStatus.Text = "Place your cursor in a table row to show available table actions";
            this.labelTableActionsStatus.Click += new System.EventHandler(this.labelTableActionsStatus_Click);
            // 
            // panelSingleActionHeader
            // 
            this.panelSingleActionHeader.Controls.Add(this.label3);
            this.panelSingleActionHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelSingleActionHeader.Location = new System.Drawing.Point(0, 0);
            this.panelSingleActionHeader.Name = "panelSingleActionHeader";
            this.panelSingleActionHeader.Size = new System.Drawing.Size(787, 1);
            this.panelSingleActionHeader.TabIndex = 36;
            // 
            // label3
            // 
            this.label3.Dock = System.Windows.Forms.DockStyle.Top;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(0, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(787, 1);
            this.label3.TabIndex = 1;
            this.label3.Text = "Insert single values:";
            // 
            // panelTop
            // 
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(1121, 5);
            this.panelTop.TabIndex = 40;
            // 
            // panel1
            // 
            this.panel1.AutoSize = true;
            this.panel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel1.Controls.Add(this.comboBoxSort);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(183, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(46, 37);
            this.panel1.TabIndex = 35;
            // 
            // UcWordWriter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.panelTop);
            this.Name = "UcWordWriter";
            this.Size = new System.Drawing.Size(1121, 499);
            this.contextMenuStrip1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.objectListView1)).EndInit();
            this.panelLeftTop.ResumeLayout(false);
            this.panelLeftTop.PerformLayout();
            this.panelSingleValueActions.ResumeLayout(false);
            this.panelAllActions.ResumeLayout(false);
            this.panelTableActions2.ResumeLayout(false);
            this.panelTableActions2.PerformLayout();
            this.panelTableActionHeader.ResumeLayout(false);
            this.panelTableActionHeader.PerformLayout();
            this.contextMenuStripNewTable.ResumeLayout(false);
            this.panelSingleActionHeader.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
