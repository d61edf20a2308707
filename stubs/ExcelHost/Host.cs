// Stand-in for Excel with Excel-DNA loaded: loads the add-in as Excel-DNA does and runs typed commands on Excel's main thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    public sealed class Host
    {
        private readonly TextWriter output;
        private readonly List<IExcelAddIn> addIns = new List<IExcelAddIn>();
        private bool closed;
        // Mono raises Application.Idle on every thread that runs a message loop.
        private readonly Thread mainThread = Thread.CurrentThread;

        public Host(TextWriter output)
        {
            this.output = output;
            MainWindow = new Form { Text = "Excel", ShowInTaskbar = false, Opacity = 0, Size = new System.Drawing.Size(1, 1) };
            MainWindow.CreateControl();
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            ExcelAsyncUtil.MacroContext = SynchronizationContext.Current;
            Excel = new Excel.Application();
            Excel.Hwnd = MainWindow.Handle.ToInt32();
            ExcelDnaUtil.Application = Excel;
        }

        public Form MainWindow { get; }

        public Excel.Application Excel { get; }

        public List<Ribbon> Ribbons { get; } = new List<Ribbon>();

        /// <summary>
        /// Loads the add-in as Excel-DNA does: registers its functions and commands, calls AutoOpen, then loads its ribbons.
        /// </summary>
        public void Load(Assembly addIn)
        {
            Type[] types = addIn.GetExportedTypes();
            // Only methods marked ExcelFunction or ExcelCommand are registered, whereas Excel-DNA
            // by default, without ExplicitExports, also registers the other public static methods
            // of the add-in's exported types.
            List<MethodInfo> methods = types.SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .Where(m => m.GetCustomAttribute<ExcelFunctionAttribute>() != null || m.GetCustomAttribute<ExcelCommandAttribute>() != null).ToList();
            ExcelIntegration.RegisterMethods(methods);
            foreach (Type type in types.Where(t => typeof(IExcelAddIn).IsAssignableFrom(t) && !t.IsAbstract))
            {
                IExcelAddIn instance = (IExcelAddIn)Activator.CreateInstance(type);
                addIns.Add(instance);
                instance.AutoOpen();
            }
            foreach (Type type in types.Where(t => typeof(ExcelRibbon).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
            {
                Ribbon ribbon = Ribbon.Load((ExcelRibbon)Activator.CreateInstance(type));
                if (ribbon != null)
                    Ribbons.Add(ribbon);
            }
            Write("loaded " + addIn.GetName().Name + " " + addIn.GetName().Version);
        }

        /// <summary>
        /// Runs a command on Excel's main thread and returns when it is done, or when a dialog it opened waits for the user
        /// (not the licence dialog, which the add-in shows from a thread of its own).
        /// </summary>
        public void Run(string line)
        {
            // As Excel, the host takes no command while a queued macro runs (the macro's DoEvents would run it halfway).
            for (int i = 0; i < 1000 && ExcelAsyncUtil.Busy; i++)
                Thread.Sleep(10);
            ManualResetEvent done = new ManualResetEvent(false);
            ManualResetEvent waiting = new ManualResetEvent(false);
            List<Form> before = null;
            EventHandler idle = (sender, e) =>
            {
                if (Thread.CurrentThread == mainThread && Application.OpenForms.Cast<Form>().Any(form => form.Modal && !form.InvokeRequired && !before.Contains(form)))
                    waiting.Set();
            };
            MainWindow.BeginInvoke((Action)(() =>
            {
                before = Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList();
                Application.Idle += idle;
                try
                {
                    Execute(line);
                }
                finally
                {
                    Application.Idle -= idle;
                    done.Set();
                }
            }));
            WaitHandle.WaitAny(new WaitHandle[] { done, waiting });
        }

        public void Execute(string line)
        {
            string[] parts = line.Split(new[] { ' ' }, 2);
            string argument = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                switch (parts[0])
                {
                    case "new":
                        Excel.Workbooks.Add();
                        Write("workbook " + Excel.ActiveWorkbook.Name);
                        break;
                    case "open":
                        Excel.Workbooks.Open(Path.GetFullPath(argument));
                        Write("workbook " + Excel.ActiveWorkbook.Name);
                        break;
                    case "save":
                        Excel.ActiveWorkbook.SaveAs(Path.GetFullPath(argument));
                        Write("saved " + argument);
                        break;
                    case "sheet":
                        Sheet(argument);
                        break;
                    case "set":
                        Set(argument);
                        break;
                    case "select":
                        if (argument.Length == 0)
                        {
                            Write("selection " + (Excel.Selection is Excel.Range selection ? selection.get_Address(false, false) : Excel.Selection is Excel.TextBox box ? "shape " + box.ShapeRange[1].Name : Excel.Selection is Excel.ShapeRange shapes ? "shapes " + string.Join(",", Enumerable.Range(1, shapes.Count).Select(i => shapes[i].Name)) : "none")
                                + " on " + ((Excel.Worksheet)Excel.ActiveSheet).Name + ", active cell " + Excel.ActiveCell.get_Address(false, false));
                            break;
                        }
                        Excel.get_Range(argument).Select();
                        Write("selected " + argument);
                        break;
                    case "get":
                        Get(argument);
                        break;
                    case "calc":
                        Excel.Calculate();
                        Write("calculated");
                        break;
                    case "ribbon":
                        foreach (Ribbon ribbon in Ribbons)
                            ribbon.List(Write);
                        break;
                    case "press":
                        Press(argument);
                        break;
                    case "menu":
                        foreach (Ribbon ribbon in Ribbons)
                            ribbon.Menu(argument, Write);
                        break;
                    case "key":
                        Write(Excel.PressKey(argument) ? "key " + argument : "no macro bound to " + argument);
                        break;
                    case "macro":
                        Write(argument + " returned " + Format(Excel.Run(argument)));
                        break;
                    case "answer":
                        Excel.QueueInputBoxAnswer(argument);
                        break;
                    case "shapes":
                        Shapes();
                        break;
                    case "forms":
                        Forms.List(Write);
                        break;
                    case "click":
                    case "settext":
                    case "check":
                    case "choose":
                    case "close":
                    case "screenshot":
                        Forms.Act(parts[0], argument, Write);
                        break;
                    case "word":
                        Word(argument);
                        break;
                    case "wordsave":
                        (Microsoft.Office.Interop.Word.Application.Running ?? throw new InvalidOperationException("Word is not running")).ActiveDocument.SaveAs2(Path.GetFullPath(argument));
                        Write("saved " + argument);
                        break;
                    case "quit":
                        Quit();
                        break;
                    default:
                        Write("unknown command: " + parts[0]);
                        break;
                }
            }
            catch (Exception ex)
            {
                Write("error: " + (ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex).Message);
            }
        }

        private void Sheet(string name)
        {
            Excel.Worksheet sheet = Excel.ActiveWorkbook.Worksheets.Cast<Excel.Worksheet>().FirstOrDefault(s => s.Name == name);
            if (sheet == null)
            {
                sheet = (Excel.Worksheet)Excel.ActiveWorkbook.Worksheets.Add();
                sheet.Name = name;
            }
            sheet.Activate();
            Write("sheet " + name);
        }

        private void Set(string argument)
        {
            string[] parts = argument.Split(new[] { ' ' }, 2);
            Excel.Range range = Excel.get_Range(parts[0]);
            string text = parts.Length > 1 ? parts[1] : "";
            // Only a formula or a number in invariant format becomes something other than text,
            // whereas Excel, on typing, also reads TRUE/FALSE, dates, times and percentages, and
            // numbers in the user's own locale.
            if (text.StartsWith("="))
                range.Formula = text;
            else if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                range.Value2 = number;
            else
                range.Value2 = text;
            Write("set " + parts[0]);
        }

        private void Get(string address)
        {
            foreach (Excel.Range cell in Excel.get_Range(address).Cells)
            {
                StringBuilder line = new StringBuilder(cell.get_Address(false, false)).Append(": ");
                if ((bool)cell.HasFormula)
                    line.Append("formula=").Append(cell.Formula).Append(' ');
                line.Append("value=").Append(Format(cell.Value2)).Append(" text='").Append(cell.Text).Append("' format='").Append(cell.NumberFormat).Append('\'');
                string scripts = Scripts(cell);
                if (scripts != null)
                    line.Append(" scripts='").Append(scripts).Append('\'');
                Write(line.ToString());
            }
        }

        /// <summary>
        /// The cell's text with subscript characters as _{..} and superscript ones as ^{..}; null without any.
        /// </summary>
        private static string Scripts(Excel.Range cell)
        {
            if (cell.Value2 is string == false)
                return null;
            StringBuilder text = new StringBuilder();
            string open = null;
            bool any = false;
            int count = cell.Characters.Count;
            for (int i = 1; i <= count; i++)
            {
                Excel.Characters character = cell.Characters[i, 1];
                string mark = (bool)character.Font.Subscript ? "_" : (bool)character.Font.Superscript ? "^" : null;
                if (mark != open)
                {
                    if (open != null)
                        text.Append('}');
                    if (mark != null)
                        text.Append(mark).Append('{');
                    open = mark;
                    any |= mark != null;
                }
                text.Append(character.Text);
            }
            if (open != null)
                text.Append('}');
            return any ? text.ToString() : null;
        }

        private void Press(string argument)
        {
            string[] parts = argument.Split(' ');
            bool? pressed = parts.Length > 1 ? bool.Parse(parts[1]) : (bool?)null;
            foreach (Ribbon ribbon in Ribbons)
            {
                string result = ribbon.Press(parts[0], pressed);
                if (result != null)
                {
                    Write(result);
                    return;
                }
            }
            Write("no control " + parts[0]);
        }

        /// <summary>
        /// word: what the open Word documents hold; word new: the user makes a new document in the running Word.
        /// </summary>
        private void Word(string argument)
        {
            if (argument != "new")
                Write(Microsoft.Office.Interop.Word.Application.DescribeAll().TrimEnd());
            else if (Microsoft.Office.Interop.Word.Application.Running == null)
                Write("Word is not running");
            else
                Write("document " + Microsoft.Office.Interop.Word.Application.Running.Documents.Add().Name);
        }

        private void Shapes()
        {
            foreach (Excel.Worksheet sheet in Excel.ActiveWorkbook.Worksheets)
            {
                foreach (Excel.Shape shape in sheet.Shapes)
                    Write($"{sheet.Name}!{shape.Name} at {shape.TopLeftCell.get_Address(false, false)} alt='{shape.AlternativeText}' text='{shape.Text}'");
            }
        }

        /// <summary>
        /// Excel closes: its COM add-ins hear of the shutdown and the add-in is closed.
        /// </summary>
        public void Close()
        {
            if (closed)
                return;
            closed = true;
            Array custom = new object[0];
            // Each loaded COM add-in hears only OnBeginShutdown, whereas Excel also calls
            // OnDisconnection on its COM add-ins when it closes.
            foreach (ExcelComAddIn comAddIn in ExcelComAddInHelper.LoadedAddIns.ToList())
                comAddIn.OnBeginShutdown(ref custom);
            // Excel-DNA calls AutoClose when the add-in is removed through the Add-ins dialog, not
            // when Excel shuts down, but this host calls it here at shutdown.
            foreach (IExcelAddIn addIn in addIns)
                addIn.AutoClose();
            Write("closed");
        }

        private void Quit()
        {
            Close();
            output.Flush();
            Environment.Exit(0);
        }

        internal static string Format(object value)
        {
            switch (value)
            {
                case null:
                    return "(empty)";
                case double number:
                    return number.ToString(CultureInfo.InvariantCulture);
                case object[,] array:
                    return "{" + string.Join(";", Enumerable.Range(0, array.GetLength(0)).Select(r => string.Join(",", Enumerable.Range(0, array.GetLength(1)).Select(c => Format(array.GetValue(r + array.GetLowerBound(0), c + array.GetLowerBound(1))))))) + "}";
                default:
                    return value.ToString();
            }
        }

        public void Write(string line)
        {
            lock (output)
            {
                output.WriteLine(line);
                output.Flush();
            }
        }
    }
}
