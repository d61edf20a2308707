using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using FormulaEvaluation;

namespace Native
{
	/// <summary>
	/// Reads the text of Excel's formula bar and the part of it that is selected (user32).
	/// </summary>
	internal static class SelectionReader
	{
		private const int WM_GETTEXT = 0x000D;

		private const int WM_GETTEXTLENGTH = 0x000E;

		private const int EM_GETSEL = 0x00B0;

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, StringBuilder lParam);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, out int wParam, out int lParam);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		public static void GetSelection(out string text, out int start, out int end)
		{
			IntPtr formulaBar = NativeWindowMethods.FindWindowEx(new IntPtr(ServiceLocator.GetHost().AppHwnd), IntPtr.Zero, "EXCEL<", null);
			int length = SendMessage(formulaBar, WM_GETTEXTLENGTH, IntPtr.Zero, IntPtr.Zero).ToInt32();
			StringBuilder buffer = new StringBuilder(length + 1);
			SendMessage(formulaBar, WM_GETTEXT, new IntPtr(buffer.Capacity), buffer);
			text = buffer.ToString();
			SendMessage(formulaBar, EM_GETSEL, out start, out end);
		}
	}

	/// <summary>
	/// The clipboard while converted text is pasted into the formula bar: what it held before is put back afterwards.
	/// </summary>
	internal static class ClipboardSession
	{
		private static IDataObject saved;

		/// <summary>
		/// Copies what the clipboard holds: the object GetDataObject gives reads the clipboard live.
		/// </summary>
		public static void Begin()
		{
			IDataObject current = System.Windows.Forms.Clipboard.GetDataObject();
			saved = current == null ? null : new DataObject();
			foreach (string format in current?.GetFormats(false) ?? new string[0])
				saved.SetData(format, current.GetData(format, false));
		}

		public static void Abort()
		{
			saved = null;
		}

		/// <summary>
		/// Pastes the clipboard's text over the selection of the formula bar, which has the focus.
		/// </summary>
		public static void End()
		{
			SendKeys.SendWait("^v");
			if (saved != null)
				System.Windows.Forms.Clipboard.SetDataObject(saved, true);
			saved = null;
		}
	}

	/// <summary>
	/// The Windows clipboard (user32).
	/// </summary>
	internal static class NativeClipboard
	{
		[DllImport("user32.dll", EntryPoint = "OpenClipboard")]
		private static extern bool OpenClipboard(IntPtr owner);

		[DllImport("user32.dll")]
		public static extern bool EmptyClipboard();

		[DllImport("user32.dll")]
		public static extern bool CloseClipboard();

		public static bool Open() => OpenClipboard(IntPtr.Zero);
	}
}
