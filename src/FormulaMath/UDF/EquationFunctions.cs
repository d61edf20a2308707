/*
 * Excel worksheet functions that queue an equation view of the calling cell with the math manager
 * of the caller's workbook window. Each ShowEquation variant follows the same path. When live
 * updates are paused and the allowance counter is not positive, it returns the placeholder text
 * without queueing. Otherwise it resolves the caller's sheet, workbook and window ids to find the
 * manager, fills an EquationEntry from its arguments and queues it. Any exception turns into #N/A
 * in the cell. The allowance counter is shared state that other code raises and lowers. A hidden
 * function hands the PlotXValues list back to Excel.
 */
using Excel = Microsoft.Office.Interop.Excel;
using ExcelDna.Integration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ExcelAddinHelpers;
using JalbeVex.Common.Services;
using JalbeVex.CommonForExcelAddins;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using FormulaMath.Math;
using FormulaMath.Models.MathView;
using FormulaMath.Services;
using static JalbeVex.Common.Services.Enums.SettingsEnums;

namespace FormulaMath.UDF
{
  public static class EquationFunctions
  {
    /// <summary>
    /// Number of cells still allowed to queue equations while LiveEquations_PauseAutoUpdates is on;
    /// each pause check requires it to be above zero.
    /// </summary>
    public static int CountOfCellsAllowToUpdateWhilePaused { get { return _countOfCellsAllowToUpdateWhilePaused; } }
    public static void IncrementCountOfCellsAllowToUpdateWhilePaused()
    {
        _countOfCellsAllowToUpdateWhilePaused++;
    }
    /// <summary>
    /// Never goes below zero: 3 becomes 2, 0 stays 0, and a negative value is reset to 0 by the
    /// else branch.
    /// </summary>
    public static void DecrementCountOfCellsAllowToUpdateWhilePaused()
    {
      if (_countOfCellsAllowToUpdateWhilePaused > 0)
        _countOfCellsAllowToUpdateWhilePaused--;
      else
        _countOfCellsAllowToUpdateWhilePaused = 0;
    }
    public static void ResetCountOfCellsAllowToUpdateWhilePaused()
    {
      _countOfCellsAllowToUpdateWhilePaused = 0;
    }

    public static bool BusyClearingEquationFormulas;


    private static int _countOfCellsAllowToUpdateWhilePaused = 0;

    static EquationFunctions()
    {
    }

    /// <summary>
    /// Returns null when the COM lookup throws; callers rely on their own catch for whatever
    /// follows from that.
    /// </summary>
    private static Excel.Worksheet GetWorksheetFromReference(ExcelReference reference)
    {
      string worksheetName;
      Excel.Worksheet worksheetResult;
      try
      {
        // xlSheetNm yields the name as "[Book1.xlsx]Data", and taking the text after the last ']'
        // leaves "Data"; text without ']' is kept whole.
        worksheetName = ((string) XlCall.Excel(XlCall.xlSheetNm, reference)).Split(']').LastOrDefault();
        worksheetResult = ExcelStateExtensions.FindSheetOrChartByName(
          ExcelDnaHelper.Instance.App, worksheetName) as Excel.Worksheet;
      }
      catch(COMException)
      {
        worksheetResult = null;
      }
      return worksheetResult;
    }

    [ExcelFunction(Name = "ShowEquation", Description = "Display cell's formula in Equation.", Category = "Utility", IsVolatile = false, IsHidden = false)]
    public static object ShowEquation([ExcelArgument(AllowReference = true)]object range,
      string templateText = "", string multiplicationChar = "", bool isLive = false,
      string equationName = null)
    {
      try
      {
        // While paused, the placeholder is returned before any Excel call, so nothing is queued
        // for this cell.
        if (Services.Settings.Instance.LiveEquations_PauseAutoUpdates && _countOfCellsAllowToUpdateWhilePaused <= 0)
          return "ShowEquation(\"xxx\")";
        // An empty argument falls back to the multiplication character currently set in the viewer
        // settings.
        if (string.IsNullOrEmpty(multiplicationChar))
          multiplicationChar = MathViewerSettings.CurrentMultiplcationChar;

        // The cast assumes the function was called from a cell; any other result type throws and
        // ends in the #N/A catch.
        var callerReference = (ExcelReference) XlCall.Excel(XlCall.xlfCaller);

        Excel.Worksheet worksheet = GetWorksheetFromReference(callerReference);
        Excel.Workbook workbook = RangeAddressHelper.GetParentWorkbook(worksheet);
        // The manager is looked up by the pair of workbook id and window id, so the same workbook
        // in another window gets its own manager.
        var workbookWindowIdentifier = new JalbeVex.Common.Services.WorkbookWindowIdentifier(workbook.GetWorkbookId(), workbook.GetConservedWindowId());
        var mathManager = Global.GetMathManager(workbookWindowIdentifier);
        var equationEntry = new MathManager.EquationEntry();
        equationEntry.SetInsertAsPicture(isLive);
        equationEntry.TemplateText = templateText;
        equationEntry.SetLabel(multiplicationChar);
        equationEntry.SetAddress(SheetReferenceFormatter.ToQualifiedAddress(callerReference));
        // Always a one-element list: a non-reference argument, such as a typed constant, puts a
        // null in the single slot.
        equationEntry.SetCellRefs(new List<string>{range is ExcelReference ? SheetReferenceFormatter.ToQualifiedAddress((ExcelReference)range) : null});
        equationEntry.SetShapeName(equationName);
        equationEntry.SetRangeStyle(MathViewRangeStyles.Address);
        mathManager.QueueEntry(equationEntry, true);
        // Echoes the referenced address, and a null slot concatenates as empty, giving
        // ShowEquation("").
        return "ShowEquation(\"" + equationEntry.GetCellRefs()[0] + "\")";
      }
      catch (System.Exception)
      {
        return ExcelError.ExcelErrorNA;
      }
    }


    [ExcelFunction(Name = "ShowEquation_v2", Description = "Display cell's formula in Equation.", Category = "Utility", IsVolatile = false, IsHidden = false)]
    public static object ShowEquation_v2(string templateText, string multiplicationChar, bool isLive, string equationName,
      [ExcelArgument(AllowReference = true)] object range1, [ExcelArgument(AllowReference = true)] object range2,
      [ExcelArgument(AllowReference = true)] object range3, [ExcelArgument(AllowReference = true)] object range4,
      [ExcelArgument(AllowReference = true)] object range5)
    {
      // The pause check here duplicates the one inside ShowEquation_v3, so a paused call returns
      // before delegating.
      if (Services.Settings.Instance.LiveEquations_PauseAutoUpdates && _countOfCellsAllowToUpdateWhilePaused <= 0)
        return "ShowEquation(\"xxx\")";
      // Passing null as fallbackStyle makes v3 keep the Address range style.
      return ShowEquation_v3(templateText, multiplicationChar, isLive, equationName, null, range1, range2, range3, range4, range5);
    }

    [ExcelFunction(Name = "ShowEquation_v3", Description = "Display cell's formula in Equation.", Category = "Utility", IsVolatile = false, IsHidden = false)]
    public static object ShowEquation_v3(string templateText, string multiplicationChar, bool isLive, string equationName, string fallbackStyle,
      [ExcelArgument(AllowReference = true)] object range1, [ExcelArgument(AllowReference = true)] object range2,
      [ExcelArgument(AllowReference = true)] object range3, [ExcelArgument(AllowReference = true)] object range4,
      [ExcelArgument(AllowReference = true)] object range5)
    {
      try
      {
        if (Services.Settings.Instance.LiveEquations_PauseAutoUpdates && _countOfCellsAllowToUpdateWhilePaused <= 0)
          return "ShowEquation(\"xxx\")";
        // Address stays when fallbackStyle is blank; otherwise the text is parsed as an enum name,
        // case-sensitively.
        MathViewRangeStyles rangeStyle = MathViewRangeStyles.Address;
        if (!String.IsNullOrWhiteSpace(fallbackStyle))
          Enum.TryParse(fallbackStyle, out rangeStyle);
        if (string.IsNullOrEmpty(multiplicationChar))
          multiplicationChar = MathViewerSettings.CurrentMultiplcationChar;
        var callerReference = (ExcelReference)XlCall.Excel(XlCall.xlfCaller);

        // Only arguments that are references are added, in argument order, so the list holds zero
        // to five entries and positions shift. For example, a constant in range1 and B2 in range2
        // give a one-entry list holding B2's address.
        var rangesList = new List<string>();
        if (range1 is ExcelReference)
          rangesList.Add(SheetReferenceFormatter.ToQualifiedAddress((ExcelReference)range1));
        if (range2 is ExcelReference)
          rangesList.Add(SheetReferenceFormatter.ToQualifiedAddress((ExcelReference)range2));
        if (range3 is ExcelReference)
          rangesList.Add(SheetReferenceFormatter.ToQualifiedAddress((ExcelReference)range3));
        if (range4 is ExcelReference)
          rangesList.Add(SheetReferenceFormatter.ToQualifiedAddress((ExcelReference)range4));
        if (range5 is ExcelReference)
          rangesList.Add(SheetReferenceFormatter.ToQualifiedAddress((ExcelReference)range5));
                
        Excel.Worksheet worksheet = GetWorksheetFromReference(callerReference);
        Excel.Workbook workbook = RangeAddressHelper.GetParentWorkbook(worksheet);
        var workbookWindowIdentifier = new JalbeVex.Common.Services.WorkbookWindowIdentifier(workbook.GetWorkbookId(), workbook.GetConservedWindowId());
        var mathManager = Global.GetMathManager(workbookWindowIdentifier);
        var equationEntry = new MathManager.EquationEntry();
        equationEntry.SetInsertAsPicture(isLive);
        equationEntry.TemplateText = templateText;
        equationEntry.SetLabel(multiplicationChar);
        equationEntry.SetAddress(SheetReferenceFormatter.ToQualifiedAddress(callerReference));
        equationEntry.SetCellRefs(rangesList);
        equationEntry.SetShapeName(equationName);
        equationEntry.SetRangeStyle(rangeStyle);
        mathManager.QueueEntry(equationEntry, true);
        // Unlike ShowEquation, this returns the same placeholder whatever the ranges are.
        return "ShowEquation(\"xxx\")";
      }
      catch (System.Exception)
      {
        return ExcelError.ExcelErrorNA;
      }
    }

    [ExcelFunction(Name = "ShowEquation_v4", Description = "Display cell's formula in Equation.", Category = "Utility", IsVolatile = false, IsHidden = false)]
    public static object ShowEquation_v4(string templateText, string multiplicationChar, bool isLive, string equationName, string fallbackStyle, string insertLocation,
      [ExcelArgument(AllowReference = true)] object range1, [ExcelArgument(AllowReference = true)] object range2,
      [ExcelArgument(AllowReference = true)] object range3, [ExcelArgument(AllowReference = true)] object range4,
      [ExcelArgument(AllowReference = true)] object range5)
    {
      try
      {
        if (Services.Settings.Instance.LiveEquations_PauseAutoUpdates && _countOfCellsAllowToUpdateWhilePaused <= 0)
          return "ShowEquation(\"xxx\")";
        MathViewRangeStyles rangeStyle = MathViewRangeStyles.Address;
        if (!String.IsNullOrWhiteSpace(fallbackStyle))
          Enum.TryParse(fallbackStyle, out rangeStyle);
        // CellToRight is the default. The separate parsedLocation variable means location is only
        // replaced when parsing succeeds, so "celltoright" fails the case-sensitive parse and the
        // default stays.
        var location = MathViewInsertLocations.CellToRight;
        MathViewInsertLocations parsedLocation;
        if (!String.IsNullOrWhiteSpace(insertLocation) &&
            Enum.TryParse(insertLocation, out parsedLocation))
          location = parsedLocation;
        if (string.IsNullOrEmpty(multiplicationChar))
          multiplicationChar = MathViewerSettings.CurrentMultiplcationChar;
        var callerReference = (ExcelReference)XlCall.Excel(XlCall.xlfCaller);

        var rangesList = new List<string>();
        if (range1 is ExcelReference)
          rangesList.Add(SheetReferenceFormatter.ToQualifiedAddress((ExcelReference)range1));
        if (range2 is ExcelReference)
          rangesList.Add(SheetReferenceFormatter.ToQualifiedAddress((ExcelReference)range2));
        if (range3 is ExcelReference)
          rangesList.Add(SheetReferenceFormatter.ToQualifiedAddress((ExcelReference)range3));
        if (range4 is ExcelReference)
          rangesList.Add(SheetReferenceFormatter.ToQualifiedAddress((ExcelReference)range4));
        if (range5 is ExcelReference)
          rangesList.Add(SheetReferenceFormatter.ToQualifiedAddress((ExcelReference)range5));

        Excel.Worksheet worksheet = GetWorksheetFromReference(callerReference);
        Excel.Workbook workbook = RangeAddressHelper.GetParentWorkbook(worksheet);
        var workbookWindowIdentifier = new JalbeVex.Common.Services.WorkbookWindowIdentifier(workbook.GetWorkbookId(), workbook.GetConservedWindowId());
        var mathManager = Global.GetMathManager(workbookWindowIdentifier);
        var equationEntry = new MathManager.EquationEntry();
        equationEntry.SetInsertAsPicture(isLive);
        equationEntry.TemplateText = templateText;
        equationEntry.SetLabel(multiplicationChar);
        equationEntry.SetAddress(SheetReferenceFormatter.ToQualifiedAddress(callerReference));
        equationEntry.SetCellRefs(rangesList);
        equationEntry.SetShapeName(equationName);
        equationEntry.SetRangeStyle(rangeStyle);
        // This variant alone sets an insert location on the entry; the rest of the entry is filled
        // as in v3.
        equationEntry.SetInsertLocation(location);
        mathManager.QueueEntry(equationEntry, true);
        return "ShowEquation(\"xxx\")";
      }
      catch (System.Exception)
      {
        return ExcelError.ExcelErrorNA;
      }
    }

    [ExcelFunction(Name = "FDSE", Description = "Display cell's formula in Equation.", Category = "Utility", IsVolatile = false, IsHidden = true)]
    public static object ShowEquationPrivate(
      [ExcelArgument(AllowReference = true)] object targetCell,
      string templateText, string multiplicationChar, bool isLive,
      [ExcelArgument(AllowReference = true)] params object[] ranges)
    {
      return 0;
    }

    /// <summary>
    /// Whatever the list holds when GetPlotXvalues runs is what that function returns.
    /// </summary>
    internal static List<double> PlotXValues = new List<double>();

    [ExcelFunction(Name = "GetPlotXvalues", Description = "", Category = "Utility", IsVolatile = false, IsHidden = true)]
    public static object GetPlotXvalues()
    {
      try
      {
        // Each double is boxed into an object array, which Excel-DNA returns to the sheet as a
        // single row.
        return PlotXValues.Cast<object>().ToArray();
      }
      catch (System.Exception)
      {
        return ExcelError.ExcelErrorNA;
      }
    }
  }
}
