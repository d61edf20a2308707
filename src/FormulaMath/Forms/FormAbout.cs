/*
 * Shows an About dialog with the add-in's name, version, build date and licence description, and a
 * checkable list holding every FeatureFlagNames member in enum order. SetFeatureFlags and
 * GetFeatureFlags move the checked state to and from comma-separated text. GetFeatureFlags writes
 * the same form that SetFeatureFlags reads.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using FormulaMath.Models.Enums;
using JalbeVex.Common;
using JalbeVex.Common.Licensing;
using Licensing;

namespace FormulaMath.Forms
{
	/// <summary>
	/// The add-in's name, version, build date and licence state, and the list of enabled feature flags.
	/// </summary>
	internal sealed class FormAbout : Form
	{
		private readonly CheckedListBox listFeatureFlags = new CheckedListBox { Name = "listFeatureFlags", Dock = DockStyle.Fill, CheckOnClick = true };

		public FormAbout(LicenseResult license)
		{
			Name = "FormAbout";
			Text = "About " + UpdateHelper.GetAddinName();
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new System.Drawing.Size(380, 300);
			Label labelInfo = new Label
			{
				Name = "labelInfo",
				Dock = DockStyle.Top,
				Height = 130,
				Padding = new Padding(10),
				Text = UpdateHelper.GetAddinName() + Environment.NewLine
					+ "Version " + UpdateHelper.CurrentVersion + Environment.NewLine
					+ "Built " + UpdateHelper.dateTime_0.ToString("d MMM yyyy") + Environment.NewLine + Environment.NewLine
					+ FormLicense.DescribeLicense(license)
			};
			Label labelFlags = new Label { Dock = DockStyle.Top, Text = "Enabled feature flags:", Padding = new Padding(10, 0, 0, 0) };
			foreach (object flag in Enum.GetValues(typeof(FeatureFlagNames)))
			{
				listFeatureFlags.Items.Add(flag);
			}
			Button buttonOk = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
			AcceptButton = buttonOk;
			// Docking lays out the last-added control first. The button takes the bottom, the info
			// label and then the flags label stack at the top, and the list, added first, fills
			// the space that is left.
			Controls.Add(listFeatureFlags);
			Controls.Add(labelFlags);
			Controls.Add(labelInfo);
			Controls.Add(buttonOk);
		}

		/// <summary>Checks the flags named in the comma-separated list (case ignored).</summary>
		public void SetFeatureFlags(string csv)
		{
			string[] names = (csv ?? "").Split(',').Select(name => name.Trim()).ToArray();
			for (int index = 0; index < listFeatureFlags.Items.Count; index++)
			{
				string flag = listFeatureFlags.Items[index].ToString();
				// Every item is set, so a flag that is not named ends up unchecked. Names are
				// trimmed first, so "a, b" matches a and b.
				listFeatureFlags.SetItemChecked(index, names.Any(name => name.Equals(flag, StringComparison.InvariantCultureIgnoreCase)));
			}
		}

		/// <summary>The checked flags, comma-separated.</summary>
		public string GetFeatureFlags()
		{
			return string.Join(",", listFeatureFlags.CheckedItems.Cast<object>());
		}
	}
}
