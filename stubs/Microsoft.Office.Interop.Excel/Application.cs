// Stand-in for Excel's Application (Microsoft.Office.Interop.Excel): flags, events, calculation with the add-in's worksheet
// functions (the rest of each formula is evaluated by ClosedXML), and the hooks the console host and the Excel-DNA stand-in use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Imitates Excel's Application object for a host that runs without Excel. It keeps the open
    /// workbooks and raises workbook and sheet events through its On methods while EnableEvents is
    /// set. It resolves A1 references and defined names. It recalculates formulas by calling the
    /// registered add-in functions itself and handing the rest of each formula to ClosedXML. Edits
    /// reach Changed, which finds the dependent formulas through their cached precedent areas and
    /// gives them to Recalc; Recalc gathers them in a pending set, does nothing while nested or in
    /// manual mode, and computes precedents before dependents, in at most ten passes. InputBox, Run
    /// and OnKey get their input from the host through QueueInputBoxAnswer, RegisterMacro and
    /// PressKey, not from a user.
    /// </summary>
    public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_SheetActivateEventHandler(object Sh);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_SheetChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_SheetCalculateEventHandler(object Sh);
    public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);
    public delegate void AppEvents_WorkbookAfterSaveEventHandler(Workbook Wb, bool Success);
    public delegate void AppEvents_WindowActivateEventHandler(Workbook Wb, Window Wn);

    // A formula of one cell, or of a whole array block.
    internal sealed class Fm
    {
        public Worksheet Ws; public int R, C; public string A1; public Area? Block; public bool Bad;
        public List<(Worksheet ws, Area a)> Prec; public int Ver = -1;
        public Area Area => Block ?? new Area(R, C, R, C);
    }

    public class _Application
    {
        internal readonly List<Workbook> Books = new List<Workbook>();
        internal Workbook Active;
        internal int BookNo, NextHwnd = 0x10010, NamesVer;
        readonly Dictionary<string, AddInFunction> fns = new Dictionary<string, AddInFunction>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Func<object>> macros = new Dictionary<string, Func<object>>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> keys = new Dictionary<string, string>();
        readonly Queue<object> answers = new Queue<object>();
        readonly HashSet<Fm> pending = new HashSet<Fm>();
        XlCalculation calculation = XlCalculation.xlCalculationAutomatic;
        int calcDepth;

        internal _Application()
        {
            Workbooks = new Workbooks(this);
            CommandBars = new CommandBars(this);
            fns["ADDRESS"] = AddressFn;
        }

        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        public event AppEvents_SheetActivateEventHandler SheetActivate;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_SheetChangeEventHandler SheetChange;
        public event AppEvents_SheetCalculateEventHandler SheetCalculate;
        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        public event AppEvents_WorkbookAfterSaveEventHandler WorkbookAfterSave;
        public event AppEvents_WindowActivateEventHandler WindowActivate;

        public Workbooks Workbooks { get; }
        public CommandBars CommandBars { get; }
        public LanguageSettings LanguageSettings { get; } = new LanguageSettings();
        /// <summary>
        /// Always "16.0" in this stub, whereas Excel reports the version of the running
        /// installation.
        /// </summary>
        public string Version => "16.0";
        public int Hwnd { get; set; } = 0x10000;
        public bool ScreenUpdating { get; set; } = true;
        public XlMousePointer Cursor { get; set; } = XlMousePointer.xlDefault;
        public bool Interactive { get; set; } = true;
        public string Caption { get; set; } = "Excel";
        // The stand-in plays an English (United States) Excel.
        public Indexer<object> International => new Indexer<object>(a => (XlApplicationInternational)Convert.ToInt32(a[0]) == XlApplicationInternational.xlListSeparator ? "," : ".");
        public bool EnableEvents { get; set; } = true;
        public bool DisplayAlerts { get; set; } = true;
        public XlReferenceStyle ReferenceStyle { get; set; } = XlReferenceStyle.xlA1;

        public XlCalculation Calculation
        {
            get => calculation;
            set { calculation = value; if (value != XlCalculation.xlCalculationManual) Recalc(pending, false); }
        }

        public Workbook ActiveWorkbook => Active;
        public object ActiveSheet => Active?.ActiveSheet;
        public Window ActiveWindow => Active?.Win;
        public Range ActiveCell => (ActiveSheet as Worksheet)?.Act;
        public object Selection => (ActiveSheet as Worksheet)?.Sel;
        public Sheets Worksheets => Active?.Worksheets;
        // The stand-in keeps no chart sheets, so the sheets are the worksheets.
        public Sheets Sheets => Active?.Worksheets;
        public Names Names => Active?.Names;
        public Indexer<Range> Range => new Indexer<Range>(a => get_Range(a[0], a[1]));

        public Range get_Range(object Cell1, object Cell2 = null) =>
            (ActiveSheet as Worksheet ?? throw new COMException("No active worksheet.")).get_Range(Cell1, Cell2);

        /// <summary>
        /// In this stub, ranges on different sheets give null. Excel raises a run-time error for
        /// them and returns Nothing only when same-sheet ranges do not overlap.
        /// </summary>
        public Range Intersect(Range Arg1, Range Arg2, params object[] Args)
        {
            Range res = Arg1;
            foreach (var r in new[] { Arg2 }.Concat(Args.OfType<Range>()))
            {
                if (res == null || r == null || r.Ws != res.Ws) return null;
                var l = new List<Area>();
                foreach (var a in res.A) foreach (var b in r.A)
                    if (a.Overlaps(b)) l.Add(new Area(Math.Max(a.R1, b.R1), Math.Max(a.C1, b.C1), Math.Min(a.R2, b.R2), Math.Min(a.C2, b.C2)));
                res = l.Count == 0 ? null : new Range(r.Ws, l.ToArray());
            }
            return res;
        }

        public Range Union(Range Arg1, Range Arg2, params object[] Args)
        {
            var all = new[] { Arg1, Arg2 }.Concat(Args.OfType<Range>()).ToList();
            if (all.Any(r => r.Ws != Arg1.Ws)) throw new COMException("Method 'Union' of object '_Application' failed");
            var l = all.SelectMany(r => r.A).ToList();
            for (bool merged = true; merged;)
            {
                merged = false;
                for (int i = 0; i < l.Count && !merged; i++)
                    for (int j = 0; j < l.Count && !merged; j++)
                    {
                        Area a = l[i], b = l[j];
                        if (i == j) continue;
                        if (b.Within(a)) { l.RemoveAt(j); merged = true; }
                        else if (a.C1 == b.C1 && a.C2 == b.C2 && a.R2 + 1 == b.R1 || a.R1 == b.R1 && a.R2 == b.R2 && a.C2 + 1 == b.C1)
                        { l[i] = new Area(a.R1, a.C1, b.R2, b.C2); l.RemoveAt(j); merged = true; }
                    }
            }
            return new Range(Arg1.Ws, l.ToArray());
        }

        /// <summary>
        /// Calculate recomputes every formula of every open workbook here, just as CalculateFull
        /// does, whereas Excel's Calculate computes only the cells it has marked as needing it.
        /// </summary>
        public void Calculate() => Recalc(AllF(), true);
        public void CalculateFull() => Recalc(AllF(), true);

        public object Evaluate(object Name) => EvaluateText(Convert.ToString(Name), ActiveSheet as Worksheet ?? throw new COMException("No active worksheet."));

        // XLM evaluation: references are R1C1 (relative to the active cell); "[Book]" picks the workbook; "Book!name" reads a workbook name.
        public object ExecuteExcel4Macro(string String)
        {
            var m = Regex.Match(String, @"\[([^\]]+)\]");
            var wb = m.Success ? Book(m.Groups[1].Value) ?? throw new COMException("Workbook not open: " + m.Groups[1].Value) : Active;
            var ws = wb.ActiveSheet as Worksheet ?? wb.List[0];
            var at = ActiveCell ?? ws.Cell(1, 1);
            var f = Xl.Convert(String.Trim().TrimStart('='), true, false, at.Row, at.Column);
            if (m.Success) f = f.Replace("[" + m.Groups[1].Value + "]", "");
            var named = Regex.Match(f, @"^'?([^'!]+)'?!([\p{L}_\\][\p{L}\d_.\\]*)$");
            if (named.Success && !wb.List.Any(s => s.Name.Equals(named.Groups[1].Value, StringComparison.OrdinalIgnoreCase)) && Book(named.Groups[1].Value) is Workbook nb)
            {
                wb = nb; ws = nb.List[0]; f = named.Groups[2].Value;
            }
            var v = EvaluateText(f, ws);
            return v is Range r ? r.Cell(r.Row, r.Column).Value2 : v;
        }

        public object ConvertFormula(object Formula, XlReferenceStyle FromReferenceStyle, object ToReferenceStyle = null, object ToAbsolute = null, object RelativeTo = null)
        {
            var to = Xl.Missing(ToReferenceStyle) ? FromReferenceStyle : (XlReferenceStyle)Convert.ToInt32(ToReferenceStyle);
            var at = RelativeTo as Range ?? ActiveCell;
            return Xl.Convert(Convert.ToString(Formula), FromReferenceStyle == XlReferenceStyle.xlR1C1, to == XlReferenceStyle.xlR1C1,
                at?.Row ?? 1, at?.Column ?? 1, Xl.Missing(ToAbsolute) ? 0 : Convert.ToInt32(ToAbsolute));
        }

        /// <summary>
        /// No dialog is shown. Each call takes the next answer queued by QueueInputBoxAnswer, and
        /// returns false, as a cancelled box does in Excel, once none is left. Only Type 8 turns a
        /// text answer into a Range; any other Type returns the queued object unchecked, where
        /// Excel would validate the entry.
        /// </summary>
        public object InputBox(string Prompt, object Title = null, object Default = null, object Left = null, object Top = null, object HelpFile = null, object HelpContextID = null, object Type = null)
        {
            if (answers.Count == 0) return false;
            var a = answers.Dequeue();
            return !Xl.Missing(Type) && Convert.ToInt32(Type) == 8 && a is string s ? Ref(s, ActiveSheet as Worksheet) ?? throw new COMException("Not a reference: " + s) : a;
        }

        /// <summary>
        /// An empty or omitted Procedure removes the mapping here, so PressKey then reports the key
        /// as unhandled. In Excel an empty string makes the key do nothing, and only an omitted
        /// Procedure restores the key's normal action.
        /// </summary>
        public void OnKey(string Key, object Procedure = null)
        {
            if (Procedure is string p && p.Length > 0) keys[Key] = p; else keys.Remove(Key);
        }

        /// <summary>
        /// Args are ignored and any prefix up to the last '!' is dropped, so only macros registered
        /// by name through RegisterMacro can run. Excel passes the arguments on to the macro.
        /// </summary>
        public object Run(object Macro, params object[] Args)
        {
            var name = Convert.ToString(Macro);
            name = name.Substring(name.LastIndexOf('!') + 1);
            if (!macros.TryGetValue(name, out var a)) throw new COMException("Cannot run the macro '" + name + "'.");
            return a();
        }

        // ---- host side ----
        public void RegisterAddInFunction(string excelName, AddInFunction fn) => fns[excelName] = fn;
        public Range Caller { get; private set; }
        public void RegisterMacro(string name, Func<object> action) => macros[name] = action;
        public void QueueInputBoxAnswer(object answer) => answers.Enqueue(answer);

        public bool PressKey(string key)
        {
            if (!keys.TryGetValue(key, out var p)) return false;
            Run(p);
            return true;
        }

        // ---- events ----
        internal void OnSelect(Worksheet ws, Range r) { if (EnableEvents) SheetSelectionChange?.Invoke(ws, r); }
        internal void OnSheetActivate(Worksheet ws) { if (EnableEvents) SheetActivate?.Invoke(ws); }
        internal void OnActivate(Workbook wb)
        {
            if (!EnableEvents) return;
            WorkbookActivate?.Invoke(wb);
            WindowActivate?.Invoke(wb, wb.Win);
        }
        internal bool OnBeforeClose(Workbook wb) { bool c = false; if (EnableEvents) WorkbookBeforeClose?.Invoke(wb, ref c); return c; }
        internal bool OnBeforeSave(Workbook wb, bool ui) { bool c = false; if (EnableEvents) WorkbookBeforeSave?.Invoke(wb, ui, ref c); return c; }
        /// <summary>
        /// Success is always passed as true in this stub, whereas Excel reports whether the save
        /// actually worked.
        /// </summary>
        internal void OnAfterSave(Workbook wb) { if (EnableEvents) WorkbookAfterSave?.Invoke(wb, true); }

        // ---- references ----
        internal Workbook Book(string name) => Books.FirstOrDefault(b => b.Name.Equals(name, StringComparison.OrdinalIgnoreCase)
            || Path.GetFileNameWithoutExtension(b.Name).Equals(name, StringComparison.OrdinalIgnoreCase) || b.FullName.Equals(name, StringComparison.OrdinalIgnoreCase));

        internal Worksheet SheetOf(Group sh, Worksheet ctx)
        {
            if (!sh.Success) return ctx;
            var s = sh.Value.Substring(0, sh.Value.Length - 1);
            if (s.StartsWith("'")) s = s.Substring(1, s.Length - 2).Replace("''", "'");
            var wb = ctx?.Wb ?? Active;
            int i = s.IndexOf(']');
            if (s.StartsWith("[") && i > 0) { wb = Book(s.Substring(1, i - 1)); s = s.Substring(i + 1); }
            return wb?.List.FirstOrDefault(w => w.Name.Equals(s, StringComparison.OrdinalIgnoreCase));
        }

        internal XlName FindName(string name, Worksheet ws) =>
            ws.Wb.NameList().OrderBy(n => n.Scope == ws ? 0 : 1).FirstOrDefault(n => (n.Scope == ws || n.Scope == null) && n.Short.Equals(name, StringComparison.OrdinalIgnoreCase));

        // The range a reference text names (A1 style, sheet and [book] prefixes, defined names, comma-separated areas); null if it is no reference.
        internal Range Ref(string text, Worksheet ctx)
        {
            text = text.Trim();
            if (text.StartsWith("=")) text = text.Substring(1).Trim();
            Range res = null;
            foreach (var p in Xl.SplitTop(text))
            {
                var part = p.Trim();
                var m = Xl.A1.Match(part);
                if (!m.Success || m.Index != 0 || m.Length != part.Length) return null;
                var ws = SheetOf(m.Groups["sh"], ctx);
                if (ws == null) return null;
                Range r = m.Groups["a"].Success ? new Range(ws, Xl.ParseArea(m.Groups["a"].Value).Value)
                    : m.Groups["id"].Success ? FindName(m.Groups["id"].Value, ws)?.Target() : null;
                if (r == null || res != null && r.Ws != res.Ws) return null;
                res = res == null ? r : new Range(r.Ws, res.A.Concat(r.A).ToArray());
            }
            return res;
        }

        // ---- calculation ----
        IEnumerable<Fm> AllF() => Books.SelectMany(b => b.List).SelectMany(s => s.F.Values).Distinct();

        List<(Worksheet ws, Area a)> Prec(Fm f)
        {
            if (f.Prec != null && f.Ver == NamesVer) return f.Prec;
            var l = new List<(Worksheet, Area)>();
            foreach (Match m in Xl.A1.Matches(f.A1))
            {
                var ws = SheetOf(m.Groups["sh"], f.Ws);
                if (ws == null) continue;
                if (m.Groups["a"].Success) l.Add((ws, Xl.ParseArea(m.Groups["a"].Value).Value));
                else if (m.Groups["id"].Success && FindName(m.Groups["id"].Value, ws)?.Target() is Range r) l.AddRange(r.A.Select(a => (r.Ws, a)));
            }
            f.Prec = l;
            f.Ver = NamesVer;
            return l;
        }

        // The formulas depending, directly or not, on the given areas.
        internal HashSet<Fm> Dependents(Worksheet ws, IEnumerable<Area> areas, IEnumerable<Fm> seed)
        {
            var dirty = new HashSet<Fm>(seed);
            var q = new Queue<(Worksheet, Area)>(areas.Select(a => (ws, a)));
            var all = AllF().ToList();
            while (q.Count > 0)
            {
                var (w, a) = q.Dequeue();
                foreach (var f in all)
                    if (!dirty.Contains(f) && Prec(f).Any(p => p.ws == w && p.a.Overlaps(a))) { dirty.Add(f); q.Enqueue((f.Ws, f.Area)); }
            }
            return dirty;
        }

        internal void Changed(Worksheet ws, Area[] areas, List<Fm> added)
        {
            ws.Wb.Saved = false;
            Recalc(Dependents(ws, areas, added), false);
            if (EnableEvents) SheetChange?.Invoke(ws, new Range(ws, areas));
        }

        internal void Recalc(IEnumerable<Fm> set, bool force)
        {
            pending.UnionWith(set.ToList());
            if (calcDepth > 0 || !force && calculation == XlCalculation.xlCalculationManual) return;
            var sheets = new List<Worksheet>();
            calcDepth++;
            try
            {
                for (int pass = 0; pending.Count > 0 && pass < 10; pass++)
                {
                    var todo = new HashSet<Fm>(pending);
                    var done = new HashSet<Fm>();
                    pending.Clear();
                    foreach (var f in todo) Visit(f, todo, done, sheets);
                }
            }
            finally { calcDepth--; }
            if (EnableEvents) foreach (var ws in sheets) SheetCalculate?.Invoke(ws);
        }

        void Visit(Fm f, HashSet<Fm> todo, HashSet<Fm> done, List<Worksheet> sheets)
        {
            if (!done.Add(f)) return;
            foreach (var (ws, a) in Prec(f))
                foreach (var g in ws.F.Values.Where(g => todo.Contains(g) && g.Area.Overlaps(a)).ToList()) Visit(g, todo, done, sheets);
            if (!f.Ws.F.TryGetValue((f.R, f.C), out var cur) || cur != f) return;
            var prev = Caller;
            Caller = new Range(f.Ws, f.Area);
            object v;
            try { v = Eval(f.A1, f.Ws, f.R, f.C, f.Block != null); f.Bad = false; }
            catch (Exception) { v = Xl.ErrName; f.Bad = true; }
            finally { Caller = prev; }
            var b = f.Area;
            for (int r = b.R1; r <= b.R2; r++)
                for (int c = b.C1; c <= b.C2; c++) f.Ws.X.Cell(r, c).Value = Xl.ToX(Pick(v, r - b.R1, c - b.C1));
            if (!sheets.Contains(f.Ws)) sheets.Add(f.Ws);
        }

        // Element (i, j) of a result: a scalar fills every cell, a single row or column repeats, outside the array is #N/A.
        internal static object Pick(object v, int i, int j)
        {
            if (v is Range rg) v = rg.Value2;
            if (!(v is Array a)) return v;
            if (a.Length == 0) return Xl.ErrNA;
            if (a.Rank == 1) return j < a.Length ? a.GetValue(a.GetLowerBound(0) + j) : Xl.ErrNA;
            int rows = a.GetLength(0), cols = a.GetLength(1);
            if (rows == 1) i = 0;
            if (cols == 1) j = 0;
            return i < rows && j < cols ? a.GetValue(a.GetLowerBound(0) + i, a.GetLowerBound(1) + j) : Xl.ErrNA;
        }

        internal object EvaluateText(string s, Worksheet ctx)
        {
            s = s.Trim();
            if (s.StartsWith("=")) s = s.Substring(1);
            var rg = Ref(s, ctx);
            if (rg != null) return rg;
            try
            {
                var v = Eval(s, ctx, 1, 1, true);
                if (!(v is Array a) || a.Rank == 2 && a.GetLowerBound(0) == 1) return v;
                int rows = a.Rank == 1 ? 1 : a.GetLength(0), cols = a.Rank == 1 ? a.Length : a.GetLength(1);
                var res = (object[,])Array.CreateInstance(typeof(object), new[] { rows, cols }, new[] { 1, 1 });
                for (int i = 0; i < rows; i++) for (int j = 0; j < cols; j++) res[i + 1, j + 1] = Pick(a, i, j);
                return res;
            }
            catch (Exception) { return Xl.ErrName; }
        }

        // Evaluates a formula: the add-in's functions are called here (innermost first) and their results written back into the
        // text as literals; ClosedXML evaluates what is left. When the whole formula is one add-in call, its result is returned as is.
        // In an array evaluation an add-in's array result is lifted as Excel lifts it into scalar functions: the formula is
        // evaluated once per element (so a function that takes the whole array, such as SUM, also sees one element at a time).
        internal object Eval(string f, Worksheet ctx, int r, int c, bool array)
        {
            var lifted = array ? new List<Array>() : null;
            var s = Subst(f.Trim(), ctx, r, c, out var raw, lifted);
            if (s == null) return raw;
            if (!array) return Xl.FromX(ctx.X.Evaluate(s, Xl.Col(c) + r));
            if (lifted.Count == 0) return Any(s, ctx, r, c);
            var res = new object[lifted.Max(a => a.Rank == 1 ? 1 : a.GetLength(0)), lifted.Max(a => a.Rank == 1 ? a.Length : a.GetLength(1))];
            for (int i = 0; i < res.GetLength(0); i++)
                for (int j = 0; j < res.GetLength(1); j++)
                    res[i, j] = Pick(Any(Regex.Replace(s, "\u0001(\\d+)\u0001", m => Xl.Lit(Pick(lifted[int.Parse(m.Groups[1].Value)], i, j))), ctx, r, c), i, j);
            return res;
        }

        AddInFunction Fn(string name)
        {
            if (name.StartsWith("_xll.", StringComparison.OrdinalIgnoreCase)) name = name.Substring(5);
            return fns.TryGetValue(name, out var fn) ? fn : null;
        }

        string Subst(string f, Worksheet ctx, int r, int c, out object raw, List<Array> lifted = null)
        {
            raw = null;
            for (int i = 0; ;)
            {
                var m = Xl.A1.Match(f, i);
                if (!m.Success) return f;
                i = m.Index + m.Length;
                Group id = m.Groups["id"], sh = m.Groups["sh"];
                string lit = null;
                int end = i;
                if (id.Success && !sh.Success && i < f.Length && f[i] == '(' && Fn(id.Value) is AddInFunction fn)
                {
                    end = Xl.Close(f, i) + 1;
                    var inner = f.Substring(i + 1, end - i - 2);
                    var args = inner.Trim().Length == 0 ? new object[0] : Xl.SplitTop(inner).Select(a => Arg(a, ctx, r, c)).ToArray();
                    object res;
                    try { res = fn(args); }
                    catch (Exception) { res = Xl.ErrValue; }
                    if (res is Range rr && (rr.Ws.Wb != ctx.Wb || m.Index == 0 && end == f.Length)) res = rr.Value2;
                    if (m.Index == 0 && end == f.Length) { raw = res; return null; }
                    if (lifted != null && res is Array la && la.Length > 1) { lit = "\u0001" + lifted.Count + "\u0001"; lifted.Add(la); }
                    else lit = Xl.Lit(res);
                }
                else if (sh.Value.Contains("[") && SheetOf(sh, ctx) is Worksheet ws)
                    lit = ws.Wb != ctx.Wb ? Xl.Lit(m.Groups["a"].Success ? new Range(ws, Xl.ParseArea(m.Groups["a"].Value).Value).Value2 : EvaluateText(id.Value, ws))
                        : Regex.Replace(sh.Value, @"\[[^\]]*\]", "") + m.Value.Substring(sh.Length);
                if (lit != null)
                {
                    f = f.Substring(0, m.Index) + lit + f.Substring(end);
                    i = m.Index + lit.Length;
                }
            }
        }

        object Arg(string a, Worksheet ctx, int r, int c)
        {
            a = a.Trim();
            if (a.Length == 0) return System.Reflection.Missing.Value;
            var rg = Ref(a, ctx);
            if (rg != null) return rg;
            var s = Subst(a, ctx, r, c, out var raw);
            return s == null ? raw : Any(s, ctx, r, c);
        }

        // A value, or an array of values (0-based object[,]) when the expression gives more than one.
        object Any(string s, Worksheet ctx, int r, int c)
        {
            var at = Xl.Col(c) + r;
            XLCellValue V(string e) => ctx.X.Evaluate(e, at);
            XLCellValue rows = V("ROWS((" + s + "))"), cols = V("COLUMNS((" + s + "))");
            if (!rows.IsNumber || !cols.IsNumber || rows.GetNumber() * cols.GetNumber() <= 1) return Xl.FromX(V(s));
            var res = new object[(int)rows.GetNumber(), (int)cols.GetNumber()];
            for (int i = 0; i < res.GetLength(0); i++)
                for (int j = 0; j < res.GetLength(1); j++) res[i, j] = Xl.FromX(V("INDEX((" + s + ")," + (i + 1) + "," + (j + 1) + ")"));
            return res;
        }

        // ADDRESS(row, column, [abs_num], [a1], [sheet]): not in ClosedXML's function set.
        object AddressFn(object[] a)
        {
            double N(int i, double d) => a.Length > i && !Xl.Missing(a[i]) ? Convert.ToDouble(a[i] is Range g ? g.Value2 : a[i], Xl.Inv) : d;
            int abs = (int)N(2, 1);
            bool a1 = a.Length <= 3 || Xl.Missing(a[3]) || Xl.Truthy(a[3] is Range g3 ? g3.Value2 : a[3], true);
            var area = new Area((int)N(0, 0), (int)N(1, 0), (int)N(0, 0), (int)N(1, 0));
            var s = Xl.Convert(Xl.Address(area, true, true, false), false, !a1, 1, 1, abs);
            return a.Length > 4 && !Xl.Missing(a[4]) ? Xl.Quote(Convert.ToString(a[4] is Range g4 ? g4.Value2 : a[4])) + "!" + s : s;
        }
    }

    public class Application : _Application
    {
        public Application() { }
    }

    // An indexed property of Excel (Range[...], Offset[...], Address[...]) as C# callers write it; read without brackets it gives its default.
    public sealed class Indexer<T>
    {
        readonly Func<object[], T> get;
        internal Indexer(Func<object[], T> get) { this.get = get; }
        public T this[object a = null, object b = null, object c = null, object d = null, object e = null] => get(new[] { a, b, c, d, e });
        public override string ToString() => Convert.ToString(get(new object[5]));
        public static implicit operator T(Indexer<T> i) => i.get(new object[5]);
    }
}
