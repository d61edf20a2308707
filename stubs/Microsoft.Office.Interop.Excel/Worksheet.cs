// Stand-in for Excel's Worksheet (Microsoft.Office.Interop.Excel): cells are ClosedXML's, formulas, selection and shapes are kept here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class _Worksheet
    {
        internal readonly IXLWorksheet X;
        internal readonly Workbook Wb;
        internal readonly Dictionary<(int, int), Fm> F = new Dictionary<(int, int), Fm>();
        internal readonly List<Shape> ShapeList = new List<Shape>();
        internal object Sel;
        internal Range Act;
        internal int ShapeIds;

        internal _Worksheet(Workbook wb, IXLWorksheet x)
        {
            Wb = wb;
            X = x;
            Act = Cell(1, 1);
            Sel = Act;
        }

        Worksheet Me => (Worksheet)this;
        internal Range Cell(int r, int c) => new Range(Me, new Area(r, c, r, c));

        public string Name { get => X.Name; set { X.Name = value; Wb.App.NamesVer++; } }
        public object Parent => Wb;
        public Range Cells => new Range(Me, new Area(1, 1, Xl.MaxRow, Xl.MaxCol));
        public Range Rows => new Range(Me, new Area(1, 1, Xl.MaxRow, Xl.MaxCol), 1);
        public Range Columns => new Range(Me, new Area(1, 1, Xl.MaxRow, Xl.MaxCol), 2);
        public Shapes Shapes => new Shapes(Me);
        public ListObjects ListObjects => new ListObjects(Me);
        public Indexer<Range> Range => new Indexer<Range>(a => get_Range(a[0], a[1]));

        public XlSheetVisibility Visible
        {
            get => X.Visibility == XLWorksheetVisibility.Visible ? XlSheetVisibility.xlSheetVisible
                : X.Visibility == XLWorksheetVisibility.Hidden ? XlSheetVisibility.xlSheetHidden : XlSheetVisibility.xlSheetVeryHidden;
            set
            {
                if (value != XlSheetVisibility.xlSheetVisible && !Wb.List.Any(w => w != this && w.Visible == XlSheetVisibility.xlSheetVisible))
                    throw new COMException("A workbook must contain at least one visible worksheet.");
                X.Visibility = value == XlSheetVisibility.xlSheetVisible ? XLWorksheetVisibility.Visible
                    : value == XlSheetVisibility.xlSheetHidden ? XLWorksheetVisibility.Hidden : XLWorksheetVisibility.VeryHidden;
                if (value != XlSheetVisibility.xlSheetVisible && Wb.ActiveObj == this) Wb.List.First(w => w.Visible == XlSheetVisibility.xlSheetVisible).Activate();
                Wb.Saved = false;
            }
        }

        // The bounding box of the cells with content, or A1.
        internal Area Used()
        {
            var u = X.RangeUsed(XLCellsUsedOptions.AllContents);
            int r1 = u?.RangeAddress.FirstAddress.RowNumber ?? int.MaxValue, c1 = u?.RangeAddress.FirstAddress.ColumnNumber ?? int.MaxValue;
            int r2 = u?.RangeAddress.LastAddress.RowNumber ?? 0, c2 = u?.RangeAddress.LastAddress.ColumnNumber ?? 0;
            foreach (var (r, c) in F.Keys) { r1 = Math.Min(r1, r); c1 = Math.Min(c1, c); r2 = Math.Max(r2, r); c2 = Math.Max(c2, c); }
            return r2 == 0 ? new Area(1, 1, 1, 1) : new Area(r1, c1, r2, c2);
        }

        public Range UsedRange => new Range(Me, Used());

        public Range get_Range(object Cell1, object Cell2 = null)
        {
            Range R(object o) => o as Range ?? Wb.App.Ref(Convert.ToString(o), Me) ?? throw new COMException("Method 'Range' of object '_Worksheet' failed");
            var a = R(Cell1);
            if (Xl.Missing(Cell2)) return a;
            var b = R(Cell2);
            return new Range(a.Ws, new Area(Math.Min(a.A[0].R1, b.A[0].R1), Math.Min(a.A[0].C1, b.A[0].C1), Math.Max(a.A[0].R2, b.A[0].R2), Math.Max(a.A[0].C2, b.A[0].C2)));
        }

        public object Evaluate(object Name) => Wb.App.EvaluateText(Convert.ToString(Name), Me);

        public void Activate()
        {
            if (Visible != XlSheetVisibility.xlSheetVisible) throw new COMException("Activate method of Worksheet class failed");
            Wb.Activate();
            if (Wb.ActiveObj == this) return;
            Wb.ActiveObj = this;
            Wb.App.OnSheetActivate(Me);
        }

        /// <summary>
        /// Replace is ignored and the sheet simply becomes the active one, unlike Excel, where
        /// Replace set to false adds the sheet to the current group of selected sheets.
        /// </summary>
        public void Select(object Replace = null) => Activate();

        public void Delete()
        {
            if (Wb.List.Count == 1) throw new COMException("A workbook must contain at least one visible worksheet.");
            bool wasActive = Wb.ActiveObj == this;
            Wb.List.Remove(Me);
            X.Delete();
            F.Clear();
            Wb.Saved = false;
            Wb.App.NamesVer++;
            if (wasActive) { Wb.ActiveObj = null; Wb.List.First(w => w.Visible == XlSheetVisibility.xlSheetVisible).Activate(); }
        }

        public void Calculate() => Wb.App.Recalc(F.Values.Distinct().ToList(), true);

        // Row heights and column widths in points (hidden ones count 0); far rows are taken at the default height.
        internal double RowH(int r) => r > 20000 ? X.RowHeight : X.Row(r).IsHidden ? 0 : X.Row(r).Height;
        internal double ColW(int c) => X.Column(c).IsHidden ? 0 : (Math.Truncate(X.Column(c).Width * 7) + 5) * 0.75;
        internal double Top(int r) { double t = 0; for (int i = 1; i < r; i++) t += RowH(i); return t; }
        internal double Left(int c) { double t = 0; for (int i = 1; i < c; i++) t += ColW(i); return t; }

        internal Range CellAt(double left, double top)
        {
            int r = 1, c = 1;
            for (double t = RowH(1); t <= top && r < Xl.MaxRow; t += RowH(++r)) { }
            for (double t = ColW(1); t <= left && c < Xl.MaxCol; t += ColW(++c)) { }
            return Cell(r, c);
        }

        // Sets one cell: a formula (A1 text without "="), or a value (strings are read as typed).
        internal Fm SetCell(int r, int c, object v, string a1)
        {
            if (F.TryGetValue((r, c), out var old))
                foreach (var k in F.Where(p => p.Value == old).Select(p => p.Key).ToList()) F.Remove(k);
            var cell = X.Cell(r, c);
            if (a1 != null)
            {
                cell.Value = Blank.Value;
                return F[(r, c)] = new Fm { Ws = Me, R = r, C = c, A1 = a1 };
            }
            cell.Value = Xl.ToX(v is string s ? Xl.Typed(s) : v);
            return null;
        }
    }

    public class Worksheet : _Worksheet
    {
        internal Worksheet(Workbook wb, IXLWorksheet x) : base(wb, x) { }
    }
}
