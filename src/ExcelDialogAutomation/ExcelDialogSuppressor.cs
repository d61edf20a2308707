/*
 * Drives an Excel dialog by keystrokes. It brings the first running Excel process forward, hooks
 * object creation, then sends Ctrl+1. The first object created fires the callback, which moves the
 * foreground window offscreen and answers Alt+B or Alt+E, based on the stored flag.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Native;

namespace ExcelDialogAutomation
{
	internal sealed class ExcelDialogSuppressor
	{
		public static void Suppress(bool enable)
		{
			enableOption = enable;
			// Only the first process named excel is used. With none, only the flag is stored.
			var process = Process.GetProcessesByName("excel").FirstOrDefault();
			if (process != null)
			{
				NativeWindowMethods.BringWindowToTop(process.MainWindowHandle, false);
				// The hook is set before Ctrl+1 so the dialog's creation is caught.
				HookObjectCreate();
				SendKeys.SendWait("^(1)");
			}
		}

		private static void HookObjectCreate()
		{
			winEventHook = NativeWindowMethods.SetWinEventHook(0x8000u, 0x8000u, IntPtr.Zero, objectCreatedCallback, 0u, 0u, 0u);
		}

		private static void OnObjectCreated(IntPtr hook, uint eventType, IntPtr window, int objectId, int childId, uint eventThread, uint eventTime)
		{
			// Unhooking first means only one creation event is handled.
			NativeWindowMethods.UnhookWinEvent(winEventHook);
			NativeWindowMethods.MoveWindow(NativeWindowMethods.GetForegroundWindow(), -10000, -10000, 100, 100, true);
			SendKeys.SendWait("f");
			if (enableOption)
			{
				SendKeys.SendWait("%(b)");
			}
			else
			{
				SendKeys.SendWait("%(e)");
			}
			SendKeys.SendWait("{ENTER}");
		}

		private static nint winEventHook;

		// The hook's callback is kept here for as long as the add-in runs, so the collector does not
		// free the delegate the native hook calls.
		private static readonly NativeWindowMethods.WinEventDelegate objectCreatedCallback = OnObjectCreated;

		private static bool enableOption;
	}
}
