/*
 * xUnit tests that drive the meter's private members through reflection. Battery readings come
 * from a temporary folder whose path is put in the POWER_SUPPLY_DIR environment variable. Gauges
 * are drawn into bitmaps and checked pixel by pixel, and window tests show real forms and pump
 * messages with Application.DoEvents.
 */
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
        /// <summary>
        /// Looks up a non-public instance method by name and invokes it; a wrong name gives a null
        /// method and so a NullReferenceException.
        /// </summary>
        private static object call(object target, string name, params object[] args) {
            return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        private static object field(object target, string name) {
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// Writes AC/online, BAT0/capacity and fixed energy and power files, runs updateBattery,
        /// and then reports the percent, seconds, hours:minutes and visible tray icons. On battery,
        /// 30000000 energy over 20000000 power gives 1.5 hours, which is 5400s or 1:30.
        /// </summary>
        private static string readBattery(BatteryMeter meter, string online, string capacity) {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir + "/AC");
            Directory.CreateDirectory(dir + "/BAT0");
            string[] files = { "AC/online", online, "BAT0/capacity", capacity, "BAT0/energy_now", "30000000", "BAT0/power_now", "20000000" };
            // A null online writes no files, leaving the reading unknown.
            for (int i = 0; (online != null) && (i < files.Length); i += 2) {
                File.WriteAllText(Path.Combine(dir, files[i]), files[i + 1]);
            }
            Environment.SetEnvironmentVariable("POWER_SUPPLY_DIR", dir);
            call(meter, "updateBattery");
            // Joins the names of the visible tray icons, so a single visible icon yields one word.
            string tray = string.Concat(new string[] { "High", "Med", "Low" }.Where(level => ((NotifyIcon) field(meter, "systray" + level)).Visible));
            return string.Format("{0}% {1}s {2}:{3} {4}", field(meter, "battPct"), field(meter, "remTotSecs"), field(meter, "remHrs"), field(meter, "remMin"), tray);
        }

        [Fact]
        public void updateBattery_ReadsChargeAndTimeAndShowsTrayIconOfLevel() {
            BatteryMeter meter = new BatteryMeter();
            // The thresholds are 67 for High, 66 and 34 for Med, and 33 for Low; on AC power the
            // time reads -1s 0:0.
            Assert.Equal("45% 5400s 1:30 Med", readBattery(meter, "0", "45"));
            Assert.Equal("67% -1s 0:0 High", readBattery(meter, "1", "67"));
            Assert.EndsWith("% -1s 0:0 Med", readBattery(meter, "1", "66"));
            Assert.EndsWith("Med", readBattery(meter, "1", "34"));
            Assert.EndsWith("Low", readBattery(meter, "1", "33"));
            Assert.StartsWith("255% -1s", readBattery(meter, null, null));
            meter.Dispose();
        }

        /// <summary>
        /// Draws at the origin of a gauge-sized bitmap with 30 minutes.
        /// </summary>
        private static Bitmap draw(int whiteUnder, int pct, int hrs) {
            Bitmap bitmap = new Bitmap(30, 140);
            Graphics graphics = Graphics.FromImage(bitmap);
            Module1.drawMeter(graphics, whiteUnder, 0, 0, pct, hrs, 30);
            graphics.Dispose();
            return bitmap;
        }

        private static IEnumerable<Color> pixels(Bitmap bitmap, int top) {
            // Yields every pixel from row top down to the last row, one row at a time.
            return Enumerable.Range(0, bitmap.Width * (bitmap.Height - top)).Select(i => bitmap.GetPixel(i % bitmap.Width, top + (i / bitmap.Width)));
        }

        [Fact]
        public void drawMeter_FillsGaugeInColourOfLevelAndShowsTimeWhenKnown() {
            // Column 15 lies inside the bar; for pct 34 the fill covers rows 88 to 121, so row 100
            // is filled and row 70 stays transparent.
            Assert.Equal(Color.Orange.ToArgb(), draw(1, 34, 1).GetPixel(15, 100).ToArgb());
            Assert.Equal(Color.Orange.ToArgb(), draw(1, 66, 1).GetPixel(15, 100).ToArgb());
            Assert.Equal(0, draw(1, 34, 1).GetPixel(15, 70).A);
            Assert.Equal(Color.Green.ToArgb(), draw(1, 67, 1).GetPixel(15, 100).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), draw(1, 33, 1).GetPixel(15, 100).ToArgb());
            Assert.Equal(0, draw(1, 255, 1).GetPixel(15, 100).A);
            // Rows from 124 down hold only the time text.
            Assert.Contains(pixels(draw(1, 45, 1), 124), color => color.A != 0);
            Assert.DoesNotContain(pixels(draw(1, 45, -1), 124), color => color.A != 0);
            Assert.DoesNotContain(pixels(draw(0, 100, 1), 0), color => color.ToArgb() == Color.White.ToArgb());
            BatteryMeter meter = new BatteryMeter();
            meter.Show();
            Application.DoEvents();
            // Working set growth across 1000 repaints must stay under 10 MB, which guards against
            // drawing objects piling up over many paints.
            long before = System.Diagnostics.Process.GetCurrentProcess().WorkingSet64;
            for (int i = 0; i < 1000; i++) {
                meter.Refresh();
            }
            long grown = System.Diagnostics.Process.GetCurrentProcess().WorkingSet64 - before;
            meter.Dispose();
            Assert.True(grown < 10000000);
        }

        [Fact]
        public void avgRGBunder_MeasuresBrightnessBeneathMeter() {
            BatteryMeter meter = new BatteryMeter();
            Application.DoEvents();
            // A borderless form laid over the meter's bounds gives a known colour beneath it; the
            // sleep and the second DoEvents let it paint before sampling.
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
            // GetSystemMetrics 0 and 1 are the screen width and height, and the 30-by-140 meter is
            // inset by the spacers from the bottom right corner.
            Assert.Equal(new Point((Module1.GetSystemMetrics(0) - Module1.horizSpacer) - 30, (Module1.GetSystemMetrics(1) - Module1.vertSpacer) - 140), meter.Location);
            // Zeroing screenH makes the next tick see a height change and store the real height
            // again.
            typeof(BatteryMeter).GetField("screenH", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(meter, 0);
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
            // Close is the dialog's CancelButton; after it, a tick must leave the meter alive, and
            // a second double-click must build a new dialog.
            config.CancelButton.PerformClick();
            call(meter, "timerHiFreq_Tick", null, EventArgs.Empty);
            Assert.True(config.IsDisposed && !meter.IsDisposed);
            call(meter, "systrayDoubleClick", null, null);
            Assert.NotSame(config, field(meter, "config"));
            ((Button) ((Form) field(meter, "config")).Controls["buttonExit"]).PerformClick();
            call(meter, "timerHiFreq_Tick", null, EventArgs.Empty);
            // exitNow is static, so it is cleared here before other tests can see it.
            Module1.exitNow = false;
            Assert.True(meter.IsDisposed);
        }

        [Fact]
        public void Splash_ClosesItselfAfterAboutThreeSeconds() {
            Splash splash = new Splash();
            splash.Show();
            DateTime start = DateTime.Now;
            // Pumps messages until the splash disposes itself or six seconds pass.
            while (!splash.IsDisposed && ((DateTime.Now - start).TotalSeconds < 6)) {
                Application.DoEvents();
            }
            Assert.InRange((DateTime.Now - start).TotalSeconds, 2.5, 5);
        }

        [Fact]
        public void Main_RefusesTypedKeyAndStartsNoMeterOnCancel() {
            // Main blocks inside modal dialogs, so these timers act on its forms. The test expects
            // the first EnterKey to get x and OK and then a refusal shown in a MessageBoxForm. It
            // then expects a second EnterKey to get xx and Cancel, so Main returns and no
            // BatteryMeter is recorded.
            List<string> seen = new List<string>();
            Timer keyTimer = new Timer();
            Timer otherTimer = new Timer();
            keyTimer.Tick += delegate {
                // ToList copies the open forms first, since clicking a button can close a form
                // while the loop runs.
                foreach (EnterKey form in Application.OpenForms.OfType<EnterKey>().ToList()) {
                    form.Controls["textBox1"].Text += "x";
                    seen.Add(form.Controls["textBox1"].Text);
                    ((form.Controls["textBox1"].Text == "x") ? form.AcceptButton : form.CancelButton).PerformClick();
                }
            };
            otherTimer.Tick += delegate {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => !(form is EnterKey)).ToList()) {
                    seen.Add(form.GetType().Name);
                    form.Close();
                }
            };
            keyTimer.Start();
            otherTimer.Start();
            Module1.Main();
            keyTimer.Dispose();
            otherTimer.Dispose();
            Assert.Equal(new string[] { "x", "MessageBoxForm", "xx" }, seen);
        }
    }
}
