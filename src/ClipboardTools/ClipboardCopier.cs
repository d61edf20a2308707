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
		var num = 0;
		var num2 = 0;
		SelectionReader.GetSelection(out selectedText, out num, out num2);
		// When the two offsets are equal, nothing inside is selected and the whole text is
		// converted; otherwise only the span between them is converted, keeping the text before
		// and after it unchanged.
		var text = ((num == num2) ? TextTransformer.ConvertLinearText(selectedText) : (selectedText.Substring(0, num) + TextTransformer.ConvertLinearText(selectedText.Substring(num, num2 - num)) + selectedText.Substring(num2)));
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
				// Bare line feeds become CR LF pairs before the text is placed on the clipboard.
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
