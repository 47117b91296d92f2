/*
 * Sets up a window that turns pen strokes into text and commands, and the companion windows that
 * surround it. InitializeTimer builds the dispatcher timers, and InitializeInk wires a stroke
 * builder into a page controller so strokes flow as ink, command gestures or erases. Recognized
 * commands are then handled at once or parked in mPendingCommandGesture behind
 * mCommandProcessingDelayTimer, which the gesture handler reads, so InitializeTimer must have run
 * before any gesture arrives. Window_Loaded loads settings, makes the window non-activating and
 * topmost through its hidden owner, and creates the OCR bubble. The settings, pen menu and
 * password notification windows are built here, and the pen menu switches between annotation and
 * text input layouts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;

using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.recognition_controller;
using com.evritra.rallazo.pil.gesture;
using com.evritra.utilities;
using Windows.UI.Input.Inking;
using Microsoft.Win32;
using System.Drawing.Imaging;
using System.Windows.Controls.Primitives;
using Windows.Foundation;
using Windows.UI.Popups;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using com.evritra.utilities.Extensions;
using System.Windows.Shapes;
using System.Linq.Expressions;
using com.evritra.utilities.Resources.Strings;
using System.Windows.Interop;
using com.evritra.utilities.writeit.metrics;
using System.ComponentModel;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;
using Point = System.Windows.Point;
using Binding = System.Windows.Data.Binding;
using Orientation = System.Windows.Controls.Orientation;
using Metrics = com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics;
using System.Windows.Automation;
using com.evritra.penmenu;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, PageUpdateObserver 
    {
        /// <summary>
        /// Creates each dispatcher timer and hooks it to its tick handler, but starts none of them
        /// here. Most intervals come from fields; the touch delay and command delay come from
        /// settings, each with its own fallback.
        /// </summary>
        private void InitializeTimer()
        {
            WASettings whiteboardSettings = WASettings.getInstance();

            // Initializing focuschangetimer
            focuschangeTimer = new System.Windows.Threading.DispatcherTimer();    
            focuschangeTimer.Tag = null;
            focuschangeTimer.Tick += new EventHandler(focuschangeTimer_Tick);
            // The five-argument TimeSpan is days, hours, minutes, seconds and milliseconds, so
            // every interval built this way is in milliseconds; a focuschangeTimeout of 300 gives
            // a 0.3 s tick.
            focuschangeTimer.Interval = new TimeSpan(0, 0, 0, 0, focuschangeTimeout);

            //Initializing callbackRebuildtimer
            callbackRebuildTimer = new System.Windows.Threading.DispatcherTimer();
            callbackRebuildTimer.Tick += new EventHandler(callbackRebuildTimer_Tick);
            callbackRebuildTimer.Interval = new TimeSpan(0, 0, 0, 0, callbackRebuildTimeout);

            //Initializing hide indicator timer
            hideIndicatorTimer = new System.Windows.Threading.DispatcherTimer();
            hideIndicatorTimer.Tick += new EventHandler(hideIndicatorTimer_Tick);
            hideIndicatorTimer.Interval = new TimeSpan(0, 0, 0, 0, hideIndicatorTimeout);

            // initializing timer for conversions.
            finalTextConvertTimer = new DispatcherTimer();
            finalTextConvertTimer.Tick += new EventHandler(textConvertTimer_Tick);
            // The conversion timer starts with the normal-pen timeout.
            finalTextConvertTimer.Interval = new TimeSpan(0, 0, 0, 0, mTextConvertTimeoutNormalPen);

            //Initializing penmenu timer
            penmenuTimer = new DispatcherTimer();
            penmenuTimer.Tick += new EventHandler(penmenuTick);
            penmenuTimer.Interval = new TimeSpan(0, 0, 0, 0, penmenuSpan);

            // Initializing mouse touch and timepan
            ts_mouse = new TimeSpan(0, 0, 0, 0, 5);

            int ts_initial_delay_ms;
            // If reading the touch delay throws for any reason, ts_touch_DEFAULT_delay_ms is used
            // instead, so ts_touch is always set.
            try
            {
                ts_initial_delay_ms = SettingsManager.Instance.Get<int>(SettingsKey.MouseTouchMillisecondDelay);
            }
            catch (Exception)
            {
                ts_initial_delay_ms = ts_touch_DEFAULT_delay_ms;
            }
            ts_touch = new TimeSpan(0, 0, 0, 0, ts_initial_delay_ms);
                
            // Initializing reshowUItimer
            reshowUITimer = new System.Windows.Threading.DispatcherTimer();
            reshowUITimer.Tag = null;
            reshowUITimer.Tick += new EventHandler(reshowUITimer_Tick);
            // reshowUITimer starts on the fixed 5 ms mouse span, while ts_touch is kept aside. The
            // timer is then handed to MouseTouchHelper.
            reshowUITimer.Interval = ts_mouse;

            // Initializing MouseTouchhelper object
            MouseTouchHelper.InitializeTimers(reshowUITimer);

            // Initialize Command Processing Delay timer
            TimeSpan commandProcessingDelay;
            // The setting is read as a double in milliseconds, so 250 holds each command for 250
            // ms. A failed read gives zero, and the gesture handler treats zero as "process
            // immediately".
            try
            {
                commandProcessingDelay = TimeSpan.FromMilliseconds(SettingsManager.Instance.Get<double>(SettingsKey.com_evritra_syncengine_ingestion_time_out));
            }
            catch (Exception)
            {
                commandProcessingDelay = TimeSpan.FromMilliseconds(0);
            }
            mCommandProcessingDelayTimer = new DispatcherTimer();
            mCommandProcessingDelayTimer.Interval = commandProcessingDelay;
            mCommandProcessingDelayTimer.Tick += new EventHandler(mCommandProcessingDelayTimer_Tick);

            // Initialize Indicator Hide Timer
            mIndicatorHideTimer = new DispatcherTimer();
            // The indicator hide timer ticks after hoverSpan milliseconds.
            TimeSpan hideIndicatorInterval = new TimeSpan(0, 0, 0, 0, hoverSpan);
            mIndicatorHideTimer.Interval = hideIndicatorInterval;
            mIndicatorHideTimer.Tick += new EventHandler(mIndicatorHideTimer_Tick);
        }

        /// <summary>
        /// Copies gesture thresholds into the shared ink settings, builds the stroke builder and
        /// page controller, and routes their events into recognition handlers. The whole body sits
        /// in one try, so an exception is logged and every step after the failing one is skipped.
        /// </summary>
        private void InitializeInk()
        {
            try
            {
                // Handle ink strokes collected from widget            
                com.evritra.rallazo.pil.model.Settings inkSettings = com.evritra.rallazo.pil.model.Settings.GetInstance();
                WASettings waSettings = WASettings.getInstance();
                SettingsManager settingsManager = SettingsManager.Instance;

                // Set Ink Language
                SetInkAndOCRLanguage();

                // Set the manipulation modes
                IgnorePenBarrelButton = false;
                // The barrel button flag starts false, and a failed settings read leaves it false.
                try
                {
                    IgnorePenBarrelButton = settingsManager.Get<bool>(SettingsKey.IgnorePenBarrelButton);
                }
                catch { }

                #region SetColor and Size

                // load Settings
                inkSettings.StrokeHoldDistanceSquaredThreshold = waSettings.StrokeHoldDistanceSquaredThreshold;
                // The hold, tap, multi-tap and backspace settings are copied before the builder
                // and controller below are created.
                inkSettings.StrokeHoldStrokeLengthSquaredMinimum = waSettings.StrokeHoldStrokeLengthSquaredMinimum;
                inkSettings.StrokeHoldTimerThresholdMilliseconds = waSettings.StrokeHoldTimerInterval;
                inkSettings.HoldTimerThresholdMilliseconds = waSettings.HoldTimerInterval;
                inkSettings.TapTimerThresholdMilliseconds = waSettings.TapTimerInterval;
                inkSettings.MultiTapMovementThreshold = waSettings.MultiTapMovementThreshold;
                inkSettings.MultiTapTimerThresholdMilliseconds = waSettings.MultiTapTimerInterval;
                inkSettings.BackspaceGestureEnabled = waSettings.BackspaceGestureEnabled;

                #endregion SetColor and Size

                #region Ink Initialization

                // The builder raises stroke events, and the controller consumes them and raises
                // recognition events back to this window.
                m_strokeBuilder = new StrokeBuilder();
                m_pageController = new PageController();

                //Set the model and subscribe to event
                com.evritra.rallazo.pil.model.Page page = null;

                // Currently one page per instance.               
                page = new com.evritra.rallazo.pil.model.Page(new WASingleParaLayout());                                                        
                // Each instance gets one page with a single-paragraph layout. The page is set
                // before this window registers as its observer.
                m_pageController.SetPage(page);
                // The context captured on the calling thread is handed over with the observer, so
                // page updates can be delivered on that context.
                m_pageController.RegisterObserver(this, System.Threading.SynchronizationContext.Current);

                //// Subscribe to inking event from strokebuilder collection
                m_strokeBuilder.CommandStrokeCollected += new StrokeCollectedDelegate(m_pageController.AddStrokeNodeAsGesture);

                // The disambiguation mode is stored here but not read again in this method.
                mCommandGestureDisambiguationMode = WASettings.getInstance().CommandGestureDisambiguationMode;

                // Erase start and erase end go to the controller's erase handlers. Ordinary ink
                // strokes go to AddStrokeNode, and command strokes go to AddStrokeNodeAsGesture.
                m_strokeBuilder.OnErase += new StrokeCollectedDelegate(m_pageController.OnErase);

                m_strokeBuilder.EndErase +=new StrokeCollectedDelegate(m_pageController.EndErase);

                m_strokeBuilder.InkStrokeCollected += new StrokeCollectedDelegate(m_pageController.AddStrokeNode);
                // Each recognized command is logged, may be dropped, may be previewed in the
                // bubble, and is then either deferred or handled at once.
                m_pageController.OnNewCommandRecognized += new InkGestureDetectedDelegate((gesturePacket) =>
                {
                    DesktopLogger.WriteLine("OnNewCommandRecognized:");
                    DesktopLogger.WriteLine("\tgesture type is " + gesturePacket.GestureType);
                    DesktopLogger.WriteLine("\tgesture is over ink? " + gesturePacket.OverInk);
                    DesktopLogger.WriteLine("\tgesture has duplicate ink strokes? " + gesturePacket.DuplicateInkStrokes);
                    DesktopLogger.WriteLine("\tdelay timer timeout is " + mCommandProcessingDelayTimer.Interval.TotalMilliseconds + " ms");
                    // Any positive interval means deferral; the zero fallback from InitializeTimer
                    // makes every command run immediately.
                    bool hasCommandDelay = mCommandProcessingDelayTimer.Interval.TotalMilliseconds > 0;

                    // suppress certain gestures with duplicate strokes in both command and text recognition:
                    if (gesturePacket.GestureType == GestureType.Delete && gesturePacket.DuplicateInkStrokes)
                    {
                        // Returning here skips both the preview and the command path, so a Delete
                        // gesture whose strokes also count as ink never acts.
                        return;
                    }

                    // The gesture preview is shown only while the page holds no text ink, a bubble
                    // exists and the eraser is off. It shows while the stroke is still held (the
                    // hold sends the gesture), and never while the onion skin is on.
                    if (m_pageController.IsPageEmpty() && ocrBubble != null && !m_inkCanvas.EraserMode)
                    {
                        // Unlisted gesture types fall back to their enum name, which is never
                        // empty, so this check only drops an empty resource string.
                        string displayName = GetDisplayNameForGestureType(gesturePacket.GestureType);
                        if (!string.IsNullOrEmpty(displayName))
                        {
                            try
                            {
                                // A failure inside the bubble is logged and swallowed, so the
                                // command still reaches the delay or immediate path below.
                                if (StrokeHoldState.Held == mStrokeHoldState && !isOnionSkinEnabled())
                                {
                                    ocrBubble.UpdateGesture(gesturePacket, displayName, enableOCRPreview);
                                }
                            }
                            catch (Exception ex)
                            {
                                DesktopLogger.WriteLine("UpdateGesture Exception ", ex);
                            }
                        }
                    }

                    // handling of command events is delayed by a configured duration, or processed immediately
                    if (hasCommandDelay)
                    {
                        // There is a single pending slot, so a second command arriving before the
                        // tick replaces the first. The canvas is told at once that these strokes
                        // are a command, while the action itself waits for the timer.
                        TimerManager.RefreshTimer(mCommandProcessingDelayTimer);
                        mPendingCommandGesture = gesturePacket;
                        m_inkCanvas.NotifyStrokesAreInterpretedAsCommand(gesturePacket.StrokeCollection, gesturePacket.GestureType);
                    }
                    else
                    {
                        // if delay is zero, then immediately process the command
                        m_pageController_OnNewCommandRecognized(gesturePacket);
                    }
                });
                // Text results go to their own handler, separate from commands.
                m_pageController.OnNewTextRecognized += new TextRecognizedDelegate(m_pageController_OnNewTextRecognized);
                // When a page recognition command finishes, the text is inserted as a manual
                // insertion first, and only then is the in-progress flag cleared and drawing mode
                // reset.
                m_pageController.OnRecognitionPageCmdFinished += new RecognitionPageCmdFinished(() =>
                {
                    ocrBubble_TextCommand(Metrics.InsertTextType.Manual);
                    m_isDrawing_recognitionInProgress = false;
                    ResetDrawingMode();
                });

                // Initialize a list of userControls, which will hold the indicators
                _writeableCanvasIndicators = new List<WriteableIndicator>();

                // initialize WriteableIndicator condition
                mWriteableIndicatorCondition = WASettings.getInstance().WriteableIndicatorCondition;

                #endregion Ink Initialization

                // Get handle for the active window
                foregroundWindowPtr = Native.GetForegroundWindow();
            }
            catch (Exception ex)
            {
                // Logging is the only recovery, and the fields assigned after the failing step
                // keep their earlier values.
                DesktopLogger.WriteLine("Caught Unhandled exception from InitializeInk: ", ex);
            }
        }

        /// <summary>
        /// Besides loading the recognizer list and OCR language, this sets the current pen and the
        /// command pen from settings. OnReloadSettings calls it again, so a settings change
        /// re-applies pen colour and height.
        /// </summary>
        private void SetInkAndOCRLanguage()
        {
            com.evritra.rallazo.pil.model.Settings inkSettings = com.evritra.rallazo.pil.model.Settings.GetInstance();
            WASettings waSettings = WASettings.getInstance();
            SettingsManager settingsManager = SettingsManager.Instance;


            // Set Ink Language
            Windows.UI.Input.Inking.InkManager _iManager = new Windows.UI.Input.Inking.InkManager();
            // The recognizer list is taken from a new InkManager on each call.
            m_inkRecognizerList = _iManager.GetRecognizers();
            InitWASettings.SetOCRLanguage();

            // Set the color of the pen
            string colorInString;
            // A failed read falls back to opaque black, and GetColorFromHex also returns black for
            // text it cannot parse.
            try
            {
                colorInString = settingsManager.Get<string>(SettingsKey.writeIt_defaultPenColor);
            }
            catch
            {
                colorInString = "#FF000000"; // Default is BLACK
            }

            Windows.UI.Color penColor = GetColorFromHex(colorInString);
            // The height has no fallback, so a failed read throws to the caller. InitializeInk
            // catches it, while OnReloadSettings passes it on.
            double height = settingsManager.Get<double>(SettingsKey.writeIt_defaultPenHeight);
            inkSettings.SetCurrentPen(penColor , height,"Default");
            // The command pen colour goes through GetColor with no fallback and reuses the text
            // pen's height.
            Windows.UI.Color commandPenColor = GetColor(settingsManager.Get<string>(SettingsKey.writeIt_defaultCommandPenColor));
            inkSettings.CommandPen = new com.evritra.rallazo.pil.model.Pen(commandPenColor, height, "Default");    
        }

        /// <summary>
        /// Subscribes to setting changes and reloads, then applies the input style. Each call adds
        /// the handlers again, and Window_Loaded calls it once.
        /// </summary>
        private void LoadSettings()
        {
            WASettings waSettings = WASettings.getInstance();
            
            waSettings.PropertyChanged += WASettings_PropertyChanged;
            SettingsManager.Instance.ReloadSettings += OnReloadSettings;

            m_touchMode = waSettings.TouchMode;

            LoadSettingInternal();

            // Touch reports are subscribed only when global hover is on, with false for Mouse and
            // true for Touch; any other mode subscribes to nothing.
            if (m_globalHoverEnabled)
            {
                if (m_touchMode == TouchMode.Mouse)
                {
                    //Subscribe to WISP, such as Hover.
                    Native.SubscribeToTouchReports(false);
                }
                else if (m_touchMode == TouchMode.Touch)
                {
                    //Subscribe to PenAndTouch Service, such as Hover.
                    Native.SubscribeToTouchReports(true);
                }
            }
            ChangeStyleForInputMode(m_touchMode);

        }

        /// <summary>
        /// Runs on a settings reload and on a change from the settings window. It reloads the
        /// values, pushes two of them to the bubble and re-applies the pens.
        /// </summary>
        private void OnReloadSettings()
        {
            LoadSettingInternal();
            if (ocrBubble != null)
            {
                // Update newly changed setting in OCR Bubble.
                ocrBubble.MaxWordsViewedInPreview = maxWordsViewedInPreview;
                // The match is exact and case-sensitive, so "Above" or any other value leaves the
                // bubble not on top.
                ocrBubble.ShouldBeOnTop = (ocrPreviewOpenMode == "above") ? true : false;
            }

            // Update Pen Height and color when settings changed.
            SetInkAndOCRLanguage();

            if (isOnionSkinEnabled())
            {
                // This runs after the reload, so while onion skin is on, auto-conversion stays off
                // whatever the reload set.
                enableStrokeAutoConversion = false;
            }
        }

        /// <summary>
        /// Maps a gesture to its localized preview label. Caret and CaretBackwards share a label,
        /// as do Line and ZigZag. Any unlisted type shows its enum name.
        /// </summary>
        private string GetDisplayNameForGestureType(GestureType gestureType)
        {
            string operationDisplayText = string.Empty;
            switch (gestureType)
            {
                case GestureType.Clear:
                    operationDisplayText = Resource.OCRPreview_Gesture_EraseAll;
                    break;
                case GestureType.Caret:
                case GestureType.CaretBackwards:
                    operationDisplayText = Resource.OCRPreview_Gesture_InsertText;
                    break;
                case GestureType.Circle:
                    operationDisplayText = Resource.OCRPreview_Gesture_SelectText;
                    break;
                case GestureType.Line:
                case GestureType.ZigZag:
                    operationDisplayText = Resource.OCRPreview_Gesture_Strikethrough;
                    break;
                case GestureType.Space:
                    operationDisplayText = Resource.OCRPreview_Gesture_InsertSpace;
                    break;
                case GestureType.Return:
                    operationDisplayText = Resource.OCRPreview_Gesture_Return;
                    break;
                case GestureType.Delete:
                    operationDisplayText = Resource.OCRPreview_Gesture_Delete;
                    break;
                case GestureType.Tab:
                    operationDisplayText = Resource.OCRPreview_Gesture_Tab;
                    break;
                default:
                    operationDisplayText = gestureType.ToString();
                    break;
            }
            return operationDisplayText;
        }
        
        /// <summary>
        /// Parses with the WPF colour converter, which accepts named colours and hex forms. Unlike
        /// GetColorFromHex, it has no fallback, so bad input throws.
        /// </summary>
        private Windows.UI.Color GetColor(string color)
        {
            System.Windows.Media.Color winColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color);
            Windows.UI.Color penColor = Windows.UI.Color.FromArgb(winColor.A, winColor.R, winColor.G, winColor.B);
            return penColor;
        }

        /// <summary>
        /// Parses with ColorTranslator.FromHtml; "#FF0000" gives A 255, R 255, G 0, B 0. Each
        /// channel is already 0 to 255, so the Int16 and byte casts keep its value. Any parse
        /// failure returns black.
        /// </summary>
        private Windows.UI.Color GetColorFromHex(string colorHex)
        {
            // Default color is BLACK.
            Windows.UI.Color penColor = Windows.UI.Colors.Black;

            try
            {
                System.Drawing.Color sysColor = ColorTranslator.FromHtml(colorHex);
                byte A = (byte)Convert.ToInt16(sysColor.A);
                byte R = (byte)Convert.ToInt16(sysColor.R);
                byte G = (byte)Convert.ToInt16(sysColor.G);
                byte B = (byte)Convert.ToInt16(sysColor.B);
                penColor = Windows.UI.Color.FromArgb(A, R, G, B);
            }
            catch
            {
                penColor = Windows.UI.Colors.Black;
            }
            return penColor;
        }


        /// <summary>
        /// Changes the z-order of the hidden owner window rather than this one. The owner handle is
        /// cached after the first non-zero lookup; a zero result does nothing and is looked up
        /// again on the next call. SWP_NOMOVE and SWP_NOSIZE make X, Y, cx and cy ignored, and
        /// m_hWnd must already be set.
        /// </summary>
        private void SetOwningWindowTopmost(IntPtr hWndInsertAfter, int X = 0, int Y = 0, int cx = 0, int cy = 0)
        {
            if (IntPtr.Zero == hWndHiddenOwner)
            {
                hWndHiddenOwner = Native.GetWindow(m_hWnd, Native.GetWindowCmd.GW_OWNER);
            }
            if (IntPtr.Zero != hWndHiddenOwner)
            {
                Native.SetWindowPos(hWndHiddenOwner, hWndInsertAfter, X, Y, cx, cy,
                    Native.SetWindowPosFlags.SWP_NOSIZE | Native.SetWindowPosFlags.SWP_NOMOVE | Native.SetWindowPosFlags.SWP_NOACTIVATE);
            }
        }

        /// <summary>
        /// The handle must be stored in m_hWnd before SetOwningWindowTopmost, because the owner
        /// lookup uses it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadSettings();

            ScalingHelper.getInstance().RefreshFactors(this.ApplicationWindowRectangle);

            WindowInteropHelper interopHelperObj = new WindowInteropHelper(this);
            m_hWnd = interopHelperObj.Handle;

            int extendStyle = Native.GetWindowLong(interopHelperObj.Handle, Native.GWL_EXSTYLE);
            // OR-ing in WS_EX_NOACTIVATE keeps the other extended styles. Clicking the window then
            // does not activate it, so focus stays with the foreground application.
            extendStyle |= Native.WS_EX_NOACTIVATE;          //modify extend style
            Native.SetWindowLong(interopHelperObj.Handle, Native.GWL_EXSTYLE, extendStyle);
            Native.SetWindowLong(interopHelperObj.Handle, -21, 1);

            SetOwningWindowTopmost(HWND_TOPMOST); // Set top-most for window

            InitOCRBubble();
        }

        /// <summary>
        /// Creates the save notification. Clicking its save location link ends onion skin, if onion
        /// skin is active.
        /// </summary>
        private void CreateSaveLocationNotificationWindow()
        {
            mSaveNotificationWindow = new SaveNotificationWindow();
            mSaveNotificationWindow.SaveLocationClick += ClickedOnSaveLocationLink;
        }

        private void ClickedOnSaveLocationLink(object sender, RoutedEventArgs e)
        {
            if (isOnionSkinEnabled())
            {
                OnionSkin_End();
            }
        }

        /// <summary>
        /// Each call builds a new settings window in mSettingsWindow and wires all its handlers
        /// again. Pointer enter and leave reuse the bubble's handlers. SettingsRestored depends on
        /// this to rebuild the window.
        /// </summary>
        private async void CreateNewSettingsWindow()
        {
            bool isOwnerWindowDifferent = true;

            mSettingsWindow = new SettingsWindowMenu();
            mSettingsWindow.PointerEnter += ocrBubble_PointerEnter;
            mSettingsWindow.PointerLeave += ocrBubble_PointerLeave;

            mSettingsWindow.OnSettingsChanged += OnReloadSettings;
            mSettingsWindow.Deactivated += SettingsDeactivated;
            mSettingsWindow.TutorialLanuch += SettingsTutorialLanuch;
            mSettingsWindow.OnSettingsLostFocus += SettingsWindowLostFocus;

            mSettingsWindow.SaveLocationClicked += SaveLocation_OnionSkin_Click;
            mSettingsWindow.RestoredDefaultSettings += SettingsRestored;
            mSettingsWindow.Owner = Window.GetWindow(this);
            // The save location is read once when the window is created, and SettingsRestored
            // reads it again after a restore.
            mSettingsWindow.CurrentSaveLocation = OnionSkinWindow.GetSaveLocationFromSettings();

            // Hide
            if (mSettingsWindow.IsVisible)
                mSettingsWindow.HideSettings(false);
        }

        /// <summary>
        /// After defaults are restored, this refreshes the pen menu skin, notes the settings window
        /// position, hides it and rebuilds it. The new window reopens at the same place, so one at
        /// left 300 and top 120 comes back there, topmost and with the old owner.
        /// </summary>
        private void SettingsRestored(object sender, RoutedEventArgs e)
        {
            if (mPenMenuWindow != null)
            {
                mPenMenuWindow.UpdateSkinAfterRestoreSettings();
            }

            mSettingsWindow.CurrentSaveLocation = OnionSkinWindow.GetSaveLocationFromSettings();
            double left = mSettingsWindow.Left;
            double top = mSettingsWindow.Top;
            if (mSettingsWindow.IsVisible)
                mSettingsWindow.HideSettings(false);

            var owner = mSettingsWindow.Owner;
            Window bindingOwner = null;
            try
            {
                bindingOwner = owner;
            }
            catch
            {
                bindingOwner = this.writeanywhere;
            }
            CreateNewSettingsWindow();
            mSettingsWindow.ShowSettings(true);
            mSettingsWindow.Left = left;
            mSettingsWindow.Top = top;
            mSettingsWindow.Topmost = true;
            mSettingsWindow.Owner = bindingOwner;
            ChangeStyleForInputMode(TouchMode.Touch);
        }

        /// <summary>
        /// Hides the settings window on focus loss only while onion skin is off and the window is
        /// visible.
        /// </summary>
        private void SettingsWindowLostFocus()
        {
            if (!isOnionSkinEnabled() && mSettingsWindow.IsVisible == true)
            {
                mSettingsWindow.HideSettings(true);
            }
        }

        /// <summary>
        /// The local opt-out is checked first. If it is false, the global value is read, and a
        /// global true is copied into local, so an unset local with a global true stores local true
        /// and shows no menu. An exception leaves the menu enabled.
        /// </summary>
        private void CreateNewPenMenuWindow()
        {            
            bool _optoutPenMenu = false;
            try
            {
                SettingsManager.Instance.TryGet<bool>(SettingsKey.com_evritra_writeHub_app_settings_optOutPenMenu, out _optoutPenMenu, SettingsLocation.Local);
                if (!_optoutPenMenu)
                {
                    SettingsManager.Instance.TryGet<bool>(SettingsKey.com_evritra_writeHub_app_settings_optOutPenMenu, out _optoutPenMenu, SettingsLocation.Global);
                    if (_optoutPenMenu)
                    {
                        SettingsManager.Instance.Set<bool>(SettingsKey.com_evritra_writeHub_app_settings_optOutPenMenu, _optoutPenMenu, SettingsLocation.Local);
                    }
                }
            }
            catch
            {
                _optoutPenMenu = false;
            }

            if (!_optoutPenMenu)
            {
                mPenMenuWindow = new PenMenuWindow();

                // Subscribe to PenMenu events
                mPenMenuWindow.SettingsItemClick += penmenu_SettingsItemClick;
                mPenMenuWindow.EraserItemClick += penmenu_EraserItemClick;
                mPenMenuWindow.InkingToolClick += penmenu_InkingToolClick;
                mPenMenuWindow.TextEditorToolClick += penmenu_TextEditorToolClick;
                mPenMenuWindow.InkChange += penmenu_InkChange;
                mPenMenuWindow.Paste += mPenMenuWindow_Paste;
                mPenMenuWindow.Cut += mPenMenuWindow_Cut;
                mPenMenuWindow.Copy += mPenMenuWindow_Copy;
                mPenMenuWindow.OpacityChanged += Opacity_OnionSkin_Changed;

                mPenMenuWindow.Owner = Window.GetWindow(this);
                
                mPenMenuWindow.DisableEraser(PenMenu.CLEAR_ACTION.CLEAR_PAGE);
                mPenMenuWindow.Trash_OnPenMenu_Clicked += TrashOnPenMenu_Clicked;
                mPenMenuWindow.PenMenuNonFlyoutClick += CloseFlyoutsOnNonFlyoutClick;
                mPenMenuWindow.PenMenuClosing += PenMenuClosing;
                mPenMenuWindow.PenMenuHideOnClosedClick += PenMenuHideOnCloseClick;
                mPenMenuWindow.PenMenuFinishMove += PenMenuMoved;

                // Hide PenMenu
                mPenMenuWindow.Hide(false);
            }
            // Annotation mode is applied either way, and it does nothing when mPenMenuWindow is
            // null.
            ChangePenMenuToAnnotationMode();
        }

        /// <summary>
        /// Annotation layout hides the editor and settings panels, shows opacity, sets the height
        /// to 650 and hides the close button. It then re-applies the pen and highlight colours from
        /// settings.
        /// </summary>
        private void ChangePenMenuToAnnotationMode()
        {
            if (mPenMenuWindow != null)
            {
                // Set to Annotation Mode setting (no text editor tools)
                mPenMenuWindow._penMenu.EditorPanel.Visibility = Visibility.Collapsed;
                mPenMenuWindow._penMenu.SettingsPanel.Visibility = Visibility.Collapsed;
                mPenMenuWindow._penMenu.OpacityPanel.Visibility = Visibility.Visible;

                mPenMenuWindow._penMenu.Height = 650;

                // Update pen and highlight color when annotation tool changed. 
                Button closeButton = mPenMenuWindow._penMenu.GetCloseButton();
                if (closeButton != null)
                {
                    closeButton.Visibility = Visibility.Collapsed;
                }

                string colorInString = GetPenStrokeColorFromSettings();
                string highlightColor = GetHighlightColorFromSettings();
                mPenMenuWindow._penMenu.SetDrawingInkColorByHex(colorInString, this, null);
                mPenMenuWindow._penMenu.SetHighlighterColorByHex(highlightColor, this, null);
            }
        }

        /// <summary>
        /// Text input layout shows the editor and settings panels, hides opacity and shows the
        /// close button again. Unlike annotation mode, it leaves the colours unchanged.
        /// </summary>
        private void ChangePenMenuToTextInputMode()
        {
            if (mPenMenuWindow != null)
            {
                // Set to Text Input Mode setting
                mPenMenuWindow._penMenu.EditorPanel.Visibility = Visibility.Visible;
                mPenMenuWindow._penMenu.SettingsPanel.Visibility = Visibility.Visible;
                mPenMenuWindow._penMenu.OpacityPanel.Visibility = Visibility.Collapsed;

                mPenMenuWindow._penMenu.Height = 452; // 402 + 50 (Highlight panel)

                Button closeButton = mPenMenuWindow._penMenu.GetCloseButton();
                if (closeButton != null)
                {
                    closeButton.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// The position is saved each time the pen menu finishes a move.
        /// </summary>
        private void PenMenuMoved(object sender, EventArgs e)
        {
            SavePenMenuLocation();
        }

        /// <summary>
        /// Flyouts are closed and the position is saved before the menu is hidden. The click is
        /// logged only when metrics are enabled.
        /// </summary>
        private void PenMenuHideOnCloseClick(object sender, RoutedEventArgs e)
        {
            if (mPenMenuWindow != null)
            {
                mPenMenuWindow._penMenu.CloseAllFlyouts();
                SavePenMenuLocation();
                HidePenMenuWindow(true);
                
                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogObjectClick(Metrics.ObjectName.WriteHub_PenMenu.ToString(), deviceMode);
                }
            }
        }

        /// <summary>
        /// Stores the position in local settings. It reads mPenMenuWindow without a null check, so
        /// callers must have a menu.
        /// </summary>
        private void SavePenMenuLocation()
        {
            double left = mPenMenuWindow.Left;
            double top = mPenMenuWindow.Top;

            SettingsManager.Instance.Set<double>(SettingsKey.com_evritra_writeHub_app_settings_penMenu_left, left, SettingsLocation.Local);
            SettingsManager.Instance.Set<double>(SettingsKey.com_evritra_writeHub_app_settings_penMenu_top, top, SettingsLocation.Local);
        }

        /// <summary>
        /// Only closes flyouts; the close itself is not cancelled.
        /// </summary>
        private void PenMenuClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (mPenMenuWindow != null)
            {
                mPenMenuWindow._penMenu.CloseAllFlyouts();
            }
        }
        private void CloseFlyoutsOnNonFlyoutClick(object sender, RoutedEventArgs e)
        {
            if (mPenMenuWindow != null)
            {
                mPenMenuWindow._penMenu.CloseAllFlyouts();
            }
        }

        /// <summary>
        /// Turning eraser mode off also lets the gesture preview show again, because the command
        /// handler checks EraserMode.
        /// </summary>
        private void OnionSkinPenMenu_InkingToolClick(object sender, RoutedEventArgs e)
        {
            if (m_inkCanvas != null)
            {
                m_inkCanvas.EraserMode = false;
            }
        }


        /// <summary>
        /// A null canvas is ignored.
        /// </summary>
        private void OnionSkinPenMenu_EraserItemClick(object sender, RoutedEventArgs e)
        {
            if (m_inkCanvas != null)
            {
                m_inkCanvas.EraserMode = true;
            }
        }
        /// <summary>
        /// Uses the same local-then-global opt-out copy as the pen menu. Here, though, the global
        /// value is read only when the local TryGet returns false, not when the local value is
        /// false. The result is kept in _optOutPasswordNotification, and when not opted out the
        /// window is created and hidden at once.
        /// </summary>
        private void CreateNewPasswordWarningNotificationWindow()
        {
            try
            {
                if (!SettingsManager.Instance.TryGet<bool>(SettingsKey.PasswordNotification_opt_out, out _optOutPasswordNotification, SettingsLocation.Local))
                {
                    SettingsManager.Instance.TryGet<bool>(SettingsKey.PasswordNotification_opt_out, out _optOutPasswordNotification, SettingsLocation.Global);
                    if (_optOutPasswordNotification)
                    {
                        SettingsManager.Instance.Set<bool>(SettingsKey.PasswordNotification_opt_out, _optOutPasswordNotification, SettingsLocation.Local);
                    }
                }
            }
            catch
            {
                _optOutPasswordNotification = false;
            }
            if (!_optOutPasswordNotification)
            {
                mPasswordNotificationWindow = new PasswordNotificationWindow();
                mPasswordNotificationWindow.PasswordOptOutClick += mPasswordNotificationWindow_PasswordOptOutClick;
                HidePasswordFieldNotification();
            }
        }

        /// <summary>
        /// Stores the window's opt-out state locally, so the next creation reads it from local
        /// settings first. The window itself is not closed here.
        /// </summary>
        private void mPasswordNotificationWindow_PasswordOptOutClick(object sender, RoutedEventArgs e)
        {
            _optOutPasswordNotification = mPasswordNotificationWindow.IsOptedOut;
            SettingsManager.Instance.Set<bool>(SettingsKey.PasswordNotification_opt_out, _optOutPasswordNotification, SettingsLocation.Local);
        }

    }
}
