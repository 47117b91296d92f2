using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using com.evritra.OCRPreviewControl;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.utilities;
using com.evritra.writeanywhere.Core;
using Windows.Devices.Input;
using Windows.UI.Input;
using static com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Members of MainWindow that its other pieces use and none of them declares: the elements
    /// InitializeComponent builds, and the resets and shutdown of the
    /// window's state.
    /// </summary>
    public partial class MainWindow : Window, PageUpdateObserver
    {
        /// <summary>This window, as InitializeComponent names it.</summary>
        private MainWindow writeanywhere;
        private Canvas CanvasHolder;
        private Canvas CanvasHolderInjectClick;
        private RectangleGeometry CanvasHolderClickMain;
        private RectangleGeometry CanvasHolderClickHole;

        private bool isMainWindowActivated;
        /// <summary>
        /// The preview bubble follows the page's ink: set when ink is added, cleared when the bubble
        /// is reset (dismissed, trashed, converted). It stays set while the preview is switched off
        /// (notes mode), so NodeUpdated keeps the ink then.
        /// </summary>
        private bool _isOCRBubbleVisible;

        /// <summary>
        /// Where a point of the ink canvas is on the screen, in pixels (for the clicks that
        /// ActionControlHelper sends to the program below).
        /// </summary>
        internal Point CanvasPointToScreen(double x, double y)
        {
            UIElement reference = (m_inkCanvas != null) ? (UIElement)m_inkCanvas : this;
            return reference.PointToScreen(new Point(x, y));
        }

        /// <summary>
        /// Makes the overlay visible again after ActionControlHelper made it see-through.
        /// </summary>
        private void ShowCanvas()
        {
            this.Opacity = 1;
        }

        private bool IsAboutWindowShown()
        {
            return (mAboutWindow != null) && mAboutWindow.IsVisible;
        }

        private bool IsSettingsWindowShown()
        {
            return (mSettingsWindow != null) && mSettingsWindow.IsSettingsWindowShown;
        }

        /// <summary>
        /// Closes the on-screen keyboard and stops its service, whatever state they are in.
        /// </summary>
        private void StopAndCloseOSKInAnyCase()
        {
            Native.CloseOSK();
            OSKHandler.getInstance().DisableOSKIfRunning();
        }

        /// <summary>
        /// A second after the start, and after the session is unlocked (SystemEvents_SessionSwitch
        /// refreshes the timer), the ink stroke builder is probed again as in the constructor; when
        /// it fails the window closes with exit code 253, which App.OnExit turns into a restart.
        /// </summary>
        private void wpfStylusRestartTimer_Tick(object sender, EventArgs e)
        {
            TimerManager.StopTimer(wpfStylusRestartTimer);
            try
            {
                new Windows.UI.Input.Inking.InkStrokeBuilder().CreateStroke(new System.Collections.Generic.List<Windows.Foundation.Point>()
                    { new Windows.Foundation.Point(50, 50), new Windows.Foundation.Point(60, 60) });
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("CreateStroke Exception - RESTART WRITEit NOW", ex);
                wpfStylusRestartTimer.Tag = App.EXITCODE_RESTART;
                Close();
            }
        }

        /// <summary>
        /// Restarts the timer that shows the canvas again after a click-through ("Reset UI show
        /// timer", as WndProc calls its RefreshTimer), so a cleared page does not leave the
        /// overlay see-through.
        /// </summary>
        private Task ResetUITimer()
        {
            TimerManager.RefreshTimer(reshowUITimer);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Drops the pending conversion and command and, unless clearPage is false, the ink on the
        /// page.
        /// </summary>
        private void resetAll(bool clearPage = true)
        {
            TimerManager.StopTimer(finalTextConvertTimer);
            TimerManager.StopTimer(mCommandProcessingDelayTimer);
            mPendingCommandGesture = null;
            // The page reports PageCleared, which resets again; on an empty page nothing is sent.
            if (clearPage && m_pageController != null && !m_pageController.IsPageEmpty())
            {
                m_pageController.ClearPage();
            }
        }

        /// <summary>
        /// Drops the ink (unless clearPage is false), hides both bubbles and the canvas. The
        /// caller's name goes to the log.
        /// </summary>
        private void ResetAndHideAll(string callerName, bool clearPage = true)
        {
            DesktopLogger.WriteLine("ResetAndHideAll from " + callerName);
            resetAll(clearPage);
            ResetOCRBubbleAndEditBubble(callerName);
            if (m_inkCanvas != null && !isOnionSkinEnabled())
            {
                m_inkCanvas.Visibility = Visibility.Hidden;
            }
        }

        private void ResetOCRBubble(bool hide)
        {
            _isOCRBubbleVisible = false;
            if (ocrBubble != null)
            {
                if (hide)
                {
                    ocrBubble.ClearAndHide();
                }
                else
                {
                    ocrBubble.Clear();
                }
            }
        }

        private void ResetEditBubble()
        {
            if (_editBubble != null)
            {
                _editBubble.Destroy();
            }
            _editBubbleStretcher = null;
            _isEditBubbleVisible = false;
            _editBubbleIsCoveringWI = false;
        }

        private void ResetOCRBubbleAndEditBubble(string callerName)
        {
            DesktopLogger.WriteLine("ResetOCRBubbleAndEditBubble from " + callerName);
            ResetOCRBubble(true);
            ResetEditBubble();
        }

        /// <summary>
        /// Leaves drawing mode: recognition runs again and the bubble no longer shows a drawing.
        /// </summary>
        private void ResetDrawingMode()
        {
            m_isDrawing = false;
            m_isDrawing_recognitionInProgress = false;
            try
            {
                com.evritra.rallazo.pil.model.Settings.GetInstance().RecognitionEnalbed = true;
            }
            catch
            {
            }
            if (ocrBubble != null)
            {
                ocrBubble.IsDrawingInProgress = false;
            }
        }

        /// <summary>
        /// When the window in front moved, was resized or changed, the indicators go; when another
        /// window took the foreground, the ink and the bubbles go too.
        /// </summary>
        private void DestroyTheCanvasAndInkIfWindowChanges()
        {
            var foregroundRect = Native.GetForegroundWindowRect();
            var foregroundWindow = Native.GetForegroundWindow();
            HideAndDestroyCurrentIndicator("DestroyTheCanvasAndInkIfWindowChanges");
            DestroyAllIndicators();
            if (foregroundWindow != foregroundWindowPtr)
            {
                ResetAndHideAll("DestroyTheCanvasAndInkIfWindowChanges");
            }
            foregroundWindowPtr = foregroundWindow;
            lastForegroundWindowRect = foregroundRect;
        }

        /// <summary>
        /// Frees what the window holds when it closes: timers, the page observer, bubbles,
        /// indicators, the windows it owns and the tray icon.
        /// </summary>
        private void ResetAndCloseAllResources()
        {
            ResetAndHideAll("ResetAndCloseAllResources");
            foreach (var timer in new[] { focuschangeTimer, callbackRebuildTimer, hideIndicatorTimer, finalTextConvertTimer, penmenuTimer,
                                          reshowUITimer, mCommandProcessingDelayTimer, mIndicatorHideTimer, NodeRemoveTimer, SystemEvents_DisplaySettingsTimer })
            {
                TimerManager.StopTimer(timer);
            }
            if (m_pageController != null)
            {
                m_pageController.UnRegisterObserver(this);
            }
            HideAndDestroyCurrentIndicator("ResetAndCloseAllResources");
            DestroyAllIndicators();
            ClearLayout();
            foreach (Window window in new Window[] { ocrBubble, mPenMenuWindow, mSettingsWindow, mPasswordNotificationWindow, mSaveNotificationWindow, mAboutWindow })
            {
                if (window != null)
                {
                    window.Close();
                }
            }
            TrayIcon.Visible = false;
            CleanupTrayIcon();
        }

        #region Preview bubble

        /// <summary>
        /// Creates the preview bubble (once the window has its handle) and joins its commands:
        /// insert as text or as a picture, undo, trash, settings; pointer over the bubble or an
        /// open word list holds the conversion back.
        /// </summary>
        private void InitOCRBubble()
        {
            if (ocrBubble != null)
            {
                return;
            }
            ocrBubble = new OCRBubbleControl();
            ocrBubble.Owner = this;
            ocrBubble.TouchMode = m_touchMode;
            ocrBubble.MaxWordsViewedInPreview = maxWordsViewedInPreview;
            ocrBubble.ShouldBeOnTop = (ocrPreviewOpenMode == "above");
            ocrBubble.IsOCRPreviewEnabled = enableOCRPreview;
            ocrBubble.TextCommand += ocrBubble_TextCommand;
            ocrBubble.ImageCommand += ocrBubble_ImageCommand;
            ocrBubble.MaxWordBufferReached += () => PushOCRWordToTypeset(ocrBubble.BubbleWordCount, Metrics.InsertType.Autoconvert_Word_Limit, Metrics.InsertTextType.Text);
            ocrBubble.UndoCommand += () => m_pageController.UndoCommand();
            ocrBubble.TrashCommand += () => ResetAndHideAll("ocrBubble TrashCommand");
            ocrBubble.SettingsCommand += ShowSettingWindows;
            ocrBubble.PointerEnter += ocrBubble_PointerEnter;
            ocrBubble.PointerLeave += ocrBubble_PointerLeave;
            ocrBubble.DropDownListOpened += () => TimerManager.StopTimer(finalTextConvertTimer);
            ocrBubble.DropDownListClosed += () => SetupEndStrokeTimer();
        }

        /// <summary>Shows the bubble with the words written so far (when the preview is on).</summary>
        private void UpdateOCRBubble()
        {
            if (ocrBubble != null)
            {
                ocrBubble.Refresh(true);
            }
        }

        /// <summary>The bubble's insert command: the words go to the program as text.</summary>
        private void ocrBubble_TextCommand(Metrics.InsertTextType insertTextType)
        {
            if (ocrBubble != null)
            {
                PushOCRWordToTypeset(ocrBubble.BubbleWordCount, Metrics.InsertType.Text, insertTextType);
            }
        }

        /// <summary>The bubble's picture command: the ink goes to the program as an image.</summary>
        private void ocrBubble_ImageCommand(Metrics.InsertTextType insertTextType = Metrics.InsertTextType.TextOnly)
        {
            if (ocrBubble != null)
            {
                PushOCRWordToTypeset(ocrBubble.BubbleWordCount, Metrics.InsertType.Image, insertTextType);
            }
        }

        /// <summary>While a pointer is over the bubble (or the settings) nothing is converted.</summary>
        private void ocrBubble_PointerEnter(PointerPoint point)
        {
            TimerManager.StopTimer(finalTextConvertTimer);
        }

        private void ocrBubble_PointerLeave(PointerPoint point)
        {
            SetupEndStrokeTimer();
        }

        #endregion

        #region Writing and conversion

        /// <summary>
        /// Pen input always writes; touch writes when finger writing is on; the mouse never.
        /// </summary>
        private bool IsPointerPointForWriting(PointerPoint point)
        {
            if (point == null)
            {
                return false;
            }
            switch (point.PointerDevice.PointerDeviceType)
            {
                case PointerDeviceType.Pen:
                    return true;
                case PointerDeviceType.Touch:
                    return m_touchMode == TouchMode.Finger;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Starts the conversion delay again after ink changed; when it runs out the ink is sent.
        /// </summary>
        private void SetupEndStrokeTimer()
        {
            // Like the pen lift, only with auto conversion on and the settings menu not open.
            if (enableStrokeAutoConversion && !_freezeIndicatorOnSettingsMenu && m_pageController != null && !m_pageController.IsPageEmpty())
            {
                TimerManager.RefreshTimer(finalTextConvertTimer);
            }
        }

        /// <summary>
        /// The conversion delay for the input in use: the finger's or the pen's, the short one
        /// while writing over an active field.
        /// </summary>
        private void RefreshTextConvertTimeout(WriteableIndicator activeIndicator)
        {
            bool finger = m_touchMode == TouchMode.Finger;
            int timeout;
            if (activeIndicator != null)
            {
                timeout = finger ? mTextConvertTimeoutShortFinger : mTextConvertTimeoutShortPen;
            }
            else
            {
                timeout = finger ? mTextConvertTimeoutNormalFinger : mTextConvertTimeoutNormalPen;
            }
            if (finalTextConvertTimer != null && timeout > 0)
            {
                finalTextConvertTimer.Interval = TimeSpan.FromMilliseconds(timeout);
            }
        }

        #endregion

        /// <summary>
        /// Starts a program or opens an address (through explorer.exe) without a console window.
        /// </summary>
        public static void StartWithoutWindow(string fileName, string arguments, bool useShellExecute = true)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
                startInfo.UseShellExecute = useShellExecute;
                startInfo.CreateNoWindow = true;
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("StartWithoutWindow failed for " + fileName + ": ", ex);
            }
        }
    }
}
