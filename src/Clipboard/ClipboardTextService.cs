using JalbeVex.CommonForExcelAddins.Utilities.Log;
using JalbeVex.Common.Services;
using JalbeVex.CommonForExcelAddins.Services;

namespace Clipboard
{
	internal sealed class ClipboardTextService : IClipboardService
	{
		public void SetTextWithRetries(string text)
		{
            Native.ClipboardHelper2.SetTextWithRetries(text);
		}
	}
}
