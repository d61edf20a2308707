// Stand-in for Word's interop Range, Selection and document parts (Microsoft.Office.Interop.Word), kept on the in-memory Document.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Imitates Word's ranges and the objects reached from them, working on the in-memory Document.
    /// The document's Chars list holds the text together with marks for content controls, tables,
    /// rows, cells and pictures, and each mark carries its object in T. Ranges are start and end
    /// indexes into that list. Each new Range adds itself to the document's Anchors as a weak
    /// reference. Selection reports every move to the application. Collections such as
    /// ContentControls, Tables and Rows are given a function over the document rather than a fixed
    /// list.
    /// </summary>
    public enum WdContentControlType { wdContentControlRichText = 0, wdContentControlPicture = 2, wdContentControlGroup = 7 }
    public enum WdParagraphAlignment { wdAlignParagraphLeft = 0 }
    public enum WdGoToItem { wdGoToTable = 2 }
    public enum WdSaveFormat { wdFormatHTML = 8, wdFormatPDF = 17, wdFormatXPS = 18 }

    // A live range: Word moves it as text is inserted or deleted before or inside it.
    public class Range
    {
        internal readonly Document D;
        internal int s, e;

        internal Range(Document d, int start, int end)
        {
            D = d;
            s = start;
            e = Math.Max(start, end);
            d.Anchors.Add(new WeakReference<Range>(this));
        }

        public int Start
        {
            get => s;
            set { s = Math.Max(0, Math.Min(value, D.Chars.Count - 1)); if (e < s) e = s; Moved(); }
        }

        public int End
        {
            get => e;
            set { e = Math.Max(0, Math.Min(value, D.Chars.Count)); if (s > e) s = e; Moved(); }
        }

        internal virtual void Moved() { }

        public Document Document => D;

        public string Text
        {
            get => D.TextOf(s, e);
            set
            {
                int p = s;
                D.Delete(s, e);
                var add = D.Typed(value, p);
                D.Insert(p, add);
                s = p;
                e = p + add.Count;
            }
        }

        public Font Font => new Font(this);
        public ParagraphFormat ParagraphFormat => new ParagraphFormat(this);
        public OMaths OMaths => new OMaths(D, () => D.Maths.Where(m => s == e ? m.R.s < s && s < m.R.e : s < m.R.e && e > m.R.s).OrderBy(m => m.R.s).ToList());
        public ContentControls ContentControls => new ContentControls(D, () => D.CcsIn(s, e));
        public Tables Tables => new Tables(D, () => D.TablesIn(s, e));
        public InlineShapes InlineShapes => new InlineShapes(this);

        public Rows Rows => new Rows(() =>
        {
            var t = D.TablesIn(s, e).LastOrDefault();
            return t == null ? new List<Row>() : D.RowsOf(t).Where(r => Document.Hits(r.O, r.C, s, e)).Select(r => r.R).ToList();
        });

        public ContentControl ParentContentControl => D.Enclosing(s, e).LastOrDefault();

        public void Select()
        {
            D.Sel.Set(s, e);
            D.App.SetActive(D);
        }

        // Takes WordprocessingML: a flat package, a w:document, or a single block such as w:tbl.
        public void InsertXML(string XML)
        {
            var r = Docx.Fragment(D, XML);
            int p = s;
            D.Delete(s, e);
            D.Put(p, r);
            s = p;
            e = p + r.C.Count;
        }
    }

    public class Selection : Range
    {
        internal Selection(Document d) : base(d, 0, 0) { }

        internal override void Moved() => D.App.SelectionChanged(this);

        internal void Set(int start, int end)
        {
            s = start;
            e = end;
            Moved();
        }

        public Range Range => new Range(D, s, e);

        // The new rows copy the last selected row's cells and end up selected.
        public void InsertRowsBelow(int NumRows = 1)
        {
            var last = Rows.Cast<Row>().LastOrDefault() ?? throw Application.Err("This command is not available because the selection is not in a table.");
            int p = D.SpanOf(last).C + 1;
            var add = new List<Ch>();
            for (int i = 0; i < NumRows; i++) add.AddRange(D.NewRow(last, last.Table));
            D.Insert(p, add);
            Set(p, p + add.Count);
        }

        /// <summary>
        /// What is ignored in this stub: the selection always jumps to just after the first
        /// table-start mark at or after its start, and stays where it is when there is none,
        /// whereas Word goes to the next item of the kind named.
        /// </summary>
        public Range GoToNext(WdGoToItem What)
        {
            int t = D.Chars.FindIndex(s, c => c.C == Document.TS);
            if (t >= 0) Set(t + 1, t + 1);
            return Range;
        }
    }

    /// <summary>
    /// Only Subscript and Superscript exist in this stub, and they can only be set; Word's Font has
    /// many more properties, and they can all be read.
    /// </summary>
    public class Font
    {
        readonly Range r;
        internal Font(Range r) { this.r = r; }
        public int Subscript { set => r.D.SetFlag(r.s, r.e, 1, value != 0); }
        public int Superscript { set => r.D.SetFlag(r.s, r.e, 2, value != 0); }
    }

    public class ParagraphFormat
    {
        readonly Range r;
        internal ParagraphFormat(Range r) { this.r = r; }
        public WdParagraphAlignment Alignment { set { foreach (int i in r.D.ParagraphMarks(r.s, r.e).ToList()) Docx.Align(r.D, i, (int)value); } }
    }

    public class ContentControl
    {
        internal readonly Document D;
        static readonly Random ids = new Random();
        internal readonly int Id = ids.Next(1, int.MaxValue);
        internal ContentControl(Document d, WdContentControlType type) { D = d; Type = type; }
        public WdContentControlType Type { get; }
        public string Tag { get; set; } = "";
        public string Title { get; set; } = "";
        /// <summary>
        /// This is stored but no edit in this stub checks it, while Word refuses changes to the
        /// contents of a control locked this way.
        /// </summary>
        public bool LockContents { get; set; }
        public bool LockContentControl { get; set; }
        public Range Range => new Range(D, D.Find(this, Document.CS) + 1, D.Find(this, Document.CE));

        // Removes the control, and with DeleteContents what it holds.
        public void Delete(bool DeleteContents = false)
        {
            if (LockContentControl) throw Application.Err("The content control cannot be deleted.");
            int s = D.Find(this, Document.CS), e = D.Find(this, Document.CE);
            if (DeleteContents) D.Delete(s + 1, e);
            D.RemoveAt(new List<int> { D.Find(this, Document.CS), D.Find(this, Document.CE) });
        }
    }

    public class ContentControls : WordCollection<ContentControl>
    {
        readonly Document d;
        internal ContentControls(Document d, Func<List<ContentControl>> items) : base(items) { this.d = d; }

        // Wraps the given range, or the selection; an empty control takes the selection inside it.
        public ContentControl Add(WdContentControlType Type, object Range = null)
        {
            var r = Range as Range ?? d.Sel;
            var cc = new ContentControl(d, Type);
            int a = r.s, b = r.e;
            d.Insert(b, new[] { new Ch { C = Document.CE, T = cc } });
            d.Insert(a, new[] { new Ch { C = Document.CS, T = cc } });
            if (r == d.Sel && a == b) d.Sel.Set(a + 1, a + 1);
            return cc;
        }
    }

    // An equation zone; the stand-in keeps its linear text, which Word itself would build up into its own layout.
    public class OMath
    {
        internal readonly Range R;
        internal bool BuiltUp;
        internal OMath(Range r) { R = r; }
        public Range Range => new Range(R.D, R.s, R.e);
        public void BuildUp() => BuiltUp = true;
    }

    public class OMaths : WordCollection<OMath>
    {
        readonly Document d;
        internal OMaths(Document d, Func<List<OMath>> items) : base(items) { this.d = d; }

        public Range Add(Range Range)
        {
            var m = new OMath(new Range(d, Range.s, Range.e));
            d.Maths.Add(m);
            return m.Range;
        }

        public void BuildUp()
        {
            foreach (OMath m in this) m.BuildUp();
        }
    }

    public class Bookmark
    {
        internal readonly string Name;
        internal readonly Range R;
        internal Bookmark(string name, Range r) { Name = name; R = r; }
    }

    public class Bookmarks
    {
        readonly Document d;
        internal Bookmarks(Document d) { this.d = d; }

        public Bookmark Add(string Name, ref object Range)
        {
            if (!Regex.IsMatch(Name ?? "", @"^[A-Za-z]\w{0,39}$")) throw Application.Err("Bad bookmark name.");
            var r = Range as Range ?? d.Sel;
            d.Marks.RemoveAll(b => b.Name.Equals(Name, StringComparison.OrdinalIgnoreCase));
            var bm = new Bookmark(Name, new Range(d, r.s, r.e));
            d.Marks.Add(bm);
            return bm;
        }
    }

    // The picture is always embedded: LinkToFile and SaveWithDocument are not kept.
    public class InlineShape
    {
        internal readonly byte[] Data;
        internal readonly string ContentType;
        internal readonly int Width, Height;

        internal InlineShape(byte[] data, string contentType, int width, int height)
        {
            Data = data;
            ContentType = contentType;
            Width = width;
            Height = height;
        }
    }

    public class InlineShapes
    {
        readonly Range owner;
        internal InlineShapes(Range owner) { this.owner = owner; }

        public InlineShape AddPicture(string FileName, ref object LinkToFile, ref object SaveWithDocument, ref object Range)
        {
            var r = Range as Range ?? owner;
            var data = File.ReadAllBytes(FileName);
            InlineShape shape;
            using (var img = Image.FromStream(new MemoryStream(data)))
            {
                var codec = System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders().FirstOrDefault(c => c.FormatID == img.RawFormat.Guid);
                shape = new InlineShape(data, codec?.MimeType ?? "image/png", img.Width, img.Height);
            }
            int p = r.s;
            r.D.Delete(r.s, r.e);
            r.D.Insert(p, new[] { new Ch { C = Document.Pic, T = shape } });
            return shape;
        }
    }

    public class Table
    {
        internal readonly Document D;
        internal string Props, Grid;
        internal Table(Document d) { D = d; }
        public Rows Rows => new Rows(() => D.RowsOf(this).Select(r => r.R).ToList());
        public Range Range => new Range(D, D.Find(this, Document.TS), D.RowsOf(this).Last().C + 1);
        public float BottomPadding { set => Props = Docx.BottomPadding(Props, value); }
    }

    public class Tables : WordCollection<Table>
    {
        readonly Document d;
        internal Tables(Document d, Func<List<Table>> items) : base(items) { this.d = d; }

        public Table Add(Range Range, int NumRows, int NumColumns)
        {
            var t = new Table(d);
            var add = new List<Ch> { new Ch { C = Document.TS, T = t } };
            for (int i = 0; i < NumRows; i++)
            {
                var row = new Row(t);
                for (int j = 0; j < NumColumns; j++) add.Add(new Ch { C = '\a', T = new Cell(row) });
                add.Add(new Ch { C = '\a', T = row });
            }
            // The table is inserted at the range's start and the range's text is kept, whereas
            // Word's Tables.Add replaces a range that is not collapsed.
            d.Insert(Range.s, add);
            return t;
        }
    }

    public class Row
    {
        internal readonly Table Table;
        internal string Props;
        internal Row(Table t) { Table = t; }
        public Cells Cells => new Cells(() => Table.D.CellsOf(this).Select(c => c.X).ToList());
        public Range Range { get { var (o, c) = Table.D.SpanOf(this); return new Range(Table.D, o + 1, c + 1); } }
        public int Index => Table.D.RowsOf(Table).FindIndex(r => r.R == this) + 1;
        public object Parent => Table;
    }

    public class Rows : WordCollection<Row>
    {
        internal Rows(Func<List<Row>> items) : base(items) { }
        public Row First => Count > 0 ? this[1] : null;
    }

    public class Cell
    {
        internal readonly Row Row;
        internal string Props;
        internal Cell(Row row) { Row = row; }
        (int O, int C) Span => Row.Table.D.CellsOf(Row).Where(c => c.X == this).Select(c => (c.O, c.C)).First();
        public Range Range { get { var (o, c) = Span; return new Range(Row.Table.D, o + 1, c + 1); } }

        // Selects the cell's content, inside its end-of-cell mark.
        public void Select()
        {
            var (o, c) = Span;
            new Range(Row.Table.D, o + 1, c).Select();
        }
    }

    public class Cells : WordCollection<Cell>
    {
        internal Cells(Func<List<Cell>> items) : base(items) { }
    }
}
