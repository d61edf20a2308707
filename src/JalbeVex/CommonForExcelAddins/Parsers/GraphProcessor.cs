using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Excel;
using JalbeVex.Common.Services;
using static JalbeVex.Common.Parsers.FormulaParser;

namespace JalbeVex.CommonForExcelAddins.Parsers
{
	/// <summary>
	/// Token sub-types, in the order of the common Excel formula token model; KnownFunction marks the
	/// name of a known worksheet function.
	/// </summary>
	public enum FormulaTokenKind
	{
		Nothing,
		Start,
		Stop,
		Text,
		Number,
		Logical,
		Error,
		Range,
		Math,
		Concatenation,
		Intersection,
		Union,
		KnownFunction
	}

	/// <summary>
	/// Parses an Excel formula (en-US syntax, ',' between arguments) into the token tree that
	/// UnicodeMathEquationProcessor writes out. Each list holds its tokens in text order; Excel's
	/// precedence is left to the reader of that order, except that a negated base of "^" is
	/// grouped ("-A1^2" is (-A1)^2 in Excel) and an intersection (space) operator holds its two
	/// operands. Parse records one EquationPart per reference in Parts: cell references, defined
	/// names (from <c>defaults</c>, the workbook's lower-case names) and structured references;
	/// and in FunctionCalls the calls of the known worksheet functions (<c>functions</c>, lower case).
	/// </summary>
	public sealed class GraphProcessor
	{
		private const string Cell = @"\$?[A-Za-z]{1,3}\$?\d+";

		private static readonly Regex Reference = new Regex(@"\G(?<sheet>(?:'(?:[^']|'')+'|(?:\[[^\]]+\])?[\p{L}\p{N}_.\\]+(?::[\p{L}\p{N}_.\\]+)?)!)?(?:(?<ref>" + Cell + "(?::" + Cell + @")?|\$?[A-Za-z]{1,3}:\$?[A-Za-z]{1,3}|\$?\d+:\$?\d+|#REF!)(?![\p{L}\p{N}_.?\\(])|(?<name>[\p{L}_\\][\p{L}\p{N}_.?\\]*))");

		private static readonly Regex Literal = new Regex(@"\G(?:""(?:[^""]|"""")*""|\{(?:""(?:[^""]|"""")*""|[^}""])*\}|#(?:NULL!|DIV/0!|VALUE!|REF!|NAME\?|NUM!|N/A|GETTING_DATA|SPILL!|CALC!))", RegexOptions.IgnoreCase);

		private static readonly Regex Number = new Regex(@"\G(?:\d+\.?\d*|\.\d+)(?:[eE][+-]?\d+)?");

		private static readonly Regex Operator = new Regex(@"\G(?:<>|<=|>=|[-+*/^&=<>%:#@])");

		private readonly IExcelStatus status;

		private readonly string formula;

		private readonly int start;

		private readonly List<string> sheetNames;

		private readonly Range cell;

		private readonly HashSet<string> defaults;

		private readonly HashSet<string> functions;

		private readonly List<FormulaPiece> pieces = new List<FormulaPiece>();

		private int next;

		private int keys;

		public List<EquationPart> Parts = new List<EquationPart>();

		public List<FunctionToken> FunctionCalls = new List<FunctionToken>();

		/// <summary>
		/// The formula is read from <paramref name="position"/>, which is moved past a leading
		/// '='. Every caller passes false and null for the last two arguments; the parser needs
		/// nothing from them.
		/// </summary>
		public GraphProcessor(IExcelStatus status, ref string formula, ref int position, List<string> sheetNames, Range cell, HashSet<string> defaults, HashSet<string> functions, bool flag, object state)
		{
			formula = formula ?? "";
			if (position < formula.Length && formula[position] == '=')
			{
				position++;
			}
			this.status = status;
			this.formula = formula;
			start = position;
			this.sheetNames = sheetNames;
			this.cell = cell;
			this.defaults = defaults;
			this.functions = functions;
		}

		/// <summary>
		/// Builds the tree (the root token has no tokenType) and fills Parts and FunctionCalls. Throws on
		/// text that is no formula. Every caller passes (false, true); the flags change nothing.
		/// </summary>
		public Token Parse(bool flag, bool flag2)
		{
			Lex();
			Parts = new List<EquationPart>();
			FunctionCalls = new List<FunctionToken>();
			next = 0;
			keys = 0;
			Token root = new Token { tokenLeft = start, tokenRight = formula.Length };
			Fill(root);
			if (next < pieces.Count)
			{
				throw new FormatException($"Unexpected ')' at position {pieces[next].Start} in {formula}");
			}
			Finish(root);
			return root;
		}

		private void Lex()
		{
			pieces.Clear();
			Stack<bool> inFunction = new Stack<bool>();
			int p = start;
			while (p < formula.Length)
			{
				int s = p;
				char c = formula[p];
				FormulaPiece last = pieces.LastOrDefault();
				bool afterOperand = last != null && (last.Type == ExcelFormulaTokenType.Operand || last.Type == ExcelFormulaTokenType.OperatorPostfix || last.GetKind() == FormulaTokenKind.Stop);
				Match m;
				if (char.IsWhiteSpace(c))
				{
					while (++p < formula.Length && char.IsWhiteSpace(formula[p]))
					{
					}
					if (afterOperand && p < formula.Length && (char.IsLetterOrDigit(formula[p]) || "$'([_\\".IndexOf(formula[p]) >= 0))
					{
						Add(ExcelFormulaTokenType.OperatorInfix, FormulaTokenKind.Intersection, s, p);
					}
				}
				else if (c == '(')
				{
					inFunction.Push(false);
					Add(ExcelFormulaTokenType.Subexpression, FormulaTokenKind.Start, s, ++p);
				}
				else if (c == ')')
				{
					Add(inFunction.Count > 0 && inFunction.Pop() ? ExcelFormulaTokenType.Function : ExcelFormulaTokenType.Subexpression, FormulaTokenKind.Stop, s, ++p);
				}
				else if (c == ',')
				{
					bool argument = inFunction.Count > 0 && inFunction.Peek();
					Add(argument ? ExcelFormulaTokenType.Argument : ExcelFormulaTokenType.OperatorInfix, argument ? FormulaTokenKind.Nothing : FormulaTokenKind.Union, s, ++p);
				}
				else if ((m = Literal.Match(formula, p)).Success)
				{
					Add(ExcelFormulaTokenType.Operand, c == '"' ? FormulaTokenKind.Text : c == '#' ? FormulaTokenKind.Error : FormulaTokenKind.Nothing, s, p += m.Length);
				}
				else if ((m = Reference.Match(formula, p)).Success)
				{
					p += m.Length;
					string sheet = m.Groups["sheet"].Value;
					string body = m.Value.Substring(sheet.Length);
					if (p < formula.Length && formula[p] == '(')
					{
						inFunction.Push(true);
						Add(ExcelFormulaTokenType.Function, functions.Contains(m.Value.ToLower()) ? FormulaTokenKind.KnownFunction : FormulaTokenKind.Start, s, p);
						Add(ExcelFormulaTokenType.FunctionOpenBracket, FormulaTokenKind.Start, p, ++p);
					}
					else if (p < formula.Length && formula[p] == '[' && m.Groups["name"].Success)
					{
						p = AddTable(s, p);
					}
					else if (sheet == "" && (body.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || body.Equals("FALSE", StringComparison.OrdinalIgnoreCase)))
					{
						Add(ExcelFormulaTokenType.Operand, FormulaTokenKind.Logical, s, p);
					}
					else
					{
						bool reference = m.Groups["ref"].Success || sheet != "" || defaults.Contains(body.ToLower());
						string sheetName = sheet.TrimEnd('!');
						sheetName = sheetName.StartsWith("'") ? sheetName.Substring(1, sheetName.Length - 2).Replace("''", "'") : sheetName;
						bool external = sheet != "" && (sheet.Contains("[") || !sheetNames.Contains(sheetName, StringComparer.OrdinalIgnoreCase));
						pieces.Add(new FormulaPiece(ExcelFormulaTokenType.Operand, reference ? FormulaTokenKind.Range : FormulaTokenKind.Nothing, m.Value, s, p, external));
					}
				}
				else if ((m = Number.Match(formula, p)).Success)
				{
					Add(ExcelFormulaTokenType.Operand, FormulaTokenKind.Number, s, p += m.Length);
				}
				else if ((m = Operator.Match(formula, p)).Success)
				{
					string op = m.Value;
					p += op.Length;
					if (op == "@" || !afterOperand && (op == "+" || op == "-"))
					{
						Add(ExcelFormulaTokenType.OperatorPrefix, FormulaTokenKind.Math, s, p);
					}
					else if (op == "%" || op == "#")
					{
						Add(ExcelFormulaTokenType.OperatorPostfix, FormulaTokenKind.Math, s, p);
					}
					else
					{
						Add(ExcelFormulaTokenType.OperatorInfix, op == "&" ? FormulaTokenKind.Concatenation : op == ":" ? FormulaTokenKind.Nothing : "+-*/^".Contains(op) ? FormulaTokenKind.Math : FormulaTokenKind.Logical, s, p);
					}
				}
				else if (c == '[')
				{
					p = AddTable(s, p);
				}
				else
				{
					throw new FormatException($"Unexpected '{c}' at position {p} in {formula}");
				}
			}
		}

		private void Add(ExcelFormulaTokenType type, FormulaTokenKind kind, int s, int e)
		{
			pieces.Add(new FormulaPiece(type, kind, formula.Substring(s, e - s), s, e, false));
		}

		/// <summary>
		/// A structured reference from s; p is at its '['. Adds the table's start and stop pieces
		/// and returns the position after the closing ']'.
		/// </summary>
		private int AddTable(int s, int p)
		{
			for (int depth = 0; p < formula.Length; p++)
			{
				if (formula[p] == '\'')
				{
					p++;
				}
				else if (formula[p] == '[')
				{
					depth++;
				}
				else if (formula[p] == ']' && --depth == 0)
				{
					Add(ExcelFormulaTokenType.DataTable, FormulaTokenKind.Start, s, ++p);
					Add(ExcelFormulaTokenType.DataTable, FormulaTokenKind.Stop, p, p);
					return p;
				}
			}
			throw new FormatException($"Unclosed '[' at position {s} in {formula}");
		}

		/// <summary>
		/// Adds the tokens of one list to owner, up to the ')' or ',' that ends it.
		/// </summary>
		private void Fill(Token owner)
		{
			while (next < pieces.Count && pieces[next].Type != ExcelFormulaTokenType.Argument && (pieces[next].GetKind() != FormulaTokenKind.Stop || pieces[next].Type == ExcelFormulaTokenType.DataTable))
			{
				Token token = Node(pieces[next++]);
				owner.ListOfToken.Add(token);
				if (token.tokenType == ExcelFormulaTokenType.Function)
				{
					token.ListOfToken.Add(Node(pieces[next++]));
					while (true)
					{
						Token parameter = new Token { tokenType = ExcelFormulaTokenType.ParameterGFH, tokenLeft = pieces[next - 1].End };
						Fill(parameter);
						parameter.tokenRight = next < pieces.Count ? pieces[next].Start : formula.Length;
						if (parameter.ListOfToken.Count > 0 || token.ListOfToken.Count > 1 || next < pieces.Count && pieces[next].Type == ExcelFormulaTokenType.Argument)
						{
							token.ListOfToken.Add(parameter);
						}
						if (next == pieces.Count)
						{
							break;
						}
						Token separator = Node(pieces[next++]);
						token.ListOfToken.Add(separator);
						if (separator.tokenType != ExcelFormulaTokenType.Argument)
						{
							break;
						}
					}
				}
				else if (token.tokenType == ExcelFormulaTokenType.Subexpression)
				{
					Fill(token);
					if (next < pieces.Count)
					{
						token.ListOfToken.Add(Node(pieces[next++]));
					}
				}
			}
			Regroup(owner.ListOfToken);
		}

		private Token Node(FormulaPiece piece)
		{
			Token token = piece.Type == ExcelFormulaTokenType.Function && piece.GetKind() != FormulaTokenKind.Stop ? new FunctionToken() : new Token();
			token.tokenType = piece.Type;
			token.tokenSubType = piece.GetKind() == FormulaTokenKind.KnownFunction ? FormulaTokenKind.Start : piece.GetKind();
			token.tokenOriginalValue = piece.Value;
			token.tokenLeft = piece.Start;
			token.tokenRight = piece.End;
			token.tokenPiece = piece;
			token.cell = piece.Type == ExcelFormulaTokenType.DataTable ? cell : null;
			return token;
		}

		/// <summary>
		/// An intersection operator takes its two neighbours as children; prefix operators before
		/// an operand that is raised to a power are grouped with it in a Subexpression.
		/// </summary>
		private static void Regroup(List<Token> list)
		{
			for (int k = 1; k + 1 < list.Count; k++)
			{
				if (list[k].tokenSubType == FormulaTokenKind.Intersection && list[k].ListOfToken.Count == 0)
				{
					list[k].ListOfToken.Add(list[k - 1]);
					list[k].ListOfToken.Add(list[k + 1]);
					list.RemoveAt(k + 1);
					list.RemoveAt(k - 1);
					k--;
				}
			}
			for (int k = 0; k < list.Count; k++)
			{
				int j = k;
				while (j < list.Count && list[j].tokenType == ExcelFormulaTokenType.OperatorPrefix)
				{
					j++;
				}
				if (j > k && j + 1 < list.Count && list[j + 1].tokenType == ExcelFormulaTokenType.OperatorInfix && list[j + 1].tokenOriginalValue == "^")
				{
					Token group = new Token { tokenType = ExcelFormulaTokenType.Subexpression, tokenSubType = FormulaTokenKind.Start, tokenOriginalValue = "(", tokenLeft = list[k].tokenLeft, tokenRight = list[j].tokenRight };
					group.ListOfToken.AddRange(list.GetRange(k, j - k + 1));
					group.ListOfToken.Add(new Token { tokenType = ExcelFormulaTokenType.Subexpression, tokenSubType = FormulaTokenKind.Stop, tokenOriginalValue = ")", tokenLeft = list[j].tokenRight, tokenRight = list[j].tokenRight });
					list.RemoveRange(k, j - k + 1);
					list.Insert(k, group);
				}
			}
		}

		/// <summary>
		/// Gives every token its key and owner, and records the parts and function calls in text
		/// order. Structured references are resolved through Excel, so not while it is in edit mode.
		/// </summary>
		private void Finish(Token token)
		{
			token.tokenKey = (keys++).ToString();
			if (token.tokenType == ExcelFormulaTokenType.Operand && token.tokenSubType == FormulaTokenKind.Range)
			{
				Parts.Add(new EquationPart(EquationPart.Colour.green, token.tokenOriginalValue, token.tokenLeft, token.tokenRight - token.tokenLeft, token.tokenRight, token.tokenLeft, token));
			}
			else if (token.tokenType == ExcelFormulaTokenType.DataTable && token.tokenSubType == FormulaTokenKind.Start && !status.IsExcelInEditMode)
			{
				Parts.Add(new EquationPart(EquationPart.Colour.green, token.GetCellReference(), token.tokenLeft, token.tokenRight - token.tokenLeft, token.tokenRight, token.tokenLeft, token));
			}
			else if (token is FunctionToken function && token.tokenPiece.GetKind() == FormulaTokenKind.KnownFunction)
			{
				FunctionCalls.Add(function);
			}
			foreach (Token child in token.ListOfToken)
			{
				child.owner = token;
				Finish(child);
			}
		}
	}
}
