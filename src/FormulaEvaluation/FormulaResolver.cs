/*
 * Evaluates a formula string against a named worksheet of the running Excel instance and turns the
 * outcome into a CellResult for display. EvaluateCore does the work, and Evaluate and EvaluateCell
 * forward to it with strict false. Short formulas without INDIRECT go through
 * RangeAddressHelper.TryEvaluate, and the returned value is shaped by its type: error codes go
 * through TryMapErrorCode, ranges become addresses or values, and arrays become joined text whose
 * full form is kept in ResultCache. Other formulas, and some errors, are run again by writing them
 * into a spare cell beyond the used range, reading it back and clearing it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using ExcelAddinHelpers;
using JalbeVex.Common;
using FormulaResults;
using Microsoft.Office.Interop.Excel;

namespace FormulaEvaluation
{
	internal sealed class FormulaResolver
	{
		/// <summary>
		/// Cache for GetErrorCodes. It is null until that method's first call and afterwards holds
		/// every ExcelError value as an int.
		/// </summary>
		private static int[] errorCodes;

		/// <summary>
		/// Full text of array results, keyed by the CacheKey set on the returned CellResult,
		/// because the displayed text may be shortened. Array evaluations add entries, and nothing
		/// here removes them.
		/// </summary>
		internal Dictionary<long, string> ResultCache = new Dictionary<long, string>();

		/// <summary>
		/// Turns an Excel error code into a CellResult. It returns false with result null when
		/// value is not a boxed int or is not a handled code. For most codes it returns true with
		/// fixed error text. For InvalidReference, and for InvalidValue on a formula of 255 or more
		/// characters not read from a cell, it runs the formula again in a spare cell. If that
		/// result is not an error, it returns false with result set to it, and EvaluateCore's
		/// mapped != null check accepts that.
		/// </summary>
		private bool TryMapErrorCode(Range targetCell, object value, TimeSpan elapsed, bool strict, Worksheet worksheet, string formula, Stopwatch stopwatch, string sheetName, bool isCellError, bool asArray, out CellOutcomes.CellResult result, out bool usedTempCell)
		{
			result = null;
			usedTempCell = false;
			// Error values arrive as boxed ints, so any other type cannot be an error code here.
			if (!(value is int))
			{
				return false;
			}
			ExcelError error = (ExcelError)value;
			if (error == ExcelError.DivideByZero)
			{
				result = new CellOutcomes.CellResult("#DIV/0!", elapsed, true);
				return true;
			}
			if (error == ExcelError.NotAvailable)
			{
				result = new CellOutcomes.CellResult("#N/A", elapsed, true);
				return true;
			}
			if (error == ExcelError.UnknownName)
			{
				result = new CellOutcomes.CellResult("#NAME?", elapsed, true);
				return true;
			}
			if (error == ExcelError.NullIntersection && !strict)
			{
				result = new CellOutcomes.CellResult("#NULL!", elapsed, true);
				return true;
			}
			if (error == ExcelError.NullIntersection && strict)
			{
				result = new CellOutcomes.CellResult("#NULL!", elapsed, true);
				return true;
			}
			if (error == ExcelError.InvalidNumber)
			{
				result = new CellOutcomes.CellResult("#NUM!", elapsed, true);
				return true;
			}
			if (error == ExcelError.InvalidReference)
			{
				// A reference error is checked again in a spare cell, and the fixed #REF! text
				// stands only if IsErrorOrReference is true for that result.
				CellOutcomes.CellResult cellResult = this.EvaluateInTempCell(targetCell, formula, worksheet, stopwatch, elapsed, sheetName, asArray, out usedTempCell);
				if (cellResult.IsErrorOrReference())
				{
					result = new CellOutcomes.CellResult("#REF!", elapsed, true);
					return true;
				}
				result = cellResult;
				return false;
			}
			if (error == ExcelError.InvalidValue)
			{
				// An error read from a single returned cell is taken as is, with no second run.
				if (isCellError)
				{
					result = new CellOutcomes.CellResult("#VALUE!", elapsed, true);
					return true;
				}
				// Formulas shorter than 255 characters keep #VALUE!. A 300-character formula
				// instead goes on to EvaluateInTempCell.
				if (formula.Length < 255)
				{
					result = new CellOutcomes.CellResult("#VALUE!", elapsed, true);
					return true;
				}
				CellOutcomes.CellResult cellResult = this.EvaluateInTempCell(targetCell, formula, worksheet, stopwatch, elapsed, sheetName, asArray, out usedTempCell);
				if (cellResult.IsErrorOrReference())
				{
					result = new CellOutcomes.CellResult("#VALUE!", elapsed, true);
					return true;
				}
				result = cellResult;
				return false;
			}
			return false;
		}

		/// <summary>
		/// Builds the list from the enum once and reuses it. EvaluateCore uses it to tell whether
		/// an int read from a cell is one of the known error codes.
		/// </summary>
		private static int[] GetErrorCodes()
		{
			int[] codes;
			if ((codes = FormulaResolver.errorCodes) == null)
			{
				Array values = Enum.GetValues(typeof(FormulaResolver.ExcelError));
				int[] array = new int[values.Length];
				int index = 0;
				foreach (object item in values)
				{
					array[index] = (int)item;
					index++;
				}
				codes = (FormulaResolver.errorCodes = array);
			}
			return codes;
		}

		public CellOutcomes.CellResult Evaluate(Range targetCell, string formula, bool asArray, string sheetName, out bool usedTempCell)
		{
			return this.EvaluateCell(targetCell, formula, asArray, sheetName, out usedTempCell);
		}

		public CellOutcomes.CellResult EvaluateCell(Range targetCell, string formula, bool asArray, string sheetName, out bool usedTempCell)
		{
			return this.EvaluateCore(targetCell, formula, false, asArray, sheetName, out usedTempCell);
		}

		/// <summary>
		/// Evaluates formula on the worksheet whose name matches sheetName, ignoring case, and
		/// returns the shaped result. The reference style and host suspension are changed for the
		/// call and restored in finally blocks. Any exception becomes a logged CellResult with the
		/// text "ERROR". usedTempCell can only become true through EvaluateInTempCell.
		/// </summary>
		public CellOutcomes.CellResult EvaluateCore(Range targetCell, string formula, bool strict, bool asArray, string sheetName, out bool usedTempCell)
		{
			// Saved so the outer finally can put it back if it is switched to A1 below.
			XlReferenceStyle referenceStyle = ServiceLocator.GetHost().App.ReferenceStyle;
			bool switchedStyle = false;
			CellOutcomes.CellResult result;
			try
			{
				// Addresses and formula text are handled in A1 form, so R1C1 is turned off for the
				// duration of the call.
				if (ServiceLocator.GetHost().App.ReferenceStyle == XlReferenceStyle.xlR1C1)
				{
					switchedStyle = true;
					ServiceLocator.GetHost().App.ReferenceStyle = XlReferenceStyle.xlA1;
				}
				usedTempCell = false;
				Stopwatch stopwatch = new Stopwatch();
				Worksheet worksheet = null;
				TimeSpan elapsed = TimeSpan.Zero;
				try
				{
					ServiceLocator.GetHost().SetSuspended(true);
					if (formula == null)
					{
						formula = "";
					}
					// Leading '=' signs are stripped and whitespace is trimmed, so "=SUM(A1:A3) "
					// becomes "SUM(A1:A3)" before any wrapping.
					formula = formula.TrimStart(new char[]
					{
						'='
					}).Trim();
					if (asArray)
					{
						// For example, "A1:B2" becomes "INDEX(A1:B2,)".
						formula = string.Format("INDEX({0},)", formula);
					}
					// With no active workbook, the target cell's workbook is activated before the
					// sheets are searched.
					if (ServiceLocator.GetHost().ActiveWorkbook == null)
					{
						RangeAddressHelper.GetParentWorkbook(targetCell.Worksheet).Activate();
					}
					// The search stops at the first worksheet whose name matches. If none matches,
					// worksheet stays null, and both paths below return an error result for that
					// case.
					foreach (object item in ExcelApplicationExtensions.GetWorksheets(ServiceLocator.GetHost().App))
					{
						Worksheet candidate = item as Worksheet;
						if (candidate != null && candidate.Name.ToLower() == sheetName.ToLower())
						{
							worksheet = candidate;
							break;
						}
					}
					// Formulas over 256 characters, or containing INDIRECT in any letter case,
					// skip direct evaluation and take the spare-cell path in the else branch.
					if (formula.Length <= 256 && !formula.ToUpperInvariant().Contains("INDIRECT"))
					{
						string convertedFormula;
						// When the list separator is not a comma, the formula is rewritten through
						// a spare cell. If that fails, the original text is kept.
						if (ServiceLocator.GetHost().ListSeparator != ',' && this.TryConvertToCellFormula(formula, worksheet, asArray, out convertedFormula))
						{
							formula = convertedFormula;
						}
						if (worksheet == null)
						{
							result = new CellOutcomes.CellResult("ERROR - worksheet is null", stopwatch.Elapsed, false);
						}
						else
						{
							object value = null;
							stopwatch.Reset();
							stopwatch.Start();
							// A false return gives an error result. In both branches, elapsed
							// covers only this call.
							if (!RangeAddressHelper.TryEvaluate(worksheet, formula, out value))
							{
								stopwatch.Stop();
								elapsed = stopwatch.Elapsed;
								result = new CellOutcomes.CellResult("ERROR: Invalid formula.", elapsed, true);
							}
							else
							{
								stopwatch.Stop();
								elapsed = stopwatch.Elapsed;
								bool isCellError = false;
								// A single-cell range that holds a known error code is treated as
								// that error. isCellError is set so TryMapErrorCode keeps #VALUE!
								// without a retry.
								Range singleCell = value as Range;
								if (singleCell != null && (long)singleCell.CountLarge == 1L)
								{
									object cellValue = singleCell.get_Value(Type.Missing);
									if (cellValue != null && cellValue is int)
									{
										int code = (int)cellValue;
										if (IntArrayExtensions.Contains(code, FormulaResolver.GetErrorCodes()))
										{
											isCellError = true;
											value = code;
										}
									}
								}
								CellOutcomes.CellResult mapped;
								// TryMapErrorCode may return false and still set mapped to a
								// spare-cell result. In either case, shaping ends here.
								if (this.TryMapErrorCode(targetCell, value, elapsed, strict, worksheet, formula, stopwatch, sheetName, isCellError, asArray, out mapped, out usedTempCell) || mapped != null)
								{
									result = mapped;
								}
								else if (value is Range)
								{
									Range resultRange = (Range)value;
									bool isSingleCell = RangeExtensions.GetLongCount(resultRange) == 1L;
									string sheetPrefix = "";
									// Activating the target's workbook and sheet gives a sheet to
									// compare the result range against.
									if (ServiceLocator.GetHost().App.ActiveSheet == null)
									{
										RangeAddressHelper.GetParentWorkbook(targetCell.Worksheet).Activate();
										targetCell.Worksheet.Activate();
									}
									// A prefix is added only when the range is on a sheet other
									// than the active one. Names that contain a space are quoted,
									// so My Sheet gives 'My Sheet'.
									if (resultRange.Worksheet != ServiceLocator.GetHost().App.ActiveSheet)
									{
										if (resultRange.Worksheet.Name.Contains(" "))
										{
											sheetPrefix = string.Format("'{0}'", resultRange.Worksheet.Name);
										}
										else
										{
											sheetPrefix = string.Format("{0}", resultRange.Worksheet.Name);
										}
									}
									// With several cells, the text is the prefix followed directly
									// by the address without '$'. With one cell, it is the cell's
									// value, or empty text when the cell is empty.
									if (RangeExtensions.GetLongCount(resultRange) > 1L)
									{
										result = new CellOutcomes.CellResult(sheetPrefix + resultRange.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing).Replace("$", ""), elapsed, true, isSingleCell, resultRange.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing).Replace("$", ""), sheetPrefix, false);
									}
									else
									{
										object rangeValue = resultRange.get_Value(Type.Missing);
										if (rangeValue != null)
										{
											result = new CellOutcomes.CellResult(rangeValue.ToString(), elapsed, true, isSingleCell, resultRange.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing).Replace("$", ""), sheetPrefix, false);
										}
										else
										{
											result = new CellOutcomes.CellResult("", elapsed, true, isSingleCell, resultRange.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing).Replace("$", ""), sheetPrefix, false);
										}
									}
								}
								else if (value.GetType().FullName == "System.Object[,]")
								{
									object[,] values = (object[,])value;
									int columnCount = values.GetUpperBound(1);
									int rowCount = values.GetUpperBound(0);
									// With more than four items, the full text goes to ResultCache
									// and a shortened preview is shown. Example with 3 rows of 2:
									// full text "{1, 2; 3, 4; 5, 6}", rows joined by "; " and
									// items by ", ".
									if (values.LongLength > 4L)
									{
										StringBuilder fullText = new StringBuilder(1000);
										StringBuilder previewText = new StringBuilder(1000);
										fullText.Append("{");
										previewText.Append("{");
										for (int row = 1; row <= rowCount; row++)
										{
											for (int column = 1; column <= columnCount; column++)
											{
												object item = values[row, column];
												if (item == null)
												{
													item = string.Empty;
												}
												string itemText = item.ToString();
												int itemCode;
												CellOutcomes.CellResult mappedItem;
												// Any item that parses as an int and maps with a
												// true return ends the whole evaluation with that
												// error result.
												if (int.TryParse(itemText, out itemCode) && this.TryMapErrorCode(targetCell, itemCode, elapsed, strict, worksheet, formula, stopwatch, sheetName, isCellError, asArray, out mappedItem, out usedTempCell))
												{
													result = mappedItem;
													return result;
												}
												// -2146826273 is the ExcelError.InvalidValue code.
												// Items that did not map above still show as
												// #VALUE!.
												if (itemText == "-2146826273")
												{
													itemText = "#VALUE!";
												}
												fullText.Append(itemText);
												// The preview takes items only from the first and
												// last rows, with "..." after each first-row item.
												if (row == 1 || row == rowCount)
												{
													previewText.Append(itemText);
												}
												if (row == 1)
												{
													previewText.Append("...");
												}
												if (column < columnCount)
												{
													fullText.Append(", ");
												}
											}
											if (row < rowCount)
											{
												fullText.Append("; ");
											}
										}
										fullText.Append("}");
										previewText.Append("}");
										// ResultCache.Add throws on a duplicate key, so each key
										// from Utility.NewKey has to be new.
										long cacheKey = Utility.NewKey();
										this.ResultCache.Add(cacheKey, fullText.ToString());
										string displayText = string.Empty;
										// The "[n items]" prefix, where n is the total element
										// count, is used whenever the preview contains "...".
										if (previewText.ToString().Contains("..."))
										{
											displayText = string.Format("[{0} items] {{{1}}}", values.LongLength, previewText);
										}
										else
										{
											displayText = string.Format("{{{0}}}", previewText);
										}
										CellOutcomes.CellResult cellResult = new CellOutcomes.CellResult(displayText, elapsed, false)
										{
											CacheKey = new long?(cacheKey)
										};
										// Columns and rows are the upper bounds, which equal the
										// counts for arrays that start at 1.
										cellResult.SetColumns(new long?(columnCount));
										cellResult.SetRows(new long?(rowCount));
										result = cellResult;
									}
									else
									{
										// With four items or fewer, everything is joined into one
										// string, cached, and shown in full in braces, so a 2 by 2
										// array gives "{1, 2; 3, 4}".
										string joined = "";
										for (int row = 1; row <= rowCount; row++)
										{
											for (int column = 1; column <= columnCount; column++)
											{
												string itemText = (values[row, column] ?? string.Empty).ToString();
												int itemCode;
												CellOutcomes.CellResult mappedItem;
												if (int.TryParse(itemText, out itemCode) && this.TryMapErrorCode(targetCell, itemCode, elapsed, strict, worksheet, formula, stopwatch, sheetName, isCellError, asArray, out mappedItem, out usedTempCell))
												{
													result = mappedItem;
													return result;
												}
												if (itemText == "-2146826273")
												{
													itemText = "#VALUE!";
												}
												joined += itemText;
												if (column < columnCount)
												{
													joined += ", ";
												}
											}
											if (row < rowCount)
											{
												joined += "; ";
											}
										}
										long cacheKey = Utility.NewKey();
										this.ResultCache.Add(cacheKey, joined);
										string displayText = string.Empty;
										if (joined.Contains("..."))
										{
											displayText = string.Format("[{0} items] {{{1}}}", values.LongLength, joined);
										}
										else
										{
											displayText = "{" + joined + "}";
										}
										CellOutcomes.CellResult cellResult = new CellOutcomes.CellResult(displayText, elapsed, false)
										{
											CacheKey = new long?(cacheKey)
										};
										cellResult.SetColumns(new long?(columnCount));
										cellResult.SetRows(new long?(rowCount));
										result = cellResult;
									}
								}
								else if (value is Array)
								{
									Array items = (Array)value;
									int rank = items.Rank;
									long perRank = items.LongLength / rank;
									StringBuilder builder = new StringBuilder(1000);
									builder.Append("{");
									string first = items.GetValue(1).ToString();
									string last = items.GetValue(items.LongLength).ToString();
									if (first == "-2146826273")
									{
										first = "#VALUE!";
									}
									if (last == "-2146826273")
									{
										last = "#VALUE!";
									}
									// With more than four items, the full text is cached and the
									// display shows the count with the first three items and the
									// last. Six items a to f give "[6 items] {a, b, c...f}".
									if (items.LongLength > 4L)
									{
										string second = items.GetValue(2).ToString();
										string third = items.GetValue(3).ToString();
										if (second == "-2146826273")
										{
											second = "#VALUE!";
										}
										if (third == "-2146826273")
										{
											third = "#VALUE!";
										}
										string itemText = string.Empty;
										long index = 1L;
										while (index <= items.LongLength)
										{
											itemText = items.GetValue(index).ToString();
											if (itemText == "-2146826273")
											{
												itemText = "#VALUE!";
											}
											builder.Append(itemText);
											if (index < items.Length)
											{
												builder.Append(", ");
											}
											index += 1L;
										}
										builder.Append("}");
										long cacheKey = Utility.NewKey();
										this.ResultCache.Add(cacheKey, builder.ToString());
										CellOutcomes.CellResult cellResult = new CellOutcomes.CellResult(string.Format("[{0} items] {{{1}, {2}, {3}...{4}}}", new object[]
										{
											items.LongLength,
											first,
											second,
											third,
											last
										}), elapsed, false)
										{
											CacheKey = new long?(cacheKey)
										};
										cellResult.SetColumns(new long?(rank));
										cellResult.SetRows(new long?(perRank));
										result = cellResult;
									}
									else
									{
										string joined = "";
										string itemText = string.Empty;
										long index = 1L;
										while (index <= items.LongLength)
										{
											itemText = items.GetValue(index).ToString();
											if (itemText == "-2146826273")
											{
												itemText = "#VALUE!";
											}
											joined += itemText;
											if (index < items.LongLength)
											{
												joined += ", ";
											}
											index += 1L;
										}
										string displayText = string.Empty;
										if (joined.Contains("..."))
										{
											displayText = string.Format("[{0} items] {{{1}}}", items.LongLength, joined);
										}
										else
										{
											displayText = "{" + joined + "}";
										}
										result = new CellOutcomes.CellResult(displayText, elapsed, false);
									}
								}
								else
								{
									// Any other value, such as a number, text or boolean, is shown
									// through ToString.
									result = new CellOutcomes.CellResult(value.ToString(), elapsed, false);
								}
							}
						}
					}
					else
					{
						result = this.EvaluateInTempCell(targetCell, formula, worksheet, stopwatch, elapsed, sheetName, asArray, out usedTempCell);
					}
				}
				catch (Exception ex)
				{
					// Every failure above ends here. The logger is null after ServiceLocator.Kill,
					// so the call is null-conditional.
					ServiceLocator.GetLogger()?.LogError(ex);
					result = new CellOutcomes.CellResult("ERROR", elapsed, false);
				}
				finally
				{
					// Always paired with the SetSuspended(true) call at the start, even when
					// evaluation throws.
					ServiceLocator.GetHost().SetSuspended(false);
				}
			}
			finally
			{
				// The original style is restored only if it was changed above.
				if (switchedStyle)
				{
					ServiceLocator.GetHost().App.ReferenceStyle = referenceStyle;
				}
			}
			return result;
		}

		/// <summary>
		/// Writes the formula into a spare cell on worksheet and reads back that cell's Formula
		/// text. This lets text written with the local list separator come back in the form
		/// Range.Formula reports. It returns false when writing fails or any step throws, leaving
		/// convertedFormula equal to the input. The cell is cleared in finally whether or not
		/// writing succeeded.
		/// </summary>
		public bool TryConvertToCellFormula(string formula, Worksheet worksheet, bool asArray, out string convertedFormula)
		{
			convertedFormula = formula;
			bool result;
			try
			{
				bool addedEquals = false;
				// An '=' is added for writing and stripped from the read-back text, so the output
				// matches the form of the input.
				if (!formula.StartsWith("="))
				{
					formula = "=" + formula;
					addedEquals = true;
				}
				bool wrappedColumns = false;
				// The spare cell is one column right of the used range's last column, on the row
				// just below its last row. With last column 5 and last row 10 it is cell (11, 6).
				long column = RangeExtensions.GetLastColumn(worksheet.UsedRange) + 1;
				// Past the sheet's last column, the cell wraps to column 1 and moves one more row
				// down. Past the last row, it goes back to row 1.
				if (column >= RangeExtensions.GetLongCount(worksheet.Columns))
				{
					column = 1L;
					wrappedColumns = true;
				}
				long row = RangeExtensions.GetLastRow(worksheet.UsedRange) + 1L;
				if (wrappedColumns)
				{
					row += 1L;
				}
				if (row >= RangeExtensions.GetLongCount(worksheet.Rows))
				{
					row = 1L;
				}
				Range cell = worksheet.Cells[row, column] as Range;
				try
				{
					if (asArray)
					{
						// Array formulas are set through SetFormulaArray, whose failures reach the
						// catch. The non-array path reports failure through its return value.
						RangeExtensions.SetFormulaArray(cell, formula);
					}
					else if (!RangeExtensions.TrySetFormulaLocal(cell, formula))
					{
						result = false;
						return result;
					}
					convertedFormula = cell.Formula.ToString();
					if (addedEquals)
					{
						convertedFormula = convertedFormula.TrimStart(new char[]
						{
							'='
						});
					}
					result = true;
				}
				catch
				{
					result = false;
				}
				finally
				{
					try
					{
						// Clearing can fail too. That failure is ignored so the result already set
						// stands.
						cell.Formula = null;
					}
					catch
					{
					}
				}
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Evaluates a formula by writing it into a spare cell beyond the used range, reading its
		/// value and text, and then clearing the cell. Error text that is read back becomes a
		/// descriptive message through the '#' checks. Otherwise the cell's value is returned, or
		/// its text when the value is null. usedTempCell is true only when the formula was set and
		/// TryGetErrorText does not report the value as an error.
		/// </summary>
		public CellOutcomes.CellResult EvaluateInTempCell(Range targetCell, string formula, Worksheet worksheet, Stopwatch stopwatch, TimeSpan elapsed, string sheetName, bool asArray, out bool usedTempCell)
		{
			usedTempCell = false;
			if (worksheet == null)
			{
				// A null worksheet, such as when no sheet matched sheetName, gives an error result
				// without touching any cell.
				return new CellOutcomes.CellResult("ERROR: Worksheet object is null. Please inform support@vendor.example", elapsed, true);
			}
			string convertedFormula;
			if (ServiceLocator.GetHost().ListSeparator != ',' && this.TryConvertToCellFormula(formula, worksheet, asArray, out convertedFormula))
			{
				formula = convertedFormula;
			}
			int toAbsolute = 1;
			string a1Formula;
			try
			{
				if (formula == "=")
				{
					a1Formula = formula;
				}
				else
				{
					// The formula is converted from the current reference style to A1 with
					// absolute references. If the conversion returns the InvalidValue code or
					// throws, the text is used unchanged. A lone "=" is not converted.
					a1Formula = ServiceLocator.GetHost().App.ConvertFormula(formula, ServiceLocator.GetHost().App.ReferenceStyle, XlReferenceStyle.xlA1, toAbsolute, Type.Missing).ToString();
					if (a1Formula == "-2146826273")
					{
						a1Formula = formula;
					}
				}
			}
			catch (Exception)
			{
				a1Formula = formula;
			}
			// Whether an '=' is added depends on the formula before conversion.
			if (!formula.StartsWith("="))
			{
				a1Formula = "=" + a1Formula;
			}
			// The spare cell sits below the last used row and right of the last used column.
			// Unlike in TryConvertToCellFormula, only the row wraps back to 1.
			long row = RangeExtensions.GetLastRow(worksheet.UsedRange) + 1L;
			int column = RangeExtensions.GetLastColumn(worksheet.UsedRange) + 1;
			if (row >= RangeExtensions.GetLongCount(worksheet.Rows))
			{
				row = 1L;
			}
			Range cell = worksheet.Cells[row, column] as Range;
			string cellText = "";
			object cellValue = null;
			bool failed;
			try
			{
				failed = false;
				if (asArray)
				{
					RangeExtensions.SetFormulaArray(cell, a1Formula);
				}
				else if (!RangeExtensions.TrySetFormulaLocal(cell, a1Formula))
				{
					usedTempCell = false;
					failed = true;
					cellText = "#NAME?";
				}
				else
				{
					usedTempCell = true;
				}
				if (!failed)
				{
					cellValue = cell.get_Value(Type.Missing);
					cellText = (string)cell.Text;
					string errorText = string.Empty;
					// The host turns an error value into its text, and usedTempCell is reset
					// because the spare cell gave no usable value.
					if (ServiceLocator.GetHost().TryGetErrorText(cellValue, out errorText))
					{
						usedTempCell = false;
						failed = true;
						cellText = errorText;
					}
				}
				// The spare cell is cleared after reading. The value and text are already held in
				// locals.
				cell.Formula = null;
			}
			catch
			{
				// This text does not start with '#', so none of the error messages below match it.
				cellText = "ERROR setting cellText";
				try
				{
					cell.Formula = null;
				}
				catch
				{
				}
			}
			// The checks run in this order, so text with several markers takes the first match.
			// Text such as #N/A matches none and falls through to the plain return.
			if (cellText.StartsWith("#"))
			{
				if (cellText.Contains("DIV/0"))
				{
					return new CellOutcomes.CellResult("ERROR (#DIV/0!): Divide by zero.", elapsed, true);
				}
				if (cellText.Contains("NAME"))
				{
					return new CellOutcomes.CellResult("ERROR (#NAME): Misspelled formula or named range.", elapsed, true);
				}
				if (cellText.Contains("NUM"))
				{
					return new CellOutcomes.CellResult("ERROR (#NUM!): The result is a number that is too big for Excel to handle.", elapsed, true);
				}
				if (cellText.Contains("REF"))
				{
					return new CellOutcomes.CellResult("ERROR (#REF!): A non-existant cell is being referenced.", elapsed, true);
				}
				if (cellText.Contains("VALUE"))
				{
					return new CellOutcomes.CellResult("ERROR (#VALUE!): A text parameter is being used in a function that expects a numeric parameter.", elapsed, true);
				}
			}
			if (cell.get_Value(Type.Missing) == null && cell.Value2 == null && cellText == "-2.1E+09")
			{
				return new CellOutcomes.CellResult("ERROR: Invalid formula.", elapsed, true);
			}
			// A null value, for example after a failed write, returns the cell text instead.
			if (cellValue == null)
			{
				return new CellOutcomes.CellResult(cellText, elapsed, false);
			}
			return new CellOutcomes.CellResult(cellValue.ToString(), elapsed, false);
		}

		/// <summary>
		/// Int codes for cell errors as this code reads them. GetErrorCodes lists all of them, and
		/// TryMapErrorCode maps each one to its display text.
		/// </summary>
		private enum ExcelError
		{
			DivideByZero = -2146826281,
			NotAvailable = -2146826246,
			UnknownName = -2146826259,
			NullIntersection = -2146826288,
			InvalidNumber = -2146826252,
			InvalidReference = -2146826265,
			InvalidValue = -2146826273
		}
	}
}
