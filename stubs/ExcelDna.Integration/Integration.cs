// Stand-in for the Excel-DNA runtime (ExcelDna.Integration): the surface the add-in calls, handing each call to the
// Excel stand-in (Microsoft.Office.Interop.Excel). Members marked "host side" are not Excel-DNA's: the console host uses them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelDna.Integration
{
    public interface IExcelAddIn
    {
        void AutoOpen();
        void AutoClose();
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ExcelFunctionAttribute : Attribute
    {
        public string Name;
        public string Description;
        public string Category;
        public bool IsVolatile;
        public bool IsHidden;
        public bool IsMacroType;
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class ExcelArgumentAttribute : Attribute
    {
        public bool AllowReference;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ExcelCommandAttribute : Attribute
    {
        public string Name;
    }

    /// <summary>
    /// Excel-DNA's ExcelError also has ExcelErrorGettingData (43); this stub omits it.
    /// </summary>
    public enum ExcelError
    {
        ExcelErrorNull = 0,
        ExcelErrorDiv0 = 7,
        ExcelErrorValue = 15,
        ExcelErrorRef = 23,
        ExcelErrorName = 29,
        ExcelErrorNum = 36,
        ExcelErrorNA = 42,
    }

    /// <summary>A rectangular reference on one sheet; rows and columns are zero-based, as in Excel-DNA.</summary>
    public class ExcelReference
    {
        /// <summary>
        /// Here SheetId is a 1-based index into this list, which grows with each new sheet and is
        /// never emptied; in Excel-DNA it is the sheet id that Excel gives.
        /// </summary>
        private static readonly List<Excel.Worksheet> sheets = new List<Excel.Worksheet>();

        public ExcelReference(int rowFirst, int rowLast, int columnFirst, int columnLast, IntPtr sheetId)
        {
            RowFirst = rowFirst;
            RowLast = rowLast;
            ColumnFirst = columnFirst;
            ColumnLast = columnLast;
            SheetId = sheetId;
        }

        public int RowFirst { get; }
        public int RowLast { get; }
        public int ColumnFirst { get; }
        public int ColumnLast { get; }
        public IntPtr SheetId { get; }

        internal static ExcelReference FromRange(Excel.Range range)
        {
            Excel.Worksheet sheet = range.Worksheet;
            int index;
            lock (sheets)
            {
                index = sheets.IndexOf(sheet);
                if (index < 0)
                {
                    sheets.Add(sheet);
                    index = sheets.Count - 1;
                }
            }
            return new ExcelReference(range.Row - 1, range.Row + range.Rows.Count - 2, range.Column - 1, range.Column + range.Columns.Count - 2, new IntPtr(index + 1));
        }

        internal Excel.Worksheet Sheet
        {
            get { lock (sheets) return sheets[SheetId.ToInt32() - 1]; }
        }

        internal Excel.Range ToRange()
        {
            Excel.Worksheet sheet = Sheet;
            return sheet.get_Range(sheet.Cells[RowFirst + 1, ColumnFirst + 1], sheet.Cells[RowLast + 1, ColumnLast + 1]);
        }
    }

    /// <summary>What a function gets for an argument of type object that the formula leaves out.</summary>
    public sealed class ExcelMissing
    {
        public static readonly ExcelMissing Value = new ExcelMissing();
        private ExcelMissing() { }
    }

    public class XlCallException : Exception
    {
        public XlCallException(XlCall.XlReturn xlReturn) : base("XlCall failed: " + xlReturn) { }
    }

    public static class XlCall
    {
        public const int xlfCaller = 89;
        public const int xlfVolatile = 237;
        public const int xlCoerce = 16386;
        public const int xlSheetNm = 16389;

        /// <summary>
        /// The stub has only two codes and reports every failure as XlReturnFailed, while
        /// Excel-DNA's XlReturn has others, such as XlReturnUncalced.
        /// </summary>
        public enum XlReturn
        {
            XlReturnSuccess = 0,
            XlReturnFailed = 32,
        }

        public static object Excel(int xlFunction, params object[] parameters)
        {
            // Only these four function numbers are handled, and any other throws XlCallException,
            // whereas Excel-DNA passes every function number on to Excel's C API.
            switch (xlFunction)
            {
                case xlfCaller:
                    Excel.Range caller = Application.Caller;
                    if (caller == null)
                        throw new XlCallException(XlReturn.XlReturnFailed);
                    return ExcelReference.FromRange(caller);
                case xlSheetNm:
                    Excel.Worksheet sheet = ((ExcelReference)parameters[0]).Sheet;
                    return "[" + ((Excel.Workbook)sheet.Parent).Name + "]" + sheet.Name;
                case xlCoerce:
                    if (parameters.Length == 0 || !(parameters[0] is ExcelReference reference))
                        throw new XlCallException(XlReturn.XlReturnFailed);
                    return ExcelIntegration.ToExcelDnaValue(reference.ToRange().Value2);
                case xlfVolatile:
                    // Returns true and marks nothing volatile, unlike Excel-DNA, where Excel then
                    // recalculates the calling function on every calculation.
                    return true;
                default:
                    throw new XlCallException(XlReturn.XlReturnFailed);
            }
        }

        public static XlReturn TryExcel(int xlFunction, out object result, params object[] parameters)
        {
            try
            {
                result = Excel(xlFunction, parameters);
                return XlReturn.XlReturnSuccess;
            }
            catch (Exception)
            {
                result = ExcelError.ExcelErrorValue;
                return XlReturn.XlReturnFailed;
            }
        }

        private static Excel.Application Application => (Excel.Application)ExcelDnaUtil.Application;
    }

    public delegate void ExcelAction();

    public static class ExcelAsyncUtil
    {
        private static readonly ConcurrentQueue<ExcelAction> queue = new ConcurrentQueue<ExcelAction>();

        /// <summary>Host side: the context of Excel's main thread, where queued macros run.</summary>
        public static SynchronizationContext MacroContext { get; set; }

        public static void QueueAsMacro(ExcelAction action)
        {
            queue.Enqueue(action);
            // With MacroContext unset, the action waits until the host calls RunQueuedMacros;
            // Excel-DNA runs it on Excel's main thread once Excel is ready.
            MacroContext?.Post(_ => RunQueuedMacros(), null);
        }

        private static int running;

        /// <summary>Host side: macros are queued or running.</summary>
        public static bool Busy => running > 0 || !queue.IsEmpty;

        /// <summary>Host side: runs the queued macros one after another, as Excel does once it is ready (not inside a running
        /// macro); returns how many ran.</summary>
        public static int RunQueuedMacros()
        {
            int count = 0;
            if (running > 0)
                return 0;
            running++;
            while (queue.TryDequeue(out ExcelAction action))
            {
                count++;
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Queued macro failed: " + ex);
                }
            }
            running--;
            return count;
        }
    }

    public static class ExcelDnaUtil
    {
        /// <summary>Excel's Application object; the host sets it when it loads the add-in.</summary>
        public static object Application { get; set; }
    }

    public class DnaLibrary
    {
        /// <summary>
        /// An empty instance here, unlike Excel-DNA, where it describes the add-in library that is
        /// loaded.
        /// </summary>
        public static DnaLibrary CurrentLibrary { get; } = new DnaLibrary();
    }

    public class ExcelComAddIn
    {
        internal DnaLibrary DnaLibrary { get; set; }

        public virtual void OnBeginShutdown(ref Array custom) { }
    }

    public static class ExcelComAddInHelper
    {
        /// <summary>Host side: the COM add-ins loaded, told of Excel's shutdown by the host.</summary>
        public static List<ExcelComAddIn> LoadedAddIns { get; } = new List<ExcelComAddIn>();

        public static void LoadComAddIn(ExcelComAddIn addIn)
        {
            if (addIn.DnaLibrary == null)
                throw new InvalidOperationException("The COM add-in has no DnaLibrary.");
            // Only records the add-in in LoadedAddIns, whereas Excel-DNA connects it to Excel as a
            // COM add-in.
            LoadedAddIns.Add(addIn);
        }
    }

    /// <summary>Registration of the add-in's worksheet functions and commands with Excel (host side).</summary>
    public static class ExcelIntegration
    {
        private const int ErrorBase = -2146826288;

        public static void RegisterMethods(List<MethodInfo> methods)
        {
            Excel.Application app = (Excel.Application)ExcelDnaUtil.Application;
            foreach (MethodInfo method in methods)
            {
                ExcelFunctionAttribute function = method.GetCustomAttribute<ExcelFunctionAttribute>();
                ExcelCommandAttribute command = method.GetCustomAttribute<ExcelCommandAttribute>();
                if (function != null)
                    app.RegisterAddInFunction(function.Name ?? method.Name, args => Call(method, args));
                else if (command != null)
                    app.RegisterMacro(command.Name ?? method.Name, () => method.Invoke(null, null));
            }
        }

        private static object Call(MethodInfo method, object[] args)
        {
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            try
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    ParameterInfo parameter = parameters[i];
                    if (parameter.GetCustomAttribute<ParamArrayAttribute>() != null)
                    {
                        values[i] = args.Skip(i).Select(a => ToArgument(a, parameter, typeof(object))).ToArray();
                        break;
                    }
                    values[i] = ToArgument(i < args.Length ? args[i] : Missing.Value, parameter, parameter.ParameterType);
                }
                return FromResult(method.Invoke(null, values));
            }
            catch (Exception)
            {
                return ErrorBase + (int)ExcelError.ExcelErrorValue;
            }
        }

        private static object ToArgument(object arg, ParameterInfo parameter, Type type)
        {
            if (arg is Excel.Range range)
            {
                if (type == typeof(object) && parameter.GetCustomAttribute<ExcelArgumentAttribute>()?.AllowReference == true)
                    return ExcelReference.FromRange(range);
                arg = range.Value2;
            }
            if (arg == Missing.Value || arg == null)
            {
                if (parameter.HasDefaultValue && type == parameter.ParameterType)
                    return parameter.DefaultValue;
                return type == typeof(string) ? "" : type.IsValueType ? Activator.CreateInstance(type) : type == typeof(object) ? ExcelMissing.Value : Missing.Value;
            }
            arg = ToExcelDnaValue(arg);
            if (type == typeof(object))
                return arg;
            if (type == typeof(string))
                return Convert.ToString(arg, System.Globalization.CultureInfo.InvariantCulture);
            if (type == typeof(bool) && arg is string text)
                return bool.Parse(text);
            return Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static object ToExcelDnaValue(object value)
        {
            if (value is int code && code <= ErrorBase + 42 && code >= ErrorBase)
                return (ExcelError)(code - ErrorBase);
            if (value is object[,] array)
            {
                object[,] copy = new object[array.GetLength(0), array.GetLength(1)];
                for (int r = 0; r < copy.GetLength(0); r++)
                    for (int c = 0; c < copy.GetLength(1); c++)
                        copy[r, c] = ToExcelDnaValue(array[r + array.GetLowerBound(0), c + array.GetLowerBound(1)]);
                return copy;
            }
            return value;
        }

        private static object FromResult(object result)
        {
            switch (result)
            {
                case ExcelError error:
                    return ErrorBase + (int)error;
                case null:
                    return 0.0;
                case object[] row:
                    object[,] array = new object[1, row.Length];
                    for (int i = 0; i < row.Length; i++)
                        array[0, i] = FromResult(row[i]);
                    return array;
                case string _:
                case bool _:
                case object[,] _:
                    return result;
                default:
                    return Convert.ToDouble(result, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
