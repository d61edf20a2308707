/*
 * Turns Excel cell formulas into equation text (Unicode math or LaTeX, chosen by mode) and places
 * that text in a named textbox shape, which Office commands then turn into a built-up equation. A
 * template of literal characters and {Type:Style} placeholders is checked by FindPlaceholderPoints
 * and split by ParseTemplate. BuildTextForRanges fills each placeholder for every non-constant
 * cell: Result placeholders through GetRangeText, Formula placeholders through BuildEquationText,
 * which parses the formula with GraphProcessor and renders it with UnicodeMathEquationProcessor.
 * InsertEquationIntoRange then updates every visible shape with the given name, or creates one
 * beside the source cell. Insertion changes the active sheet and selection as it goes, and
 * restores the user's active cell in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Microsoft.Office.Interop.Excel;

using JalbeVex.Common;
using static JalbeVex.Common.Parsers.FormulaParser;
using JalbeVex.Common.Services;
using JalbeVex.Common.Services.Enums;
using JalbeVex.CommonForExcelAddins.ExtensionMethods;
using JalbeVex.CommonForExcelAddins.Models.Math.Enums;
using JalbeVex.CommonForExcelAddins.Parsers;

using ExcelAddinHelpers;

using Extensions;

using FormulaEvaluation;

using MathStyles;

using Native;

using static JalbeVex.Common.Utility;

using Application = System.Windows.Forms.Application;
using Point = System.Drawing.Point;
using TextBox = Microsoft.Office.Interop.Excel.TextBox;

namespace MathViewInterop
{
    /// <summary>
    /// Stateless helpers. Every Excel object is reached through ServiceLocator.GetHost(), so
    /// callers must run on the thread that owns the Excel application.
    /// </summary>
    internal static class EquationConverter
    {
        /// <summary>
        /// Raw Win32 SendMessage. SuspendRedraw and ResumeRedraw both send message 11 and differ
        /// only in wParam.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        [SecuritySafeCritical]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        /// <summary>
        /// Reads a whole embedded resource as text using the reader's default encoding detection.
        /// The stream and reader are disposed before the string is returned.
        /// </summary>
        public static string ReadManifestResource(Assembly assembly, string resourceName)
        {
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                using (StreamReader streamReader = new StreamReader(stream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Converts a 1-based column number to letters with a bijective base-26 scheme.
        /// Decrementing before each modulo lets 26 map to "Z" rather than carrying. Trace for 28:
        /// 27 gives 'B', 27/26=1, then 0 gives 'A', and reversing yields "AB". Zero or a negative
        /// number returns "".
        /// </summary>
        public static string ToColumnLetters(int columnNumber)
        {
            List<char> list = new List<char>();
            while (columnNumber > 0)
            {
                columnNumber--;
                // Characters are produced least-significant first, which is why the list is
                // reversed afterwards.
                list.Add((char)(65 + columnNumber % 26));
                columnNumber /= 26;
            }
            list.Reverse();
            return string.Join<char>("", list);
        }

        [SecuritySafeCritical]
        public static void SuspendRedraw(IntPtr handle)
        {
            // wParam 0 here; ResumeRedraw sends the same message with wParam 1, so the two calls
            // are meant to be paired around a batch of changes to the window.
            EquationConverter.SendMessage(handle, 11U, 0, 0);
        }

        [SecuritySafeCritical]
        public static void ResumeRedraw(IntPtr handle)
        {
            EquationConverter.SendMessage(handle, 11U, 1, 0);
        }

        /// <summary>
        /// Writes equationText into every visible shape named shapeName in the range's workbook, or
        /// creates one shape on the range's sheet when none exist. Names of hidden sheets that were
        /// skipped go into hiddenSheetNames. The range's own sheet and a sheet holding a match can
        /// both be listed, so a name may appear twice.
        /// </summary>
        public static void InsertEquationIntoRange(string equationText, Range range, string shapeName, bool reservedFlag, out List<string> hiddenSheetNames, List<EquationPart> equationParts = null, bool reservedOption = true, SettingsEnums.MathViewInsertLocations insertLocation = SettingsEnums.MathViewInsertLocations.CellToRight)
        {
            hiddenSheetNames = new List<string>();
            // Captured before any selection changes so the finally block can put the user back
            // where they were.
            Range activeCell = ServiceLocator.GetHost().App.ActiveCell;
            Worksheet worksheet = range.Worksheet;
            if (RangeAddressHelper.GetSheetVisibility(worksheet) != XlSheetVisibility.xlSheetVisible)
            {
                hiddenSheetNames.Add(worksheet.Name);
            }
            Workbook workbook = (Workbook)worksheet.Parent;
            try
            {
                // Shapes are looked up by name across the whole workbook, not just the range's
                // sheet. Any sheet holding a matching shape is refreshed in place.
                IDictionary<Worksheet, IList<Shape>> shapesBySheet = workbook.GetShapes(shapeName);
                if (shapesBySheet.Keys.Count != 0)
                {
                    foreach (Worksheet shapeSheet in shapesBySheet.Keys)
                    {
                        // A hidden sheet cannot be selected, and InsertEquationShape selects the
                        // sheet and shape. Hidden sheets are therefore only reported, never
                        // edited.
                        if (RangeAddressHelper.GetSheetVisibility(shapeSheet) != XlSheetVisibility.xlSheetVisible)
                        {
                            hiddenSheetNames.Add(shapeSheet.Name);
                        }
                        else
                        {
                            IList<Shape> shapesOnSheet = shapesBySheet[shapeSheet];
                            Shapes shapes = shapeSheet.Shapes;
                            for (int i = 0; i < shapesOnSheet.Count; i++)
                            {
                                EquationConverter.InsertEquationShape(shapesOnSheet[i], shapeSheet, worksheet, range, shapes, shapeName, reservedFlag, equationText, workbook, reservedOption, insertLocation);
                            }
                        }
                    }
                }
                else
                {
                    Shapes shapes = worksheet.Shapes;
                    // A null shape tells InsertEquationShape to create a new textbox positioned by
                    // insertLocation.
                    EquationConverter.InsertEquationShape(null, worksheet, worksheet, range, shapes, shapeName, reservedFlag, equationText, workbook, reservedOption, insertLocation);
                }
            }
            finally
            {
                // Restoration runs even if insertion threw. It is skipped when the original sheet
                // is no longer visible, because selecting it would fail.
                if (RangeAddressHelper.GetSheetVisibility(activeCell.Worksheet) == XlSheetVisibility.xlSheetVisible)
                {
                    activeCell.Worksheet.Select(Type.Missing);
                    if (RangeExtensions.GetVisibilityState(activeCell) != RangeExtensions.VisibilityState.AllHidden)
                    {
                        activeCell.Select();
                    }
                    else
                    {
                        // When every cell of the original selection is hidden, selecting it
                        // directly is not possible, so the first visible cell is chosen instead.
                        RangeExtensions.SelectFirstVisibleCell(activeCell);
                    }
                }
            }
        }

        /// <summary>
        /// Creates or refreshes one equation textbox. The steps are: position it (new shapes only),
        /// name it, record the source address in AlternativeText, select it, load the text, and run
        /// the Office equation commands. It then grows the target row to fit and reselects the
        /// source range.
        /// </summary>
        private static void InsertEquationShape(Shape shape, Worksheet shapeSheet, Worksheet targetSheet, Range range, Shapes shapes, string shapeName, bool reservedFlag, string equationText, Workbook workbook, bool reservedOption = true, SettingsEnums.MathViewInsertLocations insertLocation = SettingsEnums.MathViewInsertLocations.CellToRight)
        {
            bool isNewShape;
            // A new shape with blank text is never created. An existing shape still proceeds, so
            // blank text clears it.
            if ((isNewShape = (shape == null)) && string.IsNullOrWhiteSpace(equationText))
            {
                return;
            }
            float left = 0f;
            float top = 0f;
            Worksheet worksheet = shapeSheet;
            // Points of space kept between the cell edge and the textbox, and added above and
            // below when the row height is checked.
            int padding = 3;
            Range targetCell = null;
            if (shape != null)
            {
                // An existing shape is edited on its own sheet, which may differ from the range's
                // sheet, so later selections target that sheet.
                targetSheet = worksheet;
                worksheet.Select(Type.Missing);
            }
            // Only new shapes are positioned. Existing shapes keep their current spot, and
            // targetCell stays null, so their row height is never changed.
            if (!isNewShape)
            {
                left = shape.Left;
                top = shape.Top;
            }
            else
            {
                range.Worksheet.Select(Type.Missing);
                // Each location picks a neighbour of the range as targetCell and places the box 3
                // points inside it. For example, range Top 15 with the right cell's Left at 96
                // puts a CellToRight box at top 18, left 99.
                if (insertLocation == SettingsEnums.MathViewInsertLocations.SameCell)
                {
                    targetCell = range;
                    top = (float)(double)range.Top + padding;
                    left = (float)(double)range.Left + padding;
                }
                else if (insertLocation == SettingsEnums.MathViewInsertLocations.CellToRight)
                {
                    Range rightCell = range.Offset[0, 1];
                    targetCell = rightCell;
                    top = (float)(double)range.Top + padding;
                    left = (float)(double)rightCell.Left + padding;
                }
                else if (insertLocation == SettingsEnums.MathViewInsertLocations.CellToLeft)
                {
                    // At column 1 there is no cell to the left, so the range itself is the target.
                    // The other upward and leftward cases fall back to the range the same way.
                    Range leftCell = (range.Column > 1) ? range.Offset[0, -1] : range;
                    targetCell = leftCell;
                    top = (float)(double)range.Top + padding;
                    left = (float)(double)leftCell.Left + padding;
                }
                else if (insertLocation == SettingsEnums.MathViewInsertLocations.CellAbove)
                {
                    Range aboveCell = (range.Row > 1) ? range.Offset[-1, 0] : range;
                    targetCell = aboveCell;
                    top = (float)(double)aboveCell.Top + padding;
                    left = (float)(double)range.Left + padding;
                }
                else if (insertLocation == SettingsEnums.MathViewInsertLocations.CellAboveLeft)
                {
                    Range aboveLeftCell = (range.Row > 1 && range.Column > 1) ? range.Offset[-1, -1] : range;
                    targetCell = aboveLeftCell;
                    top = (float)(double)aboveLeftCell.Top + padding;
                    left = (float)(double)aboveLeftCell.Left + padding;
                }
                else if (insertLocation == SettingsEnums.MathViewInsertLocations.CellAboveRight)
                {
                    // Only the row is checked here, and CellBelowLeft checks only the column.
                    // CellToRight, CellBelow and CellBelowRight take the offset without any check.
                    Range aboveRightCell = (range.Row > 1) ? range.Offset[-1, 1] : range;
                    targetCell = aboveRightCell;
                    top = (float)(double)aboveRightCell.Top + padding;
                    left = (float)(double)aboveRightCell.Left + padding;
                }
                else if (insertLocation == SettingsEnums.MathViewInsertLocations.CellBelow)
                {
                    targetCell = range.Offset[1, 0];
                    top = (float)(double)targetCell.Top + padding;
                    left = (float)(double)range.Left + padding;
                }
                else if (insertLocation == SettingsEnums.MathViewInsertLocations.CellBelowLeft)
                {
                    Range belowLeftCell = (range.Column > 1) ? range.Offset[1, -1] : range;
                    targetCell = belowLeftCell;
                    top = (float)(double)belowLeftCell.Top + padding;
                    left = (float)(double)belowLeftCell.Left + padding;
                }
                else if (insertLocation == SettingsEnums.MathViewInsertLocations.CellBelowRight)
                {
                    Range belowRightCell = range.Offset[1, 1];
                    targetCell = belowRightCell;
                    top = (float)(double)belowRightCell.Top + padding;
                    left = (float)(double)belowRightCell.Left + padding;
                }
                else
                {
                    // Any location not handled above is rejected before a shape is created.
                    throw new ArgumentOutOfRangeException(nameof(insertLocation));
                }
                // Created at 1×1. The shape-to-fit autosize set later grows it to the equation's
                // size.
                shape = shapes.AddTextbox(Microsoft.Office.Core.MsoTextOrientation.msoTextOrientationHorizontal, left, top, 1f, 1f);
            }
            LineFormat line = shape.Line;
            left = shape.Left;
            top = shape.Top;
            shape.Name = shapeName;
            string sheetName = RangeExtensions.GetSheetName(range);
            // Stores the source as Sheet!A1 without dollar signs, quoting names that contain a
            // space. Sheet "My Sheet" with range $B$3 gives 'My Sheet'!B3.
            shape.AlternativeText = string.Format("{0}!{1}", sheetName.Contains(" ") ? ("'" + sheetName + "'") : sheetName, range.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing).Replace("$", ""));
            line.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
            targetSheet.Select(Type.Missing);
            shape.Select(Type.Missing);
            // The rest works on the selection, so it runs only when Excel reports the selected
            // object as a TextBox. Otherwise only the name, alt text and hidden border are
            // applied.
            if (ServiceLocator.GetHost().App.Selection is TextBox)
            {
                TextBox textBox = (TextBox)ServiceLocator.GetHost().App.Selection;
                textBox.AutoSize = true;
                // TextFrame2 is reached through dynamic late binding. Both the first shape's frame
                // and the shape range's frame are used.
                dynamic shapeRange = textBox.ShapeRange;
                dynamic shapeItem = shapeRange[1];
                dynamic eqTextFrame = shapeItem.TextFrame2;
                dynamic eqTextRange = eqTextFrame.TextRange;
                dynamic rangeTextFrame = shapeRange.TextFrame2;
                try
                {
                    rangeTextFrame.AutoSize = Microsoft.Office.Core.MsoAutoSize.msoAutoSizeShapeToFitText;

                    // The sheet is reselected before the text range, so the following Office
                    // commands act on this textbox.
                    targetSheet.Select(Type.Missing);

                    eqTextRange.Select();
                    // Multi-line text goes through a staging pass. A placeholder equation is typed
                    // in; for new shapes it is turned into an equation and left-aligned; then it
                    // is cleared before the real text goes in.
                    if (equationText.Contains("\n"))
                    {
                        textBox.Text = "x=y";

                        eqTextRange.Select();
                        // Waits for the UI and pumps pending messages so the command that follows
                        // sees the selection just made.
                        UiRefreshHelper.WaitForUi();
                        Application.DoEvents();
                        if (isNewShape)
                        {
                            ServiceLocator.GetHost().ExecuteMso(MsoNames.EquationInsertNew);

                            shape.Select(Type.Missing);
                            ServiceLocator.GetHost().ExecuteMso(MsoNames.AlignLeft);
                        }

                        eqTextRange.Select();

                        Application.DoEvents();
                        eqTextRange.Text = "";
                    }
                    Application.DoEvents();
                    eqTextRange.Text = equationText;

                    eqTextRange.Select();

                    Application.DoEvents();
                    // TryExecuteMso is used for the two equation commands here, while the staging
                    // pass uses ExecuteMso. Building up the equation reflows the shape, which is
                    // why its size is read only afterwards.
                    ServiceLocator.GetHost().TryExecuteMso(MsoNames.EquationInsertNew);

                    eqTextRange.Select();

                    Application.DoEvents();
                    ServiceLocator.GetHost().TryExecuteMso(MsoNames.EquationProfessional);
                }
                finally
                {
                    shapeRange = null;
                    shapeItem = null;
                }
                // The row must hold the shape plus 3 points above and below. A 20.4-point shape
                // needs ceil(26.4) = 27, so a 15-point row is raised to 27. Rows are only ever
                // grown, never shrunk.
                int requiredHeight = (int)Math.Ceiling(shape.Height + padding * 2);
                // The height is read before the row changes and written back after it, so the
                // textbox keeps the size the equation gave it.
                float height = shape.Height;
                if (targetCell != null && (double)targetCell.RowHeight < requiredHeight)
                {
                    targetCell.RowHeight = requiredHeight;
                }
                shape.Height = height;
                Worksheet rangeSheet = range.Worksheet;
                // The source range is reselected only when its sheet is visible and it has at
                // least one visible cell. Otherwise the selection stays on the shape's sheet.
                if (RangeAddressHelper.GetSheetVisibility(rangeSheet) == XlSheetVisibility.xlSheetVisible)
                {
                    rangeSheet.Select(Type.Missing);
                    if (RangeExtensions.GetVisibilityState(range) != RangeExtensions.VisibilityState.AllHidden)
                    {
                        range.Select();
                    }
                }
            }
            ExcelApplicationExtensions.ScrollActiveWindowOneStep(ServiceLocator.GetHost().App);
        }

        /// <summary>
        /// Renders one cell's formula as equation text and lists the cells whose labels it depends
        /// on. decimalRules must not be null. The label cell is decided by rangeStyle: left
        /// neighbour, cell above, table header, or the cell itself. When includeAssignment is true
        /// the cell's own label is prefixed, so label "x" and body "a+b" give "x ≔ a+b".
        /// </summary>
        public static string BuildEquationText(UnicodeMathEquationProcessor.Modes mode, IExcelStatus excelStatus, string formula, Range range, SettingsEnums.MathViewRangeStyles rangeStyle, SettingsEnums.MathViewRangeStyles? fallbackStyle, out List<EquationPart> equationParts, bool includeAssignment, DecimalPlaceRules decimalRules, string multiplySymbol, out List<string> referencedAddresses)
        {
            if (decimalRules == null)
            {
                throw new Exception("decimalPlaceRules is null");
            }
            HashSet<string> labelAddresses = new HashSet<string>();
            // Left-neighbour styles add nothing at column 1 and above styles add nothing at row 1.
            // TableHeader falls back to the cell's own address when no header cell is found.
            if (rangeStyle != SettingsEnums.MathViewRangeStyles.CellToLeft && rangeStyle != SettingsEnums.MathViewRangeStyles.CellToLeftAllowFormulas)
            {
                if (rangeStyle != SettingsEnums.MathViewRangeStyles.CellAbove && rangeStyle != SettingsEnums.MathViewRangeStyles.CellAboveAllowFormulas)
                {
                    if (rangeStyle != SettingsEnums.MathViewRangeStyles.TableHeader)
                    {
                        labelAddresses.Add(RangeExtensions.GetExternalAddress(range, false, false));
                    }
                    else
                    {
                        Range headerCell = RangeExtensions.GetHeaderCell(range);
                        string labelAddress = (headerCell == null) ? RangeExtensions.GetExternalAddress(range, false, false) : RangeExtensions.GetExternalAddress(headerCell, false, false);
                        labelAddresses.Add(labelAddress);
                    }
                }
                else if (range.Row > 1)
                {
                    Range aboveCell = range.Offset[-1, 0];
                    labelAddresses.Add(RangeExtensions.GetExternalAddress(aboveCell, false, false));
                }
            }
            else if (range.Column > 1)
            {
                Range leftCell = range.Offset[0, -1];
                labelAddresses.Add(RangeExtensions.GetExternalAddress(leftCell, false, false));
            }
            int position = 0;
            string formulaText = formula;
            // Both name sets and the sheet names from the host are handed to the parser.
            // formulaText and position are passed by reference, so the parser may move through and
            // change the local copies, leaving the formula argument untouched.
            HashSet<string> defaults = ServiceLocator.GetHost().GetNameSet();
            HashSet<string> functions = ServiceLocator.GetHost().GetWorkbookNameSet();
            GraphProcessor graphProcessor = new GraphProcessor(excelStatus, ref formulaText, ref position, ServiceLocator.GetHost().GetSheetNames(), range, defaults, functions, false, null);
            Token token = graphProcessor.Parse(false, true);
            string text = null;
            string label = null;
            using (UnicodeMathEquationProcessor unicodeMathEquationProcessor = new UnicodeMathEquationProcessor(token, decimalRules))
            {
                // The caller gets the parser's own Parts list. BuildTextForRanges later shifts
                // their indexes to positions in the combined text.
                equationParts = graphProcessor.Parts;
                foreach (EquationPart part in graphProcessor.Parts)
                {
                    Range partRange;
                    // A sheet-qualified address is resolved against the whole application. An
                    // unqualified one is looked up on the formula's own sheet first, then
                    // globally.
                    if (part.Address.Contains("!"))
                    {
                        partRange = ExcelApplicationExtensions.GetRange(ServiceLocator.GetHost().App, part.Address);
                    }
                    else
                    {
                        partRange = RangeAddressHelper.FindInWorksheet(range.Worksheet, part.Address);
                        if (partRange == null)
                        {
                            partRange = ExcelApplicationExtensions.GetRange(ServiceLocator.GetHost().App, part.Address);
                        }
                    }
                    if (partRange == null)
                    {
                        // A reference that resolves nowhere stops the conversion, naming the
                        // address, the source cell and the formula.
                        throw new Exception(string.Concat(new string[]
                        {
                            "Address cannot be found: ",
                            part.Address,
                            " (from formula in cell ",
                            range.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing),
                            ". Formula: ",
                            formula,
                            ")"
                        }));
                    }
                    // Applies the same label-cell rule as above to each referenced cell. A part at
                    // row 1 or column 1 under a neighbour style adds nothing.
                    if (rangeStyle != SettingsEnums.MathViewRangeStyles.CellToLeft && rangeStyle != SettingsEnums.MathViewRangeStyles.CellToLeftAllowFormulas)
                    {
                        if (rangeStyle != SettingsEnums.MathViewRangeStyles.CellAbove && rangeStyle != SettingsEnums.MathViewRangeStyles.CellAboveAllowFormulas)
                        {
                            if (rangeStyle != SettingsEnums.MathViewRangeStyles.TableHeader)
                            {
                                labelAddresses.Add(RangeExtensions.GetExternalAddress(partRange, false, false));
                                continue;
                            }
                            Range partHeaderCell = RangeExtensions.GetHeaderCell(partRange);
                            string partLabelAddress = (partHeaderCell == null) ? RangeExtensions.GetExternalAddress(partRange, false, false) : RangeExtensions.GetExternalAddress(partHeaderCell, false, false);
                            labelAddresses.Add(partLabelAddress);
                            continue;
                        }
                        else
                        {
                            if (partRange.Row <= 1)
                            {
                                continue;
                            }
                            Range partAboveCell = partRange.Offset[-1, 0];
                            labelAddresses.Add(RangeExtensions.GetExternalAddress(partAboveCell, false, false));
                            continue;
                        }
                    }
                    else
                    {
                        if (partRange.Column <= 1)
                        {
                            continue;
                        }
                        Range partLeftCell = partRange.Offset[0, -1];
                        labelAddresses.Add(RangeExtensions.GetExternalAddress(partLeftCell, false, false));
                    }
                }
                // The HashSet removes duplicate addresses, so a cell referenced twice is listed
                // once. The list order is not defined.
                referencedAddresses = labelAddresses.ToList<string>();
                // The label is built with safe ids, so address-based labels come out in the
                // col_row form from FormatAddressWithPrefix.
                label = EquationConverter.GetRangeText(range, rangeStyle, fallbackStyle, true, mode);
                text = unicodeMathEquationProcessor.ConvertFormula(mode, rangeStyle, fallbackStyle, range, true, multiplySymbol);
            }
            if (includeAssignment)
            {
                return label + " ≔ " + text;
            }
            return text;
        }

        /// <summary>
        /// Produces the display text for a cell under one style. When that yields blank text and
        /// fallbackStyle is set, it calls itself once with the fallback and no further fallback, so
        /// recursion is at most one level deep.
        /// </summary>
        public static string GetRangeText(Range range, SettingsEnums.MathViewRangeStyles rangeStyle, SettingsEnums.MathViewRangeStyles? fallbackStyle, bool useSafeIds, UnicodeMathEquationProcessor.Modes mode)
        {
            string text = string.Empty;
            if (rangeStyle == SettingsEnums.MathViewRangeStyles.AddressOnly || rangeStyle == SettingsEnums.MathViewRangeStyles.Address)
            {
                // With safe ids the address goes through FormatAddressWithPrefix with an empty
                // prefix. Without them, $B$3 becomes B3.
                text = ((!useSafeIds) ? range.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing).Replace("$", "") : EquationConverter.FormatAddressWithPrefix(range.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing), ""));
            }
            else if (rangeStyle == SettingsEnums.MathViewRangeStyles.Value)
            {
                object value = range.get_Value(Type.Missing);
                // An error value comes as its code and reads as Excel shows it, for example #DIV/0!.
                text = ServiceLocator.GetHost().TryGetErrorText(value, out string errorText) ? errorText : ((value == null) ? null : value.ToString()) ?? "";
            }
            else if (rangeStyle == SettingsEnums.MathViewRangeStyles.FormattedValue)
            {
                // Range.Text gives the value as formatted on screen, including number formats.
                text = range.Text.ToString();
            }
            else if (rangeStyle == SettingsEnums.MathViewRangeStyles.Name)
            {
                string name;
                // When the cell has no defined name, the address is used only if there is no
                // fallback or the fallback is Name itself. Any other fallback leaves text empty,
                // so the recursion below applies that fallback instead.
                if (RangeExtensions.TryGetName(range, out name))
                {
                    text = name;
                }
                else if (fallbackStyle == null || fallbackStyle.Value == SettingsEnums.MathViewRangeStyles.Name)
                {
                    if (useSafeIds)
                    {
                        text = EquationConverter.FormatAddressWithPrefix(range.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing), "");
                    }
                    else
                    {
                        text = range.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing).Replace("$", "");
                    }
                }
            }
            else if (rangeStyle != SettingsEnums.MathViewRangeStyles.CellToLeft && rangeStyle != SettingsEnums.MathViewRangeStyles.CellToLeftAllowFormulas && rangeStyle != SettingsEnums.MathViewRangeStyles.CellAbove && rangeStyle != SettingsEnums.MathViewRangeStyles.CellAboveAllowFormulas)
            {
                if (rangeStyle == SettingsEnums.MathViewRangeStyles.TableHeader)
                {
                    ListObject listObject = RangeExtensions.GetListObject(range);
                    bool foundHeader = false;
                    if (listObject != null)
                    {
                        long tableFirstRow = RangeExtensions.GetFirstRow(listObject.Range);
                        long dataFirstRow = RangeExtensions.GetFirstRow(listObject.DataBodyRange);
                        // A table has a header row only when its first row lies above its data
                        // body. The header text is read from that row in the cell's own column.
                        if (tableFirstRow < dataFirstRow)
                        {
                            text = RangeExtensions.GetTextWithSubscripts(range.Worksheet.Cells[tableFirstRow, range.Column] as Range, false);
                            foundHeader = true;
                        }
                    }
                    if (!foundHeader && (fallbackStyle == null || fallbackStyle.Value == SettingsEnums.MathViewRangeStyles.TableHeader))
                    {
                        if (useSafeIds)
                        {
                            text = EquationConverter.FormatAddressWithPrefix(range.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing), "");
                        }
                        else
                        {
                            text = range.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing).Replace("$", "");
                        }
                    }
                }
            }
            else
            {
                // Neighbour styles read the cell to the left or the cell above; the AllowFormulas
                // variants also accept formula cells as label sources. At column 1 or row 1 there
                // is no neighbour and the label stays blank.
                string labelText = "";
                bool isLeftStyle = rangeStyle == SettingsEnums.MathViewRangeStyles.CellToLeft || rangeStyle == SettingsEnums.MathViewRangeStyles.CellToLeftAllowFormulas;
                if ((isLeftStyle && range.Column > 1) || (!isLeftStyle && range.Row > 1))
                {
                    Range target = null;
                    if (isLeftStyle)
                    {
                        target = range.Offset[0, -1];
                    }
                    else
                    {
                        target = range.Offset[-1, 0];
                    }
                    bool bIncludeFormulas = rangeStyle == SettingsEnums.MathViewRangeStyles.CellToLeftAllowFormulas || rangeStyle == SettingsEnums.MathViewRangeStyles.CellAboveAllowFormulas;
                    labelText = RangeExtensions.GetTextWithSubscripts(target, bIncludeFormulas);
                }
                if (!string.IsNullOrWhiteSpace(labelText))
                {
                    // Trailing spaces, '=' and ':' are stripped, so a label cell reading "Length
                    // =" or "Length:" yields "Length".
                    labelText = labelText.TrimEnd(new char[]
                    {
                        ' ',
                        '=',
                        ':'
                    }).Trim();
                    text = labelText;
                }
                else if (fallbackStyle == null || fallbackStyle.Value == SettingsEnums.MathViewRangeStyles.CellToLeft || fallbackStyle.Value == SettingsEnums.MathViewRangeStyles.CellToLeftAllowFormulas || fallbackStyle.Value == SettingsEnums.MathViewRangeStyles.CellAbove || fallbackStyle.Value == SettingsEnums.MathViewRangeStyles.CellAboveAllowFormulas)
                {
                    if (useSafeIds)
                    {
                        text = EquationConverter.FormatAddressWithPrefix(range.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing), "");
                    }
                    else
                    {
                        text = range.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing).Replace("$", "");
                    }
                }
            }
            if (mode == UnicodeMathEquationProcessor.Modes.Latex)
            {
                // In LaTeX mode backslashes in the label are converted by GroupingCharacterRules
                // before it is returned.
                text = GroupingCharacterRules.ConvertToDoubleBackslashIfNeeded(text, "\\");
            }
            if (string.IsNullOrWhiteSpace(text) && fallbackStyle != null)
            {
                return EquationConverter.GetRangeText(range, fallbackStyle.Value, null, useSafeIds, mode).Trim();
            }
            return text.Trim();
        }

        /// <summary>
        /// Builds a safe identifier from the column and row parts given by
        /// GroupingCharacterRules.SplitAddress. If the split gives column B and row 3 the result is
        /// prefix+"B_3"; a two-part split with B3 and C5 gives prefix+"B_3:C_5".
        /// </summary>
        public static string FormatAddressWithPrefix(string address, string prefix)
        {
            List<string> col;
            List<string> row;
            GroupingCharacterRules.SplitAddress(address, out col, out row);
            string text = string.Empty;
            if (col.Count == 1)
            {
                text = string.Format("{0}{1}_{2}", prefix, col[0], row[0]);
            }
            else
            {
                text = string.Format("{0}{1}_{2}:{3}_{4}", new object[]
                {
                    prefix,
                    col[0],
                    row[0],
                    col[1],
                    row[1]
                });
            }
            return text;
        }

        /// <summary>
        /// Splits a template into a list of literal chars and MathPartStyle items, and returns the
        /// same template with every placeholder's style made explicit. It throws when
        /// FindPlaceholderPoints reports any bad placeholder, so the Enum.Parse calls below only
        /// see names that already parsed.
        /// </summary>
        public static List<object> ParseTemplate(string template, SettingsEnums.MathViewRangeStyles defaultStyle, out string normalizedTemplate)
        {
            normalizedTemplate = string.Empty;
            if (EquationConverter.FindPlaceholderPoints(template).Count > 0)
            {
                throw new Exception("Errors exist in the template.");
            }
            List<object> list = new List<object>();
            bool inPlaceholder = false;
            int startIndex = int.MinValue;
            for (int i = 0; i < template.Length; i++)
            {
                char c = template[i];
                // Outside a placeholder every character, including a stray '}', is kept as a
                // literal. Characters inside braces never reach the list.
                if (!inPlaceholder)
                {
                    if (c == '{')
                    {
                        inPlaceholder = true;
                        startIndex = i;
                        continue;
                    }
                    list.Add(c);
                }
                if (inPlaceholder && c == '}')
                {
                    inPlaceholder = false;
                    int length = i - startIndex;
                    // The substring runs from '{' up to the closing '}'. Trimming braces and
                    // splitting on ':' turns "{Formula:Value}" into "Formula" and "Value"; a part
                    // without a style takes defaultStyle.
                    string[] array = template.Substring(startIndex, length).Trim(new char[]
                    {
                        '{',
                        '}'
                    }).Split(new char[]
                    {
                        ':'
                    });
                    PartType type = (PartType)Enum.Parse(typeof(PartType), array[0].Trim(), true);
                    SettingsEnums.MathViewRangeStyles partStyle = defaultStyle;
                    if (array.Length == 2)
                    {
                        partStyle = (SettingsEnums.MathViewRangeStyles)Enum.Parse(typeof(SettingsEnums.MathViewRangeStyles), array[1].Trim(), true);
                    }
                    list.Add(new MathPartStyle(type, partStyle));
                }
            }
            normalizedTemplate = EquationConverter.BuildTemplateText(list);
            return list;
        }

        /// <summary>
        /// Writes literals back unchanged and every placeholder with its style spelled out. With
        /// default style Value, "{Result}" becomes "{Result:Value}". Any PartType other than Result
        /// is written as Formula.
        /// </summary>
        private static string BuildTemplateText(List<object> items)
        {
            StringBuilder stringBuilder = new StringBuilder(200);
            foreach (object obj in items)
            {
                if (obj is char)
                {
                    stringBuilder.Append((char)obj);
                }
                else
                {
                    MathPartStyle partStyle = obj as MathPartStyle;
                    if (partStyle.Type == PartType.Result)
                    {
                        stringBuilder.Append(string.Format("{{Result:{0}}}", partStyle.RangeStyle));
                    }
                    else
                    {
                        stringBuilder.Append(string.Format("{{Formula:{0}}}", partStyle.RangeStyle));
                    }
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Validates a template without throwing, returning one Point per bad placeholder with X as
        /// the index of '{' and Y as the length. Y covers up to but not including the closing '}',
        /// so "{Bad}" at 0 gives (0, 4).
        /// </summary>
        public static List<Point> FindPlaceholderPoints(string template)
        {
            List<Point> list = new List<Point>();
            bool inPlaceholder = false;
            int startIndex = int.MinValue;
            for (int i = 0; i < template.Length; i++)
            {
                char c = template[i];
                // A '{' inside an open placeholder is not a new start; it becomes part of the
                // current placeholder's text.
                if (!inPlaceholder && c == '{')
                {
                    inPlaceholder = true;
                    startIndex = i;
                }
                else if (inPlaceholder && c == '}')
                {
                    inPlaceholder = false;
                    int length = i - startIndex;
                    string[] array = template.Substring(startIndex, length).Trim(new char[]
                    {
                        '{',
                        '}'
                    }).Split(new char[]
                    {
                        ':'
                    });
                    // A placeholder is bad when it has more than one ':', a type that is not a
                    // PartType name, or a style that is not a MathViewRangeStyles name. Names
                    // match case-insensitively.
                    if (array.Length < 1 || array.Length > 2)
                    {
                        list.Add(new Point(startIndex, length));
                    }
                    else
                    {
                        PartType partType;
                        if (array.Length == 1 && !Enum.TryParse<PartType>(array[0].Trim(), true, out partType))
                        {
                            list.Add(new Point(startIndex, length));
                        }
                        else if (array.Length == 2)
                        {
                            SettingsEnums.MathViewRangeStyles mathViewRangeStyles;
                            if (!Enum.TryParse<PartType>(array[0].Trim(), true, out partType) || !Enum.TryParse<SettingsEnums.MathViewRangeStyles>(array[1].Trim(), true, out mathViewRangeStyles))
                            {
                                list.Add(new Point(startIndex, length));
                            }
                        }
                    }
                }
            }
            // An unclosed '{' is reported from its index to the end of the template; for
            // "ab{Result" that is (2, 7).
            if (inPlaceholder)
            {
                int length = template.Length - startIndex;
                list.Add(new Point(startIndex, length));
            }
            return list;
        }

        /// <summary>
        /// Runs BuildTextForRanges on a one-element list holding range.
        /// </summary>
        public static string BuildTextForRange(UnicodeMathEquationProcessor.Modes mode, string template, string unusedText, SettingsEnums.MathViewRangeStyles rangeStyle, ref List<EquationPart> equationParts, Range range, string multiplySymbol, DecimalPlaceRules decimalRules)
        {
            return EquationConverter.BuildTextForRanges(mode, template, rangeStyle, ref equationParts, new List<Range>
            {
                range
            }, multiplySymbol, decimalRules);
        }

        /// <summary>
        /// Fills the template once for each non-constant cell and returns all blocks joined into
        /// one string. equationParts is cleared first and then receives every formula part, with
        /// indexes pointing into the returned string.
        /// </summary>
        public static string BuildTextForRanges(UnicodeMathEquationProcessor.Modes mode, string template, SettingsEnums.MathViewRangeStyles rangeStyle, ref List<EquationPart> equationParts, IList<Range> ranges, string multiplySymbol, DecimalPlaceRules decimalRules)
        {
            equationParts.Clear();
            StringBuilder stringBuilder = new StringBuilder(100);
            for (int i = 0; i < ranges.Count; i++)
            {
                Range range = ranges[i];
                // Cells holding constants produce no block at all.
                if (RangeExtensions.GetFormulaKind(range) != RangeExtensions.FormulaKind.Constant)
                {
                    string formula = range.FormulaLocal.ToString();
                    // The blank-line separator depends on the index rather than on text already
                    // written, so if the first range is a constant the first block still starts
                    // with it.
                    if (i > 0)
                    {
                        stringBuilder.Append("\r\n");
                        stringBuilder.Append("\r\n");
                    }
                    string normalizedTemplate;
                    // ParseTemplate runs for every cell and throws on a malformed template before
                    // any text is written for that cell.
                    foreach (object obj in EquationConverter.ParseTemplate(template, rangeStyle, out normalizedTemplate))
                    {
                        if (obj is char)
                        {
                            stringBuilder.Append((char)obj);
                        }
                        else
                        {
                            MathPartStyle partStyle = obj as MathPartStyle;
                            bool useSafeIds = true;
                            if (partStyle.Type == PartType.Result)
                            {
                                // rangeStyle is passed as the fallback, so a placeholder style
                                // that yields blank text falls back to the method's own style.
                                string text = EquationConverter.GetRangeText(range, partStyle.RangeStyle, new SettingsEnums.MathViewRangeStyles?(rangeStyle), useSafeIds, mode);
                                // Numeric results are rounded with decimalRules, except
                                // FormattedValue, which already carries the cell's number format.
                                if (partStyle.RangeStyle != SettingsEnums.MathViewRangeStyles.FormattedValue && GroupingCharacterRules.IsNumeric(text))
                                {
                                    text = Utility.FormatValue(text, decimalRules);
                                }
                                stringBuilder.Append(text);
                            }
                            else
                            {
                                // Builder length before the equation is appended. Adding it
                                // converts each part's indexes from equation-relative to
                                // string-relative: a part at 0–3 after 12 existing characters
                                // becomes 12–15.
                                int length = stringBuilder.Length;
                                List<EquationPart> parts;
                                List<string> referencedAddresses;
                                // Built without the assignment prefix, so the template decides
                                // what surrounds the formula.
                                string equation = EquationConverter.BuildEquationText(mode, ServiceLocator.GetHost(), formula, range, partStyle.RangeStyle, new SettingsEnums.MathViewRangeStyles?(rangeStyle), out parts, false, decimalRules, multiplySymbol, out referencedAddresses);
                                stringBuilder.Append(equation);
                                foreach (EquationPart part in parts)
                                {
                                    part.EndIndex += length;
                                    part.StartIndex += length;
                                }
                                equationParts.AddRange(parts);
                            }
                        }
                    }
                }
            }
            return stringBuilder.ToString();
        }
    }
}
