/*
 * Hooks the window's Win32 message stream and routes each message it recognises. Pointer messages
 * from a writing pen or finger are converted to canvas coordinates and passed as MotionEvent
 * objects to OnTouchHandler or OnHoverHandler. Other pointers and mouse clicks go to
 * MouseTouchHelper when the ink canvas is hidden, or are swallowed. Numbered private messages from
 * a pen event library and from the settings side update shared state: peneventlib_hover_inrange,
 * penmenuTimer, the indicator and reshow timers, onion skin, handedness and touch mode. Display,
 * DPI, clipboard-chain and close messages resize the canvas, relay the chain or hide the tray
 * icon, and small helpers do coordinate shifting and resizing.
 */
using System.ComponentModel.Design;
using System.Timers;
using System.Runtime.InteropServices;
using System.Windows.Automation;

using System.Windows.Threading;
using com.evritra.OCRPreviewControl;
using com.evritra.writeanywhere.view;
using com.evritra.writeanywhere.Core;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.gesture;
using com.evritra.writeanywhere ;
using com.evritra.utilities;
using com.evritra.utilities.writeit.metrics;
using static com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using Windows.UI.StartScreen;
using Windows.UI.Input;
using Windows.Devices.Input;

using System.Windows.Forms;
using System.Windows.Markup;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, PageUpdateObserver
    {
        /// <summary>
        /// Message hook in HwndSource form: setting handled to true stops further processing of the
        /// message, and leaving it false lets the default window procedure run. The return value is
        /// IntPtr.Zero for every message except a non-writing pointer activation, which returns
        /// MA_NOACTIVATE.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Starts false, so any message not claimed below, including WM_CLOSE, the tip-up log
            // and the global touch messages, still reaches normal processing.
            handled = false;

            // Every branch runs inside this try, so an exception from a helper, a timer or a null
            // field is logged and the message is passed on unhandled.
            try
            {
                uint id = 0;
                PointerPoint point = null;
                // True whenever an edit bubble object currently exists, not only just after it is
                // built; the pointer cases use it to keep finger input off the canvas and to stop
                // passing pointers through while the bubble is up.
                bool EditBubbleJustCreated = (null != _editBubble);

                switch (msg)
                {
                    // Decides whether a pointer press may activate this window. A writing pointer
                    // is left unhandled so default activation proceeds. A non-writing pointer over
                    // a shown canvas gets MA_NOACTIVATE so the window stays inactive. A pointer
                    // over a hidden canvas is passed to MouseTouchHelper or swallowed.
                    case 0x024B: // WM_POINTERACTIVATE
                        {
                            // GET_POINTERID_WPARAM takes the pointer id from wParam, and
                            // PointerPoint.GetCurrentPoint reads that pointer's position, device
                            // type and properties; every pointer case starts with these two steps.
                            id = (uint)Native.GET_POINTERID_WPARAM(wParam.ToInt32());
                            point = PointerPoint.GetCurrentPoint(id);

                            // IsPointerPointForWriting chooses between inking and pass-through for
                            // every pointer message handled here.
                            if (IsPointerPointForWriting(point))
                            {
                                // For a pen, the system cursor is switched to match the canvas
                                // eraser mode; without a canvas the non-eraser cursor is used.
                                if (PointerDeviceType.Pen == point.PointerDevice.PointerDeviceType)
                                {
                                    if (null != m_inkCanvas)
                                    {
                                        MouseTouchHelper.ChangeSystemCursor(m_inkCanvas.EraserMode);
                                    }
                                    else
                                    {
                                        MouseTouchHelper.ChangeSystemCursor(false);
                                    }
                                }
                            }
                            else if (MouseTouchHelper.IsCanvasHidden() == ActionControlHelper.HideCanvasReason.None)
                            {
                                // Returns at once, so the edit-bubble layout rebuild at the end of
                                // this case is skipped for these activations.
                                handled = true;
                                return new System.IntPtr(Native.MA_NOACTIVATE);
                            }
                            else
                            {
                                // This same three-part test appears in each pointer case:
                                // MouseTouchHelper only gets the message when the canvas is not
                                // visible, the indicator hide timer is stopped and no edit bubble
                                // exists. Otherwise the message is swallowed so it never reaches
                                // the window.
                                if ((m_inkCanvas.Visibility != Visibility.Visible) && (false == mIndicatorHideTimer.IsEnabled) && (false == EditBubbleJustCreated))
                                {
                                    handled = MouseTouchHelper.HandleTouchPointerEvent(msg, wParam, lParam, point, m_touchMode);
                                }
                                else
                                {
                                    handled = true;
                                }
                            }

                            // After an edit bubble is torn down, the layout is rebuilt on the next
                            // pointer activation if the tracked rectangles changed.
                            if (_editBubbleJustDestroyed)
                            {
                                RebuildLayoutIfRectsHaveChanged(RebuildAction.EditBubbleJustDestroyed);
                            }
                        }
                        break;
                    // Pointer entering the window. Only a pen over a shown canvas produces a
                    // HoverEnter event; a finger that qualifies for writing is claimed with no
                    // event sent.
                    case Native.WM_POINTERENTER:
                        {
                            id = (uint)Native.GET_POINTERID_WPARAM(wParam.ToInt32());
                            point = PointerPoint.GetCurrentPoint(id);

                            if (IsPointerPointForWriting(point) && (MouseTouchHelper.IsCanvasHidden() == ActionControlHelper.HideCanvasReason.None))
                            {
                                if (PointerDeviceType.Pen == point.PointerDevice.PointerDeviceType)
                                {
                                    if (null != m_inkCanvas)
                                    {
                                        MouseTouchHelper.ChangeSystemCursor(m_inkCanvas.EraserMode);
                                    }
                                    else
                                    {
                                        MouseTouchHelper.ChangeSystemCursor(false);
                                    }

                                    // MouseTouchHelper is told about the pen first, then the hover
                                    // handler gets the enter action.
                                    MouseTouchHelper.GotPenEnterEvent(point);

                                    // Enter uses only the Metro-to-RT scaling round trip, with no
                                    // shift for the canvas's Left and Top, unlike down, update and
                                    // up, which go through AdjustPointerForCanvasLocation.
                                    Windows.Foundation.Point touchPoint = com.evritra.writeanywhere.Core.ScalingHelper.getInstance().RTPointConvert(com.evritra.writeanywhere.Core.ScalingHelper.getInstance().MetroPointConvert(point.Position));

                                    MotionEvent.SourceType source = (PointerDeviceType.Pen == point.PointerDevice.PointerDeviceType) ? MotionEvent.SourceType.Pen : MotionEvent.SourceType.Finger;

                                    // The barrel flag is forced false when IgnorePenBarrelButton
                                    // is set, so the handler never sees a barrel press in that
                                    // mode.
                                    MotionEvent e = new MotionEvent
                                    (
                                        id,
                                        touchPoint.X,
                                        touchPoint.Y,
                                        point.Properties.Pressure,
                                        MotionEvent.Action.HoverEnter,
                                        source,
                                        !IgnorePenBarrelButton && point.Properties.IsBarrelButtonPressed
                                    );

                                    // Finger input is kept from the handlers while finger inking
                                    // is on and an edit bubble exists; the same guard is repeated
                                    // before every dispatch in the pointer cases.
                                    if (!((m_touchMode == TouchMode.FINGER_ON) && (MotionEvent.SourceType.Finger == source) && (EditBubbleJustCreated)))
                                    {
                                        // Only the action, not the whole event, reaches the hover
                                        // handler.
                                        OnHoverHandler(e.InputAction);
                                    }
                                }

                                handled = true;
                            }
                            else if ((m_inkCanvas.Visibility != Visibility.Visible) && (false == mIndicatorHideTimer.IsEnabled) && (false == EditBubbleJustCreated))
                            {
                                handled = MouseTouchHelper.HandleTouchPointerEvent(msg, wParam, lParam, point, m_touchMode);
                            }
                            else
                            {
                                handled = true;
                            }
                        }
                        break;
                    // Pointer leaving the window. A pen leave turns into an OutOfRange hover
                    // action and the cursor is reset, unless global hover is on and the pen
                    // library still reports the pen in range.
                    case Native.WM_POINTERLEAVE:
                        {
                            id = (uint)Native.GET_POINTERID_WPARAM(wParam.ToInt32());
                            point = PointerPoint.GetCurrentPoint(id);

                            if (IsPointerPointForWriting(point) && (MouseTouchHelper.IsCanvasHidden() == ActionControlHelper.HideCanvasReason.None))
                            {
                                // When the pen event library runs and still reports the pen in
                                // range, the leave is ignored. This keeps the cursor and hover
                                // state from flickering while the library tracks the pen.
                                if (PointerDeviceType.Pen == point.PointerDevice.PointerDeviceType && !(m_globalHoverEnabled && peneventlib_hover_inrange))
                                {
                                    MouseTouchHelper.ResetSystemCursor();
                                    Windows.Foundation.Point touchPoint = com.evritra.writeanywhere.Core.ScalingHelper.getInstance().RTPointConvert(com.evritra.writeanywhere.Core.ScalingHelper.getInstance().MetroPointConvert(point.Position));

                                    MotionEvent.SourceType source = (PointerDeviceType.Pen == point.PointerDevice.PointerDeviceType) ? MotionEvent.SourceType.Pen : MotionEvent.SourceType.Finger;

                                    MotionEvent e = new MotionEvent
                                    (
                                        id,
                                        touchPoint.X,
                                        touchPoint.Y,
                                        point.Properties.Pressure,
                                        MotionEvent.Action.OutOfRange,
                                        source,
                                        !IgnorePenBarrelButton && point.Properties.IsBarrelButtonPressed
                                    );

                                    if (!((m_touchMode == TouchMode.FINGER_ON) && (MotionEvent.SourceType.Finger == source) && (EditBubbleJustCreated)))
                                    {
                                        OnHoverHandler(e.InputAction);
                                    }
                                }

                                handled = true;
                            }
                            else if (MouseTouchHelper.IsCanvasHidden() != ActionControlHelper.HideCanvasReason.None)
                            {
                                // While the canvas is hidden, a leave restarts the reshow timer
                                // with the touch interval, ts_touch, rather than the mouse
                                // interval used on pen range. handled stays false here.
                                reshowUITimer.Interval = ts_touch;
                                TimerManager.RefreshTimer(reshowUITimer); // Reset UI show timer
                            }
                            else if ((m_inkCanvas.Visibility != Visibility.Visible) && (false == mIndicatorHideTimer.IsEnabled) && (false == EditBubbleJustCreated))
                            {
                                handled = MouseTouchHelper.HandleTouchPointerEvent(msg, wParam, lParam, point, m_touchMode);
                            }
                            else
                            {
                                handled = true;
                            }
                        }
                        break;
                    // Contact start. It cancels any pending pen menu first, so a barrel press
                    // followed by contact never opens the menu.
                    case Native.WM_POINTERDOWN:
                        {
                            id = (uint)Native.GET_POINTERID_WPARAM(wParam.ToInt32());
                            point = PointerPoint.GetCurrentPoint(id);
                            TimerManager.StopTimer(penmenuTimer);
                            if (IsPointerPointForWriting(point) && (MouseTouchHelper.IsCanvasHidden() == ActionControlHelper.HideCanvasReason.None))
                            {
                                // The position is scaled and then shifted by the canvas's Left and
                                // Top, so the stroke point is relative to the canvas origin and
                                // not the window.
                                Windows.Foundation.Point touchPoint = AdjustPointerForCanvasLocation(point.Position);

                                MotionEvent.SourceType source = (PointerDeviceType.Pen == point.PointerDevice.PointerDeviceType) ? MotionEvent.SourceType.Pen : MotionEvent.SourceType.Finger;

                                MotionEvent e = new MotionEvent
                                (
                                    id,
                                    touchPoint.X,
                                    touchPoint.Y,
                                    point.Properties.Pressure,
                                    MotionEvent.Action.Down,
                                    source,
                                    !IgnorePenBarrelButton && point.Properties.IsBarrelButtonPressed
                                );

                                // When this guard blocks a finger, handled stays false and the
                                // pointer-down reaches default processing.
                                if (!((m_touchMode == TouchMode.FINGER_ON) && (MotionEvent.SourceType.Finger == source) && (EditBubbleJustCreated)))
                                {
                                    OnTouchHandler(e);
                                    handled = true;
                                }
                            }
                            else if ((m_inkCanvas.Visibility != Visibility.Visible) && (false == mIndicatorHideTimer.IsEnabled) && (false == EditBubbleJustCreated))
                            {
                                handled = MouseTouchHelper.HandleTouchPointerEvent(msg, wParam, lParam, point, m_touchMode);
                            }
                            else
                            {
                                handled = true;
                            }
                        }
                        break;
                    // Pointer move. Pressure and barrel state are read once up front and reused in
                    // both the contact and hover branches.
                    case Native.WM_POINTERUPDATE:
                        {
                            id = (uint)Native.GET_POINTERID_WPARAM(wParam.ToInt32());
                            point = PointerPoint.GetCurrentPoint(id);

                            float pressure = point.Properties.Pressure;
                            bool isBarrelButtonPressed = point.Properties.IsBarrelButtonPressed;

                            if (IsPointerPointForWriting(point) && (MouseTouchHelper.IsCanvasHidden() == ActionControlHelper.HideCanvasReason.None))
                            {
                                Windows.Foundation.Point touchPoint = AdjustPointerForCanvasLocation(point.Position);

                                // In contact, the update is a stroke Move. Out of contact it is a
                                // hover move, which can also arm the pen menu.
                                if (point.IsInContact)
                                {
                                    MotionEvent.SourceType source = (PointerDeviceType.Pen == point.PointerDevice.PointerDeviceType) ? MotionEvent.SourceType.Pen : MotionEvent.SourceType.Finger;

                                    MotionEvent e = new MotionEvent
                                    (
                                        id,
                                        touchPoint.X,
                                        touchPoint.Y,
                                        pressure,
                                        MotionEvent.Action.Move,
                                        source,
                                        IgnorePenBarrelButton ? false : isBarrelButtonPressed
                                    );

                                    if (!((m_touchMode == TouchMode.FINGER_ON) && (MotionEvent.SourceType.Finger == source) && (EditBubbleJustCreated)))
                                    {
                                        OnTouchHandler(e);
                                        handled = true;
                                    }
                                }
                                else
                                {
                                    // With the barrel held during hover, the pen menu timer is
                                    // started again on each update, and its Tag keeps the latest
                                    // canvas point so the menu opens where the pen last hovered.
                                    if (isBarrelButtonPressed && !(penmenuTimer is null))
                                    {
                                        penmenuTimer.Tag = touchPoint;
                                        penmenuTimer.Start();
                                    }

                                    MotionEvent.SourceType source = (PointerDeviceType.Pen == point.PointerDevice.PointerDeviceType) ? MotionEvent.SourceType.Pen : MotionEvent.SourceType.Finger;

                                    MotionEvent e = new MotionEvent
                                    (
                                        id,
                                        touchPoint.X,
                                        touchPoint.Y,
                                        pressure,
                                        MotionEvent.Action.Hover,
                                        source,
                                        IgnorePenBarrelButton ? false : isBarrelButtonPressed
                                    );
                                    if (!((m_touchMode == TouchMode.FINGER_ON) && (MotionEvent.SourceType.Finger == source) && (EditBubbleJustCreated)))
                                    {
                                        OnHoverHandler(e.InputAction);
                                        handled = true;
                                    }
                                }
                            }
                            else if ((m_inkCanvas.Visibility != Visibility.Visible) && (false == mIndicatorHideTimer.IsEnabled) && (false == EditBubbleJustCreated))
                            {
                                // A non-writing move over a hidden, idle canvas goes to
                                // MouseTouchHelper, the same as the other pointer cases.
                                handled = MouseTouchHelper.HandleTouchPointerEvent(msg, wParam, lParam, point, m_touchMode);
                            }
                            else
                            {
                                handled = true;
                            }
                        }
                        break;
                    // Contact end; sends an Up event built from the shifted canvas position, which
                    // ends the stroke that Down began.
                    case Native.WM_POINTERUP:
                        {
                            id = (uint)Native.GET_POINTERID_WPARAM(wParam.ToInt32());
                            point = PointerPoint.GetCurrentPoint(id);

                            if (IsPointerPointForWriting(point) && (MouseTouchHelper.IsCanvasHidden() == ActionControlHelper.HideCanvasReason.None))
                            {
                                Windows.Foundation.Point touchPoint = AdjustPointerForCanvasLocation(point.Position);

                                MotionEvent.SourceType source = (PointerDeviceType.Pen == point.PointerDevice.PointerDeviceType) ? MotionEvent.SourceType.Pen : MotionEvent.SourceType.Finger;

                                MotionEvent e = new MotionEvent
                                (
                                    id,
                                    touchPoint.X,
                                    touchPoint.Y,
                                    point.Properties.Pressure,
                                    MotionEvent.Action.Up,
                                    source,
                                    !IgnorePenBarrelButton && point.Properties.IsBarrelButtonPressed
                                );
                                if (!((m_touchMode == TouchMode.FINGER_ON) && (MotionEvent.SourceType.Finger == source) && (EditBubbleJustCreated)))
                                {
                                    OnTouchHandler(e);
                                    handled = true;
                                }
                            }
                            else if ((m_inkCanvas.Visibility != Visibility.Visible) && (false == mIndicatorHideTimer.IsEnabled) && (false == EditBubbleJustCreated))
                            {
                                handled = MouseTouchHelper.HandleTouchPointerEvent(msg, wParam, lParam, point, m_touchMode);
                            }
                            else
                            {
                                handled = true;
                            }
                        }
                        break;
                    // All four mouse button downs share one path. Clicks do not go to the ink
                    // handlers here.
                    case Native.WM_LBUTTONDOWN:
                    case Native.WM_RBUTTONDOWN:
                    case Native.WM_MBUTTONDOWN:
                    case Native.WM_XBUTTONDOWN:
                        {
                            // With onion skin on and the canvas background more than 95% opaque,
                            // for example at an opacity of 1.0, the click activates the onion skin
                            // window and handled is set from the result of Activate. At 0.9 the
                            // click goes to MouseTouchHelper instead.
                            if (isOnionSkinEnabled() && (null != m_inkCanvas) && (null != m_inkCanvas.Background) && (0.95 < m_inkCanvas.Background.Opacity))
                            {
                                handled = mOnionSkinWindow.Activate();
                            }
                            else
                            {
                                // The current pen-tip-down flag is passed so MouseTouchHelper can
                                // take into account a pen that is already in contact.
                                handled = MouseTouchHelper.HandleMouseButtonDown(msg, wParam, lParam, mPenTipIsDown);
                            }
                        }
                        break;
                    // DPI change. A parse failure is logged only, and the scaling factors are
                    // refreshed from ApplicationWindowRectangle either way.
                    case Native.WM_DPICHANGED:
                        {
                            try
                            {
                                int dpiH = (int)wParam;
                                int dpiW = (int)wParam;

                                Native.RECT newDisplayRectangleInfo =
                                    (Native.RECT)Marshal.PtrToStructure(lParam, typeof(Native.RECT));
                            }
                            catch
                            {
                                DesktopLogger.WriteLine("WM_DPICHANGED - WndProc got DPI Changed  message - error parsing");
                            }

                            ScalingHelper.getInstance().RefreshFactors(ApplicationWindowRectangle);
                        }
                        break;
                    case Native.WM_DISPLAYCHANGE:   /* Resolution changed */
                        // The primary screen size from SystemParameters is the fallback if
                        // unpacking lParam throws.
                        double width = SystemParameters.PrimaryScreenWidth;
                        double height = SystemParameters.PrimaryScreenHeight;
                        try
                        {
                            int w, h;

                            // lParam holds the width in its low 16 bits and the height in its high
                            // bits. For example, 1080 * 65536 + 1920 gives w = 1920 and h = 1080,
                            // and both are then converted through DPIValueConvert.
                            w = lParam.ToInt32() % 65536;
                            h = lParam.ToInt32() / 65536;

                            width = ScalingHelper.getInstance().DPIValueConvert(w);
                            height = ScalingHelper.getInstance().DPIValueConvert(h);
                        }
                        catch (Exception err)
                        {
                            DesktopLogger.WriteLine("WM_DISPLAYCHANGE - Resolution Exception", err);
                        }
                        finally   /* Refactor for new resolution */
                        {
                            // Runs in finally, so the canvas is always resized for the new
                            // resolution, with either the converted or the fallback dimensions.
                            SwitchCanvasDimensionsBasedOnLandscape(width, height, true);
                        }
                        break;
                    // The pen library reports that the pen came into range. This flag is what
                    // makes a later WM_POINTERLEAVE for the pen be ignored.
                    case 1025: // pen in range
                        {
                            peneventlib_hover_inrange = true;

                            DesktopLogger.WriteLine("Use PenEventsLib - Pen in range");

                            // A hidden canvas is brought back: the reshow timer is restarted with
                            // the mouse interval, ts_mouse, and hiding is stopped.
                            if (MouseTouchHelper.IsCanvasHidden() != ActionControlHelper.HideCanvasReason.None)
                            {
                                reshowUITimer.Interval = ts_mouse;
                                TimerManager.RefreshTimer(reshowUITimer); // Reset UI show timer
                                MouseTouchHelper.StopHidingCanvas();
                            }
                            // If indicators are already showing and not in the Hidden state, only
                            // the edit-bubble layout rebuild can happen; otherwise the indicators
                            // may be shown.
                            if (_indicatorsVisible && _currentState != WriteableIndicator.IndicatorState.Hidden)
                            {
                                if (_editBubbleJustDestroyed)
                                {
                                    RebuildLayoutIfRectsHaveChanged(RebuildAction.EditBubbleJustDestroyed);
                                }
                            }
                            else
                            {
                                // Indicators are shown on pen range only for the hover condition.
                                if (mWriteableIndicatorCondition == WriteableIndicatorCondition.StylusHover)
                                {
                                    // The hide timer is stopped first so it cannot hide the
                                    // indicators that are about to be shown.
                                    TimerManager.StopTimer(mIndicatorHideTimer);
                                    peneventlib_hover_inrange = true;
                                    // ShowSingleFocusedIndicatorOnly chooses between the two
                                    // indicator display calls.
                                    if (ShowSingleFocusedIndicatorOnly)
                                    {
                                        SIndicatorAllInactiveVisible(RebuildAction.Unknown);
                                    }
                                    else
                                    {
                                        SIndicatorAwareHidden();
                                    }
                                }
                            }
                        }
                        break;
                    // The pen library reports that the pen left range, which clears the in-range
                    // flag read by the pointer-leave case.
                    case 1026: // pen out of range
                        {
                            DesktopLogger.WriteLine("Use PenEventsLib - Pen out of range");
                            peneventlib_hover_inrange = false;
                            // The indicator hide timer is restarted unless touch mode is
                            // FINGER_OFF with auto conversion off. For example, FINGER_OFF with
                            // auto conversion on still restarts it.
                            if (m_touchMode != TouchMode.FINGER_OFF || enableStrokeAutoConversion)
                            {
                                TimerManager.RefreshTimer(mIndicatorHideTimer);
                                // Final text conversion is rescheduled only for auto conversion,
                                // and not while the settings menu holds the indicator frozen.
                                if (enableStrokeAutoConversion && !_freezeIndicatorOnSettingsMenu)
                                    TimerManager.RefreshTimer(finalTextConvertTimer);
                            }
                            // The cursor is reset for every out-of-range report, whatever the
                            // timers did.
                            MouseTouchHelper.ResetSystemCursor();
                        }
                        break;
                    // Releasing the barrel before the pen menu timer fires cancels the menu.
                    case 1028: // pen barrel button released
                        {
                            TimerManager.StopTimer(penmenuTimer);
                            DesktopLogger.WriteLine("Use PenEventsLib - Pen barrel button release");
                        }
                        break;
                    // The barrel press from the pen library starts the pen menu timer, with the
                    // press position stored in Tag; nothing happens beyond logging when no timer
                    // exists.
                    case 1027: // pen barrel button pressed
                        {
                            if (penmenuTimer != null)
                            {
                                try
                                {
                                    // X comes from the high 16 bits of wParam and Y from the low
                                    // 16 bits, each scaled by the window size over 32767. For
                                    // example, a high word of 16384 with Width 1200 gives about
                                    // 600.
                                    double wp = (this.Width * (wParam.ToInt32() >> 16)) / 32767.0;
                                    double lp = (this.Height * (wParam.ToInt32() & 0xffff)) / 32767.0;
                                    DesktopLogger.WriteLine("Use PenEventsLib - Pen barrel button press - Show penmenu at " + wp + "," + lp);
                                    penmenuTimer.Tag = new Windows.Foundation.Point(wp, lp);
                                }
                                catch (Exception err)
                                {
                                    DesktopLogger.WriteLine("Use PenEventsLib - Pen barrel button press", err);
                                    // If the position cannot be computed, Tag is cleared but the
                                    // timer still starts, so the menu fires with no stored point.
                                    penmenuTimer.Tag = null;
                                }
                                penmenuTimer.Start();
                            }
                            else
                            {
                                DesktopLogger.WriteLine("Use PenEventsLib - Pen barrel button press");
                            }
                        }
                        break;
                    // Touching down with the tip cancels a pending pen menu, just as
                    // WM_POINTERDOWN does.
                    case 1029: // pen tip down
                        {
                            TimerManager.StopTimer(penmenuTimer);
                            DesktopLogger.WriteLine("Use PenEventsLib - Pen tip down");
                        }
                        break;
                    // Only logged; the message is left unhandled.
                    case 1030: // pen tip up
                        {
                            DesktopLogger.WriteLine("Use PenEventsLib - Pen tip up");
                        }
                        break;
                    // A global touch down from the pen library goes to the gesture detector, using
                    // the same X/Y unpacking as the barrel press, lParam as the touch id, fixed
                    // pressure 1 and a Finger source.
                    case 1031: // touch down
                        {
                            double wp = (base.Width * (wParam.ToInt32() >> 16)) / 32767.0;
                            double lp = (base.Height * (wParam.ToInt32() & 0xffff)) / 32767.0;
                            int touchId = lParam.ToInt32();
                            DesktopLogger.WriteLine("PENEVENTLIB: #region WM_ touch down msg received: #region WM_ ID =" + touchId + ", X = " + wp + ", Y = " + lp);
                            try
                            {
                                // Detector errors are caught here so they are logged under their
                                // own message and do not reach the outer catch.
                                if (mGlobalGestureDetector != null)
                                {
                                    mGlobalGestureDetector.ProcessDown(new MotionEvent(((uint)touchId), wp, lp, 1, MotionEvent.Action.Down, MotionEvent.SourceType.Finger, false));
                                }
                            }
                            catch (Exception err)
                            {
                                DesktopLogger.WriteLine("Exception in global gesture detector process down", err);
                            }
                        }
                        break;
                    // Matching touch up for the gesture detector, built the same way as touch down
                    // but with an Up action.
                    case 1032: // touch up
                        {
                            double wp = (base.Width * (wParam.ToInt32() >> 16)) / 32767.0;
                            double lp = (base.Height * (wParam.ToInt32() & 0xffff)) / 32767.0;
                            int touchId = lParam.ToInt32();
                            DesktopLogger.WriteLine("PENEVENTLIB: #region WM_ touch up msg received: #region WM_ ID =" + touchId + ", X = " + wp + ", Y = " + lp);
                            try
                            {
                                if (mGlobalGestureDetector != null)
                                {
                                    mGlobalGestureDetector.ProcessUp(new MotionEvent(((uint)touchId), wp, lp, 1, MotionEvent.Action.Up, MotionEvent.SourceType.Finger, false));
                                }
                            }
                            catch (Exception err)
                            {
                                DesktopLogger.WriteLine("Exception in global gesture detector process up", err);
                            }
                        }
                        break;

                    // Clipboard viewer chain: pen menu paste is enabled only when the clipboard
                    // has data it can use, and the notice is passed to the next viewer in the
                    // chain.
                    case Native.WM_DRAWCLIPBOARD:
                        {
                            if (this.mPenMenuWindow != null)
                            {
                                this.mPenMenuWindow._penMenu.EnablePaste(ClipboardFormatter.IsClipboardContainsData());
                                Native.SendMessage(_clipboardViewerNext, msg, wParam, lParam);
                            }
                            handled = true;
                        }
                        break;
                    case Native.WM_CHANGECBCHAIN:
                        {
                            // When the window being removed from the chain is our next viewer, the
                            // window after it, given in lParam, becomes the new next viewer; any
                            // other removal is passed down the chain.
                            if (wParam == _clipboardViewerNext)
                            {

                                _clipboardViewerNext = lParam;
                            }
                            else
                            {

                                Native.SendMessage(_clipboardViewerNext, msg, wParam, lParam);
                            }
                            handled = true;
                        }

                        break;
                    // The tray menu and icon are hidden on close, and handled stays false so the
                    // window still closes normally.
                    case Native.WM_CLOSE:
                        {
                            if (null != TrayIcon.ContextMenuStrip)
                            {
                                TrayIcon.ContextMenuStrip.Hide();
                            }
                            TrayIcon.Visible = false;
                        }
                        break;
                    // Handedness from wParam: 1 means right-handed and any other value
                    // left-handed. Right-handed puts the recognition preview above and stores
                    // "above"; left-handed stores "below".
                    case 2029: // handedness setting
                        {
                            handled = true;

                            int leftRight = (int)wParam;
                            bool rightHanded = (leftRight == 1);
                            // Nothing changes, and no metrics are logged, when there is no OCR
                            // bubble or the bubble already matches the handedness.
                            if (ocrBubble != null && rightHanded != ocrBubble.ShouldBeOnTop)
                            {
                                ocrBubble.ShouldBeOnTop = rightHanded;
                                // The settings window, if open, is updated to show the same
                                // preview position.
                                if (mSettingsWindow != null)
                                {
                                    mSettingsWindow.OCRPreviewOnTop = rightHanded;
                                }

                                SettingsManager.Instance.Set<string>(SettingsKey.RecognizedStringPreview_Position,
                                    rightHanded
                                        ? "above"
                                        : "below",
                                    SettingsLocation.UserSettings);

                                if (WRITEitMetricsManager.Instance.IsEnabled)
                                {
                                    var deviceMode = Metrics.GetCurrentDeviceMode();
                                    WRITEitMetricsManager.Instance.LogSettingChange_Handedness(rightHanded, deviceMode);
                                }
                            }                            
                        }
                        break;

                    case 2030: // the tutorial's "don't show again": how many more starts show it (-1: none)
                        {
                            handled = true;
                            // wParam is stored unchanged as the tutorial count in the first-run
                            // settings.
                            int showTutorialTimes = (int)wParam;
                            SettingsManager.Instance.Set<int>(SettingsKey.ShowTutorial, showTutorialTimes, SettingsLocation.FirstRun);
                        }
                        break;

                    // Turns finger inking on through ChangeTouchStyle, which also updates the
                    // settings window and the stored setting.
                    case 2032:
                        {
                            // use Finger to ink
                            com.evritra.writeanywhere.Core.TouchMode touch = com.evritra.writeanywhere.Core.TouchMode.FINGER_ON;
                            ChangeTouchStyle(touch);
                        }
                        break;

                    // Turns finger inking off through the same path as message 2032.
                    case 2031:
                        {
                            // not use Finger to ink
                            com.evritra.writeanywhere.Core.TouchMode touch = com.evritra.writeanywhere.Core.TouchMode.FINGER_OFF;
                            ChangeTouchStyle(touch);
                        }
                        break;
                    // Onion skin control, ignored until the window is initialized. A nonzero
                    // wParam starts onion skin, or saves and clears it if it is already running;
                    // zero asks it to end.
                    case 1124: // begin onion skin
                        {
                            if (mInitialized)
                            {
                                int EnableOnionSkin = (int)wParam;

                                if (EnableOnionSkin != 0)
                                {
                                    if (isOnionSkinEnabled())
                                    {
                                        // Starting while already active works as a restart: the
                                        // current content is saved first and then the canvas is
                                        // cleared.
                                        Save_OnionSkin(false, true, false);
                                        Clear_OnionSkin_Click(this, null);
                                    }
                                    else
                                    {
                                        OnionSkin_Start(false, true);
                                    }

                                    // Metrics are logged only for the start path, with the name of
                                    // the active process and the device mode.
                                    if (WRITEitMetricsManager.Instance.IsEnabled)
                                    {
                                        var activeProcessName = Native.GetActiveProcessFileName();
                                        var deviceMode = Metrics.GetCurrentDeviceMode();
                                        WRITEitMetricsManager.Instance.LogCanvasAction(Metrics.ObjectName.Canvas, deviceMode, Metrics.CanvasActionType.BeginOnionSkin, activeProcessName);
                                    }
                                }
                                else
                                {
                                    if (isOnionSkinEnabled())
                                    {
                                        // With no onion skin window, onion skin ends at once; with
                                        // a window, it gets an SC_RESTORE system command posted to
                                        // it.
                                        if (mOnionSkinWindow == null)
                                        {
                                            OnionSkin_End();

                                        }
                                        else
                                        {
                                            var oswHandle = new WindowInteropHelper(mOnionSkinWindow);
                                            Native.PostMessage(oswHandle.Handle, Native.WM_SYSCOMMAND, new IntPtr(Native.SC_RESTORE), IntPtr.Zero);
                                        }
                                    }
                                }
                            }

                            // Claimed even when not initialized, so the message never reaches
                            // default processing.
                            handled = true;
                        }
                        break;

                    // Flips the WRITEit enabled setting and applies it, and marks the message
                    // handled.
                    case 1125: // toggle WRITEit
                        {
                            bool enable = !WASettings.getInstance().EnableWriteIt;
                            EnableWRITEit(enable, true);
                            // The first tray menu item is assumed to be the enable toggle; its
                            // check mark is read back from the setting after EnableWRITEit, so it
                            // shows the resulting state.
                            ToolStripMenuItem TaskbarMenuItem_EnableWriteIt = (ToolStripMenuItem)TrayIcon.ContextMenuStrip.Items[0];
                            TaskbarMenuItem_EnableWriteIt.Checked = WASettings.getInstance().EnableWriteIt;
                            handled = true;
                        }
                        break;

                    // Saves the onion skin crop area, but only when the crop rectangle has
                    // positive width and height.
                    case 1126: // save onion skin
                        {
                            Rect cropRect = m_inkCanvas.CropRect;
                            if ((cropRect.Width > 0) && (cropRect.Height > 0))
                            {
                                // The pen menu window is hidden before the save.
                                HidePenMenuWindow(false);
                                mOnionSkinWindow.SaveCropRectangle(cropRect);
                                string saveLocation = OnionSkinWindow.GetSaveLocationFromSettings();
                                // The save notification, with the location and a short excerpt of
                                // the file, is shown only when a non-blank save location is
                                // configured.
                                if (!string.IsNullOrWhiteSpace(saveLocation))
                                {
                                    string excerpt = GetFileExcerpt(saveLocation);

                                    this.mSaveNotificationWindow.Location = saveLocation;
                                    this.mSaveNotificationWindow.Excerpt = excerpt;
                                    this.mSaveNotificationWindow.Show();
                                }
                            }
                                
                            handled = true;
                        }
                        break;


                    default:
                        break;
                }
            }
            catch (Exception err)
            {
                // Any exception from the cases above ends here; handled is set back to false so
                // the message still gets default processing.
                DesktopLogger.WriteLine("WndProc Exception", err);
                handled = false;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Converts a pointer position to canvas-relative coordinates by scaling to Metro space,
        /// subtracting the canvas's Left and Top, then scaling to RT space. For example, a
        /// converted point of (500, 300) with Left 100 and Top 50 becomes (400, 250) before the RT
        /// conversion.
        /// </summary>
        private Windows.Foundation.Point AdjustPointerForCanvasLocation(Windows.Foundation.Point position)
        {
            try
            {
                double shiftX = Canvas.GetLeft(m_inkCanvas);
                double shiftY = Canvas.GetTop(m_inkCanvas);

                // Canvas.GetLeft and GetTop give NaN when the attached property was never set, so
                // the shift is applied only when both are set.
                if (!(Double.IsNaN(shiftX) || Double.IsNaN(shiftY)))
                {
                    Windows.Foundation.Point metroPoint = ScalingHelper.getInstance().MetroPointConvert(position);

                    metroPoint.X -= shiftX;
                    metroPoint.Y -= shiftY;

                    return (ScalingHelper.getInstance().RTPointConvert(metroPoint));
                }
                else
                {
                    return (ScalingHelper.getInstance().RTPointConvert(ScalingHelper.getInstance().MetroPointConvert(position)));
                }
            }
            catch
            {
                // On any error, the unshifted scaled position is returned so input is still
                // delivered.
                return (ScalingHelper.getInstance().RTPointConvert(ScalingHelper.getInstance().MetroPointConvert(position)));
            }
        }

        /// <summary>
        /// Resizes a window and moves it only when both newLeft and newTop are given; with the NaN
        /// defaults the position stays as it is. A null window is ignored.
        /// </summary>
        private void RedrawWindow(Window window, double newCanvasWidth, double newCanvasHeight, double newLeft = double.NaN, double newTop = double.NaN)
        {
            if (window != null)
            {
                window.Width = newCanvasWidth;
                window.Height = newCanvasHeight;
                if (!double.IsNaN(newLeft) && !double.IsNaN(newTop))
                {
                    window.Left = newLeft;
                    window.Top = newTop;
                }
                // Forces a layout pass so the new size takes effect before the caller continues.
                window.UpdateLayout();
            }
        }

        /// <summary>
        /// Places an element on its parent Canvas with Left/Top and sets Right/Bottom to left +
        /// width and top + height. For example, left 10 and width 200 give a Right of 210.
        /// </summary>
        private void RedrawCanvas(UIElement uiElement, double newCanvasLeft, double newCanvasTop, double newCanvasWidth, double newCanvasHeight)
        {
            Canvas.SetLeft(uiElement, newCanvasLeft);
            Canvas.SetTop(uiElement, newCanvasTop);

            double right = newCanvasLeft + newCanvasWidth;
            double bottom = newCanvasTop + newCanvasHeight;
            Canvas.SetRight(uiElement, right);
            Canvas.SetBottom(uiElement, bottom);

            // The exact-type check means only a plain Canvas or a WAInkCanvas gets an explicit
            // Width and Height; other element types and subclasses keep their own sizes.
            if (uiElement.GetType() == typeof(Canvas) || uiElement.GetType() == typeof(WAInkCanvas))
            {
                ((Canvas)uiElement).Width = newCanvasWidth;
                ((Canvas)uiElement).Height = newCanvasHeight;
            }

            // Forces a layout pass so the new placement is measured at once.
            uiElement.UpdateLayout();
        }

        /// <summary>
        /// Applies a touch mode everywhere it is reflected: the settings switch, the stored
        /// setting, this window's input style and the settings window's style and auto-convert
        /// delay. mSettingsWindow must already exist, since it is used without a null check.
        /// </summary>
        private void ChangeTouchStyle(com.evritra.writeanywhere.Core.TouchMode touch)
        {
            // The settings panel's touch-input switch is checked while finger inking is on.
            if (touch == TouchMode.FINGER_ON)
            {
                mSettingsWindow.FingerModeSwitcher.IsChecked = true;
            }
            else
            {
                mSettingsWindow.FingerModeSwitcher.IsChecked = false;
            }

            // Stored before the styles are changed, so the later calls and WndProc read the new
            // mode.
            WASettings.getInstance().TouchMode = touch;
            // latch the setting and use in WndProc()
            ChangeStyleForInputMode(touch);
            mSettingsWindow.ChangeWindowStyleForInputMode(touch); 
            // The auto-convert delay depends on the touch mode, so it is refreshed after the mode
            // changes.
            mSettingsWindow.RefreshAutoConvertTimeDelay(touch);
        }


    }
}
