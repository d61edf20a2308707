/*
 * Holds parsing state built around one formula token: a position, a name list and a stack of
 * nesting levels, all left to subclasses.
 */
namespace ExcelReferences
{
	public class FormulaTokenState : JalbeVex.Common.DisposableEx
	{
		protected int Position;
		/// <summary>
		/// Unlike NestingLevels, this list starts null because no initializer or constructor
		/// assigns it.
		/// </summary>
		protected System.Collections.Generic.List<string> Names;
		protected JalbeVex.Common.Parsers.FormulaParser.Token CurrentToken;
		protected System.Collections.Generic.Stack<int> NestingLevels = new System.Collections.Generic.Stack<int>();
		public FormulaTokenState(JalbeVex.Common.Parsers.FormulaParser.Token token) {
			CurrentToken = token;
		}
		public override void DisposeManagedResources() { }
		public override void DisposeNativeResources() { }
	}
}
