using System;
using static JalbeVex.Common.Parsers.FormulaParser;

namespace JalbeVex.CommonForExcelAddins.Parsers
{
	/// <summary>
	/// One reference in a formula or in the equation text built from it: its text (the address,
	/// for the parts GraphProcessor records) and where it stands, [StartIndex, EndIndex).
	/// </summary>
	public sealed class EquationPart : IDisposable
	{
		public enum Colour
		{
			green
		}

		public Token Token;

		public string Address { get; }

		public int StartIndex { get; set; }

		public int EndIndex { get; set; }

		public EquationPart(Colour colour, string text, int start, int length, int tokenRight, int tokenLeft, Token token)
		{
			Address = text;
			StartIndex = start;
			EndIndex = start + length;
			Token = token;
		}

		/// <summary>
		/// Lets go of the token only: the tree belongs to whoever parsed it.
		/// </summary>
		public void Dispose()
		{
			Token = null;
		}
	}
}
