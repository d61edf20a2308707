// Stand-in for the enumerations of Excel's interop assembly and of Office (Microsoft.Office.Core), values as in Office.
namespace Microsoft.Office.Interop.Excel
{
    public delegate object AddInFunction(object[] args);

    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }
    public enum XlCellType { xlCellTypeConstants = 2, xlCellTypeBlanks = 4, xlCellTypeFormulas = -4123, xlCellTypeSameFormatConditions = -4173 }
    public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135, xlCalculationSemiautomatic = 2 }
    public enum XlRangeValueDataType { xlRangeValueDefault = 10, xlRangeValueXMLSpreadsheet = 11 }
    public enum XlPictureAppearance { xlScreen = 1, xlPrinter = 2 }
    public enum XlCopyPictureFormat { xlPicture = -4147, xlBitmap = 2 }
    public enum XlMousePointer { xlDefault = -4143, xlWait = 2 }
    public enum XlApplicationInternational { xlListSeparator = 5, xlDecimalSeparator = 3 }
    // Only the type is used (a cache of conditional formats that the add-in never fills).
    public interface FormatCondition { }
}

namespace Microsoft.Office.Core
{
    public enum MsoTextOrientation { msoTextOrientationHorizontal = 1 }
    public enum MsoTriState { msoTrue = -1, msoFalse = 0 }
    public enum MsoAutoSize { msoAutoSizeNone = 0, msoAutoSizeShapeToFitText = 1 }
    public enum MsoAppLanguageID { msoLanguageIDUI = 2 }
}
