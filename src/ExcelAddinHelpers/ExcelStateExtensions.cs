/*
 * Reads and sets Excel's DisplayAlerts with the host's tracking and EnableEvents flags forced on
 * for the duration, and finds a sheet or chart by name in the host application. Each DisplayAlerts
 * method saves both flags first and restores them in finally. The host's state is therefore the
 * same afterwards even if the COM access throws.
 */
using System.Windows.Forms;

using Excel = Microsoft.Office.Interop.Excel;
using FormulaEvaluation;

namespace ExcelAddinHelpers
{
    /// <summary>
    /// Extension methods that read and change Excel state while event handling is kept on.
    /// </summary>
    static class ExcelStateExtensions
    {
        #region DisplayAlerts
        public static bool ReadDisplayAlerts(this Excel.Application application)
        {
            bool bEvtEnabled = ServiceLocator.GetHost().IsTrackingEnabled();
            bool bEnableEvts = ServiceLocator.GetHost().EnableEvents;
            var havealert = false;
            try
            {
                //Set these properties in one go
                ServiceLocator.GetHost().SetTrackingEnabled(true);
                ServiceLocator.GetHost().EnableEvents = true;
                // An exception here still propagates to the caller, after the finally block
                // restores both flags.
                havealert = application.DisplayAlerts;
            }
            finally
            {
                ServiceLocator.GetHost().SetTrackingEnabled(bEvtEnabled); ServiceLocator.GetHost().EnableEvents = bEnableEvts;
            }
            return havealert;
        }

        public static void SetDisplayAlerts(this Excel.Application application, bool value)
        {
            bool bEvtEnabled = ServiceLocator.GetHost().IsTrackingEnabled();
            bool bEnableEvts = ServiceLocator.GetHost().EnableEvents;
            try
            {
                // In cell edit mode nothing is changed. Otherwise the value is written only when
                // it differs, and any failure is swallowed.
                if (!ServiceLocator.GetHost().IsExcelInEditMode)
                {
                    ServiceLocator.GetHost().SetTrackingEnabled(true);
                    ServiceLocator.GetHost().EnableEvents = true;
                    if (application.DisplayAlerts != value)
                        application.DisplayAlerts = value;
                }
            }
            catch
            {
            }
            finally
            {
                ServiceLocator.GetHost().SetTrackingEnabled(bEvtEnabled); ServiceLocator.GetHost().EnableEvents = bEnableEvts;
            }
        }
        #endregion
        #region Executions
        /// <summary>
        /// Finds first worksheet or chart with a given name
        /// </summary>
        /// <param name="name">the worksheet</param>
        /// <returns>the chart or the worksheet</returns>
        public static object FindSheetOrChartByName(this Excel.Application application, string name)
        {
            try
            {
                // Returns null when no workbook is active instead of letting Sheets throw.
                if (ServiceLocator.GetHost().ActiveWorkbook == null) return null;
                // Iterates the host's App.Sheets, not the application passed in. It returns the
                // first worksheet or chart, in sheet order, whose name matches exactly.
                foreach (object o in ServiceLocator.GetHost().App.Sheets)
                {
                    if (o is Excel.Worksheet)
                    {
                        Excel.Worksheet ws = o as Excel.Worksheet;
                        if (ws.Name == name) return ws;
                        // A worksheet that didn't match cannot be a chart, so the chart test is
                        // skipped.
                        continue;
                    }
                    if (o is Excel.Chart)
                    {
                        Excel.Chart ch = o as Excel.Chart;
                        if (ch.Name == name) return ch;
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException) { }
            // A COM failure during the scan gives null, the same as finding no match.
            return null;
        }
        #endregion
    }
}
