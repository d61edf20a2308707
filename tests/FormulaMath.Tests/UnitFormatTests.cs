/*
 * Tests the ribbon's unit-format menu by calling its callbacks directly with a bare
 * IRibbonControl, then checking the active cell's displayed text or the menu XML the ribbon
 * returns. The tests share the Excel instance from AddInFixture through the "AddIn" collection.
 * The dialog test opens the Unit Formats dialog with the More button's callback, and
 * EquationTests.Dialog runs the given steps against it while it waits for input.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ExcelDna.Integration.CustomUI;
using FormulaMath.Forms;
using FormulaMath.Ribbon;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.Tests
{
    /// <summary>
    /// The Unit Formats menu is licence-gated, so its callbacks are called directly, as the menu would call them.
    /// </summary>
    [Collection("AddIn")]
    public class UnitFormatTests
    {
        private readonly AddInFixture addIn;

        public UnitFormatTests(AddInFixture addIn)
        {
            this.addIn = addIn;
        }

        private FormulaMathRibbon Ribbon => addIn.Ribbon;

        /// <summary>
        /// Carries only an Id, and Tag is always null, so any callback tested here has to act on
        /// the control's Id alone.
        /// </summary>
        private sealed class Control : IRibbonControl
        {
            public Control(string id)
            {
                Id = id;
            }

            public string Id { get; }

            public string Tag => null;
        }

        [Fact]
        public void MenuItemSetsTheUnitFormatAndClearResetsIt()
        {
            Excel.Workbook book = addIn.NewWorkbook();
            Excel.Range cell = ((Excel.Worksheet)book.ActiveSheet).get_Range("A1");
            cell.Value2 = 3.14159;
            cell.Select();
            // The first dynamic item's label is read before clicking, so the expected text follows
            // whichever unit format is listed first.
            XElement item = XElement.Parse(Ribbon.GetNumberFormatMenuContent(new Control("DynamicNumberFormat"))).Elements().First(e => (string)e.Attribute("id") == "buttonNumberFormat_0");

            Ribbon.OnButtonNumberFormatItem_Click(new Control("buttonNumberFormat_0"));
            // Text is Excel's displayed string, so this expects the first format to show two
            // decimals followed by its label: 3.14159 becomes "3.14" plus the unit.
            Assert.Equal("3.14" + (string)item.Attribute("label"), cell.Text);
            Ribbon.OnButtonNumberFormatItem_Click(new Control("buttonNumberFormat_Clear"));
            // Clearing must return the cell to a format that shows the full stored value.
            Assert.Equal("3.14159", cell.Text);
            // Passing false discards changes, so no save prompt is raised in the shared Excel
            // instance.
            book.Close(false);
        }

        [Fact]
        public void DialogAddsAndRemovesAFormatAndCancelKeepsIt()
        {
            const string unit = " kN·m";
            // Each call opens a fresh dialog, and the three rounds check that Add with OK keeps
            // the format, Remove with Cancel leaves it in place, and Remove with OK deletes it.
            // The unit's leading space must survive as part of the label.
            Dialog(form => { form.Controls.Find("textFormat", true)[0].Text = unit; Click(form, "buttonAdd"); Click(form, "buttonOk"); });
            Assert.Contains($"label=\"{unit}\"", Ribbon.GetNumberFormatMenuContent(new Control("DynamicNumberFormat")));
            Dialog(form => { Select(form, unit); Click(form, "buttonRemove"); Click(form, "buttonCancel"); });
            Assert.Contains($"label=\"{unit}\"", Ribbon.GetNumberFormatMenuContent(new Control("DynamicNumberFormat")));
            Dialog(form => { Select(form, unit); Click(form, "buttonRemove"); Click(form, "buttonOk"); });
            Assert.DoesNotContain($"label=\"{unit}\"", Ribbon.GetNumberFormatMenuContent(new Control("DynamicNumberFormat")));
        }

        [Fact]
        public void CheckUnitsOnASelectionOutsideTheUsedRangeListsNothing()
        {
            // The sheet holds data only in A1:B2, so H10:H12 lies wholly outside its used range.
            Excel.Worksheet sheet = EquationTests.Sheet(addIn, "A1", 2.0, "B1", "m", "A2", "=A1*2");
            sheet.get_Range("H10:H12").Select();
            using (FormUnits form = new FormUnits())
                Assert.Empty(EquationTests.Find<ListView>(form, "listLinks").Items);
        }

        /// <summary>
        /// The true argument searches nested children too; indexing [0] throws if no control has
        /// that name.
        /// </summary>
        private static void Click(Form form, string name) => ((Button)form.Controls.Find(name, true)[0]).PerformClick();

        /// <summary>
        /// SelectedItem matches by equality, so the string must equal the listed format exactly,
        /// leading space included.
        /// </summary>
        private static void Select(Form form, string item) => ((ListBox)form.Controls.Find("listFormats", true)[0]).SelectedItem = item;

        /// <summary>
        /// Opens the dialog through Add/Edit Unit Formats... and works it once it waits for the user.
        /// </summary>
        private void Dialog(Action<Form> work) =>
            EquationTests.Dialog("Unit Formats", work, () => Ribbon.OnButtonNumberFormatMore_Click(new Control("buttonNumberFormat_More")));
    }
}
