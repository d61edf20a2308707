/*
 * Tests FormPlot.ComputeSeries, which puts each x value in the variable cell and reads back the
 * plotted formula's result. The Plot helper makes a new sheet with A1 as the variable and B1 as
 * the function, runs x from 0 to 4 and turns the y values into a compact string.
 */
using System.Linq;
using FormulaMath.Forms;
using FormulaMath.Models.Plotting;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.Tests
{
    [Collection("AddIn")]
    public class PlotTests
    {
        private readonly AddInFixture addIn;

        public PlotTests(AddInFixture addIn)
        {
            this.addIn = addIn;
        }

        /// <summary>
        /// The y values of B1 against the variable A1 (= 1) for x = 0, 1, ..., 4, rounded, "-" where there is none.
        /// </summary>
        private string Plot(string formula, double? min = null, double? max = null)
        {
            Excel.Worksheet sheet = (Excel.Worksheet)addIn.NewWorkbook().ActiveSheet;
            sheet.Range["A1"].Value = 1;
            // A10 is a constant for the second case: =$A$1*2+A10 gives 2x+100, that is 100 to 108.
            sheet.Range["A10"].Value = 100;
            sheet.Range["B1"].Formula = formula;
            CellPlotSettings settings = new CellPlotSettings { XaxisStart = 0, XaxisEnd = 4, XaxisIncrement = 1, YcutoffMin = min, YcutoffMax = max };
            var points = FormPlot.ComputeSeries(settings, new SeriesPlotSettings { YaxisVariable = "A1", PlotFunction = "B1" });
            Assert.Equal(new double[] { 0, 1, 2, 3, 4 }, points.Select(p => p.X));
            // A missing y (no result, or cut off) shows as "-".
            return string.Join(" ", points.Select(p => p.Y?.ToString("0.####") ?? "-"));
        }

        [Theory]
        [InlineData("=A1^2", "0 1 4 9 16")]
        [InlineData("=$A$1*2+A10", "100 102 104 106 108")]
        [InlineData("=IF(A1>2,1/(A1-3),SQRT(A1))", "0 1 1.4142 - 1")]
        [InlineData("=LEN(\"A1\")+Sheet1!A1", "2 3 4 5 6")]
        public void PlotEvaluatesTheFunctionOverTheXRange(string formula, string ys)
        {
            Assert.Equal(ys, Plot(formula));
        }

        /// <summary>
        /// With min 1 and max 9, x² = 0 and 16 fall outside and are dropped; with only a max of 4,
        /// 9 and 16 are dropped.
        /// </summary>
        [Theory]
        [InlineData(1.0, 9.0, "- 1 4 9 -")]
        [InlineData(null, 4.0, "0 1 4 - -")]
        public void PlotLeavesOutPointsBeyondTheCutOffs(double? min, double? max, string ys)
        {
            Assert.Equal(ys, Plot("=A1^2", min, max));
        }
    }
}
