// Stand-in for Word's interop Document (Microsoft.Office.Interop.Word): the story as a list of characters whose positions are Word's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    // C is the character; '\r' ends a paragraph (X = its w:pPr), '\a' ends a cell (T = Cell, X = w:pPr of its last paragraph)
    // or a row (T = Row), Document.Pic is an inline picture (T = InlineShape), CS/CE open and close a content control
    // (T = ContentControl), TS opens a table (T = Table). F: 1 subscript, 2 superscript. X of a text character: its w:rPr.
    internal struct Ch
    {
        public char C;
        public byte F;
        public object T;
        public string X;
    }

    public class Document
    {
        internal const char CS = '\uE000', CE = '\uE001', TS = '\uE002', Pic = '\u0001';
        internal readonly List<Ch> Chars = new List<Ch> { new Ch { C = '\r' } };
        internal readonly List<WeakReference<Range>> Anchors = new List<WeakReference<Range>>();
        internal readonly List<OMath> Maths = new List<OMath>();
        internal readonly List<Bookmark> Marks = new List<Bookmark>();
        internal readonly Application App;
        internal readonly Selection Sel;
        internal readonly Window Win = new Window();
        internal string Path, SectPr, Styles;
        readonly string name;
        bool closed;

        internal Document(Application app, string path)
        {
            App = app;
            Path = path;
            name = path == null ? "Document" + ++app.Created : System.IO.Path.GetFileName(path);
            if (path != null) Docx.Load(this, path);
            Sel = new Selection(this);
        }

        public string Name { get { Alive(); return name; } }

        public ContentControls ContentControls => new ContentControls(this, () => CcsIn(0, Chars.Count));
        public Bookmarks Bookmarks => new Bookmarks(this);
        public OMaths OMaths => new OMaths(this, () => Maths.OrderBy(m => m.R.s).ToList());
        public Tables Tables => new Tables(this, () => TablesIn(0, Chars.Count));

        public Range Range(ref object Start, ref object End) =>
            new Range(this, Start is int s ? s : 0, End is int e ? e : Chars.Count);

        public void Activate()
        {
            Alive();
            App.Activated(this);
        }

        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) => Close(SaveChanges, OriginalFormat, RouteDocument);

        // Without Word's prompt, a missing SaveChanges means the changes are not saved.
        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            Alive();
            if (!App.BeforeClose(this)) return;
            if (SaveChanges is true || SaveChanges is int i && i == -1) Save();
            closed = true;
            App.Remove(this);
        }

        public void Save()
        {
            Alive();
            // Word shows its Save As dialog for a document that has never been saved, but this
            // stub throws instead.
            if (Path == null) throw Application.Err("The document has never been saved; give it a name with SaveAs2.");
            Docx.Save(this, Path);
        }

        public void SaveAs2(object FileName, object FileFormat = null)
        {
            Alive();
            var path = System.IO.Path.GetFullPath((string)FileName);
            switch (FileFormat is WdSaveFormat f ? f : (WdSaveFormat)(-1))
            {
                case WdSaveFormat.wdFormatPDF:
                case WdSaveFormat.wdFormatXPS:
                    throw Application.Err("Rendering to PDF/XPS is Word's renderer, not in the stand-in.");
                case WdSaveFormat.wdFormatHTML:
                    // The HTML file is written but Path stays as it was, unlike Word, whose
                    // SaveAs2 makes the document refer to the file just saved in any format.
                    System.IO.File.WriteAllText(path, Docx.Html(this), Encoding.UTF8);
                    break;
                default:
                    // FileFormat is otherwise ignored here, so every other format, plain text or
                    // .doc included, is written as .docx, unlike Word, which writes the format
                    // asked for.
                    Docx.Save(this, path);
                    Path = path;
                    break;
            }
        }

        internal void Alive()
        {
            if (closed) throw Application.Err("The object has been deleted.");
        }

        internal int Find(object t, char c) => Chars.FindIndex(x => x.C == c && x.T == t);

        // True when the part whose opening mark is at o and whose last character is c holds (or, collapsed, encloses) [s, e).
        internal static bool Hits(int o, int c, int s, int e) => s == e ? o < s && s <= c : s <= c && e > o + 1;

        internal static bool Plain(char c) => c != '\r' && c != '\a' && c != CS && c != CE && c != TS && c != Pic;

        internal void Insert(int p, IList<Ch> add)
        {
            Locked(p, p);
            Chars.InsertRange(p, add);
            int n = add.Count;
            foreach (var r in Live())
            {
                bool moveEnd = r.e > p;
                if (r.s > p || r.s == p && moveEnd) r.s += n;
                if (moveEnd) r.e += n;
            }
        }

        // Cell and row marks stay, as in Word; a content control goes only when both of its marks are in the range.
        internal void Delete(int a, int b)
        {
            if (a >= b) return;
            Locked(a, b);
            var gone = new List<int>();
            for (int i = a; i < b; i++)
            {
                var c = Chars[i];
                if (c.C == '\a' || c.C == TS) continue;
                if (c.C == CS || c.C == CE)
                {
                    int j = Find(c.T, c.C == CS ? CE : CS);
                    if (j < a || j >= b) continue;
                    if (((ContentControl)c.T).LockContentControl) throw Application.Err("The content control cannot be deleted.");
                }
                gone.Add(i);
            }
            RemoveAt(gone);
        }

        internal void RemoveAt(List<int> gone)
        {
            for (int k = gone.Count - 1; k >= 0; k--)
            {
                int i = gone[k];
                Chars.RemoveAt(i);
                foreach (var r in Live())
                {
                    if (r.s > i) r.s--;
                    if (r.e > i) r.e--;
                }
            }
            Maths.RemoveAll(m => m.R.s == m.R.e);
        }

        void Locked(int s, int e)
        {
            if (Enclosing(s, e).Any(cc => cc.LockContents)) throw Application.Err("This content control's contents are locked.");
        }

        List<Range> Live()
        {
            var l = new List<Range>();
            Anchors.RemoveAll(w => !w.TryGetTarget(out _));
            foreach (var w in Anchors)
                if (w.TryGetTarget(out var r)) l.Add(r);
            return l;
        }

        // New text takes the formatting of the text before it (or after it, at the start of a paragraph).
        internal List<Ch> Typed(string text, int p)
        {
            var like = p > 0 && Plain(Chars[p - 1].C) ? Chars[p - 1] : p < Chars.Count && Plain(Chars[p].C) ? Chars[p] : new Ch();
            return (text ?? "").Select(c => c == '\r' ? new Ch { C = c } : new Ch { C = c == '\n' ? '\v' : c, F = like.F, X = like.X }).ToList();
        }

        internal string TextOf(int s, int e)
        {
            var sb = new StringBuilder();
            for (int i = s; i < e && i < Chars.Count; i++)
            {
                char c = Chars[i].C;
                if (c == '\a') sb.Append("\r\a");
                else if (c != CS && c != CE && c != TS) sb.Append(c);
            }
            return sb.ToString();
        }

        internal void SetFlag(int s, int e, byte bit, bool on)
        {
            for (int i = s; i < e; i++)
            {
                var c = Chars[i];
                if (!Plain(c.C)) continue;
                c.F = (byte)(on ? (c.F & ~3) | bit : c.F & ~bit);
                Chars[i] = c;
            }
        }

        // The paragraph marks of every paragraph that [s, e) touches.
        internal IEnumerable<int> ParagraphMarks(int s, int e)
        {
            for (int i = s; i < Chars.Count; i++)
            {
                bool mark = Chars[i].C == '\r' || Chars[i].T is Cell;
                if (mark) yield return i;
                if (mark && i >= e) yield break;
            }
        }

        internal List<ContentControl> CcsIn(int s, int e) =>
            Chars.Select((c, i) => (c, i)).Where(x => x.c.C == CS && x.i >= s && Find(x.c.T, CE) < e).Select(x => (ContentControl)x.c.T).ToList();

        // Content controls around [s, e), outermost first.
        internal List<ContentControl> Enclosing(int s, int e) =>
            Chars.Select((c, i) => (c, i)).Where(x => x.c.C == CS && x.i < s && e <= Find(x.c.T, CE)).Select(x => (ContentControl)x.c.T).ToList();

        internal List<Table> TablesIn(int s, int e) =>
            Chars.Where(c => c.C == TS).Select(c => (Table)c.T).Where(t => { var rows = RowsOf(t); return rows.Count > 0 && Hits(Find(t, TS), rows[rows.Count - 1].C, s, e); }).ToList();

        // Each row with the position of the mark before it (O) and of its own end-of-row mark (C).
        internal List<(Row R, int O, int C)> RowsOf(Table t)
        {
            var l = new List<(Row, int, int)>();
            int o = Find(t, TS);
            for (int i = o + 1; i < Chars.Count; i++)
                if (Chars[i].T is Row r && r.Table == t) { l.Add((r, o, i)); o = i; }
            return l;
        }

        internal (int O, int C) SpanOf(Row row)
        {
            var x = RowsOf(row.Table).First(r => r.R == row);
            return (x.O, x.C);
        }

        internal List<(Cell X, int O, int C)> CellsOf(Row row)
        {
            var (o, c) = SpanOf(row);
            var l = new List<(Cell, int, int)>();
            for (int i = o + 1; i < c; i++)
                if (Chars[i].T is Cell x && x.Row == row) { l.Add((x, o, i)); o = i; }
            return l;
        }

        internal List<Ch> NewRow(Row like, Table t)
        {
            var row = new Row(t) { Props = like?.Props };
            var l = like == null ? new List<Ch>() : CellsOf(like).Select(x => new Ch { C = '\a', T = new Cell(row) { Props = x.X.Props }, X = Chars[x.C].X }).ToList();
            l.Add(new Ch { C = '\a', T = row });
            return l;
        }

        internal void Put(int p, Docx.Reader r)
        {
            Insert(p, r.C);
            foreach (var (s, e) in r.Maths) Maths.Add(new OMath(new Range(this, p + s, p + e)));
            foreach (var (n, s, e) in r.Marks) Marks.Add(new Bookmark(n, new Range(this, p + s, p + e)));
        }
    }
}
