/*
 * Declares the Win32 calls and structures the battery meter uses, and holds the entry point, the
 * shared flags and the gauge drawing routine. Main runs the BatteryMeter form only after a key
 * from the user's registry area passes LicenseServer.Check, or after an EnterKey dialog returns
 * OK. drawMeter paints one gauge about 30 by 140 pixels: percent text at the top, a bar filled in
 * a level colour, and remaining time below.
 */
namespace batterymeter
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public struct HWND__
    {
        public int unused;
    }

    /// <summary>
    /// Field order and sizes follow the native structure that GetSystemPowerStatus fills; in that
    /// API 255 marks an unknown percent and -1 an unknown time.
    /// </summary>
    public struct _SYSTEM_POWER_STATUS
    {
        public byte ACLineStatus;
        public byte BatteryFlag;
        public byte BatteryLifePercent;
        public byte Reserved1;
        public int BatteryLifeTime;
        public int BatteryFullLifeTime;
    }

    /// <summary>
    /// The class is unsafe because the imported calls take raw HWND__ and structure pointers.
    /// </summary>
    internal static unsafe class Module1
    {
        public static int horizSpacer = 10;
        public static int vertSpacer = 40;
        public static bool exitNow;
        public static bool invalidateNow;

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowPos(HWND__* hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        public static extern int GetWindowLongW(HWND__* hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowLongW(HWND__* hWnd, int nIndex, int dwNewLong);

        [DllImport("kernel32.dll")]
        public static extern int GetSystemPowerStatus(_SYSTEM_POWER_STATUS* lpSystemPowerStatus);

        [STAThread]
        public static void Main() {
            // A missing registry value yields null, which is passed to Check as is; any dialog
            // result but OK ends Main without showing the meter.
            if (!LicenseServer.Check(Application.UserAppDataRegistry.GetValue("key") as string)) {
                EnterKey enterKey = new EnterKey();
                if (enterKey.ShowDialog() != DialogResult.OK) {
                    return;
                }
            }
            Application.Run(new BatteryMeter());
        }

        public static void drawMeter(Graphics g, int whiteUnder, int x, int y, int pct, int hrs, int min) {
            // whiteUnder of 1 picks dark ink for a light background; any other value picks light
            // grey ink.
            Color ink = (whiteUnder == 1) ? Color.FromArgb(0x20, 0x20, 0x20) : Color.FromArgb(0xf0, 0xf0, 0xf0);
            // Above 66 is green, 34 to 66 orange, and 33 or less red.
            Color fill = (pct > 66) ? Color.Green : ((pct > 33) ? Color.Orange : Color.Red);
            Pen pen = new Pen(ink);
            Brush brush = new SolidBrush(ink);
            Font font = new Font(FontFamily.GenericSansSerif, 7f);
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            // Values above 100, such as the unknown 255, draw no fill and no percent text. The
            // fill rests on the outline's bottom edge, so pct 45 covers rows y+77 to y+121.
            if (pct <= 100) {
                SolidBrush fillBrush = new SolidBrush(fill);
                g.FillRectangle(fillBrush, x + 6, (y + 122) - pct, 19, pct);
                fillBrush.Dispose();
                g.DrawString(pct + "%", font, brush, new RectangleF(x, y, 30f, 16f), format);
            }
            g.FillRectangle(brush, x + 11, y + 18, 8, 4);
            g.DrawRectangle(pen, x + 5, y + 22, 20, 100);
            // An hrs of -1 means no time is shown.
            if (hrs != -1) {
                g.DrawString(hrs + ":" + min.ToString("00"), font, brush, new RectangleF(x, y + 124, 30f, 16f), format);
            }
            format.Dispose();
            font.Dispose();
            brush.Dispose();
            pen.Dispose();
        }
    }
}
