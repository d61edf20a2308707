using ExcelDna.Integration;
using MathViewInterop;
using System;

namespace ExcelAddinHelpers;

internal static class SheetReferenceFormatter
{
	public static string ToQualifiedAddress(this ExcelReference reference)
	{
		object value = XlCall.Excel(XlCall.xlSheetNm, new object[1] { reference });
		int num = ((reference.RowFirst == reference.RowLast && reference.ColumnFirst == reference.ColumnLast) ? 1 : 0);
		string str = "";
		// ExcelReference indices are zero-based; A1 style is one-based, so row 0, column 0 becomes
		// A1.
		int num2 = reference.ColumnFirst + 1;
		int num3 = reference.ColumnLast + 1;
		int num4 = reference.RowFirst + 1;
		int num5 = reference.RowLast + 1;
		str = "!" + EquationConverter.ToColumnLetters(num2) + num4;
		// A single cell gets no range suffix; otherwise the last cell is appended, as in !A1:C4.
		if (num == 0)
		{
			str = str + ":" + EquationConverter.ToColumnLetters(num3) + num5;
		}
		// Embedded quotes are doubled so the quoted sheet name stays valid.
		return "'" + value.ToString().Replace("'", "''") + "'" + str;
	}
}
