// Stand-in for Excel's shapes, text boxes, charts and pictures (Microsoft.Office.Interop.Excel). ClosedXML has none of these:
// the stand-in keeps them itself, and Office's drawing (CopyPicture, chart export) becomes a plain picture of the linear text or name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public class Shapes : IEnumerable
    {
        readonly Worksheet ws;
        internal Shapes(Worksheet ws) { this.ws = ws; }
        public int Count => ws.ShapeList.Count;
        public IEnumerator GetEnumerator() => ws.ShapeList.ToList().GetEnumerator();

        public Shape Item(object Index) => Index is string s
            ? ws.ShapeList.FirstOrDefault(x => x.Name.Equals(s, StringComparison.OrdinalIgnoreCase)) ?? throw new COMException("The item with the specified name wasn't found.")
            : ws.ShapeList[Convert.ToInt32(Index) - 1];

        /// <summary>
        /// Orientation is ignored and the box always holds horizontal text, while Excel applies the
        /// orientation given.
        /// </summary>
        public Shape AddTextbox(MsoTextOrientation Orientation, float Left, float Top, float Width, float Height)
        {
            var s = new Shape(ws, "TextBox " + ++ws.ShapeIds) { Left = Left, Top = Top, Width = Width, Height = Height };
            ws.ShapeList.Add(s);
            ws.Wb.Saved = false;
            return s;
        }

        public ShapeRange Range(object Index) => new ShapeRange((Index is Array a ? a.Cast<object>() : new[] { Index }).Select(Item).ToList());
    }

    // A text box shape: position and size in points, its linear text, and whether Office's equation command made it an equation.
    public class Shape
    {
        internal readonly Worksheet Ws;
        string text = "";
        internal bool Fit;
        internal double FontSize = 11;
        internal MsoAutoSize AutoSize;
        internal Shape(Worksheet ws, string name) { Ws = ws; Name = name; Line = new LineFormat(); Fill = new FillFormat(); Box = new TextBox(this); }
        internal readonly TextBox Box;

        public string Name { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public string AlternativeText { get; set; } = "";
        public LineFormat Line { get; }
        public FillFormat Fill { get; }
        public TextFrame2 TextFrame2 => new TextFrame2(this);
        public Range TopLeftCell => Ws.CellAt(Left, Top);
        public bool IsEquation { get; internal set; }
        public string Alignment { get; internal set; } = "";

        public string Text
        {
            get => text;
            set { text = value ?? ""; Resize(); Ws.Wb.Saved = false; }
        }

        // Shape-to-fit sizing from the text: about 0.55 em a character, 1.2 em a line, 7.2 pt of margins.
        internal void Resize()
        {
            if (!Fit && AutoSize != MsoAutoSize.msoAutoSizeShapeToFitText) return;
            var lines = text.Split('\n');
            Width = (float)(7.2 + FontSize * 0.55 * Math.Max(1, lines.Max(l => l.Length)));
            Height = (float)(7.2 + FontSize * 1.2 * lines.Length);
        }

        /// <summary>
        /// Replace is ignored here, and in ShapeRange.Select too, so the shape always replaces the
        /// selection. Excel adds it to the current selection when Replace is false.
        /// </summary>
        public void Select(object Replace = null)
        {
            Ws.Activate();
            Ws.Sel = Box;
        }

        public void Delete()
        {
            Ws.ShapeList.Remove(this);
            if (Ws.Sel == Box || Ws.Sel is ShapeRange sr && sr.L.Contains(this)) Ws.Sel = Ws.Act;
            Ws.Wb.Saved = false;
        }

        // Office draws the shape; here its linear text is drawn plainly into a bitmap that goes onto the clipboard.
        public void CopyPicture(object Appearance = null, object Format = null)
        {
            System.Windows.Forms.Clipboard.SetImage(Picture.Draw(Math.Max(1, (int)(Width * 96 / 72)), Math.Max(1, (int)(Height * 96 / 72)), text, (float)FontSize));
        }
    }

    public class ShapeRange
    {
        internal readonly List<Shape> L;
        internal ShapeRange(List<Shape> l) { L = l; }
        public int Count => L.Count;
        public Shape this[object Index] => Index is string s ? L.First(x => x.Name == s) : L[Convert.ToInt32(Index) - 1];
        public FillFormat Fill => L[0].Fill;
        public TextFrame2 TextFrame2 => L[0].TextFrame2;

        public void Select(object Replace = null)
        {
            L[0].Select();
            L[0].Ws.Sel = L.Count == 1 ? (object)L[0].Box : this;
        }
    }

    // Excel's drawing object of a text box (what Selection gives while the box is selected).
    public class TextBox
    {
        readonly Shape s;
        internal TextBox(Shape s) { this.s = s; }
        public string Text { get => s.Text; set => s.Text = value; }
        public bool AutoSize { get => s.Fit; set { s.Fit = value; s.Resize(); } }
        public ShapeRange ShapeRange => new ShapeRange(new List<Shape> { s });
        public Border Border => new Border(s.Line);
        public Font Font => new Font(p => s.FontSize, (p, v) => { s.FontSize = Convert.ToDouble(v, Xl.Inv); s.Resize(); });
        public void CopyPicture(object Appearance = null, object Format = null) => s.CopyPicture(Appearance, Format);
        public void Delete() => s.Delete();
    }

    public class Border
    {
        readonly LineFormat line;
        internal Border(LineFormat line) { this.line = line; }
        // 0 or xlNone (-4142) hides the line.
        public object LineStyle
        {
            get => line.Visible == MsoTriState.msoFalse ? -4142 : 1;
            set => line.Visible = Convert.ToInt32(value) == 0 || Convert.ToInt32(value) == -4142 ? MsoTriState.msoFalse : MsoTriState.msoTrue;
        }
    }

    public class LineFormat
    {
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
    }

    public class FillFormat
    {
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
        public ColorFormat ForeColor { get; } = new ColorFormat();
        public float Transparency { get; set; }
        internal bool IsSolid;
        public void Solid() => IsSolid = true;
    }

    public class ColorFormat
    {
        public int RGB { get; set; } = 0xFFFFFF;
    }

    public class TextFrame2
    {
        readonly Shape s;
        internal TextFrame2(Shape s) { this.s = s; }
        public MsoAutoSize AutoSize { get => s.AutoSize; set { s.AutoSize = value; s.Resize(); } }
        public TextRange2 TextRange => new TextRange2(s);
    }

    public class TextRange2
    {
        readonly Shape s;
        internal TextRange2(Shape s) { this.s = s; }
        public string Text { get => s.Text; set => s.Text = value; }
        public void Select() => s.Select();
    }

    // A chart: Office renders it; Export writes a plain picture titled with the chart's name.
    public class Chart
    {
        public Chart(Workbook parent, string name) { Parent = parent; Name = name; }
        public string Name { get; set; }
        public object Parent { get; }
        public ChartArea ChartArea => new ChartArea(this);

        /// <summary>
        /// FilterName and Interactive are ignored, and PNG is written whatever the file's
        /// extension. Excel exports in the graphic format named by the filter.
        /// </summary>
        public bool Export(string Filename, object FilterName = null, object Interactive = null)
        {
            using (var bmp = Picture.Draw(480, 288, Name, 14))
                bmp.Save(Filename, ImageFormat.Png);
            return true;
        }
    }

    public class ChartArea
    {
        internal ChartArea(Chart chart) { Parent = chart; }
        public object Parent { get; }
    }

    // A picture on a sheet; Copy puts a plain image showing its name on the clipboard.
    public class Picture
    {
        public Picture(string name) { Name = name; }
        public string Name { get; set; }

        public object Copy()
        {
            System.Windows.Forms.Clipboard.SetImage(Draw(200, 150, Name, 11));
            return true;
        }

        internal static Bitmap Draw(int w, int h, string text, float size)
        {
            var bmp = new Bitmap(w, h);
            using (var g = Graphics.FromImage(bmp))
            using (var font = new System.Drawing.Font(FontFamily.GenericSansSerif, size, GraphicsUnit.Point))
            {
                g.Clear(Color.White);
                g.DrawString(text, font, Brushes.Black, new RectangleF(2, 2, w - 4, h - 4));
            }
            return bmp;
        }
    }
}
