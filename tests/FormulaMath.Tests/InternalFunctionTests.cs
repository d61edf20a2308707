/*
 * Tests the hidden FD.Internal worksheet functions and the recalculation tracker in the Excel
 * instance held by the shared AddInFixture. The first test points the static change callbacks of
 * VolatilityHelperFunctions and CellMonitorFunctions at local lists and clears the static
 * counters. It then enters formulas that use those functions and checks the counts, the reported
 * changes and the counter file they write. It puts the callbacks back in finally, because the
 * static state outlives the test. The second test builds two independent formula chains and asks
 * the tracker which cells a change to A1 recalculates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ClipboardTools;
using FormulaMath.UDF;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.Tests
{
    /// <summary>
    /// Tests in the xUnit "AddIn" collection share one AddInFixture and do not run in parallel with
    /// each other, so static add-in state set here is seen by the next test.
    /// </summary>
    [Collection("AddIn")]
    public class InternalFunctionTests
    {
        private readonly AddInFixture addIn;

        public InternalFunctionTests(AddInFixture addIn)
        {
            this.addIn = addIn;
        }

        [Fact]
        public void HiddenFunctionsCountRecalculationsAndReportChanges()
        {
            // The change callbacks report addresses in this workbook-qualified form, so the
            // expected address is built from the new workbook's name.
            string a1 = $"'[{addIn.NewWorkbook().Name}]Sheet1'!A1";
            Excel.Range Cell(string address) => addIn.Excel.get_Range(address);
            string file = Path.GetTempFileName();
            // A file of the same name in the test's base directory rather than the temp folder;
            // the test expects no file to be written there.
            string outside = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(file));
            List<string> changed = new List<string>();
            List<object> monitored = new List<object>();
            // The counters are static and shared across tests, so they are cleared first to make
            // the count below start at zero.
            VolatilityHelperFunctions.CalculationCounters.Clear();
            VolatilityHelperFunctions.RangeValueChangedEvent = changed.Add;
            // The monitor callback gets both address and value; only the value is kept, to check
            // what each call saw.
            CellMonitorFunctions.RangeValueChangedEvent = (address, value) => monitored.Add(value);
            try
            {
                Cell("A1").Value2 = 1.0;
                Cell("B1").Formula = "=FD.Internal.CountOfRecalculations(A1,\"Sheet1\")";
                Cell("B2").Formula = "=FD.Internal.CheckIfCellChanged(A1,\"A1\")";
                Cell("B3").Formula = "=FD.Internal.MonitorIfCellChanged(A1,\"A1\",\"id\")";
                // A1 is changed only after the three formulas exist, so each of them is evaluated
                // once on entry and again for the change.
                Cell("A1").Value2 = 2.0;
                addIn.Excel.Calculate();
                addIn.RunMacros();
                // Expected 2 for the counter key: one evaluation when B1's formula is entered and
                // one after A1 becomes 2.
                Assert.Equal(2L, VolatilityHelperFunctions.CalculationCounters["Sheet1,0,0"]);
                Assert.Equal(new[] { a1, a1, a1 }, changed);
                // The monitor saw 1.0 when B3 was entered and 2.0 on each later call.
                Assert.Equal(new object[] { 1.0, 2.0, 2.0 }, monitored);
                Cell("C1").Formula = $"=FD.Internal.WriteCalculationCountersToDisk(\"{file}\")";
                // The file holds one "key|count" line per counter; Trim drops the line ending.
                Assert.Equal("Sheet1,0,0|2", File.ReadAllText(file).Trim());
                File.Delete(file);
                Cell("C3").Formula = $"=FD.Internal.WriteCalculationCountersToDisk(\"{outside}\")";
                Assert.False(File.Exists(outside));
                Assert.Equal("Sheet1,0,0|2", File.ReadAllText(file).Trim());
                Cell("C2").Formula = "=FD.Internal.ClearCalculationCounters()";
                // The reply starts with the number of counters removed, here the single key
                // counted above.
                Assert.StartsWith("1 CalculationCounters cleared.", (string)Cell("C2").Value2);
                Assert.Empty(VolatilityHelperFunctions.CalculationCounters);
            }
            finally
            {
                // Reset in finally so later tests in the collection do not keep feeding these
                // local lists.
                VolatilityHelperFunctions.RangeValueChangedEvent = null;
                CellMonitorFunctions.RangeValueChangedEvent = null;
                File.Delete(file);
                File.Delete(outside);
            }
        }

        [Fact]
        public void RecalculationTrackerListsTheCellsAChangeRecalculates()
        {
            // B1 depends only on A1 and D1 only on C1, so a change to A1 should reach one formula.
            Excel.Worksheet sheet = EquationTests.Sheet(addIn, "A1", 1.0, "B1", "=A1*2", "C1", 5.0, "D1", "=C1+1");
            RecalculationTracker tracker = new RecalculationTracker();
            tracker.RecalculateAndCount();
            // RecalculateAndCount must leave screen updating and events switched on in Excel
            // afterwards.
            Assert.True(addIn.Excel.ScreenUpdating && addIn.Excel.EnableEvents);
            // Only one key is expected: the D1 chain does not depend on A1.
            Assert.Equal(new[] { "Sheet1,1,0" }, tracker.CountRecalculatedCells(sheet.get_Range("A1")));
        }
    }
}
