/*
 * Turns a cell-reference token into display text for an equation view. The text can be the
 * reference's address, a mapped name, its shown or computed value, a table header, or the text of
 * the cell to its left or above. GetRangeText first resolves the token into a sheet name, an R1C1
 * and a full address, the cell text and a position, either through an external reference object or
 * a live Range. It then switches on the requested style. Name and neighbour texts are swapped for
 * a single character when they match a key in the lazily built Greek table. An empty result
 * retries once with the fallback style, and after that ends in ResolveReference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using JalbeVex;
using JalbeVex.Common;
using static JalbeVex.Common.Parsers.FormulaParser;
using JalbeVex.Common.Services.Enums;
using Microsoft.Office.Interop.Excel;
using FormulaEvaluation;
using FormulaResults;
using Extensions;
using MathViewInterop;
using ExcelAddinHelpers;
using MathViewRangeStyles = JalbeVex.Common.Services.Enums.SettingsEnums.MathViewRangeStyles;
using DecimalPlaceRules = JalbeVex.Common.Utility.DecimalPlaceRules;

namespace ClipboardTools
{
	internal static class RangeFormatter
	{
		/// <summary>
		/// Null until GetGreekLetters first runs, then reused for every later lookup.
		/// </summary>
		private static Dictionary<string, string> greekLetters;

		/// <summary>
		/// Keys are exact and case-sensitive, so callers turn their text fully upper or lower case
		/// before the lookup. Dictionary.Add throws on a repeated key, so each new entry needs an
		/// unused name.
		/// </summary>
		public static Dictionary<string, string> GetGreekLetters()
		{
			if (greekLetters == null)
			{
				greekLetters = new Dictionary<string, string>();
				greekLetters.Add("alpha", CharFromHex("03B1"));
				greekLetters.Add("beta", CharFromHex("03B2"));
				greekLetters.Add("gamma", CharFromHex("03B3"));
				greekLetters.Add("delta", CharFromHex("03B4"));
				greekLetters.Add("varepsilon", CharFromHex("03F5"));
				greekLetters.Add("epsilon", CharFromHex("03B5"));
				greekLetters.Add("zeta", CharFromHex("03B6"));
				greekLetters.Add("vartheta", CharFromHex("03D1"));
				greekLetters.Add("theta", CharFromHex("03B8"));
				greekLetters.Add("iota", CharFromHex("03B9"));
				greekLetters.Add("kappa", CharFromHex("03BA"));
				greekLetters.Add("lambda", CharFromHex("03BB"));
				greekLetters.Add("mu", CharFromHex("03BC"));
				greekLetters.Add("nu", CharFromHex("03BD"));
				greekLetters.Add("xi", CharFromHex("03BE"));
				greekLetters.Add("omicron", CharFromHex("03BF"));
				greekLetters.Add("varpi", CharFromHex("03D6"));
				greekLetters.Add("pi", CharFromHex("03C0"));
				greekLetters.Add("varphi", CharFromHex("03C6"));
				greekLetters.Add("phi", CharFromHex("03D5"));
				greekLetters.Add("varrho", CharFromHex("03F1"));
				greekLetters.Add("rho", CharFromHex("03C1"));
				greekLetters.Add("varsigma", CharFromHex("03C2"));
				greekLetters.Add("sigma", CharFromHex("03C3"));
				greekLetters.Add("tau", CharFromHex("03C4"));
				greekLetters.Add("upsilon", CharFromHex("03C5"));
				greekLetters.Add("chi", CharFromHex("03C7"));
				greekLetters.Add("psi", CharFromHex("03C8"));
				greekLetters.Add("omega", CharFromHex("03C9"));
				greekLetters.Add("eta", CharFromHex("03B7"));
				greekLetters.Add("ALPHA", CharFromHex("0391"));
				greekLetters.Add("BETA", CharFromHex("0392"));
				greekLetters.Add("GAMMA", CharFromHex("0393"));
				greekLetters.Add("DELTA", CharFromHex("0394"));
				greekLetters.Add("EPSILON", CharFromHex("0395"));
				greekLetters.Add("ZETA", CharFromHex("0396"));
				greekLetters.Add("THETA", CharFromHex("0398"));
				greekLetters.Add("IOTA", CharFromHex("0399"));
				greekLetters.Add("KAPPA", CharFromHex("039A"));
				greekLetters.Add("LAMBDA", CharFromHex("039B"));
				greekLetters.Add("MU", CharFromHex("039C"));
				greekLetters.Add("NU", CharFromHex("039D"));
				greekLetters.Add("XI", CharFromHex("039E"));
				greekLetters.Add("OMICRON", CharFromHex("039F"));
				greekLetters.Add("PI", CharFromHex("03A0"));
				greekLetters.Add("PHI", CharFromHex("03A6"));
				greekLetters.Add("RHO", CharFromHex("03A1"));
				greekLetters.Add("SIGMA", CharFromHex("03A3"));
				greekLetters.Add("TAU", CharFromHex("03A4"));
				greekLetters.Add("UPSILON", CharFromHex("03A5"));
				greekLetters.Add("CHI", CharFromHex("03A7"));
				greekLetters.Add("PSI", CharFromHex("03A8"));
				greekLetters.Add("OMEGA", CharFromHex("03A9"));
				greekLetters.Add("ETA", CharFromHex("0397"));
			}
			return greekLetters;
		}

		/// <summary>
		/// The fallback style is used only when the chosen style gives empty or whitespace text.
		/// The recursive call passes null as the fallback, so at most two styles are tried before
		/// the plain reference is returned.
		/// </summary>
		public static string GetRangeText(Range sourceRange, Token token, MathViewRangeStyles rangeStyle, MathViewRangeStyles? fallbackStyle, string activeSheetName, DecimalPlaceRules decimalPlaceRules, Dictionary<string, string> nameMap, bool convertToEquation, bool useSubscripts = true)
		{
			string input = token.tokenPiece.Value.Trim();
			string rangeSheetName;
			string r1c1Address;
			string fullAddress;
			string cellText;
			long column;
			long row;
			Range range = null;
			// External tokens are resolved without a live Range, so range stays null here. Input
			// is replaced by the resolved R1C1 address, so later lookups and ResolveReference see
			// that form.
			if (token.tokenPiece.IsExternal)
			{
				ExcelWorksheetFunctions.ExcelRangeReference reference = new ExcelWorksheetFunctions.ExcelRangeReference(input);
				rangeSheetName = reference.SheetName;
				r1c1Address = reference.ResolvedAddress;
				fullAddress = reference.DisplayAddress;
				cellText = reference.Text.Trim();
				column = reference.Column;
				row = reference.Row;
				input = r1c1Address;
			}
			else
			{
				// A reference with a sheet prefix is resolved through Application. One without a
				// prefix resolves on the source cell's own worksheet.
				range = ((!input.Contains("!")) ? sourceRange.Worksheet.get_Range(input) : sourceRange.Application.get_Range(input));
				rangeSheetName = RangeExtensions.GetSheetName(range);
				r1c1Address = range.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlR1C1].Replace("$", "");
				// Dollar signs are removed so absolute markers never show in the displayed
				// address.
				fullAddress = RangeExtensions.GetFullAddress(range).Replace("$", "");
				cellText = range.Text.ToString().Trim();
				column = range.Column;
				row = range.Row;
			}
			string result = string.Empty;
			switch (rangeStyle)
			{
			case MathViewRangeStyles.Address:
				result = ResolveReference(input, convertToEquation);
				break;
			case MathViewRangeStyles.Name:
			{
				string mappedName;
				string name = string.Empty;
				// External tokens use their display address as the name. Local ones get a name
				// only when nameMap has an entry, otherwise name stays empty and the fallback or
				// the address takes over after the switch.
				if (token.tokenPiece.IsExternal)
				{
					name = fullAddress;
				}
				else if (TryGetMappedName(input, activeSheetName, nameMap, out mappedName))
				{
					name = GetNameOrAddress(input, activeSheetName, nameMap, convertToEquation);
				}
				if (!string.IsNullOrWhiteSpace(name))
				{
					// The lookup key is the name after RemoveLeading with a backslash, then fully
					// upper-cased if its first letter is upper case, otherwise lower-cased. For
					// example, "Alpha" becomes "ALPHA" and "beta" stays "beta".
					string letterKey = GroupingCharacterRules.RemoveLeading(name, '\\');
					if (!string.IsNullOrWhiteSpace(letterKey) && char.IsUpper(letterKey[0]))
					{
						letterKey = letterKey.ToUpperInvariant();
					}
					else
					{
						letterKey = letterKey.ToLowerInvariant();
					}
					// On a match the whole name becomes one character. Otherwise the original name
					// is kept, not the case-changed key.
					result = ((!GetGreekLetters().ContainsKey(letterKey)) ? name : GetGreekLetters()[letterKey]);
				}
				break;
			}
			case MathViewRangeStyles.FormattedValue:
			{
				CellOutcomes.CellResult cellResult = ServiceLocator.GetHost().ResolveRange(sourceRange, input, false, activeSheetName, out _);
				// An error or reference result that is not a single cell shows an address instead
				// of a value. That is the short R1C1 form when its sheet matches the active sheet,
				// ignoring case, and the full address otherwise.
				if (cellResult.IsErrorOrReference() && !cellResult.IsSingleCell())
				{
					result = ((string.Compare(rangeSheetName, activeSheetName, StringComparison.OrdinalIgnoreCase) == 0) ? r1c1Address : fullAddress);
				}
				else
				{
					result = cellText;
				}
				break;
			}
			case MathViewRangeStyles.Value:
			{
				// External references skip host resolution and use the cell's displayed text.
				if (token.tokenPiece.IsExternal)
				{
					result = cellText;
					break;
				}
				CellOutcomes.CellResult valueResult = ServiceLocator.GetHost().ResolveRange(sourceRange, input, false, activeSheetName, out _);
				if (valueResult.IsErrorOrReference() && !valueResult.IsSingleCell())
				{
					result = ((string.Compare(rangeSheetName, activeSheetName, StringComparison.OrdinalIgnoreCase) == 0) ? r1c1Address : fullAddress);
				}
				else if (GroupingCharacterRules.IsNumeric(valueResult.Text))
				{
					result = valueResult.Text;
					result = Utility.FormatValue(result, decimalPlaceRules);
				}
				else
				{
					result = $"\"'{valueResult.Text}'\"";
				}
				break;
			}
			default:
			{
				// Any style other than the four neighbour styles must be TableHeader, and any
				// other style throws.
				if (rangeStyle != MathViewRangeStyles.CellToLeft && rangeStyle != MathViewRangeStyles.CellToLeftAllowFormulas && rangeStyle != MathViewRangeStyles.CellAbove && rangeStyle != MathViewRangeStyles.CellAboveAllowFormulas)
				{
					if (rangeStyle == MathViewRangeStyles.TableHeader)
					{
						Range headerCell = RangeExtensions.GetHeaderCell(range);
						// With no header cell and no fallback, the address is used. With a
						// fallback, result stays empty so the check after the switch retries with
						// it.
						if (headerCell == null)
						{
							if (!fallbackStyle.HasValue)
							{
								result = ResolveReference(input, convertToEquation);
							}
						}
						else if (useSubscripts)
						{
							result = RangeExtensions.GetTextWithSubscripts(headerCell, false);
						}
						else
						{
							result = ((headerCell.Value == null) ? "" : headerCell.Value.ToString());
						}
						break;
					}
					throw new NotImplementedException("RangeStyle not handled yet: " + rangeStyle);
				}
				string neighbourText = "";
				// No neighbour text is looked up in column 1 (left) or row 1 (above). The result then
				// comes from the fallback or the address.
				if ((rangeStyle == MathViewRangeStyles.CellToLeft || rangeStyle == MathViewRangeStyles.CellToLeftAllowFormulas) ? column > 1 : row > 1)
				{
					if (token.tokenPiece.IsExternal)
					{
						string neighbourAddress = string.Empty;
						// The sheet part before '!' is kept and an R1C1 cell one column left or
						// one row up is written. For row 5, column 3 this gives prefix!R5C2 for
						// the left cell or prefix!R4C3 for the cell above.
						neighbourAddress = ((rangeStyle != MathViewRangeStyles.CellToLeft && rangeStyle != MathViewRangeStyles.CellToLeftAllowFormulas) ? ((rangeStyle == MathViewRangeStyles.CellAbove || rangeStyle == MathViewRangeStyles.CellAboveAllowFormulas) ? $"{input.Substring(0, input.IndexOf("!"))}!R{row - 1}C{column}" : throw new NotImplementedException($"Unexpected rangeStyle: {rangeStyle}")) : $"{input.Substring(0, input.IndexOf("!"))}!R{row}C{column - 1}");
						neighbourText = ExcelWorksheetFunctions.EvaluateMacro(neighbourAddress);
					}
					else
					{
						Range neighbourCell = null;
						switch (rangeStyle)
						{
						case MathViewRangeStyles.CellToLeft:
						case MathViewRangeStyles.CellToLeftAllowFormulas:
							neighbourCell = range.get_Offset(0, -1);
							break;
						case MathViewRangeStyles.CellAbove:
						case MathViewRangeStyles.CellAboveAllowFormulas:
							neighbourCell = range.get_Offset(-1, 0);
							break;
						default:
							throw new NotImplementedException($"Unexpected rangeStyle: {rangeStyle}");
						}
						if (useSubscripts)
						{
							// Formulas are allowed in the neighbour text only for the two
							// AllowFormulas variants.
							bool allowFormulas = rangeStyle == MathViewRangeStyles.CellToLeftAllowFormulas || rangeStyle == MathViewRangeStyles.CellAboveAllowFormulas;
							neighbourText = RangeExtensions.GetTextWithSubscripts(neighbourCell, allowFormulas);
						}
						else
						{
							neighbourText = ((neighbourCell.Value == null) ? "" : neighbourCell.Value.ToString());
						}
					}
				}
				if (!string.IsNullOrWhiteSpace(neighbourText))
				{
					// Trailing spaces, '=' and ':' are cut, so labels like "x = " or "Length:"
					// become "x" and "Length" before the Greek lookup.
					neighbourText = neighbourText.TrimEnd(' ', '=', ':').Trim();
					string letterKey = GroupingCharacterRules.RemoveLeading(neighbourText, '\\');
					if (!string.IsNullOrWhiteSpace(letterKey) && char.IsUpper(letterKey[0]))
					{
						letterKey = letterKey.ToUpperInvariant();
					}
					else
					{
						letterKey = letterKey.ToLowerInvariant();
					}
					result = ((!GetGreekLetters().ContainsKey(letterKey)) ? neighbourText : GetGreekLetters()[letterKey]);
				}
				else if (!fallbackStyle.HasValue)
				{
					result = ResolveReference(input, convertToEquation);
				}
				break;
			}
			}
			if (string.IsNullOrWhiteSpace(result))
			{
				if (fallbackStyle.HasValue)
				{
					return GetRangeText(sourceRange, token, fallbackStyle.Value, null, activeSheetName, decimalPlaceRules, nameMap, convertToEquation, useSubscripts);
				}
				return ResolveReference(input, convertToEquation);
			}
			return result;
		}

		/// <summary>
		/// When converting, a reference such as Sheet1!A1 is split into the prefix "Sheet1!" and
		/// the cell part "A1", then passed to EquationConverter. Without a '!' the prefix is empty.
		/// When not converting, the reference is returned unchanged.
		/// </summary>
		public static string ResolveReference(string reference, bool convertToEquation)
		{
			string result;
			if (convertToEquation)
			{
				string sheetPrefix = ((!reference.Contains("!")) ? "" : (reference.Split('!')[0] + "!"));
				string input = (reference.Contains("!") ? reference.Split('!')[1] : reference);
				result = EquationConverter.FormatAddressWithPrefix(input, sheetPrefix);
			}
			else
			{
				result = reference;
			}
			return result;
		}

		/// <summary>
		/// The key is the reference in lower case, prefixed with "sheetName!" when it has no '!'
		/// and sheetName isn't blank. sheetName itself keeps its case, so B2 on sheet Data looks up
		/// "Data!b2" using the map's own comparer.
		/// </summary>
		public static bool TryGetMappedName(string reference, string sheetName, Dictionary<string, string> nameMap, out string mappedName)
		{
			mappedName = null;
			string text = reference.ToLower();
			if (!text.Contains("!") && !string.IsNullOrWhiteSpace(sheetName))
			{
				text = $"{sheetName}!{text}";
			}
			if (nameMap.ContainsKey(text))
			{
				mappedName = nameMap[text];
				return true;
			}
			return false;
		}

		/// <summary>
		/// A mapped name wins. Otherwise the address is formatted as ResolveReference does when
		/// convertToEquation is set, or returned as given.
		/// </summary>
		public static string GetNameOrAddress(string reference, string sheetName, Dictionary<string, string> nameMap, bool convertToEquation)
		{
			string mappedName;
			if (TryGetMappedName(reference, sheetName, nameMap, out mappedName))
			{
				reference = mappedName;
				return reference;
			}
			if (convertToEquation)
			{
				string sheetPrefix = ((!reference.Contains("!")) ? "" : (reference.Split('!')[0] + "!"));
				string input = (reference.Contains("!") ? reference.Split('!')[1] : reference);
				GroupingCharacterRules.SplitAddress(input, out List<string> _, out List<string> _);
				return EquationConverter.FormatAddressWithPrefix(input, sheetPrefix);
			}
			return reference;
		}

		/// <summary>
		/// The hex digits are parsed and cast to one UTF-16 char, so each code must fit in four hex
		/// digits.
		/// </summary>
		private static string CharFromHex(string hexCode)
		{
			return ((char)int.Parse(hexCode, NumberStyles.AllowHexSpecifier)).ToString();
		}
	}
}
