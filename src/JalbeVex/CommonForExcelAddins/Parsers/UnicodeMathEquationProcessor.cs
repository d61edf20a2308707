/*
 * Turns a parsed Excel formula token tree into display text in one of three notations, walking the
 * tree recursively and appending everything to one shared StringBuilder. ConvertFormula stores the
 * mode, range styles and formula cell, loads the workbook's names and the sheet name, resets the
 * inherited walk state and then calls GetTransformation on the current token. GetTransformation
 * dispatches on token type. A known function is written with math symbols, cell and table
 * references are written in the chosen range style, and operators are mapped to math symbols. Each
 * reference written through the range path is recorded as an EquationPart holding its position in
 * the builder, and MoveParts shifts those positions when a root is rendered in pieces and
 * rejoined. The mode is also copied into the static BracketSymbols, which supplies the group
 * brackets.
 */
using ClipboardTools;
using ExcelAddinHelpers;
using ExcelReferences;
using Extensions;
using JalbeVex.Common.Services.Enums;
using JalbeVex.CommonForExcelAddins.Utilities;
using FormulaEvaluation;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static JalbeVex.Common.Parsers.FormulaParser;
using static JalbeVex.Common.Utility;

namespace JalbeVex.CommonForExcelAddins.Parsers
{
    /// <summary>
    /// Holds the state of a conversion: the output builder, the recorded parts and the settings
    /// passed to ConvertFormula. Those settings are overwritten at the start of each ConvertFormula
    /// call.
    /// </summary>
    public sealed class UnicodeMathEquationProcessor : FormulaTokenState
    {
        /// <summary>
        /// Latex has no branch of its own anywhere here. It gets round brackets from BracketSymbols
        /// and takes the else side of each LinearFormat check, but not the branches that test for
        /// Ascii.
        /// </summary>
        public enum Modes
        {
            Ascii = 0,
            LinearFormat = 1,
            Latex = 2,
        }

        /// <summary>
        /// Created afresh in ConvertFormula with a capacity of 2000 characters. TryWriteRoot
        /// empties it for a while to render sub-parts, so positions taken from its Length are final
        /// only after MoveParts.
        /// </summary>
        protected StringBuilder OutputBuilder;

        /// <summary>
        /// Each entry is built with its start position in OutputBuilder and its text length, plus
        /// the source token and its tokenLeft and tokenRight. ConvertFormula does not clear it, so
        /// a second conversion on the same instance adds to the parts of the first.
        /// </summary>
        public List<EquationPart> ResultItems = new List<EquationPart>();

        /// <summary>
        /// Replaced in PreProcess by the application's named-range map and passed to
        /// RangeFormatter.GetRangeText for each range operand.
        /// </summary>
        public Dictionary<string, string> NameMap = new Dictionary<string, string>();
        /// <summary>
        /// The formula's range. Its worksheet name becomes the sheet name that decides whether a
        /// multi-cell table address carries a sheet prefix, and it is passed to RangeFormatter.
        /// </summary>
        Range _rg;
        /// <summary>
        /// The operand base of the root being written, which is rendered as a plain operand.
        /// </summary>
        Token _rootBase;

        /// <summary>
        /// Picks how references are written: value, formatted value, address, name, neighbouring
        /// header cell or table header. Any other value makes the table-reference path throw.
        /// </summary>
        public SettingsEnums.MathViewRangeStyles RangeStyle;
        /// <summary>
        /// Handed to RangeFormatter together with RangeStyle; the table-reference path does not
        /// read it.
        /// </summary>
        public SettingsEnums.MathViewRangeStyles? FallbackRangeStyle;

        string _sheetName;
        /// <summary>
        /// Replaces a '*' operator token. In Ascii mode the operator is padded with spaces before
        /// the symbol switch, so it no longer matches and keeps its '*'.
        /// </summary>
        string _multiplicationSymbol;
        private bool _ignoreArrayFormula;
        Modes _modes = Modes.LinearFormat;
        /// <summary>
        /// Setting it also sets the static BracketSymbols.ActiveMode, which is shared by all
        /// instances. OpenBracket and CloseBracket read that static value, including when called
        /// from the static FormatNum, rather than this field.
        /// </summary>
        Modes modes
        {
            get { return _modes; }
            set
            {
                _modes = value;

                BracketSymbols.ActiveMode = _modes;
            }
        }

        public string GetSheetName() => _sheetName;

        public void SetSheetName(string value)
        {
            _sheetName = value;
        }

        /// <summary>
        /// Required by the constructor. It localises decimal separators in literal tokens and is
        /// passed to RangeFormatter for reference values.
        /// </summary>
        DecimalPlaceRules decimalPlaceRules;
        /// <summary>
        /// Lower-case names of functions written as a bare lower-case name followed by the call's
        /// children, without the group the generic function path adds.
        /// </summary>
        List<string> listOfFunctionToIgnoreParentheses = new List<string>();

        /// <summary>
        /// The start token goes to the base state, and ConvertFormula later starts the walk from
        /// CurrentToken.
        /// </summary>
        public UnicodeMathEquationProcessor(Token startOfDependentExpression, DecimalPlaceRules decimalPlaceRules)
            : base(startOfDependentExpression)
        {
            if (decimalPlaceRules == null) throw new Exception("decimalPlaceRules is null");

            this.decimalPlaceRules = decimalPlaceRules;
            
            listOfFunctionToIgnoreParentheses.AddRange(new string[] { "sin", "cos",
                "tan", "csc", "sec", "cot", "sinh", "cosh", "tanh", "csch", "sech", "coth",
                "log", "lim", "min", "max", "ln", "det", "dim", "mod", "gcd", "lcm" });
        }

        /// <summary>
        /// Disposes every recorded EquationPart and then sets ResultItems to null. ConvertFormula
        /// must not run on this instance afterwards, because PostProcess would add to a null list.
        /// </summary>
        public override void DisposeManagedResources()
        {

            _rg = null;
            for (int i = 0; i < ResultItems.Count; i++)
            {
                EquationPart r = ResultItems[i];
                r.Dispose();
            }
            ResultItems.Clear();
            ResultItems = null;
        }
        public override void DisposeNativeResources()
        {
        }

        /// <summary>
        /// Order matters here. The fields must be set before PreProcess, which reads _rg, and the
        /// mode must be set before any bracket is emitted, because BracketSymbols reads it.
        /// </summary>
        public string ConvertFormula(Modes modes, SettingsEnums.MathViewRangeStyles mathViewRangeStyles, SettingsEnums.MathViewRangeStyles? mathViewRangeStylesOverride, Range rg, bool ignoreArrayFormula, string multiplicationSymbol)
        {
            // The alert setting is read before anything changes, so the finally block can put it
            // back. Alerts are switched off only if they were on, for the length of the walk,
            // which reads cells and ranges through Excel.
            var displayAlerts = ExcelStateExtensions.ReadDisplayAlerts(ServiceLocator.GetHost().App);
            try
            {
                if (ExcelStateExtensions.ReadDisplayAlerts(ServiceLocator.GetHost().App))
                    ExcelStateExtensions.SetDisplayAlerts(ServiceLocator.GetHost().App, false);
                this.modes = modes;
                _multiplicationSymbol = multiplicationSymbol;
                _ignoreArrayFormula = ignoreArrayFormula;
                _rg = rg;
                RangeStyle = mathViewRangeStyles;
                FallbackRangeStyle = mathViewRangeStylesOverride;

                PreProcess();

                // Resets the inherited walk state so each conversion starts at position zero with
                // a single nesting level of zero and an empty name list.
                Position = 0;
                NestingLevels.Clear();
                NestingLevels.Push(0);
                Names = new List<string>();
                OutputBuilder = new StringBuilder(2000);

                // The stop count from the top-level call has no siblings to skip and is discarded.
                GetTransformation(CurrentToken, out var stop);
                // In LinearFormat the whole result is wrapped in one 〖〗 group. Parts in
                // ResultItems keep positions counted from OutputBuilder, so they do not count this
                // leading bracket.
                return modes != Modes.LinearFormat ? OutputBuilder.ToString() : $@"{BracketSymbols.OpenBracket()}{OutputBuilder}{BracketSymbols.CloseBracket()}";
            }
            finally
            {
                // Restores the setting only when it differs, and does so also when the conversion
                // threw.
                if (displayAlerts != ExcelStateExtensions.ReadDisplayAlerts(ServiceLocator.GetHost().App))
                    ExcelStateExtensions.SetDisplayAlerts(ServiceLocator.GetHost().App, displayAlerts);
            }

        }
        /// <summary>
        /// Names are looked up against the formula cell's worksheet name in lower case. Later
        /// comparisons against it are case-insensitive.
        /// </summary>
        void PreProcess()
        {
            NameMap.Clear();
            NameMap = ExcelApplicationExtensions.GetNamedRangeMap(ServiceLocator.GetHost().App);
            // Needs _rg to be set already; ConvertFormula assigns it just before calling here.
            SetSheetName(_rg.Worksheet.Name.ToLower());
        }
        /// <summary>
        /// Recognises x^(1/n), a power whose exponent group is exactly four tokens of the form "1",
        /// "/", n, and the closing token. It renders this as an nth root. The first branch handles
        /// a plain operand as the base and the second handles a bracketed subexpression. When it
        /// matches, stop is set to 2 so the caller skips the "/" and n tokens it has already
        /// consumed. Output built before the root is held in currentString while the sub-parts are
        /// rendered into an emptied builder, and then the two are joined; the parts recorded for a
        /// sub-part are moved to where it lands.
        /// </summary>
        bool TryWriteRoot(Token baseToken, out int stop)
        {
            stop = 0;
            // Operand case. Every clause reads through FindParent once or twice, and the null
            // checks come before each deeper read so a token without a parent or grandparent never
            // reaches a member access. Index 2 (n) and index 3 (the closing token) are not
            // checked.
            if (baseToken.tokenType == ExcelFormulaTokenType.Operand
                && baseToken.FindParent() != null
                && baseToken.FindParent().tokenType == ExcelFormulaTokenType.OperatorInfix
                && baseToken.FindParent().tokenOriginalValue == "^"
                && baseToken.FindParent().FindParent() != null
                && baseToken.FindParent().FindParent().tokenType == ExcelFormulaTokenType.Subexpression
                && baseToken.FindParent().FindParent().ListOfToken.Count == 4

                && baseToken.FindParent().FindParent().ListOfToken[0].tokenType == ExcelFormulaTokenType.Operand
                && baseToken.FindParent().FindParent().ListOfToken[0].tokenOriginalValue == "1"
                && baseToken.FindParent().FindParent().ListOfToken[1].tokenType == ExcelFormulaTokenType.OperatorInfix
                && baseToken.FindParent().FindParent().ListOfToken[1].tokenOriginalValue == "/"

                )
            {
                // The first case is an operand base. The index n is placed inside the root's
                // group, then "&", then the radicand. For example, A1^(1/3) becomes √(〖3〗&〖A1〗),
                // and " root(3) A1" in Ascii mode, as for a bracketed base.
                if (modes == Modes.LinearFormat) OutputBuilder.AppendFormat("√({0}", BracketSymbols.OpenBracket());
                var tokenDenominator = baseToken
                                        .FindParent()
                                        .FindParent()
                                        .ListOfToken[2];

                // The output so far is set aside and the builder emptied so n renders alone. Its
                // outer parentheses can then be trimmed before the two pieces are joined.
                var currentString = OutputBuilder.ToString();
                OutputBuilder.Clear();
                // Parts added from here on belong to n and hold positions counted from the emptied
                // builder.
                int firstPart = ResultItems.Count;
                GetTransformation(tokenDenominator, out stop);
                // Any stop from rendering n is dropped; only this method's own stop is returned.
                stop = 0;

                // The shift is the length set aside, plus six for " root(" outside LinearFormat,
                // minus one when n's leading '(' is stripped. For example, with 10 characters set
                // aside in Ascii mode and n rendered as "(B1)", B1 moves from position 1 to 1 + 10
                // + 6 − 1 = 16, exactly where it lands after " root(".
                MoveParts(firstPart, currentString.Length + (modes == Modes.LinearFormat ? 0 : " root(".Length) - (OutputBuilder.ToString().StartsWith("(") ? 1 : 0));
                // Removes the outer parentheses that n may bring along, so the index sits directly
                // inside its group or root(...).
                string denominatorPart = GroupingCharacterRules.RemoveTrailing(GroupingCharacterRules.RemoveLeading(OutputBuilder.ToString(), '('), ')');
                OutputBuilder.Clear();
                if (modes == Modes.LinearFormat)
                {
                    OutputBuilder.Append(currentString + denominatorPart);
                    OutputBuilder.AppendFormat("{0}&", BracketSymbols.CloseBracket());
                }
                else OutputBuilder.Append(currentString + " root(" + denominatorPart + ") ");

                // A base with no child tokens is a single operand.
                if (baseToken.ListOfToken.Count == 0)
                {
                    // The base is written like any operand, in the chosen range style.
                    _rootBase = baseToken;
                    // Setting _rootBase lets GetTransformation skip TryWriteRoot for this token.
                    // The token still sits under the same ^ and would otherwise match again and
                    // recurse without end; the field is cleared at once so later tokens are
                    // checked normally.
                    GetTransformation(baseToken, out stop);
                    _rootBase = null;
                    stop = 0;
                }
                else
                {
                    // A base with children is written child by child inside one group, and each
                    // child's stop skips the siblings it consumed.
                    OutputBuilder.Append(BracketSymbols.OpenBracket());
                    for (int i = 0; i < baseToken.ListOfToken.Count; i++)
                    {
                        GetTransformation(baseToken.ListOfToken[i], out stop);
                        i += stop;
                        stop = 0;
                    }
                    OutputBuilder.Append(BracketSymbols.CloseBracket());
                }
                if (modes == Modes.LinearFormat) OutputBuilder.Append(")");

                stop = 2;
                return true;
            }

            // Subexpression case: the same exponent checks as above, but the base is a bracketed
            // group whose children are the expression.
            if (baseToken.tokenType == ExcelFormulaTokenType.Subexpression
                && baseToken.FindParent() != null
                && baseToken.FindParent().tokenType == ExcelFormulaTokenType.OperatorInfix
                && baseToken.FindParent().tokenOriginalValue == "^"
                && baseToken.FindParent().FindParent() != null
                && baseToken.FindParent().FindParent().tokenType == ExcelFormulaTokenType.Subexpression
                && baseToken.FindParent().FindParent().ListOfToken.Count == 4

                && baseToken.FindParent().FindParent().ListOfToken[0].tokenType == ExcelFormulaTokenType.Operand
                && baseToken.FindParent().FindParent().ListOfToken[0].tokenOriginalValue == "1"
                && baseToken.FindParent().FindParent().ListOfToken[1].tokenType == ExcelFormulaTokenType.OperatorInfix
                && baseToken.FindParent().FindParent().ListOfToken[1].tokenOriginalValue == "/"
                )
            {
                // In Ascii mode there is no √ symbol. A non-square index becomes " root(n) " in
                // front of the base, and a square root " sqrt ".
                if (modes == Modes.LinearFormat) OutputBuilder.Append("√(");
                var tokenIndex = baseToken
                            .FindParent()
                            .FindParent()
                            .ListOfToken[2];

                // Only a literal 2 with no children counts as square. An index given as a
                // reference or expression, even one worth 2, takes the general path.
                bool isSquareRoot = tokenIndex.tokenType == ExcelFormulaTokenType.Operand
                    && tokenIndex.ListOfToken.Count == 0
                    && tokenIndex.tokenOriginalValue == "2";

                var currentString = OutputBuilder.ToString();
                int firstPart = ResultItems.Count;
                // A square root writes no index in LinearFormat, which leaves √( base ), and in
                // Ascii it writes " sqrt " before the base.
                if (!isSquareRoot)
                {
                    OutputBuilder.Clear();
                    if (modes == Modes.LinearFormat)
                    {
                        GetTransformation(tokenIndex, out stop);
                        // The trimming is the same as for the operand case, applied to the
                        // rendered index before its group is opened.
                        MoveParts(firstPart, currentString.Length + BracketSymbols.OpenBracket().Length - (OutputBuilder.ToString().StartsWith("(") ? 1 : 0));
                        string indexPart = GroupingCharacterRules.RemoveTrailing(GroupingCharacterRules.RemoveLeading(OutputBuilder.ToString(), '('), ')');
                    
                        OutputBuilder.Clear();
                        OutputBuilder.Append(currentString + BracketSymbols.OpenBracket() + indexPart);
                        OutputBuilder.AppendFormat("{0}&", BracketSymbols.CloseBracket());
                    }
                    else if (modes == Modes.Ascii)
                    {
                        GetTransformation(tokenIndex, out stop);
                        // Same shift as in the operand case: six for " root(", minus one for a
                        // stripped leading '('.
                        MoveParts(firstPart, currentString.Length + " root(".Length - (OutputBuilder.ToString().StartsWith("(") ? 1 : 0));
                        string indexPart = GroupingCharacterRules.RemoveTrailing(GroupingCharacterRules.RemoveLeading(OutputBuilder.ToString(), '('), ')');

                        OutputBuilder.Clear();
                        OutputBuilder.Append(currentString + " root(" + indexPart + ") ");
                    }
                }
                else if (modes == Modes.Ascii) OutputBuilder.Append(" sqrt ");

                // A childless base is appended as its raw token text, so it gets neither
                // range-style formatting nor an EquationPart.
                if (baseToken.ListOfToken.Count == 0) OutputBuilder.Append(baseToken.tokenOriginalValue);
                else
                {
                    OutputBuilder.Append(BracketSymbols.OpenBracket());

                    // The open group bracket is now part of the set-aside text, so the shift at
                    // MoveParts is just that length.
                    currentString = OutputBuilder.ToString();
                    OutputBuilder.Clear();
                    firstPart = ResultItems.Count;

                    for (int i = 0; i < baseToken.ListOfToken.Count; i++)
                    {
                        GetTransformation(baseToken.ListOfToken[i], out stop);
                        i += stop;
                        stop = 0;
                    }
                    // The base's own closing parenthesis is trimmed so that the 〖〗 group is the
                    // only enclosure; its opening one is not among its children.
                    MoveParts(firstPart, currentString.Length);
                    string radicalString = GroupingCharacterRules.RemoveTrailing(OutputBuilder.ToString(), ')');

                    OutputBuilder.Clear();
                    OutputBuilder.Append(currentString + radicalString);

                    OutputBuilder.Append(BracketSymbols.CloseBracket());
                }
                if (modes == Modes.LinearFormat) OutputBuilder.Append(")");

                stop = 2;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Appends the rendering of token and its children to OutputBuilder. The out value stop
        /// tells a caller looping over siblings how many further siblings this call consumed. Only
        /// TryWriteRoot ever sets it above zero. A null tokenType marks the root list, whose
        /// children are walked directly.
        /// </summary>
        void GetTransformation(Token token, out int stop)
        {
            stop = 0;
            if (token.tokenType == null)
            {
                for (int i = 0; i < token.ListOfToken.Count; i++)
                {
                    var localToken = token.ListOfToken[i];
                    stop = 0;
                    // At the top level each child is first offered to TryWriteRoot, and on a match
                    // the loop jumps past the siblings it consumed.
                    if (TryWriteRoot(localToken, out stop))
                    {
                        i += stop;
                        stop = 0;
                    }
                    else
                    {

                        GetTransformation(localToken, out stop);
                        stop = 0;

                    }

                }
                return;
            }

            // Tokens below the top level get the same check, except the base that is being written
            // as a root at that moment.
            if (token != _rootBase && TryWriteRoot(token, out stop)) return;

            // Excel functions
            if (token.tokenType == ExcelFormulaTokenType.Function
                 && token.tokenSubType == FormulaTokenKind.Start)
            {

                // Lower-cased so it can be compared with the host's localised lower-case function
                // names.
                string functionName = token.tokenOriginalValue.ToLowerInvariant();
                // The code treats child index 1 as the first argument; POWER later reads its
                // second argument at index 3.
                var argument = token.ListOfToken.Count > 0 ? token.ListOfToken[1] : null;
                // True only for a call with exactly one argument: three children, the last a Stop
                // token and the middle a ParameterGFH. FLOOR.MATH and CEILING.MATH need it and
                // otherwise fall to the generic path, and FACT uses it to write its argument on
                // its own.
                bool hasArgument = argument != null
                    && token.ListOfToken.Count == 3
                    && token.ListOfToken[token.ListOfToken.Count - 1].tokenSubType == FormulaTokenKind.Stop
                    && argument.tokenType == ExcelFormulaTokenType.ParameterGFH;

                // sum symbol
                if (functionName == ServiceLocator.GetHost().GetLocalFunctionNameLower("sum"))
                {
                    // Outside LinearFormat the function name is written instead of ∑; all children
                    // of the call follow in either mode.
                    if (modes == Modes.LinearFormat) OutputBuilder.Append("∑");
                    else OutputBuilder.Append(functionName);
                    for (int i = 0; i < token.ListOfToken.Count; i++)
                    {
                        var localToken = token.ListOfToken[i];
                        GetTransformation(localToken, out stop);
                        i += stop;
                        stop = 0;
                    }
                    return;
                }

                // sqrt symbol
                if (functionName == ServiceLocator.GetHost().GetLocalFunctionNameLower("sqrt"))
                {
                    // Only child index 1 is rendered, inside one group, so in LinearFormat SQRT(x)
                    // becomes √〖x〗.
                    var tokenToSquareRoot = token.ListOfToken[1];
                    if (modes == Modes.LinearFormat) OutputBuilder.AppendFormat("√{0}", BracketSymbols.OpenBracket());
                    else OutputBuilder.AppendFormat(functionName + BracketSymbols.OpenBracket());
                    GetTransformation(tokenToSquareRoot, out stop);
                    stop = 0;
                    OutputBuilder.Append(BracketSymbols.CloseBracket());
                    return;
                }

                // sqrt symbol
                if (functionName == ServiceLocator.GetHost().GetLocalFunctionNameLower("sqrtpi"))
                {
                    var tokenToSquareRoot = token.ListOfToken[1];
                    if (modes == Modes.LinearFormat) OutputBuilder.AppendFormat("√{0}", BracketSymbols.OpenBracket());
                    else OutputBuilder.AppendFormat(functionName + BracketSymbols.OpenBracket());
                    GetTransformation(tokenToSquareRoot, out stop);
                    stop = 0;
                    // The letter stored under "pi", or the word pi outside LinearFormat, comes
                    // right after the argument inside the same group.
                    if (modes == Modes.LinearFormat) OutputBuilder.Append(RangeFormatter.GetGreekLetters()["pi"]);
                    else OutputBuilder.Append("pi");
                    OutputBuilder.Append(BracketSymbols.CloseBracket());
                    return;
                }


                // product symbol
                if (functionName == ServiceLocator.GetHost().GetLocalFunctionNameLower("product"))
                {
                    // Same layout as SUM, with ∏ in LinearFormat and the function name otherwise.
                    if (modes == Modes.LinearFormat) OutputBuilder.Append("∏");
                    else OutputBuilder.Append(functionName);
                    for (int i = 0; i < token.ListOfToken.Count; i++)
                    {
                        GetTransformation(token.ListOfToken[i], out stop);
                        i += stop;
                        stop = 0;
                    }
                    return;
                }

                // absolute value symbol
                if (functionName == ServiceLocator.GetHost().GetLocalFunctionNameLower("abs"))
                {
                    if (modes == Modes.LinearFormat) OutputBuilder.Append("|");
                    else OutputBuilder.Append(functionName);
                    for (int i = 0; i < token.ListOfToken.Count; i++)
                    {
                        var currentToken = token.ListOfToken[i];
                        // Children typed Function or FunctionOpenBracket are not written; in
                        // LinearFormat the bars enclose what remains.
                        if (currentToken.tokenType != ExcelFormulaTokenType.Function
                             && currentToken.tokenType != ExcelFormulaTokenType.FunctionOpenBracket)

                        {
                            GetTransformation(currentToken, out stop);
                            i += stop;
                            stop = 0;
                        }
                    }
                    if (modes == Modes.LinearFormat) OutputBuilder.Append("|");
                    return;
                }

                // floor symbol
                if (functionName == ServiceLocator.GetHost().GetLocalFunctionNameLower("floor.math") && hasArgument)
                {
                    // Same filtering as ABS, with floor brackets in LinearFormat. A call with more
                    // than one argument falls through to the generic path.
                    if (modes == Modes.LinearFormat) OutputBuilder.Append("⌊");
                    else OutputBuilder.Append(functionName);
                    for (int i = 0; i < token.ListOfToken.Count; i++)
                    {
                        var currentToken = token.ListOfToken[i];
                        if (currentToken.tokenType != ExcelFormulaTokenType.FunctionOpenBracket
                        && currentToken.tokenType != ExcelFormulaTokenType.Function)
                        {
                            GetTransformation(currentToken, out stop);
                            i += stop;
                            stop = 0;
                        }
                    }
                    if (modes == Modes.LinearFormat) OutputBuilder.Append("⌋");
                    return;
                }

                // ceiling symbol
                if (functionName == ServiceLocator.GetHost().GetLocalFunctionNameLower("ceiling.math") && hasArgument)
                {
                    // Mirror of the FLOOR.MATH branch with ceiling brackets.
                    if (modes == Modes.LinearFormat) OutputBuilder.Append("⌈");
                    else OutputBuilder.Append(functionName);
                    for (int i = 0; i < token.ListOfToken.Count; i++)
                    {
                        if (token.ListOfToken[i].tokenType != ExcelFormulaTokenType.Function
                             && token.ListOfToken[i].tokenType != ExcelFormulaTokenType.FunctionOpenBracket)
                        {
                            GetTransformation(token.ListOfToken[i], out stop);
                            i += stop;
                            stop = 0;
                        }
                    }
                    if (modes == Modes.LinearFormat) OutputBuilder.Append("⌉");
                    return;
                }

                if (functionName == ServiceLocator.GetHost().GetLocalFunctionNameLower("fact")
                    || functionName == ServiceLocator.GetHost().GetLocalFunctionNameLower("factdouble")
                    )
                {
                    // A single argument holding one token is written on its own; otherwise every
                    // child of the call is written before the factorial mark.
                    if (hasArgument && argument.ListOfToken.Count == 1) GetTransformation(argument, out stop);
                    else
                    {
                        for (int i = 0; i < token.ListOfToken.Count; i++)
                        {
                            GetTransformation(token.ListOfToken[i], out stop);
                            i += stop;
                            stop = 0;
                        }
                    }

                    // "!" for FACT and "!!" for FACTDOUBLE, placed after the argument.
                    if (functionName == ServiceLocator.GetHost().GetLocalFunctionNameLower("fact")) OutputBuilder.Append("!");
                    else if (functionName == ServiceLocator.GetHost().GetLocalFunctionNameLower("factdouble")) OutputBuilder.Append("!!");
                    return;
                }

                if (functionName == ServiceLocator.GetHost().GetLocalFunctionNameLower("exp"))
                {
                    // EXP becomes e^ followed by all children of the call, with no group added
                    // around them.
                    OutputBuilder.Append(string.Format("e^"));
                    for (int i = 0; i < token.ListOfToken.Count; i++)
                    {
                        GetTransformation(token.ListOfToken[i], out stop);
                        i += stop;
                        stop = 0;
                    }
                    return;
                }


                // With five children only index 1, the first argument, is shown; the remaining
                // children and the rounding itself do not appear.
                if (functionName == ServiceLocator.GetHost().GetLocalFunctionNameLower("round")
                     && token.ListOfToken.Count == 5)
                {
                    GetTransformation(token.ListOfToken[1], out stop);
                    return;
                }

                // With three children only the argument is shown, with no sign of the unit
                // conversion; RADIANS below works the same way.
                if (functionName == ServiceLocator.GetHost().GetLocalFunctionNameLower("degrees")
                     && token.ListOfToken.Count == 3)
                {
                    GetTransformation(token.ListOfToken[1], out stop);
                    return;
                }
                if (functionName == ServiceLocator.GetHost().GetLocalFunctionNameLower("radians")
                    && token.ListOfToken.Count == 3)
                {
                    GetTransformation(token.ListOfToken[1], out stop);
                    return;
                }

                // An argument with more than one child token is grouped so that ^ applies to all
                // of it. For example, a first argument made of A1, + and B1 is wrapped, while a
                // one-token exponent such as 2 is not.
                if (functionName == ServiceLocator.GetHost().GetLocalFunctionNameLower("power"))
                {
                    var argumentOne = token.ListOfToken[1];
                    var argumentTwo = token.ListOfToken[3];
                    if (argumentOne.ListOfToken.Count > 1) OutputBuilder.Append(BracketSymbols.OpenBracket());
                    GetTransformation(argumentOne, out stop);
                    if (argumentOne.ListOfToken.Count > 1) OutputBuilder.Append(BracketSymbols.CloseBracket());
                    OutputBuilder.Append("^");
                    if (argumentTwo.ListOfToken.Count > 1) OutputBuilder.Append(BracketSymbols.OpenBracket());
                    GetTransformation(argumentTwo, out stop);
                    if (argumentTwo.ListOfToken.Count > 1) OutputBuilder.Append(BracketSymbols.CloseBracket());
                    return;
                }


                if (functionName == ServiceLocator.GetHost().GetLocalFunctionNameLower("log"))
                {
                    // SingleOrDefault throws if more than one child has type Argument. That child
                    // splits the parameters: the one whose tokenRight is smaller comes before it,
                    // and the larger one comes after it.
                    var tokenWithBaseValue = token.ListOfToken.SingleOrDefault(w => w.tokenType == ExcelFormulaTokenType.Argument);
                    var arguments = token.ListOfToken.Where(w => w.tokenType == ExcelFormulaTokenType.ParameterGFH).ToList();

                    if (modes == Modes.LinearFormat)
                    {
                        OutputBuilder.Append(BracketSymbols.OpenBracket());
                        OutputBuilder.Append(BracketSymbols.OpenBracket());
                        OutputBuilder.Append("𝑙𝑜𝑔");
                        OutputBuilder.Append(BracketSymbols.CloseBracket());
                    }
                    else OutputBuilder.Append(functionName);

                    // Without the splitting child, base 10 is written. In LinearFormat the name
                    // and subscript share a group, giving 〖〖𝑙𝑜𝑔〗_〖10〗〗 followed by the first
                    // parameter in round brackets.
                    if (tokenWithBaseValue == null)
                    {
                        OutputBuilder.Append("_");
                        if (modes == Modes.LinearFormat) OutputBuilder.Append(BracketSymbols.OpenBracket());
                        OutputBuilder.Append("10");

                        if (modes == Modes.LinearFormat)
                        {
                            OutputBuilder.Append(BracketSymbols.CloseBracket());
                            OutputBuilder.Append(BracketSymbols.CloseBracket());
                        }

                        OutputBuilder.Append(" (");
                        if (arguments == null) OutputBuilder.Append("0");
                        else GetTransformation(arguments[0], out stop);
                        OutputBuilder.Append(")");
                        return;
                    }

                    OutputBuilder.Append("_");
                    if (arguments == null)
                    {
                        OutputBuilder.Append(BracketSymbols.OpenBracket());
                        OutputBuilder.Append("10(0)");
                        OutputBuilder.Append(BracketSymbols.CloseBracket());
                        OutputBuilder.Append(BracketSymbols.CloseBracket());
                        return;
                    }

                    // The parameter after the split goes in the subscript as the base, and the one
                    // before goes in the round brackets. When nothing follows the split, (10) is
                    // written as the base.
                    var argumentOne = arguments.SingleOrDefault(w => w.tokenRight < tokenWithBaseValue.tokenRight);
                    var argumentTwo = arguments.SingleOrDefault(w => w.tokenRight > tokenWithBaseValue.tokenRight);
                    if (modes == Modes.LinearFormat) OutputBuilder.Append(BracketSymbols.OpenBracket());
                    if (argumentTwo == null) OutputBuilder.Append("(10)");
                    else GetTransformation(argumentTwo, out stop);

                    if (modes == Modes.LinearFormat)
                    {
                        OutputBuilder.Append(BracketSymbols.CloseBracket());
                        OutputBuilder.Append(BracketSymbols.CloseBracket());
                    }

                    OutputBuilder.Append(" (");
                    if (argumentOne != null) GetTransformation(argumentOne, out stop);
                    OutputBuilder.Append(")");
                    return;
                }
                if (functionName == ServiceLocator.GetHost().GetLocalFunctionNameLower("log10"))
                {
                    // Same layout as LOG with no second parameter, but base 10 is written without
                    // its own group, giving 〖〖𝑙𝑜𝑔〗_10〗 (x). Outside LinearFormat the localised LOG
                    // name is used.
                    if (modes == Modes.LinearFormat)
                    {
                        OutputBuilder.Append(BracketSymbols.OpenBracket());
                        OutputBuilder.Append(BracketSymbols.OpenBracket());
                        OutputBuilder.Append("𝑙𝑜𝑔");
                    }
                    else OutputBuilder.Append(ServiceLocator.GetHost().GetLocalFunctionNameLower("log"));
                    if (modes == Modes.LinearFormat) OutputBuilder.Append(BracketSymbols.CloseBracket());
                    OutputBuilder.Append("_");
                    OutputBuilder.Append("10");
                    if (modes == Modes.LinearFormat) OutputBuilder.Append(BracketSymbols.CloseBracket());
                    OutputBuilder.Append(" (");
                    GetTransformation(token.ListOfToken[1], out stop);
                    OutputBuilder.Append(")");
                    return;
                }


                // Matched on fixed English names, unlike the localised checks above. Substring(1)
                // drops the leading 'a', so ATAN(x) becomes 〖〖tan〗^-1〗 (x) in LinearFormat and
                // tan^-1 (x) otherwise.
                if (functionName == "atan" || functionName == "asin" || functionName == "acos")
                {
                    if (modes == Modes.LinearFormat)
                    {
                        OutputBuilder.Append(BracketSymbols.OpenBracket());
                        OutputBuilder.Append(BracketSymbols.OpenBracket());
                    }

                    var toJustTheTrigonomextricFunctionName = functionName.Substring(1);

                    OutputBuilder.Append(toJustTheTrigonomextricFunctionName);

                    if (modes == Modes.LinearFormat) OutputBuilder.Append(BracketSymbols.CloseBracket());
                    OutputBuilder.Append("^");
                    OutputBuilder.Append("-1");
                    if (modes == Modes.LinearFormat) OutputBuilder.Append(BracketSymbols.CloseBracket());
                    OutputBuilder.Append(" (");
                    GetTransformation(token.ListOfToken[1], out stop);
                    OutputBuilder.Append(")");
                    return;
                }

                // The call's own children are never written for PI.
                if (functionName == ServiceLocator.GetHost().GetLocalFunctionNameLower("pi"))
                {
                    if (modes == Modes.LinearFormat)
                    {
                        OutputBuilder.Append(RangeFormatter.GetGreekLetters()["pi"]);
                        return;
                    }
                    OutputBuilder.Append(functionName);
                    return;
                }
                // These names are written in lower case, whatever their original spelling, and
                // followed by all the call's children.
                if (listOfFunctionToIgnoreParentheses.Contains(token.tokenOriginalValue.ToLowerInvariant()))
                {
                    OutputBuilder.AppendFormat("{0}", token.tokenOriginalValue.ToLowerInvariant());
                    for (int i = 0; i < token.ListOfToken.Count; i++)
                    {
                        GetTransformation(token.ListOfToken[i], out stop);
                        i += stop;
                        stop = 0;
                    }
                }
                else
                {
                    // Any other function keeps its original spelling. In LinearFormat the name and
                    // all its children are wrapped in one group.
                    if (modes == Modes.LinearFormat) OutputBuilder.Append(BracketSymbols.OpenBracket());
                    OutputBuilder.Append(token.tokenOriginalValue);

                    for (int i = 0; i < token.ListOfToken.Count; i++)
                    {
                        GetTransformation(token.ListOfToken[i], out stop);
                        i += stop;
                        stop = 0;
                    }
                    if (modes == Modes.LinearFormat) OutputBuilder.Append(BracketSymbols.CloseBracket());
                }

                return;
            }
            // process intersection operator 
            if (token.tokenType == ExcelFormulaTokenType.OperatorInfix
                      && token.tokenSubType == FormulaTokenKind.Intersection
                      && token.ListOfToken.Count == 2)
            {
                GetTransformation(token.ListOfToken[0], out stop);
                OutputBuilder.Append(" ∩ ");
                GetTransformation(token.ListOfToken[1], out stop);
                return;
            }
            if (token.tokenType == ExcelFormulaTokenType.Operand
                          && token.tokenSubType == FormulaTokenKind.Range)
            {
                // RangeFormatter produces the text for the chosen style from the formula cell, the
                // lower-cased sheet name, the names map and the decimal rules.
                string valueOfOperand = RangeFormatter.GetRangeText(_rg, token, RangeStyle, FallbackRangeStyle, GetSheetName(), decimalPlaceRules, NameMap, _ignoreArrayFormula, true);
                if (RangeStyle == SettingsEnums.MathViewRangeStyles.FormattedValue ||
                    RangeStyle == SettingsEnums.MathViewRangeStyles.Value)
                {
                    // In the two value styles a negative number is bracketed, so -3 becomes (-3).
                    // In Ascii, FormatNum then leaves it as it is because it is already in round
                    // brackets.
                    if (GroupingCharacterRules.IsNumeric(valueOfOperand) && valueOfOperand.StartsWith("-"))
                    {
                        valueOfOperand = "(" + valueOfOperand + ")";
                    }
                }
                // Empty text skips FormatNum and is appended as empty.
                if (!string.IsNullOrEmpty(valueOfOperand)) valueOfOperand = FormatNum(modes, valueOfOperand);
                // Square brackets are escaped with a backslash after formatting, so the recorded
                // length counts the escapes.
                valueOfOperand = valueOfOperand.Replace("[", @"\[").Replace("]", @"\]");
                // The start is OutputBuilder.Length before the append, which is where the text
                // lands. Inside a root sub-part this is relative to the emptied builder until
                // MoveParts runs.
                var translationOfValueWithBrackets = new EquationPart(EquationPart.Colour.green, valueOfOperand, OutputBuilder.Length, valueOfOperand.Length, token.tokenRight, token.tokenLeft, token);

                PostProcess(translationOfValueWithBrackets);

                OutputBuilder.Append(valueOfOperand);


            }
            else if (token.tokenType == ExcelFormulaTokenType.DataTable)
            {
                // A Stop token of a structured reference writes nothing. Otherwise the cells come
                // from Excel through the token's cell reference, and the table name is the default
                // text.
                if (token.tokenSubType == FormulaTokenKind.Stop) return;
                var tableName = token.GetTableName();
                var range = ServiceLocator.GetHost().App.Range[token.GetCellReference(), Type.Missing];
                string currentValue = tableName;
                switch (RangeStyle)
                {
                    case SettingsEnums.MathViewRangeStyles.FormattedValue:
                        // Several cells are shown as an A1 address without $ signs. The sheet is
                        // included only when it differs from the formula's sheet, compared
                        // ignoring case. A single cell shows its displayed text.
                        if (RangeExtensions.GetLongCount(range) > 1)
                        {
                            currentValue = RangeExtensions.GetSheetName(range).Equals(GetSheetName(), StringComparison.OrdinalIgnoreCase) ? range.get_Address(
                                                                    Type.Missing,
                                                                Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing).Replace("$", "") :
                                                                RangeExtensions.GetFullAddress(range).Replace("$", "");
                        }
                        else
                        {
                            currentValue = range.Text.ToString();
                        }
                        break;
                    case SettingsEnums.MathViewRangeStyles.Value:
                        // The raw value's text is used, and a null value becomes an empty string.
                        var valueTextOfCell = range.get_Value(Type.Missing) == null ? "" : range.get_Value(Type.Missing).ToString();

                        if (RangeExtensions.GetLongCount(range) > 1)
                        {
                            currentValue = RangeExtensions.GetSheetName(range).Equals(GetSheetName(), StringComparison.OrdinalIgnoreCase) ?
                                range.get_Address(Type.Missing,
                                    Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing).Replace("$", "") :
                                    RangeExtensions.GetFullAddress(range).Replace("$", "");
                        }
                        else if (GroupingCharacterRules.IsNumeric(valueTextOfCell))
                        {
                            currentValue = valueTextOfCell;
                        }
                        else
                        {
                            // Non-numeric text is wrapped in single quotes inside double quotes,
                            // so abc becomes "'abc'".
                            currentValue = $"\"'{valueTextOfCell}'\"";
                        }
                       
                        break;
                    case SettingsEnums.MathViewRangeStyles.CellToLeft:
                    case SettingsEnums.MathViewRangeStyles.CellToLeftAllowFormulas:
                    case SettingsEnums.MathViewRangeStyles.CellAbove:
                    case SettingsEnums.MathViewRangeStyles.CellAboveAllowFormulas:
                        string valueOfHeader = "";
                        // The header is only searched when there is a cell to the left (column
                        // greater than 1) or above (row greater than 1); otherwise the reference
                        // falls back to the table name.
                        if (RangeStyle == SettingsEnums.MathViewRangeStyles.CellToLeft || RangeStyle == SettingsEnums.MathViewRangeStyles.CellToLeftAllowFormulas ? range.Column > 1 : range.Row > 1)
                        {
                            Range rng = null;
                            switch (RangeStyle)
                            {
                                case SettingsEnums.MathViewRangeStyles.CellToLeft:
                                case SettingsEnums.MathViewRangeStyles.CellToLeftAllowFormulas:
                                    rng = range.get_Offset(0, -1);
                                    break;
                                case SettingsEnums.MathViewRangeStyles.CellAbove:
                                case SettingsEnums.MathViewRangeStyles.CellAboveAllowFormulas:
                                    rng = range.get_Offset(-1, 0);
                                    break;
                                default:
                                    throw new NotImplementedException($"Unexpected rangeStyle: {RangeStyle}");
                            }
                            var continueLookingForHeaderInFormulas = RangeStyle == SettingsEnums.MathViewRangeStyles.CellToLeftAllowFormulas ||
                                                                     RangeStyle == SettingsEnums.MathViewRangeStyles.CellAboveAllowFormulas;
                            valueOfHeader = RangeExtensions.GetTextWithSubscripts(rng, continueLookingForHeaderInFormulas);

                        }
                        if (!string.IsNullOrWhiteSpace(valueOfHeader))
                        {
                            // Trailing spaces, '=' and ':' are trimmed, so a header "Length ="
                            // becomes Length. A leading backslash is removed, and the rest is
                            // upper-cased if its first letter is upper case and lower-cased
                            // otherwise, before the Greek-letter lookup. With no match the trimmed
                            // header itself is used, backslash included.
                            valueOfHeader = valueOfHeader.TrimEnd(new char[] { ' ', '=', ':' }).Trim();
                            var indexOfBackslash = GroupingCharacterRules.RemoveLeading(valueOfHeader, '\\');
                            if (!string.IsNullOrWhiteSpace(indexOfBackslash) && char.IsUpper(indexOfBackslash[0]))
                            {
                                indexOfBackslash = indexOfBackslash.ToUpperInvariant();
                            }
                            else
                                indexOfBackslash = indexOfBackslash.ToLowerInvariant();
                            if (RangeFormatter.GetGreekLetters().ContainsKey(indexOfBackslash))
                            {
                                currentValue = RangeFormatter.GetGreekLetters()[indexOfBackslash];
                            }
                            else currentValue = valueOfHeader;
                        }

                        // The header, or the table name when none was found, is appended directly,
                        // without the underscore grouping or the EquationPart used below.
                        OutputBuilder.Append(currentValue);
                        return;
                    case SettingsEnums.MathViewRangeStyles.Address:
                    case SettingsEnums.MathViewRangeStyles.Name:
                        currentValue = tableName;
                        break;

                    case SettingsEnums.MathViewRangeStyles.TableHeader:
                        // The table is taken to have a header row when its top row lies above its
                        // first data-body row. In that case the cell in that row and in the
                        // reference's column supplies the text; otherwise the table name is used,
                        // appended without an EquationPart.
                        var listObject = RangeExtensions.GetListObject(range);
                        var headerCellFoundInTable = false;
                        if (listObject != null)
                        {
                            var topRow = RangeExtensions.GetFirstRow(listObject.Range);
                            var dataBodyRow = RangeExtensions.GetFirstRow(listObject.DataBodyRange);
                            var column = range.Column;
                            if (topRow < dataBodyRow)
                            {
                                currentValue = RangeExtensions.GetTextWithSubscripts(range.Worksheet.Cells[topRow, column] as Range, false);
                                headerCellFoundInTable = true;
                            }
                        }
                        if (!headerCellFoundInTable) currentValue = tableName;
                        OutputBuilder.Append(currentValue);
                        return;
                    default:
                        throw new NotImplementedException("RangeStyle not handled yet: " + RangeStyle);
                        
                }

                // In LinearFormat a value containing '_' is wrapped in one group; for example T_1
                // becomes 〖T_1〗.
                if (currentValue.Contains("_") && modes == Modes.LinearFormat) currentValue = BracketSymbols.OpenBracket() + currentValue + BracketSymbols.CloseBracket();
                var translationOfValue = new EquationPart(EquationPart.Colour.green, currentValue, OutputBuilder.Length, currentValue.Length, token.tokenRight, token.tokenLeft, token);
                PostProcess(translationOfValue);
                OutputBuilder.Append(currentValue);
                return;
            }

            else
            {
                // Every other token is written as its own text, and its children follow in the
                // loop below.
                string valueOfOperand = token.tokenOriginalValue;
                if (modes == Modes.Ascii)
                {
                    // In Ascii, infix operators are padded with spaces first, so the switch below
                    // no longer matches them and they keep their ASCII spelling. Other modes map
                    // <>, <=, =<, >=, =>, - and * to math symbols.
                    if (token.tokenType == ExcelFormulaTokenType.OperatorInfix) valueOfOperand = " " + valueOfOperand + " ";
                }
                switch (valueOfOperand)
                {
                    case "<>": valueOfOperand = "≠"; break;
                    case "=<":
                    case "<=": valueOfOperand = "≤"; break;
                    case ">=":
                    case "=>": valueOfOperand = "≥"; break;
                    case "-": valueOfOperand = "−"; break;
                    case "*": valueOfOperand = _multiplicationSymbol; break;
                }
                // Decimal separators in literal text are localised by decimalPlaceRules.
                valueOfOperand = GetLocalRepresentationOfDecimalPlaces(valueOfOperand, decimalPlaceRules);
                // The host's list separator gets a trailing space, so a separator "," is written
                // as ", ".
                if (valueOfOperand == ServiceLocator.GetHost().ListSeparatorString) valueOfOperand = valueOfOperand + " ";
                OutputBuilder.Append(valueOfOperand);
            }
            // handle children recursively
            for (int i = 0; i < token.ListOfToken.Count; i++)
            {
                GetTransformation(token.ListOfToken[i], out stop);
                i += stop;
                stop = 0;
            }
            return;

        }

        /// <summary>
        /// Adds the part with its position as given; MoveParts corrects it later when it was
        /// rendered into an emptied builder.
        /// </summary>
        void PostProcess(EquationPart equationPart)
        {
            ResultItems.Add(equationPart);
        }

        /// <summary>
        /// Moves the parts recorded from firstPart on by offset, when the text they were recorded
        /// in was rendered into an emptied builder and has been joined behind other output.
        /// </summary>
        void MoveParts(int firstPart, int offset)
        {
            // Both ends are shifted by the same offset, so each part's length is kept.
            for (int i = firstPart; i < ResultItems.Count; i++)
            {
                ResultItems[i].StartIndex += offset;
                ResultItems[i].EndIndex += offset;
            }
        }
        /// <summary>
        /// In LinearFormat every value is grouped. In Ascii a value stays as it is when it is one
        /// character, already in round brackets or numeric. Otherwise it is bracketed, so ab
        /// becomes (ab), unless it contains '_' or '^', in which case TextTransformer parses,
        /// rebuilds and converts it. In Latex the value passes through unchanged. The bracket
        /// characters follow the static ActiveMode, not the modes parameter.
        /// </summary>
        static string FormatNum(Modes modes, string value)
        {

            if (modes == Modes.LinearFormat)
                value = BracketSymbols.OpenBracket() + value + BracketSymbols.CloseBracket();
            else if (modes == Modes.Ascii)
            {
                if (value.Length == 1) return value;
                if (value.StartsWith("(") && value.EndsWith(")")) return value;
                if (GroupingCharacterRules.IsNumeric(value)) return value;
                if (!value.Contains("_") && !value.Contains("^")) return BracketSymbols.OpenBracket() + value + BracketSymbols.CloseBracket();

                value = TextTransformer.BuildLinearFormat(TextTransformer.ParseLinearFormat(value, "()"));
                value = TextTransformer.ConvertLinearText(value);

            }
            return value;

        }

        /// <summary>
        /// Static, so ActiveMode holds the mode last set through any instance's modes property and
        /// starts as LinearFormat. LinearFormat uses the 〖〗 group brackets, and every other mode
        /// uses round brackets.
        /// </summary>
        internal static class BracketSymbols
        {
            internal static Modes ActiveMode = Modes.LinearFormat;

            internal static string OpenBracket()
            {
                if (ActiveMode != Modes.LinearFormat) return "(";
                return "〖";
            }

            internal static string CloseBracket()
            {
                if (ActiveMode != Modes.LinearFormat) return ")";
                return "〗";
            }
        }
    }
}
