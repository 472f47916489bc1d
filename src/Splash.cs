/*
 * A borderless, topmost title window centred on the screen that closes itself when its timer first
 * fires.
 */
namespace batterymeter
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class Splash : Form
    {
        private Label label1;
        private Timer timerClose;
        private IContainer components;

        public Splash() {
            this.InitializeComponent();
        }

        private void InitializeComponent() {
            this.components = new Container();
            this.label1 = new Label();
            this.timerClose = new Timer(this.components);
            base.SuspendLayout();
            this.label1.Dock = DockStyle.Fill;
            this.label1.Font = new Font(FontFamily.GenericSansSerif, 14f);
            this.label1.Name = "label1";
            this.label1.TabIndex = 0;
            this.label1.Text = "Battery Meter";
            this.label1.TextAlign = ContentAlignment.MiddleCenter;
            this.timerClose.Enabled = true;
            this.timerClose.Interval = 0xbb8;
            this.timerClose.Tick += new EventHandler(this.timerClose_Tick);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0xc8, 0x50);
            base.Controls.Add(this.label1);
            base.FormBorderStyle = FormBorderStyle.None;
            base.Name = "Splash";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Splash";
            base.TopMost = true;
            base.ResumeLayout(false);
        }

        private void timerClose_Tick(object sender, EventArgs e) {
            // Stopping the timer first keeps a further tick from calling Close again.
            this.timerClose.Enabled = false;
            this.Close();
        }

        /// <summary>
        /// Disposes the components container, which owns the timer, and then the base form.
        /// </summary>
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
