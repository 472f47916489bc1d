/*
 * Tells the user that the license key has expired and collects a new one. OK sends the typed key
 * to LicenseServer.Check. A valid key is stored under "key" in the per-user application registry
 * and the form's result becomes OK; an invalid key brings up a message box and leaves the form
 * open. The link opens its own text, and Cancel closes the form with DialogResult.Cancel.
 */
namespace batterymeter
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class EnterKey : Form
    {
        // license key entry
        private Label label1;
        private Label label2;
        private LinkLabel linkLabel1;
        private Label label3;
        private Label label4;
        private TextBox textBox1;
        private Button buttonOK;
        private Button buttonCancel;
        private Container components;

        public EnterKey() {
            bool constructed = false;
            try {
                this.InitializeComponent();
                this.textBox1.Focus();
                constructed = true;
            }
            finally {
                if (!constructed) {
                    base.Dispose(true);
                }
            }
        }

        private void InitializeComponent() {
            this.label1 = new Label();
            this.label2 = new Label();
            this.linkLabel1 = new LinkLabel();
            this.label3 = new Label();
            this.label4 = new Label();
            this.textBox1 = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x91, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Your license key has expired.";
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 0x18);
            this.label2.Name = "label2";
            this.label2.Size = new Size(60, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Please visit";
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new Point(70, 0x18);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new Size(0xe4, 13);
            this.linkLabel1.TabIndex = 2;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "http://www.meter-tools.example/battery.shtml";
            this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            this.label3.AutoSize = true;
            this.label3.Location = new Point(0x127, 0x18);
            this.label3.Name = "label3";
            this.label3.Size = new Size(0x67, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "to obtain a new key.";
            this.label4.AutoSize = true;
            this.label4.Location = new Point(12, 0x27);
            this.label4.Name = "label4";
            this.label4.Size = new Size(0x6f, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "Paste or type it below:";
            this.textBox1.CharacterCasing = CharacterCasing.Upper;
            this.textBox1.Location = new Point(0x10, 70);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new Size(0x179, 20);
            this.textBox1.TabIndex = 1;
            this.buttonOK.Location = new Point(0x141, 0x6d);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(0x4b, 0x17);
            this.buttonOK.TabIndex = 6;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(12, 0x6d);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(0x4b, 0x17);
            this.buttonCancel.TabIndex = 7;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            base.AcceptButton = this.buttonOK;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.buttonCancel;
            base.ClientSize = new Size(0x198, 0x93);
            base.Controls.Add(this.buttonCancel);
            base.Controls.Add(this.buttonOK);
            base.Controls.Add(this.textBox1);
            base.Controls.Add(this.label4);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.linkLabel1);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.label1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "EnterKey";
            this.Text = "Battery Meter: expired license key";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        private void buttonOK_Click(object sender, EventArgs e) {
            // The text box upper-cases typed characters, so the checked key and the stored key are
            // the same upper-case string.
            if (LicenseServer.Check(this.textBox1.Text)) {
                Application.UserAppDataRegistry.SetValue("key", this.textBox1.Text);
                base.DialogResult = DialogResult.OK;
            }
            else {
                MessageBox.Show("The key is not valid.", "Battery Meter");
            }
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            Process.Start(this.linkLabel1.Text);
        }

        private void buttonCancel_Click(object sender, EventArgs e) {
            this.Close();
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                try {
                    if (this.components != null) {
                        this.components.Dispose();
                    }
                }
                finally {
                    base.Dispose(true);
                }
            }
            else {
                base.Dispose(false);
            }
        }
    }
}
