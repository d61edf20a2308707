using System.Linq;
using System.Windows.Forms;
using JalbeVex.CommonForExcelAddins.Utilities;

namespace JalbeVex.CommonForExcelAddins.Forms
{
	/// <summary>
	/// Lists the shortcut commands with their text, description and key, and changes or clears a
	/// command's key. A key is given by pressing it with Ctrl or Alt in the box, or typed as
	/// KeyMapper writes it, e.g. {CTRL}{SHIFT}3.
	/// </summary>
	public sealed class FormShortcutManager : Form
	{
		private readonly ShortcutUtility shortcutUtility;
		private readonly ListView listCommands = new ListView { Name = "listCommands", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
		private readonly TextBox textShortcut = new TextBox { Name = "textShortcut", Width = 200 };
		/// <summary>The key as Application.OnKey takes it, from the last key press in the box.</summary>
		private string pressedShortcut;

		public FormShortcutManager(ShortcutUtility shortcutUtility)
		{
			this.shortcutUtility = shortcutUtility;
			Name = "FormShortcutManager";
			Text = "Keyboard Shortcuts";
			ShowInTaskbar = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new System.Drawing.Size(520, 260);
			listCommands.Columns.Add("Command", 180);
			listCommands.Columns.Add("Description", 180);
			listCommands.Columns.Add("Shortcut", 140);
			listCommands.SelectedIndexChanged += (sender, e) => ShowSelectedShortcut();
			textShortcut.KeyDown += TextShortcut_KeyDown;
			Button buttonAssign = new Button { Text = "Assign", AutoSize = true };
			buttonAssign.Click += (sender, e) => AssignShortcut(GetEnteredShortcut());
			Button buttonClear = new Button { Text = "Clear", AutoSize = true };
			buttonClear.Click += (sender, e) => AssignShortcut("");
			Button buttonClose = new Button { Text = "Close", AutoSize = true, DialogResult = DialogResult.Cancel };
			CancelButton = buttonClose;
			FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(5) };
			panel.Controls.Add(new Label { Text = "Shortcut:", AutoSize = true, Anchor = AnchorStyles.Left });
			panel.Controls.AddRange(new Control[] { textShortcut, buttonAssign, buttonClear, buttonClose });
			Controls.Add(listCommands);
			Controls.Add(panel);
			FillList();
		}

		private ShortcutUtility.ShortcutCommand SelectedCommand => listCommands.SelectedItems.Count == 0 ? null : (ShortcutUtility.ShortcutCommand)listCommands.SelectedItems[0].Tag;

		private void FillList()
		{
			listCommands.Items.Clear();
			foreach (ShortcutUtility.ShortcutCommand command in shortcutUtility.Commands)
			{
				ListViewItem item = new ListViewItem(string.IsNullOrWhiteSpace(command.Text) ? command.GetKey() : command.Text) { Tag = command };
				item.SubItems.Add(command.Description);
				item.SubItems.Add(ShortcutUtility.KeyMapper.EscapeKeys(command.GetKeys().FirstOrDefault()));
				listCommands.Items.Add(item);
			}
		}

		private void ShowSelectedShortcut()
		{
			pressedShortcut = SelectedCommand?.GetKeys().FirstOrDefault();
			textShortcut.Text = ShortcutUtility.KeyMapper.EscapeKeys(pressedShortcut) ?? "";
		}

		private void TextShortcut_KeyDown(object sender, KeyEventArgs e)
		{
			if (!e.Control && !e.Alt)
			{
				return;
			}
			e.SuppressKeyPress = true;
			string keyName;
			if (!ShortcutUtility.KeyMapper.GetKeyNames().TryGetValue(e.KeyCode, out keyName))
			{
				if (e.KeyCode < Keys.A || e.KeyCode > Keys.Z)
				{
					return;
				}
				keyName = e.KeyCode.ToString().ToLowerInvariant();
			}
			pressedShortcut = (e.Control ? "^" : "") + (e.Shift ? "+" : "") + (e.Alt ? "%" : "") + keyName;
			textShortcut.Text = ShortcutUtility.KeyMapper.EscapeKeys(pressedShortcut);
		}

		/// <summary>The pressed key, or the typed text read back through KeyMapper when it was edited.</summary>
		private string GetEnteredShortcut()
		{
			string text = textShortcut.Text.Trim();
			return pressedShortcut != null && ShortcutUtility.KeyMapper.EscapeKeys(pressedShortcut) == text ? pressedShortcut : ShortcutUtility.KeyMapper.UnescapeKeys(text);
		}

		/// <summary>
		/// Releases the command's current keys, then binds and saves the new one (none when blank).
		/// </summary>
		private void AssignShortcut(string shortcut)
		{
			ShortcutUtility.ShortcutCommand command = SelectedCommand;
			if (command == null)
			{
				return;
			}
			string key = command.GetKey();
			shortcutUtility.ClearShortcut(key);
			shortcutUtility.UpdateShortcut(key, command.Text, command.Description, shortcut);
			FillList();
			ListViewItem item = listCommands.Items.Cast<ListViewItem>().First(listItem => listItem.Tag == command);
			item.Selected = true;
		}
	}
}
