/*
 * Pairs a piece of text with a script style (normal, subscript or superscript) so formatted cell
 * text can be rebuilt; Undefined means no style yet.
 */
namespace FormattedText
{
	internal sealed class TextRun
	{
		public enum ScriptStyle
		{
			Undefined,
			Normal,
			Subscript,
			Superscript
		}

		private string runText;

		private readonly ScriptStyle runStyle;

		public string Text
		{
			get
			{
				return runText;
			}
			set
			{
				runText = value;
			}
		}

		public TextRun(string text, ScriptStyle style)
		{
			Text = text;
			runStyle = style;
		}

		public ScriptStyle Style()
		{
			return runStyle;
		}
	}
}
