using System;
using System.Windows.Forms;

namespace FormulaMath
{
	/// <summary>
	/// Places the add-in's forms: centred on their screen, and owned by Excel's window.
	/// </summary>
	internal static class FormPlacement
	{
		public static void CenterOnScreen(Form form)
		{
			Screen screen = Screen.FromControl(form);
			form.StartPosition = FormStartPosition.Manual;
			form.Left = screen.WorkingArea.Left + (screen.WorkingArea.Width - form.Width) / 2;
			form.Top = screen.WorkingArea.Top + (screen.WorkingArea.Height - form.Height) / 2;
		}

		/// <summary>
		/// The form stays in front of the window and closes with it.
		/// </summary>
		public static void SetOwner(Form form, int ownerHwnd)
		{
			if (Control.FromHandle(new IntPtr(ownerHwnd)) is Form owner && !owner.InvokeRequired)
				form.Owner = owner;
			else
				form.HandleCreated += (sender, e) => SetNativeOwner(form, ownerHwnd);
		}

		/// <summary>
		/// Win32 ownership (GWL_HWNDPARENT); where user32 is absent the form stays without owner.
		/// </summary>
		private static void SetNativeOwner(Form form, int ownerHwnd)
		{
			try
			{
				Native.NativeWindowMethods.SetWindowLong(form.Handle, -8, ownerHwnd);
			}
			catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
			{
			}
		}
	}
}
