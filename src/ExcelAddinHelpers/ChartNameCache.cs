using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddinHelpers
{
    static class ChartNameCache
    {
        /// <summary>
        /// gets the name of the owning workbook
        /// </summary>
        /// <param name="chart">the chart</param>
        /// <returns>the name of the workbook owning the chart</returns>
        public static string GetWorkbookName(this Excel.Chart chart)
        {
            return chart.GetParentWorkbook().Name;
        }

        /// <summary>
        /// gets the owning workbook
        /// </summary>
        /// <param name="chart">the chart</param>
        /// <returns>the workbook containg the chart</returns>
        public static Excel.Workbook GetParentWorkbook(this Excel.Chart chart)
        {
            // Assumes the chart's parent is a workbook; a chart embedded in a sheet has another
            // parent and the cast throws.
            return (Excel.Workbook)chart.Parent;
        }

        #region errors in excel : id
        /// <summary>
        /// Dictionary to match up chart hashcode to full workbook-chart name
        /// </summary>
        static private Dictionary<long, string> _chartNameCache = new Dictionary<long, string>();

        /// <summary>
        /// Create a hash of the chart and load the hash against the workbook-chart name into dictionary (cache)
        /// </summary>
        /// <param name="chart">chart</param>
        /// <returns>chart hashcode</returns>
        static public long RegisterChart(this Excel.Chart chart)
        {
            // The key is the hash of the workbook-chart name, as a worksheet's id is, so charts
            // with the same name in different workbooks get entries of their own.
            string fullname = $"[{chart.GetWorkbookName()}]{chart.Name}";
            int ret = fullname.GetHashCode();
            // A repeated key overwrites the stored name, so the entry holds the most recently
            // registered chart.
            if (_chartNameCache.ContainsKey(ret))
                _chartNameCache[ret] = fullname;
            else
                _chartNameCache.Add(ret, fullname);

            return ret;
        }

        #endregion
    }
}
