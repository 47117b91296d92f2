/*
 * Holds the main window's settings, startup and shutdown logic. LoadSettingInternal copies stored
 * values, or fixed defaults, into fields that the conversion timers, the OCR preview bubble and
 * gesture handling read, and WASettings_PropertyChanged applies later changes to touch mode,
 * indicator timing and gesture modes. OnSourceInitialized captures the window handle and the
 * optional pen-hover registration, and OnClosing and OnClosed undo this in reverse: they stop the
 * hooks, unsubscribe system events and shut the application down. Handlers for system events
 * (lock, power, display) route display changes through one delayed 650 ms timer that refreshes the
 * scaling factors. Helpers for tutorials, tray tips and input-mode styles track first-run state
 * through counters kept in the FirstRun settings location.
 */
namespace com.evritra.writeanywhere.app
{
    using com.evritra.rallazo.pil.gesture;
    using com.evritra.rallazo.pil.controller_engine;
    using com.evritra.rallazo.pil.model;
    using com.evritra.rallazo.pil.nodes;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using com.evritra.utilities;
    using com.evritra.utilities.Resources.Strings;
    using com.evritra.utilities.Utility;
    using static com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
    using com.evritra.writeanywhere.Core;
    using com.evritra.writeanywhere.Settings;
    using com.evritra.writeanywhere.Settings.Enumerations;
    using Keys = System.Windows.Forms.Keys;
    using ToolTipIcon = System.Windows.Forms.ToolTipIcon;


    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, PageUpdateObserver
    {
        /// <summary>
        /// Runs when the settings UI is left. It unfreezes the indicator, restarts the final text
        /// conversion timer so pending ink is converted again, and re-enables the settings entry of
        /// the OCR bubble if one exists.
        /// </summary>
        private void SettingsDeactivated()
        {
            _freezeIndicatorOnSettingsMenu = false;
            TimerManager.RefreshTimer(finalTextConvertTimer);

            if (ocrBubble != null)
            {
                ocrBubble.EnableSettings();
            }
        }

        /// <summary>
        /// Starts the tutorial executable from the application base folder with no window of its
        /// own and passes the current UI culture name, for example "/culture:fr-FR", so the
        /// tutorial matches the app language. The flag parameter is not read here.
        /// </summary>
        private void ShowTutorial(bool bShowFromSetting = false)
        {
            string tutorialPath = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "WRITEit-Tutorial.exe");
            StartWithoutWindow(tutorialPath, "/culture:" + System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
        }

        /// <summary>
        /// Entry point from the settings menu: logs the tutorial metric, then shows the tutorial
        /// with the from-settings flag set.
        /// </summary>
        private void SettingsTutorialLanuch()
        {
            LogMetrics_Object(Metrics.ObjectName.Tutorial);
            ShowTutorial(true);
        }

        /// <summary>
        /// Each TryGet that fails, because the key is missing or the type does not match, falls
        /// back to a fixed default. This must run before the conversion timers and the OCR bubble
        /// are used with these fields.
        /// </summary>
        private void LoadSettingInternal()
        {
            //settings manager
            if (!SettingsManager.Instance.TryGet<bool>(SettingsKey.StrokesAutoConvert, out enableStrokeAutoConversion))
                enableStrokeAutoConversion = true;

            // Gestures have no default. When the key is absent, both the canvas flag and
            // mGesturesEnabled keep whatever they already held.
            Boolean bGesturesEnabled;
            if (SettingsManager.Instance.TryGet<bool>(SettingsKey.GesturesEnabled, out bGesturesEnabled))
            {
                if (m_inkCanvas != null) 
                    m_inkCanvas.GesturesEnabled = bGesturesEnabled;
                mGesturesEnabled = bGesturesEnabled;
            }

            if (!SettingsManager.Instance.TryGet<bool>(SettingsKey.OCRPreviewEnabled, out enableOCRPreview))
                enableOCRPreview = true;

            // The bubble may not exist yet at load time. In that case only the field holds the
            // value.
            if (ocrBubble != null)
                ocrBubble.IsOCRPreviewEnabled = enableOCRPreview;
            if (!SettingsManager.Instance.TryGet<int>(SettingsKey.OCRPreviewInRange, out maxWordsViewedInPreview))
                maxWordsViewedInPreview = 100;

            if (!SettingsManager.Instance.TryGet<string>(SettingsKey.OCRPreviewOpeningPosition, out ocrPreviewOpenMode))
                ocrPreviewOpenMode = "above";

            if (!SettingsManager.Instance.TryGet<int>(SettingsKey.TexetConvertTimeout, out mTextConvertTimeoutNormalPen))
                mTextConvertTimeoutNormalPen = 1400;
            // The convert timer is built before the settings are loaded; it takes the value here.
            if (finalTextConvertTimer != null)
                finalTextConvertTimer.Interval = TimeSpan.FromMilliseconds(mTextConvertTimeoutNormalPen);

            // The finger timeouts come from the touch default delay rather than a literal. The
            // normal finger timeout is twice that delay and the short one equals it, so a delay of
            // d gives 2d and d.
            if (!SettingsManager.Instance.TryGet<int>(SettingsKey.TexetConvertTimeoutFinger, out mTextConvertTimeoutNormalFinger))
                mTextConvertTimeoutNormalFinger = ts_touch_DEFAULT_delay_ms * 2;

            if (!SettingsManager.Instance.TryGet<int>(SettingsKey.ShortTexetConvertTimeout, out mTextConvertTimeoutShortPen))
                mTextConvertTimeoutShortPen = 600;

            if (!SettingsManager.Instance.TryGet<int>(SettingsKey.ShortTexetConvertTimeoutFinger, out mTextConvertTimeoutShortFinger))
                mTextConvertTimeoutShortFinger = ts_touch_DEFAULT_delay_ms;

            // The delay between injected key inputs, with the class constant as its default.
            if (!SettingsManager.Instance.TryGet<int>(SettingsKey.SendKeyInputTimeDelay, out _sendKeyInputTimeDelay))
                _sendKeyInputTimeDelay = SENDKEYINPUTTIMEDELAY;
        }
        /// <summary>
        ///subscribe global window focus change 
        /// </summary>
        public void SubscribeToFocusChange()
        {
            // The wrapper is initialized before the handler is registered. The handler is stored
            // in focusHandler so the same instance stays reachable after registration.
            AutomationWrapper.Initialize();
            focusHandler = new AutomationFocusChangedEventHandler(OnFocusChanged);
            AutomationWrapper.AddAutomationFocusChangedEventHandler(focusHandler);
        }

        /// <summary>
        /// Builds two independent detectors. The canvas detector drives tap, hold and stroke-hold
        /// handling on the ink canvas. The global detector only reports double taps.
        /// </summary>
        private void InitializeGestureRecognizer()
        {
            #region Gesture setting

            mCanvasGestureDetector = new MotionGestureDetector();
            // The enabled gestures are flag values combined with bitwise OR. Any gesture left out
            // of this mask is never raised by the canvas detector.
            mCanvasGestureDetector.EnabledGestures =
                MotionGestureDetector.GestureType.SingleTap |
                MotionGestureDetector.GestureType.DoubleTap |
                MotionGestureDetector.GestureType.Hold |
                MotionGestureDetector.GestureType.StrokeHold;

            // Hold and stroke-hold each have separate start, cancel and completion events, so the
            // handlers can track a gesture across its whole lifetime.
            mCanvasGestureDetector.onTap += new EventHandler<TapData>(mGestureDetector_onTap);
            mCanvasGestureDetector.onHold += new EventHandler<MotionEvent>(mGestureDetector_onHold);
            mCanvasGestureDetector.onHoldCompleted += new EventHandler<MotionEvent>(mGestureDetector_onHoldCompleted);
            mCanvasGestureDetector.onStrokeHold += new EventHandler<MotionEvent>(mGestureDetector_onStrokeHold);
            mCanvasGestureDetector.onStrokeHoldCanceled += new EventHandler<MotionEvent>(mGestureDetector_onStrokeHoldCanceled);
            mCanvasGestureDetector.onStrokeHoldCompleted += new EventHandler<MotionEvent>(mGestureDetector_onStrokeHoldCompleted);

            //global motion gesture detector init
            mGlobalGestureDetector = new MotionGestureDetector();
            mGlobalGestureDetector.EnabledGestures = MotionGestureDetector.GestureType.DoubleTap;
            mGlobalGestureDetector.onTap += new EventHandler<TapData>(mGlobalGestureDetector_onTap);
            #endregion
        }
        /// <summary>
        /// Shutdown runs in this order: log the quit status and notify the tutorial window, release
        /// app resources (only if initialization finished), let the base class process closing,
        /// then detach every external hook and system event. Each hook field is set to null after
        /// Stop, so a repeated pass skips it.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {

            LogMetrics_AppStatus(Metrics.AppStatusState.Quit);
            // Sends a message to the tutorial window with zero parameters, so a running tutorial
            // is told the app is closing.
            NotifyTutorialWindow(16, IntPtr.Zero, IntPtr.Zero);
            //Called when the main window is about to close.

            //Free all the resources we are using.
            if (mInitialized)
            {
                // Skipped when initialization never completed, so a partly built window does not
                // release resources it never created.
                ResetAndCloseAllResources();
            }

            base.OnClosing(e);

            //Unhook external applicaiton internal procedure to avoid memory leak.
            if (IntPtr.Zero != _mouseHookID)
            {
                WinEventHook.UnhookWindowsHookEx(_mouseHookID);
                _mouseHookID = IntPtr.Zero;
            }

            if (wineventForegroundhook != null)
            {
                wineventForegroundhook.Stop();
                wineventForegroundhook = null;
            }

            if (wineventLocationhook != null)
            {
                wineventLocationhook.Stop();
                wineventLocationhook = null;
            }

            if (wineventScrollHook != null)
            {
                wineventScrollHook.Stop();
                wineventScrollHook = null;
            }

            if (wineventContentScrollHook != null)
            {
                wineventContentScrollHook.Stop();
                wineventContentScrollHook = null;
            }

            if (wineventMovehook != null)
            {

                wineventMovehook.Stop();
                wineventMovehook = null;
            }

            // SystemEvents are static, so handlers left attached would keep this window reachable
            // after it closes. Each one is detached only if it was created.
            if (displaySettingsChangedEventHandler != null)
            {
                SystemEvents.DisplaySettingsChanged -= displaySettingsChangedEventHandler;
            }

            if (suspendResumeEventHandler != null)
            {
                SystemEvents.PowerModeChanged -= suspendResumeEventHandler;
            }

            if (lockScreenEventHandler != null)
            {
                SystemEvents.SessionSwitch -= lockScreenEventHandler;
            }

            // Restores the system cursor and tears down touch injection, so the desktop is not
            // left with a changed cursor or injected input.
            if (MouseTouchHelper != null)
            {
                MouseTouchHelper.ResetSystemCursor();
                MouseTouchHelper.CleanupTouchInjection();
            }

            OSKHandler.getInstance().RevertOSKToInitialStatus();

            if (focusHandler != null)
            {
                focusHandler = null;
            }

            // Removes this window from the clipboard viewer chain by linking it to the next viewer
            // that was stored when it joined.
            Native.ChangeClipboardChain(m_hWnd, _clipboardViewerNext);

        }

        /// <summary>
        /// Flushes the log before shutting down so the last entries are written. If the stylus
        /// restart timer carries an int in its Tag, that value becomes the process exit code;
        /// otherwise the default exit code is used.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            DesktopLogger.Flush();
            if (wpfStylusRestartTimer != null && wpfStylusRestartTimer.Tag != null && wpfStylusRestartTimer.Tag is int)
            {
                Application.Current.Shutdown((int)wpfStylusRestartTimer.Tag);
                return;
            }
            Application.Current.Shutdown();
        }

        /// <summary>
        /// The earliest point where the HwndSource exists. WndProc is hooked here so native window
        /// messages reach the window from the start.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
            // The handle exists from here on (Show, in the constructor); the clipboard viewer and the
            // topmost calls of the constructor need it before Window_Loaded runs.
            m_hWnd = source.Handle;
            // A failed read of the debug setting is swallowed and leaves global hover off.
            bool globalHover = false;
            try
            {
                globalHover = SettingsManager.Instance.Get<bool>(SettingsKey.Debug_GlobalHover);
            }
            catch { }
            if (globalHover)
            {
                // Zero from the pen-event registration means it failed, so global hover stays
                // disabled. On success the in-range state starts as false until a hover event
                // arrives.
                if (0 == Native.RegisterForPenEventsNotification(source.Handle))
                {
                    m_globalHoverEnabled = false;
                }
                else
                {
                    m_globalHoverEnabled = true;
                    peneventlib_hover_inrange = false;
                }
            }
        }

        /// <summary>
        /// Prepares a reusable animation that drops opacity to 0 in 5 ms. With FillBehavior.Stop,
        /// the property goes back to its base value once the animation ends, so hiding is only
        /// momentary unless the caller changes the base value.
        /// </summary>
        private void InitializeCanvasHider()
        {
            OpacityPropertyPath
                = new PropertyPath(UIElement.OpacityProperty);

            opacityAnimation = new DoubleAnimation();
            opacityAnimation.To = 0;
            opacityAnimation.Duration = TimeSpan.FromMilliseconds(5);
            opacityAnimation.AutoReverse = false;
            opacityAnimation.FillBehavior = FillBehavior.Stop;
        }

        /// <summary>
        /// Reacts to one settings property at a time, matched by the SettingsKey name, except for
        /// WriteableIndicatorCondition, which is matched by a literal string. Other properties are
        /// ignored.
        /// </summary>
        private void WASettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            WASettings settings = WASettings.getInstance();
            if (e.PropertyName == SettingsKey.TouchMode.ToString())
            {
                TouchMode oldTouchMeode = m_touchMode;
                m_touchMode = WASettings.getInstance().TouchMode;

                // Touch reports are only switched while global hover is active. Leaving
                // FingersOnly unsubscribes and entering it subscribes. From FingersOnly to PenOnly
                // only the unsubscribe runs; from PenOnly to FingersOnly only the subscribe runs.
                if (m_globalHoverEnabled)
                {
                    if (oldTouchMeode == TouchMode.FingersOnly)
                        Native.SubscribeToTouchReports(false);
                    if (m_touchMode == TouchMode.FingersOnly)
                        Native.SubscribeToTouchReports(true);
                }

                if (ocrBubble != null)
                    ocrBubble.TouchMode = m_touchMode;
            }
            else if (e.PropertyName == SettingsKey.IndicatorOffTimerMs.ToString())
            {
                // The new hide delay applies to the indicator timer from its next interval onward.
                TimeSpan timeSpan = System.TimeSpan.FromMilliseconds(settings.TimeDelayHideIndicatorsAfterTapToShow);
                mIndicatorHideTimer.Interval = timeSpan;
            }
            else if (e.PropertyName == SettingsKey.LassoHoldSettings.ToString())
            {
                mCommandGestureDisambiguationMode = settings.CommandGestureDisambiguationMode;
            }
            else if (e.PropertyName == "WriteableIndicatorCondition")
            {
                mWriteableIndicatorCondition = settings.WriteableIndicatorCondition;
            }
        }

        /// <summary>
        /// The adjusted coordinates are assigned only when an adjust call changed them, which
        /// avoids needless moves. The layout is updated either way.
        /// </summary>
        private void MovePenMenuWindowIfOffscreen(double xCoordinate, double yCoordinate)
        {
            if (this.mPenMenuWindow != null)
            {
                double penMenuLeft = this.AdjustPenMenuLeftForApplicationWindow(xCoordinate);
                double penMenuTop = this.AdjustPenMenuTopForApplicationWindow(yCoordinate);

                if (penMenuLeft != xCoordinate || penMenuTop != yCoordinate)
                {
                    mPenMenuWindow.Left = penMenuLeft;
                    mPenMenuWindow.Top = penMenuTop;
                }

                mPenMenuWindow.UpdateLayout();
            }
        }

        /// <summary>
        /// Runs after a mouse or touch action. A key takes precedence, then text, then a pending
        /// edit bubble, and at most one of them is handled.
        /// </summary>
        private void MouseTouchHelper_ActionFinished(Keys key_to_insert, string text_to_insert)
        {
            if (Keys.None != key_to_insert)
            {//Insert to writeable area so that it won't overwrite clipboard
                // Outside Windows 8 the key is sent after a 60 ms pause on the UI thread. On
                // Windows 8 it goes through the overload with false.
                if (!VersionUtility.Instance.IsMachineSomeVersionOfWindows8())
                {
                    System.Threading.Thread.Sleep(60);
                    SendKeyInput.KeyPress(key_to_insert);
                }
                else
                {// Keyboard mis-input charactor
                    SendKeyInput.KeyPress(key_to_insert, false);
                }
            }
            else if (!string.IsNullOrEmpty(text_to_insert))
            {
                // Text is sent directly rather than pasted, and is logged as mouse insertion.
                sendText(text_to_insert, false, Metrics.InsertTextType.Mouse);
            }
            else if (isNeedToBuildEditBubble && null != _editBubble)
            {
                // The flag is cleared first so the bubble is built only once per request.
                isNeedToBuildEditBubble = false;
                _editBubble.Draw();
                _isEditBubbleVisible = true;

                if (ocrBubble != null)
                {
                    ocrBubble.Clear();
                    // The OCR bubble sits 5 px inside the edit bubble, at its top when oriented
                    // Above, otherwise against its bottom edge.
                    if (com.evritra.OCRPreviewControl.Orientation.Above == ocrBubble.Orientation)
                        ocrBubble.UpdatePosition(_editBubble.Left + 5, _editBubble.Top + 5);
                    else
                        ocrBubble.UpdatePosition(_editBubble.Left + 5, _editBubble.Top + _editBubble.Height - (ocrBubble.Height + 5));
                    ocrBubble.DrawBubbleOutlay();
                    UpdateOCRBubble();
                    // Adds 10 px for the two 5 px insets. If that is wider than the edit bubble,
                    // the edit bubble grows; otherwise the OCR bubble is centred. For example, a
                    // 300 px edit bubble with a 200 px OCR bubble gives 210 ≤ 300, so the OCR
                    // bubble's left is edit left + 50.
                    double ocrWidth = ocrBubble.Width + 10;
                    if (ocrWidth > _editBubble.Width)
                        _editBubble.Width = ocrWidth;
                    else
                        ocrBubble.Left = _editBubble.Left + (_editBubble.Width - ocrBubble.Width) / 2;
                }
                SIndicatorHidden("mouse touch action finished, Edit bubble is true");
            }
        }

        /// <summary>
        /// The treat of lock system.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Lock, disconnect and logoff are handled together: open flyouts close, the pen menu
            // hides unless onion skin is active, a visible settings window hides, and the stylus
            // restart timer stops.
            if (e.Reason == SessionSwitchReason.SessionLock ||
                e.Reason == SessionSwitchReason.ConsoleDisconnect ||
                e.Reason == SessionSwitchReason.RemoteDisconnect ||
                e.Reason == SessionSwitchReason.SessionLogoff)
            {
                if (mPenMenuWindow != null)
                {
                    mPenMenuWindow._penMenu.CloseAllFlyouts();
                    if (!isOnionSkinEnabled())
                    {
                        HidePenMenuWindow(false);
                    }
                }

                if (mSettingsWindow != null)
                {
                    if (mSettingsWindow.IsVisible)
                        mSettingsWindow.HideSettings(true);
                }

                TimerManager.StopTimer(wpfStylusRestartTimer);
            }
            else if (e.Reason == SessionSwitchReason.SessionUnlock ||
                     e.Reason == SessionSwitchReason.ConsoleConnect ||
                     e.Reason == SessionSwitchReason.RemoteConnect ||
                     e.Reason == SessionSwitchReason.SessionLogon)
            {
                TimerManager.RefreshTimer(wpfStylusRestartTimer);
                RebuildLayoutIfRectsHaveChanged(RebuildAction.UnlockWorkstation);
            }
        }

        /// <summary>
        /// Only a resume triggers a display refresh; other power modes are just logged. Exceptions
        /// are logged rather than thrown back into the SystemEvents callback.
        /// </summary>
        private void SystemEvents_SuspendResume(object sender, PowerModeChangedEventArgs e)
        {
            try
            {
                DesktopLogger.WriteLine("Power Mode Changed = " + e.Mode.ToString());
                if (PowerModes.Resume == e.Mode)
                {
                    DisplaySettings_Refresh();
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Power Mode Changed Exception", ex);
            }
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            DesktopLogger.WriteLine("Display Settings Changed");
            DisplaySettings_Refresh();
        }

        /// <summary>
        /// Display changes and resume both land here. The timer is created lazily once. After each
        /// start, its Tick stops it before refreshing the scaling factors from the current window
        /// rectangle, so each start leads to at most one refresh, 650 ms later.
        /// </summary>
        private void DisplaySettings_Refresh()
        {
            try
            {
                if (SystemEvents_DisplaySettingsTimer == null)
                {
                    SystemEvents_DisplaySettingsTimer = new DispatcherTimer();
                    SystemEvents_DisplaySettingsTimer.Tag = null;
                    SystemEvents_DisplaySettingsTimer.Interval = TimeSpan.FromMilliseconds(650);
                    SystemEvents_DisplaySettingsTimer.Tick += (sender2, e2) =>
                    {
                        try
                        {
                            TimerManager.StopTimer(SystemEvents_DisplaySettingsTimer);
                            ScalingHelper.getInstance().RefreshFactors(this.ApplicationWindowRectangle);
                        }
                        catch (Exception ex2)
                        {
                            DesktopLogger.WriteLine("Display Settings Changed Timer Exception", ex2);

                        }
                    };
                }

                TimerManager.RefreshTimer(SystemEvents_DisplaySettingsTimer);
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Display Settings Changed Exception", ex);
            }
        }

        /// <summary>
        /// The window's Left, Top, Width and Height, in WPF device-independent units, packed into
        /// one Rect for the scaling refresh.
        /// </summary>
        internal Rect ApplicationWindowRectangle
        {
            get
            {
                double left = this.Left;
                double top = this.Top;
                double width = this.Width;
                double height = this.Height;

                return new Rect(left, top, width, height);
            }
        }

        /// <summary>
        /// Reports OCROFF when no settings window exists; otherwise it uses the status the settings
        /// window holds.
        /// </summary>
        private Metrics.BubbleStatus BubbleStatus
        {
            get
            {
                Metrics.BubbleStatus status = Metrics.BubbleStatus.OCROFF;

                if (mSettingsWindow != null)
                    status = mSettingsWindow.OCRBubbleShownStatus;

                return status;
            }
        }

        /// <summary>
        /// Switches the application-wide style dictionary between pen and finger mode. Duplicate
        /// merged dictionaries (same Source) are removed first, and the loop runs over a copied
        /// list so that removing entries is allowed.
        /// </summary>
        public static void ChangeStyleForInputMode(TouchMode mode)
        {
            ResourceDictionary resourceDictionary = Application.Current.Resources;

            HashSet<Uri> HRD = new HashSet<Uri>();
            foreach (ResourceDictionary rd in resourceDictionary.MergedDictionaries.ToList())
            {
                if (HRD.Contains(rd.Source))
                    resourceDictionary.MergedDictionaries.Remove(rd);
                else
                    HRD.Add(rd.Source);
            }
            //only search first-level MergedDictionaries
            bool isContainsStyle = false;
            // Only top-level merged dictionaries are checked. A matching style dictionary has its
            // Source swapped in place. If neither pen nor finger style is present, the one for the
            // mode is added.
            foreach (ResourceDictionary source in resourceDictionary.MergedDictionaries)
            {
                if (source.Source.Equals(uriPenModeStyle) || source.Source.Equals(uriFingerModeStyle))
                {
                    isContainsStyle = true;
                    // Any mode other than PenOnly or FingersOnly leaves an existing style
                    // dictionary unchanged.
                    if (source.Source.Equals(uriFingerModeStyle) && mode == TouchMode.PenOnly)
                    {
                        source.Source = uriPenModeStyle;
                    }
                    else if (source.Source.Equals(uriPenModeStyle) && TouchMode.FingersOnly == mode)
                    {
                        source.Source = uriFingerModeStyle;
                    }
                }
            }
            if (!isContainsStyle)
            {
                resourceDictionary.MergedDictionaries.Add(new ResourceDictionary() { Source = mode == TouchMode.PenOnly ? uriPenModeStyle : uriFingerModeStyle });
            }
               

            //edit tray menu font
             if(TrayIcon!=null && TrayIcon.ContextMenuStrip != null)
             {
                // The tray font size comes from the TrayFontSize resource and is clamped to 8–18,
                // with NaN mapped to 10. A missing resource converts to 0 and ends up as 8; a
                // value of 20 becomes 18.
                float traySizindex = Convert.ToSingle(resourceDictionary["TrayFontSize"]);
                if(float.IsNaN(traySizindex))
                {
                    traySizindex = 10;
                }
                if(traySizindex<8)
                    traySizindex = 8;
                if (traySizindex > 18)
                    traySizindex = 18;
                TrayIcon.ContextMenuStrip.Font=new System.Drawing.Font(Resource.ResFontFamily,traySizindex);
                }
        }

        public bool IndicatorsVisible
        {
            get
            {
                return _indicatorsVisible;
            }
            set
            {
                _indicatorsVisible = value;
            }
        }

        /// <summary>
        /// Return all of ink strokes in page.
        /// </summary>
        public int NumberOfStrokesOnCanvas
        {
            // Counts only StrokeNode entries among all page nodes. It is 0 when there is no page
            // controller or the page is empty.
            get
            {
                int num = 0;
                if (m_pageController != null && !m_pageController.IsPageEmpty())
                {
                    List<Node> lstNode = m_pageController.GetAllNodes();
                    foreach (Node node in lstNode)
                    {
                        if (node is StrokeNode)
                        {
                            num++;
                        }
                    }
                }
                return num;
            }
        }

        //flag of tutorial's first run
        public bool TutorialFirstRun
        {
            get { return this.firstRunTutorial; }
        }

        //start tutorial when WRITEit start
        public void StartShowTutorial(bool ignoreApplicationFirstRun = false)
        {
             // Skipped on the app's own first run unless the caller overrides it. The tutorial
             // count lives in the FirstRun location.
             if (!firstRun || ignoreApplicationFirstRun)
            {
                int? tutorialFirstShow = SettingsManager.Instance.Get<int?>(SettingsKey.ShowTutorial, SettingsLocation.FirstRun);
                if (!tutorialFirstShow.HasValue)
                {
                    // When the FirstRun location has no count yet, the default count is copied
                    // there. A positive default also marks this as the tutorial's first run.
                    tutorialFirstShow = SettingsManager.Instance.Get<int?>(SettingsKey.ShowTutorial);
                    SettingsManager.Instance.Set(SettingsKey.ShowTutorial, tutorialFirstShow.Value, SettingsLocation.FirstRun);
                    if (tutorialFirstShow.HasValue && tutorialFirstShow.Value>0)
                        firstRunTutorial = true;
                }
                // A positive count ends onion skin, shows the tutorial, and stores the count minus
                // one. For example, a count of 1 shows the tutorial once and stores 0, and 0 shows
                // nothing later.
                if (tutorialFirstShow.HasValue && tutorialFirstShow > 0)
                {
                    OnionSkin_End();
                    ShowTutorial();
                    if (firstRunTutorial)
                        this.RaiseLowMemoryWarningIfNecessary();
                    tutorialFirstShow = tutorialFirstShow - 1;
                    SettingsManager.Instance.Set(SettingsKey.ShowTutorial, tutorialFirstShow.Value, SettingsLocation.FirstRun);
                }
            }
        }
        #region remind user where ink auto conversion is
        private void showAutoConvertTips()
        {
            // A StrokesAutoConvert value already stored in the FirstRun location ends this at
            // once, so the tip is skipped once the setting has been saved there.
            bool? enable = SettingsManager.Instance.Get<bool?>(SettingsKey.StrokesAutoConvert, SettingsLocation.FirstRun);
            if (enable != null)
            {
                return;
            }
            
            //0 not show tips
            //1 show tips
            int? allowShow = SettingsManager.Instance.Get<int?>(SettingsKey.ShowAutoConversionTip, SettingsLocation.FirstRun);
            // As with the tutorial, a missing FirstRun count is seeded from the default location.
            if (!allowShow.HasValue)
            {
                allowShow = SettingsManager.Instance.Get<int?>(SettingsKey.ShowAutoConversionTip);
                SettingsManager.Instance.Set(SettingsKey.ShowAutoConversionTip, allowShow.Value, SettingsLocation.FirstRun);
            }
            if (allowShow == null || allowShow <= 0)
            {
                return;
            }
            
            // The balloon shows only when the count is exactly 1. Any positive count is
            // decremented on each call, so a count of 2 shows nothing the first time, stores 1,
            // and shows the tip the next time.
            if (allowShow == 1)
            {
                // A 3000 ms info balloon. Its click and close handlers are attached here and
                // detached again in nIcon_Close.
                TrayIcon.ShowBalloonTip(3000, Constants.Application.Name, Resource.AutoConversionMention, ToolTipIcon.Info);
                TrayIcon.BalloonTipClicked += new EventHandler(nIcon_Click);
                TrayIcon.BalloonTipClosed += new EventHandler(nIcon_Close);
            }

           SettingsManager.Instance.Set(SettingsKey.ShowAutoConversionTip, (allowShow - 1).Value, SettingsLocation.FirstRun);

        }
        //close ink auto conversion remind tips
        private void nIcon_Close(object sender, EventArgs e)
        {
            // Removal works with new delegate instances because delegates compare equal by target
            // and method, so a later balloon does not call these handlers twice.
            TrayIcon.BalloonTipClicked -= new EventHandler(nIcon_Click);
            TrayIcon.BalloonTipClosed -= new EventHandler(nIcon_Close);
        }
        //show setting windows under click balloon tip
        private void nIcon_Click(object sender, EventArgs e)
        {
            // Clicking the balloon opens the settings window, where auto conversion can be
            // changed.
            ShowSettingWindows();
        }
        #endregion

        /// <summary>
        /// Disables the .NET TabletDevices as well as all WPF RTS feature.
        /// </summary>         
        public static void DisableWPFTabletSupport()
        {
            // Get a collection of the tablet devices for this window.  
            TabletDeviceCollection devices = Tablet.TabletDevices;

            // With no tablet devices there is nothing to remove. Otherwise it reads WPF's
            // non-public StylusLogic through reflection and continues only if that is present.
            if (devices.Count > 0)
            {
                // Get the Type of InputManager.
                Type inputManagerType = typeof(InputManager);

                // Call the StylusLogic method on the InputManager.Current instance.
                object stylusLogic = inputManagerType.InvokeMember("StylusLogic",
                    BindingFlags.NonPublic | BindingFlags.Instance |
                    BindingFlags.GetProperty, null,
                    InputManager.Current, null);

                if (stylusLogic != null)
                {
                    Type devicesType = devices.GetType();

                    //Loop until there are no more devices to remove.
                    int counterCallRemoveDevice = devices.Count;
                    // Each pass removes the device at index 0 through the collection's non-public
                    // HandleTabletRemoved. The expected count drops by one per pass, and any
                    // mismatch throws, which stops the loop instead of spinning.
                    while (devices.Count > 0)
                    {
                        devicesType.InvokeMember("HandleTabletRemoved",
                          BindingFlags.NonPublic | BindingFlags.Instance |
                          BindingFlags.InvokeMethod, null, devices,
                          new object[] { (uint)0 });

                        counterCallRemoveDevice--;

                        if (devices.Count != counterCallRemoveDevice)
                            throw new Win32Exception("Unable to remove real-time stylus support.");

                    }
                }
            }
        }

    }
}
