/*
 * The canvas is kept sized over the primary screen, and the window follows the focused control in
 * other applications so writeable indicators and the on-screen keyboard stay in step. Win32 hooks
 * for move, scroll, location and foreground changes, and the UI Automation focus handler, do not
 * rebuild the layout themselves. Each one records a RebuildAction, in _tempRebuildActionParameter
 * or focuschangeTimer.Tag, and refreshes a timer whose tick calls RebuildLayoutIfRectsHaveChanged.
 * Indicator helpers move every indicator to Hidden, Aware or InactiveVisible and redraw it. A
 * low-level mouse hook with reshowUITimer brings the canvas back after it was hidden, and the edit
 * bubble helpers place and stretch the correction bubble.
 */
namespace com.evritra.writeanywhere.app
{
    #region Imports
    using com.evritra.rallazo.pil.controller_engine;
    using com.evritra.rallazo.pil.gesture;
    using com.evritra.rallazo.pil.nodes;
    using com.evritra.utilities;
    using com.evritra.writeanywhere.Core;
    using com.evritra.writeanywhere.Settings;
    using com.evritra.writeanywhere.Settings.Enumerations;
    using com.evritra.writeanywhere.view;
    using System;
    using System.Linq;
    using System.Security.Principal;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Shell;
    using System.Windows.Threading;
    using NWrap = com.evritra.writeanywhere.Core.Native;
    using Microsoft.Win32;
    using System.Media;
    using System.Drawing;
    using Windows.ApplicationModel.DataTransfer;
    using static com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;

    #endregion Imports

    #region Implementation
    public partial class MainWindow : System.Windows.Window, PageUpdateObserver
    {
        /// <summary>
        /// Sets the window to the given size. In annotation or onion-skin mode it also shrinks the
        /// canvases and the onion-skin window so they leave room for a visible taskbar. Otherwise
        /// it gives the canvases the window's full size and position.
        /// </summary>
        private void SwitchCanvasDimensionsBasedOnLandscape(double width, double height, bool annotationMode = false)
        {
            Width = width;
            Height = height;

            // The annotation area starts at the full size, and only the taskbar switch below trims
            // it.
            double newAnnotationW = width;
            double newAnnotationH = height;

            // Example: on a 1920x1080 screen with a visible Bottom taskbar 40 units high, the
            // canvases get origin (0,0) and size 1920x1040. With a Left taskbar 60 units wide,
            // they get left 60, top 0 and size 1860x1080.
            if (annotationMode || isOnionSkinEnabled())
            {

                var pos = new Native.Taskbar().Position;
                var t = new Native.Taskbar();
                // The taskbar size is converted through ScalingHelper, so it can be subtracted
                // from the WPF width and height passed in.
                Double taskbarWidth = ScalingHelper.getInstance().DPIValueConvert(t.Size.Width);
                Double taskbarHeight = ScalingHelper.getInstance().DPIValueConvert(t.Size.Height);
                Double x = 0, y = 0;
                // These stay NaN when the taskbar auto-hides or its position is Unknown, and in
                // those cases they are passed as NaN to RedrawCanvas and RedrawWindow.
                Double newLeft = double.NaN;
                Double newTop = double.NaN;
                double cw = width;
                double ch = height;

                // An auto-hiding taskbar leaves the annotation area at full size, and
                // _currentTaskbarPosition is not updated.
                if (t.AutoHide == false)
                {
                    switch (pos)
                    {
                        case Native.TaskbarPosition.Left:
                            {
                                newTop = 0;
                                newLeft = taskbarWidth;
                                newAnnotationW = newAnnotationW - taskbarWidth;

                                break;
                            }
                        case Native.TaskbarPosition.Right:
                            {
                                newLeft = 0;
                                newTop = 0;
                                newAnnotationW = newAnnotationW - taskbarWidth;

                                break;
                            }
                        case Native.TaskbarPosition.Top:
                            {
                                newLeft = 0;
                                newTop = taskbarHeight;
                                newAnnotationH = newAnnotationH - taskbarHeight;

                                break;
                            }
                        case Native.TaskbarPosition.Bottom:
                            {
                                newLeft = 0;
                                newTop = 0;
                                newAnnotationH = newAnnotationH - taskbarHeight;

                                break;
                            }
                        case Native.TaskbarPosition.Unknown:
                        default:
                            {
                                break;
                            }
                    }

                    _currentTaskbarPosition = pos;
                }

                // The window itself keeps the full size at (0,0). Only the two canvases and the
                // onion-skin window receive the trimmed rectangle.
                RedrawWindow(this, cw, ch, x, y);
                RedrawCanvas(CanvasHolder, newLeft, newTop, newAnnotationW, newAnnotationH);
                RedrawCanvas(m_inkCanvas, newLeft, newTop, newAnnotationW, newAnnotationH);
                RedrawWindow(mOnionSkinWindow, newAnnotationW, newAnnotationH, newLeft, newTop);

                // Queued at ApplicationIdle, so the pen menu is re-shown only after
                // higher-priority dispatcher work, such as layout and render, has run.
                Dispatcher.BeginInvoke(
                    new Action(() => { ReshowPenMenuOnRedrawOnionSkin(); })
                    , DispatcherPriority.ApplicationIdle);

            }
            else
            {
                // The holder takes the Width and Height assigned at the top of this method.
                CanvasHolder.Width = Width;
                CanvasHolder.Height = Height;
            }

            // isOnionSkinEnabled() is evaluated again here. When neither mode is on, the holder
            // and the ink canvas are both placed at the window's Left and Top, and the ink canvas
            // copies the holder's size.
            if (!annotationMode && !isOnionSkinEnabled() &&
                CanvasHolder != null && m_inkCanvas != null)
            {
                Canvas.SetLeft(CanvasHolder, Left);
                Canvas.SetTop(CanvasHolder, Top);
                m_inkCanvas.Width = CanvasHolder.Width;
                m_inkCanvas.Height = CanvasHolder.Height;
                Canvas.SetLeft(m_inkCanvas, Left);
                Canvas.SetTop(m_inkCanvas, Top);
            }

            DesktopLogger.WriteLine(string.Format("AFTER: inkCW: {0}; inkCH: {1}; newAnnotationW: {2}; newAnnotationH: {3}",
                m_inkCanvas.Width, m_inkCanvas.Height, newAnnotationW, newAnnotationH));

            var msg = string.Format("L:{0}, T:{1}, W:{2}, H:{3}"
                , Canvas.GetLeft(m_inkCanvas)
                , Canvas.GetTop(m_inkCanvas)
                , m_inkCanvas.Width
                , m_inkCanvas.Height);

            DesktopLogger.WriteLine("m_inkCanvas given coords: " + msg);
        }

        /// <summary>
        /// Calls ShowPenMenuOnShowOnionSkin only while the pen menu window exists and is visible,
        /// so a hidden menu is not opened by a redraw.
        /// </summary>
        private void ReshowPenMenuOnRedrawOnionSkin()
        {
            if(mPenMenuWindow != null && mPenMenuWindow.IsVisible)
            {
                ShowPenMenuOnShowOnionSkin(null, null);
            }
        }

        private void OnStructChanged(object sender, StructureChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs for every UI Automation focus change. It checks the on-screen keyboard first, then
        /// returns early for this app's own element or a shown password notice. Otherwise it
        /// refreshes focuschangeTimer when the focused element's rectangle differs from the active
        /// one.
        /// </summary>
        private void OnFocusChanged(object sender, AutomationFocusChangedEventArgs e)
        {
            AutomationElementWrapper wrappedElement = AutomationElementWrapper.FocusedElement;
            if (wrappedElement != null)
            {
                string elementRect = wrappedElement.BoundingRectangle.ToString();
                bool isPasswordBeingNotified = DetermineIfPasswordIsBeingNotified();

                Rect thisAppRect = new Rect();
                try
                {
                    // The window bounds are read through the window's dispatcher, because this
                    // handler is reached from the UI Automation event rather than from the
                    // window's own thread.
                    this.Dispatcher.Invoke(
                        new Action(() => { thisAppRect = new Rect(this.Left, this.Top, this.Width, this.Height);
                        }));

                    // A window with zero width or height skips the keyboard check entirely.
                    if (thisAppRect.Height > 0 && thisAppRect.Width > 0)
                    {
                        // A null result counts the same as false. In either case the running
                        // keyboard is disabled, unless the app is disabled from the tray. _oskRect
                        // is updated through the out parameter.
                        var oskVisible = NWrap.IsOSKVisible(thisAppRect, out _oskRect);
                        if (oskVisible == null || oskVisible.Value == false)
                        {

                            if (!DisabledInTray)
                            {

                                OSKHandler.getInstance().DisableOSKIfRunning();
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    // A failure in the keyboard check is logged and does not stop the rest of the
                    // focus handling.
                    DesktopLogger.WriteLine("OSK Verification problems: ", ex);
                }

                // Focus on this app's own element, or a visible password notice, cancels any
                // pending focus rebuild instead of scheduling one.
                if (isPasswordBeingNotified || wrappedElement.AutomationId.Equals("writeanywhere"))
                {
                    TimerManager.StopTimer(this.focuschangeTimer);
                    return;
                }

                // ActiveRectStringDefault stands in when there is no active element, so the
                // focused rectangle is compared against that string.
                string ActiveRect = ActiveRectStringDefault; ;
                if (activeWrappedElement != null) { ActiveRect = activeWrappedElement.BoundingRectangle.ToString(); }

                // Rectangles are compared by their string form. When they match, the timer is
                // refreshed only if TargetWindow.IsChromeApp reports a Chrome app element; in
                // every other matching case nothing is scheduled.
                if (!string.Equals(elementRect, ActiveRect))
                {
                    DesktopLogger.WriteLine("focus change timer starts");
                    TimerManager.RefreshTimer(this.focuschangeTimer);
                }
                else
                {
                    if (TargetWindow.IsChromeApp(wrappedElement))
                    {
                        DesktopLogger.WriteLine("focus change timer starts - ChromeApp found");
                        TimerManager.RefreshTimer(this.focuschangeTimer);

                    }
                }
               
            }
            else
            {
                DesktopLogger.WriteLine("focus change timer - wrappedElement is NULL");
            }
        }

        /// <summary>
        /// Returns true only if all of these hold: the user has not opted out, the notification
        /// window exists, the target window reports a password field, and the notification window
        /// is currently visible.
        /// </summary>
        private bool DetermineIfPasswordIsBeingNotified()
        {
            bool returnValue = false;

            if (!_optOutPasswordNotification && mPasswordNotificationWindow != null)
            {
                // Called from the UI Automation focus handler's thread: the window's visibility is
                // read on the window's own thread.
                if (_targetWindow != null && 
                    (_targetWindow.IsCurrentFieldPassword &&
                    mPasswordNotificationWindow.Dispatcher.Invoke(() => mPasswordNotificationWindow.IsVisible)))
                {
                    returnValue = true;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// <para>This is a hack for browsers </para>
        /// <para>Update need to be delayed for slower browsers</para>
        /// </summary>
        /// <param name="sender">default sender</param>
        /// <param name="e">default args</param>

        private void focuschangeTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first, so each refresh leads to a single rebuild. If a
            // RebuildAction was stored in Tag, it overrides FocusChange. Tag is then cleared, so
            // the next tick defaults to FocusChange again.
            TimerManager.StopTimer(focuschangeTimer);
            var rebuildAction = RebuildAction.FocusChange;
            if (focuschangeTimer.Tag != null && focuschangeTimer.Tag is RebuildAction)
            {
                rebuildAction = (RebuildAction)focuschangeTimer.Tag;
            }
            focuschangeTimer.Tag = null;
            RebuildLayoutIfRectsHaveChanged(rebuildAction);
        }

        private void callbackRebuildTimer_Tick(object sender, EventArgs e)
        {
            // All four hook callbacks write _tempRebuildActionParameter before refreshing this
            // timer. Only the action written last before the tick is passed on, and
            // isReadyToBuildLayout is set before the rebuild runs.
            TimerManager.StopTimer(callbackRebuildTimer);
            isReadyToBuildLayout = true;
            RebuildLayoutIfRectsHaveChanged(_tempRebuildActionParameter);
        }

        private void hideIndicatorTimer_Tick(object sender, EventArgs e)
        {
            // This timer is started by WinEventLocationCallback and stopped by
            // WinEventMoveCallback, so a window move cancels a pending hide.
            TimerManager.StopTimer(hideIndicatorTimer);
            HideAndDestroyCurrentIndicator(" WINDOW MOVE Event ");
        }

        private void DestroyAllIndicators()
        {
            // DestroyAll is called only for a non-empty list. The address-bar flag is cleared
            // either way.
            if (_writeableCanvasIndicators != null && _writeableCanvasIndicators.Count > 0)
            {
                WriteableIndicator.DestroyAll(_writeableCanvasIndicators);
            }
            _browserAddressBarHasFocus = false;
        }

        private void HideAndDestroyCurrentIndicator(string callerName = "")
        {
            // The indicators are hidden through SIndicatorHidden rather than destroyed. Then the
            // reference to the last active indicator is dropped and the address-bar flag is
            // cleared.
            SIndicatorHidden("HideDestroy: " + callerName);
            _lastActiveWriteableIndicator = null;
            _browserAddressBarHasFocus = false;
        }

        private double GetOnionSkinWindowHeight()
        {
            double height = 0d;
            // Returns OnionSkinWindowHeight from the first merged dictionary whose Source matches
            // the style for the current touch mode: finger style for Touch, pen style for Stylus.
            // If no dictionary matches, it returns 0.
            foreach (ResourceDictionary d in Application.Current.Resources.MergedDictionaries)
            {              
                if ((d.Source.Equals(uriFingerModeStyle) &&
                    m_touchMode == TouchMode.Touch) ||
                    (d.Source.Equals(uriPenModeStyle) &&
                    m_touchMode == TouchMode.Stylus))
                {   
                    height = (double)d["OnionSkinWindowHeight"];
                    break;
                }
            }

            return height;
        }

        private void SetupCanvas()
        {
            // m_inkCanvas is assigned before SwitchCanvasDimensionsBasedOnLandscape runs, because
            // that method sizes, positions and logs m_inkCanvas.
            m_inkCanvas = new WAInkCanvas(m_pageController, m_strokeBuilder);
            SwitchCanvasDimensionsBasedOnLandscape(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
            Action EmptyDelegate = delegate () { };
            if(m_inkCanvas != null)
            { 
                // An empty delegate is invoked synchronously at Render priority. The call returns
                // only after the dispatcher reaches that priority, so queued higher-priority work
                // such as layout has run first.
                m_inkCanvas.Dispatcher.Invoke(EmptyDelegate, DispatcherPriority.Render);
                m_inkCanvas.IsVisibleChanged += new DependencyPropertyChangedEventHandler(m_inkCanvas_IsVisibleChanged);
                m_inkCanvas.SizeChanged += new SizeChangedEventHandler(m_inkCanvas_SizeChanged);
                // The canvas starts hidden. From now on, its visibility changes are reported to
                // the pen menu through m_inkCanvas_IsVisibleChanged.
                m_inkCanvas.Visibility = Visibility.Hidden;
            }

            bool gesturesEnabled;
            // The canvas gesture flag is changed only when the in-memory settings hold a value for
            // it.
            if (SettingsManager.Instance.TryGet<bool>(SettingsKey.GesturesEnabled, out gesturesEnabled,
                SettingsLocation.sl_InMemory))
            {
                m_inkCanvas.GesturesEnabled = gesturesEnabled;
            }

            // The Contains check keeps a repeated setup from adding the same canvas to the holder
            // twice.
            if (!CanvasHolder.Children.Contains(m_inkCanvas))
            {
                CanvasHolder.Children.Add(m_inkCanvas);
                CanvasHolder.UpdateLayout();
            }

            try
            {
                // Any failure reading this in-memory setting falls back to false.
                ShowSingleFocusedIndicatorOnly = SettingsManager.Instance.Get<bool>(SettingsKey.ShowSingleFocusedIndicatorOnly,
                    SettingsLocation.sl_InMemory);
            }
            catch
            {
                ShowSingleFocusedIndicatorOnly = false;
            }

            if (firstRun || _isMajorUpdate)
            {
                m_inkCanvas.ShowBlankCanvasMessage();
            }
        }

        private void m_inkCanvas_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {

        }

        private void m_inkCanvas_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The flag passed on is true when the canvas is Hidden or Collapsed. The pen menu
            // therefore gets true whenever the canvas is not shown.
            bool visible = m_inkCanvas.Visibility == Visibility.Hidden ||
                           m_inkCanvas.Visibility == Visibility.Collapsed;

            if (mPenMenuWindow != null)
            {
                mPenMenuWindow.EnableSettingsIfCanvasIsHidden(visible);
            }
        }

        /// <summary>
        /// While the point stays in the stretcher's writing range, the bubble is stretched. Once a
        /// point falls outside, any ink on the page is pushed as typeset text and the bubble is
        /// torn down.
        /// </summary>
        private void StretchEditBubble(LinearInterpolation.Point point)
        {
            if (_editBubbleStretcher != null)
            {
                if (_editBubbleStretcher.IsPointInWritingRange(point))
                {
                    // AdjustCanvas reports whether the stretched bubble now covers the writeable
                    // indicator. If it does, the indicators are hidden.
                    _editBubbleIsCoveringWI = _editBubbleStretcher.AdjustCanvas();

                    if (_editBubbleIsCoveringWI)
                    {
                        SIndicatorHidden();
                    }
                }
                else
                {

                    if (!m_pageController.IsPageEmpty())
                    {
                        // With no OCR bubble, a word count of 0 is passed on.
                        var ocrBubbleWorkAround = ocrBubble == null ? 0 : ocrBubble.BubbleWordCount;

                        PushOCRWordToTypeset(ocrBubbleWorkAround, Metrics.InsertType.Auto, Metrics.InsertTextType.Text);
                    }
                    if (_editBubble != null)
                    {
                        _editBubble.Destroy();
                    }

                    // Clearing the stretcher makes later calls to this method do nothing until
                    // SetupEditBubble creates a new one.
                    _editBubbleStretcher = null;
                    _isEditBubbleVisible = false;
                    _editBubbleIsCoveringWI = false;
                }
            }
        }

        /// <summary>
        /// The bubble area is the holder's margin origin with the holder's size, and the element
        /// area comes from the given region. ocrBubble must be non-null, because its width is
        /// copied. The stretcher is tied to the last active indicator, and the method returns true.
        /// </summary>
        private bool SetupEditBubble(BoundingRegion rect, GestureType gestype)
        {
            var margin = this.CanvasHolder.Margin;
            Rect editBubbleRect = new Rect(margin.Left, this.CanvasHolder.Margin.Top, this.CanvasHolder.Width, this.CanvasHolder.Height);
            Rect elementRect = new Rect(rect.getLeft(), rect.getTop(), rect.getWidth(), rect.getHeight());

            if (_editBubble != null)
            {
                _editBubble = null;
            }

            _editBubble = new EditBubble(CanvasHolder, gestype);
            _editBubble.Width = ocrBubble.Width;

            _editBubble.Update(editBubbleRect, elementRect);
            _editBubbleStretcher = new CanvasStretcher(_editBubble, editBubbleRect, this._lastActiveWriteableIndicator);
            return true;
        }

        private void ClearLayout()
        {
            // Disposes the canvas list and the target window, and removes every child of the
            // holder, including the ink canvas that SetupCanvas added.
            if (canvaslist != null)
            {
                canvaslist.Dispose();
            }
            if (CanvasHolder.Children.Count > 0)
            {
                CanvasHolder.Children.Clear();
            }
            if (_targetWindow != null)
            {
                _targetWindow.Dispose();
            }
        }

        /// <summary>
        /// Ignores events with a null handle, events that are not for the window object itself, and
        /// events from this app's own window. A move cancels the pending indicator hide and
        /// schedules a WindowMove rebuild. Exceptions are logged so they do not escape into the
        /// native hook.
        /// </summary>
        private void WinEventMoveCallback(System.IntPtr hWinEventHook, UInt32 eventType,
            System.IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            try
            {
                if (IntPtr.Zero == hwnd)
                {
                    return;
                }

                if (idObject != UIConstants.WINDOW_MOVE_OBJID_WINDOW || idChild != UIConstants.WINDOW_MOVE_IDCHILD_SELF)
                {
                    return;
                }

                if (m_hWnd != hwnd)
                {
                    TimerManager.StopTimer(hideIndicatorTimer);
                    _tempRebuildActionParameter = RebuildAction.WindowMove;
                    TimerManager.RefreshTimer(callbackRebuildTimer);
                }
            }

            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Move Callback exception: ", ex);
            }
        }


        private void WinEventScrollCallback(System.IntPtr hWinEventHook, UInt32 eventType,
            System.IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            if (IntPtr.Zero == hwnd)
            {
                return;
            }

            // By operator precedence, the event passes only when idObject is -8 or the window
            // object id, and idChild is the self id.
            if (
                -8 != idObject &&
                UIConstants.WINDOW_MOVE_OBJID_WINDOW != idObject ||
                (idChild != UIConstants.WINDOW_MOVE_IDCHILD_SELF))
            {
                return;
            }

            if (m_hWnd != hwnd)
            {
                _tempRebuildActionParameter = RebuildAction.Scroll;
                TimerManager.RefreshTimer(callbackRebuildTimer);
            }
        }

        /// <summary>
        /// Acts only when the page has no ink and no edit bubble is showing. Foreground windows
        /// that are not universal apps also start the hide timer. The LocationMove rebuild is
        /// scheduled whether or not the window is in the foreground.
        /// </summary>
        private void WinEventLocationCallback(System.IntPtr hWinEventHook, UInt32 eventType,
            System.IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            try
            {
                if (IntPtr.Zero == hwnd)
                {
                    return;
                }

                if (idObject != UIConstants.WINDOW_MOVE_OBJID_WINDOW || idChild != UIConstants.WINDOW_MOVE_IDCHILD_SELF)
                {
                    return;
                }

                if (m_hWnd != hwnd)
                {
                    if (m_pageController.IsPageEmpty())
                    {
                        if (_editBubble == null || !_isEditBubbleVisible)
                        {
                            if (Native.GetForegroundWindow() == hwnd)
                            {
                                if (_targetWindow == null || (_targetWindow != null && !_targetWindow.IsUniversalApp))
                                {
                                    bool isSpotylightWindow = false;
                                    // In Touch mode, a focused image element named "quick search"
                                    // (compared case-insensitively) sets isSpotylightWindow, so
                                    // the hide timer is not started for it.
                                    if (m_touchMode == TouchMode.Touch && _targetWindow != null)
                                    {
                                        var wrappedElement = _targetWindow.getFocusedElement();
                                        if (wrappedElement != null && 
                                            wrappedElement.ControlTypeProgrammaticName.ToLower() == "controltype.image" &&
                                            wrappedElement.Name.ToLower() == "quick search")
                                            isSpotylightWindow = true;
                                    }

                                    if (!isSpotylightWindow)
                                    {
                                        // The hide timer goes through StartTimerIfNotEnabled,
                                        // unlike the rebuild timer, which is refreshed through
                                        // RefreshTimer.
                                        TimerManager.StartTimerIfNotEnabled(hideIndicatorTimer);
                                    }
                                }

                            }

                            _tempRebuildActionParameter = RebuildAction.LocationMove;
                            TimerManager.RefreshTimer(callbackRebuildTimer);
                        }
                    }
                    return;
                }
            }

            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Location Callback exception: ", ex);
            }
        }

        private void WinEventForegroundCallback(System.IntPtr hWinEventHook, UInt32 eventType,
            System.IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            try
            {
                if (IntPtr.Zero == hwnd)
                {
                    return;
                }

                if (idObject != UIConstants.WINDOW_MOVE_OBJID_WINDOW || idChild != UIConstants.WINDOW_MOVE_IDCHILD_SELF)
                {
                    return;
                }

                // A foreground change in any other window schedules a ForegroundChange rebuild
                // through the shared callback timer.
                if (m_hWnd != hwnd)
                {
                    _tempRebuildActionParameter = RebuildAction.ForegroundChange;
                    TimerManager.RefreshTimer(callbackRebuildTimer);
                }
            }

            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Foreground Callback exception: ", ex);
            }
        }


        private void accessibilityRequestCallback(IntPtr hWinEventHook, UInt32 eventType,
            IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            Accessibility.IAccessible accessible;
            object pvarChild;
            // Retrieves the accessible object and child for the window, object and child ids
            // carried by the event.
            Native.AccessibleObjectFromEvent(hwnd, (uint)idObject, (uint)idChild, out accessible, out pvarChild);
        }

        /// <summary>
        /// With a non-empty indicator list, every indicator is set to Hidden and redrawn. Otherwise
        /// only the last active indicator is handled: it is redrawn only if it was not already
        /// Hidden, and the OCR bubble is updated when the page holds ink. _indicatorsVisible ends
        /// false in every case.
        /// </summary>
        private async void SIndicatorHidden(string callerName = "")
        {
            bool boundChanged = false;
            if (_writeableCanvasIndicators != null && _writeableCanvasIndicators.Count > 0)
            {
                _currentState = WriteableIndicator.IndicatorState.Hidden;
                foreach (var indicator in _writeableCanvasIndicators)
                {
                    indicator.State = _currentState;
                    indicator.DrawIndicatorRectangle();

                    boundChanged = true;
                }
            }
            else if (_lastActiveWriteableIndicator != null)
            {
                if (_lastActiveWriteableIndicator.State != WriteableIndicator.IndicatorState.Hidden)
                {
               
                    boundChanged = true;
                    _lastActiveWriteableIndicator.State = WriteableIndicator.IndicatorState.Hidden;
                    _currentState = WriteableIndicator.IndicatorState.Hidden;
                    _lastActiveWriteableIndicator.DrawIndicatorRectangle();
                    _indicatorsVisible = false;
                }
                if (!m_pageController.IsPageEmpty())
                {
                    UpdateOCRBubble();
                }
            }

            _indicatorsVisible = false;
        }

        /// <summary>
        /// Sets _currentState to Aware and redraws only the indicators not already in that state.
        /// With no indicators, only the visibility flag is cleared.
        /// </summary>
        private async void SIndicatorAwareHidden()
        {
            bool boundChanged = false;
            if (_writeableCanvasIndicators != null && _writeableCanvasIndicators.Count > 0)
            {
                _currentState = WriteableIndicator.IndicatorState.Aware;
                foreach (var indicator in _writeableCanvasIndicators)
                {
                    if (indicator.State != _currentState)
                    {
                        indicator.State = _currentState;
                        indicator.DrawIndicatorRectangle();
                        boundChanged = false;
                    }
                }
            }

            _indicatorsVisible = false;
        }

        private async void SIndicatorAllInactiveVisible(RebuildAction rebuildAction = RebuildAction.Unknown)
        { 
            bool boundChanged = false;
            // Nothing changes while the edit bubble or the About window is showing. Only
            // indicators not already InactiveVisible are redrawn, and only then is _currentState
            // updated.
            if (!_isEditBubbleVisible && !IsAboutWindowShown() && _writeableCanvasIndicators != null && _writeableCanvasIndicators.Count > 0)
            {
                foreach (var indicator in _writeableCanvasIndicators)
                {
                    if (indicator.State != WriteableIndicator.IndicatorState.InactiveVisible)
                    {
                        boundChanged = true;
                        indicator.State = WriteableIndicator.IndicatorState.InactiveVisible;
                        _currentState = WriteableIndicator.IndicatorState.InactiveVisible;
                        indicator.DrawIndicatorRectangle();
                        _indicatorsVisible = true;
                    }
                }
            }

            // The keyboard is closed when an indicator changed or the rebuild came from a focus
            // change, except for the four listed actions. Example: FocusChange with no state
            // change still closes it; LocationMove never does.
            if (boundChanged || rebuildAction == RebuildAction.FocusChange)
            {
                if (rebuildAction != RebuildAction.LocationMove &&
                    rebuildAction != RebuildAction.OSKisShowing &&
                    rebuildAction != RebuildAction.OSKJumpiness &&
                    rebuildAction != RebuildAction.TouchDown)
                {
                    StopAndCloseOSKInAnyCase();
                }
            }
        }

        private void InitiateFadeOutOnPasswordNotification()
        {
            if (mPasswordNotificationWindow != null)
            {
                mPasswordNotificationWindow.InitiateFadeOut();
            }
        }

        private void HidePasswordFieldNotification()
        {
            if (mPasswordNotificationWindow != null)
            {
                mPasswordNotificationWindow.Hide();
            }
        }

        private void ShowPasswordFieldNotification(UIA.Rect elementRect)
        {
            if (!_optOutPasswordNotification)
            {
                if (mPasswordNotificationWindow != null)
                {
                    // The notice is placed 5 units below the element, with both coordinates
                    // converted through ScalingHelper.
                    double moveTop = elementRect.Top + elementRect.Height + 5;
                    double moveLeft = elementRect.Left;
                    double moveTopOnVerticalOverflow = elementRect.Top - 5;
                    double bottomOfNotificationWindow = ScalingHelper.getInstance().DPIValueConvert(moveTop) + mPasswordNotificationWindow.Height;
                    double notificationWindowHeight = mPasswordNotificationWindow.Height;

                    mPasswordNotificationWindow.Left = ScalingHelper.getInstance().DPIValueConvert(moveLeft);

                    // Example at scale 1: element top 900, height 30, notice height 60, app
                    // rectangle height 980. moveTop is 935 and the bottom would be 995, so it
                    // overflows. Top becomes 895 - 60 = 835, which puts the notice above the
                    // element.
                    if (bottomOfNotificationWindow > ApplicationWindowRectangle.Height)
                    {
                        mPasswordNotificationWindow.Top = ScalingHelper.getInstance().DPIValueConvert(moveTopOnVerticalOverflow) - notificationWindowHeight;
                    }
                    else
                    {
                        mPasswordNotificationWindow.Top = ScalingHelper.getInstance().DPIValueConvert(moveTop);
                    }

                    mPasswordNotificationWindow.Show();
                }
            }
        }

        /// <summary>
        /// Returns None for a null target. IsWordpad yields Reverse. Otherwise, a window class of
        /// "rctrl_renwnd32" or "OpusApp" yields RightClick, so at most one flag is set.
        /// </summary>
        private ActionControlHelper.ActionFlags GetActionFlags(TargetWindow targetwindowelement)
        {
            var flags = ActionControlHelper.ActionFlags.None;

            if (targetwindowelement != null)
            {
                if (targetwindowelement.IsWordpad == true)
                {
                    flags |= ActionControlHelper.ActionFlags.Reverse;
                }
                else if (targetwindowelement.CurrentWindowAutomationElement != null &&
                !string.IsNullOrWhiteSpace(targetwindowelement.CurrentWindowAutomationElement.ClassName))
                {
                    if (targetwindowelement.CurrentWindowAutomationElement.ClassName == "rctrl_renwnd32" ||
                        targetwindowelement.CurrentWindowAutomationElement.ClassName == "OpusApp")
                    {
                        flags |= ActionControlHelper.ActionFlags.RightClick;
                    }
                }

            }

            return flags;
        }


        /// <summary>
        /// global mouse hook to detect a mouse button release or press after hiding the canvas.
        /// Then show the canvas after a delay
        /// </summary>
        private int MouseHookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // Acts only for nCode >= 0 and only while the canvas is hidden for some reason.
            // Otherwise the message is just passed along.
            if (nCode >= 0 && ActionControlHelper.HideCanvasReason.None != MouseTouchHelper.IsCanvasHidden())
            {
                int message = (int)wParam;

                // WM_LBUTTONUP, WM_RBUTTONUP, WM_MBUTTONUP, WM_XBUTTONUP
                if (message == 0x0202 || message == 0x0205 || message == 0x0208 || message == 0x020C)
                {
                    // A button release schedules the reshow only when no hide is pending and the
                    // timer is not already running. The delay is ts_mouse for a mouse-caused hide
                    // and ts_touch for any other.
                    if (!MouseTouchHelper.WaitingForHideCanvas() && !reshowUITimer.IsEnabled)
                    {
                        if (ActionControlHelper.HideCanvasReason.MouseEvent == MouseTouchHelper.IsCanvasHidden())
                        {
                            reshowUITimer.Interval = ts_mouse;
                        }
                        else
                        {
                            reshowUITimer.Interval = ts_touch;
                        }
                        TimerManager.RefreshTimer(reshowUITimer);
                    }
                }
                // WM_LBUTTONDOWN, WM_RBUTTONDOWN, WM_MBUTTONDOWN, WM_XBUTTONDOWN
                else if (message == 0x0201 || message == 0x0204 || message == 0x0207 || message == 0x020B)
                {
                    // A button press while the canvas is hidden for a touch cancels a pending
                    // reshow.
                    if (ActionControlHelper.HideCanvasReason.TouchEvent == MouseTouchHelper.IsCanvasHidden())
                    {
                        TimerManager.StopTimer(reshowUITimer);
                    }
                }
                
            }
            // Every call, including ignored ones, ends by passing the message to the next hook in
            // the chain.
            return WinEventHook.CallNextHookEx(_mouseHookID, nCode, wParam, lParam);
        }

        private void reshowUITimer_Tick(object sender, EventArgs e)
        {
            // Stops the timer and clears its tag, then ends the hidden state in MouseTouchHelper
            // before showing the canvas again.
            TimerManager.StopTimer(reshowUITimer);
            reshowUITimer.Tag = null;
            MouseTouchHelper.StopHidingCanvas();
            ShowCanvas();
        }

        private void mCommandProcessingDelayTimer_Tick(object sender, EventArgs e)
        {
            if (mPendingCommandGesture == null) { return; }
            TimerManager.StopTimer(mCommandProcessingDelayTimer);
            // Taken first: while a stroke is held, the handler parks the gesture again for the
            // hold's completion.
            InkGesturePacket packet = mPendingCommandGesture;
            mPendingCommandGesture = null;
            // The packet is handed over from the local variable, because the field has already
            // been cleared.
            m_pageController_OnNewCommandRecognized(packet);
        }

        private void mIndicatorHideTimer_Tick(object sender, EventArgs e)
        {
            // Does nothing more while the page holds ink. Otherwise it hides the indicators and
            // the canvas only when the OCR bubble is not visible and onion skin is off, and it
            // calls HoverLeaveStatsChange for any empty page.
            TimerManager.StopTimer(mIndicatorHideTimer);
            if (!m_pageController.IsPageEmpty()) { return; }

            if (ocrBubble == null || !ocrBubble.IsVisible)
            {
                if (!isOnionSkinEnabled())
                {
                    SIndicatorHidden("mInidcatorHideTimerTick, OCR Bubble not visible");
                    if (m_inkCanvas != null)
                    {
                        m_inkCanvas.Visibility = Visibility.Hidden;
                    }
                }
            }
            HoverLeaveStatsChange();
        }
    }
    #endregion Implementation
}
