using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Extensions;
using JalbeVex.CommonForExcelAddins.Parsers;
using Microsoft.Office.Interop.Excel;

namespace JalbeVex.Common.Parsers
{
	/// <summary>
	/// The token model of a parsed Excel formula. GraphProcessor lexes the text into FormulaPieces
	/// and builds the Token tree from them.
	/// </summary>
	public static class FormulaParser
	{
		public enum ExcelFormulaTokenType
		{
			Operand,
			Function,
			Subexpression,
			Argument,
			OperatorPrefix,
			OperatorInfix,
			OperatorPostfix,
			FunctionOpenBracket,
			ParameterGFH,
			DataTable
		}

		/// <summary>
		/// One lexed piece of the formula text [Start, End). A function name has kind KnownFunction
		/// when it is one of the known worksheet functions. IsExternal marks a reference into another
		/// workbook (or a 3-D reference): it must be read from its text, not through a live Range.
		/// </summary>
		public sealed class FormulaPiece
		{
			public readonly ExcelFormulaTokenType Type;

			public readonly string Value;

			public readonly bool IsExternal;

			internal readonly int Start;

			internal readonly int End;

			private readonly FormulaTokenKind kind;

			internal FormulaPiece(ExcelFormulaTokenType type, FormulaTokenKind kind, string value, int start, int end, bool external)
			{
				Type = type;
				this.kind = kind;
				Value = value;
				Start = start;
				End = end;
				IsExternal = external;
			}

			public FormulaTokenKind GetKind()
			{
				return kind;
			}
		}

		/// <summary>
		/// A node of the formula tree. The root has no tokenType; its children are the formula's
		/// tokens in text order. Function, Subexpression and ParameterGFH nodes hold their inner
		/// tokens; tokenLeft/tokenRight are the node's span [left, right) in the formula text.
		/// </summary>
		public class Token : IDisposable
		{
			public ExcelFormulaTokenType? tokenType;

			public FormulaTokenKind tokenSubType;

			public string tokenOriginalValue = "";

			public int tokenLeft;

			public int tokenRight;

			public List<Token> ListOfToken = new List<Token>();

			public FormulaPiece tokenPiece;

			public string tokenKey;

			internal Token owner;

			internal Range cell;

			/// <summary>
			/// The token this one feeds into: the next token of the same list, so in A1^(1/n)
			/// A1 leads to "^" and "^" to "(1/n)". Null for the last token of a list.
			/// </summary>
			public Token FindParent()
			{
				if (owner == null)
				{
					return null;
				}
				int index = owner.ListOfToken.IndexOf(this);
				return index + 1 < owner.ListOfToken.Count ? owner.ListOfToken[index + 1] : null;
			}

			/// <summary>
			/// Of a structured reference: the table named before '[', or the table holding the
			/// formula cell for "[@Col]".
			/// </summary>
			public string GetTableName()
			{
				int bracket = tokenOriginalValue.IndexOf('[');
				return bracket > 0 ? tokenOriginalValue.Substring(0, bracket) : cell.ListObject.Name;
			}

			/// <summary>
			/// Of a structured reference: the sheet-qualified address of the cells it names, e.g.
			/// "Sheet1!C5" for Table1[@Qty] written in row 5.
			/// </summary>
			public string GetCellReference()
			{
				string name = GetTableName();
				int bracket = tokenOriginalValue.IndexOf('[');
				string spec = tokenOriginalValue.Substring(bracket + 1, tokenOriginalValue.Length - bracket - 2);
				bool thisRow = spec.StartsWith("@");
				spec = spec.TrimStart('@');
				List<string> items = (spec.StartsWith("[") ? Regex.Matches(spec, @"\[((?:'.|[^\]])*)\]").Cast<Match>().Select(m => m.Groups[1].Value) : new[] { spec })
					.Select(s => Regex.Replace(s.Trim(), "'(.)", "$1")).Where(s => s != "").ToList();
				thisRow |= items.Remove("#This Row");
				List<string> columns = items.Where(s => !s.StartsWith("#")).ToList();
				ListObject table = ((Workbook)cell.Worksheet.Parent).Worksheets.Cast<Worksheet>().SelectMany(sheet => sheet.ListObjects.Cast<ListObject>())
					.FirstOrDefault(listObject => string.Equals(listObject.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new Exception("Table not found: " + name);
				Range range = items.Contains("#All") ? table.Range : items.Contains("#Headers") ? table.HeaderRowRange : items.Contains("#Totals") ? table.TotalsRowRange : table.DataBodyRange;
				if (columns.Count > 0)
				{
					range = cell.Application.Intersect(range, range.Worksheet.get_Range(table.ListColumns[columns[0]].Range, table.ListColumns[columns[columns.Count - 1]].Range));
				}
				if (thisRow)
				{
					range = cell.Application.Intersect(range, cell.EntireRow);
				}
				string sheetName = range.Worksheet.Name.Replace("'", "''");
				return (GroupingCharacterRules.CanBeUnquoted(sheetName) ? sheetName : "'" + sheetName + "'") + "!" + range.get_Address(false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
			}

			/// <summary>
			/// Drops the children and the cell; safe to call more than once.
			/// </summary>
			public void Dispose()
			{
				cell = null;
				ListOfToken.Clear();
			}
		}

		/// <summary>
		/// A function call node: [FunctionOpenBracket, ParameterGFH, (Argument, ParameterGFH)...,
		/// closing Function token].
		/// </summary>
		public sealed class FunctionToken : Token
		{
			public IEnumerable<Token> Arguments => ListOfToken.Where(t => t.tokenType == ExcelFormulaTokenType.ParameterGFH);
		}
	}
}
