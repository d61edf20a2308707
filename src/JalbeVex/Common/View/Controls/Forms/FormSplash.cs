using System;
using System.Drawing;
using System.Windows.Forms;

namespace JalbeVex.Common.View.Controls.Forms
{
	/// <summary>
	/// A small borderless window with one line of text, shown while a long task runs.
	/// </summary>
	public class FormSplash : Form
	{
		public FormSplash(string text)
		{
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			ClientSize = new Size(240, 60);
			Controls.Add(new Label { Text = text, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, BorderStyle = BorderStyle.FixedSingle });
		}

		/// <summary>
		/// Paints at once: the caller keeps the UI thread busy after Show.
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			Refresh();
		}
	}
}
