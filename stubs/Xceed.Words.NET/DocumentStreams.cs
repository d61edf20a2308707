// Part of the DocX replacement (Xceed.Words.NET): the font, border and formatting types FormulaReportExporter reaches through `using DocumentStreams;`.
using System.Drawing;

namespace DocumentStreams
{
    public enum DocXLoadMode { Document }

    public enum TableAutofitMode { Window }

    // Border widths in eighths of a point.
    public enum BorderUnit { one = 4 }

    public sealed class FontSpec
    {
        internal readonly string Name;
        public FontSpec(string name) { Name = name; }
    }

    public sealed class CellBorder
    {
        internal readonly Xceed.Words.NET.BorderStyle Style;
        internal readonly BorderUnit Size;
        internal readonly int Space;
        internal readonly Color Color;

        public CellBorder(Xceed.Words.NET.BorderStyle style, BorderUnit size, int space, Color color)
        {
            Style = style;
            Size = size;
            Space = space;
            Color = color;
        }
    }

    public sealed class ScriptFormat
    {
        public Xceed.Words.NET.Script Script { get; set; }
    }
}
