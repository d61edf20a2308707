/*
 * Declares user32 window functions for managed callers: window rectangles, finding child windows
 * by class, moving, showing and activating windows, and WinEvent hooks. None of these methods adds
 * any checks, so failures show only in the returned bool or IntPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace Native
{
	/// <summary>
	/// Win32 window functions (user32).
	/// </summary>
	public static class NativeWindowMethods
	{
		/// <summary>
		/// The field order must match Win32 RECT under the default sequential layout; GetWindowRect
		/// fills it in screen coordinates, and the width is Right minus Left.
		/// </summary>
		public struct WindowRect
		{
			public int Left;

			public int Top;

			public int Right;

			public int Bottom;
		}

		public delegate void WinEventDelegate(IntPtr hook, uint eventType, IntPtr window, int objectId, int childId, uint eventThread, uint eventTime);

		[DllImport("user32.dll")]
		public static extern bool GetWindowRect(IntPtr hWnd, ref WindowRect rect);

		/// <summary>
		/// This is the same GetWindowRect export as above, declared with out so that callers need
		/// not create the struct first; check the bool before using rect.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "GetWindowRect")]
		public static extern bool TryGetWindowRect(IntPtr hWnd, out WindowRect rect);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowTitle);

		[DllImport("user32.dll")]
		public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

		[DllImport("user32.dll")]
		public static extern bool ShowWindow(IntPtr hWnd, int command);

		[DllImport("user32.dll")]
		public static extern bool IsIconic(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();

		/// <summary>
		/// The caller must keep the callback delegate referenced until UnhookWinEvent, because the
		/// hook keeps only a function pointer and a collected delegate would fail on the next
		/// event.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr module, WinEventDelegate callback, uint processId, uint threadId, uint flags);

		[DllImport("user32.dll")]
		public static extern bool UnhookWinEvent(IntPtr hook);

		/// <summary>
		/// Brings the window to the front and activates it (altTab: as if chosen with Alt+Tab).
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "SwitchToThisWindow")]
		public static extern void BringWindowToTop(IntPtr hWnd, bool altTab);

		[DllImport("user32.dll")]
		public static extern bool CloseClipboard();

		[DllImport("user32.dll")]
		public static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);
	}
}
