using System.Threading;
using System.Windows.Forms;

namespace JalbeVex.Common
{
	internal static class UiRefreshHelper
	{
		/// <summary>
		/// Gives Excel's window time to handle the messages a selection posted, before the next ribbon command.
		/// </summary>
		public static void WaitForUi()
		{
			Application.DoEvents();
			Thread.Sleep(50);
			Application.DoEvents();
		}
	}
}
