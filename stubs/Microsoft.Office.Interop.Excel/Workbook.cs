// Stand-in for Excel's Workbooks, Workbook, Sheets, Window(s) and Names (Microsoft.Office.Interop.Excel), kept on ClosedXML's XLWorkbook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ClosedXML.Excel;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbooks : IEnumerable
    {
        readonly _Application app;
        internal Workbooks(_Application app) { this.app = app; }
        public int Count => app.Books.Count;
        public IEnumerator GetEnumerator() => app.Books.ToList().GetEnumerator();

        public Workbook this[object Index] => Index is string s
            ? app.Book(s) ?? throw new COMException("Subscript out of range", unchecked((int)0x8002000B))
            : Convert.ToInt32(Index) is int i && i >= 1 && i <= Count ? app.Books[i - 1] : throw new COMException("Subscript out of range", unchecked((int)0x8002000B));

        /// <summary>
        /// Template is ignored and the new workbook always has one sheet named Sheet1, unlike
        /// Excel, which builds the workbook from the given template or sheet type and otherwise
        /// starts with as many sheets as its options set.
        /// </summary>
        public Workbook Add(object Template = null)
        {
            var x = new XLWorkbook();
            x.AddWorksheet("Sheet1");
            return Workbook.Open(app, x, "Book" + ++app.BookNo, null);
        }

        /// <summary>
        /// UpdateLinks and ReadOnly are ignored here, unlike Excel, which opens the workbook
        /// read-only when asked and handles external links as UpdateLinks says.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null)
        {
            var path = Path.GetFullPath(Filename);
            var wb = Workbook.Open(app, new XLWorkbook(path), Path.GetFileName(path), path);
            wb.SaveTime = File.GetLastWriteTime(path);
            return wb;
        }
    }

    public class _Workbook
    {
        internal _Application App;
        internal XLWorkbook X;
        internal readonly List<Worksheet> List = new List<Worksheet>();
        internal object ActiveObj;
        internal Window Win;
        internal string FilePath, BookName;
        internal DateTime? SaveTime;
        internal _Workbook() { }

        public string Name => BookName;
        public string FullName => FilePath ?? BookName;
        public bool Saved { get; set; } = true;
        public Sheets Worksheets => new Sheets((Workbook)this);
        public object ActiveSheet => ActiveObj;
        public Names Names => new Names((Workbook)this);
        public Windows Windows => new Windows(Win);
        public object BuiltinDocumentProperties => new DocumentProperties((Workbook)this);
        internal readonly List<Microsoft.Office.Core.CustomXMLPart> XmlParts = new List<Microsoft.Office.Core.CustomXMLPart>();
        public Microsoft.Office.Core.CustomXMLParts CustomXMLParts => new Microsoft.Office.Core.CustomXMLParts(XmlParts);

        internal IEnumerable<XlName> NameList() => X.DefinedNames.Select(d => new XlName((Workbook)this, d, null))
            .Concat(List.SelectMany(s => s.X.DefinedNames.Select(d => new XlName((Workbook)this, d, s))));

        public void Activate()
        {
            if (App.Active == this) return;
            App.Active = (Workbook)this;
            App.OnActivate((Workbook)this);
        }

        public void Save() => SaveAs(FilePath ?? System.IO.Path.GetFullPath(BookName + ".xlsx"));

        // Formulas are kept by the stand-in and the cells hold values; for the file the formulas are written into the cells, then undone.
        public void SaveAs(object Filename = null, object FileFormat = null)
        {
            // FileFormat is ignored, so ClosedXML writes the file whatever format is asked, unlike
            // Excel, which saves in the format FileFormat names.
            var path = System.IO.Path.GetFullPath(Convert.ToString(Filename));
            if (App.OnBeforeSave((Workbook)this, false)) return;
            var keep = new List<(IXLCell cell, XLCellValue v)>();
            foreach (var ws in List)
                foreach (var f in ws.F.Values.Distinct())
                {
                    var b = f.Area;
                    for (int r = b.R1; r <= b.R2; r++) for (int c = b.C1; c <= b.C2; c++) keep.Add((ws.X.Cell(r, c), ws.X.Cell(r, c).Value));
                    if (f.Block == null) ws.X.Cell(f.R, f.C).FormulaA1 = f.A1;
                    else ws.X.Range(b.R1, b.C1, b.R2, b.C2).FormulaArrayA1 = f.A1;
                }
            SaveTime = DateTime.Now;
            X.Properties.Modified = SaveTime.Value;
            try { X.SaveAs(path); }
            finally { foreach (var (cell, v) in keep) cell.Value = v; }
            FilePath = path;
            BookName = System.IO.Path.GetFileName(path);
            Saved = true;
            App.OnAfterSave((Workbook)this);
        }

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            if (App.OnBeforeClose((Workbook)this)) return;
            // A missing SaveChanges closes without saving here, unlike Excel, which then asks the
            // user whether to save a changed workbook; RouteWorkbook is ignored too.
            if (Xl.Truthy(SaveChanges, false)) { if (Xl.Missing(Filename)) Save(); else SaveAs(Filename); }
            App.Books.Remove((Workbook)this);
            App.NamesVer++;
            X.Dispose();
            if (App.Active != this) return;
            App.Active = null;
            // As in Excel, a workbook whose window is hidden does not become the active one.
            App.Books.LastOrDefault(b => b.Win.Visible)?.Activate();
        }
    }

    public class Workbook : _Workbook
    {
        internal static Workbook Open(_Application app, XLWorkbook x, string name, string path)
        {
            var wb = new Workbook { App = app, X = x, BookName = name, FilePath = path };
            wb.Win = new Window(wb, app.NextHwnd++);
            foreach (var xs in x.Worksheets) wb.List.Add(new Worksheet(wb, xs));
            var added = new List<Fm>();
            foreach (var ws in wb.List)
                foreach (var cell in ws.X.CellsUsed(XLCellsUsedOptions.All, c => c.HasFormula).ToList())
                {
                    if (ws.F.ContainsKey((cell.Address.RowNumber, cell.Address.ColumnNumber))) continue;
                    var fm = new Fm { Ws = ws, R = cell.Address.RowNumber, C = cell.Address.ColumnNumber, A1 = cell.FormulaA1 };
                    if (cell.HasArrayFormula)
                    {
                        var a = cell.FormulaReference;
                        fm.Block = new Area(a.FirstAddress.RowNumber, a.FirstAddress.ColumnNumber, a.LastAddress.RowNumber, a.LastAddress.ColumnNumber);
                        fm.R = fm.Block.Value.R1; fm.C = fm.Block.Value.C1;
                    }
                    var b = fm.Area;
                    for (int r = b.R1; r <= b.R2; r++)
                        for (int c = b.C1; c <= b.C2; c++)
                        {
                            var v = ws.X.Cell(r, c).CachedValue;
                            ws.X.Cell(r, c).Value = v;
                            ws.F[(r, c)] = fm;
                        }
                    added.Add(fm);
                }
            wb.ActiveObj = wb.List.FirstOrDefault(s => s.X.TabActive) ?? wb.List.First(s => s.X.Visibility == XLWorksheetVisibility.Visible);
            app.Books.Add(wb);
            app.NamesVer++;
            var prev = app.Active;
            app.Active = wb;
            if (prev != wb) app.OnActivate(wb);
            app.Recalc(added, false);
            wb.Saved = true;
            return wb;
        }
    }

    public class Sheets : IEnumerable
    {
        readonly Workbook wb;
        internal Sheets(Workbook wb) { this.wb = wb; }
        public int Count => wb.List.Count;
        public IEnumerator GetEnumerator() => wb.List.ToList().GetEnumerator();

        public object this[object Index] => Index is string s
            ? wb.List.FirstOrDefault(w => w.Name.Equals(s, StringComparison.OrdinalIgnoreCase)) ?? throw new COMException("Subscript out of range", unchecked((int)0x8002000B))
            : Convert.ToInt32(Index) is int i && i >= 1 && i <= Count ? wb.List[i - 1] : throw new COMException("Subscript out of range", unchecked((int)0x8002000B));

        // A new worksheet "SheetN" before Before, after After, or before the active sheet; it becomes the active sheet.
        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            // Count and Type are ignored, so one worksheet is always added, unlike Excel, which
            // adds Count sheets of the given Type.
            int n = 1;
            while (wb.List.Any(w => w.Name.Equals("Sheet" + n, StringComparison.OrdinalIgnoreCase))) n++;
            int pos = Before is Worksheet b ? wb.List.IndexOf(b) : After is Worksheet a ? wb.List.IndexOf(a) + 1
                : wb.ActiveObj is Worksheet act ? wb.List.IndexOf(act) : wb.List.Count;
            var ws = new Worksheet(wb, wb.X.Worksheets.Add("Sheet" + n, pos + 1));
            wb.List.Insert(pos, ws);
            wb.App.NamesVer++;
            wb.Saved = false;
            ws.Activate();
            return ws;
        }
    }

    public class Window
    {
        readonly Workbook wb;
        object zoom = 100.0;
        internal Window(Workbook wb, int hwnd) { this.wb = wb; Hwnd = hwnd; }
        public int Hwnd { get; }
        public object Caption => wb.Name;
        public int WindowNumber => 1;
        public bool Visible { get; set; } = true;
        public bool DisplayWorkbookTabs { get; set; } = true;
        public bool DisplayHeadings { get; set; } = true;
        /// <summary>
        /// Any number is stored here, unlike Excel, which rejects zoom values outside 10 to 400.
        /// </summary>
        public object Zoom { get => zoom; set => zoom = Convert.ToDouble(value, Xl.Inv); }
        internal int ScrollRow = 1, ScrollColumn = 1;

        // The cells a window of 1000 x 600 points shows from its scroll position at its zoom.
        public Range VisibleRange
        {
            get
            {
                var ws = wb.ActiveSheet as Worksheet;
                if (ws == null) return null;
                double k = 100.0 / (double)zoom, h = 0, w = 0;
                int r = ScrollRow, c = ScrollColumn;
                for (; r < Xl.MaxRow && (h += ws.RowH(r)) < 600 * k; r++) { }
                for (; c < Xl.MaxCol && (w += ws.ColW(c)) < 1000 * k; c++) { }
                return new Range(ws, new Area(ScrollRow, ScrollColumn, r, c));
            }
        }

        public object SmallScroll(object Down = null, object Up = null, object ToRight = null, object ToLeft = null)
        {
            int N(object o) => Xl.Missing(o) ? 0 : Convert.ToInt32(o);
            ScrollRow = Math.Max(1, ScrollRow + N(Down) - N(Up));
            ScrollColumn = Math.Max(1, ScrollColumn + N(ToRight) - N(ToLeft));
            return null;
        }
    }

    public class Windows : IEnumerable
    {
        readonly Window w;
        internal Windows(Window w) { this.w = w; }
        /// <summary>
        /// A workbook always has exactly one window in this stub, unlike Excel, where NewWindow can
        /// give a workbook more than one.
        /// </summary>
        public int Count => 1;
        public Window this[object Index] => Convert.ToInt32(Index) == 1 ? w : throw new COMException("Subscript out of range", unchecked((int)0x8002000B));
        public IEnumerator GetEnumerator() => new[] { w }.GetEnumerator();
    }

    public class Names : IEnumerable
    {
        readonly Workbook wb;
        internal Names(Workbook wb) { this.wb = wb; }
        public IEnumerator GetEnumerator() => wb.NameList().ToList().GetEnumerator();

        // Name "Sheet1!x" is local to Sheet1. RefersTo is "=..." text (or a Range); an existing name of that scope is replaced.
        public Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null, object ShortcutKey = null,
            object Category = null, object NameLocal = null, object RefersToLocal = null, object CategoryLocal = null, object RefersToR1C1 = null, object RefersToR1C1Local = null)
        {
            var name = Convert.ToString(Xl.Missing(Name) ? NameLocal : Name);
            Worksheet scope = null;
            int bang = name.LastIndexOf('!');
            if (bang > 0)
            {
                var sheet = name.Substring(0, bang).Trim('\'').Replace("''", "'");
                scope = wb.List.FirstOrDefault(w => w.Name.Equals(sheet, StringComparison.OrdinalIgnoreCase)) ?? throw new COMException("No such sheet: " + sheet);
                name = name.Substring(bang + 1);
            }
            var to = !Xl.Missing(RefersTo) ? RefersTo : !Xl.Missing(RefersToLocal) ? RefersToLocal : null;
            string text = to is Range r ? r.Ref() : to != null ? Convert.ToString(to)
                : Xl.Convert(Convert.ToString(Xl.Missing(RefersToR1C1) ? RefersToR1C1Local : RefersToR1C1), true, false, 1, 1);
            text = text.StartsWith("=") ? text.Substring(1) : text;
            var names = scope?.X.DefinedNames ?? wb.X.DefinedNames;
            if (names.Contains(name)) names.Delete(name);
            var d = names.Add(name, text);
            d.Visible = Xl.Truthy(Visible, true);
            wb.App.NamesVer++;
            wb.Saved = false;
            return new XlName(wb, d, scope);
        }
    }

    public interface Name
    {
        string Name { get; }
        string NameLocal { get; }
        object RefersTo { get; }
        object RefersToLocal { get; }
        Range RefersToRange { get; }
        string Value { get; }
    }

    public sealed class XlName : Name
    {
        readonly Workbook wb;
        readonly IXLDefinedName d;
        internal readonly Worksheet Scope;
        internal XlName(Workbook wb, IXLDefinedName d, Worksheet scope) { this.wb = wb; this.d = d; Scope = scope; }
        internal string Short => d.Name;
        public string Name => Scope == null ? d.Name : Xl.Quote(Scope.Name) + "!" + d.Name;
        public string NameLocal => Name;
        public object RefersTo => "=" + d.RefersTo;
        public object RefersToLocal => RefersTo;
        public Range RefersToRange => Target() ?? throw new COMException("The name does not refer to a range.");
        public string Value => (string)RefersTo;
        internal Range Target() => wb.App.Ref(d.RefersTo, Scope ?? wb.List[0]);
    }
}

namespace Microsoft.Office.Core
{
    // Stand-in for Office's document properties of a workbook (the ones kept by ClosedXML).
    public class DocumentProperties
    {
        readonly Microsoft.Office.Interop.Excel.Workbook wb;
        internal DocumentProperties(Microsoft.Office.Interop.Excel.Workbook wb) { this.wb = wb; }

        public DocumentProperty this[object Index]
        {
            get
            {
                // Only Last Save Time is known to this stub, and any other name throws; Excel's
                // built-in properties also include others such as Title, Author and Creation Date.
                if (Convert.ToString(Index) != "Last Save Time") throw new ArgumentException("No such document property: " + Index);
                return new DocumentProperty(wb.SaveTime ?? throw new COMException("The workbook has not been saved."));
            }
        }
    }

    public class DocumentProperty
    {
        internal DocumentProperty(object value) { Value = value; }
        public object Value { get; }
    }
}
