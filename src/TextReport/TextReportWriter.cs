/*
 * Renders report headings, paragraphs and tables as plain text onto a stream, using the
 * StreamWriter methods it inherits for output. Headings print their text, and level-1 headings get
 * an underline of '=' as long as the text. Paragraphs are wrapped to LineWidth. Tables are laid
 * out in fixed-width columns: widths come from the longest cell text, then AlignCell pads each
 * cell and FrameCell adds the bars. tableCount lives as long as the writer, so captioned tables
 * are numbered in the order they are written.
 */
using System;
using System.IO;
namespace TextReport
{
    internal sealed class TextReportWriter : StreamWriter, IReportWriter
    {
        private int tableCount;
        private int lineWidth;
        public TextReportWriter(Stream stream) : base(stream)
        {
            // Only paragraph wrapping reads this width.
            LineWidth = 60;
        }

        public int LineWidth
        {
            get
            {
                return lineWidth;
            }
            set
            {
                lineWidth = value;
            }
        }

        public void WriteHeading(Heading heading)
        {
            // A heading with null text writes nothing, not even the trailing blank line.
            if (heading.Text == null)
            {
                return;
            }
            WriteLine(heading.Text);
            if (heading.Level == 1)
            {
                WriteLine(TextUtil.Repeat("=", heading.Text.Length));
            }
            WriteLine();
        }
        public void WriteParagraph(Paragraph paragraph)
        {
            foreach (string text in TextUtil.WrapLines(paragraph.Text, LineWidth))
            {
                WriteLine(text);
            }
            WriteLine();
        }
        public void WriteTable(Table table)
        {
            if (table.Caption != null)
            {
                // Only captioned tables advance the counter, so captioned tables written around an
                // uncaptioned one are still numbered 1 and 2.
                tableCount++;
                WriteLine("Table {0}. {1}", tableCount, table.Caption);
            }
            WriteLine();
            int columnCount = table.Columns.Count;
            int[] columnWidths = new int[columnCount];
            // Every row must have at least as many cells as the table has columns. A null cell
            // counts as length 0, so an all-null column has width 0.
            for (int i = 0; i < columnCount; i++)
            {
                columnWidths[i] = 0;
                foreach (TableRow row in table.Rows)
                {
                    string text = row.Cells[i].Text;
                    columnWidths[i] = Math.Max(columnWidths[i], (text != null) ? text.Length : 0);
                }
            }
            foreach (TableRow row in table.Rows)
            {
                for (int j = 0; j < columnCount; j++)
                {
                    string cellText = row.Cells[j].Text;
                    // With three columns, a row comes out as "| a | b | c |".
                    Write(FrameCell(j, columnCount, AlignCell(cellText, table.Columns[j].Alignment, columnWidths[j])));
                }
                WriteLine();
            }
            WriteLine();
        }
        private static string FrameCell(int columnIndex, int columnCount, string text)
        {
            // With a single column, index 0 is both first and last, so the cell becomes "| x |".
            if (columnIndex == 0)
            {
                text = "| " + text;
            }
            if (columnIndex + 1 < columnCount)
            {
                text += " | ";
            }
            if (columnIndex == columnCount - 1)
            {
                text += " |";
            }
            return text;
        }
        private static string AlignCell(string text, Alignment alignment, int width)
        {
            if (text == null)
            {
                // A null cell becomes blank padding of the column width, whatever its alignment.
                return string.Empty.PadLeft(width);
            }
            switch (alignment)
            {
                case Alignment.Left:
                    return text.PadRight(width);
                case Alignment.Right:
                    return text.PadLeft(width);
                case Alignment.Center:
                    {
                        // For example, "ab" at width 7 gives rightEdge 4, so "ab  " becomes "   ab  ".
                        // Odd spare space goes left.
                        int rightEdge = (text.Length + width) / 2;
                        text = text.PadRight(rightEdge);
                        return text.PadLeft(width);
                    }
            }
            return null;
        }
    }
}
