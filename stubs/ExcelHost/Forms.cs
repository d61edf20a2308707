// Part of the console host: shows the windows the add-in opened and works their controls as a user would.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace ExcelHost
{
    internal static class Forms
    {
        private static IEnumerable<Form> Open() => Application.OpenForms.Cast<Form>().Where(f => f.Visible && !(f.GetType() == typeof(Form) && f.Text == "Excel")).ToList();

        private static T OnThread<T>(Control control, Func<T> action) => control.InvokeRequired ? (T)control.Invoke(action) : action();

        public static void List(Action<string> write)
        {
            foreach (Form form in Open())
                OnThread(form, () =>
                {
                    write("form " + form.Name + " '" + form.Text + "'" + (form.Modal ? " (dialog)" : ""));
                    if (form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(form) is string message)
                        write("  message '" + message.Replace("\n", "\\n") + "'");
                    ListControls(form, "  ", write);
                    return 0;
                });
        }

        private static void ListControls(Control parent, string indent, Action<string> write)
        {
            foreach (Control control in parent.Controls.Cast<Control>().Where(c => c.Visible).OrderBy(c => c.Top).ThenBy(c => c.Left))
            {
                string line = indent + control.GetType().Name + " " + control.Name + (string.IsNullOrEmpty(control.Text) ? "" : " '" + control.Text.Replace("\n", "\\n") + "'") + (control.Enabled ? "" : " (disabled)");
                switch (control)
                {
                    case CheckBox checkBox:
                        line += checkBox.Checked ? " [x]" : " [ ]";
                        break;
                    case RadioButton radio:
                        line += radio.Checked ? " (o)" : " ( )";
                        break;
                    case ListBox list:
                        line += " items: " + string.Join(" | ", list.Items.Cast<object>().Select((i, n) => (list.SelectedItems.Contains(i) ? "*" : "") + (list is CheckedListBox checkedList && checkedList.GetItemChecked(n) ? "[x] " : "") + list.GetItemText(i)));
                        break;
                    case ComboBox combo:
                        line += " items: " + string.Join(" | ", combo.Items.Cast<object>().Select(combo.GetItemText));
                        break;
                    case TreeView tree:
                        foreach (TreeNode node in All(tree.Nodes))
                            write(indent + "  " + new string(' ', 2 * node.Level) + (node.IsSelected ? "* " : "- ") + node.Text);
                        break;
                    case ListView view:
                        foreach (ListViewItem item in view.Items)
                            write(indent + "  " + (item.Selected ? "* " : "- ") + string.Join(" | ", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)));
                        break;
                    case DataGridView grid:
                        foreach (DataGridViewRow row in grid.Rows)
                            write(indent + "  - " + string.Join(" | ", row.Cells.Cast<DataGridViewCell>().Select(c => c.FormattedValue)));
                        break;
                    case WebBrowser browser:
                        write(indent + "  text: " + (browser.DocumentText ?? "").Length + " characters of HTML");
                        break;
                }
                write(line);
                if (control.ContextMenuStrip != null)
                    write(indent + "  context menu: " + string.Join(" | ", control.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text)));
                if (!(control is UpDownBase) && !(control is DataGridView))
                    ListControls(control, indent + "  ", write);
            }
        }

        private static IEnumerable<TreeNode> All(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));

        private static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>
        /// click FORM CONTROL | settext FORM CONTROL TEXT | check FORM CONTROL true|false | choose FORM CONTROL ITEM | close FORM | screenshot FORM FILE.
        /// A form or control is named by its Name or its Text; of several forms so named, the one opened last.
        /// </summary>
        public static void Act(string verb, string argument, Action<string> write)
        {
            // The form's Name or Text (which may hold spaces) starts the argument.
            string key = Open().SelectMany(f => new[] { f.Name, f.Text }).Where(k => k.Length > 0 && (argument == k || argument.StartsWith(k + " "))).OrderByDescending(k => k.Length).FirstOrDefault() ?? argument.Split(' ')[0];
            string rest = argument.Substring(key.Length).Trim();
            string[] parts = new[] { key }.Concat(verb == "close" || rest.Length == 0 ? new string[0] : rest.Split(new[] { ' ' }, verb == "click" ? 1 : 2)).ToArray();
            Form form = Open().LastOrDefault(f => f.Name == parts[0] || f.Text == parts[0]);
            if (form == null)
            {
                write("no form " + parts[0]);
                return;
            }
            write(OnThread(form, () =>
            {
                if (verb == "close")
                {
                    form.Close();
                    return "closed " + parts[0];
                }
                if (verb == "screenshot")
                {
                    using (var bitmap = new System.Drawing.Bitmap(form.Width, form.Height))
                    {
                        form.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, form.Width, form.Height));
                        // Mono draws only the form itself: each visible control is drawn over it at its place.
                        using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                            foreach (Control shown in All(form).Where(c => c.Visible && c.Width > 0 && c.Height > 0))
                                using (var own = new System.Drawing.Bitmap(shown.Width, shown.Height))
                                {
                                    shown.DrawToBitmap(own, new System.Drawing.Rectangle(0, 0, shown.Width, shown.Height));
                                    System.Drawing.Point at = shown.PointToScreen(System.Drawing.Point.Empty);
                                    graphics.DrawImage(own, at.X - form.Left, at.Y - form.Top);
                                }
                        bitmap.Save(parts[1] + (parts.Length > 2 ? " " + parts[2] : ""), ImageFormat.Png);
                    }
                    return "screenshot " + parts[1];
                }
                Control control = All(form).FirstOrDefault(c => c.Name == parts[1] || c.Text == parts[1]);
                if (control == null && verb == "click")
                    return ClickMenuItem(form, parts[1]);
                if (control == null)
                    return "no control " + parts[1];
                string value = parts.Length > 2 ? parts[2] : "";
                switch (verb)
                {
                    case "click":
                        // A button's PerformClick does nothing unless the button can take focus,
                        // but other controls get OnClick through reflection, which raises Click
                        // even on a disabled or hidden control, where a user's click would do
                        // nothing.
                        if (control is Button button)
                            button.PerformClick();
                        else
                            control.GetType().GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
                        break;
                    case "settext":
                        // Setting Text raises TextChanged but none of the key events that a user's
                        // typing raises.
                        control.Text = value;
                        break;
                    case "check":
                        ((CheckBox)control).Checked = bool.Parse(value);
                        break;
                    case "choose":
                        Choose(control, value);
                        break;
                }
                return verb + " " + parts[1];
            }));
        }

        /// <summary>
        /// A context menu item: its menu opens (on the control that has it, as a right-click does), then the item is clicked.
        /// </summary>
        private static string ClickMenuItem(Form form, string name)
        {
            Control owner = All(form).FirstOrDefault(c => c.ContextMenuStrip != null && c.ContextMenuStrip.Items.Cast<ToolStripItem>().Any(i => i.Name == name || i.Text == name));
            if (owner == null)
                return "no control " + name;
            ContextMenuStrip menu = owner.ContextMenuStrip;
            System.ComponentModel.CancelEventArgs opening = new System.ComponentModel.CancelEventArgs();
            // Only the Opening event is raised; the menu is never shown, so Opened does not fire
            // and this call does not set SourceControl, as a right-click would.
            typeof(ToolStripDropDown).GetMethod("OnOpening", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(menu, new object[] { opening });
            ToolStripItem item = menu.Items.Cast<ToolStripItem>().First(i => i.Name == name || i.Text == name);
            if (opening.Cancel || !item.Available)
                return "menu item not shown: " + name;
            item.PerformClick();
            return "click " + name;
        }

        private static void Choose(Control control, string item)
        {
            switch (control)
            {
                case ListBox box:
                    box.SelectedIndex = box.Items.Cast<object>().ToList().FindIndex(i => box.GetItemText(i) == item);
                    break;
                case ComboBox combo:
                    // Setting SelectedIndex raises SelectedIndexChanged but not
                    // SelectionChangeCommitted, which WinForms raises only for a user's choice.
                    combo.SelectedIndex = combo.Items.Cast<object>().ToList().FindIndex(i => combo.GetItemText(i) == item);
                    break;
                case TreeView tree:
                    // Setting SelectedNode raises BeforeSelect and AfterSelect with
                    // TreeViewAction.Unknown, not ByMouse or ByKeyboard as for a user.
                    tree.SelectedNode = All(tree.Nodes).First(n => n.Text == item);
                    break;
                case ListView view:
                    foreach (ListViewItem entry in view.Items)
                        entry.Selected = entry.Text == item || entry.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(s => s.Text == item);
                    break;
                default:
                    throw new InvalidOperationException(control.Name + " has no items");
            }
        }
    }
}
