using System;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControls
{
	/// <summary>
	/// A button with a drop-down arrow on its right: a click on the arrow opens SplitMenuStrip, a click elsewhere is a
	/// plain Click.
	/// </summary>
	public class SplitButton : Button
	{
		private const int SplitWidth = 18;

		private bool splitClicked;

		public SplitButton()
		{
			Padding = new Padding(0, 0, SplitWidth, 0);
		}

		public ContextMenuStrip SplitMenuStrip { get; set; }

		protected override void OnMouseDown(MouseEventArgs e)
		{
			splitClicked = SplitMenuStrip != null && e.Button == MouseButtons.Left && e.X >= Width - SplitWidth;
			base.OnMouseDown(e);
		}

		protected override void OnClick(EventArgs e)
		{
			if (!splitClicked)
			{
				base.OnClick(e);
				return;
			}
			splitClicked = false;
			SplitMenuStrip.Show(this, new Point(0, Height));
		}

		protected override void OnPaint(PaintEventArgs pevent)
		{
			base.OnPaint(pevent);
			if (SplitMenuStrip == null)
				return;
			int x = Width - SplitWidth;
			int y = Height / 2;
			pevent.Graphics.DrawLine(SystemPens.ButtonShadow, x, 4, x, Height - 5);
			using (var brush = new SolidBrush(Enabled ? ForeColor : SystemColors.GrayText))
				pevent.Graphics.FillPolygon(brush, new[] { new Point(x + 5, y - 2), new Point(x + 12, y - 2), new Point(x + 8, y + 2) });
		}
	}
}
