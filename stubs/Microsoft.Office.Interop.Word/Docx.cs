// Stand-in for Word's file handling (Microsoft.Office.Interop.Word): .docx read/write through DocumentFormat.OpenXml, plain HTML, and the host's text dump.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using M = DocumentFormat.OpenXml.Math;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Wp = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace Microsoft.Office.Interop.Word
{
    internal static class Docx
    {
        const string Wns = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        static readonly string DefaultTblPr = $"<w:tblPr xmlns:w=\"{Wns}\"><w:tblW w:w=\"0\" w:type=\"auto\"/><w:tblBorders>" +
            string.Concat(new[] { "top", "left", "bottom", "right", "insideH", "insideV" }.Select(b => $"<w:{b} w:val=\"single\" w:sz=\"4\" w:space=\"0\" w:color=\"auto\"/>")) +
            "</w:tblBorders></w:tblPr>";

        internal static void Load(Document d, string path)
        {
            using (var w = WordprocessingDocument.Open(path, false))
            {
                var mp = w.MainDocumentPart;
                var body = mp.Document.Body;
                var r = new Reader(d, mp);
                r.Blocks(body.Elements());
                if (r.C.Count == 0 || r.C[r.C.Count - 1].C != '\r') r.C.Add(new Ch { C = '\r' });
                var sp = (SectionProperties)body.Elements<SectionProperties>().LastOrDefault()?.CloneNode(true);
                // Header and footer references are removed here, so a loaded document keeps no
                // headers or footers, which Word would keep.
                sp?.RemoveAllChildren<HeaderReference>();
                sp?.RemoveAllChildren<FooterReference>();
                d.SectPr = sp?.OuterXml;
                d.Styles = mp.StyleDefinitionsPart?.Styles?.OuterXml;
                d.Chars.Clear();
                d.Put(0, r);
            }
        }

        internal static void Save(Document d, string path)
        {
            using (var w = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                var mp = w.AddMainDocumentPart();
                var body = new Writer(d, s =>
                {
                    var ip = mp.AddImagePart(s.ContentType);
                    using (var st = new MemoryStream(s.Data)) ip.FeedData(st);
                    return mp.GetIdOfPart(ip);
                }).Body();
                if (d.SectPr != null) body.Append(new SectionProperties(d.SectPr));
                mp.Document = new W.Document(body);
                if (d.Styles != null) mp.AddNewPart<StyleDefinitionsPart>().Styles = new Styles(d.Styles);
            }
        }

        /// <summary>
        /// Only text, tables, sub- and superscript, line breaks, equation text and pictures (as
        /// base64 data URIs) reach the HTML; fonts, styles, alignment and other formatting are left
        /// out, which Word's own HTML output keeps.
        /// </summary>
        internal static string Html(Document d)
        {
            var shapes = new List<InlineShape>();
            var body = new Writer(d, s => { shapes.Add(s); return (shapes.Count - 1).ToString(); }).Body();
            var sb = new StringBuilder($"<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(d.Name)}</title></head><body>\n");
            foreach (var b in body.Elements()) Block(b, sb, "", true, shapes);
            return sb.Append("</body></html>\n").ToString();
        }

        internal static string Describe(Document d)
        {
            var shapes = new List<InlineShape>();
            var body = new Writer(d, s => { shapes.Add(s); return (shapes.Count - 1).ToString(); }).Body();
            var sb = new StringBuilder($"Document \"{d.Name}\"{(d.Path == null ? "" : " (" + d.Path + ")")}\n");
            foreach (var b in body.Elements()) Block(b, sb, "  ", false, shapes);
            var ccs = d.CcsIn(0, d.Chars.Count);
            if (ccs.Count > 0)
                sb.AppendLine("  Content controls: " + string.Join(", ", ccs.Select(c => $"{c.Type.ToString().Substring(16)} \"{c.Tag}\"" +
                    (c.LockContents ? " contents-locked" : "") + (c.LockContentControl ? " control-locked" : ""))));
            if (d.Maths.Count > 0)
                sb.AppendLine("  Equations: " + string.Join(" | ", d.Maths.OrderBy(m => m.R.s).Select(m => d.TextOf(m.R.s, m.R.e) + (m.BuiltUp ? " (built up)" : ""))));
            if (d.Marks.Count > 0) sb.AppendLine("  Bookmarks: " + string.Join(", ", d.Marks.Select(b => $"{b.Name} \"{d.TextOf(b.R.s, b.R.e)}\"")));
            if (shapes.Count > 0) sb.AppendLine("  Pictures: " + string.Join(", ", shapes.Select(s => $"{s.Width}x{s.Height} {s.ContentType}")));
            return sb.ToString();
        }

        static void Block(OpenXmlElement el, StringBuilder sb, string ind, bool html, List<InlineShape> shapes)
        {
            switch (el)
            {
                case Paragraph p:
                    sb.Append(html ? "<p>" + Inline(p, true, shapes) + "</p>\n" : ind + "P: " + Inline(p, false, shapes) + "\n");
                    break;
                case W.Table t:
                    sb.Append(html ? "<table border=\"1\">\n" : ind + "Table:\n");
                    foreach (var tr in t.Elements<TableRow>())
                    {
                        var cells = tr.Elements<TableCell>().Select(tc =>
                        {
                            if (!html) return string.Join(" / ", tc.Elements<Paragraph>().Select(p => Inline(p, false, shapes)));
                            var c = new StringBuilder();
                            foreach (var b in tc.Elements()) Block(b, c, "", true, shapes);
                            return c.ToString();
                        });
                        sb.Append(html ? "<tr>" + string.Concat(cells.Select(c => "<td>" + c + "</td>")) + "</tr>\n" : ind + "  | " + string.Join(" | ", cells) + " |\n");
                    }
                    if (html) sb.Append("</table>\n");
                    break;
                case SdtBlock s:
                    if (!html) sb.Append(ind + "[" + Tag(s.SdtProperties) + "]\n");
                    foreach (var b in s.SdtContentBlock.Elements()) Block(b, sb, ind + "  ", html, shapes);
                    break;
            }
        }

        static string Inline(OpenXmlElement box, bool html, List<InlineShape> shapes)
        {
            var sb = new StringBuilder();
            foreach (var e in box.Elements())
                switch (e)
                {
                    case Run r:
                        var t = new StringBuilder();
                        foreach (var x in r.Elements())
                            if (x is Text tx) t.Append(html ? WebUtility.HtmlEncode(tx.Text) : tx.Text);
                            else if (x is TabChar) t.Append('\t');
                            else if (x is Break) t.Append(html ? "<br>" : " / ");
                            else if (x is Drawing dr)
                            {
                                var s = shapes[int.Parse(dr.Descendants<A.Blip>().First().Embed)];
                                t.Append(html ? $"<img src=\"data:{s.ContentType};base64,{Convert.ToBase64String(s.Data)}\" width=\"{s.Width}\" height=\"{s.Height}\">" : $"[picture {s.Width}x{s.Height}]");
                            }
                        var va = r.RunProperties?.VerticalTextAlignment?.Val?.Value;
                        if (va == VerticalPositionValues.Subscript) sb.Append(html ? $"<sub>{t}</sub>" : $"_{{{t}}}");
                        else if (va == VerticalPositionValues.Superscript) sb.Append(html ? $"<sup>{t}</sup>" : $"^{{{t}}}");
                        else sb.Append(t);
                        break;
                    case SdtRun s:
                        var inner = Inline(s.SdtContentRun, html, shapes);
                        sb.Append(html ? inner : "[" + Tag(s.SdtProperties) + ": " + inner + "]");
                        break;
                    case M.OfficeMath m:
                        var lin = string.Concat(m.Descendants<M.Text>().Select(x => x.Text));
                        sb.Append(html ? "<i>" + WebUtility.HtmlEncode(lin) + "</i>" : "$" + lin + "$");
                        break;
                }
            return sb.ToString();
        }

        static string Tag(SdtProperties pr) => pr?.GetFirstChild<W.Tag>()?.Val?.Value ?? "";

        internal static void Align(Document d, int i, int value)
        {
            var c = d.Chars[i];
            var pp = c.X == null ? new ParagraphProperties() : new ParagraphProperties(c.X);
            // Only values 0 to 3 (left, center, right, justify) are mapped; Word's other
            // WdParagraphAlignment values, such as 4 for distribute, throw
            // IndexOutOfRangeException in this stub.
            pp.Justification = new Justification { Val = new[] { JustificationValues.Left, JustificationValues.Center, JustificationValues.Right, JustificationValues.Both }[value] };
            c.X = pp.OuterXml;
            d.Chars[i] = c;
        }

        internal static string BottomPadding(string props, float points)
        {
            var tp = new TableProperties(props ?? DefaultTblPr);
            (tp.TableCellMarginDefault ??= new TableCellMarginDefault()).BottomMargin =
                new BottomMargin { Width = ((int)Math.Round(points * 20)).ToString(), Type = TableWidthUnitValues.Dxa };
            return tp.OuterXml;
        }

        // Takes a flat package, a w:document, or one block element; the last paragraph mark joins the paragraph it lands in.
        internal static Reader Fragment(Document d, string xml)
        {
            XNamespace w = Wns;
            var x = XElement.Parse(xml);
            var b = x.DescendantsAndSelf(w + "body").FirstOrDefault();
            var items = b != null ? b.Elements().Where(e => e.Name != w + "sectPr") : new[] { x };
            var body = new Body(new XElement(w + "body", new XAttribute(XNamespace.Xmlns + "w", Wns), items).ToString(SaveOptions.DisableFormatting));
            var r = new Reader(d, null);
            r.Blocks(body.Elements());
            if (r.C.Count > 0 && r.C[r.C.Count - 1].C == '\r') r.C.RemoveAt(r.C.Count - 1);
            return r;
        }

        internal sealed class Reader
        {
            internal readonly List<Ch> C = new List<Ch>();
            internal readonly List<(int, int)> Maths = new List<(int, int)>();
            internal readonly List<(string, int, int)> Marks = new List<(string, int, int)>();
            readonly Dictionary<string, (string, int)> open = new Dictionary<string, (string, int)>();
            readonly Document d;
            readonly MainDocumentPart part;

            internal Reader(Document d, MainDocumentPart part)
            {
                this.d = d;
                this.part = part;
            }

            internal void Blocks(IEnumerable<OpenXmlElement> els)
            {
                foreach (var el in els)
                    switch (el)
                    {
                        case Paragraph p:
                            Inline(p.Elements());
                            C.Add(new Ch { C = '\r', X = p.ParagraphProperties?.OuterXml });
                            break;
                        case W.Table t:
                            ReadTable(t);
                            break;
                        case SdtBlock s:
                            Sdt(s.SdtProperties, () => Blocks(s.SdtContentBlock?.Elements() ?? Enumerable.Empty<OpenXmlElement>()));
                            break;
                        default:
                            Mark(el);
                            break;
                    }
            }

            void Inline(IEnumerable<OpenXmlElement> els)
            {
                foreach (var el in els)
                    switch (el)
                    {
                        case Run r:
                            ReadRun(r);
                            break;
                        case SdtRun s:
                            Sdt(s.SdtProperties, () => Inline(s.SdtContentRun?.Elements() ?? Enumerable.Empty<OpenXmlElement>()));
                            break;
                        case M.Paragraph mp:
                            Inline(mp.Elements());
                            break;
                        case M.OfficeMath m:
                            ReadMath(m);
                            break;
                        // The hyperlink's runs are kept but the link itself is lost, so it is
                        // saved back as plain text, whereas Word keeps it as a hyperlink.
                        case Hyperlink h:
                            Inline(h.Elements());
                            break;
                        // Any other element, such as a simple field, a tracked insertion or a
                        // smart tag, is dropped together with all the text inside it, whereas Word
                        // would show that text.
                        default:
                            Mark(el);
                            break;
                    }
            }

            /// <summary>
            /// Every w:br, including page and column breaks, becomes '\v' and is written back as a
            /// plain line break, unlike Word, which keeps the break's type.
            /// </summary>
            void ReadRun(Run r)
            {
                var rp = (RunProperties)r.RunProperties?.CloneNode(true);
                var va = rp?.VerticalTextAlignment?.Val?.Value;
                byte f = (byte)(va == VerticalPositionValues.Subscript ? 1 : va == VerticalPositionValues.Superscript ? 2 : 0);
                if (rp != null) rp.VerticalTextAlignment = null;
                string x = rp != null && rp.HasChildren ? rp.OuterXml : null;
                foreach (var e in r.Elements())
                    if (e is Text t) C.AddRange(t.Text.Select(c => new Ch { C = c, F = f, X = x }));
                    else if (e is TabChar || e is Break) C.Add(new Ch { C = e is TabChar ? '\t' : '\v', F = f, X = x });
                    else if (e is Drawing dr && ReadPicture(dr) is InlineShape s) C.Add(new Ch { C = Document.Pic, T = s });
            }

            /// <summary>
            /// Drawings without an embedded image part, such as shapes or linked pictures, give
            /// null and vanish from the text, whereas Word keeps them.
            /// </summary>
            InlineShape ReadPicture(Drawing dr)
            {
                var id = dr.Descendants<A.Blip>().FirstOrDefault()?.Embed?.Value;
                if (part == null || id == null || !part.TryGetPartById(id, out var p) || !(p is ImagePart ip)) return null;
                var ms = new MemoryStream();
                using (var st = ip.GetStream()) st.CopyTo(ms);
                var ext = dr.Descendants<Wp.Extent>().FirstOrDefault();
                return new InlineShape(ms.ToArray(), ip.ContentType, (int)((ext?.Cx?.Value ?? 0) / 9525), (int)((ext?.Cy?.Value ?? 0) / 9525));
            }

            // The stand-in keeps an equation as its text: a built-up equation's structure is flattened.
            void ReadMath(M.OfficeMath m)
            {
                int s = C.Count;
                foreach (var e in m.Elements())
                    if (e is BookmarkStart || e is BookmarkEnd) Mark(e);
                    else foreach (var t in e.Descendants().OfType<OpenXmlLeafTextElement>().Where(t => t is M.Text || t is Text)) C.AddRange(t.Text.Select(c => new Ch { C = c }));
                if (C.Count > s) Maths.Add((s, C.Count));
            }

            void ReadTable(W.Table t)
            {
                var tb = new Table(d) { Props = t.GetFirstChild<TableProperties>()?.OuterXml, Grid = t.GetFirstChild<TableGrid>()?.OuterXml };
                C.Add(new Ch { C = Document.TS, T = tb });
                foreach (var tr in t.Elements<TableRow>())
                {
                    var row = new Row(tb) { Props = tr.TableRowProperties?.OuterXml };
                    foreach (var tc in tr.Elements<TableCell>())
                    {
                        int start = C.Count;
                        Blocks(tc.Elements());
                        var end = new Ch { C = '\a', T = new Cell(row) { Props = tc.TableCellProperties?.OuterXml } };
                        if (C.Count > start && C[C.Count - 1].C == '\r')
                        {
                            end.X = C[C.Count - 1].X;
                            C.RemoveAt(C.Count - 1);
                        }
                        C.Add(end);
                    }
                    C.Add(new Ch { C = '\a', T = row });
                }
            }

            void Sdt(SdtProperties pr, Action content)
            {
                var lk = pr?.GetFirstChild<Lock>()?.Val?.Value;
                // Plain text, drop-down, combo box, date and check box controls all come in as
                // rich text, whereas Word keeps their own types.
                var type = pr?.GetFirstChild<SdtContentPicture>() != null ? WdContentControlType.wdContentControlPicture
                    : pr?.GetFirstChild<SdtContentGroup>() != null ? WdContentControlType.wdContentControlGroup : WdContentControlType.wdContentControlRichText;
                var cc = new ContentControl(d, type)
                {
                    Tag = pr?.GetFirstChild<W.Tag>()?.Val?.Value ?? "",
                    Title = pr?.GetFirstChild<SdtAlias>()?.Val?.Value ?? "",
                    LockContents = lk == LockingValues.ContentLocked || lk == LockingValues.SdtContentLocked,
                    LockContentControl = lk == LockingValues.SdtLocked || lk == LockingValues.SdtContentLocked,
                };
                C.Add(new Ch { C = Document.CS, T = cc });
                content();
                C.Add(new Ch { C = Document.CE, T = cc });
            }

            void Mark(OpenXmlElement el)
            {
                if (el is BookmarkStart bs && bs.Id != null) open[bs.Id] = (bs.Name, C.Count);
                else if (el is BookmarkEnd be && be.Id != null && open.TryGetValue(be.Id, out var v))
                {
                    open.Remove(be.Id);
                    Marks.Add((v.Item1, v.Item2, C.Count));
                }
            }
        }

        internal sealed class Writer
        {
            readonly Document d;
            readonly List<Ch> c;
            readonly Func<InlineShape, string> rel;
            readonly List<(int Pos, OpenXmlElement El)> marks;
            readonly HashSet<int> mathStarts;
            int next, pics;

            internal Writer(Document d, Func<InlineShape, string> rel)
            {
                this.d = d;
                this.rel = rel;
                c = d.Chars;
                marks = d.Marks.SelectMany((b, i) => new[] { (b.R.s, (OpenXmlElement)new BookmarkStart { Id = i.ToString(), Name = b.Name }), (b.R.e, new BookmarkEnd { Id = i.ToString() }) })
                    .OrderBy(m => m.Item1).ToList();
                mathStarts = new HashSet<int>(d.Maths.Select(m => m.R.s));
            }

            internal Body Body()
            {
                var body = new Body(Blocks(0, c.Count, null, false));
                var last = body.Descendants<Paragraph>().LastOrDefault();
                if (last != null) Marks(int.MaxValue, last);
                return body;
            }

            List<OpenXmlElement> Blocks(int i, int end, string lastPPr, bool cell)
            {
                var res = new List<OpenXmlElement>();
                Paragraph p = null;
                while (i < end)
                {
                    var ch = c[i];
                    if (ch.C == '\r')
                    {
                        Marks(i, p ??= new Paragraph());
                        res.Add(Close(p, ch.X));
                        p = null;
                        i++;
                    }
                    else if (ch.C == Document.TS || ch.C == Document.CS && IsBlock(i, out _))
                    {
                        if (p != null) res.Add(p);
                        p = null;
                        if (ch.C == Document.TS) res.Add(WriteTable((Table)ch.T, ref i));
                        else
                        {
                            IsBlock(i, out int ce);
                            res.Add(new SdtBlock(Props((ContentControl)ch.T), new SdtContentBlock(Blocks(i + 1, ce, null, false))));
                            i = ce + 1;
                        }
                    }
                    else i = Inline(p ??= new Paragraph(), i, end, false);
                }
                if (p != null || cell) res.Add(Close(p ?? new Paragraph(), lastPPr));
                return res;
            }

            static Paragraph Close(Paragraph p, string pPr)
            {
                if (pPr != null) p.PrependChild(new ParagraphProperties(pPr));
                return p;
            }

            int Inline(OpenXmlElement box, int i, int end, bool math)
            {
                while (i < end)
                {
                    Marks(i, box);
                    var ch = c[i];
                    if (ch.C == '\r' || ch.C == Document.TS || ch.C == Document.CS && IsBlock(i, out _) || math && !Document.Plain(ch.C)) return i;
                    if (!math && mathStarts.Contains(i) && Document.Plain(ch.C))
                    {
                        var om = new M.OfficeMath();
                        i = Inline(om, i, Math.Min(end, d.Maths.Where(m => m.R.s == i).Max(m => m.R.e)), true);
                        box.Append(om);
                    }
                    else if (ch.C == Document.CS)
                    {
                        IsBlock(i, out int ce);
                        var content = new SdtContentRun();
                        Inline(content, i + 1, ce, false);
                        box.Append(new SdtRun(Props((ContentControl)ch.T), content));
                        i = ce + 1;
                    }
                    else if (ch.C == Document.Pic)
                    {
                        box.Append(new Run(Picture((InlineShape)ch.T)));
                        i++;
                    }
                    else if (!Document.Plain(ch.C)) i++;
                    else
                    {
                        int k = i + 1;
                        while (k < end && Document.Plain(c[k].C) && c[k].F == ch.F && c[k].X == ch.X && (math || !mathStarts.Contains(k)) && !(next < marks.Count && marks[next].Pos <= k)) k++;
                        box.Append(math ? new M.Run(new M.Text(new string(c.GetRange(i, k - i).Select(x => x.C).ToArray())) { Space = SpaceProcessingModeValues.Preserve }) : (OpenXmlElement)TextRun(i, k));
                        i = k;
                    }
                }
                return i;
            }

            Run TextRun(int i, int k)
            {
                var r = new Run();
                var ch = c[i];
                var rp = ch.X == null ? null : new RunProperties(ch.X);
                if ((ch.F & 3) != 0)
                    (rp ??= new RunProperties()).VerticalTextAlignment = new VerticalTextAlignment { Val = (ch.F & 1) != 0 ? VerticalPositionValues.Subscript : VerticalPositionValues.Superscript };
                if (rp != null) r.Append(rp);
                var sb = new StringBuilder();
                for (int j = i; j <= k; j++)
                {
                    char x = j < k ? c[j].C : '\0';
                    if (j < k && x != '\t' && x != '\v')
                    {
                        sb.Append(x);
                        continue;
                    }
                    if (sb.Length > 0) r.Append(new Text(sb.ToString()) { Space = SpaceProcessingModeValues.Preserve });
                    sb.Clear();
                    if (x == '\t') r.Append(new TabChar());
                    else if (x == '\v') r.Append(new Break());
                }
                return r;
            }

            bool IsBlock(int i, out int ce)
            {
                ce = Math.Max(i, d.Find(c[i].T, Document.CE));
                for (int k = i + 1; k < ce; k++)
                    if (c[k].C == '\r' || c[k].C == Document.TS || c[k].C == '\a') return true;
                return false;
            }

            void Marks(int i, OpenXmlElement box)
            {
                while (next < marks.Count && marks[next].Pos <= i) box.Append(marks[next++].El);
            }

            W.Table WriteTable(Table t, ref int i)
            {
                var rows = d.RowsOf(t);
                var tbl = new W.Table(new TableProperties(t.Props ?? DefaultTblPr));
                int cols = Math.Max(1, rows.Count == 0 ? 1 : rows.Max(r => d.CellsOf(r.R).Count));
                tbl.Append(t.Grid != null ? new TableGrid(t.Grid) : new TableGrid(Enumerable.Range(0, cols).Select(_ => new GridColumn { Width = (9000 / cols).ToString() })));
                foreach (var (row, _, _) in rows)
                {
                    var tr = new TableRow();
                    if (row.Props != null) tr.Append(new TableRowProperties(row.Props));
                    foreach (var (cell, o, cm) in d.CellsOf(row))
                    {
                        var tc = new TableCell();
                        if (cell.Props != null) tc.Append(new TableCellProperties(cell.Props));
                        tc.Append(Blocks(o + 1, cm, c[cm].X, true));
                        tr.Append(tc);
                    }
                    tbl.Append(tr);
                }
                i = rows.Count > 0 ? rows[rows.Count - 1].C + 1 : i + 1;
                return tbl;
            }

            static SdtProperties Props(ContentControl cc)
            {
                var pr = new SdtProperties(new SdtAlias { Val = cc.Title }, new W.Tag { Val = cc.Tag }, new SdtId { Val = cc.Id });
                if (cc.LockContents || cc.LockContentControl)
                    pr.Append(new Lock { Val = cc.LockContents && cc.LockContentControl ? LockingValues.SdtContentLocked : cc.LockContents ? LockingValues.ContentLocked : LockingValues.SdtLocked });
                if (cc.Type == WdContentControlType.wdContentControlPicture) pr.Append(new SdtContentPicture());
                else if (cc.Type == WdContentControlType.wdContentControlGroup) pr.Append(new SdtContentGroup());
                return pr;
            }

            Drawing Picture(InlineShape s)
            {
                long cx = s.Width * 9525L, cy = s.Height * 9525L;
                int n = ++pics;
                return new Drawing($"<w:drawing xmlns:w=\"{Wns}\"><wp:inline xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\">" +
                    $"<wp:extent cx=\"{cx}\" cy=\"{cy}\"/><wp:docPr id=\"{n}\" name=\"Picture {n}\"/>" +
                    "<a:graphic xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">" +
                    $"<pic:pic xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:nvPicPr><pic:cNvPr id=\"{n}\" name=\"Picture {n}\"/><pic:cNvPicPr/></pic:nvPicPr>" +
                    $"<pic:blipFill><a:blip r:embed=\"{rel(s)}\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>" +
                    $"<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"{cx}\" cy=\"{cy}\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr>" +
                    "</pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing>");
            }
        }
    }
}
