using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using com.evritra.writeanywhere.Core;
using Dispatcher = System.Windows.Threading.Dispatcher;
using RECT = com.evritra.writeanywhere.Core.Native.RECT;

namespace com.evritra.MagnifierControl
{
    /// <summary>
    /// Hosts a Win32 magnifier child window inside WPF layout. Both rectangles passed in are in
    /// physical screen pixels, while WPF sizes are in DIPs.
    /// </summary>
    class MagnifierControl : System.Windows.Interop.HwndHost
    {
        const int GWL_EXSTYLE = -20;
        const int WS_EX_LAYERED = 0x80000;
        const uint WS_EX_NOACTIVATE = 0x08000000;
        const uint WS_CHILD = 0x40000000;
        const uint WS_VISIBLE = 0x10000000;
        const string WC_MAGNIFIER = "Magnifier";

        RECT mMagWindow;    // Size and position of the magnifier window, in screen and physical pixels
        RECT mMagZone;      // The region to be magnified, in screen and physical pixels
        IntPtr mControlHandle;
        double mMagFactor;
        System.Windows.Threading.DispatcherTimer updateTimer;


        public MagnifierControl(RECT magWindow, RECT magZone, double magFactor)
        {
            mMagWindow = magWindow;
            mMagZone = magZone;
            mMagFactor = magFactor;
            // Runs before any magnifier window is created, because the magnifier window class is
            // only usable after this call.
            Native.MagInitialize();

            // Make sure the magnifier window is redrawn at the same rate the screen is updated.
            updateTimer = new System.Windows.Threading.DispatcherTimer();
            updateTimer.IsEnabled = false; // Start updating in the "loaded" callback, below.
            // 34 ms gives roughly 29 refreshes a second.
            updateTimer.Interval = TimeSpan.FromMilliseconds(34);
            updateTimer.Tick += updateTimer_Tick;

            // Set the window size, in DIPs, so that WPF layout works correctly.
            double scaleFactor = ScalingHelper.getInstance().SystemWideDPIScaleFactor;
            // Converts the physical width back to DIPs, e.g. 300 px at a scale factor of 1.5 gives
            // 200 DIPs.
            Width = (mMagWindow.Right - mMagWindow.Left) / scaleFactor;
            Height = (mMagWindow.Bottom - mMagWindow.Top) / scaleFactor;
            Loaded += Window_Loaded;
        }

        //
        // Make the magnifier window a layered window.
        //
        void Window_Loaded(Object sender, EventArgs e)
        {
            // Runs on Loaded, once Handle exists, and adds the layered bit without clearing the
            // other extended styles.
            int ws = Native.GetWindowLong(Handle, GWL_EXSTYLE);
            ws = ws | WS_EX_LAYERED;
            Native.SetWindowLong(Handle, GWL_EXSTYLE, ws);
        }

        //
        // Timer-driven callback function to redraw the control at displays refresh rate.
        //
        void updateTimer_Tick(object sender, EventArgs e)
        {
            // A tick before the window is built, or after it fails, stops the timer rather than
            // passing a null handle to the API.
            if (mControlHandle == IntPtr.Zero)
            {
                updateTimer.IsEnabled = false;
                return;
            }
            // Setting the source again on each tick makes the magnifier re-capture the screen, so
            // the view stays live.
            Native.MagSetWindowSource(mControlHandle, mMagZone);
        }

        //
        // Turn the magnifier zoom updating on and off.
        //
        public void startUpdating()
        {
            updateTimer.IsEnabled = true;
        }

        public void stopUpdating()
        {
            updateTimer.IsEnabled = false;
        }

        //
        // Create the magnifier control.
        //
        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            bool retVal = true;

            IntPtr hwndMag = System.IntPtr.Zero;

            // WS_EX_NOACTIVATE keeps clicks on the view from taking focus. Its size is the
            // physical size of mMagWindow, placed at the host's origin.
            hwndMag = Native.CreateWindowEx(WS_EX_NOACTIVATE, WC_MAGNIFIER,
                "WriteAnywhere Magnifier", WS_CHILD | WS_VISIBLE,
                0, 0, mMagWindow.Right - mMagWindow.Left, mMagWindow.Bottom - mMagWindow.Top,
                hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

            // On failure, mControlHandle stays zero, which makes the first timer tick disable the
            // timer.
            if (hwndMag == System.IntPtr.Zero)
            {
                retVal = false;
            } 
            else 
            {
                mControlHandle = hwndMag;
            }

            // Set the magnification factor.
            Native.MAGTRANSFORM matrix = new Native.MAGTRANSFORM();
            // Each later step runs only if every earlier step succeeded. The first failure skips
            // the rest.
            if (retVal)
            {
                // Scales x and y equally. r2c2 must be 1 for the homogeneous coordinate, otherwise
                // the transform is degenerate.
                matrix.r0c0 = (float)mMagFactor;
                matrix.r1c1 = (float)mMagFactor;
                matrix.r2c2 = 1.0f;
                if (!Native.MagSetWindowTransform(hwndMag, ref matrix))
                {
                    retVal = false;
                }
            }

            // Set the source rectangle for the magnifier control.
            if (retVal && !Native.MagSetWindowSource(hwndMag, mMagZone))
            {
                retVal = false;
            }

            // Set the input transform between the magnified zone and the magnifier window.
            if (retVal && !Native.MagSetInputTransform(true, ref mMagZone, ref mMagWindow))
            {
                retVal = false;
            }

            // Returned even when a step failed, including a zero handle if creation itself failed.
            return new HandleRef(this, hwndMag);
        }

        //
        // Clean up the magnifier control.
        //
        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            Native.DestroyWindow(hwnd.Handle);
        }
    }
}
