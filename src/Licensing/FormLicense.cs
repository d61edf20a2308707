/*
 * Builds the whole dialog in code: a state label across the top, then rows for serial and e-mail,
 * each with its own button, then Deactivate and Close. Every request goes through RunRequest,
 * which shows a wait cursor and reports any exception in a message box. It then always reloads the
 * licence, so the label, the License property and the Deactivate button follow the latest load.
 * DescribeLicense is static and only turns a LicenseResult into the text shown.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FormulaMath;
using JalbeVex.Common;
using JalbeVex.Common.Licensing;
using JalbeVex.CommonForExcelAddins.Forms;

namespace Licensing
{
	/// <summary>
	/// Shows the licence state and offers activation by serial, a trial by e-mail and
	/// deactivation. After each request the licence is loaded again through LicenseManager with
	/// the public keys the form was given.
	/// </summary>
	internal sealed class FormLicense : Form
	{
		private readonly string publicKeyPrimary;
		private readonly string publicKeySecondary;
		private readonly LicenseManager licenseManager;
		/// <summary>
		/// A maximum width of 440 with height 0 makes long text wrap at 440 pixels while the label
		/// grows downwards without limit.
		/// </summary>
		private readonly Label labelState = new Label { AutoSize = true, MaximumSize = new System.Drawing.Size(440, 0) };
		private readonly TextBox textSerial = new TextBox { Name = "textSerial", Width = 240 };
		private readonly TextBox textEmail = new TextBox { Name = "textEmail", Width = 240 };
		private readonly Button buttonDeactivate = new Button { Text = "Deactivate", AutoSize = true };

		public FormLicense(string publicKeyPrimary, string publicKeySecondary, LicenseManager licenseManager, int ownerHwnd)
		{
			this.publicKeyPrimary = publicKeyPrimary;
			this.publicKeySecondary = publicKeySecondary;
			this.licenseManager = licenseManager;
			Name = "FormLicense";
			Text = UpdateHelper.GetAddinName() + " License";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 3, AutoSize = true, Padding = new Padding(10), Dock = DockStyle.Fill };
			table.Controls.Add(labelState, 0, 0);
			table.SetColumnSpan(labelState, 3);
			// The lambdas read the text boxes only when clicked, so each request gets the trimmed
			// text of that moment; AddRow refuses empty input before calling them.
			AddRow(table, 1, "Serial number:", textSerial, "Activate", () => licenseManager.ActivateLicense(textSerial.Text.Trim()));
			AddRow(table, 2, "E-mail (trial):", textEmail, "Start trial", () => licenseManager.StartTrial(textEmail.Text.Trim()));
			buttonDeactivate.Click += (sender, e) => DeactivateLicense();
			Button buttonClose = new Button { Text = "Close", AutoSize = true, DialogResult = DialogResult.Cancel };
			table.Controls.Add(buttonDeactivate, 1, 3);
			table.Controls.Add(buttonClose, 2, 3);
			CancelButton = buttonClose;
			Controls.Add(table);
			// The first load runs in the constructor, so License, the label and the Deactivate
			// button are set before the dialog is shown.
			ReloadLicense();
			FormPlacement.SetOwner(this, ownerHwnd);
		}

		/// <summary>
		/// The result of the latest LoadLicense call, replaced after every request; it is public,
		/// so it can be read after the dialog closes.
		/// </summary>
		public LicenseResult License { get; private set; }

		/// <summary>The licence state as lines of text; "no licence" when there is none.</summary>
		internal static string DescribeLicense(LicenseResult license)
		{
			if (license == null || license.method_2() == LicenseCheckResults.Missing)
			{
				return "Licence: no licence";
			}
			StringBuilder text = new StringBuilder();
			// Turns the enum name into words: underscores are removed, then a space is put between
			// a lower-case and an upper-case letter, e.g. Invalid_HardwareId becomes
			// InvalidHardwareId and then Invalid Hardware Id.
			string status = Regex.Replace(license.method_2().ToString().Replace("_", ""), "(?<=[a-z])(?=[A-Z])", " ");
			// If both method_7 and method_9 are true, only " (trial)" is shown, because the trial
			// test comes first.
			text.AppendLine("Licence: " + status + (license.method_7() ? " (trial)" : license.method_9() ? " (subscription)" : ""));
			text.AppendLine("Product: " + (license.method_35() ?? UpdateHelper.GetAddinName()));
			// The expiry line appears only when method_12 is not DateTime.MinValue; the date it
			// shows comes from method_14 and the day count from method_17.
			if (license.method_12() != DateTime.MinValue)
			{
				text.AppendLine("Expires: " + license.method_14().ToString("d MMM yyyy") + " (" + license.method_17() + " days)");
			}
			AppendIfSet(text, "Licensed to: ", license.method_20());
			AppendIfSet(text, "Company: ", license.method_18());
			AppendIfSet(text, "E-mail: ", license.method_24());
			AppendIfSet(text, "Phone: ", license.method_22());
			AppendIfSet(text, "Serial: ", license.method_27());
			AppendIfSet(text, "Licence id: ", license.method_29());
			if (license.method_2() == LicenseCheckResults.Invalid_HardwareId)
			{
				text.AppendLine("Licensed machine: " + license.method_31() + ", this machine: " + license.method_33());
			}
			if (license.method_0())
			{
				text.AppendLine("The grace period is over.");
			}
			// TrimEnd removes the newline left by the last AppendLine, so the label ends without a
			// blank line.
			return text.ToString().TrimEnd();
		}

		private static void AppendIfSet(StringBuilder text, string caption, string value)
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				text.AppendLine(caption + value);
			}
		}

		private void AddRow(TableLayoutPanel table, int row, string caption, TextBox textBox, string buttonText, Action request)
		{
			Button button = new Button { Text = buttonText, AutoSize = true };
			button.Click += (sender, e) =>
			{
				if (string.IsNullOrWhiteSpace(textBox.Text))
				{
					// caption.TrimEnd(':') turns "Serial number:" into "Serial number" for the
					// message.
					MessageBox.Show(this, "Please enter a value for " + caption.TrimEnd(':') + ".", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}
				RunRequest(buttonText, request);
			};
			table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
			table.Controls.Add(textBox, 1, row);
			table.Controls.Add(button, 2, row);
		}

		private void DeactivateLicense()
		{
			if (MessageBox.Show(this, "Deactivate the licence on this machine?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				// Sends the serial of the License from the last reload, the same value whose
				// presence enabled this button.
				RunRequest("Deactivate", () => licenseManager.DeactivateLicense(License.method_27()));
			}
		}

		private void RunRequest(string name, Action request)
		{
			Cursor = Cursors.WaitCursor;
			try
			{
				request();
			}
			catch (Exception exception)
			{
				MessageBox.Show(this, name + " failed: " + exception.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			finally
			{
				Cursor = Cursors.Default;
				// Reloading in finally refreshes the display after success and failure alike, so a
				// request that failed part-way still shows the licence as it now stands.
				ReloadLicense();
			}
		}

		private void ReloadLicense()
		{
			License = licenseManager.LoadLicense(publicKeyPrimary, publicKeySecondary);
			labelState.Text = DescribeLicense(License);
			// Deactivate is offered only when the loaded licence has a serial, since
			// DeactivateLicense sends that serial.
			buttonDeactivate.Enabled = !string.IsNullOrWhiteSpace(License.method_27());
		}
	}
}
