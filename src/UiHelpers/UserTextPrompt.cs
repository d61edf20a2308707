using System.Drawing;
using System.Windows.Forms;

namespace UiHelpers
{
	public static class UserTextPrompt
	{
		/// <summary>
		/// Asks for a line of text in a small dialog. On OK, text gets what the user typed; it starts with the text passed in.
		/// </summary>
		public static DialogResult MessageBoxGetUserText(ref string text, string title, int width)
		{
			using (var form = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, ClientSize = new Size(width + 20, 75) })
			{
				var textBox = new TextBox { Text = text, Left = 10, Top = 10, Width = width };
				var buttonOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = width - 140, Top = 42 };
				var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = width - 65, Top = 42 };
				form.Controls.AddRange(new Control[] { textBox, buttonOk, buttonCancel });
				form.AcceptButton = buttonOk;
				form.CancelButton = buttonCancel;
				DialogResult result = form.ShowDialog();
				if (result == DialogResult.OK)
					text = textBox.Text;
				return result;
			}
		}
	}
}
