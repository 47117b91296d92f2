/*
 * Provides a test window for tap gestures: four sliders read and write tap and multi-tap timing
 * and movement settings in WASettings, and taps made on the window's test area go to a
 * MotionGestureDetector whose results are logged with a timestamp. Raw pointer messages arrive
 * through a window hook added in OnSourceInitialized. WndProc drops mouse input and any pointer
 * that goes down outside the test area, and passes the rest to ProcessDown, ProcessMove and
 * ProcessUp. The rectangle and window origin used for that test are recomputed on every move or
 * resize. Touch reports are unsubscribed when the window loads and resubscribed when it closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.model;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.Settings;
using PilSettings = com.evritra.rallazo.pil.model.Settings;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for TapSettingsWindow.xaml
    /// </summary>
    public partial class TapSettingsWindow : Window
    {
        /// <summary>
        /// Win32 message sent when a window loses capture of a pointer; here it only clears the
        /// ignored-pointer set.
        /// </summary>
        private const int WM_POINTERCAPTURECHANGED = 0x024C;

        /// <summary>
        /// Configured for taps only; its onTap event drives the log in mGestureDetector_onTap.
        /// </summary>
        private MotionGestureDetector mGestureDetector;
        /// <summary>
        /// Pointer ids whose down landed outside the test area. An id is removed when its up or
        /// capture-change message arrives.
        /// </summary>
        private HashSet<uint> mIgnoredPointers = new HashSet<uint>();
        /// <summary>
        /// Screen position of the window origin divided by the DPI scale factor; WndProc adds it to
        /// scaled pointer positions.
        /// </summary>
        private Point mScreenPosition;
        /// <summary>
        /// Test-area bounds in the same units as mScreenPosition, used only to decide whether a
        /// pointer down starts inside the area.
        /// </summary>
        private Rect mTapAreaRect;

        public TapSettingsWindow()
        {
            InitializeComponent();

            this.mGestureDetector = new MotionGestureDetector();
            this.mGestureDetector.EnabledGestures = MotionGestureDetector.GestureType.TAP_GESTURE;
            this.mGestureDetector.onTap += mGestureDetector_onTap;

            PilSettings pilSettings = PilSettings.GetInstance();

            // Each setting is shown twice, as plain ToString text in its label and as its slider's
            // value; later slider moves reformat the label with one decimal, so 250 shows as 250
            // here but as 250.0 after a move.
            double value = WASettings.getInstance().TapTimerInterval;
            SetDelayValue(value.ToString());
            SetDelaySlider(value, pilSettings);

            value = WASettings.getInstance().StrokeHoldStrokeLengthSquaredMinimum;
            SetMotionValue(value.ToString());
            SetMotionSlider(value, pilSettings);

            value = WASettings.getInstance().MultiTapTimerInterval;
            SetMultiTapDelayValue(value.ToString());
            SetMultiTapDelaySlider(value, pilSettings);

            value = WASettings.getInstance().MultiTapMovementThreshold;
            SetMultiTapMotionValue(value.ToString());
            SetMultiTapMotionSlider(value, pilSettings);

            // MessageBox here is the window's named text element, not the dialog class, and it
            // holds the tap log.
            if (MessageBox != null)
            {
                MessageBox.Text = "";
            }

            // Move and resize both recompute the tap-area geometry that WndProc tests pointer
            // downs against.
            this.Loaded += TapSettingsWindow_Loaded;
            this.Closing += TapSettingsWindow_Closing;
            this.SizeChanged += TapSettingsWindow_MovedOrResized;
            this.LocationChanged += TapSettingsWindow_MovedOrResized;
        }

        private void SetMultiTapMotionValue(String value)
        {
            if (MultiTapMotionValue != null)
            {
                MultiTapMotionValue.Text = value;
            }
        }

        private void SetMultiTapMotionSlider(double value, PilSettings pilSettings)
        {
            if (MultiTapMotionSlider != null)
            {
                MultiTapMotionSlider.Value = value;
                MultiTapMotionSlider.Maximum = pilSettings.MultiTapMovementThresholdMax;
                MultiTapMotionSlider.Minimum = pilSettings.MultiTapMovementThresholdMin;
                MultiTapMotionSlider.ValueChanged += Slider_ValueChanged;
            }
        }

        private void SetMultiTapDelayValue(String value)
        {
            if (MultiTapDelayValue != null)
            {
                MultiTapDelayValue.Text = value;
            }
        }

        private void SetMultiTapDelaySlider(double value, PilSettings pilSettings)
        {
            if (MultiTapDelaySlider != null)
            {
                MultiTapDelaySlider.Value = value;
                MultiTapDelaySlider.Maximum = pilSettings.MultiTapTimerThresholdMillisecondsMax;
                MultiTapDelaySlider.Minimum = pilSettings.MultiTapTimerThresholdMillsecondsMin;
                MultiTapDelaySlider.ValueChanged += Slider_ValueChanged;
            }
        }

        private void SetMotionValue(String value)
        {
            if (MotionValue != null)
            {
                MotionValue.Text = value;
            }
        }

        private void SetMotionSlider(double value, PilSettings pilSettings)
        {
            if (MotionSlider != null)
            {
                MotionSlider.Value = value;
                MotionSlider.Maximum = pilSettings.StrokeHoldStrokeLengthSquaredMinimumMax;
                MotionSlider.Minimum = pilSettings.StrokeHoldStrokeLengthSquaredMinimumMin;
                MotionSlider.ValueChanged += Slider_ValueChanged;
            }
        }
        
        private void SetDelayValue(String value)
        {
            if (DelayValue != null)
            {
                DelayValue.Text = value;
            }
        }

        private void SetDelaySlider(double value, PilSettings pilSettings)
        {
            if (DelaySlider != null)
            {
                // WPF coerces Value against Minimum and Maximum and re-coerces from the requested
                // value whenever either changes, so assigning Value before the range still ends
                // with it clamped into the final range.
                DelaySlider.Value = value;
                DelaySlider.Maximum = pilSettings.TapTimerThresholdMillisecondsMax;
                DelaySlider.Minimum = pilSettings.TapTimerThresholdMillsecondsMin;

                // The handler is attached last, so the assignments above do not write back into
                // WASettings.
                DelaySlider.ValueChanged += Slider_ValueChanged;
            }
        }

        #region handlers
        private void TapSettingsWindow_MovedOrResized(object sender, EventArgs e)
        {
            double scale = Core.ScalingHelper.getInstance().SystemWideDPIScaleFactor;
            mScreenPosition = this.PointToScreen(new Point(0, 0));
            // Example: with a scale factor of 1.5 and the window origin at screen pixel (300,
            // 150), mScreenPosition becomes (200, 100).
            mScreenPosition = new Point(mScreenPosition.X / scale, mScreenPosition.Y / scale);

            //Left, Top, Right, Bottom
            mTapAreaRect = new Rect(TapArea.PointToScreen(new Point(0, 0)),
                TapArea.PointToScreen(new Point(TapArea.ActualWidth, TapArea.ActualHeight)));
            // The rectangle is built from the area's top-left and bottom-right screen corners;
            // dividing X, Y, Width and Height each by the scale divides both corners, giving the
            // units of mScreenPosition.
            mTapAreaRect.X /= scale;
            mTapAreaRect.Y /= scale;
            mTapAreaRect.Width /= scale;
            mTapAreaRect.Height /= scale;
        }

        private void TapSettingsWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Reverses the call made in TapSettingsWindow_Loaded, so the subscription is off only
            // while this window is open.
            Core.Native.SubscribeToTouchReports(true);
        }

        private void TapSettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Core.Native.SubscribeToTouchReports(false);
        }

        /// <summary>
        /// Routes by slider identity and writes each new value straight into WASettings, so
        /// settings change while dragging rather than on close; the label shows one decimal, e.g.
        /// 312.46 becomes 312.5.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = sender as Slider;
            if (slider == null)
            {
                return;
            }

            if (slider == MotionSlider)
            {
                WASettings.getInstance().StrokeHoldStrokeLengthSquaredMinimum = slider.Value;
                MotionValue.Text = string.Format("{0:0.0}", slider.Value);

            }
            else if (slider == DelaySlider)
            {
                WASettings.getInstance().TapTimerInterval = slider.Value;
                DelayValue.Text = string.Format("{0:0.0}", slider.Value);
            }
            else if (slider == MultiTapMotionSlider)
            {
                WASettings.getInstance().MultiTapMovementThreshold = slider.Value;
                MultiTapMotionValue.Text = string.Format("{0:0.0}", slider.Value);

            }
            else if (slider == MultiTapDelaySlider)
            {
                WASettings.getInstance().MultiTapTimerInterval = slider.Value;
                MultiTapDelayValue.Text = string.Format("{0:0.0}", slider.Value);
            }
        }

        private void mGestureDetector_onTap(object sender, TapData e)
        {
            string message = "";
            // Results with the wrong finger count are dropped without a log line.
            if (e.FailureReasonTap == TapData.TapFailure.INVALID_NUMBER_OF_FINGERS)
                return;

            if (TapData.TapFailure.SUCCESS == e.FailureReasonTap)
            {
                message += "Success: Taps " + e.TapCount + ", Fingers: " + e.TapDegree;
                // Multi-tap reasons are reported only for a successful tap; a SUCCESS multi-tap
                // reason adds nothing after the tap and finger counts.
                if (TapData.TapFailure.DELAY_TOO_LONG == e.FailureReasonMultiTap)
                {
                    message += ", not a multi-tap: delay too long";
                }
                else if (TapData.TapFailure.MOVEMENT_LENGTH_TOO_LONG == e.FailureReasonMultiTap)
                {
                    message += ", not a multi-tap: too much movement";
                }
                else if (TapData.TapFailure.FIRST_TAP == e.FailureReasonMultiTap)
                {
                    message += ", not a multi-tap: first time tapping";
                }
                else if (TapData.TapFailure.SUCCESS != e.FailureReasonMultiTap)
                {
                    message += ", not a multi-tap: unknown reason!";
                }
            }
            else if (TapData.TapFailure.MOVEMENT_LENGTH_TOO_LONG == e.FailureReasonTap)
            {
                message += "Failed: Too Much Movement";
            }
            else if (TapData.TapFailure.DELAY_TOO_LONG == e.FailureReasonTap)
            {
                message += "Failed: Delay Too Long";
            }
            else
            {
                message += "Failed: Unknown!";
            }

            // Each result is appended as a new line prefixed by hours, minutes, seconds and
            // milliseconds plus three spaces, and the viewer scrolls to show it.
            MessageBox.Text = MessageBox.Text + Environment.NewLine + 
                DateTime.Now.ToString("HH:mm:ss.fff   ") +
                message;
            MessageBoxScrollViewer.ScrollToEnd();
        }
        #endregion

        #region WndProc
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The hook sees the window's raw messages before WPF handles them; the HWND exists
            // once OnSourceInitialized runs, which is why the hook is added here and not in the
            // constructor.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
            base.OnSourceInitialized(e);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // handled becomes true only when a message was given to the detector, and WPF then
            // treats that message as processed; the return value is IntPtr.Zero in every case.
            handled = false;
            uint pointerId = 0;
            Windows.UI.Input.PointerPoint pointerPoint = null;
            Windows.Foundation.Point point;
            Windows.Foundation.Point translatedPoint;
            MotionEvent.Action action;
            // Defaults describe a finger with full pressure; only pen input replaces them.
            MotionEvent.SourceType sourceType = MotionEvent.SourceType.TYPE_Finger;
            double pressure = 1.0;
            bool isAirGesture = false;

            // Example of the translation below: with MetroScaleFactor 1.4, system factor 1.5 and
            // mScreenPosition (200, 100), a position of (150, 75) maps to (340, 170), which is
            // then tested against mTapAreaRect.
            double metroScaleFactor = Core.ScalingHelper.getInstance().MetroScaleFactor;
            double systemWideScaleFactor = Core.ScalingHelper.getInstance().SystemWideDPIScaleFactor;

            switch (msg)
            {
                case Native.WM_POINTERDOWN:
                    pointerId = (uint)Native.GET_POINTERID_WPARAM(wParam.ToInt32());
                    pointerPoint = Windows.UI.Input.PointerPoint.GetCurrentPoint(pointerId);
                    // Mouse downs are skipped without entering mIgnoredPointers, so their later
                    // messages are filtered again by device type.
                    if (pointerPoint.PointerDevice.PointerDeviceType == Windows.Devices.Input.PointerDeviceType.Mouse)
                    {
                        //neglect this input
                        break;
                    }
                    point = pointerPoint.Position;
                    translatedPoint = new Windows.Foundation.Point(
                        ((point.X * metroScaleFactor) / systemWideScaleFactor) + mScreenPosition.X,
                        ((point.Y * metroScaleFactor) / systemWideScaleFactor) + mScreenPosition.Y);

                    // Only the down is tested against the area: a pointer that starts inside keeps
                    // reaching the detector after it leaves, and one that starts outside is
                    // ignored until its up or capture change.
                    if (!mTapAreaRect.Contains(new Point(translatedPoint.X, translatedPoint.Y)))
                    {
                        mIgnoredPointers.Add(pointerId);
                        break;
                    }
                    action = MotionEvent.Action.ACTION_DOWN;
                    if (pointerPoint.PointerDevice.PointerDeviceType == Windows.Devices.Input.PointerDeviceType.Pen)
                    {
                        sourceType = MotionEvent.SourceType.TYPE_Pen;
                        pressure = pointerPoint.Properties.Pressure;
                    }
                    // The detector receives the untranslated pointer position; the translated
                    // point serves only the area test.
                    mGestureDetector.ProcessDown(new MotionEvent(
                        pointerPoint.PointerId,
                        pointerPoint.Position.X,
                        pointerPoint.Position.Y,
                        pressure,
                        action,
                        sourceType,
                        isAirGesture));
                    handled = true;
                    break;
                case Native.WM_POINTERUPDATE:
                    pointerId = (uint)Native.GET_POINTERID_WPARAM(wParam.ToInt32());
                    // The message is dropped; the id stays ignored until its up or capture change.
                    if (mIgnoredPointers.Contains(pointerId))
                    {
                        break;
                    }
                     pointerPoint = Windows.UI.Input.PointerPoint.GetCurrentPoint(pointerId);
                    if (pointerPoint.PointerDevice.PointerDeviceType == Windows.Devices.Input.PointerDeviceType.Mouse)
                    {
                        //neglect this input
                        break;
                    }
                    point = pointerPoint.Position;
                    translatedPoint = new Windows.Foundation.Point(
                        ((point.X * metroScaleFactor) / systemWideScaleFactor) + mScreenPosition.X,
                        ((point.Y * metroScaleFactor) / systemWideScaleFactor) + mScreenPosition.Y);

                    // Updates without contact, such as a pen hovering above the screen, are not
                    // passed on.
                    if (!pointerPoint.IsInContact)
                    {
                        break;
                    }
                    action = MotionEvent.Action.ACTION_MOVE;
                    if (pointerPoint.PointerDevice.PointerDeviceType == Windows.Devices.Input.PointerDeviceType.Pen)
                    {
                        sourceType = MotionEvent.SourceType.TYPE_Pen;
                        pressure = pointerPoint.Properties.Pressure;
                    }
                    mGestureDetector.ProcessMove(new MotionEvent(
                        pointerPoint.PointerId,
                        pointerPoint.Position.X,
                        pointerPoint.Position.Y,
                        pressure,
                        action,
                        sourceType,
                        isAirGesture));
                    handled = true;
                    break;
                case Native.WM_POINTERUP:
                    pointerId = (uint)Native.GET_POINTERID_WPARAM(wParam.ToInt32());
                    // The up ends an ignored pointer: its id leaves the set and the up never
                    // reaches the detector.
                    if (mIgnoredPointers.Contains(pointerId))
                    {
                        mIgnoredPointers.Remove(pointerId);
                        break;
                    }
                    pointerPoint = Windows.UI.Input.PointerPoint.GetCurrentPoint(pointerId);
                    if (pointerPoint.PointerDevice.PointerDeviceType == Windows.Devices.Input.PointerDeviceType.Mouse)
                    {
                        //neglect this input
                        break;
                    }
                    point = pointerPoint.Position;
                    translatedPoint = new Windows.Foundation.Point(
                      ((point.X * metroScaleFactor) / systemWideScaleFactor) + mScreenPosition.X,
                      ((point.Y * metroScaleFactor) / systemWideScaleFactor) + mScreenPosition.Y);

                    action = MotionEvent.Action.ACTION_UP;
                    if (pointerPoint.PointerDevice.PointerDeviceType == Windows.Devices.Input.PointerDeviceType.Pen)
                    {
                        sourceType = MotionEvent.SourceType.TYPE_Pen;
                        pressure = pointerPoint.Properties.Pressure;
                    }
                    mGestureDetector.ProcessUp(new MotionEvent(
                        pointerPoint.PointerId,
                        pointerPoint.Position.X,
                        pointerPoint.Position.Y,
                        pressure,
                        action,
                        sourceType,
                        isAirGesture));
                    handled = true;
                    break;
                // Capture loss clears an ignored id without telling the detector, and handled
                // stays false; an id that was not ignored is unaffected.
                case WM_POINTERCAPTURECHANGED:
                    pointerId = (uint)Native.GET_POINTERID_WPARAM(wParam.ToInt32());
                    mIgnoredPointers.Remove(pointerId);
                    break;
            }

            return IntPtr.Zero;
        }
        #endregion
    }
}
