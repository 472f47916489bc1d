namespace batterymeter
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using Xunit;

    public class MeterTests
    {
        private static object call(object target, string name, params object[] args) {
            return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        private static object field(object target, string name) {
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        private static void powerSupply(string online, string capacity) {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(dir, "AC"));
            Directory.CreateDirectory(Path.Combine(dir, "BAT0"));
            if (online != null) {
                File.WriteAllText(Path.Combine(dir, "AC/online"), online);
                File.WriteAllText(Path.Combine(dir, "BAT0/capacity"), capacity);
                File.WriteAllText(Path.Combine(dir, "BAT0/energy_now"), "30000000");
                File.WriteAllText(Path.Combine(dir, "BAT0/power_now"), "20000000");
            }
            Environment.SetEnvironmentVariable("POWER_SUPPLY_DIR", dir);
        }

        [Fact]
        public void updateBattery_ReadsChargeAndTimeAndShowsTrayIconOfLevel() {
            powerSupply("0", "45");
            BatteryMeter meter = new BatteryMeter();
            call(meter, "updateBattery");
            Assert.Equal(new object[] { 45, 5400, 1, 30 }, new object[] { field(meter, "battPct"), field(meter, "remTotSecs"), field(meter, "remHrs"), field(meter, "remMin") });
            int[,] levels = { { 67, 1, 0, 0 }, { 66, 0, 1, 0 }, { 34, 0, 1, 0 }, { 33, 0, 0, 1 } };
            for (int i = 0; i < 4; i++) {
                powerSupply("1", levels[i, 0].ToString());
                call(meter, "updateBattery");
                Assert.Equal(-1, field(meter, "remTotSecs"));
                Assert.Equal(new bool[] { levels[i, 1] == 1, levels[i, 2] == 1, levels[i, 3] == 1 }, new bool[] { ((NotifyIcon) field(meter, "systrayHigh")).Visible, ((NotifyIcon) field(meter, "systrayMed")).Visible, ((NotifyIcon) field(meter, "systrayLow")).Visible });
            }
            powerSupply(null, null);
            call(meter, "updateBattery");
            Assert.Equal(new object[] { 255, -1 }, new object[] { field(meter, "battPct"), field(meter, "remTotSecs") });
            meter.Dispose();
        }

        private static Bitmap draw(int whiteUnder, int pct, int hrs) {
            Bitmap bitmap = new Bitmap(30, 140);
            Graphics graphics = Graphics.FromImage(bitmap);
            Module1.drawMeter(graphics, whiteUnder, 0, 0, pct, hrs, 30);
            graphics.Dispose();
            return bitmap;
        }

        private static bool inked(Bitmap bitmap, int top, int bottom) {
            for (int x = 0; x < 30; x++) {
                for (int y = top; y < bottom; y++) {
                    if (bitmap.GetPixel(x, y).A != 0) {
                        return true;
                    }
                }
            }
            return false;
        }

        [Fact]
        public void drawMeter_FillsGaugeInColourOfLevelAndShowsTimeWhenKnown() {
            Assert.Equal(Color.Orange.ToArgb(), draw(1, 45, 1).GetPixel(15, 100).ToArgb());
            Assert.Equal(0, draw(1, 45, 1).GetPixel(15, 70).A);
            Assert.Equal(Color.Green.ToArgb(), draw(1, 67, 1).GetPixel(15, 100).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), draw(1, 33, 1).GetPixel(15, 100).ToArgb());
            Assert.Equal(0, draw(1, 255, 1).GetPixel(15, 100).A);
            Assert.True(inked(draw(1, 45, 1), 124, 140));
            Assert.False(inked(draw(1, 45, -1), 124, 140));
            Bitmap light = draw(0, 100, 1);
            for (int x = 0; x < 30; x++) {
                for (int y = 0; y < 140; y++) {
                    Assert.NotEqual(Color.White.ToArgb(), light.GetPixel(x, y).ToArgb());
                }
            }
        }

        [Fact]
        public void avgRGBunder_MeasuresBrightnessBeneathMeter() {
            BatteryMeter meter = new BatteryMeter();
            Application.DoEvents();
            Form under = new Form();
            under.FormBorderStyle = FormBorderStyle.None;
            under.StartPosition = FormStartPosition.Manual;
            under.Bounds = meter.Bounds;
            under.BackColor = Color.White;
            under.Show();
            Application.DoEvents();
            System.Threading.Thread.Sleep(300);
            Application.DoEvents();
            Assert.True((double) call(meter, "avgRGBunder") > 0.9);
            under.BackColor = Color.Black;
            under.Refresh();
            Application.DoEvents();
            Assert.True((double) call(meter, "avgRGBunder") < 0.1);
            under.Dispose();
            meter.Dispose();
        }

        [Fact]
        public void positionMeter_StandsInBottomRightCornerAndFollowsHeightChange() {
            BatteryMeter meter = new BatteryMeter();
            meter.Show();
            Application.DoEvents();
            call(meter, "positionMeter");
            Application.DoEvents();
            Assert.Equal(new Point((Module1.GetSystemMetrics(0) - Module1.horizSpacer) - 30, (Module1.GetSystemMetrics(1) - Module1.vertSpacer) - 140), meter.Location);
            meter.GetType().GetField("screenH", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(meter, 0);
            call(meter, "timerHiFreq_Tick", null, EventArgs.Empty);
            Assert.Equal(Module1.GetSystemMetrics(1), field(meter, "screenH"));
            meter.Dispose();
        }

        [Fact]
        public void systrayDoubleClick_OpensOptionsWhoseCloseKeepsMeterAndExitEndsIt() {
            BatteryMeter meter = new BatteryMeter();
            meter.Show();
            call(meter, "systrayDoubleClick", null, null);
            Configure config = (Configure) field(meter, "config");
            Assert.True(config.Visible);
            ((Button) config.CancelButton).PerformClick();
            call(meter, "timerHiFreq_Tick", null, EventArgs.Empty);
            Assert.True(config.IsDisposed && !meter.IsDisposed);
            call(meter, "systrayDoubleClick", null, null);
            Assert.NotSame(config, field(meter, "config"));
            ((Button) ((Form) field(meter, "config")).Controls["buttonExit"]).PerformClick();
            call(meter, "timerHiFreq_Tick", null, EventArgs.Empty);
            Module1.exitNow = false;
            Assert.True(meter.IsDisposed);
        }

        [Fact]
        public void Splash_ClosesItselfAfterAboutThreeSeconds() {
            Splash splash = new Splash();
            splash.Show();
            DateTime start = DateTime.Now;
            while (!splash.IsDisposed && (DateTime.Now - start).TotalSeconds < 6) {
                Application.DoEvents();
            }
            Assert.True(splash.IsDisposed);
            Assert.InRange((DateTime.Now - start).TotalSeconds, 2.5, 4);
        }

        [Fact]
        public void Main_RefusesTypedKeyAndStartsNoMeterOnCancel() {
            List<string> seen = new List<string>();
            Timer keyTimer = new Timer();
            Timer otherTimer = new Timer();
            keyTimer.Interval = otherTimer.Interval = 300;
            keyTimer.Tick += delegate {
                foreach (Form form in new List<Form>(Application.OpenForms.Cast<Form>())) {
                    if (form is EnterKey) {
                        if (form.Controls["textBox1"].Text == "") {
                            form.Controls["textBox1"].Text = "abcd-1234";
                            ((Button) form.AcceptButton).PerformClick();
                        }
                        else {
                            seen.Add("cancel");
                            ((Button) form.CancelButton).PerformClick();
                        }
                    }
                }
            };
            otherTimer.Tick += delegate {
                foreach (Form form in new List<Form>(Application.OpenForms.Cast<Form>())) {
                    if (!(form is EnterKey)) {
                        seen.Add(form.GetType().Name);
                        form.Close();
                    }
                }
            };
            keyTimer.Start();
            otherTimer.Start();
            Module1.Main();
            keyTimer.Dispose();
            otherTimer.Dispose();
            Assert.Equal(new string[] { "MessageBoxForm", "cancel" }, seen);
        }
    }
}
