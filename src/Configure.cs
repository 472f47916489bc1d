/*
 * An options dialog with two buttons: Close only dismisses it, while Exit also raises the shared
 * Module1.exitNow flag before closing.
 */
namespace batterymeter
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class Configure : Form
    {
        private Button buttonExit;
        private Button buttonClose;

        public Configure() {
            this.InitializeComponent();
        }

        private void InitializeComponent() {
            this.buttonExit = new Button();
            this.buttonClose = new Button();
            base.SuspendLayout();
            this.buttonExit.Location = new Point(12, 12);
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.Size = new Size(0x4b, 0x17);
            this.buttonExit.TabIndex = 0;
            this.buttonExit.Text = "Exit";
            this.buttonExit.UseVisualStyleBackColor = true;
            this.buttonExit.Click += new EventHandler(this.buttonExit_Click);
            this.buttonClose.Location = new Point(0x63, 12);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(0x4b, 0x17);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.buttonClose;
            base.ClientSize = new Size(0xba, 0x2f);
            base.Controls.Add(this.buttonClose);
            base.Controls.Add(this.buttonExit);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "Configure";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Battery Meter: options";
            base.ResumeLayout(false);
        }

        private void buttonExit_Click(object sender, EventArgs e) {
            // This handler closes only the dialog; the flag is left for other code to act on.
            Module1.exitNow = true;
            this.Close();
        }

        private void buttonClose_Click(object sender, EventArgs e) {
            this.Close();
        }
    }
}
