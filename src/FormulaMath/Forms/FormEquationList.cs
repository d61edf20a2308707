/*
 * Lists the equation shapes of the active workbook in a tree, grouped by worksheet and then by the
 * cell each equation shows, and lets the user select, preview or delete them, refresh the live
 * ones or convert all of them to static. Refresh is the one rebuild path: it reads the live
 * sheet's used range from the MathManager of the window, collects the workbook's shapes per
 * worksheet, and passes both to Populate, which links each shape to the formula cell that names
 * it. Each tree node's tag carries the state the handlers rely on: an EqDisplayItem for one
 * equation, a List of them for a cell with several, and null for a worksheet node. Handlers
 * dispatch on that tag, and each delete or conversion ends with Refresh so the tree matches the
 * workbook again.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JalbeVex.Common.Services;

using ExcelDna.Integration;
using FormulaMath.Math;


using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using Microsoft.Vbe.Interop;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using Native;
using Extensions;
using ExcelAddinHelpers;
using FormulaEvaluation;
#endregion

namespace FormulaMath.Forms
{
    public partial class FormEquationList : Form
    {
        /// <summary>
        /// Identifies the workbook window whose MathManager supplies the live sheet and the
        /// recalculate and delete operations used below.
        /// </summary>
        public WorkbookWindowIdentifier WorkbookWindowIdentifier { get; set; }

        /// <summary>
        /// Builds the controls, stores the window id, ties the form to the host application's
        /// window handle and fills the tree before the form is first shown.
        /// </summary>
        public FormEquationList(WorkbookWindowIdentifier workbookWindowId)
        {
            InitializeComponent();
            WorkbookWindowIdentifier = workbookWindowId;

            FormPlacement.SetOwner(this, ServiceLocator.GetHost().AppHwnd);

            Refresh();
        }

    

        /// <summary>
        /// Rebuilds the tree from the workbook. When the manager reports no live sheet,
        /// liveUsedRange stays null and Populate clears the tree without adding nodes, so the list
        /// shows empty.
        /// </summary>
        private void Refresh()
        {

            MathManager manager = Global.GetMathManager(WorkbookWindowIdentifier);

            Excel.Range liveUsedRange = null;

            if (manager.GetLiveSheet() != null)
            {
                RangeAddressHelper.GetUsedRange(manager.GetLiveSheet(), out liveUsedRange);
            }

            // Shapes come from the active workbook, keyed by worksheet; Populate decides by name
            // prefix which of them are equations.
            var equations = ServiceLocator.GetHost().ActiveWorkbook.GetShapesStatesByWorksheet();

            Populate(equations, liveUsedRange);
            ShowDetails();
        }

        /// <summary>
        /// Each worksheet gets a root node, and each shape named with an EqFDs_ or EqFDl_ prefix
        /// becomes an item if its name appears in quotes in a formula of the live used range;
        /// shapes with no such formula are skipped. BeginUpdate and EndUpdate bracket the rebuild
        /// so the tree repaints once.
        /// </summary>
        private void Populate(IDictionary<Excel.Worksheet, IList<Excel.Shape>> eqShapes, Excel.Range liveUsedRange)
        {
            treeView1.BeginUpdate();

            treeView1.Nodes.Clear();

            if (liveUsedRange != null)
            {
                for (int i = 0; i < eqShapes.Keys.Count; i++)
                {
                    var sheet = eqShapes.Keys.ElementAt(i);

                    EqDisplayItem worksheetNode = new EqDisplayItem()
                    {
                        Address = sheet.Name
                    };


                    worksheetNode.SetIsLive(false);
                    worksheetNode.SetCellRange(null);


                    // Any state other than visible, hidden or very hidden, gets the suffix, which
                    // warns the user that navigation to that sheet will be refused.
                    string hidden = sheet.Visible == Excel.XlSheetVisibility.xlSheetVisible ? "" : " (hidden sheet)";

                    TreeNode workSheetNode = treeView1.Nodes.Add(sheet.Name + hidden);

                    List<EqDisplayItem> eqs = new List<EqDisplayItem>();

                    for (int j = 0; j < eqShapes[sheet].Count; j++)
                    {
                        var eq = eqShapes[sheet][j];

                        if (eq.Name.StartsWith("EqFDs_") || eq.Name.StartsWith("EqFDl_"))
                        {
                            Excel.Range eqSource = GetSourceRangeOfEqName(eq.Name, liveUsedRange);

                            if (eqSource == null) continue;

                            string sourceText = eqSource.FormulaLocal.ToString();

                            // Takes the address of the displayed cell out of the formula text.
                            // Without a ShowEquation_v2/v3/v4 call it is the first argument: for
                            // =F(B2,"EqFDs_1") with a comma separator, the text after the first
                            // "(" is B2,"EqFDs_1") and the part before the first comma is B2.
                            if (!sourceText.Contains("ShowEquation_v2")
                                && !sourceText.Contains("ShowEquation_v3")
                                && !sourceText.Contains("ShowEquation_v4"))
                            {
                                sourceText = sourceText.Substring(sourceText.IndexOf("(") + 1);
                                string sep = ServiceLocator.GetHost().ListSeparator.ToString();
                                sourceText = sourceText.Substring(0, sourceText.IndexOf(sep));
                            }
                            else
                            {
                                // With a versioned call the address follows the last quoted
                                // argument: for ...,"x",B2) the last quote-plus-separator pair is
                                // found, two characters are skipped and trimming spaces and ")"
                                // leaves B2. Skipping two characters assumes a one-character
                                // separator.
                                string sep = ServiceLocator.GetHost().ListSeparator.ToString();
                                sourceText = sourceText.Substring(sourceText.LastIndexOf($"\"{sep}") + 2);
                                sourceText = sourceText.Trim(' ', ')');
                            }

                            // The address text is resolved through the application's Range
                            // property, and its local A1 form is used for display.
                            Excel.Range shownCell = ServiceLocator.GetHost().App.Range[sourceText];


                            string addressLocal = shownCell.AddressLocal[Excel.XlReferenceStyle.xlA1];

                            // The address without dollar signs is the grouping key below, so
                            // equations showing the same cell on this worksheet end up in one
                            // group.
                            EqDisplayItem eqChildNode = new EqDisplayItem()
                            {
                                Address = addressLocal.Replace("$", ""),
                                Name = eq.Name
                            };

                            // Only the EqFDl_ prefix marks an item as live; EqFDs_ items are
                            // stored as not live.
                            eqChildNode.SetIsLive(eq.Name.StartsWith("EqFDl_"));

                            eqChildNode.SetCellRange(shownCell);
                            eqChildNode.SetFormulaCell(eqSource);

                            eqs.Add(eqChildNode);
          
                        }
                    }


                    // Groups this worksheet's items by displayed address; for items showing B2, A1
                    // and B2 the result is A1 with one item and B2 with two.
                    var workbookTreeNodeGroups = eqs.OrderBy(item => item.Address).GroupBy(sheetNodeEq => sheetNodeEq.Address)
                                                                            .ToDictionary(
                                                                                sheetNodeEq => sheetNodeEq.Key,
                                                                                sheetNodeEq => sheetNodeEq.ToList()
                                                                            );


                    foreach (var workbookTreeNodeGroup in workbookTreeNodeGroups.Keys)
                    {
                        var workbookTreeNodeItems = workbookTreeNodeGroups[workbookTreeNodeGroup];

                        // One equation gives a leaf node tagged with its item; several give a
                        // "(multiple equations)" node tagged with the whole list, holding children
                        // labelled [1], [2] and so on, each tagged with one item.
                        if (workbookTreeNodeItems.Count == 1)
                        {
                            //This is equation on a cell
                            var cellNode = workSheetNode.Nodes.Add(workbookTreeNodeItems[0].GetCellRange().AddressLocal[Excel.XlReferenceStyle.xlA1].Replace("$", "") ?? "");
                            cellNode.Tag = workbookTreeNodeItems[0];
                        }
                        else
                        {
                            var cellNode = workSheetNode.Nodes.Add(workbookTreeNodeGroup + " (multiple equations)");
                            cellNode.Tag = workbookTreeNodeGroups[workbookTreeNodeGroup];

                            foreach (var eqItem in workbookTreeNodeGroups[workbookTreeNodeGroup])
                            {
                                // The label uses the child count before this Add, so the first
                                // child is [1] and the second [2].
                                cellNode.Nodes.Add($"[{cellNode.Nodes.Count + 1}]").Tag = eqItem;
                            }
                        }
                    }

                    // A worksheet whose shapes matched no formula is dropped, so only sheets with
                    // equations stay in the tree.
                    if (workSheetNode.Nodes.Count == 0)
                        workSheetNode.Remove();
                }

                treeView1.ExpandAll();


                // Select the first worksheet
                if (treeView1.Nodes.Count > 0)
                {
                    // Selecting the first worksheet node, whose tag is null, raises AfterSelect,
                    // which for that tag only updates the details pane.
                    treeView1.Nodes[0].EnsureVisible();
                    treeView1.SelectedNode = treeView1.Nodes[0];
                    ShowDetails();
                }
            }

            treeView1.EndUpdate();
        }

        /// <summary>
        /// Scans every cell of the live used range and returns the first non-constant one whose
        /// formula contains the name wrapped in double quotes, so EqFDl_3 does not match a formula
        /// holding "EqFDl_30". Cells whose formula text throws are skipped; null is returned when
        /// nothing matches.
        /// </summary>
        private Excel.Range GetSourceRangeOfEqName(string name, Excel.Range liveUsedRange)
        {
            if (liveUsedRange == null) return null;

            foreach (Excel.Range cell in liveUsedRange)
            {
                if (RangeExtensions.GetFormulaKind(cell) == RangeExtensions.FormulaKind.Constant)
                    continue;

                try
                {
                    if (cell.Formula.ToString().Contains("\"" + name + "\""))
                        return cell;
                }
                catch
                { 
                }

            }

            return null;
        }

        /// <summary>
        /// Looks the shape up by the item's name in the workbook owning the displayed cell, then
        /// selects its sheet, its top-left cell and the shape in that order so the shape ends up
        /// selected. A missing shape is ignored; a sheet that is not visible gives a message
        /// instead.
        /// </summary>
        private void SelectItem(EqDisplayItem eqDisplayItem)
        {
            Excel.Range eqrange = eqDisplayItem.GetCellRange();
            string eqAddress = eqDisplayItem.Name;

            var shape = RangeAddressHelper.GetParentWorkbook(eqrange.Worksheet)
                                              .GetShapes(eqAddress)
                                              .SelectMany(i => i.Value)
                                              .FirstOrDefault();

            if (shape == null) return;

            var target = shape.TopLeftCell;
            var ws = target.Worksheet;
            if (ws.Visible == Excel.XlSheetVisibility.xlSheetVisible)
            {
                ws.Select();
                target.Select();
                shape.Select();
            }
            else
                MessageBox.Show(this, "Cannot navigate to the range because it's on a hidden worksheet.",
                                "Cannot navigate", MessageBoxButtons.OK, MessageBoxIcon.Information);
                
                
        }

        /// <summary>
        /// Sets the details pane for the current tree selection. With Show details unchecked the
        /// right pane collapses and nothing else changes; with no selection the actions are
        /// disabled and the preview is cleared; a worksheet node hides the top panel holding the
        /// cell link and the delete button.
        /// </summary>
        private void ShowDetails()
        {
            if (!checkBoxShowDetails.Checked)
            {
                if (!splitContainer1.Panel2Collapsed) splitContainer1.Panel2Collapsed = true;
                return;
            }

            if (treeView1.SelectedNode == null) 
            {
                labelDetailsTitle.Text = "Details";
                labelSelectEquation.Enabled = false;
                labelSelectEquation.Text = string.Empty;
                buttonDelete.Enabled = false;
                checkBoxShowEquation.Enabled = false;
                labelCellAddress.Text = "None selected";
                labelCellAddress.Enabled = false;

                pictureBox1.Visible = false;
                // The old image is disposed before it is replaced so its graphics resources are
                // released at once.
                pictureBox1.Image?.Dispose();
                pictureBox1.Image = null;
                panelDetailsTop.Visible = true;
                return;
            }

            Cursor = Cursors.WaitCursor;
            buttonDelete.Enabled = true;
            checkBoxShowEquation.Enabled = true;
            labelCellAddress.Enabled = true;
            labelSelectEquation.Enabled = true;

            if (splitContainer1.Panel2Collapsed) splitContainer1.Panel2Collapsed = false;
            pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;

            var tag = treeView1.SelectedNode.Tag;

            if (tag is EqDisplayItem)
            {

                labelDetailsTitle.Text = "Equation Details";
                labelSelectEquation.Text = "Go to equation";
                buttonDelete.Text = "Delete equation";
                var eqItem = tag as EqDisplayItem;


                labelCellAddress.Text = $"Go to: {eqItem.GetCellRange().AddressLocal[Excel.XlReferenceStyle.xlA1].Replace("$", "")}";

                if (checkBoxShowEquation.Checked)
                {
                    var shape = ServiceLocator.GetHost().ActiveWorkbook.GetShapes(eqItem.Name)?.Values?.FirstOrDefault()?.FirstOrDefault();

                    if (shape == null)
                    {
                        pictureBox1.Visible = false;
                    }
                    else
                    {
                        // The preview goes through the clipboard: the shape is copied as a
                        // picture, read back as a metafile against the host window, and the
                        // clipboard is emptied and closed. If reading fails with those exceptions,
                        // img stays null and the picture box is shown empty.
                        shape.CopyPicture(Excel.XlPictureAppearance.xlPrinter, Excel.XlCopyPictureFormat.xlPicture);

                        System.Drawing.Imaging.Metafile img = null;
                        // Without Win32 (off Windows) the metafile cannot be read: no preview then.
                        try
                        {
                            img = ExcelSupport.ClipboardHelper.GetClipboardMetafile(new IntPtr(ExcelDnaHelper.Instance.App.Hwnd));

                            ExcelSupport.ClipboardHelper.EmptyClipboard();
                            ExcelSupport.ClipboardHelper.CloseClipboard();
                        }
                        catch (Exception ex) when (ex is EntryPointNotFoundException || ex is DllNotFoundException)
                        {
                        }


                        pictureBox1.Image?.Dispose();
                        pictureBox1.Image = img;
                        pictureBox1.Visible = true;
                    }
                }
                else
                {
                    pictureBox1.Visible = false;
                }

                panelDetailsTop.Visible = true;

            }
            else if (tag is List<EqDisplayItem>)
            {
                labelDetailsTitle.Text = "Cell Details";
                labelSelectEquation.Text = "Go to equations";
                buttonDelete.Text = "Delete all equations";

                List<EqDisplayItem> eqItems = tag as List<EqDisplayItem>;

                // All items of a group share one address, so the first item's cell stands for the
                // whole group.
                labelCellAddress.Text = $"Go to: {eqItems.First().GetCellRange().AddressLocal[Excel.XlReferenceStyle.xlA1].Replace("$", "")}";

                pictureBox1.Visible = false;
                pictureBox1.Image?.Dispose();
                pictureBox1.Image = null;
                panelDetailsTop.Visible = true;
            }
            else
            {
                labelDetailsTitle.Text = "Details of selected item";
                panelDetailsTop.Visible = false;
                pictureBox1.Visible = false;
            }

            Cursor = Cursors.Default;
            
        }

        /// <summary>
        /// One equation entry of the tree: the shape name, the displayed cell address used for
        /// grouping, the displayed cell range and the formula cell that names the shape.
        /// </summary>
        private sealed class EqDisplayItem
        {
            private bool isLive;
            private Excel.Range cellRange;
            private Excel.Range formulaCell;

            public string Name { get; set; }

            public void SetIsLive(bool value)
            {
                isLive = value;
            }

            public Excel.Range GetCellRange() => cellRange;

            public void SetCellRange(Excel.Range value)
            {
                cellRange = value;
            }

            public void SetFormulaCell(Excel.Range value)
            {
                formulaCell = value;
            }

            public string Address { get; set; }

            private readonly List<EqDisplayItem> list = new List<EqDisplayItem>();
        }

        /// <summary>
        /// Selecting an equation node also selects its shape in the workbook, and selecting a
        /// multi-equation node selects the displayed cell; a worksheet node only updates the
        /// details pane.
        /// </summary>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Tag is EqDisplayItem)
            {
                EqDisplayItem eq = e.Node.Tag as EqDisplayItem;
                
                SelectItem(eq);
                ShowDetails();

              
                return;
            }
            else if (e.Node.Tag is List<EqDisplayItem>)
            {
                ShowDetails();

                Excel.Range rng = (e.Node.Tag as List<EqDisplayItem>).First().GetCellRange();
                var ws = rng.Worksheet;
                if (ws.Visible == Excel.XlSheetVisibility.xlSheetVisible)
                {
                    // The sheet is selected first: Show scrolls the cell into view only on the
                    // active sheet.
                    ws.Select();
                    rng.Show();
                    rng.Select();
                }
                else
                    MessageBox.Show(this, "Cannot navigate to the cell because it's on a hidden worksheet.",
                                    "Cannot navigate", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            ShowDetails();
        }

        /// <summary>
        /// A TreeView does not move the selection on a right-click, so selecting the clicked node
        /// here makes the context menu and its handlers act on the node under the mouse.
        /// </summary>
        private void treeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            this.treeView1.SelectedNode = e.Node;
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            Refresh();
        }


        /// <summary>
        /// Hides the items that do not fit the selected node's tag and shows the ones that do;
        /// Select cell is never hidden here. For a worksheet node or no selection the menu is
        /// cancelled and does not open.
        /// </summary>
        private void contextMenuStrip2_Opening(object sender, CancelEventArgs e)
        {
            var selectedNodeTag = treeView1.SelectedNode?.Tag;

            selectAllEquationsOfCellToolStripMenuItem.Visible = false;
            selectEquationToolStripMenuItem.Visible = false;
            deleteToolStripMenuItem1.Visible = false;
            deleteAllEquationsForCellToolStripMenuItem.Visible = false;

            if (selectedNodeTag is EqDisplayItem)
            {
                selectEquationToolStripMenuItem.Visible = true;
                deleteToolStripMenuItem1.Visible = true;
                return;
            }
            else if (selectedNodeTag is List<EqDisplayItem>)
            {
                selectAllEquationsOfCellToolStripMenuItem.Visible = true;
                deleteAllEquationsForCellToolStripMenuItem.Visible = true;
                return;
            }

            e.Cancel = true;
            return;

        }

        private void goToCellToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SelectActiveRangeOfTreeNodeItem();
        }

        private void selectEquationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EqDisplayItem tag = treeView1.SelectedNode.Tag as EqDisplayItem;
            SelectItem(tag);
            return;
        }

        private void selectAllEquationsOfCellToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SelectEquaFromCell(treeView1.SelectedNode.Tag as List<EqDisplayItem>);
        }

        /// <summary>
        /// Selects all shapes of the group together by passing their names to Shapes.Range on the
        /// worksheet of the first item's displayed cell.
        /// </summary>
        private static void SelectEquaFromCell(List<EqDisplayItem> list)
        {
            var ws = list.First().GetCellRange().Worksheet;
            List<string> selectedNodesNames = new List<string>();

            foreach (var item in list.Select(i => i.Name))
                selectedNodesNames.Add(item);

            ws.Shapes.Range(selectedNodesNames.ToArray()).Select();
        }

        private void deleteToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Delete_EqByName();
        }

        /// <summary>
        /// Deletes an <see cref="Excel.Shape"/> selected from the parent wb.
        /// </summary>

        private void Delete_EqByName()
        {
            var item = treeView1.SelectedNode.Tag as EqDisplayItem;


            Excel.Shape shape = ServiceLocator.GetHost().ActiveWorkbook
                                                  .GetShapes(item.Name)?
                                                  .Values?
                                                  .FirstOrDefault()?
                                                  .FirstOrDefault();

            // When no shape carries the name, nothing is deleted and the tree is not rebuilt.
            if (shape == null) return;
            shape.Delete();
           
            Refresh();
            return;
        }

        private void deleteAllEquationsForCellToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Delete_Equa_AllEquations();
        }

        /// <summary>
        /// Deletes all <see cref="Excel.Shape"/> items of the selected cell from the parent wb.
        /// </summary>
        
        private void Delete_Equa_AllEquations()
        {
            var nodes = treeView1.SelectedNode.Tag as List<EqDisplayItem>;

            foreach (var item in nodes)
            {
                Excel.Shape shape = ServiceLocator.GetHost().ActiveWorkbook.GetShapes(item.Name)?
                                                                          .Values?
                                                                          .FirstOrDefault()?
                                                                          .FirstOrDefault();

                // A shape that cannot be found is skipped; the others are deleted and the tree is
                // rebuilt.
                if (shape == null) continue;
                
                shape.Delete();
               

            }

            Refresh();
            return;
        }


        private void checkBoxShowEquation_CheckedChanged(object sender, EventArgs e)
        {
            ShowDetails();
        }

        /// <summary>
        /// The delete button sits in panelDetailsTop, which ShowDetails hides for worksheet nodes
        /// and disables with no selection, so only the two equation tags normally reach here.
        /// </summary>
        private void buttonDelete_Click(object sender, EventArgs e)
        {
            var tag = treeView1.SelectedNode.Tag;
            if (tag is EqDisplayItem)
            {
                Delete_EqByName();
                return;
            }
            else if (tag is List<EqDisplayItem>)
            {
                Delete_Equa_AllEquations();
                return;
            }
        }

        private void panel1_Paint(object sender, PaintEventArgs e)
        {

        }

        private void checkBoxShowDetails_CheckedChanged(object sender, EventArgs e)
        {
            ShowDetails();
        }

        /// <summary>
        /// Backs the "Go to equation" link: selects the equation shapes of the node, whereas
        /// SelectActiveRangeOfTreeNodeItem selects the displayed cell.
        /// </summary>
        private void SelectActiveRange()
        {
            var tag = treeView1.SelectedNode.Tag;
            if (tag is EqDisplayItem)
            {
                SelectItem(tag as EqDisplayItem);
                return;
            }
            else if (tag is List<EqDisplayItem>)
            {
                SelectEquaFromCell(tag as List<EqDisplayItem>);

                return;
            }
        }

        /// <summary>
        /// Reached from the context menu and the cell link, neither of which is available for
        /// worksheet nodes, so the tag is one of the two equation forms. For a group the first
        /// item's cell is used; on a sheet that is not visible nothing happens and no message
        /// appears.
        /// </summary>
        private void SelectActiveRangeOfTreeNodeItem()
        {
            var tag = treeView1.SelectedNode.Tag;

            EqDisplayItem eqDisplayItem = null; 

            if (tag is EqDisplayItem)
                eqDisplayItem = tag as EqDisplayItem;
            else if (tag is List<EqDisplayItem>)
                eqDisplayItem = (tag as List<EqDisplayItem>).First();

            Excel.Range rng = eqDisplayItem.GetCellRange();
            var ws = rng.Worksheet;

            if (ws.Visible == Excel.XlSheetVisibility.xlSheetVisible)
            {
                ws.Select();
                rng.Show();
                rng.Select();
            }
        }

        private void labelCellAddress_Click(object sender, EventArgs e)
        {
            SelectActiveRangeOfTreeNodeItem();
        }

        private void buttonUpdateAll_Click(object sender, EventArgs e)
        {
            // Only Yes proceeds; No and Cancel both return. After the live sheet is recalculated
            // the form closes, as the message announces.
            if (MessageBox.Show(this, "1) This updates all equations in the file, and can take a long time. \n\n2)Equations on hidden worksshets will not be updated. \n\n3)This form will close.\n\n\nContinue?", "Update all equations",
                                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            var mgr = Global.GetMathManager(WorkbookWindowIdentifier);
            mgr.RecalculateLiveSheet();
            Close();
        }

        private void labelSelectEquation_Click(object sender, EventArgs e)
        {
            SelectActiveRange();
        }

        private void buttonConvertToStatic_Click(object sender, EventArgs e)
        {
            // Deletes the live sheet through the manager and rebuilds the tree; a failure is
            // logged, not shown, and the finally block restores the cursor either way.
            if (MessageBox.Show(this, "WARNING! Converting live equations to static equations means that they will no longer auto-update when their underlying formula changes. This cannot be undone.\n\nAre you sure you want to proceed?", "Convert ALL live equations to static",
                                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning) != DialogResult.Yes)
                return;

            Cursor = Cursors.WaitCursor;
            try
            {
                var mgr = Global.GetMathManager(WorkbookWindowIdentifier);
                mgr.DeleteLiveSheet();
                Refresh();
            }
            catch (Exception ex)
            {
                ServiceLocator.GetLogger()?.LogError(ex);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
    }
}
