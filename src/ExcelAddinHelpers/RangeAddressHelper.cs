using System;
using Microsoft.Office.Interop.Excel;

namespace ExcelAddinHelpers
{
	/// <summary>
	/// Worksheet helpers: parent workbook, visibility, used range, addresses.
	/// </summary>
	internal static class RangeAddressHelper
	{
		public static Workbook GetParentWorkbook(Worksheet worksheet)
		{
			return (Workbook)worksheet.Parent;
		}

		public static XlSheetVisibility GetSheetVisibility(Worksheet worksheet)
		{
			return worksheet.Visible;
		}

		/// <summary>
		/// The range at the address on the sheet, or null when the address is not valid there.
		/// </summary>
		public static Range FindInWorksheet(Worksheet worksheet, string address)
		{
			try
			{
				return worksheet.get_Range(address, Type.Missing);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// False when the sheet holds nothing.
		/// </summary>
		public static bool GetUsedRange(Worksheet worksheet, out Range usedRange)
		{
			usedRange = worksheet.UsedRange;
			return usedRange != null && (usedRange.Count > 1 || usedRange.Formula?.ToString() != "");
		}

		/// <summary>
		/// Reads the sheet's used range, which has Excel trim it to the cells now in use.
		/// </summary>
		public static Range ResetUsedRange(Worksheet worksheet)
		{
			return worksheet.UsedRange;
		}

		/// <summary>
		/// The range of addresses joined with the list separator. Excel reads at most 255 characters of
		/// an address, so a longer list is read in pieces that are then united. With nullIfInvalid an
		/// address Excel cannot read gives null instead of an exception.
		/// </summary>
		public static Range GetRangeFromAddressList(Worksheet worksheet, string addressList, bool nullIfInvalid)
		{
			try
			{
				Application application = FormulaEvaluation.ServiceLocator.GetHost().App;
				string separator = FormulaEvaluation.ServiceLocator.GetHost().ListSeparatorString;
				Range result = null;
				string piece = "";
				foreach (string address in addressList.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries))
				{
					if (piece.Length > 0 && piece.Length + separator.Length + address.Length > 255)
					{
						result = ExcelApplicationExtensions.UnionRanges(application, result, worksheet.get_Range(piece, Type.Missing));
						piece = "";
					}
					piece = piece.Length == 0 ? address : piece + separator + address;
				}
				return piece.Length == 0 ? result : ExcelApplicationExtensions.UnionRanges(application, result, worksheet.get_Range(piece, Type.Missing));
			}
			catch (Exception) when (nullIfInvalid)
			{
				return null;
			}
		}

		public static Range GetUsedRangeOrNull(Worksheet worksheet)
		{
			return GetUsedRange(worksheet, out Range usedRange) ? usedRange : null;
		}

		/// <summary>
		/// Evaluates the formula on the sheet; false when Excel cannot evaluate it.
		/// </summary>
		public static bool TryEvaluate(Worksheet worksheet, string formula, out object value)
		{
			try
			{
				value = worksheet.Evaluate(formula);
				return true;
			}
			catch (Exception)
			{
				value = null;
				return false;
			}
		}

		/// <summary>
		/// An id for the sheet, built from its workbook and sheet name.
		/// </summary>
		public static long GetSheetId(Worksheet worksheet)
		{
			return ("[" + GetParentWorkbook(worksheet).Name + "]" + worksheet.Name).GetHashCode();
		}

		/// <summary>
		/// The sheet name as it stands before the "!" of a reference, quoted when it needs quotes.
		/// </summary>
		public static string GetSheetNameForReference(Worksheet worksheet)
		{
			string name = worksheet.Name.Replace("'", "''");
			return Extensions.GroupingCharacterRules.CanBeUnquoted(name) ? name : "'" + name + "'";
		}

		public static long GetRowCount(Worksheet worksheet)
		{
			return worksheet.Rows.Count;
		}
	}
}
