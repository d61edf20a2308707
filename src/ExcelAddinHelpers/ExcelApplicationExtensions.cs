/*
 * Extension methods on the Excel application for repainting, toggling events and listing
 * worksheets, and for finding workbooks, names and ranges. Several of them turn failures into
 * null, so callers must check the results. GetVisibleRange and GetNamedRangeMap read the host's
 * App from ServiceLocator, not the application passed in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using Extensions;
using FormulaEvaluation;

namespace ExcelAddinHelpers
{
    static class ExcelApplicationExtensions
    {
        #region workaround to repaint
        public static void ScrollActiveWindowOneStep(this Excel.Application application)
        {
            // Scrolling down one row and back up leaves the view where it was but makes Excel
            // repaint the window.
            application.ActiveWindow.SmallScroll(Down: 1);
            application.ActiveWindow.SmallScroll(Up: 1);
        }
        #endregion
        #region Enable Events
        [DebuggerStepThrough]
        public static void SetEnableEvents(this Excel.Application application, bool value)
        {
            try
            {
                // Writing only on a change avoids a needless COM property set. Failures that
                // ExceptionFilters.IsHandled accepts are swallowed, and any others propagate.
                if (application.EnableEvents != value)
                    application.EnableEvents = value;
            }
            catch (Exception ex) when (ExceptionFilters.IsHandled(ex))
            {
            }
        }
        #endregion

        #region Workbook WorkbookExtensionsonExcelExtentions
        /// <summary>
        /// Gets the worksheets.
        /// </summary>
        /// <returns>
        /// A list of worksheets
        /// </returns>
        public static List<object> GetWorksheets(this Excel.Application application)
        {
            try
            {
                return application.Worksheets.Cast<object>().ToList();
            }
            catch (Exception)
            {
                // With no active workbook, the original error is replaced by a clearer message.
                // Otherwise `throw;` rethrows it with its stack trace intact.
                if (application.ActiveWorkbook == null)
                    throw new Exception("ActiveWorkbook is null.");
                throw;
            }
        }

        public static Excel.Workbook FindWorkbookByName(this Excel.Application application, string name)
        {
            foreach (Excel.Workbook wb in application.Workbooks)
            {
                // FullName includes the path, so a bare file name won't match. The comparison is
                // exact and case-sensitive.
                if (wb.FullName == name)
                {
                    return wb;
                }
            }
            return null;
        }
        #endregion

        #region Selection
        [DebuggerStepThrough]
        public static Excel.Range GetVisibleRange(this Excel.Application application)
        {
            var window = ServiceLocator.GetHost().App.ActiveWindow;
            if (window != null)
            {
                try
                {
                    return window.VisibleRange;
                }
                catch
                {
                    // Any failure reading VisibleRange gives null, the same as having no active
                    // window.
                    return null;
                }

            }
            else
            {
                return null;
            }
        }

        [DebuggerStepThrough]
        public static Excel.Range GetRange(this Excel.Application application, object range)
        {
            try
            {
                return application.Range[range];
            }
            catch (Exception ex)
            {
                // Failures are logged with the requested reference and returned as null.
                ServiceLocator.GetLogger().WriteError($"application.Range({range}) failed.", ex);
                return null;
            }
        }
        /// <summary>
        /// Add two ranges together. Use this method when you want to add two ranges together and the the first one can be null.
        /// </summary>
        public static Excel.Range UnionRanges(this Excel.Application application,
            Excel.Range range1, Excel.Range range2, bool allowDifferentWorksheets = false)
        {
            if (!allowDifferentWorksheets)
            {
                // The null checks run only when the ranges must share a sheet. Either null operand
                // yields the other one, and two ranges on different worksheets throw before Union
                // is called.
                if (range1 == null)
                    return range2;
                else if (range2 == null)
                    return range1;
                else if(range1.Worksheet != range2.Worksheet)
                    throw new Exception("Ranges are on different sheets.");
            }

            return application.Union(range1, range2);
        }

        public static Excel.Range UnionAllRanges(this Excel.Application application, IEnumerable<Excel.Range> ranges)
        {
            // Starting from null lets the first range pass through UnionRanges unchanged. An empty
            // sequence returns null, and ranges on different worksheets throw.
            Excel.Range result = null;
            foreach (var range in ranges)
                result = application.UnionRanges(result, range);
            return result;
        }

        public static Excel.Name GetName(this Excel.Application application, string name)
        {
            foreach (Excel.Name excelName in application.Names)
                if (excelName.Name == name) 
                    return excelName;
            return null;
        }

        public static Dictionary<string, string> GetNamedRangeMap(this Excel.Application application)
        {
            Dictionary<string, string> names = new Dictionary<string, string>();
            foreach (Excel.Name name in ServiceLocator.GetHost().App.Names)
            {
                // The key is the reference text after '=', stripped of '$' and lowercased.
                // Absolute and relative forms of one address, and differences in case, therefore
                // collapse to the same key.
                var k = name.RefersToLocal.ToString().SubstringAfter('=').Replace("$", "").ToLower();
                // When several names refer to the same address, the first one met in Names is
                // kept.
                if (!names.ContainsKey(k))
                {
                    names.Add(k, name.NameLocal);
                }
            }
            return names;
        }

        #endregion
    }
}
