/*
 * Hidden diagnostic worksheet functions and a hook for cell-change monitoring.
 * CountOfRecalculations tallies how often each referenced cell recalculates in the shared
 * CalculationCounters map. ClearCalculationCounters empties that map, and
 * WriteCalculationCountersToDisk dumps it as key|count lines to a file in the temporary folder.
 * CheckIfCellChanged forwards the qualified address of its referenced cell to
 * RangeValueChangedEvent unless BusySettingRangesToMonitorForChanges is set. GetVolatileCounter
 * times coercing a range to its value.
 */
using Excel = Microsoft.Office.Interop.Excel;
using ExcelDna.Integration;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using ExcelAddinHelpers;
using JalbeVex.CommonForExcelAddins;

namespace FormulaMath.UDF
{
  public static class VolatilityHelperFunctions
  {
    public delegate void RangeValueChangedEventHandler(string rangeAddress);
    
    /// <summary>
    /// While true, CheckIfCellChanged returns 0 without raising RangeValueChangedEvent.
    /// </summary>
    public static bool BusySettingRangesToMonitorForChanges = false;

    public static RangeValueChangedEventHandler RangeValueChangedEvent;

    static VolatilityHelperFunctions()
    {
    }

    /// <summary>
    /// Keys are "sheet,column,row" with Excel-DNA's zero-based indexes, so C5 on sheet Data is
    /// stored as "Data,2,4".
    /// </summary>
    internal static Dictionary<string, long> CalculationCounters = new Dictionary<string, long>();

    [ExcelFunction(Name = "FD.Internal.ClearCalculationCounters", Description = "Private function used by JalbeVex. Not intended to be used by Excel users!", IsHidden = true, Category = "General")]
    public static string ClearCalculationCounters()
    {
      int count = VolatilityHelperFunctions.CalculationCounters.Count;
      VolatilityHelperFunctions.CalculationCounters.Clear();
      // Reports how many keys were removed, followed by the local time.
      return string.Format("{0} CalculationCounters cleared. {1}", count, DateTime.Now.ToLongTimeString());
    }

    [ExcelFunction(Name = "FD.Internal.WriteCalculationCountersToDisk", Description = "Private function used by JalbeVex. Not intended to be used by Excel users!", IsHidden = true, Category = "General")]
    public static string WriteCalculationCountersToDisk(string path)
    {
      StringBuilder stringBuilder = new StringBuilder(1000);
      // Each line looks like "Data,2,4|3", with the key followed by its count.
      foreach (string key in VolatilityHelperFunctions.CalculationCounters.Keys)
        stringBuilder.AppendLine(string.Format("{0}|{1}", key, VolatilityHelperFunctions.CalculationCounters[key]));
      // Only the file name is taken: the counters are written into the temporary folder.
      File.WriteAllText(Path.Combine(Path.GetTempPath(), Path.GetFileName(path)), stringBuilder.ToString());
      // Returns an empty string, so the calling cell shows blank after the write.
      return "";
    }

    /// <summary>
    /// With Name null, Excel-DNA registers the function under its method name. The range argument
    /// is never read, so the ticks measure only an empty start and stop.
    /// </summary>
    [ExcelFunction(Name = null, Description = "Private function used by JalbeVex. Not intended to be used by Excel users!", IsHidden = false, Category = "General")]
    public static object GetCalcTicks(object range)
    {
      Stopwatch stopwatch = new Stopwatch();
      stopwatch.Start();
      stopwatch.Stop();
      return stopwatch.ElapsedTicks;
    }

    [DebuggerStepThrough]
    [ExcelFunction(Name = "FD.Internal.GetVolatileCounter", Description = "Private function used by JalbeVex. Not intended to be used by Excel users!", IsHidden = true, Category = "General")]
    public static long GetVolatileCounter(object range)
    {
      // Declaring itself non-volatile means this function recalculates only when its inputs
      // change.
      XlCall.Excel(XlCall.xlfVolatile, false);
      try
      {
        Stopwatch stopwatch = new Stopwatch();
        stopwatch.Start();
        // TryExcel reports a failed coercion through its return code instead of throwing, so such
        // a failure still returns a tick count; -1 comes only from an exception.
        XlCall.TryExcel(XlCall.xlCoerce, out _, range);
        stopwatch.Stop();
        return stopwatch.ElapsedTicks;
      }
      catch
      {
        return -1L;
      }
    }

    [ExcelFunction(Name = "FD.Internal.CheckIfCellChanged", Description = "TODO", IsHidden = true, Category = "General")]
    public static object CheckIfCellChanged([ExcelArgument(AllowReference = true)] object val, object rangeAddress)
    {
      // Always returns 0; the formula exists for the event it raises.
      if (VolatilityHelperFunctions.BusySettingRangesToMonitorForChanges)
        return 0;
      ExcelReference excelReference = val as ExcelReference;
      if (excelReference == null)
        return 0;
      string qualifiedAddress = SheetReferenceFormatter.ToQualifiedAddress(excelReference);
      // Handlers run synchronously inside this worksheet function call, during Excel's
      // recalculation.
      if (VolatilityHelperFunctions.RangeValueChangedEvent != null)
        VolatilityHelperFunctions.RangeValueChangedEvent(qualifiedAddress);
      return 0;
    }

    [ExcelFunction(Name = "FD.Internal.CountOfRecalculations", Description = "TODO", IsHidden = true, Category = "General")]
    public static object CountOfRecalculations([ExcelArgument(AllowReference = true)] object range, string sheetName)
    {
      try
      {
        ExcelReference excelReference = range as ExcelReference;
        // A non-reference argument is not counted; only the current second is returned.
        if (excelReference == null)
          return DateTime.Now.Second;
        string key = string.Format("{0},{1},{2}", sheetName, excelReference.ColumnFirst, excelReference.RowFirst);
        // A new key starts at -1 and is then incremented, so a cell's first calculation records 0,
        // its second 1, and so on.
        if (!VolatilityHelperFunctions.CalculationCounters.ContainsKey(key))
          VolatilityHelperFunctions.CalculationCounters.Add(key, -1L);
        VolatilityHelperFunctions.CalculationCounters[key]++;
        // Returns the current second of the clock, not the count.
        return DateTime.Now.Second;
      }
      catch (Exception)
      {
        throw;
      }
    }
  }


}
