// Formula text helpers of the Excel stand-in: cell areas, A1/R1C1 references, literals and Excel's error codes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    internal struct Area
    {
        public int R1, C1, R2, C2;
        public Area(int r1, int c1, int r2, int c2) { R1 = Math.Min(r1, r2); R2 = Math.Max(r1, r2); C1 = Math.Min(c1, c2); C2 = Math.Max(c1, c2); }
        public int Rows => R2 - R1 + 1;
        public int Cols => C2 - C1 + 1;
        public long Cells => (long)Rows * Cols;
        public bool Overlaps(Area o) => R1 <= o.R2 && o.R1 <= R2 && C1 <= o.C2 && o.C1 <= C2;
        public bool Has(int r, int c) => r >= R1 && r <= R2 && c >= C1 && c <= C2;
        public bool Within(Area o) => o.Has(R1, C1) && o.Has(R2, C2);
    }

    internal static class Xl
    {
        public const int MaxRow = 1048576, MaxCol = 16384;
        public const int ErrName = -2146826259, ErrValue = -2146826273, ErrNA = -2146826246, ErrRef = -2146826265;
        static readonly int[] Codes = { -2146826288, -2146826281, ErrValue, ErrRef, ErrName, -2146826252, ErrNA };
        static readonly string[] ErrTexts = { "#NULL!", "#DIV/0!", "#VALUE!", "#REF!", "#NAME?", "#NUM!", "#N/A" };
        static readonly XLError[] XErrs = { XLError.NullValue, XLError.DivisionByZero, XLError.IncompatibleValue, XLError.CellReference, XLError.NameNotRecognized, XLError.NumberInvalid, XLError.NoValueAvailable };
        public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static bool IsErr(object v) => v is int i && Array.IndexOf(Codes, i) >= 0;
        public static string ErrText(int code) => ErrTexts[Array.IndexOf(Codes, code)];
        public static bool Missing(object o) => o == null || o is System.Reflection.Missing;
        public static bool Truthy(object o, bool def) => Missing(o) ? def : o is bool b ? b : System.Convert.ToInt32(o, Inv) != 0;

        public static object FromX(XLCellValue v, bool value2 = false)
        {
            switch (v.Type)
            {
                case XLDataType.Blank: return null;
                case XLDataType.Boolean: return v.GetBoolean();
                case XLDataType.Number: return v.GetNumber();
                case XLDataType.Text: return v.GetText();
                case XLDataType.Error: return Codes[Array.IndexOf(XErrs, v.GetError())];
                case XLDataType.DateTime: return value2 ? (object)v.GetDateTime().ToOADate() : v.GetDateTime();
                default: return v.GetTimeSpan().TotalDays;
            }
        }

        public static XLCellValue ToX(object v)
        {
            switch (v)
            {
                case null: return Blank.Value;
                case bool b: return b;
                case string s: return s;
                case DateTime d: return d;
                case int i when IsErr(i): return XErrs[Array.IndexOf(Codes, i)];
                case double d when double.IsNaN(d) || double.IsInfinity(d): return XLError.NumberInvalid;
                case IConvertible c: return c.ToDouble(Inv);
                default: return v.ToString();
            }
        }

        // A string typed into a cell: numbers and TRUE/FALSE become values, a leading apostrophe keeps text.
        public static object Typed(string s)
        {
            if (s.StartsWith("'")) return s.Substring(1);
            // Numbers are read with the invariant culture, and thousands separators, percentages,
            // currency and dates stay text. Excel recognises all of these when typed, by the
            // user's locale.
            if (double.TryParse(s, NumberStyles.Float, Inv, out var d) && !double.IsNaN(d) && !double.IsInfinity(d)) return d;
            if (s.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) return true;
            if (s.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) return false;
            int e = Array.IndexOf(ErrTexts, s.ToUpperInvariant());
            return e >= 0 ? Codes[e] : (object)s;
        }

        public static string Num(double d) => double.IsNaN(d) || double.IsInfinity(d) ? "#NUM!" : d.ToString("R", Inv);

        // A value written into formula text: numbers, "strings", TRUE/FALSE, errors, {array;constants}, references.
        public static string Lit(object v, bool inArray = false)
        {
            switch (v)
            {
                case null: return "0";
                case System.Reflection.Missing _: return "";
                case bool b: return b ? "TRUE" : "FALSE";
                case string s: return "\"" + s.Replace("\"", "\"\"") + "\"";
                case int i when IsErr(i): return ErrText(i);
                case DateTime d: return Num(d.ToOADate());
                case Range r: return inArray ? Lit(r.Value2, true) : r.Ref();
                case Array a:
                    if (inArray) return Lit(a.Length == 0 ? null : First(a), true);
                    var sb = new StringBuilder("{");
                    if (a.Rank == 1) { foreach (var e in a) sb.Append(sb.Length > 1 ? "," : "").Append(Lit(e, true)); }
                    else
                        for (int i = a.GetLowerBound(0); i <= a.GetUpperBound(0); i++)
                        {
                            if (i > a.GetLowerBound(0)) sb.Append(';');
                            for (int j = a.GetLowerBound(1); j <= a.GetUpperBound(1); j++)
                                sb.Append(j > a.GetLowerBound(1) ? "," : "").Append(Lit(a.GetValue(i, j), true));
                        }
                    return sb.Append('}').ToString();
                case IConvertible c:
                    var n = Num(c.ToDouble(Inv));
                    return n.StartsWith("-") && !inArray ? "(" + n + ")" : n;
            }
            return Lit(v.ToString(), inArray);
        }

        public static object First(Array a) => a.Rank == 1 ? a.GetValue(a.GetLowerBound(0)) : a.GetValue(a.GetLowerBound(0), a.GetLowerBound(1));

        public static string Col(int c)
        {
            var s = "";
            for (; c > 0; c = (c - 1) / 26) s = (char)('A' + (c - 1) % 26) + s;
            return s;
        }

        public static int ColNum(string s)
        {
            int n = 0;
            foreach (char ch in s.ToUpperInvariant()) n = n * 26 + ch - 'A' + 1;
            return n;
        }

        public static string Quote(string sheet) =>
            Regex.IsMatch(sheet, @"^[\p{L}_][\p{L}\d_.]*$") && !Regex.IsMatch(sheet, @"^[A-Za-z]{1,3}\d+$|^[RrCc]\d*$|^[Rr]\d*[Cc]\d*$") ? sheet : "'" + sheet.Replace("'", "''") + "'";

        // Formula tokens: strings, errors, [sheet!]references, [sheet!]names and function names, numbers.
        const string Sh = @"(?<sh>(?:'(?:[^']|'')+'|(?:\[[^\]]+\])?[\p{L}_][\p{L}\d_.]*)!)?";
        const string A1Cell = @"\$?[A-Za-z]{1,3}\$?\d+";
        const string RcPart = @"(?:\[-?\d+\]|\d+)";
        const string RcCell = "R" + RcPart + "?C" + RcPart + "?";
        const string Tail = @"(?![\p{L}\d_.(!\[])|(?<id>[\p{L}_\\][\p{L}\d_.\\]*))|(?<n>\d+(?:\.\d*)?(?:[Ee][+-]?\d+)?|\.\d+(?:[Ee][+-]?\d+)?)";
        const string Head = @"(?<s>""(?:[^""]|"""")*"")|(?<e>#(?:NULL!|DIV/0!|VALUE!|REF!|NAME\?|NUM!|N/A))|" + Sh;
        public static readonly Regex A1 = new Regex(Head + @"(?:(?<a>" + A1Cell + "(?::" + A1Cell + @")?|\$?[A-Za-z]{1,3}:\$?[A-Za-z]{1,3}|\$?\d+:\$?\d+)" + Tail);
        public static readonly Regex R1C1 = new Regex(Head + "(?:(?<a>" + RcCell + "(?::" + RcCell + ")?|R" + RcPart + "(?::R" + RcPart + ")?|C" + RcPart + "(?::C" + RcPart + ")?)" + Tail);
        static readonly Regex A1Part = new Regex(@"^(\$?)([A-Za-z]{1,3})?(\$?)(\d+)?$");
        static readonly Regex RcPartRe = new Regex(@"^(?:(R)(\[-?\d+\]|\d+)?)?(?:(C)(\[-?\d+\]|\d+)?)?$");

        struct Part { public int Row, Col; public bool RowAbs, ColAbs; }

        static Part[] Parts(string a, bool r1c1, int r, int c)
        {
            var ps = a.Split(':');
            var res = new Part[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                var p = new Part();
                if (!r1c1)
                {
                    var m = A1Part.Match(ps[i]);
                    if (m.Groups[2].Success) { p.Col = ColNum(m.Groups[2].Value); p.ColAbs = m.Groups[1].Value == "$"; }
                    if (m.Groups[4].Success) { p.Row = int.Parse(m.Groups[4].Value, Inv); p.RowAbs = m.Groups[3].Value == "$"; }
                    if (!m.Groups[2].Success) p.RowAbs = m.Groups[1].Value == "$" || p.RowAbs;
                }
                else
                {
                    var m = RcPartRe.Match(ps[i]);
                    if (m.Groups[1].Success) Rc(m.Groups[2], r, out p.Row, out p.RowAbs);
                    if (m.Groups[3].Success) Rc(m.Groups[4], c, out p.Col, out p.ColAbs);
                }
                res[i] = p;
            }
            return res;
        }

        static void Rc(Group g, int at, out int v, out bool abs)
        {
            abs = g.Success && !g.Value.StartsWith("[");
            v = !g.Success ? at : abs ? int.Parse(g.Value, Inv) : at + int.Parse(g.Value.Trim('[', ']'), Inv);
        }

        static string Emit(Part[] ps, bool r1c1, int r, int c)
        {
            var sb = new StringBuilder();
            foreach (var p in ps)
            {
                if (sb.Length > 0) sb.Append(':');
                if (r1c1)
                {
                    if (p.Row > 0) sb.Append('R').Append(p.RowAbs ? p.Row.ToString(Inv) : p.Row == r ? "" : "[" + (p.Row - r) + "]");
                    if (p.Col > 0) sb.Append('C').Append(p.ColAbs ? p.Col.ToString(Inv) : p.Col == c ? "" : "[" + (p.Col - c) + "]");
                }
                else
                {
                    if (p.Col > 0) sb.Append(p.ColAbs ? "$" : "").Append(Col(p.Col));
                    if (p.Row > 0) sb.Append(p.RowAbs ? "$" : "").Append(p.Row);
                }
            }
            return sb.ToString();
        }

        // Rewrites every reference of a formula between A1 and R1C1 relative to cell (r, c);
        // abs 1..4 forces absolute / abs row / abs column / relative as ConvertFormula's ToAbsolute does.
        public static string Convert(string f, bool fromR1C1, bool toR1C1, int r, int c, int abs = 0) =>
            (fromR1C1 ? R1C1 : A1).Replace(f, m =>
            {
                if (!m.Groups["a"].Success) return m.Value;
                var ps = Parts(m.Groups["a"].Value, fromR1C1, r, c);
                for (int i = 0; i < ps.Length && abs > 0; i++) { ps[i].RowAbs = abs == 1 || abs == 2; ps[i].ColAbs = abs == 1 || abs == 3; }
                return m.Groups["sh"].Value + Emit(ps, toR1C1, r, c);
            });

        public static Area? ParseArea(string a, bool r1c1 = false, int r = 1, int c = 1)
        {
            var m = (r1c1 ? R1C1 : A1).Match(a);
            if (!m.Success || m.Index != 0 || m.Length != a.Length || !m.Groups["a"].Success || m.Groups["sh"].Success) return null;
            var ps = Parts(a, r1c1, r, c);
            Part p = ps[0], q = ps[ps.Length - 1];
            return new Area(p.Row == 0 ? 1 : p.Row, p.Col == 0 ? 1 : p.Col, q.Row == 0 ? MaxRow : q.Row, q.Col == 0 ? MaxCol : q.Col);
        }

        public static string Address(Area a, bool rowAbs, bool colAbs, bool r1c1, int r = 1, int c = 1)
        {
            bool wholeCols = a.R1 == 1 && a.R2 == MaxRow, wholeRows = a.C1 == 1 && a.C2 == MaxCol && !wholeCols;
            var p = new Part { Row = wholeCols ? 0 : a.R1, Col = wholeRows ? 0 : a.C1, RowAbs = rowAbs, ColAbs = colAbs };
            var q = new Part { Row = wholeCols ? 0 : a.R2, Col = wholeRows ? 0 : a.C2, RowAbs = rowAbs, ColAbs = colAbs };
            bool single = a.R1 == a.R2 && a.C1 == a.C2 && !wholeCols && !wholeRows || r1c1 && (wholeCols && a.C1 == a.C2 || wholeRows && a.R1 == a.R2);
            return Emit(single ? new[] { p } : new[] { p, q }, r1c1, r, c);
        }

        // Splits at top-level commas (outside strings, quotes, brackets and parentheses).
        public static List<string> SplitTop(string s)
        {
            var res = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (ch == '"' || ch == '\'') { int j = s.IndexOf(ch, i + 1); while (j >= 0 && j + 1 < s.Length && s[j + 1] == ch) j = s.IndexOf(ch, j + 2); i = j < 0 ? s.Length : j; }
                else if (ch == '(' || ch == '{' || ch == '[') depth++;
                else if (ch == ')' || ch == '}' || ch == ']') depth--;
                else if (ch == ',' && depth == 0) { res.Add(s.Substring(start, i - start)); start = i + 1; }
            }
            res.Add(s.Substring(start));
            return res;
        }

        // Index of the parenthesis closing the one at open.
        public static int Close(string s, int open)
        {
            int depth = 0;
            for (int i = open; i < s.Length; i++)
            {
                char ch = s[i];
                if (ch == '"' || ch == '\'') { int j = s.IndexOf(ch, i + 1); while (j >= 0 && j + 1 < s.Length && s[j + 1] == ch) j = s.IndexOf(ch, j + 2); if (j < 0) break; i = j; }
                else if (ch == '(') depth++;
                else if (ch == ')' && --depth == 0) return i;
            }
            throw new FormatException("Unbalanced parentheses in formula.");
        }
    }
}
