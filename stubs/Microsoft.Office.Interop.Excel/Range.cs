// Stand-in for Excel's Range, Areas, Characters and Font (Microsoft.Office.Interop.Excel), kept on ClosedXML's cells;
// per-character sub/superscript is ClosedXML rich text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class Range : IEnumerable
    {
        internal readonly Worksheet Ws;
        internal readonly Area[] A;
        readonly int kind; // 0 cells, 1 rows, 2 columns

        internal Range(Worksheet ws, Area a, int kind = 0) : this(ws, new[] { a }, kind) { }
        internal Range(Worksheet ws, Area[] a, int kind = 0) { Ws = ws; A = a; this.kind = kind; }

        Area F => A[0];
        _Application App => Ws.Wb.App;
        IXLCell X(int r, int c) => Ws.X.Cell(r, c);
        internal Range Cell(int r, int c) => Ws.Cell(r, c);
        bool Single => A.Length == 1 && F.Cells == 1;

        // The cells of every area; a huge area is cut to the sheet's used cells.
        internal IEnumerable<(int r, int c)> Each()
        {
            foreach (var a0 in A)
            {
                var a = a0;
                if (a.Cells > 1000000)
                {
                    var u = Ws.Used();
                    if (!u.Overlaps(a)) continue;
                    a = new Area(Math.Max(a.R1, u.R1), Math.Max(a.C1, u.C1), Math.Min(a.R2, u.R2), Math.Min(a.C2, u.C2));
                }
                for (int r = a.R1; r <= a.R2; r++) for (int c = a.C1; c <= a.C2; c++) yield return (r, c);
            }
        }

        // The sheet-qualified absolute address ("'[Book]Sheet'!$A$1" when it lies in another workbook than ctx).
        internal string Ref(Workbook ctx = null)
        {
            var sheet = ctx != null && ctx != Ws.Wb ? "'[" + Ws.Wb.Name.Replace("'", "''") + "]" + Ws.Name.Replace("'", "''") + "'" : Xl.Quote(Ws.Name);
            return sheet + "!" + string.Join(",", A.Select(a => Xl.Address(a, true, true, false)));
        }

        object Each2D(Func<int, int, object> f)
        {
            if (Single) return f(F.R1, F.C1);
            var res = (object[,])Array.CreateInstance(typeof(object), new[] { F.Rows, F.Cols }, new[] { 1, 1 });
            for (int i = 0; i < F.Rows; i++) for (int j = 0; j < F.Cols; j++) res[i + 1, j + 1] = f(F.R1 + i, F.C1 + j);
            return res;
        }

        object Same(Func<int, int, object> f)
        {
            object first = null;
            bool any = false;
            foreach (var (r, c) in Each())
            {
                var v = f(r, c);
                if (!any) { first = v; any = true; }
                else if (!Equals(v, first)) return null;
            }
            return first;
        }

        public Application Application => (Application)App;
        public Worksheet Worksheet => Ws;
        public int Row => F.R1;
        public int Column => F.C1;
        /// <summary>
        /// Count is capped at int.MaxValue here, while Excel raises an overflow error when the
        /// count does not fit; CountLarge gives the full number in both.
        /// </summary>
        public int Count => (int)Math.Min(int.MaxValue, (long)CountLarge);
        public object CountLarge => kind == 1 ? A.Sum(a => (long)a.Rows) : kind == 2 ? A.Sum(a => (long)a.Cols) : A.Sum(a => a.Cells);
        public Range Cells => new Range(Ws, A);
        public Range Rows => new Range(Ws, A, 1);
        public Range Columns => new Range(Ws, A, 2);
        public Areas Areas => new Areas(this);
        public Range EntireRow => new Range(Ws, A.Select(a => new Area(a.R1, 1, a.R2, Xl.MaxCol)).ToArray(), 1);

        public IEnumerator GetEnumerator()
        {
            if (kind == 0) return Each().Select(p => Cell(p.r, p.c)).ToList().GetEnumerator();
            return A.SelectMany(a => kind == 1
                ? Enumerable.Range(a.R1, a.Rows).Select(r => new Range(Ws, new Area(r, a.C1, r, a.C2), 1))
                : Enumerable.Range(a.C1, a.Cols).Select(c => new Range(Ws, new Area(a.R1, c, a.R2, c), 2))).ToList().GetEnumerator();
        }

        // [i] is the i-th row, column or cell (row by row); [r, c] the cell relative to the top-left one.
        public Range this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                int i = Convert.ToInt32(RowIndex) - 1;
                if (!Xl.Missing(ColumnIndex)) return Cell(F.R1 + i, F.C1 + Convert.ToInt32(ColumnIndex) - 1);
                if (kind == 1) return new Range(Ws, new Area(F.R1 + i, F.C1, F.R1 + i, F.C2), 1);
                if (kind == 2) return new Range(Ws, new Area(F.R1, F.C1 + i, F.R2, F.C1 + i), 2);
                return Cell(F.R1 + i / F.Cols, F.C1 + i % F.Cols);
            }
        }

        public Indexer<Range> Offset => new Indexer<Range>(a => get_Offset(a[0], a[1]));

        public Range get_Offset(object RowOffset = null, object ColumnOffset = null)
        {
            int dr = Xl.Missing(RowOffset) ? 0 : Convert.ToInt32(RowOffset), dc = Xl.Missing(ColumnOffset) ? 0 : Convert.ToInt32(ColumnOffset);
            var l = A.Select(a => new Area(a.R1 + dr, a.C1 + dc, a.R2 + dr, a.C2 + dc)).ToArray();
            if (l.Any(a => a.R1 < 1 || a.C1 < 1 || a.R2 > Xl.MaxRow || a.C2 > Xl.MaxCol)) throw new COMException("Application-defined or object-defined error");
            return new Range(Ws, l, kind);
        }

        public Indexer<string> Address => new Indexer<string>(a => get_Address(a[0], a[1], Xl.Missing(a[2]) ? XlReferenceStyle.xlA1 : (XlReferenceStyle)Convert.ToInt32(a[2]), a[3], a[4]));
        public Indexer<string> AddressLocal => Address;

        public string get_AddressLocal(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null)
            => get_Address(RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo);

        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null)
        {
            var at = RelativeTo as Range;
            var s = string.Join(",", A.Select(a => Xl.Address(a, Xl.Truthy(RowAbsolute, true), Xl.Truthy(ColumnAbsolute, true),
                ReferenceStyle == XlReferenceStyle.xlR1C1, at?.Row ?? 1, at?.Column ?? 1)));
            if (!Xl.Truthy(External, false)) return s;
            var sheet = "[" + Ws.Wb.Name + "]" + Ws.Name;
            return (Xl.Quote(Ws.Name) == Ws.Name && !Ws.Wb.Name.Contains(" ") ? sheet : "'" + sheet.Replace("'", "''") + "'") + "!" + s;
        }

        // ---- values and formulas ----
        public object Value { get => Each2D((r, c) => Xl.FromX(X(r, c).Value)); set => Assign(value, false); }
        public object Value2 { get => Each2D((r, c) => Xl.FromX(X(r, c).Value, true)); set => Assign(value, false); }

        public object get_Value(object RangeValueDataType = null) =>
            !Xl.Missing(RangeValueDataType) && Convert.ToInt32(RangeValueDataType) == (int)XlRangeValueDataType.xlRangeValueXMLSpreadsheet ? Xml() : Value;

        public void set_Value(object RangeValueDataType, object value) => Value = value;

        // Mixed texts give Null (DBNull), as in Excel.
        public object Text => Single ? X(F.R1, F.C1).GetFormattedString() : Same((r, c) => X(r, c).GetFormattedString()) ?? DBNull.Value;

        string FormulaOf(int r, int c, bool r1c1)
        {
            if (Ws.F.TryGetValue((r, c), out var f)) return "=" + (r1c1 ? Xl.Convert(f.A1, false, true, r, c) : f.A1);
            var v = Xl.FromX(X(r, c).Value);
            return v is double d ? Xl.Num(d) : v is bool b ? (b ? "TRUE" : "FALSE") : v is int e && Xl.IsErr(e) ? Xl.ErrText(e)
                : v is DateTime ? X(r, c).GetFormattedString() : (string)v ?? "";
        }

        public object Formula { get => Each2D((r, c) => FormulaOf(r, c, false)); set => Assign(value, false); }
        public object FormulaLocal { get => Formula; set => Formula = value; }
        public object FormulaR1C1 { get => Each2D((r, c) => FormulaOf(r, c, true)); set => Assign(value, true); }

        // Formula text assigned to several cells is filled: relative references move with each cell, as in Excel.
        void Assign(object v, bool r1c1)
        {
            var added = new List<Fm>();
            string fill = v is string s0 && s0.StartsWith("=") && s0.Length > 1 ? (r1c1 ? s0.Substring(1) : Xl.Convert(s0.Substring(1), false, true, F.R1, F.C1)) : null;
            foreach (var (r, c) in Each().ToList())
            {
                var x = v is Array arr ? _Application.Pick(arr, r - F.R1, c - F.C1) : v;
                string a1 = fill != null ? Xl.Convert(fill, true, false, r, c)
                    : x is string s && s.StartsWith("=") && s.Length > 1 ? (r1c1 ? Xl.Convert(s.Substring(1), true, false, r, c) : s.Substring(1)) : null;
                var f = Ws.SetCell(r, c, x, a1);
                if (f != null) added.Add(f);
            }
            App.Changed(Ws, A, added);
            if (added.Any(f => f.Bad))
            {
                foreach (var f in added) Ws.SetCell(f.R, f.C, null, null);
                throw new COMException("The formula contains an error.");
            }
        }

        public object HasFormula => Same((r, c) => Ws.F.ContainsKey((r, c)));
        public object HasArray => Same((r, c) => Ws.F.TryGetValue((r, c), out var f) && f.Block != null);

        public Range CurrentArray => Ws.F.TryGetValue((F.R1, F.C1), out var f) && f.Block != null ? new Range(Ws, f.Block.Value) : throw new COMException("No array formula here.");

        public object FormulaArray
        {
            get => Ws.F.TryGetValue((F.R1, F.C1), out var f) ? "=" + f.A1 : FormulaOf(F.R1, F.C1, false);
            set
            {
                var body = Convert.ToString(value).TrimStart('=');
                foreach (var (r, c) in Each().ToList()) Ws.SetCell(r, c, null, null);
                var fm = new Fm { Ws = Ws, R = F.R1, C = F.C1, A1 = body, Block = F };
                foreach (var (r, c) in Each()) Ws.F[(r, c)] = fm;
                App.Changed(Ws, new[] { F }, new List<Fm> { fm });
                if (fm.Bad) { foreach (var (r, c) in Each().ToList()) Ws.SetCell(r, c, null, null); throw new COMException("The formula contains an error."); }
            }
        }

        /// <summary>
        /// Only these built-in ids are mapped, so any other id that has no format string reads as
        /// General. Excel reports that id's own format, for example a fraction format.
        /// </summary>
        static readonly Dictionary<int, string> Builtin = new Dictionary<int, string>
        {
            [0] = "General", [1] = "0", [2] = "0.00", [3] = "#,##0", [4] = "#,##0.00", [9] = "0%", [10] = "0.00%", [11] = "0.00E+00", [14] = "m/d/yyyy", [22] = "m/d/yyyy h:mm", [49] = "@"
        };

        string Fmt(int r, int c)
        {
            var nf = X(r, c).Style.NumberFormat;
            return !string.IsNullOrEmpty(nf.Format) ? nf.Format : Builtin.TryGetValue(nf.NumberFormatId, out var s) ? s : "General";
        }

        public object NumberFormat
        {
            get => Single ? Fmt(F.R1, F.C1) : Same(Fmt);
            set
            {
                var s = Convert.ToString(value);
                foreach (var a in A)
                {
                    var nf = Ws.X.Range(a.R1, a.C1, a.R2, a.C2).Style.NumberFormat;
                    if (s.Equals("General", StringComparison.OrdinalIgnoreCase)) nf.NumberFormatId = 0; else nf.Format = s;
                }
                Ws.Wb.Saved = false;
            }
        }

        /// <summary>
        /// Only formulas and constants are handled here, and Value is ignored. Excel also takes
        /// other cell types, such as blanks, and filters by Value (numbers, text, logicals,
        /// errors). Every other type ends in "No cells were found."
        /// </summary>
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            var cells = new List<(int r, int c)>();
            foreach (var a in A)
            {
                if (Type == XlCellType.xlCellTypeFormulas) cells.AddRange(Ws.F.Keys.Where(k => a.Has(k.Item1, k.Item2)));
                else if (Type == XlCellType.xlCellTypeConstants)
                    cells.AddRange(Ws.X.Range(a.R1, a.C1, a.R2, a.C2).CellsUsed().Select(x => (x.Address.RowNumber, x.Address.ColumnNumber)).Where(k => !Ws.F.ContainsKey(k)));
            }
            if (cells.Count == 0) throw new COMException("No cells were found.");
            var runs = new List<Area>();
            foreach (var g in cells.Distinct().OrderBy(k => k.r).ThenBy(k => k.c))
            {
                int i = runs.Count - 1;
                if (i >= 0 && runs[i].R1 == g.r && runs[i].C2 + 1 == g.c) runs[i] = new Area(g.r, runs[i].C1, g.r, g.c);
                else runs.Add(new Area(g.r, g.c, g.r, g.c));
            }
            var areas = new List<Area>();
            foreach (var run in runs)
            {
                int j = areas.FindIndex(a => a.C1 == run.C1 && a.C2 == run.C2 && a.R2 + 1 == run.R1);
                if (j >= 0) areas[j] = new Area(areas[j].R1, run.C1, run.R2, run.C2); else areas.Add(run);
            }
            return new Range(Ws, areas.ToArray());
        }

        public void Calculate()
        {
            var seed = Each().Where(k => Ws.F.ContainsKey(k)).Select(k => Ws.F[k]).Distinct().ToList();
            App.Recalc(App.Calculation == XlCalculation.xlCalculationManual ? new HashSet<Fm>(seed) : App.Dependents(Ws, A, seed), true);
        }

        // ---- layout ----
        public object Hidden
        {
            get => kind == 2 ? Enumerable.Range(F.C1, F.Cols).All(c => Ws.X.Column(c).IsHidden) : Enumerable.Range(F.R1, Math.Min(F.Rows, 20000)).All(r => Ws.X.Row(r).IsHidden);
            set
            {
                bool h = Xl.Truthy(value, false);
                // A range that is neither whole rows nor whole columns hides or shows its rows
                // here. Excel accepts Hidden only on entire rows or columns and raises an error
                // otherwise.
                foreach (var a in A)
                    if (kind == 2) { var cols = Ws.X.Columns(a.C1, a.C2); if (h) cols.Hide(); else cols.Unhide(); }
                    else { var rows = Ws.X.Rows(a.R1, a.R2); if (h) rows.Hide(); else rows.Unhide(); }
            }
        }

        public object Top => Ws.Top(F.R1);
        public object Left => Ws.Left(F.C1);

        public object RowHeight
        {
            get { var hs = Enumerable.Range(F.R1, F.Rows).Select(r => Ws.X.Row(r).Height).Distinct().ToList(); return hs.Count == 1 ? (object)hs[0] : null; }
            // Shapes below the rows move with the cells, as Excel's shapes do.
            set
            {
                foreach (var a in A)
                {
                    double bottom = Ws.Top(a.R2 + 1), before = bottom - Ws.Top(a.R1);
                    Ws.X.Rows(a.R1, a.R2).Height = Convert.ToDouble(value, Xl.Inv);
                    foreach (var s in Ws.ShapeList.Where(s => s.Top >= bottom)) s.Top += (float)(Ws.Top(a.R2 + 1) - Ws.Top(a.R1) - before);
                }
            }
        }

        // ---- fonts ----
        // A cell's font answers for its characters, as Excel's does: null when they differ.
        public Font Font => new Font(p => Same((r, c) => Cell(r, c).Characters.Get(p)), (p, v) => { foreach (var a in A) Set(Ws.X.Range(a.R1, a.C1, a.R2, a.C2).Style.Font, p, v); });
        public Characters Characters => new Characters(Cell(F.R1, F.C1), 1, int.MaxValue / 2);

        internal static object Get(IXLFontBase f, string p) =>
            p == "Subscript" ? f.VerticalAlignment == XLFontVerticalTextAlignmentValues.Subscript
            : p == "Superscript" ? f.VerticalAlignment == XLFontVerticalTextAlignmentValues.Superscript
            : (object)f.FontSize;

        internal static void Set(IXLFontBase f, string p, object v)
        {
            bool on = p == "Subscript" || p == "Superscript" ? Xl.Truthy(v, false) : false;
            var va = p == "Subscript" ? XLFontVerticalTextAlignmentValues.Subscript : XLFontVerticalTextAlignmentValues.Superscript;
            if (p == "Subscript" || p == "Superscript") { if (on) f.VerticalAlignment = va; else if (f.VerticalAlignment == va) f.VerticalAlignment = XLFontVerticalTextAlignmentValues.Baseline; }
            else f.FontSize = Convert.ToDouble(v, Xl.Inv);
        }

        internal string CharText() => Convert.ToString(Xl.FromX(X(F.R1, F.C1).Value), Xl.Inv) ?? "";
        internal IXLCell TopCell => X(F.R1, F.C1);

        // ---- names, tables ----
        public object Name => Ws.Wb.NameList().FirstOrDefault(n => n.Target() is Range t && t.Ws == Ws && t.A.SequenceEqual(A))
            ?? throw new COMException("No name refers to this range.");

        public ListObject ListObject
        {
            get
            {
                var t = Ws.X.Tables.FirstOrDefault(x => x.RangeAddress.FirstAddress.RowNumber <= F.R1 && F.R1 <= x.RangeAddress.LastAddress.RowNumber
                    && x.RangeAddress.FirstAddress.ColumnNumber <= F.C1 && F.C1 <= x.RangeAddress.LastAddress.ColumnNumber);
                return t == null ? null : new ListObject(Ws, t);
            }
        }

        // ---- selection ----
        public void Select()
        {
            // The sheet is activated first, so selecting works on any sheet. Excel raises an error
            // when a range on a sheet that is not active is selected.
            Ws.Activate();
            Ws.Sel = this;
            Ws.Act = Cell(F.R1, F.C1);
            App.OnSelect(Ws, this);
        }

        public void Show()
        {
            var w = Ws.Wb.Win;
            if (Ws.Wb.ActiveObj != Ws || w.VisibleRange.A[0].Has(F.R1, F.C1)) return;
            w.ScrollRow = F.R1;
            w.ScrollColumn = F.C1;
        }

        // The range as XML Spreadsheet 2003 (values, one style per number format).
        string Xml()
        {
            var fmts = new List<string>();
            var rows = new StringBuilder();
            for (int r = F.R1; r <= F.R2; r++)
            {
                rows.Append("<Row>");
                for (int c = F.C1; c <= F.C2; c++)
                {
                    var f = Fmt(r, c);
                    if (!fmts.Contains(f)) fmts.Add(f);
                    var v = Xl.FromX(X(r, c).Value, true);
                    rows.Append("<Cell ss:StyleID=\"s").Append(fmts.IndexOf(f)).Append("\">");
                    if (v != null) rows.Append("<Data ss:Type=\"").Append(v is double ? "Number" : v is bool ? "Boolean" : Xl.IsErr(v) ? "Error" : "String").Append("\">")
                        .Append(SecurityElement.Escape(v is double d ? Xl.Num(d) : v is bool b ? (b ? "1" : "0") : Xl.IsErr(v) ? Xl.ErrText((int)v) : v.ToString())).Append("</Data>");
                    rows.Append("</Cell>");
                }
                rows.Append("</Row>");
            }
            var sb = new StringBuilder("<?xml version=\"1.0\"?><Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Styles>");
            for (int i = 0; i < fmts.Count; i++) sb.Append("<Style ss:ID=\"s").Append(i).Append("\"><NumberFormat ss:Format=\"").Append(SecurityElement.Escape(fmts[i])).Append("\"/></Style>");
            return sb.Append("</Styles><Worksheet ss:Name=\"").Append(SecurityElement.Escape(Ws.Name)).Append("\"><Table>").Append(rows).Append("</Table></Worksheet></Workbook>").ToString();
        }
    }

    public class Areas : IEnumerable
    {
        readonly Range r;
        internal Areas(Range r) { this.r = r; }
        public int Count => r.A.Length;
        public Range this[int Index] => new Range(r.Ws, r.A[Index - 1]);
        public IEnumerator GetEnumerator() => r.A.Select(a => new Range(r.Ws, a)).ToList().GetEnumerator();
    }

    // Characters Start.. (1-based) of a cell's text.
    public class Characters
    {
        readonly Range cell;
        readonly int start, len;
        internal Characters(Range cell, int start, int len) { this.cell = cell; this.start = start; this.len = len; }

        public Characters this[object Start = null, object Length = null]
        {
            get
            {
                int s = start + (Xl.Missing(Start) ? 1 : Convert.ToInt32(Start)) - 1;
                return new Characters(cell, s, Xl.Missing(Length) ? start + len - s : Convert.ToInt32(Length));
            }
        }

        public int Count => Math.Max(0, Math.Min(len, cell.CharText().Length - start + 1));
        public string Text => Count == 0 ? "" : cell.CharText().Substring(start - 1, Count);

        public Font Font => new Font(Get, Set);

        internal object Get(string p)
        {
            var x = cell.TopCell;
            if (!x.HasRichText) return Range.Get(x.Style.Font, p);
            object res = null;
            int pos = 1;
            bool any = false;
            foreach (var run in x.GetRichText())
            {
                int end = pos + run.Text.Length;
                if (end > start && pos < start + Count)
                {
                    var v = Range.Get(run, p);
                    if (any && !Equals(v, res)) return null;
                    res = v;
                    any = true;
                }
                pos = end;
            }
            return any ? res : Range.Get(x.Style.Font, p);
        }

        void Set(string p, object v)
        {
            var x = cell.TopCell;
            int n = Count;
            if (n == 0) return;
            if (!x.HasRichText && (n == cell.CharText().Length || !(x.Value.IsText))) Range.Set(x.Style.Font, p, v);
            else
            {
                var part = x.GetRichText().Substring(start - 1, n);
                foreach (var run in part) Range.Set(run, p, v);
            }
            cell.Ws.Wb.Saved = false;
        }
    }

    // The font of cells, characters or a text box: reads and writes go to the owner by property name.
    public class Font
    {
        readonly Func<string, object> get;
        readonly Action<string, object> set;
        internal Font(Func<string, object> get, Action<string, object> set) { this.get = get; this.set = set; }
        /// <summary>
        /// Only Subscript, Superscript and Size are offered. Excel's Font also has Bold, Italic,
        /// Name, Color and other properties.
        /// </summary>
        public object Subscript { get => get("Subscript"); set => set("Subscript", value); }
        public object Superscript { get => get("Superscript"); set => set("Superscript", value); }
        public object Size { get => get("Size"); set => set("Size", value); }
    }

    public class ListObject
    {
        readonly Worksheet ws;
        readonly IXLTable t;
        internal ListObject(Worksheet ws, IXLTable t) { this.ws = ws; this.t = t; }
        static Area Of(IXLRangeAddress a) => new Area(a.FirstAddress.RowNumber, a.FirstAddress.ColumnNumber, a.LastAddress.RowNumber, a.LastAddress.ColumnNumber);
        public string Name => t.Name;
        public Range Range => new Range(ws, Of(t.RangeAddress));
        public Range DataBodyRange => new Range(ws, Of(t.DataRange.RangeAddress));
        public Range HeaderRowRange => t.ShowHeaderRow ? new Range(ws, Of(t.HeadersRow().RangeAddress)) : null;
        public Range TotalsRowRange => t.ShowTotalsRow ? new Range(ws, Of(t.TotalsRow().RangeAddress)) : null;
        // A column of the table by its header text, from the header row to the last row.
        public Indexer<ListColumn> ListColumns => new Indexer<ListColumn>(a => new ListColumn(new Range(ws, Of(t.Column(t.Fields.First(f => string.Equals(f.Name, Convert.ToString(a[0]), StringComparison.OrdinalIgnoreCase)).Index + 1).RangeAddress))));
    }

    public class ListColumn
    {
        internal ListColumn(Range range) { Range = range; }
        public Range Range { get; }
    }

    public class ListObjects : IEnumerable
    {
        readonly Worksheet ws;
        internal ListObjects(Worksheet ws) { this.ws = ws; }
        public IEnumerator GetEnumerator() => ws.X.Tables.Select(t => new ListObject(ws, t)).ToList().GetEnumerator();
    }
}
