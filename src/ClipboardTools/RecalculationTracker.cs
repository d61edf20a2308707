/*
 * Finds which formula cells Excel recalculates by using a hidden temporary workbook of shadow
 * sheets. RecalculateAndCount writes a counter formula into each shadow sheet at the same
 * addresses as the real sheet's formula cells, then calculates once and clears the counters.
 * CountRecalculatedCells then calculates, clears the counters, triggers one cell and reads back
 * the counter keys from a temp file written by an FD.Internal function. The counters exist only
 * after RecalculateAndCount has run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using FormulaEvaluation;
using ExcelAddinHelpers;

namespace ClipboardTools
{
	internal sealed partial class RecalculationTracker
	{
		public sealed class DependencyKey
		{
		}

		/// <summary>
		/// Named with a new GUID per instance. It holds the shadow sheets and is the sheet context
		/// in which the FD.Internal functions are evaluated.
		/// </summary>
		private Workbook volatilityWorkbook = ServiceLocator.GetHost().CreateTempWorkbook("Temp_JalbeVex_Volatility" + Guid.NewGuid());

		private string counterFilePath;

		public Dictionary<string, DependencyKey> keysByName = new Dictionary<string, DependencyKey>();

		public Dictionary<DependencyKey, List<string>> dependentsByKey = new Dictionary<DependencyKey, List<string>>();

		/// <summary>
		/// Keyed by the lower-cased sheet name, so names that differ only in case share one shadow
		/// sheet.
		/// </summary>
		private Dictionary<string, Microsoft.Office.Interop.Excel.Worksheet> shadowSheets = new Dictionary<string, Microsoft.Office.Interop.Excel.Worksheet>();

		public IList<Microsoft.Office.Interop.Excel.Worksheet> trackedSheets = new List<Microsoft.Office.Interop.Excel.Worksheet>();

		private Dictionary<long, RecalcState> statesById = new Dictionary<long, RecalcState>();

		public bool tracking = true;

		private string GetCounterFilePath()
		{
			if (string.IsNullOrEmpty(counterFilePath))
			{
				// GetTempFileName already returns a full path and creates the file. Combine
				// returns a rooted second argument unchanged, so the path is that file.
				counterFilePath = Path.Combine(Path.GetTempPath(), Path.GetTempFileName());
			}
			return counterFilePath;
		}

		/// <summary>
		/// Each line is parsed as key|count. A line without '|' or with a non-numeric count throws,
		/// and so does a repeated key.
		/// </summary>
		public Dictionary<string, long> ReadCalculationCounters()
		{
			(volatilityWorkbook.Worksheets[1] as Microsoft.Office.Interop.Excel.Worksheet).Evaluate($"FD.Internal.WriteCalculationCountersToDisk(\"{GetCounterFilePath()}\")");
			Dictionary<string, long> dictionary = new Dictionary<string, long>();
			if (File.Exists(GetCounterFilePath()))
			{
				string[] lines = File.ReadAllLines(GetCounterFilePath());
				foreach (string line in lines)
				{
					string[] parts = line.Split('|');
					string key = parts[0];
					long value = long.Parse(parts[1]);
					dictionary.Add(key, value);
				}
				return dictionary;
			}
			throw new Exception("CalculationCounterFilePath does not exist.");
		}

		public Microsoft.Office.Interop.Excel.Worksheet GetOrAddSheet(string sheetName)
		{
			sheetName = sheetName.ToLower();
			if (shadowSheets.ContainsKey(sheetName))
			{
				return shadowSheets[sheetName];
			}
			Microsoft.Office.Interop.Excel.Worksheet worksheet = volatilityWorkbook.Worksheets.Add() as Microsoft.Office.Interop.Excel.Worksheet;
			shadowSheets.Add(sheetName, worksheet);
			return worksheet;
		}

		public void ClearTrackedSheets()
		{
			trackedSheets.Clear();
		}

		private void ClearCalculationCounters()
		{
			(volatilityWorkbook.Worksheets[1] as Microsoft.Office.Interop.Excel.Worksheet).Evaluate("FD.Internal.ClearCalculationCounters()");
		}

		public void RecalculateAndCount()
		{
			bool screenUpdating = ServiceLocator.GetHost().ScreenUpdating;
			bool enableEvents = ServiceLocator.GetHost().EnableEvents;
			// The old settings are read first and restored in finally, even if the counter setup
			// throws.
			ServiceLocator.GetHost().ScreenUpdating_And_NoSetCursor = false;
			ServiceLocator.GetHost().EnableEvents = false;
			try
			{
				ClearCalculationCounters();
				ClearTrackedSheets();
				foreach (object sheet in ExcelApplicationExtensions.GetWorksheets(ServiceLocator.GetHost().App))
				{
					if (sheet is Microsoft.Office.Interop.Excel.Worksheet)
					{
						Microsoft.Office.Interop.Excel.Worksheet worksheet = sheet as Microsoft.Office.Interop.Excel.Worksheet;
						trackedSheets.Add(worksheet);
						AddRecalculationCounters(worksheet);
					}
				}
				// A full calculate runs the freshly written counters once, and clearing them
				// afterwards makes later counts start from zero.
				ServiceLocator.GetHost().App.Calculate();
				ClearCalculationCounters();
			}
			finally
			{
				ServiceLocator.GetHost().EnableEvents = enableEvents;
				ServiceLocator.GetHost().ScreenUpdating = screenUpdating;
			}
		}

		public List<string> CountRecalculatedCells(Microsoft.Office.Interop.Excel.Range range)
		{
			if (RangeExtensions.GetLongCount(range.Cells) != 1)
			{
				throw new Exception("Only one cell expected at this time.");
			}
			// Calculating and clearing first means the counters reflect only the change made
			// below.
			ServiceLocator.GetHost().App.Calculate();
			ClearCalculationCounters();
			Microsoft.Office.Interop.Excel.Range arrayCells;
			Stopwatch stopwatch = new Stopwatch();
			if (RangeExtensions.GetFormulaKind(range) == RangeExtensions.FormulaKind.Formula)
			{
				RangeExtensions.CalculateWithArrays(range, out arrayCells, ref stopwatch);
			}
			else
			{
				// A constant cell is given a temporary value and then its original one, which
				// leaves the value unchanged but makes its dependents recalculate.
				object value = range.Value;
				range.Value = 123345;
				range.Value = value;
			}
			return Enumerable.ToList(ReadCalculationCounters().Keys);
		}

		private void AddRecalculationCounters(Microsoft.Office.Interop.Excel.Worksheet worksheet)
		{
			RangeAddressHelper.ResetUsedRange(worksheet);
			// Sheets without formula cells get no shadow sheet.
			if (!RangeExtensions.TryGetFormulaCells(worksheet.UsedRange, out var formulaCells))
			{
				return;
			}
			Microsoft.Office.Interop.Excel.Worksheet shadowSheet = GetOrAddSheet(worksheet.Name);
			// The multi-area address is split on the host list separator. Each area is placed at
			// the same address on the shadow sheet and unioned in, and i = 0 unions the first area
			// with itself.
			string[] areaAddresses = formulaCells.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1].Split(new char[1] { ServiceLocator.GetHost().ListSeparator }, StringSplitOptions.RemoveEmptyEntries);
			Microsoft.Office.Interop.Excel.Range references = shadowSheet.get_Range(areaAddresses[0]);
			for (int i = 0; i < areaAddresses.Length; i++)
			{
				Microsoft.Office.Interop.Excel.Range cell = shadowSheet.get_Range(areaAddresses[i]);
				references = ExcelApplicationExtensions.UnionRanges(ServiceLocator.GetHost().App, references, cell, false);
			}
			string workbookName = RangeAddressHelper.GetParentWorkbook(worksheet).Name;
			string sheetName = worksheet.Name;
			// The single R1C1 formula fills the whole union, and RC makes each shadow cell
			// reference its matching real cell. For workbook Book1.xlsx and sheet Data it reads
			// =FD.Internal.CountOfRecalculations('[Book1.xlsx]Data'!RC, "Data").
			string formula = "=FD.Internal.CountOfRecalculations('[" + workbookName.Replace("'", "''") + "]" + sheetName.Replace("'", "''") + "'!RC, \"" + sheetName.Replace("\"", "\"\"") + "\")";
			references.FormulaR1C1 = formula;
		}
	}
}
