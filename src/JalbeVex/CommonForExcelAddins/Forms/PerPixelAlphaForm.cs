/*
 * A borderless, topmost layered window drawn over another window, whose pixels come from
 * registered draw handlers and are pushed with UpdateLayeredWindow. RefreshLayeredWindow does the
 * work. It skips while the host has screen updating or events off. Otherwise it sizes the form to
 * the target window minus its visible scrollbars, lets the handlers paint a bitmap, and on a
 * non-primary monitor shifts the destination by monitor scale. On versions newer than Windows 7,
 * the first draw also reparents the form as a child of the target. On Windows 7 or earlier, the
 * designer layout with a magenta transparency key is used instead, and the form is placed over the
 * target when shown. The constructor pushes the instance onto ObjectTracking.LiveChecker and
 * Dispose pops it.
 */
using JalbeVex.Common;
using JalbeVex.Common.Utilities;
using FormulaEvaluation;
using Native;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace JalbeVex.CommonForExcelAddins.Forms
{
	[DebuggerDisplay("{Name}")]
	public sealed class PerPixelAlphaForm : Form, IDisposable, IDisposableEx
    {
		/// <summary>
		/// graphics is passed by ref, so a handler may swap in another Graphics; the caller
		/// disposes whichever object the variable holds afterwards.
		/// </summary>
		public delegate void LayerDrawHandler(IntPtr targetHandle, ref Graphics graphics, bool isPrimaryMonitor, double scale, IntPtr monitorHandle);

		public IntPtr GetTargetHandle()
		{
			return this.targetHandle;
		}

		private void SetTargetHandle(IntPtr handle)
		{
			this.targetHandle = handle;
		}

		private LayerDrawHandler drawHandler;
		private Button button1;
		private string name;
		/// <summary>
		/// Set to -16 and 0x40000000 by the static constructor and used as the style index and
		/// child bit with GetWindowLong and SetWindowLong.
		/// </summary>
		public static int GwlStyle;
		public static int WsChild;
		/// <summary>
		/// isAttached limits AttachToParent to one run. isPositioned limits the host-window move in
		/// RefreshLayeredWindow to the first refresh that gets past the early returns.
		/// </summary>
		private bool isAttached;
		private bool isPositioned;

		public string Name
		{
			set
			{
				this.name = value;
			}
		}

		/// <summary>
		/// Handlers are chained with Delegate.Combine and all run, in order, on each refresh. The
		/// class offers no way to remove one.
		/// </summary>
		public void AddDrawHandler(PerPixelAlphaForm.LayerDrawHandler handler)
		{
			this.drawHandler = (PerPixelAlphaForm.LayerDrawHandler)Delegate.Combine(this.drawHandler, handler);
		}

		static PerPixelAlphaForm()
		{
			PerPixelAlphaForm.GwlStyle = -16;
			PerPixelAlphaForm.WsChild = 1073741824;
		}
		/// <summary>
		/// Does nothing on Windows 7 or earlier or after a first run. It resets the location to
		/// 0,0, then ORs the child bit into the window style and reparents under parentHandle.
		/// Reading Handle creates the native window if it does not exist yet.
		/// </summary>
		private void AttachToParent(IntPtr parentHandle)
		{
			if (this.isAttached)
			{
				return;
			}
			if (Utility.IsWindows7OrEarlier())
			{
				return;
			}
			this.isAttached = true;
			base.SetBounds(0, 0, 0, 0, BoundsSpecified.Location);
			IntPtr handle = base.Handle;
			PerPixelAlphaForm.SetWindowLong(handle, PerPixelAlphaForm.GwlStyle, PerPixelAlphaForm.GetWindowLong(handle, PerPixelAlphaForm.GwlStyle) | PerPixelAlphaForm.WsChild);
			PerPixelAlphaForm.SetParent(handle, parentHandle);
		}

		IntPtr targetHandle = IntPtr.Zero;
		bool isFullyClickThrough = true;
		IntPtr attachedWindowHandle = IntPtr.Zero;

		/// <summary>
		/// On Windows 7 or earlier the designer layout runs, supplying the magenta transparency key
		/// and the Shown handler that positions the form; on later versions the form starts bare.
		/// The attached window is both the target handed to draw handlers and the parent used by
		/// AttachToParent.
		/// </summary>
		public PerPixelAlphaForm(IntPtr handleOfWindowToAttachTo, string name, bool isFullyClickThrough = true)
		{
			if (Utility.IsWindows7OrEarlier())
			{
				InitializeComponent();
			}
			LiveCheckerQueuePush();

			this.SetTargetHandle(handleOfWindowToAttachTo);
			this.isFullyClickThrough = isFullyClickThrough;
			this.attachedWindowHandle = handleOfWindowToAttachTo;
			this.TopMost = true;
			this.FormBorderStyle = FormBorderStyle.None;
		}
		[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
		public static extern int SetWindowLong(IntPtr hWnd, int index, int newValue);

		[DllImport("user32.dll", EntryPoint = "GetWindowLong")]
		public static extern int GetWindowLong(IntPtr hWnd, int index);

		[DllImport("user32.dll", EntryPoint = "SetParent", SetLastError = true)]
		private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

		/// <summary>
		/// Disposes the managed parts, then the native parts, suppresses finalization and pops the
		/// instance from LiveChecker. A call on an already disposed form returns at once.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
			{
				return;
			}
			DisposeManagedResources();
			DisposeNativeResources();
			GC.SuppressFinalize(this);
			LiveCheckerQueuePop();
		}
		public void DisposeNativeResources()
		{
			if (IsDisposed) return;
			base.Dispose(false);
		}
		public void DisposeManagedResources()
		{
			// button1 exists only when InitializeComponent ran, which happens on Windows 7 or
			// earlier.
			if (button1 != null && !button1.IsDisposed)
            button1.Dispose();
            base.Dispose(true);
		}

		public void LiveCheckerQueuePush()
		{
			ObjectTracking.LiveChecker.Push(this);
		}

		public void LiveCheckerQueuePop()
		{
			ObjectTracking.LiveChecker.Pop(this);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
		}

		/// <summary>
		/// Never throws: every failure ends in the empty catch, and the finally still puts the
		/// host window back at its saved rectangle and shows it again if it was moved.
		/// </summary>
		public void RefreshLayeredWindow(bool isStartup = false)
		{
			bool hostMoved = false;
			NativeWindowMethods.WindowRect hostRect = default(NativeWindowMethods.WindowRect);
			try
			{
				// Full constant alpha, so only the bitmap's own per-pixel alpha decides
				// transparency (AlphaFormat 1 below).
				int constantAlpha = 255;
				// These early returns still pass through the finally, where hostMoved is false, so
				// the host window is not touched.
				if (!ServiceLocator.GetHost().ScreenUpdating)
				{
					return;
				}
				if (!ServiceLocator.GetHost().EnableEvents)
				{
					return;
				}
				IntPtr monitorHandle = IntPtr.Zero;
				// Gets the raw DPI scale of the monitor holding the attached window; monitorHandle
				// identifies that monitor for the lookup in ScreenUtility.Monitors.
				float scale = ScreenUtility.GetMonitorScale(attachedWindowHandle, ScreenUtility.NativeMethods.MonitorDpiType.RawDpi, out monitorHandle);
				ScreenUtility.MonitorInfo monitorInfo = (from info in ScreenUtility.Monitors
										   where info.Handle == monitorHandle
										   select info).SingleOrDefault<ScreenUtility.MonitorInfo>();
				// On a miss, ScreenUtility.RefreshMonitors runs and the lookup is tried once more. A
				// second miss leaves monitorInfo null, and the next dereference ends the refresh
				// through the catch.
				if (monitorInfo == null)
				{
					ScreenUtility.RefreshMonitors();
					monitorInfo = (from info in ScreenUtility.Monitors
								   where info.Handle == monitorHandle
								   select info).SingleOrDefault<ScreenUtility.MonitorInfo>();
				}
				// Single throws unless exactly one entry in Monitors has IsPrimary set.
				ScreenUtility.MonitorInfo primaryMonitorInfo = (from info in ScreenUtility.Monitors
																  where info.IsPrimary
																  select info).Single<ScreenUtility.MonitorInfo>();
				bool isPrimary = monitorInfo.Handle == ScreenUtility.PrimaryMonitor;
				if (!this.isPositioned)
				{
					// Runs only on the first refresh, and only off the primary monitor. The host
					// window has redraw suspended and is hidden, its rectangle is saved in
					// hostRect, and it is moved to 0,0 with its size kept. The finally moves it
					// back and shows it again.
					if (!isPrimary)
					{
						hostMoved = true;

						MathViewInterop.EquationConverter.SuspendRedraw(ServiceLocator.GetHost().GetHwndSafe());
						NativeWindowMethods.ShowWindow(ServiceLocator.GetHost().GetHwndSafe(), 0);

						NativeWindowMethods.GetWindowRect(ServiceLocator.GetHost().GetHwndSafe(), ref hostRect);
						int hostWidth = hostRect.Right - hostRect.Left;
						int hostHeight = hostRect.Bottom - hostRect.Top;

						NativeWindowMethods.MoveWindow(ServiceLocator.GetHost().GetHwndSafe(), 0, 0, hostWidth, hostHeight, false);

					}
					this.isPositioned = true;
				}
				NativeWindowMethods.WindowRect targetRect;
				NativeWindowMethods.TryGetWindowRect(this.attachedWindowHandle, out targetRect);
				int width = targetRect.Right - targetRect.Left;
				int height = targetRect.Bottom - targetRect.Top;

				NativeWindowMethods.WindowRect verticalScrollbarRect = default(NativeWindowMethods.WindowRect);
				ServiceLocator.GetHost().FindVisibleVerticalScrollbar(out verticalScrollbarRect);
				NativeWindowMethods.WindowRect horizontalScrollbarRect = default(NativeWindowMethods.WindowRect);
				ServiceLocator.GetHost().FindVisibleHorizontalScrollbar(out horizontalScrollbarRect);

				// Worked example: a 1000x700 target with a 17-wide vertical scrollbar and a
				// 17-high horizontal scrollbar yields a 983x683 bitmap.
				long scrollbarWidth = Math.Abs(verticalScrollbarRect.Right - verticalScrollbarRect.Left);
				long scrollbarHeight = Math.Abs(horizontalScrollbarRect.Bottom - horizontalScrollbarRect.Top);

				width = (int)(width - scrollbarWidth);
				height = (int)(height - scrollbarHeight);
				// A target no larger than its scrollbars draws nothing and leaves the window as it
				// was.
				if (width > 0 && height > 0)
				{
					// Off the primary monitor only the height is scaled; 683 at scale 1.5 is
					// 1024.5, which truncates to 1024.
					if (!isPrimary) height = (int)(height * scale);
					this.Width = width;
					this.Height = height;
					using (Bitmap bitmap = new Bitmap(width, height))
					{
						Graphics graphics = Graphics.FromImage(bitmap);
						try
						{
							graphics.CompositingQuality = CompositingQuality.HighQuality;
							graphics.SmoothingMode = SmoothingMode.HighQuality;
							if (this.drawHandler != null)
							{
								this.drawHandler(GetTargetHandle(), ref graphics, isPrimary, scale, monitorInfo.Handle);
							}
						}
						finally
						{
							if (graphics != null)
							{
								graphics.Dispose();
							}
						}
						IntPtr dc = LayeredWindowNative.GetDC(IntPtr.Zero);
						IntPtr memoryDc = LayeredWindowNative.CreateCompatibleDC(dc);
						IntPtr hbitmap = IntPtr.Zero;
						IntPtr previousObject = IntPtr.Zero;
						try
						{
							// The bitmap becomes a GDI bitmap selected into the memory DC. The
							// previous object is kept so it can be restored before the bitmap is
							// deleted.
							hbitmap = bitmap.GetHbitmap(Color.FromArgb(0));
							previousObject = LayeredWindowNative.SelectObject(memoryDc, hbitmap);
							LayeredWindowNative.NativeSize size = new LayeredWindowNative.NativeSize(bitmap.Width, bitmap.Height);
							LayeredWindowNative.NativePoint position = new LayeredWindowNative.NativePoint(0, 0);

							// Off the primary monitor, Y uses the smaller of the two monitors' Y
							// scales, or the target monitor's own scale when the primary's is 1,
							// giving Y = Top * (1 - scaleY). For example, Top 200 and scaleY 1.25
							// give -50. X follows the same rule unless scaleX exceeds 1.
							if (!isPrimary)
							{
								double scaleY = Math.Min((double)monitorInfo.GetScaleY(), (double)primaryMonitorInfo.GetScaleY());
								if (primaryMonitorInfo.GetScaleY() == 1) scaleY = monitorInfo.GetScaleY();
								position.Y = (int)(targetRect.Top * (1 - scaleY));

								double scaleX = Math.Min((double)monitorInfo.GetScaleX(), (double)primaryMonitorInfo.GetScaleX());
								if (primaryMonitorInfo.GetScaleX() == 1) scaleX = monitorInfo.GetScaleX();
								position.X = (int)(targetRect.Left * (1 - scaleX));

								if (scaleX > 1)
								{
									int offsetX = targetRect.Left - monitorInfo.Bounds.X;
									// When scaleX exceeds 1, X comes from the target's offset
									// within its monitor instead. For example, Left 2120, monitor
									// X 1920 and a target-monitor scale of 1.5 give 200 * -0.5 =
									// -100.
									offsetX = (int)(offsetX * (1 - (double)monitorInfo.GetScaleX()));
									position.X = offsetX;
								}
							}

							LayeredWindowNative.BlendFunction blend = default(LayeredWindowNative.BlendFunction);
							blend.SourceConstantAlpha = (byte)constantAlpha;
							blend.AlphaFormat = 1;

							// Attachment waits until here, so it happens only once a non-empty
							// bitmap is ready; later calls return at once.
							AttachToParent(attachedWindowHandle);

							LayeredWindowNative.NativePoint sourcePoint = new LayeredWindowNative.NativePoint(0,0);

							// Flag 2 is ULW_ALPHA, which blends with the function above; crKey is
							// not used in that mode.
							LayeredWindowNative.UpdateLayeredWindow(Handle, dc, ref position, ref size, memoryDc, ref sourcePoint, 0, ref blend, 2);
						}
						finally
						{
							// Cleanup order: release the screen DC, reselect the previous object
							// before deleting the GDI bitmap, and delete the memory DC last.
							LayeredWindowNative.ReleaseDC(IntPtr.Zero, dc);
							if (hbitmap != IntPtr.Zero)
							{
								LayeredWindowNative.SelectObject(memoryDc, previousObject);
								LayeredWindowNative.DeleteObject(hbitmap);
							}
							LayeredWindowNative.DeleteDC(memoryDc);
						}
					}
				}
			}
			catch
			{
			}
			finally
			{
				if (hostMoved)
				{
					int hostWidth = hostRect.Right - hostRect.Left;
					int hostHeight = hostRect.Bottom - hostRect.Top;
					NativeWindowMethods.MoveWindow(ServiceLocator.GetHost().GetHwndSafe(), hostRect.Left, hostRect.Top, hostWidth, hostHeight, true);
					NativeWindowMethods.ShowWindow(ServiceLocator.GetHost().GetHwndSafe(), 1);
					MathViewInterop.EquationConverter.ResumeRedraw(ServiceLocator.GetHost().GetHwndSafe());
				}
			}
		}

		/// <summary>
		/// Read when the native window is created. The transparent style lets mouse input pass
		/// through to the windows beneath.
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams createParams = base.CreateParams;
				if (isFullyClickThrough)
				{
					createParams.ExStyle |= 524320; // WS_EX_LAYERED | WS_EX_TRANSPARENT
				}
				else
				{
					createParams.ExStyle |= 524288; // WS_EX_LAYERED
				}
				return createParams;
			}
		}

		private void InitializeComponent()
		{
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(0, 0);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.BackColor = System.Drawing.Color.Magenta;
            // 
            // PerPixelAlphaForm
            // 
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Controls.Add(this.button1);
            this.Name = "PerPixelAlphaForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TransparencyKey = System.Drawing.Color.Magenta;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PerPixelAlphaForm_FormClosing);
            this.Shown += new System.EventHandler(this.PerPixelAlphaForm_Shown);
            this.LocationChanged += new System.EventHandler(this.PerPixelAlphaForm_LocationChanged);
            this.ResumeLayout(false);
        }

		private void PerPixelAlphaForm_FormClosing(object sender, FormClosingEventArgs e)
		{
		}

		private void PerPixelAlphaForm_LocationChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Used on Windows 7 or earlier instead of reparenting. The form is sized as in
		/// RefreshLayeredWindow (target minus scrollbars, with no DPI scaling) and placed at the
		/// target's top-left screen corner.
		/// </summary>
		private void PerPixelAlphaForm_Shown(object sender, EventArgs e)
		{
			if (Utility.IsWindows7OrEarlier())
			{
				NativeWindowMethods.WindowRect relativeToRectangle;
				NativeWindowMethods.TryGetWindowRect(ServiceLocator.GetHost().GetDesktopHwnd(), out relativeToRectangle);

				NativeWindowMethods.WindowRect fixedWindowRectangle;
				NativeWindowMethods.TryGetWindowRect(attachedWindowHandle, out fixedWindowRectangle);

				int width = fixedWindowRectangle.Right - fixedWindowRectangle.Left;
				int height = fixedWindowRectangle.Bottom - fixedWindowRectangle.Top;

				NativeWindowMethods.WindowRect verticalScrollbarRect;
				ServiceLocator.GetHost().FindVisibleVerticalScrollbar(out verticalScrollbarRect);
				NativeWindowMethods.WindowRect horizontalScrollbarRect;
				ServiceLocator.GetHost().FindVisibleHorizontalScrollbar(out horizontalScrollbarRect);

				width -= (verticalScrollbarRect.Right - verticalScrollbarRect.Left);
				height -= (horizontalScrollbarRect.Bottom - horizontalScrollbarRect.Top);

				Width = width;
				Height = height;

				Left = fixedWindowRectangle.Left;
				Top = fixedWindowRectangle.Top;
			}
		}

		/// <summary>
		/// Win32 imports and structs for the layered-window update. BlendFunction is byte-packed to
		/// match the four-byte native BLENDFUNCTION.
		/// </summary>
		private sealed class LayeredWindowNative
		{
			[DllImport("user32.dll", EntryPoint = "UpdateLayeredWindow", ExactSpelling = true, SetLastError = true)]
			public static extern NativeResult UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref NativePoint pptDst, ref NativeSize psize, IntPtr hdcSrc, ref NativePoint pptSrc, int crKey, ref BlendFunction pblend, int dwFlags);

			[DllImport("user32.dll", EntryPoint = "GetDC", ExactSpelling = true, SetLastError = true)]
			public static extern IntPtr GetDC(IntPtr hWnd);

			[DllImport("user32.dll", EntryPoint = "ReleaseDC", ExactSpelling = true)]
			public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

			[DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC", ExactSpelling = true, SetLastError = true)]
			public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

			[DllImport("gdi32.dll", EntryPoint = "DeleteDC", ExactSpelling = true, SetLastError = true)]
			public static extern NativeResult DeleteDC(IntPtr hdc);

			[DllImport("gdi32.dll", EntryPoint = "SelectObject", ExactSpelling = true)]
			public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

			[DllImport("gdi32.dll", EntryPoint = "DeleteObject", ExactSpelling = true, SetLastError = true)]
			public static extern NativeResult DeleteObject(IntPtr hObject);

			public struct NativePoint
			{
				public int X;
				public int Y;

				public NativePoint(int x, int y)
				{
					X = x;
					Y = y;
				}
			}

			public struct NativeSize
			{
				public int Width;
				public int Height;

				public NativeSize(int width, int height)
				{
					Width = width;
					Height = height;
				}
			}

			/// <summary>
			/// Win32 BOOL as an enum; only 0 and 1 are named.
			/// </summary>
			public enum NativeResult
			{
				False = 0,
				True = 1
			}

			[StructLayout(LayoutKind.Sequential, Pack = 1)]
			public struct BlendFunction
			{
				public byte BlendOp;
				public byte BlendFlags;
				public byte SourceConstantAlpha;
				public byte AlphaFormat;
			}
		}
	}
}
