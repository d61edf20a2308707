/*
 * Declares the user32 calls that find which window holds the clipboard open, and that open and
 * close the clipboard for a window.
 */
using System;
using System.Runtime.InteropServices;

namespace ExcelSupport
{
	/// <summary>
	/// Win32 clipboard ownership (user32).
	/// </summary>
	internal static class ClipboardOwnerMethods
	{
		[DllImport("user32.dll")]
		public static extern IntPtr GetOpenClipboardWindow();

		[DllImport("user32.dll")]
		public static extern bool OpenClipboard(IntPtr windowHandle);

		[DllImport("user32.dll")]
		public static extern bool CloseClipboard();
	}
}
