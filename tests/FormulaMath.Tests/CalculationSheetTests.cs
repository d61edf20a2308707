/*
 * Tests of the Calculation Sheet report. FormDocumentor.BuildSection turns a worksheet into a
 * report section. HtmlReportWriter renders that section as a page with AsciiMath between
 * backticks, and FormulaReportExporter writes it into Word tables with built-up equations. Most
 * tests build the same small sheet with AreaSheet and look for fragments of the output by
 * substring. A last test drives TextReportWriter directly to check its wrapping and table
 * alignment.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using DocumentExport;
using ExportModels;
using FormulaMath.Forms;
using JalbeVex.CommonForExcelAddins.Parsers;
using TextReport;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.Tests
{
    [Collection("AddIn")]
    public class CalculationSheetTests
    {
        private readonly AddInFixture addIn;

        public CalculationSheetTests(AddInFixture addIn)
        {
            this.addIn = addIn;
        }

        /// <summary>
        /// Two labelled inputs with units, and a formula cell using them, in the standard column scheme: description,
        /// name, value, unit, comment.
        /// </summary>
        private Excel.Worksheet AreaSheet()
        {
            // Each row is laid out as description (A), name (B), value (C), unit (D), comment (E).
            // Rows 1 and 2 are the inputs b = 2 m and h = 3 m; row 3 holds the formula A = C1*C2
            // in m^2.
            Excel.Worksheet sheet = (Excel.Worksheet)addIn.NewWorkbook().ActiveSheet;
            string[,] cells = { { "Breadth", "b", "2", "m", "measured" }, { "Height", "h", "3", "m", "" }, { "Area", "A", "=C1*C2", "m^2", "of the plate" } };
            for (int row = 0; row < 3; row++)
                for (int column = 0; column < 5; column++)
                    sheet.Cells[row + 1, column + 1].Formula = cells[row, column];
            return sheet;
        }

        /// <summary>
        /// The Calculation Sheet's page for the sheet, in AsciiMath.
        /// </summary>
        private static string Html(Excel.Worksheet sheet)
        {
            // The using block disposes the writer once the page is built.
            using (HtmlReportWriter writer = new HtmlReportWriter(true, true))
                return writer.BuildHtml(FormDocumentor.BuildSection(sheet, UnicodeMathEquationProcessor.Modes.Ascii), true);
        }

        [Fact]
        public void ReportShowsTheInputsAndEachFormulaWithItsValues()
        {
            Excel.Worksheet sheet = AreaSheet();
            string html = Html(sheet);

            // An input row shows its name, value, unit and comment; the description "Breadth" is
            // not in this fragment.
            Assert.Contains("<td class=\"equation line-left\">`b`</td><td class=\"right\">`2`</td><td>`m`</td><td>measured</td>", html);
            Assert.Contains("<td class=\"equation line-left\">`h`</td><td class=\"right\">`3`</td><td>`m`</td>", html);
            // A formula row starts with a heading joining its description and comment: "Area of
            // the plate".
            Assert.Contains("<td colspan=\"5\" class=\"line-left\">Area of the plate</td>", html);
            // The formula's references appear by their names: C1*C2 becomes b * h.
            Assert.Contains("<td class=\"line-left\">`A`</td><td colspan=\"3\">`b * h`</td>", html);
            // The same formula with values, 2 * 3, then the result with its unit joined by a
            // non-breaking space.
            Assert.Contains("`2 * 3`</td><td class=\"line-left line-right\">= `6&nbsp;m^2`</td>", html);
            // The formula row links back to its cell as Sheet1!C3.
            Assert.Contains("href=\"cell:Sheet1!C3\"", html);

            // Cell text goes into the page as text, not as markup.
            sheet.Range["B1"].Formula = "a<b & c";
            // With B1 renamed to "a<b & c", the characters < and & must be escaped as &lt; and
            // &amp;. Inside the formula the multi-word name is wrapped in parentheses.
            sheet.Range["C3"].Formula = "=IF(C1<C2,C1*C2,0)";
            html = Html(sheet);
            Assert.Contains("<td class=\"equation line-left\">`a&lt;b &amp; c`</td>", html);
            Assert.Contains("`IF((a&lt;b &amp; c) &lt; h, (a&lt;b &amp; c) * h, 0)`", html);
            Assert.Contains("`IF(2 &lt; 3, 2 * 3, 0)`", html);

            // With C3 a constant, the sheet has no formula left.
            sheet.Range["C3"].Formula = "6";
            html = Html(sheet);
            Assert.DoesNotContain("Single input", html);
            // Only the text from <body> on is searched, so backticks in the page head do not
            // count.
            Assert.DoesNotContain("`", html.Substring(html.IndexOf("<body>")));
        }

        /// <summary>
        /// Roots are written as AsciiMath, with the names and with the values: a cube root of a cell and a square root of
        /// a sum.
        /// </summary>
        [Fact]
        public void ReportWritesRootsAsAsciiMath()
        {
            Excel.Worksheet sheet = AreaSheet();
            // C1^(1/3) is a cube root of b. C4 adds a square root of b + h, written as a power of
            // 1/2.
            sheet.Range["C3"].Formula = "=C1^(1/3)";
            sheet.Range["C4"].Formula = "=(C1+C2)^(1/2)";
            string html = Html(sheet);

            // A power 1/n is written as root(n) and a power 1/2 as sqrt, both with the names and
            // with the values.
            Assert.Contains("<td colspan=\"3\">` root(3) b`</td>", html);
            Assert.Contains("` root(3) 2`</td>", html);
            Assert.Contains("<td colspan=\"3\">` sqrt (b + h)`</td>", html);
            Assert.Contains("` sqrt (2 + 3)`</td>", html);
        }

        /// <summary>
        /// Here the export stops at Word's XPS rendering, after the .docx has been written, opened in Word and built up.
        /// </summary>
        [Fact]
        public void ExportWritesTheReportTableIntoWord()
        {
            Excel.Worksheet sheet = AreaSheet();
            using (FormulaReportExporter exporter = new FormulaReportExporter(true, false))
            {
                // The COMException that mentions XPS is the point where this export stops.
                // Everything checked below was written to Word before it.
                COMException stop = Assert.Throws<COMException>(() => exporter.WriteFormulaReport(FormDocumentor.BuildSection(sheet, UnicodeMathEquationProcessor.Modes.LinearFormat), 1));
                Assert.Contains("XPS", stop.Message);
                // The assertions read this text as Word's content, with table rows written between
                // pipes.
                string word = Microsoft.Office.Interop.Word.Application.DescribeAll();
                Assert.Contains("| 1.1 Sheet1 |", word);
                // Unlike the HTML page, the Word inputs table moves the description into Comments
                // and adds a cell-reference column.
                Assert.Contains("| Single inputs | Value | Units | Comments | Cell Ref. |", word);
                Assert.Contains("| $b$ | 2 | m | Breadth | C1 |", word);
                Assert.Contains("| $h$ | 3 | m | Height | C2 |", word);
                Assert.Contains("| Area of the plate |", word);
                // The formula row shows the name with its cell in brackets, followed by the
                // LinearFormat equation between $ signs.
                Assert.Contains("| $A$  [C3] | $", word);
                Assert.Contains("| = 6 m^2 |", word);
                // Each of the three equations is reported as built up.
                Assert.Contains("Equations: b (built up) | h (built up) | A (built up)", word);
            }
        }

        /// <summary>
        /// The collector finalizes a writer or exporter that was never disposed on its finalizer thread, where a throw
        /// would end Excel.
        /// </summary>
        [Fact]
        public void ReportWritersLeftUndisposedAreFinalizedQuietly()
        {
            // This writer is deliberately not disposed, so that Finalize can be called on it. The
            // exporter's using block disposes it only after its Finalize call.
            HtmlReportWriter writer = new HtmlReportWriter(true, true);
            using (FormulaReportExporter exporter = new FormulaReportExporter(true, false))
            {
                // Finalize is called through reflection. An exception inside it would come back
                // wrapped by Invoke and fail the test, so passing means both finalizers ran
                // without throwing.
                foreach (object undisposed in new object[] { writer, exporter })
                    undisposed.GetType().GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(undisposed, null);
            }
        }

        [Fact]
        public void TextReportWrapsParagraphsAndAlignsTableColumns()
        {
            MemoryStream stream = new MemoryStream();
            // LineWidth = 20 sets the width at which paragraphs wrap.
            using (TextReportWriter writer = new TextReportWriter(stream) { LineWidth = 20 })
            {
                // A level-1 heading is underlined with as many "=" as it has characters; a level-2
                // heading has no underline.
                writer.WriteHeading(new Heading { Text = "Inputs", Level = 1 });
                writer.WriteHeading(new Heading { Text = "Plate", Level = 2 });
                // Words fill a line while it stays within 20 characters. "The width of the" is 16,
                // and adding " plate" would make 22, so "plate" starts the next line. "plate and
                // its" is 13, and " height." would make 21.
                writer.WriteParagraph(new Paragraph { Text = "The width of the plate and its height." });
                // The caption is written with a number: "Table 1. Values".
                Table table = new Table { Caption = "Values" };
                // Each column is as wide as its widest cell: 6 for "height", 2 for "30" and "mm".
                // Centring "m" in width 2 puts the spare space on the left, giving "|  m |".
                foreach (Alignment alignment in new[] { Alignment.Left, Alignment.Right, Alignment.Center })
                    table.Columns.Add(new TableColumn { Alignment = alignment });
                // The null cell in the last row is written as blanks of the column's width.
                foreach (string[] cells in new[] { new[] { "b", "2", "m" }, new[] { "height", "30", "mm" }, new[] { "t", null, "m" } })
                {
                    TableRow row = new TableRow();
                    row.Cells.AddRange(cells.Select(text => new TableCell { Text = text }));
                    table.Rows.Add(row);
                }
                writer.WriteTable(table);
            }

            // Splitting on '\n' and trimming '\r' makes the check independent of the line ending.
            // The two trailing empty strings come from the blank line after the table and the
            // final newline.
            Assert.Equal(new[] { "Inputs", "======", "", "Plate", "", "The width of the", "plate and its", "height.", "", "Table 1. Values", "",
                "| b      |  2 |  m |", "| height | 30 | mm |", "| t      |    |  m |", "", "" },
                Encoding.UTF8.GetString(stream.ToArray()).Split('\n').Select(line => line.TrimEnd('\r')));
        }
    }
}
