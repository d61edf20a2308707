/*
 * Builds a dependency graph for the formula cells in a worksheet selection and rewrites each
 * formula by putting values and units in place of its cell references. BuildLinks first resets
 * both public collections, keeps only the part of the selection inside the used range, and calls
 * AddLink for each formula cell found there. AddLink parses a cell's formula, resolves each
 * reference to cell addresses, and recurses into precedents it has not seen yet, so LinksByAddress
 * ends up holding every cell reached. ConvertUnits calls BuildLinks and then walks the formula
 * nodes, reading each unit from the cell to the right of a value.
 */
using static FormulaMath.Math.UnitsUtility;
using FormulaMath.Models.MathView;
using JalbeVex.CommonForExcelAddins;
using JalbeVex.CommonForExcelAddins.Parsers;
using static JalbeVex.Common.Utility;
using ExcelAddinHelpers;
using ExcelReferences;
using FormulaEvaluation;
using FormulaResults;
using MathViewInterop;
using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using FormulaParser = JalbeVex.Common.Parsers.FormulaParser;
using Modes = JalbeVex.CommonForExcelAddins.Parsers.UnicodeMathEquationProcessor.Modes;
using SettingsEnums = JalbeVex.Common.Services.Enums.SettingsEnums;

namespace FormulaMath.Utilities
{
    internal sealed class UnitsHelper
    {
        /// <summary>
        /// Links that no other link depends on, which are the ends of the dependency chains. They
        /// are rebuilt on each BuildLinks call and stay empty when the selection has no formula
        /// cells.
        /// </summary>
        public List<FormulaLink> TerminalLinks;

        /// <summary>
        /// Each visited cell, keyed by its external address. It holds the selected formula cells
        /// and every precedent reached from them, so a cell referenced from several places maps to
        /// one shared node.
        /// </summary>
        public Dictionary<string, FormulaLink> LinksByAddress;

        private string currentSheetName;

        /// <summary>
        /// Units are read from the column just right of each cell. A formula counts as having a
        /// unit if its own right-hand neighbour, or that of any referenced cell, holds non-blank
        /// text.
        /// </summary>
        public void ConvertUnits(Modes mode, Range selection)
        {
            BuildLinks(mode, selection);
            Worksheet worksheet = selection.Worksheet;
            foreach (FormulaLink formulaLink in LinksByAddress.Values)
            {
                // Precedents that hold constants are nodes too, so they are skipped here. A
                // selection with no formulas leaves the dictionary empty and the loop does
                // nothing.
                if (!formulaLink.IsFormula())
                {
                    continue;
                }
                bool hasUnit = false;
                object value = formulaLink.Cell.Offset[0, 1].Value;
                string data = value == null ? null : value.ToString();
                string cellVal = formulaLink.Cell.Value?.ToString();
                hasUnit = !string.IsNullOrWhiteSpace(data);
                string formula = formulaLink.Formula;
                // Tokens are replaced from last to first so that each substitution changes only
                // text after the tokens still waiting, and their StartIndex and EndIndex stay
                // valid.
                for (int i = formulaLink.GetReferenceTokens().Count - 1; i >= 0; i--)
                {
                    EquationPart part = formulaLink.GetReferenceTokens()[i];
                    if (part.Token.tokenPiece.GetKind() == FormulaTokenKind.Range)
                    {
                        // The token value is evaluated on the formula cell's own sheet, so a
                        // reference that names another sheet is read from that sheet.
                        Range referencedCell = (Range)formulaLink.Cell.Worksheet.Evaluate(part.Token.tokenPiece.Value);
                        object unitValue = referencedCell.Offset[0, 1].Value;
                        string unit = (unitValue == null ? string.Empty : unitValue.ToString());
                        if (!hasUnit && !string.IsNullOrWhiteSpace(unit))
                        {
                            hasUnit = true;
                        }
                        // A value of 5 with unit "m" becomes "5m " between the text before and
                        // after the token. An empty referenced cell gives only the unit and a
                        // space.
                        formula = string.Format("{0}{1}{2} {3}", new object[] { formula.Substring(0, part.StartIndex), referencedCell.Value ?? "", unit, formula.Substring(part.EndIndex) });
                    }
                }
            }
        }

        /// <summary>
        /// Clears both collections before doing anything else, so callers always see fresh,
        /// non-null collections, even when it returns early.
        /// </summary>
        private void BuildLinks(Modes mode, Range selection)
        {
            LinksByAddress = new Dictionary<string, FormulaLink>();
            TerminalLinks = new List<FormulaLink>();
            // The interop Intersect takes thirty optional arguments, all passed as missing.
            // Intersecting with UsedRange cuts a whole-column or whole-sheet selection down to
            // cells that hold data.
            selection = ServiceLocator.GetHost().App.Intersect(selection.Worksheet.UsedRange, selection, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            // A selection wholly outside the used range has no cells left, and so no formulas.
            if (selection == null)
            {
                return;
            }
            this.currentSheetName = RangeExtensions.GetSheetName(selection);
            List<Range> ranges = new List<Range>();
            if (RangeExtensions.TryGetFormulaCells(selection, out var formulaCells))
            {
                foreach (Range range in formulaCells)
                {
                    ranges.Add(range);
                }
            }
            if (ranges.Count == 0)
            {
                return;
            }

            CollectSheetsAndNames(out var worksheets, out var names);
            foreach (Range formulaCell in ranges)
            {
                AddLink(mode, worksheets, names, LinksByAddress, formulaCell, this.currentSheetName, MathViewerSettings.CurrentMultiplcationChar);
            }
            // Computed only after every AddLink call, because dependents are added while
            // precedents are walked, and a node's count is not final until the whole graph exists.
            TerminalLinks = LinksByAddress.Values.Where<FormulaLink>((FormulaLink formulaLink) => formulaLink.GetDependents().Count == 0).ToList<FormulaLink>();
        }

        /// <summary>
        /// Keys are lower-cased so that sheet and name lookups during reference resolution ignore
        /// case.
        /// </summary>
        private void CollectSheetsAndNames(out Dictionary<string, Worksheet> worksheets, out Dictionary<string, Microsoft.Office.Interop.Excel.Name> names)
        {
            worksheets = new Dictionary<string, Worksheet>();
            for (int i = 1; i <= ExcelDnaHelper.Instance.ActiveWorkbook.Worksheets.Count; i++)
            {
                // The type test skips sheets that are not worksheets, such as chart sheets. The
                // collection is indexed from 1.
                if (ExcelDnaHelper.Instance.ActiveWorkbook.Worksheets[i] is Worksheet workSheet)
                {
                    worksheets.Add(workSheet.Name.ToLowerInvariant(), workSheet);
                }
            }
            names = new Dictionary<string, Microsoft.Office.Interop.Excel.Name>();
            foreach (Microsoft.Office.Interop.Excel.Name name in ExcelDnaHelper.Instance.App.Names)
            {
                if (name == null)
                {
                    continue;
                }
                string lowerInvariant = name.Name.ToLowerInvariant();
                // Names that differ only in case, or repeat across scopes, keep the first one met.
                if (!names.ContainsKey(lowerInvariant))
                {
                    names.Add(lowerInvariant, name);
                }
            }
            LinksByAddress = new Dictionary<string, FormulaLink>();
        }

        private void AddLink(Modes mode, Dictionary<string, Worksheet> worksheets, Dictionary<string, Microsoft.Office.Interop.Excel.Name> names, Dictionary<string, FormulaLink> links, Range cell, string sheetName, string multiplicationChar)
        {
            // This key is also the form that ExcelReferenceResolver addresses must take, because
            // links[address] below looks them up directly.
            string key = RangeExtensions.GetExternalAddress(cell, true, false);
            // The node is stored before its references are followed, so a circular reference finds
            // the key already present and the recursion stops.
            if (!links.ContainsKey(key))
            {
                // Two renderings of the same formula are stored: one in the cell-to-left range
                // style and one in the value style. The reference tokens with their text positions
                // come from the first.
                links.Add(key, new FormulaLink(cell, "= " + EquationConverter.BuildEquationText(mode, ServiceLocator.GetHost(), cell.Formula as string, cell, SettingsEnums.MathViewRangeStyles.CellToLeft, null, out var referenceTokens, false, GetDecimalPlaceRules(), multiplicationChar, out _), "= " + EquationConverter.BuildEquationText(mode, ServiceLocator.GetHost(), cell.Formula as string, cell, SettingsEnums.MathViewRangeStyles.Value, null, out _, false, GetDecimalPlaceRules(), multiplicationChar, out _), sheetName, referenceTokens));
            }
            FormulaLink formulaLink = links[key];
            System.Collections.Generic.HashSet<string> nameSet = ServiceLocator.GetHost().GetNameSet();
            System.Collections.Generic.HashSet<string> workbookNameSet = ServiceLocator.GetHost().GetWorkbookNameSet();
            int position = 0;
            string formula = (string)cell.Formula;
            // The parser reads the raw formula from position 0. Parts holds each reference it
            // found, and FunctionCalls holds the function calls, which are saved on the node.
            GraphProcessor graphProcessor = new GraphProcessor(ServiceLocator.GetHost(), ref formula, ref position, ServiceLocator.GetHost().GetSheetNames(), cell, nameSet, workbookNameSet, false, null);
            graphProcessor.Parse(false, true);
            List<EquationPart> generalTokens = graphProcessor.Parts;
            formulaLink.SetFunctionTokens(graphProcessor.FunctionCalls);
            foreach (EquationPart part in generalTokens)
            {
                bool isName;
                long cellCount;
                CellOutcomes.CellResult cellResult = null;
                string formulaVal = part.Address;
                // One reference can stand for many cells, for example a range or a defined name,
                // and each resolved address becomes its own edge.
                foreach (string address in ExcelReferenceResolver.ResolveReference(RangeExtensions.GetSheetName(cell), formulaVal, worksheets, names, out isName, out cellCount, out cellResult))
                {
                    if (!links.ContainsKey(address))
                    {
                        // A precedent is added with the selection's sheet name, not its own, so
                        // FormulaLink can give it a sheet-qualified address when it lies on
                        // another sheet.
                        Range precedentCell = ServiceLocator.GetHost().App.Range[address, Type.Missing];
                        AddLink(mode, worksheets, names, links, precedentCell, sheetName, multiplicationChar);
                    }
                    FormulaLink item = links[address];
                    // Edges are compared by Address, so a cell referenced twice, as in =A1+A1, is
                    // linked once in each direction.
                    if (!formulaLink.GetPrecedents().Any<FormulaLink>((FormulaLink precedent) => precedent.Address == item.Address))
                    {
                        formulaLink.GetPrecedents().Add(item);
                    }
                    if (!item.GetDependents().Any<FormulaLink>((FormulaLink dependent) => dependent.Address == formulaLink.Address))
                    {
                        item.GetDependents().Add(formulaLink);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new rules object on each call from the three fields below, each of which is 2.
        /// </summary>
        private DecimalPlaceRules GetDecimalPlaceRules()
        {
            return new DecimalPlaceRules(decimalRuleA, decimalRuleB, decimalRuleC);
        }

        private int decimalRuleC = 2;

        private int decimalRuleB = 2;

        private int decimalRuleA = 2;

        /// <summary>
        /// One node of the dependency graph for a single cell. It holds the cell, its two equation
        /// texts, its reference tokens, and its precedent and dependent lists, which AddLink fills.
        /// </summary>
        public sealed class FormulaLink
        {
            private readonly string address;

            private readonly string cellToLeftEquation;

            private readonly string valueEquation;

            private readonly Range cell;

            private readonly List<FormulaLink> precedents;

            private readonly List<FormulaLink> dependents;

            private readonly List<EquationPart> referenceTokens;

            private List<FormulaParser.FunctionToken> functionTokens;

            private UnitCheckResult unitsState;

            public FormulaLink(Range cell, string cellToLeftEquation, string valueEquation, string sheetName, List<EquationPart> referenceTokens)
            {
                precedents = new List<FormulaLink>();
                dependents = new List<FormulaLink>();
                this.cell = cell;
                this.cellToLeftEquation = cellToLeftEquation;
                this.valueEquation = valueEquation;
                this.referenceTokens = referenceTokens;
                // Cells on the selection's sheet get a plain address such as B3, and others keep
                // their sheet prefix. Dollar signs are removed in both cases, so this display
                // address can differ from the dictionary key.
                if (RangeExtensions.GetSheetName(cell) == sheetName)
                {
                    address = cell.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing].Replace("$", "");
                }
                else
                {
                    address = RangeExtensions.GetExternalAddress(cell, true, false).Replace("$", "");
                }
            }

            public bool IsFormula()
            {
                return RangeExtensions.GetFormulaKind(Cell) == RangeExtensions.FormulaKind.Formula;
            }

            public string Address
            {
                get { return address; }
            }

            public string Formula
            {
                get
                {
                    // A constant cell reports the fixed text "CONST" instead of its value.
                    if (!IsFormula())
                    {
                        return "CONST";
                    }
                    return (string)Cell.Formula;
                }
            }

            public Range Cell
            {
                get { return cell; }
            }

            public List<FormulaLink> GetPrecedents()
            {
                return precedents;
            }

            public List<FormulaLink> GetDependents()
            {
                return dependents;
            }

            public List<EquationPart> GetReferenceTokens()
            {
                return referenceTokens;
            }

            public List<FormulaParser.FunctionToken> GetFunctionTokens()
            {
                return functionTokens;
            }

            public void SetFunctionTokens(List<FormulaParser.FunctionToken> tokens)
            {
                functionTokens = tokens;
            }

            public UnitCheckResult GetUnitsState()
            {
                return unitsState;
            }
        }
    }

}
