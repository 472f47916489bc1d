/*
 * Shows a small borderless, always-on-top, semi-transparent battery gauge near the bottom corner
 * of the screen, plus one of three tray icons chosen by charge level. Each paint reads fresh power
 * status through updateBattery and passes it to Module1.drawMeter. A slow timer forces that
 * repaint every 15 seconds. A fast timer repaints sooner when a remaining-time estimate appears,
 * when the background under the gauge switches between light and dark, or when
 * Module1.invalidateNow is set. Module1.exitNow closes the form, and double-clicking any tray icon
 * opens the Configure window.
 */
namespace batterymeter
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Security.Permissions;
    using System.Windows.Forms;

    public partial class BatteryMeter : Form
    {
        private int battPct;
        private byte battAC;
        /// <summary>
        /// Holds -1 when the system cannot estimate the remaining time; remHrs and remMin are split
        /// from it.
        /// </summary>
        private int remTotSecs;
        private int remHrs;
        private int remMin;
        private int screenW;
        private int screenH;
        private Pen pen;
        private bool positionLeft;
        private bool rgbUnderIsWhite;
        private Configure config;
        private Splash splash;
        private Timer timerLoFreq;
        private NotifyIcon systrayHigh;
        private NotifyIcon systrayMed;
        private NotifyIcon systrayLow;
        private Timer timerHiFreq;
        private IContainer components;

        /// <summary>
        /// Anchors the window to the bottom-left or bottom-right of the primary screen, inset by
        /// Module1's spacers, and sets its size to 30×140 to match the fixed ClientSize. The cached
        /// screen size lets timerHiFreq detect a resolution change.
        /// </summary>
        private unsafe void positionMeter() {
            this.screenW = Module1.GetSystemMetrics(0);
            this.screenH = Module1.GetSystemMetrics(1);
            if (this.positionLeft) {
                Module1.SetWindowPos((HWND__*)base.Handle.ToPointer(), 0, Module1.horizSpacer, (this.screenH - Module1.vertSpacer) - base.Height, 30, 140, 4);
            }
            else {
                Module1.SetWindowPos((HWND__*)base.Handle.ToPointer(), 0, (this.screenW - Module1.horizSpacer) - base.Width, (this.screenH - Module1.vertSpacer) - base.Height, 30, 140, 4);
            }
        }

        public unsafe BatteryMeter() {
            bool constructed = false;
            HWND__* hwnd;
            try {
                // Sampled before InitializeComponent, so the contrast flag already has a value at
                // the first paint.
                this.rgbUnderIsWhite = this.avgRGBunder() > 0.5;
                this.InitializeComponent();
                // Reading Handle creates the window; its extended style then gains 0x80, the
                // tool-window style that keeps it out of Alt+Tab.
                hwnd = (HWND__*)base.Handle.ToPointer();
                int exStyle = Module1.GetWindowLongW(hwnd, -20);
                Module1.SetWindowLongW(hwnd, -20, exStyle | 128);
                base.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
                this.positionLeft = false;
                this.positionMeter();
                this.splash = new Splash();
                this.splash.Show();
                constructed = true;
            }
            finally {
                // If any step threw, the partly built form is disposed before the exception
                // propagates.
                if (!constructed) {
                    base.Dispose(true);
                }
            }
        }

        private void InitializeComponent() {
            ComponentResourceManager manager = null;
            this.components = new Container();
            manager = new ComponentResourceManager(typeof(BatteryMeter));
            this.timerHiFreq = new Timer(this.components);
            this.timerLoFreq = new Timer(this.components);
            this.systrayHigh = new NotifyIcon(this.components);
            this.systrayMed = new NotifyIcon(this.components);
            this.systrayLow = new NotifyIcon(this.components);
            base.SuspendLayout();
            this.timerHiFreq.Enabled = true;
            this.timerHiFreq.Tick += new EventHandler(this.timerHiFreq_Tick);
            this.timerLoFreq.Enabled = true;
            this.timerLoFreq.Interval = 0x3a98;
            this.timerLoFreq.Tick += new EventHandler(this.timerLoFreq_Tick);
            this.systrayHigh.Icon = (Icon) manager.GetObject("systrayHigh.Icon");
            this.systrayHigh.Text = "Battery Meter: double click for options";
            this.systrayHigh.MouseDoubleClick += new MouseEventHandler(this.systrayHigh_MouseDoubleClick);
            this.systrayMed.Icon = (Icon) manager.GetObject("systrayMed.Icon");
            this.systrayMed.Text = "Battery Meter: double click for options";
            this.systrayMed.MouseDoubleClick += new MouseEventHandler(this.systrayMed_MouseDoubleClick);
            this.systrayLow.Icon = (Icon) manager.GetObject("systrayLow.Icon");
            this.systrayLow.Text = "Battery Meter: double click for options";
            this.systrayLow.MouseDoubleClick += new MouseEventHandler(this.systrayLow_MouseDoubleClick);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.BackColor = SystemColors.Window;
            base.ClientSize = new Size(30, 140);
            base.ControlBox = false;
            base.FormBorderStyle = FormBorderStyle.None;
            base.MaximizeBox = false;
            base.MaximumSize = new Size(30, 140);
            base.MinimizeBox = false;
            base.MinimumSize = new Size(30, 140);
            base.Name = "BatteryMeter";
            this.Opacity = 0.66;
            base.ShowInTaskbar = false;
            base.SizeGripStyle = SizeGripStyle.Hide;
            base.StartPosition = FormStartPosition.Manual;
            this.Text = "BatteryMeter";
            base.TopMost = true;
            base.TransparencyKey = Color.White;
            this.Paint += new PaintEventHandler(this.BatteryMeter_Paint);
            this.Move += new EventHandler(this.BatteryMeter_Move);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Draws into an off-screen bitmap of the client size, then copies it to the screen in one
        /// step. A remaining time of -1 is passed to drawMeter as -1 hours.
        /// </summary>
        private void BatteryMeter_Paint(object sender, PaintEventArgs e) {
            Graphics graphics = null;
            Bitmap bitmap = null;
            this.updateBattery();
            bitmap = new Bitmap(base.ClientSize.Width, base.ClientSize.Height);
            graphics = Graphics.FromImage(bitmap);
            if (this.remTotSecs != -1) {
                Module1.drawMeter(graphics, this.rgbUnderIsWhite ? 1 : 0, 0, 0, this.battPct, this.remHrs, this.remMin);
            }
            else {
                Module1.drawMeter(graphics, this.rgbUnderIsWhite ? 1 : 0, 0, 0, this.battPct, -1, this.remMin);
            }
            e.Graphics.DrawImageUnscaled(bitmap, 0, 0);
            graphics.Dispose();
            bitmap.Dispose();
        }

        private void timerHiFreq_Tick(object sender, EventArgs e) {
            if (Module1.exitNow) {
                this.Close();
            }
            bool repaint = false;
            // While the estimate is unknown and AC is not reported online (status 1), the battery
            // is polled on every tick (default interval 100 ms). A repaint is queued as soon as an
            // estimate appears.
            if ((this.remTotSecs == -1) && (this.battAC != 1)) {
                this.updateBattery();
                if (this.remTotSecs != -1) {
                    repaint = true;
                }
            }
            if ((this.screenW != Module1.GetSystemMetrics(0)) || (this.screenH != Module1.GetSystemMetrics(1))) {
                this.positionMeter();
            }
            double avg = this.avgRGBunder();
            // A light/dark flip takes priority over invalidateNow. That flag is cleared only on a
            // tick without a flip, so the request is not lost.
            if (this.rgbUnderIsWhite != (avg > 0.5)) {
                this.rgbUnderIsWhite = avg > 0.5;
                repaint = true;
            }
            else if (Module1.invalidateNow) {
                Module1.invalidateNow = false;
                repaint = true;
            }
            if (repaint) {
                this.Invalidate();
            }
        }

        private void BatteryMeter_MouseEnter(object sender, EventArgs e) {
            this.positionLeft = !this.positionLeft;
            this.positionMeter();
        }

        private void BatteryMeter_MouseHover(object sender, EventArgs e) {
            this.positionLeft = !this.positionLeft;
            this.positionMeter();
        }

        /// <summary>
        /// Fires every 15000 ms (0x3a98), so the percentage and time stay current even when nothing
        /// else triggers a paint.
        /// </summary>
        private void timerLoFreq_Tick(object sender, EventArgs e) {
            this.Invalidate();
        }

        private unsafe void updateBattery() {
            _SYSTEM_POWER_STATUS status;
            Module1.GetSystemPowerStatus(&status);
            this.battAC = status.ACLineStatus;
            this.battPct = status.BatteryLifePercent;
            this.remTotSecs = status.BatteryLifeTime;
            // Example: 5000 s gives remHrs 1 and remMin 23 (1400 s left over, divided by 60).
            this.remHrs = this.remTotSecs / 3600;
            this.remMin = (this.remTotSecs % 3600) / 60;
            // Exactly one tray icon is visible: high above 66, medium from 34 to 66, low at 33 or
            // below.
            this.systrayHigh.Visible = this.battPct > 66;
            this.systrayMed.Visible = (this.battPct > 33) && (this.battPct <= 66);
            this.systrayLow.Visible = this.battPct <= 33;
        }

        /// <summary>
        /// Copies the screen area under the form's current bounds and returns the mean pixel
        /// brightness, from 0 (black) to 1 (white).
        /// </summary>
        private double avgRGBunder() {
            Rectangle bounds = base.Bounds;
            Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            graphics.Dispose();
            double sum = 0.0;
            for (int i = 0; i < bounds.Width; i++) {
                for (int j = 0; j < bounds.Height; j++) {
                    sum += bitmap.GetPixel(i, j).GetBrightness();
                }
            }
            bitmap.Dispose();
            return sum / (bounds.Width * bounds.Height);
        }

        private void systrayDoubleClick(object sender, MouseEventArgs e) {
            // A closed Configure form is disposed, so a new one is created in that case; otherwise
            // the existing one is shown and brought to the front.
            if ((this.config == null) || this.config.IsDisposed) {
                this.config = new Configure();
            }
            this.config.Show();
            this.config.Activate();
        }

        private void systrayHigh_MouseDoubleClick(object sender, MouseEventArgs e) {
            systrayDoubleClick(sender, e);
        }

        private void systrayMed_MouseDoubleClick(object sender, MouseEventArgs e) {
            systrayDoubleClick(sender, e);
        }

        private void systrayLow_MouseDoubleClick(object sender, MouseEventArgs e) {
            systrayDoubleClick(sender, e);
        }

        [SecurityPermission(SecurityAction.Demand, Flags=SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m) {
            // Answering the hit test as caption (2) lets the user drag the gauge from any point,
            // and the Move handler then rechecks the background. The two listed system commands
            // are swallowed; all other messages go to the base handler.
            if (m.Msg == 0x84) {
                m.Result = (IntPtr) 2;
            }
            else if ((m.Msg != 0x112) || (((int) m.WParam != 0xf030) && ((int) m.WParam != 0xf032))) {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Left empty, so the base resize processing, including raising the Resize event, is
        /// skipped.
        /// </summary>
        protected override void OnResize(EventArgs e) {
        }

        private void BatteryMeter_Move(object sender, EventArgs e) {
            double avg = this.avgRGBunder();
            if (this.rgbUnderIsWhite != (avg > 0.5)) {
                this.rgbUnderIsWhite = avg > 0.5;
                this.Invalidate();
            }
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
