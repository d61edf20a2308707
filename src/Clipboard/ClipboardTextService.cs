/*
 * Implements the clipboard service by handing the text straight to the shared Excel clipboard
 * helper's retrying setter.
 */
using JalbeVex.Common.Services;
using JalbeVex.CommonForExcelAddins.Services;

namespace Clipboard
{
	internal sealed class ClipboardTextService : IClipboardService
	{
		public void SetTextWithRetries(string text)
		{
            ExcelSupport.ClipboardAccess.SetTextWithRetries(text);
		}
	}
}
