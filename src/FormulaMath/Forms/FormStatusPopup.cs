/*
 * A small always-on-top tool window, owned by the window whose handle is passed in and centred on
 * screen, that shows a status line and a Cancel button whose click is raised as CancelClicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalbeVex.Common.Services.Events;

namespace FormulaMath.Forms
{
	/// <summary>
	/// Shows the progress of a long update over Excel's window, with a button that cancels it.
	/// </summary>
	internal sealed class FormStatusPopup : Form
	{
		private readonly Label labelStatus = new Label { Name = "labelStatus", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };

		public event ExcelInfoServiceEvents.EmptyEvent CancelClicked;

		public FormStatusPopup(int ownerHwnd)
		{
			Name = "FormStatusPopup";
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ShowInTaskbar = false;
			TopMost = true;
			Size = new Size(360, 90);
			Button buttonCancel = new Button { Name = "buttonCancel", Text = "Cancel", Dock = DockStyle.Right };
			buttonCancel.Click += (sender, e) => CancelClicked?.Invoke();
			Controls.Add(labelStatus);
			Controls.Add(buttonCancel);
			// The caption and the label always show the same text, so setting the form's Text is
			// how a caller changes the status.
			TextChanged += (sender, e) => labelStatus.Text = Text;
			FormPlacement.SetOwner(this, ownerHwnd);
			FormPlacement.CenterOnScreen(this);
		}
	}
}
