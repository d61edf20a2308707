/*
 * Shows a small top-most tool window saying an update exists. It closes on a label click or when
 * its timer ticks. OnLoad first moves it to the bottom right of the primary screen's working area
 * and then starts the timer. OnFormClosed disposes the timer, so no tick arrives after closing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalbeVex.Common;

namespace FormulaMath.Forms
{
	/// <summary>
	/// A small window at the bottom right of the screen saying a newer version is available; it
	/// closes itself after the given seconds, or when clicked.
	/// </summary>
	internal sealed class FormUpdateToast : Form
	{
		private readonly Timer closeTimer = new Timer();

		public FormUpdateToast(UpdateHelper.UpdateInfo info, int seconds, string appCaption)
		{
			Name = "FormUpdateToast";
			Text = appCaption;
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ShowInTaskbar = false;
			TopMost = true;
			StartPosition = FormStartPosition.Manual;
			ClientSize = new Size(320, 80);
			Label labelMessage = new Label
			{
				Dock = DockStyle.Fill,
				Padding = new Padding(10),
				Text = "A newer version of " + UpdateHelper.GetAddinName() + " is available: " + info.LatestVersion + "." + Environment.NewLine + "You have version " + info.CurrentVersion + "."
			};
			labelMessage.Click += (sender, e) => Close();
			Controls.Add(labelMessage);
			// Values below one become one second, so 0 or -5 give a 1000 ms interval, and 3 gives
			// 3000.
			closeTimer.Interval = System.Math.Max(1, seconds) * 1000;
			closeTimer.Tick += (sender, e) => Close();
		}

		protected override void OnLoad(EventArgs e)
		{
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			// The 10-pixel gap is kept from the working area's right and bottom edges, which leave
			// out the taskbar.
			Location = new Point(area.Right - Width - 10, area.Bottom - Height - 10);
			base.OnLoad(e);
			// The countdown starts when the form loads, not when it is constructed.
			closeTimer.Start();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			closeTimer.Dispose();
			base.OnFormClosed(e);
		}
	}
}
