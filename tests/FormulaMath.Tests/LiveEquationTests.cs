/*
 * Tests live equations, which are text-box shapes that the Math Viewer places beside formula
 * cells. The equation list form opened from the ribbon shows them grouped by sheet and cell, can
 * go to them and can delete them. The tests build sheets with EquationTests helpers and insert
 * equations through FormMathViewer.InsertEquation. They call addIn.RunMacros before checking
 * shapes. Tests that open the list close it in finally, and the pause test puts the global setting
 * back, because the Excel instance and the settings singleton are shared with the rest of the
 * collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FormulaMath.Forms;
using FormulaMath.Models.MathView;
using FormulaMath.Services;
using JalbeVex.Common.Services;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using Xunit;
using static FormulaMath.Tests.EquationTests;
using static JalbeVex.Common.Services.Enums.SettingsEnums;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.Tests
{
    [Collection("AddIn")]
    public class LiveEquationTests
    {
        private readonly AddInFixture addIn;

        public LiveEquationTests(AddInFixture addIn)
        {
            this.addIn = addIn;
        }

        /// <summary>
        /// A sheet with a live equation (Value style) beside each of the formula cells, made as the Math Viewer makes them.
        /// </summary>
        private Excel.Worksheet LiveEquations(params string[] cells)
        {
            // C1 = A1*B1 = 6 and C2 = A1+B1 = 5; the equations below are made for these formula
            // cells.
            Excel.Worksheet sheet = Sheet(addIn, "A1", 2.0, "B1", 3.0, "C1", "=A1*B1", "C2", "=A1+B1");
            Excel.Workbook book = (Excel.Workbook)sheet.Parent;
            // InsertEquation needs the workbook and window the equation belongs to, given as their
            // ids.
            WorkbookWindowIdentifier identifier = new WorkbookWindowIdentifier(book.GetWorkbookId(), book.GetConservedWindowId());
            foreach (string cell in cells)
                FormMathViewer.InsertEquation(identifier, new List<Excel.Range> { sheet.get_Range(cell) }, "{Formula}", MathViewRangeStyles.Value, MathViewInsertLocations.CellToRight, true);
            // Run so that the inserted shapes exist before callers look for them.
            addIn.RunMacros();
            return sheet;
        }

        /// <summary>
        /// Flattens the tree into path strings, parent first: a sheet node with children C1 and C2
        /// gives "Sheet1", "Sheet1/C1", "Sheet1/C2". Deeper levels get each ancestor prefixed in
        /// turn, e.g. "Sheet1/C1/x".
        /// </summary>
        private static IEnumerable<string> Nodes(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().SelectMany(node => new[] { node.Text }.Concat(Nodes(node.Nodes).Select(child => node.Text + "/" + child)));

        [Fact]
        public void EquationListShowsEquationsByCellGoesToOneAndDeletesIt()
        {
            Excel.Worksheet sheet = LiveEquations("C1", "C2");
            addIn.Host.Execute("press ButtonShowEquationlist");
            // Single fails the test unless exactly one list form is open after pressing the
            // button.
            FormEquationList list = Application.OpenForms.OfType<FormEquationList>().Single();
            try
            {
                TreeView tree = Find<TreeView>(list, "treeView1");
                Assert.Equal(new[] { "Sheet1", "Sheet1/C1", "Sheet1/C2" }, Nodes(tree.Nodes));

                // Selecting the C2 node selects that equation's text box; its name ends in 2
                // because it was the second one inserted.
                tree.SelectedNode = tree.Nodes[0].Nodes[1];
                Assert.Equal("EqFDl_2", ((Excel.TextBox)addIn.Excel.Selection).ShapeRange[1].Name);

                Find<Button>(list, "buttonDelete").PerformClick();
                Assert.Null(Shape(sheet, "EqFDl_2"));
                // Deleting removes both the shape and its node, leaving only C1 under the sheet.
                Assert.Equal(new[] { "Sheet1", "Sheet1/C1" }, Nodes(tree.Nodes));
            }
            finally
            {
                // Closed in finally so a failed assert does not leave the form open for the next
                // test.
                list.Close();
            }
        }

        [Fact]
        public void GoingToACellWithSeveralEquationsOnAnotherSheetShowsIt()
        {
            // Far enough down the sheet that the window must scroll for C100 to be visible.
            Excel.Worksheet sheet = Sheet(addIn, "A100", 2.0, "B100", 3.0, "C100", "=A100*B100");
            Excel.Workbook book = (Excel.Workbook)sheet.Parent;
            WorkbookWindowIdentifier identifier = new WorkbookWindowIdentifier(book.GetWorkbookId(), book.GetConservedWindowId());
            // Two equations for the same cell, which the list shows as one node marked "(multiple
            // equations)".
            for (int i = 0; i < 2; i++)
                FormMathViewer.InsertEquation(identifier, new List<Excel.Range> { sheet.get_Range("C100") }, "{Formula}", MathViewRangeStyles.Value, MathViewInsertLocations.CellToRight, true);
            addIn.RunMacros();
            // Adding a sheet makes it the active one, so the list opens while C100's sheet is not
            // shown.
            Excel.Worksheet other = (Excel.Worksheet)book.Worksheets.Add();
            addIn.Host.Execute("press ButtonShowEquationlist");
            FormEquationList list = Application.OpenForms.OfType<FormEquationList>().Single();
            try
            {
                TreeView tree = Find<TreeView>(list, "treeView1");
                tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(node => node.Text == "C100 (multiple equations)");
                Assert.Equal(sheet.Name, ((Excel.Worksheet)addIn.Excel.ActiveSheet).Name);
                // Intersect returns null when C100 lies outside the visible range, so this checks
                // the window scrolled to it.
                Assert.NotNull(addIn.Excel.Intersect(addIn.Excel.ActiveWindow.VisibleRange, sheet.get_Range("C100")));

                other.Activate();
                // Switch away and scroll back to the top so the label click has to show the sheet
                // and cell again.
                addIn.Excel.ActiveWindow.SmallScroll(Up: 1000);
                // Label has no PerformClick, so the protected Control.OnClick is invoked through
                // reflection to raise the click.
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Find<Label>(list, "labelCellAddress"), new object[] { System.EventArgs.Empty });
                Assert.Equal(sheet.Name, ((Excel.Worksheet)addIn.Excel.ActiveSheet).Name);
                Assert.NotNull(addIn.Excel.Intersect(addIn.Excel.ActiveWindow.VisibleRange, sheet.get_Range("C100")));
            }
            finally
            {
                list.Close();
            }
        }

        [Fact]
        public void PausedFunctionsLeaveEquationsAsTheyAreUntilRefreshAll()
        {
            Excel.Worksheet sheet = LiveEquations("C1");
            bool paused = Settings.Instance.LiveEquations_PauseAutoUpdates;
            // The expected text depends on the multiplication character currently set, so it is
            // read rather than written out.
            string times = MathViewerSettings.CurrentMultiplcationChar;
            try
            {
                Settings.Instance.LiveEquations_PauseAutoUpdates = true;
                sheet.get_Range("A1").Value2 = 5.0;
                addIn.RunMacros();
                // While updates are paused, the change of A1 to 5 is not shown: the equation still
                // reads 2 times 3.
                Assert.Equal("{{2}" + times + "{3}}", Plain(Shape(sheet, "EqFDl_1").Text));

                Settings.Instance.LiveEquations_PauseAutoUpdates = false;
                // After unpausing, a forced refresh brings the text up to date with A1 = 5.
                Global.ForceLiveEquationsRefresh();
                addIn.RunMacros();
                Assert.Equal("{{5}" + times + "{3}}", Plain(Shape(sheet, "EqFDl_1").Text));
            }
            finally
            {
                // Only the pause flag is restored; the multiplication character was only read.
                Settings.Instance.LiveEquations_PauseAutoUpdates = paused;
            }
        }

        /// <summary>
        /// An equation on a sheet that is not active shows the values of its own sheet's cells.
        /// </summary>
        [Fact]
        public void EquationOnAnInactiveSheetShowsItsOwnSheetsValues()
        {
            Excel.Worksheet sheet = LiveEquations("C1");
            Excel.Worksheet other = (Excel.Worksheet)((Excel.Workbook)sheet.Parent).Worksheets.Add();
            // The active sheet gets different values in A1 and B1 (7 and 11), so the equation
            // would show them if it read the active sheet instead of its own.
            other.get_Range("A1").Value2 = 7.0;
            other.get_Range("B1").Value2 = 11.0;
            other.Activate();
            sheet.get_Range("A1").Value2 = 5.0;
            addIn.RunMacros();
            // Expected 5 times 3 from the equation's own sheet, not 7 times 11.
            Assert.Equal("{{5}" + MathViewerSettings.CurrentMultiplcationChar + "{3}}", Plain(Shape(sheet, "EqFDl_1").Text));
        }

        [Fact]
        public void ReferenceCheckResolvesEveryPartOnItsOwnSheet()
        {
            Sheet(addIn, "A1", 1.0);
            // Each comma-separated part is checked on its own sheet; both parts here name the
            // existing Sheet1.
            Assert.True(ExcelAddinHelpers.ReferenceValidator.IsValidReference("Sheet1!A1:B2,Sheet1!C3"));
            Assert.False(ExcelAddinHelpers.ReferenceValidator.IsValidReference("Nosheet!A1"));
            // An address with no sheet name counts as valid.
            Assert.True(ExcelAddinHelpers.ReferenceValidator.IsValidReference("A1"));
            // One part that is not a cell reference makes the whole text invalid.
            Assert.False(ExcelAddinHelpers.ReferenceValidator.IsValidReference("A1:B2,total"));
            // A sheet name with no cell after it is not a reference.
            Assert.False(ExcelAddinHelpers.ReferenceValidator.IsValidReference("Sheet1!"));
        }
    }
}
