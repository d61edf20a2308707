/*
 * Edits the list of unit formats kept in Settings.Instance.NumberFormats. The constructor copies
 * each stored format string into a list box, and the buttons change only that list. OK replaces
 * the whole settings list with the items in their shown order and saves the settings. Cancel
 * leaves the settings as they were, because nothing is written before Save. Picking an item copies
 * it into the text box, so Add and Edit work on whatever text is typed or picked there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FormulaMath.Services;

namespace FormulaMath.Forms
{
	/// <summary>
	/// Adds, edits, removes and orders the unit formats of the Unit Formats menu; OK saves them in the settings.
	/// </summary>
	internal sealed class FormCustomNumberFormats : Form
	{
		private readonly ListBox listFormats = new ListBox { Name = "listFormats", Dock = DockStyle.Fill, IntegralHeight = false };

		private readonly TextBox textFormat = new TextBox { Name = "textFormat", Dock = DockStyle.Top };

		public FormCustomNumberFormats()
		{
			Name = "FormCustomNumberFormats";
			Text = "Unit Formats";
			Width = 360;
			Height = 320;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			foreach (Settings.NumberFormat numberFormat in Settings.Instance.NumberFormats)
				listFormats.Items.Add(numberFormat.Format);
			// When nothing is selected (SelectedItem is null, for example after Remove), the typed
			// text is kept instead of being cleared.
			listFormats.SelectedIndexChanged += (sender, e) => textFormat.Text = listFormats.SelectedItem as string ?? textFormat.Text;

			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Right, FlowDirection = FlowDirection.TopDown, Width = 90 };
			buttons.Controls.Add(Button("buttonAdd", "&Add", Add));
			buttons.Controls.Add(Button("buttonEdit", "&Edit", Edit));
			buttons.Controls.Add(Button("buttonRemove", "&Remove", Remove));
			buttons.Controls.Add(Button("buttonUp", "&Up", () => Move(-1)));
			buttons.Controls.Add(Button("buttonDown", "&Down", () => Move(1)));
			Button buttonOk = Button("buttonOk", "OK", Save);
			Button buttonCancel = new Button { Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
			buttons.Controls.Add(buttonOk);
			buttons.Controls.Add(buttonCancel);
			AcceptButton = buttonOk;
			CancelButton = buttonCancel;

			Label hint = new Label { Dock = DockStyle.Top, Height = 30, Text = "The unit is shown after the number, with two decimals (e.g. \" m\" shows 3.14159 as 3.14 m)." };
			Panel left = new Panel { Dock = DockStyle.Fill, Padding = new Padding(6) };
			// Controls docked to the same edge are laid out from the last one added, so the hint
			// sits on top, the text box below it, and the list fills the rest.
			left.Controls.Add(listFormats);
			left.Controls.Add(textFormat);
			left.Controls.Add(hint);
			Controls.Add(left);
			Controls.Add(buttons);
		}

		private static Button Button(string name, string text, Action action)
		{
			Button button = new Button { Name = name, Text = text };
			button.Click += (sender, e) => action();
			return button;
		}

		private void Add()
		{
			// Empty text and exact duplicates are ignored. Items.Add returns the new index, and
			// selecting it also refreshes the text box.
			if (textFormat.Text.Length > 0 && !listFormats.Items.Contains(textFormat.Text))
				listFormats.SelectedIndex = listFormats.Items.Add(textFormat.Text);
		}

		private void Edit()
		{
			int index = listFormats.SelectedIndex;
			if (index >= 0 && textFormat.Text.Length > 0)
				listFormats.Items[index] = textFormat.Text;
		}

		private void Remove()
		{
			if (listFormats.SelectedIndex >= 0)
				listFormats.Items.RemoveAt(listFormats.SelectedIndex);
		}

		private void Move(int step)
		{
			int index = listFormats.SelectedIndex;
			// Nothing moves without a selection or past either end; for example, index 0 with step
			// -1 returns at once.
			if (index < 0 || index + step < 0 || index + step >= listFormats.Items.Count)
				return;
			object item = listFormats.Items[index];
			// Removing the item and then inserting it at index + step swaps it with its neighbour.
			// The selection follows it, so pressing Up or Down again keeps moving the same item.
			listFormats.Items.RemoveAt(index);
			listFormats.Items.Insert(index + step, item);
			listFormats.SelectedIndex = index + step;
		}

		private void Save()
		{
			// Each string becomes a new Settings.NumberFormat, so the list order becomes the order
			// stored in the settings.
			Settings.Instance.NumberFormats = listFormats.Items.Cast<string>().Select(format => new Settings.NumberFormat(format)).ToList();
			Settings.Instance.Save();
			DialogResult = DialogResult.OK;
		}
	}
}
