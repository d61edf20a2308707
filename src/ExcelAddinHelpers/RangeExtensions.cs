/*
 * Extension methods on Excel interop ranges that measure a range's extent across its areas,
 * classify its cells by formula content and by visibility, build address strings, and wrap COM
 * calls that can throw so that failures come back as null or false. Several methods reach Excel
 * through ServiceLocator.GetHost() for the application, the active workbook or the list separator.
 * GetTextWithSubscripts depends on GetFormulaKind, GetHeaderCell on GetListObject and GetFirstRow,
 * SelectFirstVisibleCell on GetVisibilityState, and GetRangeByAddress on GetExternalAddress. The
 * static constructor sets the static fields once.
 */
using Extensions;
using FormulaEvaluation;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

namespace ExcelAddinHelpers
{
	internal static class RangeExtensions
	{
		/// <summary>
		/// Result of GetFormulaKind; Mixed arises only for a multi-cell range that holds both
		/// formula cells and non-formula cells.
		/// </summary>
		public enum FormulaKind
		{
			Formula,
			Constant,
			Mixed
		}

		/// <summary>
		/// Undetermined is only a starting value inside GetVisibilityState and is never returned by
		/// it.
		/// </summary>
		public enum VisibilityState
		{
			Undetermined,
			AllHidden,
			AllVisible,
			PartlyHidden
		}

		private static readonly char[] dateFormatChars;

		private static readonly char[] timeFormatChars;

		private static Pen borderPen;

		private static SolidBrush fillBrush;

		private static System.Drawing.Font labelFont;

		private static SolidBrush textBrush;

		private static string lastText;

		private static Dictionary<Range, List<FormatCondition>> storedFormatConditions;

		/// <summary>
		/// Returns true with the formula cells of the range, or false with null when
		/// SpecialCellsOrNull finds none or fails.
		/// </summary>
		[DebuggerStepThrough]
		public static bool TryGetFormulaCells(this Range range, out Range formulaCells)
		{
			formulaCells = SpecialCellsOrNull(range, XlCellType.xlCellTypeFormulas);
			return formulaCells != null;
		}

		/// <summary>
		/// Widens the range by every array-formula block that one of its cells belongs to, so a
		/// partly selected array is recalculated whole, then times only the Calculate call on the
		/// caller's stopwatch; returns whether any array cell was found.
		/// </summary>
		public static bool CalculateWithArrays(this Range range, out Range calculatedRange, ref Stopwatch stopwatch)
		{
			bool result = false;
			calculatedRange = range;
			// foreach takes its enumerator before the body reassigns calculatedRange, so only the
			// original cells are visited, not the added array cells.
			foreach (Range cell in calculatedRange.Cells)
			{
				if ((bool)cell.HasArray)
				{
					result = true;
					calculatedRange = ExcelApplicationExtensions.UnionRanges(ServiceLocator.GetHost().App, calculatedRange, cell.CurrentArray, false);
				}
			}
			stopwatch.Restart();
			calculatedRange.Calculate();
			stopwatch.Stop();
			return result;
		}

		public static long GetLongCount(this Range range)
		{
			return (long)range.CountLarge;
		}

		/// <summary>
		/// Takes the largest last column over all areas and never goes below 1; for areas A1:B2 and
		/// D5:E9 it gives 5, and GetLastRow gives 9 for the same areas.
		/// </summary>
		public static int GetLastColumn(this Range range)
		{
			int lastColumn = 1;
			int areaCount = range.Areas.Count;
			for (int i = 1; i <= areaCount; i++)
			{
				Range area = range.Areas[i];
				int column = ((Range)area.Columns[area.Columns.Count]).Column;
				lastColumn = Math.Max(lastColumn, column);
			}
			return lastColumn;
		}

		public static long GetLastRow(this Range range)
		{
			long lastRow = 1L;
			int areaCount = range.Areas.Count;
			for (int i = 1; i <= areaCount; i++)
			{
				Range area = range.Areas[i];
				int row = ((Range)area.Rows[area.Rows.Count]).Row;
				lastRow = Math.Max(lastRow, row);
			}
			return lastRow;
		}

		/// <summary>
		/// Takes the smallest first row over all areas; it starts at int.MaxValue, which is
		/// returned if the range has no areas.
		/// </summary>
		public static long GetFirstRow(this Range range)
		{
			long firstRow = int.MaxValue;
			int areaCount = range.Areas.Count;
			for (int i = 1; i <= areaCount; i++)
			{
				int row = ((Range)range.Areas[i].Rows[1]).Row;
				firstRow = Math.Min(firstRow, row);
			}
			return firstRow;
		}

		public static Range GetLastCell(this Range range)
		{
			return range[GetLastRow(range), GetLastColumn(range)] as Range;
		}

		/// <summary>
		/// Returns the cells of the given type that lie inside the range, or null on any failure,
		/// and leaves the active workbook's Saved flag as it was before the call.
		/// </summary>
		[DebuggerStepThrough]
		public static Range SpecialCellsOrNull(this Range range, XlCellType cellType)
		{
			Microsoft.Office.Interop.Excel.Workbook activeWorkbook = ServiceLocator.GetHost().ActiveWorkbook;
			// The flag is captured so that the finally block can restore it whether SpecialCells
			// succeeds or throws.
			bool saved = activeWorkbook.Saved;
			try
			{
				Range cells = range.SpecialCells(cellType);
				// Intersecting with the input keeps the result inside the range, because
				// SpecialCells called on a single cell searches the sheet's whole used range.
				return ServiceLocator.GetHost().IntersectRanges(range, cells);
			}
			catch (Exception)
			{
				return null;
			}
			finally
			{
				if (activeWorkbook.Saved != saved)
				{
					activeWorkbook.Saved = saved;
				}
			}
		}

		/// <summary>
		/// Any exception while reading the defined name object or its Name gives false and null
		/// text.
		/// </summary>
		[DebuggerStepThrough]
		public static bool TryGetName(this Range range, out string nameText)
		{
			try
			{
				dynamic definedName = range.Name;
				nameText = definedName.Name;
				return true;
			}
			catch (Exception)
			{
				nameText = null;
				return false;
			}
		}

		/// <summary>
		/// Rows and columns are classified separately. The result is AllVisible only when both are
		/// all visible and AllHidden only when both are all hidden; any other mix, such as visible
		/// rows with a hidden column, gives PartlyHidden.
		/// </summary>
		public static VisibilityState GetVisibilityState(this Range range)
		{
			VisibilityState rowState = VisibilityState.Undetermined;
			VisibilityState columnState = VisibilityState.Undetermined;
			bool anyRowHidden = false;
			bool anyRowVisible = false;
			foreach (Range row in (dynamic)range.Rows)
			{
				bool hidden = (bool)row.Hidden;
				if (!anyRowHidden && hidden)
				{
					anyRowHidden = true;
				}
				if (!anyRowVisible && !hidden)
				{
					anyRowVisible = true;
				}
				// The scan stops as soon as both a hidden and a visible row have been seen,
				// because no later row can change the outcome.
				if (anyRowVisible && anyRowHidden)
				{
					rowState = VisibilityState.PartlyHidden;
					break;
				}
			}
			if (rowState != VisibilityState.PartlyHidden)
			{
				rowState = anyRowHidden ? VisibilityState.AllHidden : VisibilityState.AllVisible;
			}
			bool anyColumnHidden = false;
			bool anyColumnVisible = false;
			foreach (Range column in (dynamic)range.Columns)
			{
				bool hidden = (bool)column.Hidden;
				if (!anyColumnHidden && hidden)
				{
					anyColumnHidden = true;
				}
				if (!anyColumnVisible && !hidden)
				{
					anyColumnVisible = true;
				}
				if (anyColumnVisible && anyColumnHidden)
				{
					columnState = VisibilityState.PartlyHidden;
					break;
				}
			}
			if (columnState != VisibilityState.PartlyHidden)
			{
				columnState = anyColumnHidden ? VisibilityState.AllHidden : VisibilityState.AllVisible;
			}
			if (rowState == VisibilityState.AllVisible && columnState == VisibilityState.AllVisible)
			{
				return VisibilityState.AllVisible;
			}
			if (rowState == VisibilityState.AllHidden && columnState == VisibilityState.AllHidden)
			{
				return VisibilityState.AllHidden;
			}
			return VisibilityState.PartlyHidden;
		}

		public static void SetFormulaArray(this Range range, string formula)
		{
			range.FormulaArray = formula;
		}

		/// <summary>
		/// For a constant cell, rebuilds its text with subscript runs written as _( ) and
		/// superscript runs as ^( ); a formula cell returns its value text unchanged unless
		/// includeFormulas is set, and a failure to read the character count returns an empty
		/// string.
		/// </summary>
		[DebuggerStepThrough]
		public static string GetTextWithSubscripts(this Range range, bool includeFormulas = false)
		{
			string text = ((range.Value == null) ? "" : range.Value.ToString());
			int length = 0;
			bool isFormula = range.GetFormulaKind() == FormulaKind.Formula;
			try
			{
				// For a formula the displayed value has no Characters run, so the length comes
				// from the value text instead.
				length = ((!isFormula) ? range.Characters.Count : text.Length);
			}
			catch (Exception)
			{
				return "";
			}
			if (!includeFormulas && isFormula)
			{
				return text;
			}
			string result = string.Empty;
			bool inSubscript = false;
			bool inSuperscript = false;
			for (int i = 0; i < length; i++)
			{
				// Characters is 1-based, hence i + 1; each character's font is read on its own.
				Microsoft.Office.Interop.Excel.Font font = range.Characters[i + 1, 1].Font;
				bool isSubscript = (bool)font.Subscript;
				bool isSuperscript = (bool)font.Superscript;
				bool isPlain = !isSubscript && !isSuperscript;
				// Closes the run that has just ended before the current character is added; for
				// H2O with a subscript 2 this produces H_(2)O.
				if (inSubscript && !isSubscript)
				{
					inSubscript = false;
					result += ")";
				}
				else if (inSuperscript && !isSuperscript)
				{
					inSuperscript = false;
					result += ")";
				}
				if (isPlain)
				{
					result += text[i].ToString();
				}
				else if (isSubscript)
				{
					if (!inSubscript)
					{
						result += "_(";
						inSubscript = true;
					}
					result += text[i].ToString();
				}
				else if (isSuperscript)
				{
					if (!inSuperscript)
					{
						result += "^(";
						inSuperscript = true;
					}
					result += text[i].ToString();
				}
			}
			if (inSubscript)
			{
				result += ")";
			}
			if (inSuperscript)
			{
				result += ")";
			}
			// Text that contains a double quote has it escaped with a backslash and the whole
			// result wrapped in 〖 〗.
			if (result.Contains("\""))
			{
				result = result.Replace("\"", "\\\"");
				result = "〖" + result + "〗";
			}
			return result;
		}

		public static string GetFullAddress(this Range range)
		{
			Microsoft.Office.Interop.Excel.Worksheet worksheet = range.Worksheet;
			return string.Format("{0}!{1}", RangeAddressHelper.GetSheetNameForReference(worksheet), range.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1).Replace("$", ""));
		}

		/// <summary>
		/// The sheet names and workbook names are compared before Intersect is called, so ranges on
		/// different sheets return false; an exception or a null intersection also returns false.
		/// </summary>
		public static bool Intersects(this Range range, Range other)
		{
			Microsoft.Office.Interop.Excel.Worksheet worksheet = range.Worksheet;
			Microsoft.Office.Interop.Excel.Worksheet otherWorksheet = other.Worksheet;
			if (worksheet.Name != otherWorksheet.Name)
			{
				return false;
			}
			Microsoft.Office.Interop.Excel.Workbook workbook = (Microsoft.Office.Interop.Excel.Workbook)worksheet.Parent;
			Microsoft.Office.Interop.Excel.Workbook otherWorkbook = (Microsoft.Office.Interop.Excel.Workbook)otherWorksheet.Parent;
			if (workbook.Name != otherWorkbook.Name)
			{
				return false;
			}
			try
			{
				return ServiceLocator.GetHost().App.Intersect(range, other, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing) != null;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns true only if assigning FormulaLocal did not throw.
		/// </summary>
		public static bool TrySetFormulaLocal(this Range range, object formula)
		{
			bool result = false;
			try
			{
				range.FormulaLocal = formula;
				result = true;
				return result;
			}
			catch (Exception)
			{
				return result;
			}
		}

		/// <summary>
		/// Builds a $-free A1 reference with an optional [workbook] prefix. Quotes are added when
		/// forced, when the sheet name needs them, or when the workbook name has a space; for
		/// example, book My Book.xlsx, sheet Data and range A1:B2 give '[My Book.xlsx]Data'!A1:B2.
		/// </summary>
		public static string GetExternalAddress(this Range range, bool includeWorkbook = true, bool forceQuotes = false)
		{
			Microsoft.Office.Interop.Excel.Worksheet worksheet = range.Worksheet;
			// Apostrophes are doubled before the quoting test, so the test sees the escaped name.
			string sheetName = worksheet.Name.Replace("'", "''");
			bool sheetNeedsQuotes = !GroupingCharacterRules.CanBeUnquoted(sheetName);
			string address = range.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1).Replace("$", "");
			if (includeWorkbook)
			{
				if (!(worksheet.Parent is Microsoft.Office.Interop.Excel.Workbook workbook))
				{
					// A sheet whose parent is not a Workbook has no workbook prefix to build, so
					// null is returned.
					return null;
				}
				string workbookName = workbook.Name.Replace("'", "''");
				bool workbookHasSpace = workbookName.Contains(" ");
				if (forceQuotes || sheetNeedsQuotes || workbookHasSpace)
				{
					return "'[" + workbookName + "]" + sheetName + "'!" + address;
				}
				return "[" + workbookName + "]" + sheetName + "!" + address;
			}
			if (forceQuotes || sheetNeedsQuotes)
			{
				return "'" + sheetName + "'!" + address;
			}
			return sheetName + "!" + address;
		}

		/// <summary>
		/// Resolves the range again through the application from its workbook-qualified address; a
		/// null input gives null.
		/// </summary>
		public static Range GetRangeByAddress(this Range range)
		{
			if (range == null)
			{
				return null;
			}
			string address = range.GetExternalAddress();
			return ServiceLocator.GetHost().App.get_Range(address);
		}

		public static string GetSheetName(this Range range)
		{
			return range.Worksheet.Name;
		}

		/// <summary>
		/// Joins each area's absolute address with the host's list separator.
		/// </summary>
		public static string GetAreaAddresses(this Range range)
		{
			List<string> addresses = new List<string>();
			int areaCount = range.Areas.Count;
			for (int i = 1; i <= areaCount; i++)
			{
				addresses.Add(range.Areas[i].get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1));
			}
			return string.Join(ServiceLocator.GetHost().ListSeparatorString, addresses);
		}

		/// <summary>
		/// Returns the addresses of the range unioned with itself, with the $ signs removed.
		/// </summary>
		public static string GetPlainAddress(this Range range)
		{
			Range union = ExcelApplicationExtensions.UnionRanges(ServiceLocator.GetHost().App, range, range, false);
			return union.GetAreaAddresses().Replace("$", "");
		}

		/// <summary>
		/// Any exception, including the one thrown for a null range, gives null.
		/// </summary>
		[DebuggerStepThrough]
		public static ListObject GetListObject(this Range range)
		{
			try
			{
				if (range?.ListObject?.Name != "")
				{
					return range.ListObject;
				}
				return null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static Range GetHeaderCell(this Range range)
		{
			ListObject listObject = range.GetListObject();
			if (listObject != null)
			{
				// A header row exists only when the table starts above its data body; the header
				// cell is in that first table row and in the range's column. A table without data
				// rows has no data body and is its header row alone.
				long tableFirstRow = listObject.Range.GetFirstRow();
				long bodyFirstRow = listObject.DataBodyRange?.GetFirstRow() ?? tableFirstRow + 1;
				if (tableFirstRow < bodyFirstRow)
				{
					return range.Worksheet.Cells[tableFirstRow, range.Column] as Range;
				}
			}
			return null;
		}

		public static void SelectFirstVisibleCell(this Range range)
		{
			// Steps down at most 100 rows from a hidden row and selects the first visible cell;
			// with a hidden column it steps right instead. If neither or both are hidden nothing
			// is selected.
			if ((bool)range.Rows.Hidden && !(bool)range.Columns.Hidden)
			{
				int row = range.Row;
				// The loop increments before it tests, so it checks rows row+1 through row+100 and
				// leaves the original row unchecked.
				int lastRow = row + 100;
				while (row < lastRow)
				{
					row++;
					Range cell = range.Worksheet.Cells[row, range.Column] as Range;
					if (cell.GetVisibilityState() == VisibilityState.AllVisible)
					{
						cell.Select();
						break;
					}
				}
			}
			else
			{
				if (!(bool)range.Columns.Hidden || (bool)range.Rows.Hidden)
				{
					return;
				}
				int column = range.Column;
				int lastColumn = column + 100;
				while (column < lastColumn)
				{
					column++;
					Range cell = range.Worksheet.Cells[range.Row, column] as Range;
					if (cell.GetVisibilityState() == VisibilityState.AllVisible)
					{
						cell.Select();
						break;
					}
				}
			}
		}

		/// <summary>
		/// A null range counts as Constant. A single cell is judged by HasFormula; larger ranges
		/// are scanned until both kinds have been seen.
		/// </summary>
		public static FormulaKind GetFormulaKind(this Range range)
		{
			if (range == null)
			{
				return FormulaKind.Constant;
			}
			if (range.Count == 1)
			{
				if (!(bool)range.HasFormula)
				{
					return FormulaKind.Constant;
				}
				return FormulaKind.Formula;
			}
			bool hasFormula = false;
			bool hasConstant = false;
			foreach (Range cell in range.Cells)
			{
				if ((bool)cell.HasFormula)
				{
					hasFormula = true;
				}
				else
				{
					hasConstant = true;
				}
				if (hasFormula && hasConstant)
				{
					break;
				}
			}
			if (hasFormula && hasConstant)
			{
				return FormulaKind.Mixed;
			}
			if (hasFormula)
			{
				return FormulaKind.Formula;
			}
			return FormulaKind.Constant;
		}

		/// <summary>
		/// Runs once, before the class is first used, and sets every static field.
		/// </summary>
		static RangeExtensions()
		{
			dateFormatChars = new char[2] { 'd', 'y' };
			timeFormatChars = new char[2] { 'h', 's' };
			borderPen = new Pen(Color.Gray, 1f);
			fillBrush = new SolidBrush(Color.LightGray);
			labelFont = new System.Drawing.Font(SystemFonts.MessageBoxFont.FontFamily, 10f, FontStyle.Bold);
			textBrush = new SolidBrush(Color.Black);
			lastText = "";
			storedFormatConditions = new Dictionary<Range, List<FormatCondition>>();
		}
	}
}
