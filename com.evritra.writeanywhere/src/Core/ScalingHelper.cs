using System;
using System.Runtime.InteropServices;

namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// The display scale factors the program converts with: the system-wide DPI factor (device
    /// pixels to WPF units, SystemXDPI / 96) and the Metro (shell) scale factor of the monitor the
    /// program's window is on. Where the system cannot be asked (no user32/gdi32/shcore), both
    /// factors stay 1.0 (96 DPI).
    /// </summary>
    public class ScalingHelper
    {
        private const double DefaultDpi = 96.0;
        private static ScalingHelper _instance;
        private static readonly object _lock = new object();

        public static ScalingHelper getInstance()
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = new ScalingHelper();
                }
                return _instance;
            }
        }

        private ScalingHelper()
        {
            SystemXDPI = DefaultDpi;
            SystemYDPI = DefaultDpi;
            MetroScaleFactor = 1.0;
            RefreshFactors(IntPtr.Zero);
        }

        public double SystemXDPI { get; private set; }
        public double SystemYDPI { get; private set; }

        /// <summary>Device pixels per WPF unit, e.g. 1.25 at 120 DPI.</summary>
        public double SystemWideDPIScaleFactor
        {
            get { return SystemXDPI / DefaultDpi; }
        }

        /// <summary>The shell's scale of the program's monitor, e.g. 1.4 for 140 %.</summary>
        public double MetroScaleFactor { get; private set; }

        /// <summary>Device pixels to WPF units.</summary>
        public double DPIValueConvert(double value)
        {
            return value / SystemWideDPIScaleFactor;
        }

        /// <summary>WPF units to device pixels.</summary>
        public double DPIValueConvertReverse(double value)
        {
            return value * SystemWideDPIScaleFactor;
        }

        /// <summary>A cursor value for a Metro (immersive) app: divided by the Metro scale factor.</summary>
        public double MetroValueConvert(double value)
        {
            return value / MetroScaleFactor;
        }

        /// <summary>A pointer position to WPF canvas units: scaled by Metro scale over the system factor.</summary>
        public Windows.Foundation.Point MetroPointConvert(Windows.Foundation.Point point)
        {
            double factor = MetroScaleFactor / SystemWideDPIScaleFactor;
            return new Windows.Foundation.Point(point.X * factor, point.Y * factor);
        }

        /// <summary>The reverse of MetroPointConvert: WPF canvas units back to pointer (WinRT) units.</summary>
        public Windows.Foundation.Point RTPointConvert(Windows.Foundation.Point point)
        {
            double factor = SystemWideDPIScaleFactor / MetroScaleFactor;
            return new Windows.Foundation.Point(point.X * factor, point.Y * factor);
        }

        /// <summary>Reads the factors again, the Metro one for the monitor nearest the given window rectangle.</summary>
        public void RefreshFactors(System.Windows.Rect applicationWindowRectangle)
        {
            IntPtr monitor = IntPtr.Zero;
            try
            {
                Native.RECT rect = new Native.RECT
                {
                    Left = (int)DPIValueConvertReverse(applicationWindowRectangle.Left),
                    Top = (int)DPIValueConvertReverse(applicationWindowRectangle.Top),
                    Right = (int)DPIValueConvertReverse(applicationWindowRectangle.Right),
                    Bottom = (int)DPIValueConvertReverse(applicationWindowRectangle.Bottom),
                };
                monitor = MonitorFromRect(ref rect, MONITOR_DEFAULTTONEAREST);
            }
            catch (Exception)
            {
            }
            RefreshFactors(monitor);
        }

        private void RefreshFactors(IntPtr monitor)
        {
            try
            {
                IntPtr screen = GetDC(IntPtr.Zero);
                try
                {
                    SystemXDPI = GetDeviceCaps(screen, LOGPIXELSX);
                    SystemYDPI = GetDeviceCaps(screen, LOGPIXELSY);
                }
                finally
                {
                    ReleaseDC(IntPtr.Zero, screen);
                }
                if (IntPtr.Zero == monitor)
                {
                    monitor = MonitorFromPoint(new Native.POINT(), MONITOR_DEFAULTTOPRIMARY);
                }
                int scale;
                if (0 == GetScaleFactorForMonitor(monitor, out scale) && scale > 0)
                {
                    MetroScaleFactor = scale / 100.0;
                }
            }
            catch (Exception)
            {
                // No display API on this system: keep the current factors.
            }
            if (SystemXDPI <= 0) SystemXDPI = DefaultDpi;
            if (SystemYDPI <= 0) SystemYDPI = DefaultDpi;
        }

        #region Win32
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;
        private const uint MONITOR_DEFAULTTOPRIMARY = 1;
        private const uint MONITOR_DEFAULTTONEAREST = 2;

        [DllImport("user32.dll")] private static extern IntPtr GetDC(IntPtr hWnd);
        [DllImport("user32.dll")] private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
        [DllImport("gdi32.dll")] private static extern int GetDeviceCaps(IntPtr hdc, int index);
        [DllImport("user32.dll")] private static extern IntPtr MonitorFromRect(ref Native.RECT rect, uint flags);
        [DllImport("user32.dll")] private static extern IntPtr MonitorFromPoint(Native.POINT pt, uint flags);
        [DllImport("shcore.dll")] private static extern int GetScaleFactorForMonitor(IntPtr hMon, out int scale);
        #endregion
    }
}
