/*
 * Shows a dialog for converting text in the selected cells: Greek names to symbols, "_" and "^"
 * markers to subscripts and superscripts, and a choice of bracket pair. The bracket choice lives
 * in the shared Settings instance. The constructor restores it, and the combo box handler writes
 * it back on every selection change. Apply passes both check box states and the stored bracket
 * pair to TextTransformer.ConvertCellText, then closes the form.
 */
namespace FormulaMath.Forms;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JalbeVex.CommonForExcelAddins.Utilities;
using FormulaMath.Services;

internal sealed class FormConvertCellText : Form
{
	private IContainer components;

	private Button buttonOk;

	private Button buttonCancel;

	private Panel panel1;

	private Panel panel2;

	private Label labelHeading;

	private CheckBox checkBoxGreekLetters;

	private CheckBox checkBoxUnderscores;

	private PictureBox pictureBox1;

	private Label labelInfo;

	private ComboBox comboBoxGroupingCharacters;

	private Label labelGroupingCharacters;

	private PictureBox pictureBox2;

	private Label labelShortcut;

	public FormConvertCellText()
	{
		InitializeComponent();
		// Read the stored value before touching SelectedIndex, because each index change runs the
		// handler, which overwrites the setting; setting index 0 first would replace "[]" or "{}"
		// with "()".
		string groupingCharacters = Settings.Instance.TextTransformGroupingCharacters;
		this.comboBoxGroupingCharacters.SelectedIndex = 0;
		if (groupingCharacters == "[]")
		{
			this.comboBoxGroupingCharacters.SelectedIndex = 1;
		}
		else if (groupingCharacters == "{}")
		{
			this.comboBoxGroupingCharacters.SelectedIndex = 2;
		}
		else
		{
			// Any other stored value, including an unset one, falls back to parentheses, and the
			// handler then saves "()".
			this.comboBoxGroupingCharacters.SelectedIndex = 0;
		}
		// The shortcut shown comes from the stored settings through EscapeKeys, and it replaces
		// the designer's placeholder text.
		this.labelShortcut.Text = "Keyboard Sortcut:  " + JalbeVex.CommonForExcelAddins.Utilities.ShortcutUtility.KeyMapper.EscapeKeys(Settings.Instance.ShortcutKeys_ConvertCellText);
	}

	private void checkBoxUnderscores_CheckedChanged(object sender, EventArgs e)
	{
	}

	private void buttonOk_Click(object sender, EventArgs e)
	{
		// The brackets come from the settings, not the combo box, because the selection handler
		// saves every change at once. So a choice stays saved even if the dialog is cancelled.
		TextTransformer.ConvertCellText(this.checkBoxGreekLetters.Checked, this.checkBoxUnderscores.Checked, Settings.Instance.TextTransformGroupingCharacters);
		this.Close();
	}

	private void buttonCancel_Click(object sender, EventArgs e)
	{
		this.Close();
	}

	private void comboBoxGroupingCharacters_SelectedIndexChanged(object sender, EventArgs e)
	{
		// Matches on the first character of the item text, so the items added in
		// InitializeComponent must keep their opening brackets.
		if (this.comboBoxGroupingCharacters.Text.StartsWith("("))
		{
			Settings.Instance.TextTransformGroupingCharacters = "()";
		}
		else if (this.comboBoxGroupingCharacters.Text.StartsWith("["))
		{
			Settings.Instance.TextTransformGroupingCharacters = "[]";
		}
		else
		{
			// Only item text starting with "(", "[" or "{" is accepted. A new item with any other
			// opening would throw here, even during construction when the constructor selects it.
			if (!this.comboBoxGroupingCharacters.Text.StartsWith("{"))
			{
				throw new NotImplementedException("Text not handled yet: " + this.comboBoxGroupingCharacters.Text);
			}
			Settings.Instance.TextTransformGroupingCharacters = "{}";
		}
	}

	private void checkBoxGreekLetters_CheckedChanged(object sender, EventArgs e)
	{
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Both check boxes start checked, so each new dialog begins with both conversions on. Only the
	/// bracket choice carries over between openings. Enter triggers Apply and Escape triggers
	/// Cancel through AcceptButton and CancelButton.
	/// </summary>
	private void InitializeComponent()
	{
		ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(FormConvertCellText));
		this.buttonOk = new Button();
		this.buttonCancel = new Button();
		this.panel1 = new Panel();
		this.labelShortcut = new Label();
		this.panel2 = new Panel();
		this.pictureBox2 = new PictureBox();
		this.labelHeading = new Label();
		this.checkBoxGreekLetters = new CheckBox();
		this.checkBoxUnderscores = new CheckBox();
		this.pictureBox1 = new PictureBox();
		this.labelInfo = new Label();
		this.comboBoxGroupingCharacters = new ComboBox();
		this.labelGroupingCharacters = new Label();
		this.panel1.SuspendLayout();
		this.panel2.SuspendLayout();
		((ISupportInitialize)this.pictureBox2).BeginInit();
		((ISupportInitialize)this.pictureBox1).BeginInit();
		base.SuspendLayout();
		this.buttonOk.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
		this.buttonOk.Location = new Point(436, 19);
		this.buttonOk.Margin = new Padding(2);
		this.buttonOk.Name = "buttonOk";
		this.buttonOk.Size = new Size(65, 24);
		this.buttonOk.TabIndex = 0;
		this.buttonOk.Text = "&Apply";
		this.buttonOk.UseVisualStyleBackColor = true;
		this.buttonOk.Click += new EventHandler(this.buttonOk_Click);
		this.buttonCancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
		this.buttonCancel.DialogResult = DialogResult.Cancel;
		this.buttonCancel.Location = new Point(514, 19);
		this.buttonCancel.Margin = new Padding(2);
		this.buttonCancel.Name = "buttonCancel";
		this.buttonCancel.Size = new Size(56, 24);
		this.buttonCancel.TabIndex = 1;
		this.buttonCancel.Text = "&Cancel";
		this.buttonCancel.UseVisualStyleBackColor = true;
		this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
		this.panel1.Controls.Add(this.labelShortcut);
		this.panel1.Controls.Add(this.buttonOk);
		this.panel1.Controls.Add(this.buttonCancel);
		this.panel1.Dock = DockStyle.Bottom;
		this.panel1.Location = new Point(0, 249);
		this.panel1.Margin = new Padding(2);
		this.panel1.Name = "panel1";
		this.panel1.Size = new Size(581, 52);
		this.panel1.TabIndex = 2;
		this.labelShortcut.AutoSize = true;
		this.labelShortcut.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
		this.labelShortcut.Location = new Point(8, 19);
		this.labelShortcut.Name = "labelShortcut";
		this.labelShortcut.Size = new Size(59, 13);
		this.labelShortcut.TabIndex = 2;
		this.labelShortcut.Text = "Shortcut:";
		this.panel2.Controls.Add(this.pictureBox2);
		this.panel2.Controls.Add(this.labelHeading);
		this.panel2.Dock = DockStyle.Top;
		this.panel2.Location = new Point(0, 0);
		this.panel2.Margin = new Padding(2);
		this.panel2.Name = "panel2";
		this.panel2.Size = new Size(581, 41);
		this.panel2.TabIndex = 3;
		this.pictureBox2.Image = (Image)componentResourceManager.GetObject("pictureBox2.Image");
		this.pictureBox2.Location = new Point(12, 3);
		this.pictureBox2.Name = "pictureBox2";
		this.pictureBox2.Size = new Size(32, 32);
		this.pictureBox2.SizeMode = PictureBoxSizeMode.AutoSize;
		this.pictureBox2.TabIndex = 1;
		this.pictureBox2.TabStop = false;
		this.labelHeading.AutoSize = true;
		this.labelHeading.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
		this.labelHeading.Location = new Point(65, 9);
		this.labelHeading.Margin = new Padding(2, 0, 2, 0);
		this.labelHeading.Name = "labelHeading";
		this.labelHeading.Size = new Size(426, 13);
		this.labelHeading.TabIndex = 0;
		this.labelHeading.Text = "Convert text in selected cells to Greek letters, subscripts and superscripts";
		this.checkBoxGreekLetters.AutoSize = true;
		this.checkBoxGreekLetters.Checked = true;
		this.checkBoxGreekLetters.CheckState = CheckState.Checked;
		this.checkBoxGreekLetters.Location = new Point(42, 59);
		this.checkBoxGreekLetters.Margin = new Padding(2);
		this.checkBoxGreekLetters.Name = "checkBoxGreekLetters";
		this.checkBoxGreekLetters.Size = new Size(362, 17);
		this.checkBoxGreekLetters.TabIndex = 1;
		this.checkBoxGreekLetters.Text = "Convert Greek names to Greek symbols eg: alpha, ALPHA, beta, BETA";
		this.checkBoxGreekLetters.UseVisualStyleBackColor = true;
		this.checkBoxGreekLetters.CheckedChanged += new EventHandler(this.checkBoxGreekLetters_CheckedChanged);
		this.checkBoxUnderscores.AutoSize = true;
		this.checkBoxUnderscores.Checked = true;
		this.checkBoxUnderscores.CheckState = CheckState.Checked;
		this.checkBoxUnderscores.Location = new Point(42, 80);
		this.checkBoxUnderscores.Margin = new Padding(2);
		this.checkBoxUnderscores.Name = "checkBoxUnderscores";
		this.checkBoxUnderscores.Size = new Size(319, 17);
		this.checkBoxUnderscores.TabIndex = 2;
		this.checkBoxUnderscores.Text = "Convert _ to subscripts eg: D_x, and ^ to superscripts eg: D^3";
		this.checkBoxUnderscores.UseVisualStyleBackColor = true;
		this.checkBoxUnderscores.CheckedChanged += new EventHandler(this.checkBoxUnderscores_CheckedChanged);
		this.pictureBox1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
		this.pictureBox1.Image = (Image)componentResourceManager.GetObject("pictureBox1.Image");
		this.pictureBox1.Location = new Point(30, 177);
		this.pictureBox1.Name = "pictureBox1";
		this.pictureBox1.Size = new Size(16, 16);
		this.pictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
		this.pictureBox1.TabIndex = 23;
		this.pictureBox1.TabStop = false;
		this.labelInfo.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
		this.labelInfo.ForeColor = Color.Black;
		this.labelInfo.Location = new Point(52, 157);
		this.labelInfo.Name = "labelInfo";
		this.labelInfo.Size = new Size(519, 90);
		this.labelInfo.TabIndex = 22;
		this.labelInfo.Text = componentResourceManager.GetString("labelInfo.Text");
		this.comboBoxGroupingCharacters.DropDownStyle = ComboBoxStyle.DropDownList;
		this.comboBoxGroupingCharacters.FormattingEnabled = true;
		this.comboBoxGroupingCharacters.Items.AddRange(new object[3] { "(...)", "[...]", "{...}" });
		this.comboBoxGroupingCharacters.Location = new Point(146, 102);
		this.comboBoxGroupingCharacters.Name = "comboBoxGroupingCharacters";
		this.comboBoxGroupingCharacters.Size = new Size(69, 21);
		this.comboBoxGroupingCharacters.TabIndex = 24;
		this.comboBoxGroupingCharacters.SelectedIndexChanged += new EventHandler(this.comboBoxGroupingCharacters_SelectedIndexChanged);
		this.labelGroupingCharacters.AutoSize = true;
		this.labelGroupingCharacters.Location = new Point(39, 105);
		this.labelGroupingCharacters.Name = "labelGroupingCharacters";
		this.labelGroupingCharacters.Size = new Size(106, 13);
		this.labelGroupingCharacters.TabIndex = 25;
		this.labelGroupingCharacters.Text = "Grouping characters:";
		base.AcceptButton = this.buttonOk;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.CancelButton = this.buttonCancel;
		base.ClientSize = new Size(581, 301);
		base.Controls.Add(this.comboBoxGroupingCharacters);
		base.Controls.Add(this.labelGroupingCharacters);
		base.Controls.Add(this.pictureBox1);
		base.Controls.Add(this.labelInfo);
		base.Controls.Add(this.checkBoxGreekLetters);
		base.Controls.Add(this.checkBoxUnderscores);
		base.Controls.Add(this.panel2);
		base.Controls.Add(this.panel1);
		base.Margin = new Padding(2);
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormConvertCellText";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = FormStartPosition.CenterScreen;
		this.Text = "Convert Cell Text";
		this.panel1.ResumeLayout(false);
		this.panel1.PerformLayout();
		this.panel2.ResumeLayout(false);
		this.panel2.PerformLayout();
		((ISupportInitialize)this.pictureBox2).EndInit();
		((ISupportInitialize)this.pictureBox1).EndInit();
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
