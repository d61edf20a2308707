/*
 * Holds a plain model for text reports: headings with a level, paragraphs, and tables whose
 * columns carry an alignment and whose rows hold cells. IReportWriter has one method for each of
 * these three block kinds. TextUtil repeats strings and word-wraps text for writers that render
 * the blocks.
 */
using System.Collections.Generic;
using System.Linq;

namespace TextReport
{
    internal abstract class ReportNode
    {
    }

    internal interface IReportWriter
    {
        void WriteHeading(Heading heading);

        void WriteParagraph(Paragraph paragraph);

        void WriteTable(Table table);
    }

    internal sealed class Heading
    {
        public string Text { get; set; }
        public int Level { get; set; }
    }

    internal sealed class Paragraph
    {
        public string Text { get; set; }
    }

    internal enum Alignment
    {
        Left,
        Right,
        Center
    }

    internal sealed class TableColumn
    {
        public Alignment Alignment { get; set; }
    }

    internal sealed class TableCell
    {
        public string Text { get; set; }
    }

    internal sealed class TableRow
    {
        public List<TableCell> Cells { get; } = new List<TableCell>();
    }

    internal sealed class Table
    {
        public string Caption { get; set; }
        public List<TableColumn> Columns { get; } = new List<TableColumn>();
        public List<TableRow> Rows { get; } = new List<TableRow>();
    }

    internal static class TextUtil
    {
        public static string Repeat(string text, int count)
        {
            // A count of 0 gives ""; a negative count makes Enumerable.Repeat throw
            // ArgumentOutOfRangeException.
            return string.Concat(Enumerable.Repeat(text, count));
        }

        /// <summary>
        /// Breaks the text at spaces into lines of at most width characters; a longer word stands alone on its line.
        /// </summary>
        public static IEnumerable<string> WrapLines(string text, int width)
        {
            // Runs of whitespace collapse to single spaces, and null or blank text yields no
            // lines. For example, "aa bbb c" at width 5 gives "aa", because 2+1+3=6 is over 5, and
            // then "bbb c", because 3+1+1=5 still fits.
            string line = null;
            foreach (string word in (text ?? "").Split(new[] { ' ', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                if (line != null && line.Length + 1 + word.Length > width)
                {
                    yield return line;
                    line = null;
                }
                line = line == null ? word : line + " " + word;
            }
            if (line != null)
            {
                yield return line;
            }
        }
    }
}
