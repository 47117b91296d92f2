/*
 * Handles the tray icon and its context menu, the settings and about windows, the onion-skin
 * window's creation and teardown, and metrics logging for the main window. Tray and menu handlers
 * mostly forward to other MainWindow members, log a metrics object click, and read or write user
 * settings through SettingsManager. OnionSkin_Init creates the onion-skin window once and
 * subscribes to its events. OnionSkin_End minimizes that window on one call; when the window is
 * already minimized or absent, it resets the ink canvas, bubble and layout state and restarts the
 * focus-change timer. The showingBalloonTip flag is shared by the mouse-move and balloon-closed
 * handlers, so the download tip appears once per tip. The tray icon's Tag carries a payload from
 * ShowTrayIconBalloonTip to the balloon-click handler.
 */
namespace com.evritra.writeanywhere.app
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Threading;
    using com.evritra.writeanywhere.Core;
    using System.Diagnostics;
    using com.evritra.utilities.Update;
    using com.evritra.rallazo.pil.controller_engine;
    using System.ComponentModel;
    using S = com.evritra.writeanywhere.Settings;
    using System.Windows.Forms;
    using System.Reflection;
    using com.evritra.writeanywhere.view;
    using com.evritra.utilities.writeit.metrics;
    using com.evritra.utilities.registry.access;

    using com.evritra.writeanywhere.Settings;
    using com.evritra.utilities;
    using com.evritra.utilities.Resources.Strings;
    using static com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;


    using U = com.evritra.writeanywhere.Core.Util;

    /// <summary>
    /// The main class for the startup of this application.
    /// It is also the main VIEW of the application.
    /// </summary>
    public partial class MainWindow : Window,

        PageUpdateObserver
    
    {

        /// <summary>
        /// Click event handler for the application updates menu item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Menu_Item_AppUpdates_Click(object sender, System.EventArgs e)
        {
            // With no listener the click does nothing and the indicator stays as it is.
            if (AppUpdateMenuClick != null)
            {
                SIndicatorHidden("");
                AppUpdateMenuClick();
            }
        }

        /// <summary>
        /// Returns true only when TutorialPromptSequence holds a non-negative value. A stored 0 or
        /// 3 gives true, while -1, a missing key or null gives false.
        /// </summary>
        bool DidNotOptOutOfTutorial()
        {
            bool result = false;
            int? prompt_sequence = null;
            S.SettingsManager.Instance.TryGet<int?>(S.Enumerations.SettingsKey.TutorialPromptSequence, out prompt_sequence);
            if ((prompt_sequence.HasValue && prompt_sequence.Value >= 0))
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Reports whether this is the first run and marks it as seen. When FirstTimeIndicator is
        /// missing, null or false, it writes true to the user settings and returns true, so every
        /// later call reads true and returns false.
        /// </summary>
        private bool IsFirstTimeEnabled()
        {
            bool isFirstTime = false;
            bool? isFirstTimeSetting = false;
            S.SettingsManager.Instance.TryGet<bool?>(S.Enumerations.SettingsKey.FirstTimeIndicator, out isFirstTimeSetting);
            if (isFirstTimeSetting != null && isFirstTimeSetting == true)
            {
                isFirstTime = false;
            }
            else
            {
                isFirstTime = true;
                S.SettingsManager.Instance.Set(S.Enumerations.SettingsKey.FirstTimeIndicator, true, S.Enumerations.SettingsLocation.User);
            }
            return isFirstTime;
        }

        /// <summary>
        /// Show settings window from tray icon
        /// </summary>
        private void ShowSettingWindows()
        {

            // Nothing happens when the settings window was never created. The corner position is
            // computed before the window is shown. For example, a work-area bottom of 1040 and a
            // window height of 400 give Top 640, and a right edge of 1920 and a width of 300 give
            // Left 1620.
            if (mSettingsWindow != null)
            {

                // place the settings window at the bottom right corner of the work area
                mSettingsWindow.Top = SystemParameters.WorkArea.Bottom - mSettingsWindow.Height;
                mSettingsWindow.Left = SystemParameters.WorkArea.Right - mSettingsWindow.Width;
                // Called with its defaults, so this MainWindow becomes the owner and forceOpen is
                // false. It does nothing when the settings window is already visible, but Activate
                // below still brings that window forward.
                ShowSettingsWindowMenu();

                mSettingsWindow.Activate();

                //hide indicator window
                SIndicatorHidden("");

                //Don't allow the menu to disappear
                TimerManager.StopTimer(this.finalTextConvertTimer);
                _freezeIndicatorOnSettingsMenu = true;

                this.LogMetrics_Object(Metrics.ObjectName.SettingsButton);
            }
        }

        /// <summary>
        /// Click event handler for MenuItemSetting
        /// </summary>
        /// <param name="sender">The sernder object.</param>
        /// <param name="e">The EventArgs.</param>
        private void Menu_Settings_Click(object sender, System.EventArgs e)
        {
            this.ShowSettingWindows();
        }

        /// <summary>
        /// Click event handler for MenuItemFeedback
        /// </summary>
        /// <param name="sender">The sernder object.</param>
        /// <param name="e">The EventArgs.</param>
        private void Menu_Feedback_Click(object sender, System.EventArgs e)
        {
            string feddbackLink = "http://feedback.example";
            
            // The link is wrapped in double quotes so that explorer.exe receives it as a single
            // command-line argument.
            string sUrl = "\"" + feddbackLink + "\"";
            StartWithoutWindow("explorer.exe", sUrl);

            LogMetrics_Object(Metrics.ObjectName.FeedbackButton);
        }

        /// <summary>
        /// Click event handler for MenuItemAbout
        /// </summary>
        /// <param name="sender">The sernder object.</param>
        /// <param name="e">The EventArgs.</param>
        private void Menu_About_Click(object sender, System.EventArgs e)
        {
            // One AboutWindow is reused across clicks. It is created lazily, shown if hidden and
            // restored if minimized, then activated, made topmost and focused so it lands above
            // other windows.
            SIndicatorHidden("");
            if (null == mAboutWindow)
            {
                mAboutWindow = new AboutWindow();
            }
            if (null != mAboutWindow)
            {
                if (!mAboutWindow.IsVisible)
                {
                    mAboutWindow.Show();
                }
                if (WindowState.Minimized == mAboutWindow.WindowState)
                {
                    mAboutWindow.WindowState = WindowState.Normal;
                }
                mAboutWindow.Activate();
                mAboutWindow.Topmost = true;
                mAboutWindow.Focus();
            }
        }


        /// <summary>
        /// Click event handler for MenuItemPenMenu
        /// </summary>
        /// <param name="sender">The sernder object.</param>
        /// <param name="e">The EventArgs.</param>
        private void Menu_PenMenu_Click(object sender, System.EventArgs e)
        {
            this.ShowPenMenuWindowFromSysTrayMenu(true);
        }

        /// <summary>
        /// Click event handler for MenuItemExit
        /// </summary>
        /// <param name="sender">The sernder object.</param>
        /// <param name="e">The EventArgs.</param>
        private void Menu_Exit_Click(object sender, System.EventArgs e)
        {
            // When the onion-skin window is active, its content is saved before this window
            // closes. The calling thread pauses 250 ms before the save.
            if (this.isOnionSkinEnabled())
            {
                System.Threading.Thread.Sleep(250);
                this.Save_OnionSkin(false, false);
            }
            this.LogMetrics_Object(Metrics.ObjectName.TrayQuit);
            this.Close();
        }

        private void Menu_AutoRun_Click(object sender, EventArgs e)
        {
           
            // Builds the shortcut path from the running executable. For a process path ending in
            // WRITEit.exe, the link is WRITEit.lnk inside the current user's Startup folder.
            // Without a Startup folder path, the handler returns without changing anything.
            string appLocation = System.Environment.ProcessPath;

            // Get base file name
            string appBaseFileName = Path.GetFileNameWithoutExtension(appLocation);

            string lnkUrl = null;


            string folderpath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            // validate the folder path
            if (!string.IsNullOrWhiteSpace(folderpath))
            {
                lnkUrl = Path.Combine(folderpath, appBaseFileName + ".lnk");
            }
            // null check
            if (lnkUrl == null)
            {
                return;
            }
            // Get older State
            ToolStripMenuItem clickedSender = sender as ToolStripMenuItem;

            bool bIsOperationOK = false;

            // if it is autorun with startup
            if (clickedSender.Checked == true)
            {
                if (U.DeleteStartupShortcut())
                {
                    bIsOperationOK = true;
                }
            }
            else
            {
                if (U.CreateStartupShortcut(lnkUrl, appLocation, "/autorun", null))
                {
                    bIsOperationOK = true;
                }
            }
            // The check mark and the AutoRun user setting change only when the shortcut operation
            // reports success. A failed create or delete leaves both as they were.
            if (bIsOperationOK)
            {
                // Update State
                clickedSender.Checked = !(clickedSender.Checked);
                // Update Settings
                SettingsManager.Instance.Set(S.Enumerations.SettingsKey.AutoRun, clickedSender.Checked, S.Enumerations.SettingsLocation.User);
            }
        }


        /// <summary>
        /// Click event handler for TrayIcon
        /// </summary>
        /// <param name="sender">The sernder object.</param>
        /// <param name="e">The MouseEventArgs.</param>
        private void TrayIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {

            // A left click calls EnableWRITEit with the current DisabledInTray value; any other
            // button opens the context menu and brings it to the front.
            if (System.Windows.Forms.MouseButtons.Left == e.Button)
            {

                EnableWRITEit(DisabledInTray, true);

                // Item 0 of the context menu must be a ToolStripMenuItem, or the cast throws. Its
                // check mark is set from DisabledInTray after the EnableWRITEit call, so it shows
                // the state that call left.
                ToolStripMenuItem EnabledMenuItem = (ToolStripMenuItem)TrayIcon.ContextMenuStrip.Items[0];
                EnabledMenuItem.Checked = !DisabledInTray;
            }
            else
            {
                TrayIcon.ContextMenuStrip.Show();
                TrayIcon.ContextMenuStrip.BringToFront();
            }
        }

        private void TrayIcon_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (System.Windows.Forms.MouseButtons.Right == e.Button)
            {
                // On right-button release, the menu is opened through NotifyIcon's own non-public
                // instance method ShowContextMenu, found by reflection. If GetMethod finds no such
                // method, it returns null and the Invoke call throws.
                MethodInfo mi = typeof(NotifyIcon).GetMethod(
                    "ShowContextMenu", BindingFlags.NonPublic | BindingFlags.Instance);
                mi.Invoke(TrayIcon, null);
            }
        }

        /// <summary>
        /// MouseMove event handler for TrayIcon, used to show balloon tip updates.
        /// </summary>
        /// <param name="sender">The sernder object.</param>
        /// <param name="e">The MouseEventArgs.</param>
        private void TrayIcon_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            //Only display the balloontip if update is in the downloading processing
            if (!showingBalloonTip && (UpdateManager.Instance.State == UpdateState.Downloading))
            {
                //Store a flag to associate the tip and to display it only once.
                showingBalloonTip = true;

                // The text depends on which update managers are downloading. When both are, it has
                // a header line plus one percentage line per manager, e.g. 40 and 75. When one is,
                // it has a single percentage line. When neither is, the string stays empty and no
                // tip is shown.
                String downloadPercentageMessage = "";
                if ((AutoUpdateManager.Instance.State == UpdateState.Downloading) && (LanguageUpdateManager.Instance.State == UpdateState.Downloading))
                {
                    downloadPercentageMessage = Resource.AutoUpdate_DownloadProgressMessage + "\n" + Resource.AutoUpdate_Header
                                            + " " + Resource.AutoUpdate_PercentDownloadMessage + " : " + AutoUpdateManager.Instance.PercentageDownloaded.ToString()
                                            + "\n" + Resource.LangUpdate_Header + " " + Resource.AutoUpdate_PercentDownloadMessage + " : " + LanguageUpdateManager.Instance.PercentageDownloaded.ToString(); ;
                }
                else if (AutoUpdateManager.Instance.State == UpdateState.Downloading)
                {
                    downloadPercentageMessage = Resource.AutoUpdate_DownloadProgressMessage + "\n" + Resource.AutoUpdate_Header
                                            + " " + Resource.AutoUpdate_PercentDownloadMessage + " : " + AutoUpdateManager.Instance.PercentageDownloaded.ToString();
                }
                else if (LanguageUpdateManager.Instance.State == UpdateState.Downloading)
                {
                    downloadPercentageMessage = Resource.AutoUpdate_DownloadProgressMessage + "\n" + Resource.LangUpdate_Header
                                            + " " + Resource.AutoUpdate_PercentDownloadMessage + " : " + LanguageUpdateManager.Instance.PercentageDownloaded.ToString();
                }

                // ts_touch_DEFAULT_delay_ms is passed as the tip's timeout.
                if (!string.IsNullOrEmpty(downloadPercentageMessage))
                    TrayIcon.ShowBalloonTip(ts_touch_DEFAULT_delay_ms,
                        com.evritra.writeanywhere.Constants.Application.Name,
                        downloadPercentageMessage,
                        ToolTipIcon.Info);
            }
        }

        /// <summary>
        /// Allows sender of message to configure TrayIcon and to
        /// Display tray text of their own liking
        /// </summary>
        /// <param name="timeout">How long shold the tray message be shown</param>
        /// <param name="tipTitle">Title to show on the TrayIcon</param>
        /// <param name="tipText">Tooltip text to show on TrayIcon</param>
        /// <param name="tipIcon">ToolTipIcon that WRITEit should show to display the tray icons in system tray</param>
        /// <param name="param">Parameter that the trayicon can be tagged with, on ballonClick, the target context is invoked with this parameter.</param>
        public void ShowTrayIconBalloonTip(int timeout, string tipTitle, string tipText, ToolTipIcon tipIcon, object param = null)
        {

            // Does nothing without a tray icon; otherwise it makes the icon visible so the tip can
            // appear.
            if (null == TrayIcon)
                return;                     //quit if there's no tray.
            TrayIcon.Visible = true;        
            // The param is stored only when non-null, so a call without one leaves any Tag from an
            // earlier call in place for TrayIcon_BalloonTipClicked.
            if (null != param)
                TrayIcon.Tag = param;           //store the param in the tag field

            TrayIcon.ShowBalloonTip(timeout, tipTitle, tipText, tipIcon);   //schedule the toolTip to show.
        }

        /// <summary>
        /// Closed event handler for TrayIcon's balloon tip
        /// </summary>
        /// <param name="sender">The sernder object.</param>
        /// <param name="e">The EventArgs.</param>
        private void TrayIcon_BalloonTipClosed(object sender, System.EventArgs e)
        {
            // Clearing the flag lets the next mouse move over the icon show a fresh download tip.
            this.showingBalloonTip = false;
        }

        /// <summary>
        /// Click event handler for TrayIcon's balloon tip clicking
        /// </summary>
        /// <param name="sender">The sernder object.</param>
        /// <param name="e">The EventArgs.</param>
        private void TrayIcon_BalloonTipClicked(object sender, System.EventArgs e)
        {
            // The Tag set by ShowTrayIconBalloonTip decides the action. A Uri is opened with
            // Process.Start only when ConnectionUtility.CheckURLConnectivity passes for it;
            // otherwise a string naming an existing directory is opened. For a Uri tag the string
            // cast yields null, and Directory.Exists(null) returns false, so a link that fails the
            // check opens nothing.
            var asender = sender as NotifyIcon;

            if (null != asender && null != asender.Tag)
            {
                string msctextparam = asender.Tag as string;
                Uri linktarget = asender.Tag as Uri;
                //test for uri, then invoke a browser
                if ((null != linktarget) && com.evritra.utilities.ConnectionUtility.CheckURLConnectivity(linktarget, 2000))
                {
                    System.Diagnostics.Process.Start(linktarget.ToString());
                }
                //directory, invoke explorer
                else if (System.IO.Directory.Exists(msctextparam))
                {
                    System.Diagnostics.Process.Start(msctextparam);
                }
                // Any non-null Tag is cleared whether or not something was opened, so a later tip
                // shown without a param finds no target.
                asender.Tag = null; //scrap whatever was there
            }
        }

        /// <summary>
        /// Log an app status change metrics
        /// </summary>
        /// <param name="appStatusState"></param>
        private void LogMetrics_AppStatus(Metrics.AppStatusState appStatusState)
        {
            // Sends the device mode, the app source (Preload or Download) and the pen type with
            // the status name.
            if (WRITEitMetricsManager.Instance.IsEnabled)
            {
                Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();

                Metrics.AppSource appSource = GetAppSourceFromRegistry();
                // The pen type is looked up once and cached in _metricsPenType. Later calls reuse
                // it and repeat the lookup only if it is still blank.
                if (string.IsNullOrWhiteSpace(_metricsPenType ))
                    _metricsPenType = GetPenTypeForThisSystem();
                WRITEitMetricsManager.Instance.LogAppStatusChange(appStatusState.ToString(), appSource.ToString(), _metricsPenType, deviceMode);
            }
        }

        private Metrics.AppSource GetAppSourceFromRegistry()
        {
            // Defaults to Download; only a registry Preload value of "true" changes it to Preload.
            Metrics.AppSource result = Metrics.AppSource.Download;

            bool preLoadFlag = IsRegistyEntryForPreloadExisting();
            if (preLoadFlag)
            {
                result = Metrics.AppSource.Preload;
            }

            return result;
        }

        private bool IsRegistyEntryForPreloadExisting()
        {
            bool result = false;

            // Reads the Preload string value under the application's software key. It is compared
            // after ToLower, so "True" or "TRUE" count, but "1" or "yes" do not, and a missing
            // value (null) gives false.
            string preLoadValue = RegistrySettingsAccess.ReadStringValueFromRegistry("Preload", "SOFTWARE\\Evritra\\WRITEit");
            if (preLoadValue != null && preLoadValue.ToLower().Equals("true"))
            {
                result = true;
            }
            return result;
        }

        private string GetPenTypeForThisSystem()
        {
            // Falls back to the name of PenType.NoPen when InitWASettings.GetPenHWInfo returns
            // null, empty or whitespace. Otherwise the hardware string is used unchanged.
            string penTypeString = Metrics.PenType.NoPen.ToString();

            var sensorType = InitWASettings.GetPenHWInfo();
            if ((!string.IsNullOrWhiteSpace(sensorType)))
            {
                penTypeString = sensorType;
            }

            return penTypeString;
        }

        /// <summary>
        /// Log an UI click event metrics
        /// </summary>
        /// <param name="objectName"></param>
        private void LogMetrics_Object(Metrics.ObjectName objectName)
        {
            if (WRITEitMetricsManager.Instance.IsEnabled)
            {
                // The device mode is sampled at the moment of the click, not cached.
                Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
                WRITEitMetricsManager.Instance.LogObjectClick(objectName.ToString(), deviceMode);
            }
        }

        /// <summary>
        /// Log an insert gesture metrics
        /// </summary>
        /// <param name="gestureType"></param>
        private void LogMetrics_InsertGesture(Metrics.GestureType gestureType)
        {
            if (WRITEitMetricsManager.Instance.IsEnabled)
            {
                // The file name of the currently active process is logged as the target of the
                // gesture, along with the gesture type's name.
                string appProcessName = Core.Native.GetActiveProcessFileName();
                Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
                WRITEitMetricsManager.Instance.LogInsertGesture(appProcessName, gestureType.ToString(), deviceMode);
            }
        }

        /// <summary>
        /// Log an insert ink strokes metrics
        /// </summary>
        /// <param name="insertType"></param>
        /// <param name="numWords"></param>
        private void LogMetrics_InsertInkStrokes(Metrics.InsertType insertType, int numWords, Metrics.BubbleStatus bubbleStatus)
        {
            if (WRITEitMetricsManager.Instance.IsEnabled)
            {
                // Like the gesture log, this records the active process file name and adds the
                // insert type, the word count and the bubble status.
                string appProcessName = Core.Native.GetActiveProcessFileName();
                Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
                WRITEitMetricsManager.Instance.LogInsertText(appProcessName, insertType.ToString(), deviceMode, numWords, bubbleStatus);
            }
        }

        private void NotifyTutorialWindow(int msg, IntPtr wParam, IntPtr lParam)
        {
            // Looks up a window titled "TutorialWindow" through Core.Native.FindWindow. It posts
            // msg with the given wParam and lParam only when a non-zero handle comes back;
            // otherwise nothing is sent.
            IntPtr tutorialWindow = Core.Native.FindWindow(null, "TutorialWindow");

            if (tutorialWindow != IntPtr.Zero)
            {
                Core.Native.PostMessage(tutorialWindow, msg, wParam, lParam); 
            }
        }

        /// <summary>
        /// The setter stores the value and pushes it to m_pageController when one exists. The
        /// getter ignores the stored value and re-derives it from isOnionSkinEnabled, so setting
        /// true while the onion-skin window is hidden still reads back false.
        /// </summary>
        public bool IsAnnotationEnabled
        {
            set{
                this.isAnnotationEnabled = value;
                if (this.m_pageController != null)
                {
                    this.m_pageController.IsAnnotationEnabled = this.isAnnotationEnabled;
                }
            }
            get
            {
                this.isAnnotationEnabled = this.isOnionSkinEnabled();
                return this.isAnnotationEnabled;
            }
        }


        /// <summary>
        /// True only when the onion-skin window exists, is Visible and is not minimized; Hidden,
        /// Collapsed or minimized all count as off.
        /// </summary>
        private bool isOnionSkinEnabled()
        {
            return (this.mOnionSkinWindow != null && 
                    this.mOnionSkinWindow.Visibility == Visibility.Visible &&
                    WindowState.Minimized != this.mOnionSkinWindow.WindowState);
        }
        /// <summary>
        /// Uses the same test as isOnionSkinEnabled. It returns the onion-skin window when that is
        /// active and this MainWindow otherwise, so the result is never null.
        /// </summary>
        public Window GetActiveForeGroundWindow()
        {
            Window activeSessionWindow = null;
            if (this.mOnionSkinWindow != null &&
                    this.mOnionSkinWindow.Visibility == Visibility.Visible &&
                    WindowState.Minimized != this.mOnionSkinWindow.WindowState)
            {
                activeSessionWindow = this.mOnionSkinWindow;
            }
            else
            {
                activeSessionWindow = this;
            }

            return activeSessionWindow;
        }
        /// <summary>
        /// Acts only when the settings window exists and is hidden, returning ShowSettings' result;
        /// otherwise it returns false. The owner defaults to this MainWindow.
        /// </summary>
        private bool ShowSettingsWindowMenu(
            bool forceOpen = false,
            Window owner = null           
            )
        {
            bool result = false;
            if ((mSettingsWindow != null) && (!mSettingsWindow.IsVisible))
            {
                try
                {
                    mSettingsWindow.Owner = owner == null ? this : owner;
                    mSettingsWindow.Topmost = true;
                    result = mSettingsWindow.ShowSettings(forceOpen);
                }
                catch (System.InvalidOperationException e)
                {
                    // An InvalidOperationException while showing leads to a new settings window
                    // from CreateNewSettingsWindow and one retry with the same owner and
                    // forceOpen. An exception on the retry propagates to the caller.
                    DesktopLogger.WriteLine("Settings Window could not be opened; re-instantiating ", e);
                    CreateNewSettingsWindow();
                    mSettingsWindow.Owner = owner == null ? this : owner;
                    mSettingsWindow.Topmost = true;
                    result = mSettingsWindow.ShowSettings(forceOpen);
                }
            }
            return result;
        }
        private void RestoreSettingsWindowIfNeedBe(
            Window owner = null
            )
        {
            // Reopens only when restoreSettingsWindow is set, first putting the window back at
            // restoreSettingsLeft and restoreSettingsTop and then forcing it open.
            // ShowSettingsWindowMenu still skips it if it is already visible.
            if ((mSettingsWindow != null) && restoreSettingsWindow)
            {
                mSettingsWindow.Left = restoreSettingsLeft;
                mSettingsWindow.Top = restoreSettingsTop;
                ShowSettingsWindowMenu(forceOpen: true, owner: owner);
            }
        }


        private string GetPenStrokeColorFromSettings()
        {
            // Returns the stored pen color. When that is blank, the default
            // Colors.Black.ToString(), which is "#FF000000", is written to the user settings so
            // later reads find it.
            string penStrokeColorStr = SettingsManager.Instance.Get<string>(S.Enumerations.SettingsKey.PenStrokeColor);
            if (string.IsNullOrWhiteSpace(penStrokeColorStr))
            {
                // default value for penStrokeColor
                penStrokeColorStr = System.Windows.Media.Colors.Black.ToString();

                SettingsManager.Instance.Set(S.Enumerations.SettingsKey.PenStrokeColor, penStrokeColorStr, S.Enumerations.SettingsLocation.User);
            }

            // add the stroke color
            return penStrokeColorStr;

        }

        private string GetHighlightColorFromSettings()
        {
            // Follows the same pattern as the pen color: a blank stored highlight color is
            // replaced by the fixed default string and persisted.
            string highlightColorStr = SettingsManager.Instance.Get<string>(S.Enumerations.SettingsKey.HighLightColor);
            if (string.IsNullOrWhiteSpace(highlightColorStr))
            {
                // default value for highlightColor
                highlightColorStr = "#28FFFF00";

                SettingsManager.Instance.Set(S.Enumerations.SettingsKey.HighLightColor, highlightColorStr, S.Enumerations.SettingsLocation.User);
            }

            // add the highlight color
            return highlightColorStr;
            
        }


        private void OnionSkin_End()
        {

            // In every call the pen menu is switched to text input mode and hidden, and a visible
            // settings window is hidden, before the branch below.
            if (this.mPenMenuWindow != null)
            {
                this.ChangePenMenuToTextInputMode();
                this.HidePenMenuWindow();
            }
            if (mSettingsWindow != null)
            {
                if (mSettingsWindow.IsVisible)
                {
                    mSettingsWindow.HideSettings(true);
                }
            }
            // This branch only minimizes the onion-skin window. The else branch runs when the
            // window is absent or already minimized and does the full reset. Calling once on a
            // visible window minimizes it; calling again resets the canvas and layout.
            if (this.mOnionSkinWindow != null && WindowState.Minimized != this.mOnionSkinWindow.WindowState)
            {
                this.mOnionSkinWindow.WindowState = WindowState.Minimized;
            }
            else
            {
                double opacity = 0.1;
                bool ocrPreviewEnabled = true;
                if (this.mOnionSkinWindow != null)
                {
                    // IsStarted guards the reset: a window that has already been reset returns
                    // here, so the steps below run once per start.
                    if (!this.mOnionSkinWindow.IsStarted)
                    {
                        return;
                    }
                    this.mOnionSkinWindow.IsStarted = false;
                    ocrPreviewEnabled = this.mOnionSkinWindow.OCRPreviewEnabled;
                }
                // reset everything back to default.
                if (this.m_inkCanvas != null)
                {
                    if (this.m_inkCanvas.Background != null)
                    {
                        // store the opacity of the background
                        if (this.mOnionSkinWindow != null)
                        {
                            // The current background opacity is saved to the window's
                            // InkCanvasOpacity before being replaced with 0.1.
                            this.mOnionSkinWindow.InkCanvasOpacity = this.m_inkCanvas.Background.Opacity;
                        }
                        this.m_inkCanvas.Background.Opacity = opacity;
                    }
                    this.m_inkCanvas.Visibility = Visibility.Hidden;
                }

                // Canvas dimensions are reset against the primary screen's width and height.
                SwitchCanvasDimensionsBasedOnLandscape(SystemParameters.PrimaryScreenWidth,SystemParameters.PrimaryScreenHeight,false);

                if (com.evritra.utilities.Utility.VersionUtility.Instance.IsMachineSomeVersionOfWindows8())
                {

                    this.Topmost = true;

                }


                // The owning window is made topmost through SetOwningWindowTopmost with
                // HWND_TOPMOST.
                SetOwningWindowTopmost(HWND_TOPMOST, 0, 0, 0, 0);


                this.m_isDrawing = false;
                try
                {
                    // With drawing off, recognition is switched back on, since !m_isDrawing is
                    // true. Any exception from the recognition settings is swallowed so the rest
                    // of the reset still runs.
                    com.evritra.rallazo.pil.model.Settings.GetInstance().RecognitionEnalbed = !m_isDrawing;
                }
                catch
                {
                }
            if (this.ocrBubble != null)
            {
                // The bubble gets the drawing state and the OCR preview flag read from the
                // onion-skin window; the flag stays true when no window exists.
                this.ocrBubble.IsDrawingInProgress = this.m_isDrawing;
                this.ocrBubble.IsOCRPreviewEnabled = ocrPreviewEnabled;
            }

            // Going through the property setter also turns annotation off in m_pageController when
            // one exists.
            this.IsAnnotationEnabled = false;

            this.ResetOCRBubble(true);

            this.OnReloadSettings();    // so it's in a good state

            // Re-arms layout building and clears lastForegroundWindowRect so the next rebuild
            // starts from an empty rectangle.
            this.isReadyToBuildLayout = true;

            // reset layout
            this.lastForegroundWindowRect = new Rect();
            
            // The focus-change timer carries RebuildAction.EditBubbleJustDestroyed in its Tag and
            // is started only if it is not already running.
            this.focuschangeTimer.Tag = RebuildAction.EditBubbleJustDestroyed;
            TimerManager.StartTimerIfNotEnabled(this.focuschangeTimer);

            }
        }
        /// <summary>
        /// Initialize OnionSkin
        /// </summary>
        private void OnionSkin_Init()
        {
            // create onion-skin window
            if (this.mOnionSkinWindow == null)
            {
                // clear autosave
                autosave_filename.Refresh();
                // Refresh re-reads the file's state so Exists reflects the disk now. The autosave
                // file is deleted only when the window is first created, not on later calls.
                if (autosave_filename.Exists)
                {
                    autosave_filename.Delete();
                }


                // The window is created once and kept in mOnionSkinWindow. Its events are
                // subscribed only here, so repeated calls never attach the handlers twice.
                this.mOnionSkinWindow = new OnionSkinWindow(GetWindow(this));
                this.mOnionSkinWindow.OnionSkinShown += new EventHandler<EventArgs>(this.ShowPenMenuOnShowOnionSkin);
                this.mOnionSkinWindow.OnionSkinClosing += new EventHandler<CancelEventArgs>(this.Closing_OnionSkin);
                this.mOnionSkinWindow.OnionSkinClosed += new EventHandler<EventArgs>(this.Closed_OnionSkin);
                this.mOnionSkinWindow.OnionSkinSaveClick += new EventHandler<System.Windows.RoutedEventArgs>(this.Save_OnionSkin_Click);
                this.mOnionSkinWindow.OnionNewCanvasClick += new EventHandler<System.Windows.RoutedEventArgs>(this.NewCanvas_OnionSkin_Click);
                this.mOnionSkinWindow.OnionSkinSaveLocationClick += new EventHandler<System.Windows.RoutedEventArgs>(this.SaveLocation_OnionSkin_Click);
                this.mOnionSkinWindow.OnionSkinCopyInkClick += new EventHandler<System.Windows.RoutedEventArgs>(this.CopyInk_OnionSkin_Click);
                this.mOnionSkinWindow.OnionSkinMinimizeClick += new EventHandler<System.Windows.RoutedEventArgs>(this.Minimize_OnionSkin_Click);
                this.mOnionSkinWindow.OnionSkinMinimizeOnAllNotesClick += new EventHandler<System.Windows.RoutedEventArgs>(this.MinimizeOnAllNotes_Click);
                this.mOnionSkinWindow.OnionSkinExitClick += new EventHandler<System.Windows.RoutedEventArgs>(this.Exit_OnionSkin_Click);
                this.mOnionSkinWindow.OnionSkinClearClick += new EventHandler<System.Windows.RoutedEventArgs>(this.Clear_OnionSkin_Click);
                this.mOnionSkinWindow.OnionSkinOpacityChanged += new EventHandler<double>(this.Opacity_OnionSkin_Changed);
                this.mOnionSkinWindow.OnionSkinWindowStateChanged += new EventHandler<WindowState>(this.WindowState_OnionSkin_Changed);
                this.mOnionSkinWindow.OnionSkinWindowLocationChanged += new EventHandler<EventArgs>(this.WindowLocation_OnionSkin_Changed);
                this.mOnionSkinWindow.OnionSkinSettingsClick += new EventHandler<RoutedEventArgs>(this.OnionSkin_Settings_Click);
                this.mOnionSkinWindow.OnionSkinWindowActivated += new EventHandler<System.EventArgs>(this.OnionSkinWindow_Activated);
                this.mOnionSkinWindow.OnionSkinCropClick += new EventHandler<RoutedEventArgs>(this.Crop_OnionSkin_Click);
            }

        }

        /// <summary>
        /// Click event handler for "New Canvas" button in OnionSkin window
        /// </summary>
        /// <param name="sender">The sernder object.</param>
        /// <param name="e">The RoutedEventArgs.</param>
        private void NewCanvas_OnionSkin_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            //Log
            if (WRITEitMetricsManager.Instance.IsEnabled)
            {
                // Logged as a Clear canvas action tagged TrayNewCanvas, along with the active
                // process name.
                string appProcessName = Core.Native.GetActiveProcessFileName();
                Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
                WRITEitMetricsManager.Instance.LogCanvasAction(Metrics.ObjectName.TrayNewCanvas, deviceMode, Metrics.CanvasActionType.Clear, appProcessName);
            }

            // quicksave
            this.Save_OnionSkin(false, true);
            // The save runs before the clear, so the current ink is written out before the canvas
            // is emptied.
            this.Clear_OnionSkin_Click(sender, e);

        }

        /// <summary>
        /// Click event handler for Location button in OnionSkin Settings
        /// </summary>
        /// <param name="sender">The sernder object.</param>
        /// <param name="e">The RoutedEventArgs.</param>
        private void SaveLocation_OnionSkin_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            bool bContinue = true;
           
            var folderBrowserDialog = new FolderBrowserDialog();
            // The dialog opens at the save location currently stored in the settings.
            string currentDirectory = OnionSkinWindow.GetSaveLocationFromSettings();

            folderBrowserDialog.SelectedPath = currentDirectory;
            string newDirectory = "";
            string nextFilename = "";
            // These lines are the content of the test file written into a newly chosen folder;
            // nothing reads them back.
            string[] createNewFileText = {
                    "First line",
                    "Second line",
                    "Third line"
                };


            // The dialog is shown again only after an UnauthorizedAccessException. Cancel or a
            // usable folder ends the loop. A folder equal to the current one, compared
            // case-insensitively so "C:\Notes" matches "c:\notes", skips the write test.
            do
            {
                try
                {
                    bContinue = true;
                    // Only show dialog if it will be succesful
                    if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        newDirectory = folderBrowserDialog.SelectedPath;

                        //if it's a new directory
                        if (!string.IsNullOrWhiteSpace(newDirectory) &&
                            !string.Equals(currentDirectory,newDirectory,StringComparison.OrdinalIgnoreCase)
                            )
                        {
                            //create a new file in that directory with the existing file name
                            nextFilename = Path.Combine(newDirectory, "toBeDeleted.txt");
                            // Writing the test file proves the folder is writable. A refusal
                            // raises UnauthorizedAccessException and sends the loop round again.
                            File.WriteAllLines(nextFilename, createNewFileText);
                        }
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // User can't save in that directory, don't close window; the refused folder is
                    // not kept, so cancelling the next dialog stores nothing.
                    bContinue = false;
                    newDirectory = "";
                    System.Windows.MessageBox.Show(Resource.UnauthorizedAccessDirectoryMessage1 + "\r\n" + Resource.UnauthorizedAccessDirectoryMessage2,
                        Resource.UnauthorizedAccessDirectoryCaption, System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Error, 
                        System.Windows.MessageBoxResult.OK);
                }
                catch (Exception ex)
                {
                    // Any other exception is logged and leaves bContinue true, so the loop ends.
                    DesktopLogger.WriteLine(" UnhandledException trying to change the save location for OnionSkin ", ex);
                }
            }
            while (!bContinue);

            // only update the save location if we got a new one...
            if (!string.IsNullOrWhiteSpace(newDirectory))
            {
                // Stores the folder in DefaultSaveLocation, updates the open settings window, and
                // deletes the test file. When no test file was written, nextFilename is empty and
                // File.Exists("") is false.
                SettingsManager.Instance.Set(S.Enumerations.SettingsKey.DefaultSaveLocation, newDirectory, S.Enumerations.SettingsLocation.User);
                if (this.mSettingsWindow != null)
                {
                    this.mSettingsWindow.CurrentSaveLocation = newDirectory;
                }
                if (File.Exists(nextFilename))
                {
                    File.Delete(nextFilename);
                }
            }

            if (folderBrowserDialog != null)
            {
                // The dialog is disposed once the new location has been handled.
                folderBrowserDialog.Dispose();
            }
        }

        /// <summary>
        /// Activated event handler for the OnionSkin window, closes the pen menu flyouts
        /// </summary>
        /// <param name="sender">The sernder object.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnionSkinWindow_Activated(object sender, System.EventArgs e)
        {
            // When the onion-skin window is activated, any open pen-menu flyouts are closed.
            if (this.mPenMenuWindow != null)
            {
                this.mPenMenuWindow._penMenu.CloseAllFlyouts();
            }
        }

    }
}
