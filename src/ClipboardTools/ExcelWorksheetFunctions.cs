/*
 * Resolves a cell reference string into addresses and values by asking the running Excel
 * application through ExecuteExcel4Macro and its Range and Name objects. ExcelRangeReference
 * parses the raw text once, in its constructor. Populate tries three forms in order: a bracketed
 * workbook reference, a reference whose prefix is an existing file path, and finally a defined
 * name in the named or active workbook. Any other text throws. Column and Row are computed lazily
 * from ResolvedAddress through the static COLUMN and ROW helpers and then cached, with
 * long.MinValue meaning not yet computed.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Office.Interop.Excel;
using ExcelAddinHelpers;
using FormulaEvaluation;

namespace ClipboardTools
{
    internal static class ExcelWorksheetFunctions
    {

        public sealed class ExcelRangeReference
		{
			public ExcelRangeReference(string reference)
			{
				this.RawReference = reference;
				this.Populate();
			}
			/// <summary>
			/// Computed on the first read by evaluating COLUMN over ResolvedAddress. Later reads
			/// return the cached number, so changing ResolvedAddress after the first read has no
			/// effect here.
			/// </summary>
			public long Column
			{
				get
				{
					if (this.column == long.MinValue)
					{
						this.column = ExcelWorksheetFunctions.GetColumnNumber(this.ResolvedAddress);
					}
					return this.column;
				}
			}
			public long Row
			{
				get
				{
					if (this.row == long.MinValue)
					{
						this.row = ExcelWorksheetFunctions.GetRowNumber(this.ResolvedAddress);
					}
					return this.row;
				}
			}
			/// <summary>
			/// When IsResolved is set, returns what Excel computes for FormulaText; otherwise
			/// returns FormulaText unchanged.
			/// </summary>
			public string Text
			{
				get
				{
					if (this.IsResolved)
					{
						return ServiceLocator.GetHost().App.ExecuteExcel4Macro(this.FormulaText).ToString();
					}
					return this.FormulaText;
				}
			}
			private void Populate()
			{
				string text = this.RawReference;
				string originalText = text;
				// A '[' marks a workbook-qualified reference such as [Book1.xlsx]Sheet1!A1. Excel
				// converts the part after '!' to an R1C1 address, which is rejoined with the
				// untouched prefix, and the sheet name is whatever follows the last ']'. Text
				// without '!' makes Substring(0, -1) throw; that failure, like any other, falls
				// through to the checks below.
				if (text.Contains("["))
				{
					try
					{
						string cellPart = text.Substring(text.IndexOf("!") + 1);
						string sheetPart = text.Substring(0, text.IndexOf("!"));
						string r1c1Address = ServiceLocator.GetHost().App.get_Range(cellPart, Type.Missing).get_Address(null, null, global::Microsoft.Office.Interop.Excel.XlReferenceStyle.xlR1C1, Type.Missing, Type.Missing);
						this.ResolvedAddress = string.Format("{0}!{1}", sheetPart, r1c1Address);
						this.DisplayAddress = originalText;
						this.OriginalReference = originalText;
						this.IsResolved = true;
						this.IsNamedRange = false;
						this.FormulaText = this.ResolvedAddress;
						this.SheetName = sheetPart.Substring(sheetPart.LastIndexOf("]") + 1);
						return;
					}
					catch
					{
					}
				}
				if (text.Contains("!"))
				{
					string filePath = text.Substring(0, text.IndexOf("!")).Trim(new char[]
					{
						'\''
					});
					// The prefix before the first '!', with single quotes trimmed, counts as a
					// file only if it contains ':' and the file exists. In that case SheetName
					// stays empty and DisplayAddress uses the ADDRESS result with '$' removed.
					if (filePath.Contains(":") && File.Exists(filePath))
					{
						ExcelWorksheetFunctions.EvaluateMacro(text);
						this.IsResolved = true;
						this.IsNamedRange = true;
						this.DisplayAddress = string.Format("{0}!{1}", filePath, ExcelWorksheetFunctions.GetCellAddress(text));
						this.OriginalReference = text;
						this.FormulaText = ExcelWorksheetFunctions.EvaluateMacro(text);
						this.SheetName = "";
						return;
					}
				}
				// This check runs before the '!' split, so a colon anywhere in the remaining text
				// rejects it as a multi-cell reference.
				if (text.Contains(":"))
				{
					throw new Exception("[multiple cells]");
				}
				// Without '!', the name is looked up in the active workbook. With '!', the first
				// piece selects the workbook and the second is the name; any further pieces are
				// ignored.
				string workbookName = ServiceLocator.GetHost().GetActiveWorkbookName();
				if (text.Contains("!"))
				{
					string[] parts = text.Split(new char[]
					{
						'!'
					});
					workbookName = parts[0];
					text = parts[1];
				}
				global::Microsoft.Office.Interop.Excel.Workbook workbook = ServiceLocator.GetHost().App.Workbooks[workbookName];
				if (workbook != null)
				{
					try
					{
						// Names are compared case-insensitively and the first match wins. Any
						// exception inside the loop ends in the empty catch and then reaches the
						// final throw.
						foreach (global::Microsoft.Office.Interop.Excel.Name name in workbook.Names)
						{
							if (name.Name.Equals(text, StringComparison.InvariantCultureIgnoreCase))
							{
								global::Microsoft.Office.Interop.Excel.Range refersToRange = name.RefersToRange;
								this.DisplayAddress = RangeExtensions.GetExternalAddress(refersToRange, true, false).Replace("$", "");
								this.OriginalReference = originalText;
								this.IsResolved = true;
								this.IsNamedRange = true;
								this.FormulaText = originalText;
								this.SheetName = RangeExtensions.GetSheetName(refersToRange);
								this.ResolvedAddress = refersToRange.get_Address(null, null, global::Microsoft.Office.Interop.Excel.XlReferenceStyle.xlR1C1, Type.Missing, Type.Missing);
								// The R1C1 address keeps the sheet prefix exactly as written in
								// the original reference; a name written without one keeps none.
								if (originalText.Contains("!"))
								{
									this.ResolvedAddress = string.Format("{0}!{1}", originalText.Substring(0, originalText.IndexOf("!")), this.ResolvedAddress);
								}
								return;
							}
						}
					}
					catch
					{
					}
				}
				// Reached when no defined name matched or the lookup threw.
				throw new Exception("We shouldn't be here!");
			}
			public string ResolvedAddress;
			public string RawReference;
			public string DisplayAddress;
			public string OriginalReference;
			public string SheetName;
			public string FormulaText;
			public bool IsResolved;
			public bool IsNamedRange;
			private long column = long.MinValue;
			private long row = long.MinValue;
		}

		public static string EvaluateMacro(string macro)
        {
            return ServiceLocator.GetHost().App.ExecuteExcel4Macro(macro).ToString();
        }

        /// <summary>
        /// ExecuteExcel4Macro returns the number as a double and the cast truncates it, so a
        /// reference to B5 gives 2.
        /// </summary>
        public static long GetColumnNumber(string reference)
        {
            string arg = string.Format("COLUMN({0})", reference);
            double res = (double)ServiceLocator.GetHost().App.ExecuteExcel4Macro(arg);
            return (long)res;
        }
        public static long GetRowNumber(string reference)
        {
            string arg = string.Format("ROW({0})", reference);
            double res = (double)ServiceLocator.GetHost().App.ExecuteExcel4Macro(arg);
            return (long)res;
        }
        /// <summary>
        /// For Sheet1!B5 the macro yields $B$5, which is returned as B5.
        /// </summary>
        public static string GetCellAddress(string reference)
        {
            string arg = string.Format("ADDRESS(ROW({0}),COLUMN({0}))", reference);
            return ServiceLocator.GetHost().App.ExecuteExcel4Macro(arg).ToString().Replace("$", "");
        }
    }
}
