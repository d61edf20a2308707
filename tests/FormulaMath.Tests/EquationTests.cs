/*
 * Tests of turning a cell's formula into equation text and placing that text on the sheet as a
 * shape. Helpers build a workbook from address/value pairs, find shapes and named dialog controls,
 * and convert one cell in LinearFormat. Plain rewrites Office's invisible brackets so the expected
 * strings can use braces. The tests cover the ShowEquation worksheet functions, whose live shapes
 * follow recalculation once RunMacros drains the queued macros. They also drive the Math Viewer
 * and Bulk Writer dialogs through their controls and check the parser's precedence, reference
 * styles and recorded positions, name and reference resolution, and placement fallbacks. Tests
 * that change Settings or MathViewerSettings save the old values and restore them in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using FormulaEvaluation;
using FormulaMath.Forms;
using FormulaMath.Forms.UserControls;
using FormulaMath.Math;
using FormulaMath.Models.MathView;
using FormulaMath.Services;
using JalbeVex.Common.Services;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using JalbeVex.CommonForExcelAddins.Parsers;
using MathViewInterop;
using Xunit;
using static JalbeVex.Common.Services.Enums.SettingsEnums;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.Tests
{
    [Collection("AddIn")]
    public class EquationTests
    {
        private readonly AddInFixture addIn;

        public EquationTests(AddInFixture addIn)
        {
            this.addIn = addIn;
        }

        /// <summary>
        /// The linear text with Office's invisible grouping brackets 〖〗 written as { }.
        /// </summary>
        internal static string Plain(string text) => text.Replace('〖', '{').Replace('〗', '}');

        /// <summary>
        /// The active sheet of a new workbook holding the cells.
        /// </summary>
        internal static Excel.Worksheet Sheet(AddInFixture addIn, params object[] cellsAndValues)
        {
            // Arguments come in pairs: an address, then what to write there. Setting Formula makes
            // strings starting with "=" formulas and everything else constants. An unpaired last
            // address throws IndexOutOfRangeException.
            Excel.Worksheet sheet = (Excel.Worksheet)addIn.NewWorkbook().ActiveSheet;
            for (int i = 0; i < cellsAndValues.Length; i += 2)
                sheet.get_Range((string)cellsAndValues[i]).Formula = cellsAndValues[i + 1];
            return sheet;
        }

        /// <summary>
        /// Returns null when no shape has the name; throws if two shapes share it.
        /// </summary>
        internal static Excel.Shape Shape(Excel.Worksheet sheet, string name) => sheet.Shapes.Cast<Excel.Shape>().SingleOrDefault(shape => shape.Name == name);

        /// <summary>
        /// Searches nested controls too; Single throws unless exactly one control has the name.
        /// </summary>
        internal static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        /// <summary>
        /// Opens a dialog with open and works it once it waits for the user, on this thread.
        /// </summary>
        internal static void Dialog(string title, Action<Form> work, Action open)
        {
            // Mono raises Idle on every thread that runs a message loop: the dialog is worked on its own thread only.
            System.Threading.Thread thread = System.Threading.Thread.CurrentThread;
            // The handler is declared first as null so the lambda can refer to itself when it
            // unsubscribes.
            EventHandler idle = null;
            idle = (sender, e) =>
            {
                // The dialog is recognised as a visible open form whose caption equals title.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == title);
                // Idle raised on any other thread is ignored, and so is Idle before the dialog
                // appears.
                if (dialog == null || System.Threading.Thread.CurrentThread != thread)
                    return;
                // Unsubscribing before work makes it run once, even if work pumps messages and
                // Idle fires again.
                Application.Idle -= idle;
                work(dialog);
            };
            Application.Idle += idle;
            try
            {
                // When open shows a modal dialog, it blocks in that dialog's message loop, and
                // work runs from the loop's Idle. work must end the dialog for open to return.
                open();
            }
            finally
            {
                // Removes the handler again in case the dialog never appeared and work never ran.
                Application.Idle -= idle;
            }
        }

        /// <summary>
        /// Looks up the add-in's controller for the sheet's workbook by the workbook's name.
        /// </summary>
        internal static MathManager Manager(Excel.Worksheet sheet) => Global.GetWorkbookController(((Excel.Workbook)sheet.Parent).Name);

        /// <summary>
        /// Selects the item by its displayed text. FindIndex gives -1 when no item matches, which
        /// leaves nothing selected.
        /// </summary>
        private static void Choose(ComboBox combo, string text) => combo.SelectedIndex = combo.Items.Cast<object>().ToList().FindIndex(item => combo.GetItemText(item) == text);

        private static Excel.Worksheet Inputs(AddInFixture addIn)
        {
            // On Sheet1, x and y label the values B2 = 2 and D2 = 3 from their left, and alpha and
            // beta label them from above.
            Excel.Worksheet sheet = Sheet(addIn, "A2", "x", "B2", 2.0, "C2", "y", "D2", 3.0, "B1", "alpha", "D1", "beta");
            Excel.Workbook book = (Excel.Workbook)sheet.Parent;
            // The name "rate" points at D2, so D2 can appear as rate in the Name style.
            book.Names.Add("rate", "=Sheet1!$D$2");
            Excel.Worksheet data = (Excel.Worksheet)book.Worksheets.Add();
            data.Name = "Data";
            // A second sheet named Data holds 7 in B2, for references across sheets.
            data.get_Range("B2").Value2 = 7.0;
            // Worksheets.Add activates the new Data sheet, so Sheet1 is made active again.
            sheet.Activate();
            return sheet;
        }

        private static string Equation(Excel.Range cell, MathViewRangeStyles style, out List<EquationPart> parts)
        {
            // Receives each reference the conversion writes, with its start and end index.
            parts = new List<EquationPart>();
            // Converts the one cell with the template "{Formula}" and "×" as the multiplication
            // sign, then applies Plain.
            return Plain(EquationConverter.BuildTextForRanges(UnicodeMathEquationProcessor.Modes.LinearFormat, "{Formula}", style, ref parts, new List<Excel.Range> { cell }, "×", Settings.Instance.Math_DecimalPlaceRules));
        }

        /// <summary>
        /// Each ShowEquation version takes the shared arguments in its own place: template,
        /// multiplication sign, FALSE and the shape name. Only the v4 case asks for "CellBelow", so
        /// its shape sits at C2; the others expect D1. The first version leaves a quoted reference
        /// to C1 in its cell, with {0} standing for the workbook name; the others leave "xxx".
        /// </summary>
        [Theory]
        [InlineData("ShowEquation(C1,{0})", "D1", "ShowEquation(\"'[{0}]Sheet1'!C1\")")]
        [InlineData("ShowEquation_v2({0},C1)", "D1", "ShowEquation(\"xxx\")")]
        [InlineData("ShowEquation_v3({0},\"Value\",C1)", "D1", "ShowEquation(\"xxx\")")]
        [InlineData("ShowEquation_v4({0},\"Value\",\"CellBelow\",C1)", "C2", "ShowEquation(\"xxx\")")]
        public void LiveFunctionKeepsTheEquationBesideItsCellCurrent(string call, string location, string value)
        {
            Excel.Worksheet sheet = Sheet(addIn, "A1", 2.0, "B1", 3.0, "C1", "=A1*B1");
            // string.Format puts the shared arguments into the call at {0}.
            sheet.get_Range("D1").Formula = "=" + string.Format(call, "\"{Formula:Value} = {Result:Value}\",\"×\",FALSE,\"EqFDs_1\"");
            addIn.RunMacros();
            Excel.Shape shape = Shape(sheet, "EqFDs_1");
            Assert.Equal(string.Format(value, ((Excel.Workbook)sheet.Parent).Name), sheet.get_Range("D1").Value2);
            // The shape's alternative text names its source cell. The text uses the Value style:
            // 2×3, with a doubled brace for each nested group.
            Assert.Equal((location, "Sheet1!C1", "{{2}×{3}} = 6"), (shape.TopLeftCell.get_Address(false, false), shape.AlternativeText, Plain(shape.Text)));

            // Changing an input makes the live shape follow once the queued macros run: 5×3 = 15.
            sheet.get_Range("A1").Value2 = 5.0;
            addIn.RunMacros();
            Assert.Equal("{{5}×{3}} = 15", Plain(shape.Text));
        }

        [Fact]
        public void LiveFunctionOnAnEmptyCellClearsItselfAndDrawsNothing()
        {
            Excel.Worksheet sheet = Sheet(addIn, "C1", "=1+1");
            // H5 is empty. The call is expected to remove its own formula from D1 and to draw no
            // shape.
            sheet.get_Range("D1").Formula = "=ShowEquation_v4(\"{Formula}\",\"×\",FALSE,\"EqFDs_1\",\"\",\"\",H5)";
            addIn.RunMacros();
            Assert.False((bool)sheet.get_Range("D1").HasFormula);
            Assert.Equal(0, sheet.Shapes.Count);
        }

        [Fact]
        public void MathViewerShowsTheCellsEquationAndInsertsItStaticAndLive()
        {
            Excel.Worksheet sheet = Sheet(addIn, "A1", 2.0, "B1", 3.0, "C1", "=A1*B1");
            sheet.get_Range("C1").Select();
            bool insertLive = Settings.Instance.MathViewer_InsertLiveEquations;
            string template = MathViewerSettings.DisplayTemplate;
            MathViewInsertLocations location = Settings.Instance.MathViewInsertLocation;
            // The viewer opens without blocking, so it is found among the open forms right after
            // this call.
            Manager(sheet).ShowMathViewer();
            FormMathViewer viewer = Application.OpenForms.OfType<FormMathViewer>().Single();
            try
            {
                Find<InsertLocationComboBox>(viewer, "comboLocation").SelectedInsertLocation = MathViewInsertLocations.CellToRight;
                Choose(Find<ComboBox>(viewer, "comboTemplate"), "Formula = Result");
                Choose(Find<ComboBox>(viewer, "comboStyle"), "Value");
                string times = MathViewerSettings.CurrentMultiplcationChar;
                // With C1 selected and the Value style, the viewer shows 2×3 = 6, using the
                // current multiplication sign.
                Assert.Equal("{{2}" + times + "{3}} = 6", Plain(Find<TextBox>(viewer, "textEquation").Text));

                // The same equation is inserted twice, first static and then live.
                Find<CheckBox>(viewer, "checkLive").Checked = false;
                Find<Button>(viewer, "buttonInsert").PerformClick();
                Find<CheckBox>(viewer, "checkLive").Checked = true;
                Find<Button>(viewer, "buttonInsert").PerformClick();
                addIn.RunMacros();
                // After A1 changes, the static shape EqFDs_1 keeps 2×3 = 6 while the live shape
                // EqFDl_1 shows 5×3 = 15.
                sheet.get_Range("A1").Value2 = 5.0;
                addIn.RunMacros();

                Assert.Equal(("D1", "{{2}" + times + "{3}} = 6"), (Shape(sheet, "EqFDs_1").TopLeftCell.get_Address(false, false), Plain(Shape(sheet, "EqFDs_1").Text)));
                Assert.Equal(("D1", "{{5}" + times + "{3}} = 15"), (Shape(sheet, "EqFDl_1").TopLeftCell.get_Address(false, false), Plain(Shape(sheet, "EqFDl_1").Text)));
                // The workbook's live sheet is kept very hidden, a state the Excel interface
                // cannot unhide.
                Assert.Equal(Excel.XlSheetVisibility.xlSheetVeryHidden, Manager(sheet).GetLiveSheet().Visible);
            }
            finally
            {
                viewer.Close();
                Settings.Instance.MathViewer_InsertLiveEquations = insertLive;
                Settings.Instance.MathViewInsertLocation = location;
                MathViewerSettings.DisplayTemplate = template;
            }
        }

        [Fact]
        public void BulkWriterAddsAnEquationBesideEachFormulaCellOfTheSelection()
        {
            // C4 is a constant, so only C1 to C3 in the selection get an equation.
            Excel.Worksheet sheet = Sheet(addIn, "A1", 2.0, "B1", 3.0, "C1", "=A1*B1", "C2", "=A1+B1", "C3", "=C1/C2", "C4", 1.0);
            sheet.get_Range("C1:C4").Select();
            bool insertLive = Settings.Instance.MathViewer_InsertLiveEquations;
            string template = MathViewerSettings.DisplayTemplate;
            MathViewInsertLocations location = Settings.Instance.MathViewInsertLocation;
            Manager(sheet).ShowBulkWriter();
            FormBulkEquationWriter writer = Application.OpenForms.OfType<FormBulkEquationWriter>().Single();
            try
            {
                Find<InsertLocationComboBox>(writer, "comboLocation").SelectedInsertLocation = MathViewInsertLocations.CellToRight;
                Choose(Find<ComboBox>(writer, "comboTemplate"), "Formula");
                Choose(Find<ComboBox>(writer, "comboStyle"), "Address");
                Find<CheckBox>(writer, "checkLive").Checked = false;
                Find<Button>(writer, "buttonAdd").PerformClick();

                // In the Address style, references are written with subscripts (A1 as A_1).
                // Sorting makes the check independent of shape order.
                Assert.Equal(new[] { "D1 Sheet1!C1 {{A_1}" + MathViewerSettings.CurrentMultiplcationChar + "{B_1}}", "D2 Sheet1!C2 {{A_1}+{B_1}}", "D3 Sheet1!C3 {{C_1}/{C_2}}" },
                    sheet.Shapes.Cast<Excel.Shape>().Select(shape => shape.TopLeftCell.get_Address(false, false) + " " + shape.AlternativeText + " " + Plain(shape.Text)).OrderBy(line => line));
            }
            finally
            {
                writer.Close();
                Settings.Instance.MathViewer_InsertLiveEquations = insertLive;
                Settings.Instance.MathViewInsertLocation = location;
                MathViewerSettings.DisplayTemplate = template;
            }
        }

        /// <summary>
        /// Parentheses stay only where precedence needs them. Minus is written as "−". In =-B2^2,
        /// Excel's unary minus binds tighter than ^, giving (−B2)^2. Functions are written in lower
        /// case, and SQRT becomes √. A reference to another sheet keeps its sheet. An unknown name
        /// stays as text. A power 1/n becomes a root with index n, as √(n&amp;base).
        /// </summary>
        [Theory]
        [InlineData("=(B2+D2)*B2", "{({B_2}+{D_2})×{B_2}}")]
        [InlineData("=B2-(D2-B2)", "{{B_2}−({D_2}−{B_2})}")]
        [InlineData("=-B2^2", "{(−{B_2})^2}")]
        [InlineData("=B2^2/D2", "{{B_2}^2/{D_2}}")]
        [InlineData("=MAX(B2,D2,1)", "{max({B_2}, {D_2}, 1)}")]
        [InlineData("=SQRT(B2+D2)", "{√{{B_2}+{D_2}}}")]
        [InlineData("=Data!B2*B2", "{{Data!B_2}×{B_2}}")]
        [InlineData("=B2 * unknown", "{{B_2}×unknown}")]
        [InlineData("=B2^(1/3)", "{√({3}&{B_2})}")]
        [InlineData("=(B2+D2)^(1/(D2+1))", "{√({{D_2}+1}&{{B_2}+{D_2}})}")]
        [InlineData("=((B2+1)*D2)^(1/3)", "{√({3}&{({B_2}+1)×{D_2}})}")]
        public void ParserKeepsPrecedenceArgumentsAndSheets(string formula, string expected)
        {
            // F2 lies outside the input cells, so the formula only reads them.
            Excel.Range cell = Inputs(addIn).get_Range("F2");
            cell.Formula = formula;
            Assert.Equal(expected, Equation(cell, MathViewRangeStyles.Address, out _));
        }

        [Fact]
        public void ParserRecordsEachReferenceAndNameWithItsPlace()
        {
            Excel.Range cell = Inputs(addIn).get_Range("F2");
            cell.Formula = "=Data!B2*rate+SUM(B2:D2)";
            // In the Value style, Data!B2 reads 7, rate reads 3, and SUM becomes ∑ over the range
            // in R1C1 form.
            Assert.Equal("{{7}×{3}+∑({R2C2:R2C4})}", Equation(cell, MathViewRangeStyles.Value, out List<EquationPart> parts));
            // The recorded places are in the formula text "=Data!B2*rate+SUM(B2:D2)", with the
            // start included and the end excluded. Data!B2 spans 1–8, just after the "=". rate
            // spans 9–13. B2:D2 starts at 18, after "+SUM(", and ends at 23.
            Assert.Equal(new[] { "Data!B2 1-8", "rate 9-13", "B2:D2 18-23" }, parts.Select(part => part.Address + " " + part.StartIndex + "-" + part.EndIndex));
        }

        /// <summary>
        /// The processor records each reference it writes with its place in the text, also inside a root, whose index and
        /// base are written apart and then joined.
        /// </summary>
        [Theory]
        [InlineData("=B2^(1/D2)", UnicodeMathEquationProcessor.Modes.LinearFormat)]
        [InlineData("=B2*(B2+D2)^(1/D2)", UnicodeMathEquationProcessor.Modes.LinearFormat)]
        [InlineData("=B2*(B2+D2)^(1/D2)", UnicodeMathEquationProcessor.Modes.Ascii)]
        public void RootReferencesAreRecordedAtTheirPlace(string formula, UnicodeMathEquationProcessor.Modes mode)
        {
            Excel.Range cell = Inputs(addIn).get_Range("F2");
            cell.Formula = formula;
            int position = 0;
            // The parser reads the formula from position 0 with the host's sheet names and name
            // sets.
            GraphProcessor parser = new GraphProcessor(ServiceLocator.GetHost(), ref formula, ref position, ServiceLocator.GetHost().GetSheetNames(), cell, ServiceLocator.GetHost().GetNameSet(), ServiceLocator.GetHost().GetWorkbookNameSet(), false, null);
            using (UnicodeMathEquationProcessor processor = new UnicodeMathEquationProcessor(parser.Parse(false, true), Settings.Instance.Math_DecimalPlaceRules))
            {
                string text = processor.ConvertFormula(mode, MathViewRangeStyles.Address, null, cell, true, "×");
                if (mode == UnicodeMathEquationProcessor.Modes.LinearFormat)
                    text = text.Substring(1, text.Length - 2);
                Assert.NotEmpty(processor.ResultItems);
                // Each recorded part's start and end must cut exactly its address out of the
                // produced text.
                Assert.All(processor.ResultItems, part => Assert.Equal(part.Address, text.Substring(part.StartIndex, part.EndIndex - part.StartIndex)));
            }
        }

        /// <summary>
        /// A table reference in the first column shows the header above it; one in the first row has no cell above and
        /// shows the table's name.
        /// </summary>
        [Theory]
        [InlineData("=Table1[@a]*Table1[@b]", "{a×b}")]
        [InlineData("=Table1[[#Headers],[b]]", "{Table1}")]
        public void TableReferencesShowTheCellAbove(string formula, string expected)
        {
            // The workbook is built with ClosedXML and saved to a temporary file, so Excel opens a
            // file that contains a real table.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
            using (XLWorkbook file = new XLWorkbook())
            {
                IXLWorksheet table = file.AddWorksheet("Sheet1");
                table.Cell("A1").Value = "a";
                table.Cell("B1").Value = "b";
                table.Cell("A2").Value = 2;
                table.Cell("B2").Value = 3;
                // Table1 covers A1:B2: headers a and b, and one data row holding 2 and 3.
                table.Range("A1:B2").CreateTable("Table1");
                file.SaveAs(path);
            }
            Excel.Workbook book = addIn.Excel.Workbooks.Open(path);
            try
            {
                // D2 is on the table's data row. There Table1[@a] refers to A2, whose cell above
                // is the header a.
                Excel.Range cell = ((Excel.Worksheet)book.ActiveSheet).get_Range("D2");
                cell.Formula = formula;
                Assert.Equal(expected, Equation(cell, MathViewRangeStyles.CellAbove, out _));
            }
            finally
            {
                // Closes without saving, then deletes the temporary file.
                book.Close(false);
                File.Delete(path);
            }
        }

        /// <summary>
        /// For =B2*D2, the Address style gives B_2 and D_2. Name replaces D2 with "rate". Value
        /// gives 2 and 3. CellToLeft gives the labels x and y. CellAbove gives alpha and beta,
        /// written as α and β. Data!A2 is empty, so Data!B2 in the CellToLeft style keeps its
        /// address.
        /// </summary>
        [Theory]
        [InlineData(MathViewRangeStyles.Address, "=B2*D2", "{{B_2}×{D_2}}")]
        [InlineData(MathViewRangeStyles.Name, "=B2*D2", "{{B_2}×{rate}}")]
        [InlineData(MathViewRangeStyles.Value, "=B2*D2", "{{2}×{3}}")]
        [InlineData(MathViewRangeStyles.CellToLeft, "=B2*D2", "{{x}×{y}}")]
        [InlineData(MathViewRangeStyles.CellAbove, "=B2*D2", "{{α}×{β}}")]
        [InlineData(MathViewRangeStyles.CellToLeft, "=B2*Data!B2", "{{x}×{Data!B_2}}")]
        public void ReferencesShowInTheChosenStyle(MathViewRangeStyles style, string formula, string expected)
        {
            Excel.Range cell = Inputs(addIn).get_Range("F2");
            cell.Formula = formula;
            Assert.Equal(expected, Equation(cell, style, out _));
        }

        /// <summary>
        /// With columns B:C hidden, B1 moves right to D1; with rows 2:3 hidden, A2 moves down to
        /// A4.
        /// </summary>
        [Theory]
        [InlineData("B:C", true, "B1", "D1")]
        [InlineData("2:3", false, "A2", "A4")]
        public void SelectionMovesFromAHiddenCellToTheFirstVisibleOne(string hidden, bool columns, string cell, string expected)
        {
            Excel.Worksheet sheet = Sheet(addIn, "A1", 1.0);
            Excel.Range range = sheet.get_Range(hidden);
            (columns ? range.Columns : range.Rows).Hidden = true;
            ExcelAddinHelpers.RangeExtensions.SelectFirstVisibleCell(sheet.get_Range(cell));
            Assert.Equal(expected, ((Excel.Range)addIn.Excel.Selection).get_Address(false, false));
        }

        [Fact]
        public void ReferenceToANameWithoutASheetResolvesToItsCell()
        {
            Inputs(addIn);
            // The bare name rate resolves to Sheet1, row 2, column 4, whose text is "3".
            ClipboardTools.ExcelWorksheetFunctions.ExcelRangeReference reference = new ClipboardTools.ExcelWorksheetFunctions.ExcelRangeReference("rate");
            Assert.Equal(("Sheet1", 2L, 4L, "3"), (reference.SheetName, reference.Row, reference.Column, reference.Text));
        }

        [Fact]
        public void WorkbookNameHoldingAConstantResolvesToItsValue()
        {
            Excel.Worksheet sheet = Inputs(addIn);
            Excel.Workbook book = (Excel.Workbook)sheet.Parent;
            book.Names.Add("factor", "=0.5");
            // The reference is prefixed with the workbook name. The sheet map is keyed by the
            // lower-case sheet name, and the name map starts empty.
            List<string> resolved = ExcelReferences.ExcelReferenceResolver.ResolveReference("Sheet1", book.Name + "!factor", new Dictionary<string, Excel.Worksheet> { { "sheet1", sheet } }, new Dictionary<string, Excel.Name>(), out bool isName, out long count, out FormulaResults.CellOutcomes.CellResult result);
            // The reference comes back unchanged, flagged as a name, with the constant's text 0.5
            // as its result.
            Assert.Equal((book.Name + "!factor", true, "0.5"), (string.Join(",", resolved), isName, result.Text));
        }

        /// <summary>
        /// The value of a cell holding an error reads as Excel shows the error.
        /// </summary>
        [Fact]
        public void ValueOfACellHoldingAnErrorReadsAsTheError()
        {
            Excel.Worksheet sheet = Sheet(addIn, "A1", 2.0, "B1", 0.0, "C1", "=A1/B1");
            List<EquationPart> parts = new List<EquationPart>();
            // B1 holds 0, so the result part shows Excel's error text #DIV/0!.
            Assert.Equal("{{2}/{0}} = #DIV/0!", Plain(EquationConverter.BuildTextForRanges(UnicodeMathEquationProcessor.Modes.LinearFormat, "{Formula} = {Result}", MathViewRangeStyles.Value, ref parts, new List<Excel.Range> { sheet.get_Range("C1") }, "×", Settings.Instance.Math_DecimalPlaceRules)));
        }

        /// <summary>
        /// A cell in column A has no cell to its left, so the left-hand placements put the equation on the cell itself.
        /// </summary>
        [Theory]
        [InlineData(MathViewInsertLocations.CellBelowLeft)]
        [InlineData(MathViewInsertLocations.CellAboveLeft)]
        public void LeftPlacementsOfACellInColumnAFallBackToTheCell(MathViewInsertLocations location)
        {
            // The formula sits in A2 of column A, where no cell to its left exists.
            Excel.Worksheet sheet = Sheet(addIn, "B1", 2.0, "A2", "=B1*3");
            Excel.Workbook book = (Excel.Workbook)sheet.Parent;
            // InsertEquation returns the name of the shape it creates; the test finds the shape by
            // that name.
            string name = FormMathViewer.InsertEquation(new WorkbookWindowIdentifier(book.GetWorkbookId(), book.GetConservedWindowId()), new List<Excel.Range> { sheet.get_Range("A2") }, "{Formula}", MathViewRangeStyles.Address, location, false);
            Assert.Equal("A2", Shape(sheet, name).TopLeftCell.get_Address(false, false));
        }

        /// <summary>
        /// A bare name that the formula's sheet cannot resolve (here a name for a constant) is also looked up through Excel
        /// before the conversion gives up with a message naming it and the formula.
        /// </summary>
        [Fact]
        public void UnresolvedNameEndsTheConversionWithAMessageNamingIt()
        {
            Excel.Range cell = Inputs(addIn).get_Range("F2");
            ((Excel.Workbook)cell.Worksheet.Parent).Names.Add("g", "=9.81");
            // g holds the constant 9.81 rather than a cell, so the conversion cannot turn it into
            // a reference.
            cell.Formula = "=B2*g";
            Exception failure = Assert.Throws<Exception>(() => Equation(cell, MathViewRangeStyles.Address, out _));
            // The message names g and gives the formula together with its cell as an absolute
            // address.
            Assert.Equal("Address cannot be found: g (from formula in cell $F$2. Formula: =B2*g)", failure.Message);
        }

        /// <summary>
        /// A reference error from evaluating the formula alone (as at A1, where the index is past the range) is tried again
        /// in a spare cell of the sheet (B3, where the index is 1), whose value is the result.
        /// </summary>
        [Fact]
        public void ReferenceErrorIsRetriedInASpareCell()
        {
            Excel.Worksheet sheet = Sheet(addIn, "A1", 4.0, "A2", 5.0);
            // Evaluated alone as at A1, ROW() is 1, so the index is 4 − 1 = 3, past the two-row
            // range, which gives a reference error. In spare cell B3, ROW() is 3 and the index is
            // 1, so the value is A1 = 4 and usedTempCell is true.
            string value = ServiceLocator.GetHost().ResolveRange(sheet.get_Range("A1"), "INDEX(A1:A2,4-ROW())", false, "Sheet1", out bool usedTempCell).ToString();
            Assert.Equal(("4", true), (value, usedTempCell));
        }
    }
}
