/*
 * Tests TextTransformer, which turns Greek letter names into symbols and underscore and caret
 * markers into subscript and superscript runs. It also turns those runs back into linear text. The
 * cell tests convert a selection in a new workbook and read the scripts from each character's
 * font. The other tests call the parsing methods directly. Marked writes scripted text in one
 * notation for all the tests, _{..} for subscript and ^{..} for superscript, so expected values
 * can be written as plain strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FormulaMath.Ribbon;
using JalbeVex.CommonForExcelAddins.Utilities;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.Tests
{
    [Collection("AddIn")]
    public class TextTransformTests
    {
        private readonly AddInFixture addIn;

        public TextTransformTests(AddInFixture addIn)
        {
            this.addIn = addIn;
        }

        /// <summary>
        /// The text with subscript runs as _{..} and superscript runs as ^{..}; kind(i) is 1 for sub, 2 for super.
        /// </summary>
        private static string Marked(string text, Func<int, int> kind)
        {
            StringBuilder result = new StringBuilder();
            // The script kind of the run now open: 0 none, 1 sub, 2 super.
            int open = 0;
            for (int i = 0; i < text.Length; i++)
            {
                int k = kind(i);
                // At each change of kind the open run is closed and the new one opened. For "abc"
                // with kinds 0,1,2 this gives "a_{b}^{c}", so a sub run followed directly by a
                // super run gets both braces.
                if (k != open)
                {
                    result.Append(open != 0 ? "}" : "").Append(k == 1 ? "_{" : k == 2 ? "^{" : "");
                    open = k;
                }
                result.Append(text[i]);
            }
            // Closes a run still open at the end of the text.
            return result.Append(open != 0 ? "}" : "").ToString();
        }

        [Fact]
        public void ConvertCellTextConvertsTheSelectionAndLeavesFormulas()
        {
            Excel.Workbook book = addIn.NewWorkbook();
            Excel.Worksheet sheet = (Excel.Worksheet)book.ActiveSheet;
            sheet.get_Range("A1").Value2 = "alpha_1 + beta^2";
            // A formula cell in the selection must keep its formula unchanged.
            sheet.get_Range("B1").Formula = "=\"alpha_1\"";
            sheet.get_Range("A1:B1").Select();

            TextTransformer.ConvertCellText(true, true, "()");

            Excel.Range cell = sheet.get_Range("A1");
            // Characters is 1-based, hence i + 1; the markers are gone from the value and survive
            // only as font scripts.
            Assert.Equal("α_{1} + β^{2}", Marked((string)cell.Value2, i => (bool)cell.Characters[i + 1, 1].Font.Subscript ? 1 : (bool)cell.Characters[i + 1, 1].Font.Superscript ? 2 : 0));
            Assert.Equal("=\"alpha_1\"", sheet.get_Range("B1").Formula);
            book.Close(false);
        }

        /// <summary>
        /// The Superscript and Subscript toggles show pressed only for a cell whose every character has that script.
        /// </summary>
        [Fact]
        public void ScriptButtonsArePressedOnlyWhenEveryCharacterHasTheScript()
        {
            Excel.Workbook book = addIn.NewWorkbook();
            Excel.Worksheet sheet = (Excel.Worksheet)book.ActiveSheet;
            // The last text is only partly superscript, so neither toggle should show pressed for
            // it.
            string[] texts = { "^(ab)", "_(ab)", "^(2)m" };
            for (int row = 0; row < texts.Length; row++)
                sheet.get_Range("A" + (row + 1)).Value2 = texts[row];
            sheet.get_Range("A1:A3").Select();
            TextTransformer.ConvertCellText(true, true, "()");

            FormulaMathRibbon ribbon = addIn.Ribbon;
            List<string> pressed = new List<string>();
            foreach (string address in new[] { "A1", "A2", "A3" })
            {
                sheet.get_Range(address).Select();
                // Each toggle is asked about the single selected cell; null stands for the ribbon
                // control argument.
                pressed.Add(ribbon.OnToggleButtonSuperScript_GetPressed(null) + " " + ribbon.OnToggleButtonSubScript_GetPressed(null));
            }
            Assert.Equal(new[] { "True False", "False True", "False False" }, pressed);
            book.Close(false);
        }

        [Theory]
        [InlineData("alpha_1 + beta^2", "α_1 + β^2")]
        [InlineData("delta Delta DELTA", "δ Δ Δ")]
        [InlineData("  theta  ", "θ")]
        [InlineData("\\alpha\\", "α")]
        [InlineData("\\alphax", "αx")]
        [InlineData("alphabet pi2", "alphabet pi2")]
        [InlineData("x1 \\alpha beta", "x1 α β")]
        [InlineData("\\alpha beta", "α β")]
        [InlineData("\\\\", "\\\\")]
        public void GreekNamesBecomeSymbols(string text, string expected)
        {
            Assert.Equal(expected, TextTransformer.ConvertLinearText(text));
        }

        /// <summary>
        /// The parens argument names the bracket pair that encloses a multi-character script.
        /// </summary>
        [Theory]
        [InlineData("D_(max 1)", "()", "D_{max 1}")]
        [InlineData("D_[max 1]", "[]", "D_{max 1}")]
        [InlineData("D_{max 1}", "{}", "D_{max 1}")]
        [InlineData("D_[max 1]", "()", "D_{[max} 1]")]
        [InlineData("x_i^2 + y_12,z", "()", "x_{i}^{2} + y_{12},z")]
        [InlineData("a_(n+1)^(2k) b", "()", "a_{n+1}^{2k} b")]
        public void UnderscoreAndCaretMarkScripts(string text, string parens, string expected)
        {
            // The markers are removed from text through ref, and the returned flags line up with
            // the characters of the new text.
            List<TextTransformer.ScriptFlags> flags = TextTransformer.ParseScriptMarkers(parens, ref text);
            Assert.Equal(expected, Marked(text, i => flags[i].GetSubscript() ? 1 : flags[i].GetSuperscript() ? 2 : 0));
        }

        /// <summary>
        /// Script runs back to linear text, as an Ascii equation writes a value with markers: a superscript right
        /// before a subscript, and the other way round, is closed before the next one opens.
        /// </summary>
        [Theory]
        [InlineData("x^2_i+y", "x^(2)_i+y")]
        [InlineData("x_ab^2+y", "x_(ab)^2+y")]
        public void ScriptRunsBecomeLinearFormat(string text, string expected)
        {
            // A round trip: parse the markers into runs, then write the runs back as linear text.
            Assert.Equal(expected, TextTransformer.BuildLinearFormat(TextTransformer.ParseLinearFormat(text, "()")));
        }
    }
}
