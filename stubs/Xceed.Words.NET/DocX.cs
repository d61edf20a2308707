// Replacement for the DocX library (Xceed.Words.NET), not served: the members FormulaReportExporter calls, kept as DocumentFormat.OpenXml elements.
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using M = DocumentFormat.OpenXml.Math;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Xceed.Words.NET
{
    /// <summary>
    /// Imitates the DocX library by building a DocumentFormat.OpenXml body in memory. AddTable
    /// makes a W.Table that joins the body and the Tables list only through InsertTable. SaveAs
    /// writes a copy of the body, with a trailing paragraph and section properties added, as a new
    /// WordprocessingDocument. Wrap stores the Row, Cell and Paragraph wrappers on their Open XML
    /// elements as annotations, so asking for the same element again gives the same wrapper, which
    /// keeps a paragraph's last appended runs and font between calls. Lengths given in points
    /// become twentieths of a point through Tw, and percentages become fiftieths of a percent for
    /// Pct widths.
    /// </summary>
    public enum BorderStyle { Tcbs_none, Tcbs_single, Tcbs_thick }
    public enum Script { none, subscript, superscript }
    public enum TableDesign { TableGrid }
    public enum TableBorderType { Top, Bottom, Left, Right, InsideH, InsideV }
    public enum TableCellBorderType { Bottom, Left }
    public enum Alignment { left, right }
    public enum DocumentTypes { Document }
    public enum AutoFit { Window }

    // Border widths in eighths of a point.
    public enum BorderSize { one = 4 }

    public sealed class Border
    {
        internal readonly BorderStyle Style;
        internal readonly BorderSize Size;
        internal readonly int Space;
        internal readonly System.Drawing.Color Color;

        public Border(BorderStyle style, BorderSize size, int space, System.Drawing.Color color)
        {
            Style = style;
            Size = size;
            Space = space;
            Color = color;
        }
    }

    /// <summary>
    /// Only Script is carried in this stub; Xceed's Formatting also holds font, size, colour, bold
    /// and other run settings, which this stub leaves to Paragraph's own methods.
    /// </summary>
    public sealed class Formatting
    {
        public Script Script { get; set; }
    }

    public sealed class DocX : IDisposable
    {
        internal const float PageWidth = 612f;
        W.Body body = new W.Body();
        readonly List<Table> tables = new List<Table>();

        DocX() { }

        // The document lives in memory until SaveAs; the name given here is not written to.
        public static DocX Create(string filename, DocumentTypes documentType) => new DocX();

        public float MarginLeft { get; set; } = 72f;
        public float MarginRight { get; set; } = 72f;
        public float MarginTop { get; set; } = 72f;
        public float MarginBottom { get; set; } = 72f;

        public Table AddTable(int rowCount, int columnCount) => new Table(this, rowCount, columnCount);

        public Table InsertTable(Table t)
        {
            body.Append(t.X);
            tables.Add(t);
            return t;
        }

        public List<Table> Tables => tables;

        public string Xml => body.OuterXml;

        /// <summary>
        /// The page is always Letter size, 12240 by 15840 twentieths of a point, with header and
        /// footer 720 from the edges, and only the margins come from the document; Xceed writes the
        /// section settings the document holds.
        /// </summary>
        public void SaveAs(string filename)
        {
            var b = (W.Body)body.CloneNode(true);
            if (!(b.LastChild is W.Paragraph)) b.Append(new W.Paragraph());
            b.Append(new W.SectionProperties(new W.PageSize { Width = 12240, Height = 15840 },
                new W.PageMargin { Left = Tw(MarginLeft), Right = Tw(MarginRight), Top = (int)Tw(MarginTop), Bottom = (int)Tw(MarginBottom), Header = 720, Footer = 720, Gutter = 0 }));
            using (var w = WordprocessingDocument.Create(filename, WordprocessingDocumentType.Document))
                w.AddMainDocumentPart().Document = new W.Document(b);
        }

        public void Dispose()
        {
            body = new W.Body();
            tables.Clear();
        }

        internal static uint Tw(double points) => (uint)Math.Round(points * 20);

        internal static T Wrap<T>(OpenXmlElement e, Func<T> make) where T : class
        {
            var w = e.Annotation<T>();
            if (w == null) e.AddAnnotation(w = make());
            return w;
        }

        internal static TB OpenXmlBorder<TB>(Border b) where TB : W.BorderType, new() =>
            new TB { Val = b.Style == BorderStyle.Tcbs_single ? W.BorderValues.Single : b.Style == BorderStyle.Tcbs_thick ? W.BorderValues.Thick : W.BorderValues.None, Size = (uint)b.Size, Space = (uint)b.Space, Color = $"{b.Color.R:X2}{b.Color.G:X2}{b.Color.B:X2}" };
    }

    public sealed class Table
    {
        internal readonly W.Table X;
        readonly DocX doc;
        readonly int columns;
        float[] widths;

        internal Table(DocX doc, int rows, int columns)
        {
            this.doc = doc;
            this.columns = columns;
            X = new W.Table(new W.TableProperties(), new W.TableGrid(Enumerable.Range(0, columns).Select(_ => new W.GridColumn { Width = (9000 / columns).ToString() })));
            X.AddAnnotation(this);
            for (int i = 0; i < rows; i++) InsertRow(i);
        }

        W.TableProperties Pr => X.GetFirstChild<W.TableProperties>();

        // The grid design: a single line on every edge, set as explicit borders, so no style part is needed.
        public TableDesign Design
        {
            set
            {
                var line = new Border(BorderStyle.Tcbs_single, BorderSize.one, 0, System.Drawing.Color.Black);
                foreach (TableBorderType t in Enum.GetValues(typeof(TableBorderType))) SetBorder(t, line);
            }
        }

        public void SetBorder(TableBorderType borderType, Border border)
        {
            var b = Pr.TableBorders ??= new W.TableBorders();
            switch (borderType)
            {
                case TableBorderType.Top: b.TopBorder = DocX.OpenXmlBorder<W.TopBorder>(border); break;
                case TableBorderType.Bottom: b.BottomBorder = DocX.OpenXmlBorder<W.BottomBorder>(border); break;
                case TableBorderType.Left: b.LeftBorder = DocX.OpenXmlBorder<W.LeftBorder>(border); break;
                case TableBorderType.Right: b.RightBorder = DocX.OpenXmlBorder<W.RightBorder>(border); break;
                case TableBorderType.InsideH: b.InsideHorizontalBorder = DocX.OpenXmlBorder<W.InsideHorizontalBorder>(border); break;
                case TableBorderType.InsideV: b.InsideVerticalBorder = DocX.OpenXmlBorder<W.InsideVerticalBorder>(border); break;
            }
        }

        // Window: the table spans the width between the margins.
        public AutoFit AutoFit
        {
            set => Pr.TableWidth = new W.TableWidth { Width = "5000", Type = W.TableWidthUnitValues.Pct };
        }

        // totalWidth in points; without it the width between the page margins.
        public void SetWidthsPercentage(float[] percentages, float? totalWidth)
        {
            widths = percentages;
            float total = totalWidth ?? DocX.PageWidth - doc.MarginLeft - doc.MarginRight;
            var grid = X.GetFirstChild<W.TableGrid>();
            grid.RemoveAllChildren();
            foreach (var p in percentages) grid.Append(new W.GridColumn { Width = DocX.Tw(total * p / 100).ToString() });
            foreach (var row in X.Elements<W.TableRow>())
            {
                int col = 0;
                foreach (var cell in row.Elements<W.TableCell>())
                {
                    int span = cell.TableCellProperties?.GridSpan?.Val?.Value ?? 1;
                    SetWidth(cell, percentages.Skip(col).Take(span).Sum());
                    col += span;
                }
            }
        }

        internal static void SetWidth(W.TableCell cell, float percent) =>
            (cell.TableCellProperties ??= new W.TableCellProperties()).TableCellWidth = new W.TableCellWidth { Width = ((int)Math.Round(percent * 50)).ToString(), Type = W.TableWidthUnitValues.Pct };

        public Row InsertRow(int index)
        {
            var tr = new W.TableRow();
            for (int c = 0; c < columns; c++)
            {
                var tc = new W.TableCell(new W.Paragraph());
                if (widths != null && c < widths.Length) SetWidth(tc, widths[c]);
                tr.Append(tc);
            }
            var rows = X.Elements<W.TableRow>().ToList();
            if (index < rows.Count) X.InsertBefore(tr, rows[index]);
            else X.Append(tr);
            return Row.Of(tr);
        }

        public List<Row> Rows => X.Elements<W.TableRow>().Select(Row.Of).ToList();

        public int RowCount => X.Elements<W.TableRow>().Count();

        public string Xml => X.OuterXml;
    }

    public sealed class Row
    {
        readonly W.TableRow x;
        Row(W.TableRow x) { this.x = x; }
        internal static Row Of(W.TableRow r) => DocX.Wrap(r, () => new Row(r));

        public List<Cell> Cells => x.Elements<W.TableCell>().Select(Cell.Of).ToList();

        // Points, as an exact row height.
        public double Height
        {
            set
            {
                var pr = x.TableRowProperties ??= new W.TableRowProperties();
                pr.RemoveAllChildren<W.TableRowHeight>();
                pr.Append(new W.TableRowHeight { Val = DocX.Tw(value), HeightType = W.HeightRuleValues.Exact });
            }
        }

        // The merged cells' text moves into the first one, which then spans their grid columns.
        public void MergeCells(int startIndex, int endIndex)
        {
            var cells = x.Elements<W.TableCell>().ToList();
            var first = cells[startIndex];
            int span = 0;
            float percent = 0;
            bool widths = true;
            for (int i = startIndex; i <= endIndex && i < cells.Count; i++)
            {
                var pr = cells[i].TableCellProperties;
                span += pr?.GridSpan?.Val?.Value ?? 1;
                var w = pr?.TableCellWidth;
                if (w?.Type?.Value == W.TableWidthUnitValues.Pct) percent += int.Parse(w.Width) / 50f; else widths = false;
                if (i == startIndex) continue;
                foreach (var p in cells[i].Elements<W.Paragraph>().Where(p => p.Elements().Any(e => !(e is W.ParagraphProperties))).ToList())
                    first.Append(p.CloneNode(true));
                cells[i].Remove();
            }
            (first.TableCellProperties ??= new W.TableCellProperties()).GridSpan = new W.GridSpan { Val = span };
            if (widths) Table.SetWidth(first, percent);
        }
    }

    public sealed class Cell
    {
        readonly W.TableCell x;
        Cell(W.TableCell x) { this.x = x; }
        internal static Cell Of(W.TableCell c) => DocX.Wrap(c, () => new Cell(c));

        public List<Paragraph> Paragraphs => x.Elements<W.Paragraph>().Select(Paragraph.Of).ToList();

        public void SetBorder(TableCellBorderType borderType, Border border)
        {
            var b = (x.TableCellProperties ??= new W.TableCellProperties()).TableCellBorders ??= new W.TableCellBorders();
            if (borderType == TableCellBorderType.Bottom) b.BottomBorder = DocX.OpenXmlBorder<W.BottomBorder>(border);
            else b.LeftBorder = DocX.OpenXmlBorder<W.LeftBorder>(border);
        }
    }

    // As in DocX, Color/Bold/Italic/FontSize format the text of the last Append; Font sets the paragraph's typeface.
    public sealed class Paragraph
    {
        readonly W.Paragraph x;
        List<W.Run> last = new List<W.Run>();
        System.Drawing.FontFamily font;
        Paragraph(W.Paragraph x) { this.x = x; }
        internal static Paragraph Of(W.Paragraph p) => DocX.Wrap(p, () => new Paragraph(p));

        public Paragraph Append(string text) => Append(text, null);

        public Paragraph Append(string text, Formatting formatting)
        {
            var r = new W.Run(new W.Text(text ?? "") { Space = SpaceProcessingModeValues.Preserve });
            if (font != null) Pr(r).RunFonts = Fonts();
            if (formatting != null && formatting.Script != Script.none)
                Pr(r).VerticalTextAlignment = new W.VerticalTextAlignment { Val = formatting.Script == Script.subscript ? W.VerticalPositionValues.Subscript : W.VerticalPositionValues.Superscript };
            x.Append(r);
            last = new List<W.Run> { r };
            return this;
        }

        // An Office Math zone holding the linear text; Word builds it up on opening.
        public Paragraph AppendEquation(string equation)
        {
            x.Append(new M.OfficeMath(new M.Run(new M.Text(equation ?? "") { Space = SpaceProcessingModeValues.Preserve })));
            last = new List<W.Run>();
            return this;
        }

        public Paragraph Color(System.Drawing.Color c) => Format(p => p.Color = new W.Color { Val = $"{c.R:X2}{c.G:X2}{c.B:X2}" });
        public Paragraph Bold() => Format(p => p.Bold = new W.Bold());
        public Paragraph Italic() => Format(p => p.Italic = new W.Italic());
        public Paragraph FontSize(double fontSize) => Format(p => p.FontSize = new W.FontSize { Val = ((int)Math.Round(fontSize * 2)).ToString() });

        public Paragraph Font(System.Drawing.FontFamily fontFamily)
        {
            font = fontFamily;
            foreach (var r in x.Elements<W.Run>()) Pr(r).RunFonts = Fonts();
            return this;
        }

        public Alignment Alignment
        {
            set => (x.ParagraphProperties ??= new W.ParagraphProperties()).Justification = new W.Justification { Val = value == Alignment.left ? W.JustificationValues.Left : W.JustificationValues.Right };
        }

        Paragraph Format(Action<W.RunProperties> set)
        {
            foreach (var r in last) set(Pr(r));
            return this;
        }

        static W.RunProperties Pr(W.Run r) => r.RunProperties ??= new W.RunProperties();

        W.RunFonts Fonts() => new W.RunFonts { Ascii = font.Name, HighAnsi = font.Name, ComplexScript = font.Name };
    }
}
