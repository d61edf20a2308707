/*
 * Hosts the Word Writer editor control under a bar that picks the target Word document and the
 * reference style, with a status label at the bottom. The editor's status event fills the label,
 * and its Word start, refresh and close events rebuild the document list; opening the drop-down
 * and showing the form rebuild it too. Picking a document in the list makes it the editor's target
 * unless it already is, and picking a style writes it to the editor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FormulaEvaluation;
using FormulaMath.Forms.UserControls;
using FormulaMath.Models.Documentation;
using JalbeVex.Common.Services.Enums;
using Word = Microsoft.Office.Interop.Word;

namespace FormulaMath.Forms
{
	/// <summary>
	/// The Word Writer window: the documentation list and editor, the Word document to write to, the style of the
	/// references in equations, and a status line.
	/// </summary>
	public class FormWordWriter : Form
	{
		private readonly ComboBox comboBoxDocuments = new ComboBox { Name = "comboBoxDocuments", DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };

		private readonly ComboBox comboBoxReferenceStyle = new ComboBox { Name = "comboBoxReferenceStyle", DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };

		private readonly Label labelStatus = new Label { Dock = DockStyle.Bottom, Height = 20, TextAlign = ContentAlignment.MiddleLeft };

		/// <summary>
		/// Kept parallel to the items of comboBoxDocuments: index i in the combo box is document i
		/// here, which is how a selection is turned back into a document.
		/// </summary>
		private List<Word.Document> documents = new List<Word.Document>();

		public FormWordWriter()
		{
			Name = nameof(FormWordWriter);
			Text = "Word Writer";
			ClientSize = new Size(1120, 560);
			ShowInTaskbar = false;
			WordWriter = new UcWordWriter { Dock = DockStyle.Fill };
			// A null colour resets the label to the normal text colour.
			WordWriter.OnStatusChanged += (text, color) => { labelStatus.Text = text; labelStatus.ForeColor = color ?? SystemColors.ControlText; };
			WordWriter.OnWordStarted += () => RefreshDocuments(true);
			WordWriter.OnWordDocsRefreshed += () => RefreshDocuments(true);
			WordWriter.OnWordClosed += () => RefreshDocuments(false);
			// Only the styles the Word Writer turns into equation references are offered.
			comboBoxReferenceStyle.Items.AddRange(new object[] { SettingsEnums.MathViewRangeStyles.Address, SettingsEnums.MathViewRangeStyles.CellToLeft, SettingsEnums.MathViewRangeStyles.CellAbove, SettingsEnums.MathViewRangeStyles.Name, SettingsEnums.MathViewRangeStyles.TableHeader, SettingsEnums.MathViewRangeStyles.Value, SettingsEnums.MathViewRangeStyles.FormattedValue });
			// Set before the change handler is attached, so this first selection is not passed to
			// the editor.
			comboBoxReferenceStyle.SelectedIndex = 0;
			comboBoxReferenceStyle.SelectedIndexChanged += (sender, e) => WordWriter.SelectedReferenceStyle = (SettingsEnums.MathViewRangeStyles)comboBoxReferenceStyle.SelectedItem;
			comboBoxDocuments.DropDown += (sender, e) => RefreshDocuments(true);
			comboBoxDocuments.SelectedIndexChanged += comboBoxDocuments_SelectedIndexChanged;
			var panelTop = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
			panelTop.Controls.AddRange(new Control[] { new Label { Text = "Word document:", AutoSize = true, Anchor = AnchorStyles.Left }, comboBoxDocuments, new Label { Text = "References:", AutoSize = true, Anchor = AnchorStyles.Left }, comboBoxReferenceStyle });
			// The filling editor is added first so docking lays it out last, in the space the top
			// bar and the status label leave.
			Controls.Add(WordWriter);
			Controls.Add(panelTop);
			Controls.Add(labelStatus);
			FormPlacement.SetOwner(this, ServiceLocator.GetHost().AppHwnd);
			FormPlacement.CenterOnScreen(this);
			WordWriter.Init(DocumentationProject.Instance);
		}

		internal UcWordWriter WordWriter { get; }

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			RefreshDocuments(true);
		}

		/// <summary>
		/// Lists the open Word documents (starting Word when it does not run) and keeps the target document selected.
		/// </summary>
		private void RefreshDocuments(bool wordRuns)
		{
			// The Word events can call this from a thread other than the form's; the call is then
			// queued on the form's thread and this one returns.
			if (InvokeRequired)
			{
				BeginInvoke((MethodInvoker)(() => RefreshDocuments(wordRuns)));
				return;
			}
			try
			{
				// When Word has closed, the list is emptied without touching WordApp.
				documents = wordRuns ? WordWriter.WordApp.Documents.Cast<Word.Document>().ToList() : new List<Word.Document>();
				comboBoxDocuments.Items.Clear();
				comboBoxDocuments.Items.AddRange(documents.Select(document => document.Name).ToArray<object>());
				// IndexOf gives -1 when the live document is not in the list, which leaves nothing
				// selected. Setting the index raises SelectedIndexChanged, whose check against the
				// live document keeps it from setting the same target again.
				comboBoxDocuments.SelectedIndex = documents.IndexOf(WordWriter.GetLiveDocument());
			}
			catch (Exception ex)
			{
				ServiceLocator.GetLogger()?.LogErrorSilent(ex);
			}
		}

		private void comboBoxDocuments_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (comboBoxDocuments.SelectedIndex >= 0 && documents[comboBoxDocuments.SelectedIndex] != WordWriter.GetLiveDocument())
				WordWriter.SetActiveDocument(documents[comboBoxDocuments.SelectedIndex]);
		}
	}
}
