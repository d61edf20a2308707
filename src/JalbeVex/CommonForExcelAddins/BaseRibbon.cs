/*
 * Declares an Excel-DNA ribbon with a nested immutable holder for an Excel version number, set
 * once at construction.
 */
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;
using System.Drawing.Imaging;

namespace JalbeVex.CommonForExcelAddins
{
	public sealed class BaseRibbon : ExcelRibbon
	{
		public sealed class ConfigData
		{
			public int ExcelVersionNumber { get; }

			public ConfigData(int excelVersionNumber)
			{
				ExcelVersionNumber = excelVersionNumber;
			}
		}

		public BaseRibbon()
		{
		}
	}
}
