/*
 * A WinForms user control that pairs an address text box with a button. The button opens Excel's
 * InputBox in range-picking mode and writes the picked range's address back into the box. A
 * cancelled pick reports null to the host. A real pick stores the Range, formats its address,
 * passes the text and the control's Tag to the host, and then raises AddressChanged. Address reads
 * and writes the text box directly, so typed text is never checked against a range.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using FormulaEvaluation;
using ExcelAddinHelpers;

namespace FormulaMath.Forms.UserControls
{
    /// <summary>
    /// Reference edit control
    /// This control wraps the windows edit control into a Excel RefEdit style control with a
    /// button that lets you pick a range of cells through Excel's input box.
    /// </summary>
    internal sealed class UcRefEdit : UserControl
    {
        private global::Microsoft.Office.Interop.Excel.Range selectedRange;
        /// <summary>
        /// A public delegate field rather than an event. It is invoked only after a successful
        /// pick, with null EventArgs.
        /// </summary>
        public EventHandler AddressChanged;
        /// <summary>
        /// When true, the address comes from RangeExtensions.GetExternalAddress; otherwise it is a
        /// plain A1 address with '$' removed.
        /// </summary>
        public bool UseCompactAddress = false;

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>
        /// The address.
        /// </value>
        public string Address
        {
            get
            {
                return this.txtAddress.Text;
            }
            set
            {
                this.txtAddress.Text = value;
            }
        }

        /// <summary>
        /// We use this method to show the button only.
        /// </summary>
        /// <param name="hidden">if set to <c>true</c> the textbox is hidden.</param>
        public void SetTextBoxHidden(bool hidden)
        {
            this.txtAddress.Visible = !hidden;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="UcRefEdit" /> class.
        /// with default editor location.
        /// </summary>
        public UcRefEdit()
        {
            InitializeComponent();
            // Index 1 is the image keyed RefEdit_maximised_16.bmp in InitializeComponent.
            this.btnState.Image = this.imageList1.Images[1];
            // The control's Text doubles as the prompt shown in the InputBox.
            this.Text = "Select cells:";
        }

        private void btnState_Click(object sender, EventArgs e)
        {
            ServiceLocator.GetHost().ActivateMainWindow();
            // 2000 and 1000 are passed as the box's Left and Top. Type 8 makes Excel return the
            // selected Range.
            object obj = ((global::Microsoft.Office.Interop.Excel._Application)ServiceLocator.GetHost().App).InputBox(Text, "Select cells", Address, 2000, 1000, Type.Missing, Type.Missing, 8);
            // When the user cancels, InputBox returns the Boolean false, so a bool result means no
            // range was picked.
            if (obj is bool)
            {
                ServiceLocator.GetHost().RaiseValueChanged(null, this.Tag);
            }
            else
            {
                this.selectedRange = (obj as global::Microsoft.Office.Interop.Excel.Range);
                // For a pick of B2:C3, the A1 branch receives $B$2:$C$3 and shows B2:C3.
                this.txtAddress.Text = UseCompactAddress ? RangeExtensions.GetExternalAddress(selectedRange, true, false) : this.selectedRange.get_Address(Type.Missing, Type.Missing, global::Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing).ToString().Replace("$", "");
                ServiceLocator.GetHost().RaiseValueChanged(this.txtAddress.Text, this.Tag);

                if (AddressChanged != null)
                    AddressChanged(this, null);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UcRefEdit));
            this.btnState = new System.Windows.Forms.Button();
            this.txtAddress = new System.Windows.Forms.TextBox();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.panelTextbox = new System.Windows.Forms.Panel();
            this.panelButton = new System.Windows.Forms.Panel();
            this.panelTextbox.SuspendLayout();
            this.panelButton.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnState
            // 
            this.btnState.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnState.Location = new System.Drawing.Point(0, 0);
            this.btnState.Margin = new System.Windows.Forms.Padding(7, 7, 7, 7);
            this.btnState.Name = "btnState";
            this.btnState.Size = new System.Drawing.Size(57, 54);
            this.btnState.TabIndex = 5;
            this.btnState.UseVisualStyleBackColor = true;
            this.btnState.Click += new System.EventHandler(this.btnState_Click);
            // 
            // txtAddress
            // 
            this.txtAddress.Dock = System.Windows.Forms.DockStyle.Top;
            this.txtAddress.Location = new System.Drawing.Point(0, 0);
            this.txtAddress.Margin = new System.Windows.Forms.Padding(7, 7, 7, 7);
            this.txtAddress.Multiline = true;
            this.txtAddress.Name = "txtAddress";
            this.txtAddress.Size = new System.Drawing.Size(571, 49);
            this.txtAddress.TabIndex = 4;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "RefEdit_minimised_16.bmp");
            this.imageList1.Images.SetKeyName(1, "RefEdit_maximised_16.bmp");
            // 
            // panelTextbox
            // 
            this.panelTextbox.Controls.Add(this.txtAddress);
            this.panelTextbox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelTextbox.Location = new System.Drawing.Point(0, 0);
            this.panelTextbox.Name = "panelTextbox";
            this.panelTextbox.Size = new System.Drawing.Size(571, 56);
            this.panelTextbox.TabIndex = 6;
            // 
            // panelButton
            // 
            this.panelButton.Controls.Add(this.btnState);
            this.panelButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelButton.Location = new System.Drawing.Point(571, 0);
            this.panelButton.Name = "panelButton";
            this.panelButton.Size = new System.Drawing.Size(57, 56);
            this.panelButton.TabIndex = 0;
            // 
            // UcRefEdit2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(14F, 29F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelTextbox);
            this.Controls.Add(this.panelButton);
            this.Margin = new System.Windows.Forms.Padding(7, 7, 7, 7);
            this.Name = "UcRefEdit2";
            this.Size = new System.Drawing.Size(628, 56);
            this.panelTextbox.ResumeLayout(false);
            this.panelTextbox.PerformLayout();
            this.panelButton.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        // Form Designer variable
        private System.ComponentModel.IContainer components;

        // UI controls
        internal System.Windows.Forms.Button btnState;
        internal System.Windows.Forms.TextBox txtAddress;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Panel panelTextbox;
        private System.Windows.Forms.Panel panelButton;
    }
}
