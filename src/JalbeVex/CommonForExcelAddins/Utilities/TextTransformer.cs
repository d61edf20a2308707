/*
 * Rewrites Excel cell text in two ways: Greek letter names, either after a backslash or as whole
 * words, become values from RangeFormatter.GetGreekLetters(), and linear markers (_ for subscript,
 * ^ for superscript, optionally followed by a bracketed group) are stripped and turned into
 * per-character font formatting. ConvertCellText walks the used part of the selection and runs the
 * Greek pass before the script pass, so names inside markup are replaced first. The marker
 * scanner, written out in both ParseScriptMarkers and ParseLinearFormat, removes markers from the
 * text and emits one flag object per kept character, so flag i belongs to character i. The
 * remaining methods convert lists of ScriptRun to and from linear markup, Word XML runs and cell
 * fonts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ClipboardTools;
using ExcelAddinHelpers;
using FormulaEvaluation;
using Microsoft.Office.Interop.Excel;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace JalbeVex.CommonForExcelAddins.Utilities
{
    public static class TextTransformer
    {
        /// <summary>
        /// Matches a word that starts with a non-digit word character and goes on with word
        /// characters other than underscore, allowing one or two hyphens or apostrophes only when
        /// another word character follows. So "alpha-beta" is one match, while "x_alpha" yields the
        /// two matches "x" and "_alpha".
        /// </summary>
        private static readonly Regex WordRegex = new Regex(@"[^\W\d]((?!_)\w|[-']{1,2}(?=\w))*");

        public enum TextConversionTypes
        {
            None = 0,
            LinearFormat = 1,
            WordXmlWithSubscripts = 2
        }

        /// <summary>
        /// States tracked by BuildLinearFormat: the plain kinds stand for a bare marker, and the
        /// Group kinds for a marker followed by an opening bracket that still needs its closing
        /// one.
        /// </summary>
        private enum ScriptState
        {
            Plain = 0,
            Subscript = 1,
            Superscript = 2,
            SubscriptGroup = 3,
            SuperscriptGroup = 4
        }

        private static MatchCollection GetGreekWords(string input)
        {
            return WordRegex.Matches(input);
        }

        /// <summary>
        /// Converts, in place, every non-formula cell in the part of the selection that lies inside
        /// the worksheet's used range, with screen updating switched off while it works. parens
        /// picks the bracket pair the marker scanner treats as a group: "[]" or "{}", and any other
        /// value means round brackets.
        /// </summary>
        public static void ConvertCellText(bool convertWordsToGreek, bool convertSubscripts, string parens)
        {
            // The cast yields null when the selection is not a cell range, and then nothing is
            // done.
            var selection = ServiceLocator.GetHost().App.Selection as Range;

            if (selection == null)
            {
                return;
            }

            // crazy, but could be two selections.
            var selectedRange = ServiceLocator.GetHost().App.Intersect(selection.Worksheet.UsedRange, selection);

            if (selectedRange == null) return;

            // Both host settings are read before the loop and written back after it.
            var previousScreenUpdating = ServiceLocator.GetHost().ScreenUpdating;
            var previousEnableEvents = ServiceLocator.GetHost().EnableEvents;
            ServiceLocator.GetHost().ScreenUpdating_And_NoSetCursor = false;
            foreach (Range cell in selectedRange.Cells)
            {
                // Formula cells are left alone.
                if (RangeExtensions.GetFormulaKind(cell) == RangeExtensions.FormulaKind.Formula) continue;

                // The Greek pass writes the converted value back first, so the script pass below
                // reads and formats the already-converted text.
                if (convertWordsToGreek) ConvertWordsToGreek(cell);
                if (convertSubscripts) ApplyScriptFormatting(cell, parens, true);
            }
            ServiceLocator.GetHost().EnableEvents = previousEnableEvents;
            ServiceLocator.GetHost().ScreenUpdating_And_NoSetCursor = previousScreenUpdating;
        }

        /// <summary>
        /// Only string values that contain non-whitespace are rewritten; numbers, dates and blank
        /// cells keep their values.
        /// </summary>
        private static void ConvertWordsToGreek(Range range)
        {
            if (range.Value != null && range.Value is string &&
                !string.IsNullOrWhiteSpace(range.Value.ToString()))
            {
                var text = ConvertLinearText((range.Value.ToString()));
                range.Value = text;
            }
        }

        /// <summary>
        /// Returns null, empty or whitespace input unchanged; otherwise the result is trimmed. A
        /// text that is exactly one Greek name, apart from leading or trailing backslashes, is
        /// replaced whole; otherwise backslash-prefixed names are replaced first and bare words
        /// second.
        /// </summary>
        public static string ConvertLinearText(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return text;

            var result = text.Trim();
            var input = result;

            if (string.IsNullOrWhiteSpace(input)) return result;

            // Example: "\alpha" trims to "alpha", and if that is a key the whole text becomes its
            // value.
            var normalizedInput = input.Trim('\\');
            if (RangeFormatter.GetGreekLetters().Keys.Contains(normalizedInput))
                return RangeFormatter.GetGreekLetters()[normalizedInput];

            // A capitalized name is looked up in upper case, so "Gamma" and "GAMMA" both use a
            // "GAMMA" key when one exists.
            if (normalizedInput.Length > 0 && Char.IsUpper(normalizedInput[0])
                &&
                RangeFormatter.GetGreekLetters().Keys.Contains(normalizedInput.ToUpperInvariant()))
                return RangeFormatter.GetGreekLetters()[normalizedInput.ToUpperInvariant()];

            // These key length bounds limit the candidate substrings tried after each backslash;
            // LINQ's Min and Max throw if the dictionary has no keys.
            var minInputLength = RangeFormatter.GetGreekLetters().Keys.Min(t => t.Length);
            var maxInputLength = RangeFormatter.GetGreekLetters().Keys.Max(t => t.Length);
            // The backslash pass runs once, before the words are matched, so no replacement
            // shortens the text under a pending match; i is advanced past the backslash before
            // searching so IndexOf does not find the same one forever.
            for (var i = input.IndexOf("\\"); i >= 0; i = input.IndexOf("\\", i))
            {
                i += 1;
                string substringWithIndex = null;
                // Candidates are tried longest first, so the longest key starting right after the
                // backslash wins: for "\betax" the candidates run "betax", "beta" and so on, and
                // the first that is a key is used. If fewer characters remain than the shortest
                // key has, nothing is tried.
                for (var j = Math.Min(input.Length - i, maxInputLength); j >= minInputLength; j--)
                {
                    substringWithIndex = input.Substring(i, j);
                    var normalized = substringWithIndex;
                    // Only the first character decides case: "Beta" is looked up as "BETA", while
                    // "beta" and "bETA" are looked up as typed.
                    if (char.IsUpper(normalized[0])) normalized = normalized.ToUpperInvariant();

                    if (RangeFormatter.GetGreekLetters().ContainsKey(normalized))
                    {
                        // Replace rewrites every occurrence of the backslash plus this candidate
                        // in the text, not only the one just found.
                        input = input.Replace("\\" + substringWithIndex,
                            RangeFormatter.GetGreekLetters()[normalized]);
                        break;
                    }
                }
            }

            // Bare words are matched on the text as it stands after the backslash pass.
            var matches = GetGreekWords(input);
            var listOfMatches = new List<Match>();
            foreach (var match in matches)
            {
                listOfMatches.Add((Match)match);
            }

            // Replacing from the last match backwards keeps the Index of every earlier match
            // valid, because each replacement only changes text at or after its own position.
            foreach (var match in listOfMatches.OrderByDescending(m => m.Index))
            {
                var newVal = match.Value;
                if (!string.IsNullOrEmpty(newVal))
                {
                    // A capitalized word is upper-cased whole and any other word lower-cased
                    // whole, so "Sigma" tries "SIGMA" and "sIGMA" tries "sigma".
                    if (char.IsUpper(match.Value[0]))
                    {
                        var val = newVal.ToUpperInvariant();

                        if (RangeFormatter.GetGreekLetters().Keys.Contains(val))
                            input = input.Substring(0, match.Index) + RangeFormatter.GetGreekLetters()[val] + input.Substring(match.Index + match.Length);
                    }
                    else
                    {
                        var val = newVal.ToLowerInvariant();

                        if (RangeFormatter.GetGreekLetters().Keys.Contains(val))
                            input = input.Substring(0, match.Index) + RangeFormatter.GetGreekLetters()[val] + input.Substring(match.Index + match.Length);
                    }
                }
            }

            result = input;

            return result;
        }

        /// <returns>the converted string</returns>
        public static string ApplyScriptFormatting(Range range, string parens, bool convert)
        {
            // A null cell returns null. Any other value is taken through ToString and stripped of
            // markers; when convert is true the stripped text is written back and each character
            // is formatted by its flag, and when convert is false the cell is left as it was and
            // only the stripped text is returned.
            if (range.Value == null)
                return null;

            var orginalText = range.Value.ToString();
            var scriptList = ParseScriptMarkers(parens, ref orginalText);
            if (!convert) return orginalText;

            range.Value = orginalText;

            // Excel's Characters is 1-based, hence i + 1. The loop is bounded by the text rather
            // than the flag list, which holds one extra entry when the text ends with a marker.
            for (var i = 0; i < orginalText.Length; i++)
            {
                var script = scriptList[i];

                // Subscript wins when both flags are set; characters with neither flag have both
                // font settings cleared so earlier formatting does not remain.
                if (script.GetSubscript())
                    range.Characters[i + 1, 1].Font.Subscript = script.GetSubscript();
                else if (script.GetSuperscript())
                    range.Characters[i + 1, 1].Font.Superscript = script.GetSuperscript();
                else
                {
                    range.Characters[i + 1, 1].Font.Superscript = false;
                    range.Characters[i + 1, 1].Font.Subscript = false;
                }
            }
            return orginalText;
        }

        /// <summary>
        /// Strips markers from text, which is passed by ref so the caller receives the shortened
        /// string, and returns the flags of each kept character. A bare marker's mode lasts through
        /// following letters and digits until any other character ends it; a marker followed by the
        /// open bracket lasts until the next close bracket, and both brackets are removed. Example:
        /// "x_10 y" gives "x10 y" with "10" subscripted, and "x_(i+1)" gives "xi+1" with "i+1"
        /// subscripted.
        /// </summary>
        public static List<ScriptFlags> ParseScriptMarkers(string parens, ref string text)
        {
            // Round brackets are the default; only the exact strings "[]" and "{}" change them.
            var open = '(';
            var close = ')';

            if (parens == "[]")
            {
                open = '[';
                close = ']';
            }
            else if (parens == "{}")
            {
                open = '{';
                close = '}';
            }
            var scriptList = new List<ScriptFlags>();

            // j starts at -1 because the loop increments it before reading, which lets j-- after a
            // removal make the same index be read again.
            int j = -1;
            bool isSub = false;
            bool isSuper = false;
            bool inSub = false;

            while (j < text.Length - 1)
            {
                j++;

                bool skip = false;
                if (text[j] == '_')
                {
                    isSub = true;
                    isSuper = false;
                    // After the removal the next character sits at j; unless it is the open
                    // bracket it is not examined itself but takes the new flags, so "a__b" becomes
                    // "a_b" with "_b" subscripted. At the end of the text a flag is still added
                    // with no character behind it.
                    text = text.Remove(j, 1);
                    if (j < text.Length && text[j] == open)
                    {
                        inSub = true;
                        skip = true;
                    }
                }
                else if (text[j] == '^')
                {
                    isSub = false;
                    isSuper = true;
                    text = text.Remove(j, 1);
                    if (j < text.Length && text[j] == open)
                    {
                        // The superscript group reuses inSub, so one close bracket ends a group of
                        // either kind.
                        inSub = true;
                        skip = true;
                    }
                }
                else if (text[j] == close)
                {
                    // A close bracket outside a group is kept as an ordinary character and leaves
                    // the current mode unchanged.
                    if (inSub)
                    {
                        inSub = false;
                        skip = true;
                        isSub = false;
                        isSuper = false;
                    }
                }
                else if (!inSub && !char.IsLetterOrDigit(text[j]))
                {
                    isSub = false;
                    isSuper = false;
                }

                // Removed brackets add no flag, which keeps the list aligned with the shortened
                // text.
                if (skip)
                {
                    text = text.Remove(j, 1);
                    j--;
                }
                else
                {
                    var script = new ScriptFlags();
                    script.SetSubscript(isSub);
                    script.SetSuperscript(isSuper);
                    scriptList.Add(script);
                }
            }
            return scriptList;
        }

        #region subsuper

        /// <summary>
        /// Tells BuildLinearFormat to write a bracketed group: true only when another run follows
        /// and its first character is a letter or a comma; otherwise a bare marker is written.
        /// </summary>
        private static bool Isthereclosing(List<ScriptRun> scriptList, int step)
        {
            if (step + 1 > scriptList.Count - 1) return false;
            var next = scriptList[step + 1].Text[0];
            if (!char.IsLetter(next) && next != ',') return false;

            return true;
        }

        /// <summary>
        /// Writes runs back as linear markup, emitting a marker only when the mode changes, so
        /// consecutive runs with the same flag share one marker. With runs "x", sub "i", plain "y",
        /// the run after "i" starts with a letter, so a group opens giving "x_(i", and the plain
        /// "y" closes it, giving "x_(i)y". With sub "1" then sub "0" the check sees a digit, so the
        /// result is the bare "x_10".
        /// </summary>
        public static string BuildLinearFormat(List<ScriptRun> scriptList)
        {
            var sb = new StringBuilder(scriptList.Count + 10);
            var previousStack = new Stack<ScriptState>();
            for (int i = 0; i < scriptList.Count; i++)
            {
                var str = scriptList[i].Text;
                var item = scriptList[i];

                var previous = previousStack.Count == 0 ? ScriptState.Plain : previousStack.Peek();
                if (item.GetFlags().GetSubscript())
                {
                    // A subscript right after a superscript closes and leaves that mode first, so
                    // the stack holds at most one entry.
                    if (previous != ScriptState.Subscript && previous != ScriptState.SubscriptGroup)
                    {
                        // Switching straight from a superscript group closes its bracket before
                        // the new marker; a bare superscript needs no close.
                        if (previous == ScriptState.SuperscriptGroup) sb.Append(")");
                        if (previous != ScriptState.Plain) previousStack.Pop();
                        var state = Isthereclosing(scriptList, i) ? ScriptState.SubscriptGroup : ScriptState.Subscript;
                        previousStack.Push(state);
                        sb.Append("_");
                        if (state == ScriptState.SubscriptGroup) sb.Append("(");
                    }
                }
                else if (item.GetFlags().GetSuperscript())
                {
                    if (previous != ScriptState.Superscript &&
                        previous != ScriptState.SuperscriptGroup)
                    {
                        if (previous == ScriptState.SubscriptGroup) sb.Append(")");
                        if (previous != ScriptState.Plain) previousStack.Pop();
                        var state = Isthereclosing(scriptList, i) ? ScriptState.SuperscriptGroup : ScriptState.Superscript;
                        previousStack.Push(state);
                        sb.Append("^");
                        if (state == ScriptState.SuperscriptGroup) sb.Append("(");
                    }
                }
                else
                {
                    // A plain run closes any open group and returns the state to Plain.
                    if (previous == ScriptState.SubscriptGroup || previous == ScriptState.SuperscriptGroup) sb.Append(")");
                    if (previous != ScriptState.Plain) previousStack.Pop();
                }
                sb.Append(str);
            }

            // A group still open after the last run is closed here, so output such as "x_(i" ends
            // as "x_(i)".
            var lastPrevious = previousStack.Count == 0 ? ScriptState.Plain : previousStack.Peek();
            if (lastPrevious == ScriptState.SubscriptGroup || lastPrevious == ScriptState.SuperscriptGroup) sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Follows the same scanning rules as ParseScriptMarkers, but the caller's string is
        /// untouched and each kept character becomes its own one-character run; neighbouring
        /// characters with equal flags are not merged. Null or whitespace text gives a single plain
        /// run holding that text.
        /// </summary>
        public static List<ScriptRun> ParseLinearFormat(string text, string parens)
        {
            var scriptList = new List<ScriptRun>();

            if (string.IsNullOrWhiteSpace(text))
            {
                scriptList.Add(new ScriptRun(text, new ScriptFlags()));
                return scriptList;
            }

            var open = '(';
            var close = ')';

            if (parens == "[]")
            {
                open = '[';
                close = ']';
            }
            else if (parens == "{}")
            {
                open = '{';
                close = '}';
            }

            var mytext = text;
            var useScripts = new List<ScriptFlags>();

            int j = -1;
            bool isSub = false;
            bool isSuper = false;
            bool inSub = false;

            while (j < mytext.Length - 1)
            {
                j++;

                bool skip = false;
                if (mytext[j] == '_')
                {
                    isSub = true;
                    isSuper = false;
                    mytext = mytext.Remove(j, 1);
                    if (j < mytext.Length && mytext[j] == open)
                    {
                        inSub = true;
                        skip = true;
                    }
                }
                else if (mytext[j] == '^')
                {
                    isSub = false;
                    isSuper = true;
                    mytext = mytext.Remove(j, 1);
                    if (j < mytext.Length && mytext[j] == open)
                    {
                        inSub = true;
                        skip = true;
                    }
                }
                else if (mytext[j] == close)
                {
                    if (inSub)
                    {
                        inSub = false;
                        skip = true;
                        isSub = false;
                        isSuper = false;
                    }
                }
                else if (!inSub && !char.IsLetterOrDigit(mytext[j]))
                {
                    isSub = false;
                    isSuper = false;
                }

                if (skip)
                {
                    mytext = mytext.Remove(j, 1);
                    j--;
                }
                else
                {
                    var script = new ScriptFlags();
                    script.SetSubscript(isSub);
                    script.SetSuperscript(isSuper);
                    useScripts.Add(script);
                }
            }
            // Iterating over the stripped text drops the extra flag that a trailing marker leaves.
            for (var i = 0; i < mytext.Length; i++)
            {
                var script = useScripts[i];
                scriptList.Add(new ScriptRun(mytext[i].ToString(), script));
            }

            return scriptList;
        }

        /// <summary>
        /// Each run opens a w:r element, and its closing tags are held in prefix until the next run
        /// or the end, so "H" followed by sub "2" yields a plain run for "H" and then a subscript
        /// run for "2". An empty list gives an empty string, and a single plain run is returned as
        /// bare text with no XML.
        /// </summary>
        public static string ToWordXml(List<ScriptRun> scriptList)
        {
            // best case just return the string.
            if (scriptList.Count == 1 && !scriptList[0].GetFlags().GetSubscript() && !scriptList[0].GetFlags().GetSuperscript()) return scriptList[0].Text;

            var sb = new StringBuilder(1000);
            var prefix = string.Empty;
            foreach (var item in scriptList)
            {
                if (item.GetFlags().GetSubscript())
                {
                    sb.Append(prefix);
                    prefix = @"</w:t></w:r>";

                    sb.Append(@"<w:r><w:rPr><w:vertAlign w:val=""subscript""/></w:rPr><w:t>");
                    sb.Append(item.Text);
                }
                else if (item.GetFlags().GetSuperscript())
                {
                    sb.Append(prefix);
                    prefix = @"</w:t></w:r>";
                    sb.Append(@"<w:r><w:rPr><w:vertAlign w:val=""superscript""/></w:rPr><w:t>");
                    sb.Append(item.Text);
                }
                else
                {
                    sb.Append(prefix);

                    prefix = @"</w:t></w:r>";

                    // Only plain runs carry xml:space="preserve"; script runs use a bare w:t
                    // element.
                    sb.Append(@"<w:r><w:t xml:space=""preserve"">");
                    sb.Append(item.Text);
                }
            }

            sb.Append(prefix);
            return sb.ToString();
        }

        /// <summary>
        /// Prefixes every script run with its marker and no brackets, so a subscript run "10"
        /// becomes "_10" and a superscript run "ab" becomes "^ab"; nothing is written where text
        /// returns to plain. An empty list gives an empty string.
        /// </summary>
        public static string ToMarkupString(List<ScriptRun> scriptList)
        {
            // best case just return the string.
            if (scriptList.Count == 1 && !scriptList[0].GetFlags().GetSubscript() && !scriptList[0].GetFlags().GetSuperscript()) return scriptList[0].Text;

            var sb = new StringBuilder(1000);
            foreach (var item in scriptList)
            {
                if (item.GetFlags().GetSubscript())
                {
                    sb.Append("_" + item.Text);
                }
                else if (item.GetFlags().GetSuperscript())
                {
                    sb.Append("^" + item.Text);
                }
                else
                {
                    sb.Append(item.Text);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reads a single cell's text into runs by font, and throws for more than one cell. Font
        /// properties of the whole text return DBNull when characters differ, which is why the
        /// uniform case is tested first.
        /// </summary>
        public static List<ScriptRun> ReadCellSegments(Range range)
        {
            if (range.Count != 1) throw new Exception("only single cell allowed.");
            var scripList = new List<ScriptRun>();

            ScriptRun item = null;
            if (!(range.Characters[Type.Missing, Type.Missing].Font.Subscript is DBNull) && !(range.Characters[Type.Missing, Type.Missing].Font.Superscript is DBNull))
            {
                // Uniform formatting gives one run built from the cell's displayed Text, flagged
                // subscript in preference to superscript.
                item = new ScriptRun(range.Text.ToString(), new ScriptFlags());
                if ((bool)(range.Characters[Type.Missing, Type.Missing].Font.Subscript)) item.GetFlags().SetSubscript(true);
                else if ((bool)(range.Characters[Type.Missing, Type.Missing].Font.Superscript)) item.GetFlags().SetSuperscript(true);
                scripList.Add(item);
                return scripList;
            }

            // Otherwise characters are read one at a time and appended to the current run while
            // their kind matches it; a change of kind starts a new run, so each subscript,
            // superscript or plain stretch becomes one run.
            for (var i = 1; i <= range.Characters[Type.Missing, Type.Missing].Count; i++)
            {
                var thechar = range.Characters[i, 1];
                var thefont = thechar.Font;
                if ((bool)thefont.Subscript)
                {
                    if (item != null && item.GetFlags().GetSubscript()) item.Text += thechar.Text;
                    else
                    {
                        var script = new ScriptFlags();
                        script.SetSubscript(true);
                        item = new ScriptRun(thechar.Text, script);
                        scripList.Add(item);
                    }
                }
                else if ((bool)thefont.Superscript)
                {
                    if (item != null && item.GetFlags().GetSuperscript()) item.Text += thechar.Text;
                    else
                    {
                        var script = new ScriptFlags();
                        script.SetSuperscript(true);
                        item = new ScriptRun(thechar.Text, script);
                        scripList.Add(item);
                    }
                }
                else
                {
                    if (item != null && !item.GetFlags().GetSubscript() && !item.GetFlags().GetSuperscript()) item.Text += thechar.Text;
                    else { item = new ScriptRun(thechar.Text, new ScriptFlags()); scripList.Add(item); }
                }
            }

            return scripList;
        }
        #endregion

        /// <summary>
        /// Holds the subscript and superscript flags of one character or run; both can be set, and
        /// the methods above test subscript before superscript.
        /// </summary>
        public sealed class ScriptFlags
        {
            private bool isSubscript;
            private bool isSuperscript;

            public bool GetSubscript()
            {
                return isSubscript;
            }

            public void SetSubscript(bool value)
            {
                isSubscript = value;
            }

            public bool GetSuperscript()
            {
                return isSuperscript;
            }

            public void SetSuperscript(bool value)
            {
                isSuperscript = value;
            }
        }

        /// <summary>
        /// Pairs a piece of text with its flags; the flags object is stored by reference, and Text
        /// is settable so ReadCellSegments can extend a run in place.
        /// </summary>
        [DebuggerDisplay("IsSub:{Script.IsSubscript}, IsSuper:{Script.IsSuperscript}, Text: {Text}")]
        public sealed class ScriptRun
        {
            private ScriptFlags flags;

            public ScriptRun(string text, ScriptFlags script)
            {
                Text = text;
                SetFlags(script);
            }

            public string Text { get; set; }

            public ScriptFlags GetFlags()
            {
                return flags;
            }

            public void SetFlags(ScriptFlags script)
            {
                flags = script;
            }
        }
    }
}
