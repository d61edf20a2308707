/*
 * Holds an ordered list of text runs; the text constructor starts the list with one run in the
 * given style.
 */
using System.Collections.Generic;

namespace FormattedText
{
	internal sealed class RunSequence
	{
		private readonly List<TextRun> runs = new List<TextRun>();

		public RunSequence()
		{
		}

		public RunSequence(string text, TextRun.ScriptStyle style)
			: this()
		{
			Runs().Add(new TextRun(text, style));
		}

		public List<TextRun> Runs()
		{
			return runs;
		}
	}
}
