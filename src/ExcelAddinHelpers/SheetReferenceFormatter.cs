/*
 * Builds a sheet-qualified A1-style address for an Excel-DNA reference, asking Excel for the sheet
 * name and turning the reference's zero-based row and column indices into one-based ones.
 */
using ExcelDna.Integration;
using MathViewInterop;
using System;

namespace ExcelAddinHelpers;

internal static class SheetReferenceFormatter
{
	public static string ToQualifiedAddress(this ExcelReference reference)
	{
		object sheetName = XlCall.Excel(XlCall.xlSheetNm, new object[1] { reference });
		int singleCell = ((reference.RowFirst == reference.RowLast && reference.ColumnFirst == reference.ColumnLast) ? 1 : 0);
		string cells = "";
		// The indices are zero-based, so adding one gives the one-based form, for example RowFirst
		// 4 becomes row 5.
		int firstColumn = reference.ColumnFirst + 1;
		int lastColumn = reference.ColumnLast + 1;
		int firstRow = reference.RowFirst + 1;
		int lastRow = reference.RowLast + 1;
		cells = "!" + EquationConverter.ToColumnLetters(firstColumn) + firstRow;
		// Only a multi-cell block gets the ":last" corner.
		if (singleCell == 0)
		{
			cells = cells + ":" + EquationConverter.ToColumnLetters(lastColumn) + lastRow;
		}
		// Doubles embedded single quotes inside the quoted sheet name, so Q1's becomes 'Q1''s'.
		return "'" + sheetName.ToString().Replace("'", "''") + "'" + cells;
	}
}
