namespace JalbeVex.Common.Services.Enums
{
	/// <summary>
	/// The value of each version is its major version number.
	/// </summary>
	public enum ExcelVersions
	{
		Unknown = 0,
		Excel_2007 = 12,
		Excel_2010 = 14,
		Excel_2013 = 15,
		Excel_2016 = 16,
	}

	/// <summary>
	/// Ribbon commands of Excel (idMso) that the add-in runs.
	/// </summary>
	public enum MsoNames
	{
		EquationInsertNew,
		EquationProfessional,
		AlignLeft,
	}

	public static class SettingsEnums
	{
		/// <summary>
		/// How a reference is shown in an equation.
		/// </summary>
		public enum MathViewRangeStyles
		{
			Address,
			AddressOnly,
			Name,
			Value,
			FormattedValue,
			CellToLeft,
			CellToLeftAllowFormulas,
			CellAbove,
			CellAboveAllowFormulas,
			TableHeader,
		}

		/// <summary>
		/// Where an equation is placed, relative to its cell.
		/// </summary>
		public enum MathViewInsertLocations
		{
			CellToRight,
			CellToLeft,
			CellAbove,
			CellAboveLeft,
			CellAboveRight,
			CellBelow,
			CellBelowLeft,
			CellBelowRight,
			SourceCell,
			SameCell = SourceCell,
		}

		public enum ReferenceStylesLocal
		{
			Address,
			CellToLeft,
			CellAbove,
			FormattedValue,
			Name,
			TableHeader,
			Value,
			EditableEquation,
		}
	}
}
