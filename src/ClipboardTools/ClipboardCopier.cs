/*
 * Converts either the whole selection text or only its selected span, then writes the result to
 * the clipboard with CRLF line endings. An empty result aborts the clipboard session. The
 * clipboard is written only if it becomes available within the wait, and it is closed in the
 * finally block.
 */
namespace ClipboardTools;

using Native;
using ExcelSupport;
using FormulaEvaluation;
using JalbeVex.CommonForExcelAddins.Utilities;

internal sealed class ClipboardCopier
{
	public static void CopyTextToClipboard()
	{
		string selectedText;
		var selectionStart = 0;
		var selectionEnd = 0;
		SelectionReader.GetSelection(out selectedText, out selectionStart, out selectionEnd);
		// Equal start and end means nothing is highlighted, so the whole text is converted;
		// otherwise only the middle part is, e.g. "abc" with 1..2 gives "a" + Convert("b") + "c".
		var text = ((selectionStart == selectionEnd) ? TextTransformer.ConvertLinearText(selectedText) : (selectedText.Substring(0, selectionStart) + TextTransformer.ConvertLinearText(selectedText.Substring(selectionStart, selectionEnd - selectionStart)) + selectedText.Substring(selectionEnd)));
		ClipboardSession.Begin();
		if (text.Length == 0)
		{
			ClipboardSession.Abort();
			return;
		}
		if (ClipboardAccess.WaitForClipboard(50, ServiceLocator.GetHost().IsNewExcelVersion()))
		{
			NativeClipboard.Open();
			try
			{
				NativeClipboard.EmptyClipboard();
				text = text.Replace("\n", "\r\n");
				ClipboardAccess.SetTextWithRetries(text);
				ClipboardSession.End();
			}
			finally
			{
				NativeClipboard.CloseClipboard();
			}
		}
	}
}
