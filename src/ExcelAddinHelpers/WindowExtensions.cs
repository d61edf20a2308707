/*
 * Extension methods on an Excel interop Window that return a numeric window id, read the zoom with
 * host tracking and events briefly switched on, and set heading display while ignoring failures.
 * Host settings come from FormulaEvaluation.ServiceLocator.GetHost().
 */
namespace ExcelAddinHelpers
{
    using Microsoft.Office.Interop.Excel;

    internal static class WindowExtensions
    {
        /// <summary>
        /// Returns 0 for a null window or a non-string Caption; on Excel 2010 hosts uses
        /// WindowNumber, otherwise Hwnd, falling back to WindowNumber if reading Hwnd throws.
        /// </summary>
        public static int GetWindowId(this Window window)
        {
            dynamic dynamicWindow = window;
            if (dynamicWindow == null)
            {
                return 0;
            }
            if (!(dynamicWindow.Caption is string))
            {
                return 0;
            }
            if (FormulaEvaluation.ServiceLocator.GetHost().ExcelVersion == JalbeVex.Common.Services.Enums.ExcelVersions.Excel_2010)
            {
                return (int)dynamicWindow.WindowNumber;
            }
            try
            {
                return dynamicWindow.Hwnd;
            }
            catch
            {
                return (int)dynamicWindow.WindowNumber;
            }
        }

        public static double GetZoom(this Window window)
        {
            // Both host settings are captured first so the finally block can restore them even if
            // reading Zoom throws.
            bool previousTracking = FormulaEvaluation.ServiceLocator.GetHost().IsTrackingEnabled();
            bool previousEnableEvents = FormulaEvaluation.ServiceLocator.GetHost().EnableEvents;
            double result;
            try
            {
                FormulaEvaluation.ServiceLocator.GetHost().SetTrackingEnabled(true);
                FormulaEvaluation.ServiceLocator.GetHost().EnableEvents = true;
                result = (double)window.Zoom;
            }
            finally
            {
                FormulaEvaluation.ServiceLocator.GetHost().SetTrackingEnabled(previousTracking);
                FormulaEvaluation.ServiceLocator.GetHost().EnableEvents = previousEnableEvents;
            }
            return result;
        }

        public static void TrySetDisplayHeadings(this Window window, bool displayHeadings)
        {
            try
            {
                // Any exception is discarded, so callers get no sign that the setting did not
                // apply.
                window.DisplayHeadings = displayHeadings;
            }
            catch
            {
            }
        }
    }
}
