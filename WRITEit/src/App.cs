#pragma warning disable 1591
#pragma warning disable 1573

namespace com.evritra.writeanywhere.app {
    
    
    /// <summary>
    /// App
    /// </summary>
    public class App : System.Windows.Application {
        /// <summary>Time Delay in milliseconds for user notification.</summary>
        private const int TIMEDELAYUSERNOTIFICATION = 10000;
        
        /// <summary>Time taken for the first time application run to check updates.</summary>
        private const int TIMEINTERVALDELAYFORFIRSTTIMEINSEC = 10;
        
        public const string FLAG_QUIT = "quit";
        
        private string _restartArguments = string.Empty;
        
        public const string FLAG_RESTART = "start";
        
        public const string FLAG_AUTORUN = "autorun";
        
        public const string FLAG_TEXTINPUT_EANBLE = "textinput";
        
        public const string FLAG_PPI = "ppi";
        
        public const string FLAG_INSTALLED = "installed";
        
        public const int EXITCODE_RESTART = 253;
        
        public const int FLAG_MAINWINDOW = 1;
        
        private const string MUTEX_NAME = "WRITEit_{27FCE51D-29A4-4A83-89AA-6E05368C0A2D}";
        
        private const string MAINWINDOW_NAME = "WRITEit";
        
        private const string MAINWINDOW_URL = "MainWindow.xaml";
        
        private const string LANGUAGEUPDATECONFIGURE = "languageUpdate";
        
        private MainWindow _mainWindow;
        
        private bool _isAutomaticUpgradeSelected;
        
        private MultiUpgradeViewer _updateDownloadViewer;
        
        private System.Windows.Threading.DispatcherTimer _updateTimer;
        
        private bool appEventsRegistered;
        
        private System.IntPtr mMainWndHandle = System.IntPtr.Zero;
        
        private App.PostUpdateProcess methodToProcessPostUpdate;
        
        private System.Threading.Mutex mInstanceMutex;
        
        private com.evritra.utilities.LanguageManager languageManager;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// UpdateManager_CheckCompleted
        /// </summary>
        private void UpdateManager_CheckCompleted(object source, com.evritra.utilities.CombinedReturnType checkResult) {
            if ((source == this)) {
                bool startUpgradeSelected = false;
                try {
                    com.evritra.utilities.DesktopLogger.WriteLine("App.UpdateManager_CheckCompleted : Application and/or Language Upgrade check completed in AppEx_Updates.cs");
                    _isAutomaticUpgradeSelected = false;
                    if ((com.evritra.utilities.Update.UpdateManager.Instance.IsTriggeredByUser == false)) {
                        _isAutomaticUpgradeSelected = IsAutomaticUpgradeSelected();
                    }
                    ControlType controlType = ControlType.Both;
                    if (GetControlTypeByResult(checkResult, ref controlType)) {
                        if ((_isAutomaticUpgradeSelected == false)) {
                            System.Windows.MessageBoxResult msgResult = ShowStatus(ControlMode.CheckUpdate, com.evritra.utilities.Resources.Strings.Resource.Update_UpdateAvailability, controlType, checkResult);
                            if (((msgResult == System.Windows.MessageBoxResult.OK) 
                                        && (GetUserApprovals(checkResult) == true))) {
                                startUpgradeSelected = true;
                            }
                        }
                        else {
                            if (((controlType == ControlType.ApplicationUpdate) 
                                        && (com.evritra.utilities.ReturnType.SUCCESSNEWERVERSIONAVAILABLE == checkResult.AutoUpdateResult))) {
                                com.evritra.utilities.Update.AutoUpdateManager.Instance.IsApprovedToRun = true;
                                startUpgradeSelected = true;
                            }
                        }
                        if (startUpgradeSelected) {
                            com.evritra.utilities.ReturnType exitCode = com.evritra.utilities.ReturnType.UNKNOWN;
                            exitCode = com.evritra.utilities.Update.UpdateManager.Instance.DownLoadUpdate(this);
                            if ((exitCode != com.evritra.utilities.ReturnType.INPROGRESS)) {
                                com.evritra.utilities.Update.UpdateManager.Instance.ResetState();
                                if (((_isAutomaticUpgradeSelected == false) 
                                            && (com.evritra.utilities.Update.UpdateManager.Instance.IsTriggeredByUser == true))) {
                                    ShowMessage(ControlMode.InformationWithConfirmation, com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_UpdateDownloadError, ControlType.ApplicationUpdate);
                                }
                                com.evritra.utilities.DesktopLogger.WriteLine("App.UpdateManager_CheckCompleted : Application and/or Language Update check failed with exit code : " + exitCode.ToString());
                                com.evritra.utilities.Update.UpdateManager.Instance.Cleanup();
                            }
                            else {
                                if (GetControlTypeByAprroval(ref controlType)) {
                                    System.Windows.Threading.Dispatcher newSync = System.Windows.Application.Current.Dispatcher;
                                    newSync.Invoke(new System.Action(() => 
                                                {
                                                    if ((_updateDownloadViewer == null)) {
                                                        _updateDownloadViewer = new MultiUpgradeViewer(ControlMode.DownLoadUpdate, controlType, ((_mainWindow != null) 
                                                                        ? System.Windows.Window.GetWindow(_mainWindow) : null));
                                                        _updateDownloadViewer.Tag = this;
                                                    }
                                                    if ((_isAutomaticUpgradeSelected == false)) {
                                                        if (com.evritra.utilities.Update.UpdateManager.Instance.IsAsync) {
                                                            _updateDownloadViewer.Show();
                                                        }
                                                        else {
                                                            _updateDownloadViewer.ShowDialog();
                                                        }
                                                    }
                                                }), System.Windows.Threading.DispatcherPriority.Normal);
                                }
                                com.evritra.utilities.DesktopLogger.WriteLine("App.UpdateManager_CheckCompleted : Application and/or Language Update download is in progress...");
                            }
                        }
                        else {
                            com.evritra.utilities.Update.UpdateManager.Instance.Cleanup();
                        }
                    }
                    else {
                        com.evritra.utilities.DesktopLogger.WriteLine($"App.UpdateManager_CheckCompleted : Application and/or Language Update check failed with exit code : {checkResult}");
                        if (((com.evritra.utilities.Update.UpdateManager.Instance.IsTriggeredByUser == true) 
                                    && (com.evritra.utilities.Update.UpdateManager.Instance.OnFirstRun == false))) {
                            DisplayMessage(checkResult, ControlType.ApplicationUpdate);
                        }
                        com.evritra.utilities.Update.UpdateManager.Instance.Cleanup();
                    }
                }
                catch (System.Exception e) {
                    com.evritra.utilities.DesktopLogger.WriteLine("App.UpdateManager_CheckCompleted : Application and/or Language Update check failed.", e);
                    com.evritra.utilities.Update.UpdateManager.Instance.Cleanup();
                    if ((checkResult == null)) {
                        checkResult = new com.evritra.utilities.CombinedReturnType() {
                                AutoUpdateResult = com.evritra.utilities.ReturnType.ERRORCANNOTCHECKUPDATE};
                    }
                }
                finally {
                    if (((CheckResultIsError(checkResult) == true) 
                                && ((com.evritra.utilities.Update.UpdateManager.Instance.IsTriggeredByUser == true) 
                                && ((com.evritra.utilities.Update.UpdateManager.Instance.OnFirstRun == false) 
                                && com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.IsEnabled)))) {
                        com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.LogSelfUpdate(com.evritra.utilities.Update.AutoUpdateManager.Instance.VersionInfo, "FAILURE");
                    }
                }
            }
        }
        
        /// <summary>
        /// UpdateManager_DownloadProgressChanged
        /// </summary>
        private void UpdateManager_DownloadProgressChanged(object source, com.evritra.utilities.Update.UpdateType updateType, com.evritra.utilities.CombinedReturnType results) {
            if ((source == this)) {
                try {
                    com.evritra.utilities.DesktopLogger.WriteLine("App.UpdateManager_CheckCompleted : Application and/or Language Upgrade download progress changed in AppEx_Updates.cs");
                    string message = string.Empty;
                    com.evritra.utilities.Update.ApplicationUpdateStatus appUpdateStatus = new com.evritra.utilities.Update.ApplicationUpdateStatus();
                    int percentageDownload = 0;
                    com.evritra.utilities.Update.UpdateState state;
                    if ((updateType == com.evritra.utilities.Update.UpdateType.ApplicationUpdate)) {
                        state = com.evritra.utilities.Update.AutoUpdateManager.Instance.State;
                        if ((state == com.evritra.utilities.Update.UpdateState.Downloading)) {
                            message = com.evritra.utilities.Update.AutoUpdateManager.Instance.GetProgressMessage();
                            percentageDownload = com.evritra.utilities.Update.AutoUpdateManager.Instance.PercentageDownloaded;
                        }
                        else {
                            appUpdateStatus.AutoUpdateDetails = new com.evritra.utilities.Update.UdpateStatusDetails() {
                                    Message = GetMessageForReturnType(results.AutoUpdateResult, ControlType.ApplicationUpdate), 
                                    Status = GetStatus(com.evritra.utilities.Update.AutoUpdateManager.Instance.State)};
                        }
                    }
                    else {
                        state = com.evritra.utilities.Update.LanguageUpdateManager.Instance.State;
                        if ((state == com.evritra.utilities.Update.UpdateState.Downloading)) {
                            message = com.evritra.utilities.Update.LanguageUpdateManager.Instance.GetProgressMessage();
                            percentageDownload = com.evritra.utilities.Update.LanguageUpdateManager.Instance.PercentageDownloaded;
                        }
                        else {
                            appUpdateStatus.LanguageUpdateDetails = new com.evritra.utilities.Update.UdpateStatusDetails() {
                                    Message = GetMessageForReturnType(results.LanguageUpdateResult, ControlType.ApplicationUpdate), 
                                    Status = GetStatus(com.evritra.utilities.Update.LanguageUpdateManager.Instance.State)};
                        }
                    }
                    if ((state == com.evritra.utilities.Update.UpdateState.Downloading)) {
                        System.Windows.Threading.Dispatcher syncObj = System.Windows.Application.Current.Dispatcher;
                        syncObj.InvokeAsync(new System.Action(() => 
                                    {
                                        if ((_updateDownloadViewer != null)) {
                                            _updateDownloadViewer.UpdateProgress(updateType, message, percentageDownload);
                                        }
                                    }), System.Windows.Threading.DispatcherPriority.Background);
                    }
                    else {
                        System.Windows.Threading.Dispatcher newSync = System.Windows.Application.Current.Dispatcher;
                        newSync.Invoke(new System.Action(() => 
                                    {
                                        if ((_updateDownloadViewer != null)) {
                                            _updateDownloadViewer.ShowStatus(appUpdateStatus, "", false);
                                        }
                                    }), System.Windows.Threading.DispatcherPriority.Normal);
                    }
                }
                catch (System.Exception e) {
                    com.evritra.utilities.DesktopLogger.WriteLine("App.UpdateManager_DownloadProgressChanged : Application and/or Language Update downloading failed.", e);
                    if (((com.evritra.utilities.Update.UpdateManager.Instance.IsTriggeredByUser == true) 
                                && ((com.evritra.utilities.Update.UpdateManager.Instance.CancelledDownload == false) 
                                && com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.IsEnabled))) {
                        com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.LogSelfUpdate(com.evritra.utilities.Update.AutoUpdateManager.Instance.VersionInfo, "FAILURE");
                    }
                }
            }
        }
        
        /// <summary>
        /// UpdateManager_DownloadCompleted
        /// </summary>
        private void UpdateManager_DownloadCompleted(object source, com.evritra.utilities.Update.UpdateType updateType, com.evritra.utilities.CombinedReturnType resultDownload) {
            if ((source == this)) {
                bool startUpgradeSelected = false;
                _isAutomaticUpgradeSelected = false;
                try {
                    com.evritra.utilities.DesktopLogger.WriteLine("App.UpdateManager_DownloadCompleted : Application and/or Language Upgrade download completed in AppEx_Updates.cs");
                    System.Windows.Threading.Dispatcher syncObj = System.Windows.Application.Current.Dispatcher;
                    syncObj.Invoke(new System.Action(() => 
                                {
                                    _updateDownloadViewer.CloseControl();
                                    _updateDownloadViewer = null;
                                }), System.Windows.Threading.DispatcherPriority.Normal);
                    if (com.evritra.utilities.Update.AutoUpdateManager.Instance.IsApprovedToRun && (com.evritra.utilities.Update.AutoUpdateManager.Instance.State == com.evritra.utilities.Update.UpdateState.UpdateReady)) {
                        if ((com.evritra.utilities.Update.UpdateManager.Instance.IsTriggeredByUser == false)) {
                            _isAutomaticUpgradeSelected = IsAutomaticUpgradeSelected();
                        }
                        ControlType controlType = ControlType.Both;
                        if (GetControlTypeByAprroval(ref controlType)) {
                            string msg = string.Empty;
                            if ((com.evritra.utilities.Update.AutoUpdateManager.Instance.State == com.evritra.utilities.Update.UpdateState.UpdateReady)) {
                                msg = com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_DownloadSuccessMessage;
                            }
                            System.Windows.MessageBoxResult msgResult = ShowStatus(ControlMode.RunUpdate, msg, controlType, resultDownload);
                            if ((msgResult == System.Windows.MessageBoxResult.OK)) {
                                startUpgradeSelected = true;
                            }
                        }
                        if (startUpgradeSelected) {
                            com.evritra.utilities.CombinedReturnType rtnResult = com.evritra.utilities.Update.UpdateManager.Instance.RunUpdate(this);
                            if (((com.evritra.utilities.Update.AutoUpdateManager.Instance.State == com.evritra.utilities.Update.UpdateState.Error) 
                                        && (rtnResult.AutoUpdateResult != com.evritra.utilities.ReturnType.SUCCESSEXECUTABLE))) {
                                if (((_isAutomaticUpgradeSelected == false) 
                                            && (com.evritra.utilities.Update.UpdateManager.Instance.IsTriggeredByUser == true))) {
                                    ShowMessage(ControlMode.InformationWithConfirmation, com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_UpdateFailureMessage, ControlType.ApplicationUpdate);
                                }
                                com.evritra.utilities.DesktopLogger.WriteLine("App.UpdateManager_DownloadCompleted : Application Update download failed with exit code : " + rtnResult.AutoUpdateResult);
                                com.evritra.utilities.Update.UpdateManager.Instance.Cleanup();
                            }
                            else {
                                com.evritra.utilities.DesktopLogger.WriteLine("UpdateManager_DownloadCompleted : Application Update is processed but check with installer logs for status.");
                            }
                        }
                        else {
                            com.evritra.utilities.Update.UpdateManager.Instance.Cleanup();
                            com.evritra.utilities.DesktopLogger.WriteLine($"App.UpdateManager_DownloadCompleted : Application and/or Language Update download failed with exit code : {resultDownload}");
                        }
                    }
                    else {
                        com.evritra.utilities.Update.UpdateManager.Instance.Cleanup();
                        if (((com.evritra.utilities.Update.UpdateManager.Instance.IsTriggeredByUser == true) 
                                    && (com.evritra.utilities.Update.UpdateManager.Instance.CancelledDownload == false))) {
                            DisplayMessage(resultDownload, ControlType.ApplicationUpdate);
                        }
                        com.evritra.utilities.DesktopLogger.WriteLine((("App.UpdateManager_DownloadCompleted : Application Update download failed" 
                                        + ((resultDownload != null) 
                                            ? $" with exit code : {resultDownload}" : ""))));
                    }
                }
                catch (System.Exception e) {
                    com.evritra.utilities.Update.UpdateManager.Instance.Cleanup();
                    com.evritra.utilities.DesktopLogger.WriteLine("App.UpdateManager_DownloadCompleted : Application and/or Language Update download failed.", e);
                    if ((resultDownload == null)) {
                        resultDownload = new com.evritra.utilities.CombinedReturnType() {
                                AutoUpdateResult = com.evritra.utilities.ReturnType.ERRORCANNOTDOWNLOADUPDATE};
                    }
                }
                finally {
                    UnRegisterUpdateEvents();
                    if (((CheckResultIsError(resultDownload) == true) 
                                && ((com.evritra.utilities.Update.UpdateManager.Instance.IsTriggeredByUser == true) 
                                && ((com.evritra.utilities.Update.UpdateManager.Instance.CancelledDownload == false) 
                                && com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.IsEnabled)))) {
                        com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.LogSelfUpdate(com.evritra.utilities.Update.AutoUpdateManager.Instance.VersionInfo, "FAILURE");
                    }
                }
            }
        }
        
        /// <summary>
        /// ResetLanguage
        /// </summary>
        private void ResetLanguage() {
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() => 
                        {
                            if ((languageManager.IsLanguageLoadedFromConfiguration == false)) {
                                languageManager.SetDefaultCulture();
                            }
                        }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        
        /// <summary>
        /// mainWindow_AppUpdateMenuClick.
        /// </summary>
        private void mainWindow_AppUpdateMenuClick() {
            try {
                if ((com.evritra.utilities.Update.UpdateManager.Instance.State == com.evritra.utilities.Update.UpdateState.Downloading)) {
                    if ((this == com.evritra.utilities.Update.UpdateManager.Instance.GetSource())) {
                        System.Windows.Threading.Dispatcher newSync = System.Windows.Application.Current.Dispatcher;
                        newSync.Invoke(new System.Action(() => 
                                    {
                                        if ((_updateDownloadViewer != null)) {
                                            if ((_updateDownloadViewer.WindowState == System.Windows.WindowState.Minimized)) {
                                                _updateDownloadViewer.WindowState = System.Windows.WindowState.Normal;
                                            }
                                            if (com.evritra.utilities.Update.UpdateManager.Instance.IsAsync) {
                                                _updateDownloadViewer.Show();
                                            }
                                            else {
                                                _updateDownloadViewer.ShowDialog();
                                            }
                                        }
                                    }), System.Windows.Threading.DispatcherPriority.Normal);
                    }
                }
                else if (((com.evritra.utilities.Update.UpdateManager.Instance.State == com.evritra.utilities.Update.UpdateState.None) 
                            || (com.evritra.utilities.Update.UpdateManager.Instance.State == com.evritra.utilities.Update.UpdateState.UpdateAvailable))) {
                    object source = com.evritra.utilities.Update.UpdateManager.Instance.GetSource();
                    if (((this == source) 
                                || (source == null))) {
                        if ((com.evritra.utilities.ConnectionUtility.CheckNetworkConnectivity() == false)) {
                            ShowMessage(ControlMode.Exception, com.evritra.utilities.Resources.Strings.Resource.Update_NetworkConnectionError, ControlType.ApplicationUpdate);
                        }
                        else {
                            RegisterUpdateEvents();
                            methodToProcessPostUpdate = null;
                            com.evritra.utilities.Update.UpdateManager.Instance.OnFirstRun = false;
                            com.evritra.utilities.Update.UpdateManager.Instance.Init(com.evritra.utilities.LanguageManager.Instance.CurrentRecoEngine.ToString());
                            // Process is Async
                            com.evritra.utilities.Update.UpdateManager.Instance.StartAsync(this, true);
                        }
                    }
                }
            }
            catch (System.Exception ex) {
                com.evritra.utilities.Update.LanguageUpdateManager.Instance.Cleanup();
                com.evritra.utilities.DesktopLogger.WriteLine("App.mainWindow_AppUpdateMenuClick : User click to check application update status failed.", ex);
            }
        }

        /// <summary>
        /// UpdateTimer_Tick
        /// </summary>
        private void UpdateTimer_Tick(object sender, System.EventArgs e) {
            try {
                if ((com.evritra.utilities.Update.UpdateManager.Instance.State == com.evritra.utilities.Update.UpdateState.None)) {
                    com.evritra.writeanywhere.Settings.SettingsManager.Instance.Set(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.AutoUpdateTimerLastChecked, System.DateTime.Now.ToString(), com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.WRITEitData);
                    if ((com.evritra.utilities.ConnectionUtility.CheckNetworkConnectivity() == false)) {
                        if ((_mainWindow != null)) {
                            string tipTitle = com.evritra.utilities.Resources.Strings.Resource.AutoUpdateTitle_Evritra + " " + com.evritra.utilities.Resources.Strings.Resource.Update_ApplicationUpdate;
                            _mainWindow.ShowTrayIconBalloonTip(1000, tipTitle, com.evritra.utilities.Resources.Strings.Resource.Update_NetworkConnectionError, System.Windows.Forms.ToolTipIcon.Warning, null);
                        }
                    }
                    else {
                        RegisterUpdateEvents();
                        methodToProcessPostUpdate = null;
                        com.evritra.utilities.Update.UpdateManager.Instance.OnFirstRun = false;
                        com.evritra.utilities.Update.UpdateManager.Instance.Init(com.evritra.utilities.LanguageManager.Instance.CurrentRecoEngine.ToString());
                        // Process is Async
                        com.evritra.utilities.Update.UpdateManager.Instance.StartAsync(this, false);
                    }
                }
            }
            catch (System.Exception ex) {
                com.evritra.utilities.DesktopLogger.WriteLine("App.UpdateTimer_Tick : Failed to process scheduled Application Update check.", ex);
            }
        }
        
        /// <summary>InvokeMainWindowInitialization</summary>
        private void InvokeMainWindowInitialization() {
            if ((_mainWindow == null)) {
                InitializeMainWindow();
            }
        }
        
        /// <summary>CheckIfMajorUpdate</summary>
        private bool CheckIfMajorUpdate(bool? isMajorUpdate) {
            if ((isMajorUpdate == null)) {
                return false;
            }
            return isMajorUpdate.Value;
        }
        
        /// <summary>CheckUserOptin</summary>
        private bool CheckUserOptin() {
            bool isOptinNeeded = false;
            string newApplicationVersion = "";
            if ((com.evritra.writeanywhere.Settings.SettingsManager.Instance.TryGet(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.NewApplicationVersion, out newApplicationVersion, com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.WRITEitData) == true)) {
                if ((string.IsNullOrWhiteSpace(newApplicationVersion) == true)) {
                    isOptinNeeded = true;
                }
            }
            else {
                isOptinNeeded = true;
            }
            return isOptinNeeded;
        }
        
        /// <summary>IsApplicationUpdated</summary>
        public bool IsApplicationUpdated(ref bool isMajorUpdate, ref bool isStartupIconRefreshNeeded) {
            bool? isAppUpdated = null;
            try {
                com.evritra.writeanywhere.Settings.SettingsManager.Instance.TryGet(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.ApplicationUpdated, out isAppUpdated, com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.WRITEitData);
                if (isAppUpdated.HasValue) {
                    if ((isAppUpdated.Value == true)) {
                        string oldApplicationVersion = "";
                        if (((com.evritra.writeanywhere.Settings.SettingsManager.Instance.TryGet(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.PreviousApplicationVersion, out oldApplicationVersion, com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.WRITEitData) == true) 
                                    && (string.IsNullOrEmpty(oldApplicationVersion) == false))) {
                            System.Version oldVer = new System.Version(oldApplicationVersion);
                            System.Version presentVer = com.evritra.writeanywhere.SettingsUtil.GetExecutingApplicationVersion();
                            if ((presentVer.CompareTo(oldVer) > 0)) {
                                isMajorUpdate = presentVer.Major > oldVer.Major;
                                isAppUpdated = true;
                                if (com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.IsEnabled) {
                                    string currentVersion = com.evritra.writeanywhere.SettingsUtil.GetExecutingApplicationVersion().ToString();
                                    string writeItVersion = oldApplicationVersion + " to " + currentVersion;
                                    com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.LogSelfUpdate(writeItVersion, "SUCCESS");
                                }
                            }
                        }
                    }
                }
                else if (string.IsNullOrWhiteSpace(OptInWindow.GetOptInDate()) == false) {
                    isMajorUpdate = true;
                    isAppUpdated = true;
                    isStartupIconRefreshNeeded = true;
                    if (com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.IsEnabled) {
                        string currentVersion = com.evritra.writeanywhere.SettingsUtil.GetExecutingApplicationVersion().ToString();
                        string writeItVersion = " to " + currentVersion;
                        com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.LogSelfUpdate(writeItVersion, "SUCCESS");
                    }
                }
                else {
                    ResetUpdateInfo();
                }
            }
            catch (System.Exception e) {
                com.evritra.utilities.DesktopLogger.WriteLine("IsApplicationUpdated : Failed to check is there was update triggered in last run.", e);
                isAppUpdated = false;
            }
            if ((isAppUpdated == null)) {
                return false;
            }
            return isAppUpdated.Value;
        }
        
        /// <summary>ResetUpdateInfo</summary>
        private void ResetUpdateInfo() {
            com.evritra.writeanywhere.Settings.SettingsManager.Instance.Set(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.ApplicationUpdated, false, com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.WRITEitData);
            com.evritra.writeanywhere.Settings.SettingsManager.Instance.Set(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.PreviousApplicationVersion, "", com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.WRITEitData);
        }
        
        /// <summary>NotifyUserAboutUpdate</summary>
        public void NotifyUserAboutUpdate(bool isMajorUpdate) {
            System.Version presentVer = com.evritra.writeanywhere.SettingsUtil.GetExecutingApplicationVersion();
            string successMessage = string.Format(com.evritra.utilities.Resources.Strings.Resource.Update_SuccessOnRestartMessage, presentVer.ToString());
            AppUpdateDetails updateDetails = new AppUpdateDetails(isMajorUpdate);
            updateDetails.ShowMessage(successMessage);
            ResetUpdateInfo();
        }
        
        /// <summary>RefreshStartupShortcut</summary>
        public void RefreshStartupShortcut() {
            try {
                bool startUpExists = com.evritra.writeanywhere.Core.Util.DeleteStartupShortcut();
                if ((startUpExists == true)) {
                    var fullFileName = System.Environment.ProcessPath;
                    string baseFileName = System.IO.Path.GetFileNameWithoutExtension(fullFileName);
                    string lnkPath = null;
                    string startupFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup);
                    if ((string.IsNullOrWhiteSpace(startupFolderPath) == false)) {
                        lnkPath = System.IO.Path.Combine(startupFolderPath, baseFileName + ".lnk");
                        com.evritra.writeanywhere.Core.Util.CreateStartupShortcut(lnkPath, fullFileName, "/autorun", null);
                    }
                }
            }
            catch (System.Exception e) {
                com.evritra.utilities.DesktopLogger.WriteLine("App.RefreshStartupShortcut : Failed to refresh the startup shortcut after major upgrade.", e);
            }
        }
        
        public async void InvokeUpdatesActivities() {
            CompletePendingApplicationUpdate();
            CheckUpdates();
        }
        
        private void RegisterUpdateEvents() {
            try {
                if ((appEventsRegistered == false)) {
                    com.evritra.utilities.Update.UpdateManager.Instance.CheckCompleted += new com.evritra.utilities.Update.OnCheckCompleted(UpdateManager_CheckCompleted);
                    com.evritra.utilities.Update.UpdateManager.Instance.DownloadProgressChanged += new com.evritra.utilities.Update.OnDownloadProgressChanged(UpdateManager_DownloadProgressChanged);
                    com.evritra.utilities.Update.UpdateManager.Instance.DownloadCompleted += new com.evritra.utilities.Update.OnDownloadCompleted(UpdateManager_DownloadCompleted);
                    appEventsRegistered = true;
                }
            }
            catch (System.Exception e) {
                com.evritra.utilities.DesktopLogger.WriteLine("App.RegisterUpdateEvents : Failed to Register Application Upgrade events.", e);
            }
        }
        
        private void UnRegisterUpdateEvents() {
            try {
                if ((appEventsRegistered == true)) {
                    com.evritra.utilities.Update.UpdateManager.Instance.CheckCompleted -= new com.evritra.utilities.Update.OnCheckCompleted(UpdateManager_CheckCompleted);
                    com.evritra.utilities.Update.UpdateManager.Instance.DownloadProgressChanged -= new com.evritra.utilities.Update.OnDownloadProgressChanged(UpdateManager_DownloadProgressChanged);
                    com.evritra.utilities.Update.UpdateManager.Instance.DownloadCompleted -= new com.evritra.utilities.Update.OnDownloadCompleted(UpdateManager_DownloadCompleted);
                    appEventsRegistered = false;
                }
            }
            catch (System.Exception e) {
                com.evritra.utilities.DesktopLogger.WriteLine("App.RegisterUpdateEvents : Failed to Register Application Upgrade events.", e);
            }
        }
        
        private void CheckUpdates() {
            RegisterUpdateEvents();
            System.TimeSpan rslt;
            System.DateTime now = System.DateTime.Now;
            rslt = now.Subtract(com.evritra.utilities.Update.AutoUpdateManager.Instance.AutoUpdateLastCheck);
            if ((rslt.TotalHours >= com.evritra.utilities.Update.AutoUpdateManager.Instance.AutoUpdateIntervalHours)) {
                com.evritra.writeanywhere.Settings.SettingsManager.Instance.Set(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.AutoUpdateTimerLastChecked, System.DateTime.Now.ToString(), com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.WRITEitData);
                if (com.evritra.utilities.ConnectionUtility.CheckNetworkConnectivity()) {
                    if (((_isAutomaticUpgradeSelected = IsAutomaticUpgradeSelected()) == true)) {
                        methodToProcessPostUpdate = new PostUpdateProcess(InvokeMainWindowInitialization);
                        com.evritra.utilities.Update.UpdateManager.Instance.OnFirstRun = false;
                        com.evritra.utilities.Update.UpdateManager.Instance.Init(com.evritra.utilities.LanguageManager.Instance.CurrentRecoEngine.ToString());
                        com.evritra.utilities.Update.UpdateManager.Instance.StartAsync(this, false);
                    }
                    else {
                        methodToProcessPostUpdate = new PostUpdateProcess(InvokeMainWindowInitialization);
                        com.evritra.utilities.Update.UpdateManager.Instance.OnFirstRun = true;
                        com.evritra.utilities.Update.UpdateManager.Instance.Init(com.evritra.utilities.LanguageManager.Instance.CurrentRecoEngine.ToString());
                        com.evritra.utilities.Update.UpdateManager.Instance.Start(this, false);
                    }
                }
            }
            InitUpdateTimer();
        }
        
        private void InitUpdateTimer() {
            if ((_updateTimer == null)) {
                _updateTimer = new System.Windows.Threading.DispatcherTimer();
                _updateTimer.Tick += new System.EventHandler(UpdateTimer_Tick);
                _updateTimer.Interval = new System.TimeSpan(com.evritra.utilities.Update.AutoUpdateManager.Instance.AutoUpdateIntervalHours, 0, 0);
            }
            _updateTimer.Start();
        }
        
        /// <summary>
        /// Warn the user about OS languages not being supported.
        /// </summary>
        private void WarnUserAboutOSLanguage(System.Globalization.CultureInfo bestCultureInfo, System.Globalization.CultureInfo sysCultureInfo) {
            bool needWarning = true;
            try {
                string previousWarnedDateTimeStr = com.evritra.writeanywhere.Settings.SettingsManager.Instance.Get<string>(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.UnsupportedOSLanguageDateWarned, com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.WRITEitData);
                System.DateTime previousWarnedDateTime = System.DateTime.Parse(previousWarnedDateTimeStr);
                int warningDaysForUnsupportedOSLanguage = com.evritra.writeanywhere.Settings.SettingsManager.Instance.Get<int>(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.WarningDaysForUnsupportedOSLanguage, com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.AppSettings);
                string previousSystemCultureInfoName = com.evritra.writeanywhere.Settings.SettingsManager.Instance.Get<string>(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.UnsupportedOSLanguageNameWarned, com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.WRITEitData);
                if (((System.DateTime.Now.CompareTo(previousWarnedDateTime.AddDays(warningDaysForUnsupportedOSLanguage)) >= 0) 
                            || ((sysCultureInfo != null) 
                            && (sysCultureInfo.Name.Equals(previousSystemCultureInfoName) == false)))) {
                    needWarning = true;
                }
                else {
                    needWarning = false;
                }
            }
            catch (System.Exception e) {
                com.evritra.utilities.DesktopLogger.WriteLine("App.WarnUserAboutOSLanguage : Failed while warning user about Unsupported OS language.", e);
            }
            if ((needWarning == true)) {
                System.Windows.MessageBox.Show(com.evritra.utilities.Resources.Strings.Resource.Language_Not_Supported, com.evritra.utilities.Resources.Strings.Resource.AppName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                if ((sysCultureInfo != null)) {
                    com.evritra.writeanywhere.Settings.SettingsManager.Instance.Set(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.UnsupportedOSLanguageDateWarned, System.DateTime.Now.ToString(), com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.WRITEitData);
                    com.evritra.writeanywhere.Settings.SettingsManager.Instance.Set(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.UnsupportedOSLanguageNameWarned, sysCultureInfo.Name, com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.WRITEitData);
                }
            }
        }
        
        private bool GetControlTypeByResult(com.evritra.utilities.CombinedReturnType checkResult, ref ControlType controlType) {
            bool upgradeAvailable = false;
            bool isAutomaticUpdate = false;
            bool isLanguageUpdate = false;
            if (((checkResult.AutoUpdateResult != com.evritra.utilities.ReturnType.UNKNOWN) 
                        && (checkResult.AutoUpdateResult != com.evritra.utilities.ReturnType.ERRORNOTUPDATED))) {
                isAutomaticUpdate = true;
            }
            if (((checkResult.LanguageUpdateResult != com.evritra.utilities.ReturnType.UNKNOWN) 
                        && (checkResult.LanguageUpdateResult != com.evritra.utilities.ReturnType.ERRORNOTUPDATED))) {
                isLanguageUpdate = true;
            }
            if ((isAutomaticUpdate && (isLanguageUpdate != false))) {
                controlType = ControlType.Both;
                upgradeAvailable = true;
            }
            else {
                if (isAutomaticUpdate) {
                    controlType = ControlType.ApplicationUpdate;
                    upgradeAvailable = true;
                }
                else {
                    if (isLanguageUpdate) {
                        controlType = ControlType.LanguageUpdate;
                        upgradeAvailable = true;
                    }
                }
            }
            return upgradeAvailable;
        }
        
        private bool GetControlTypeByAprroval(ref ControlType controlType) {
            bool upgradeAvailable = false;
            controlType = ControlType.Both;
            if (((com.evritra.utilities.Update.AutoUpdateManager.Instance.IsApprovedToRun == true) 
                        && (com.evritra.utilities.Update.LanguageUpdateManager.Instance.IsApprovedToRun == true))) {
                controlType = ControlType.Both;
                upgradeAvailable = true;
            }
            else {
                if ((com.evritra.utilities.Update.AutoUpdateManager.Instance.IsApprovedToRun == true)) {
                    controlType = ControlType.ApplicationUpdate;
                    upgradeAvailable = true;
                }
                else {
                    if ((com.evritra.utilities.Update.LanguageUpdateManager.Instance.IsApprovedToRun == true)) {
                        controlType = ControlType.LanguageUpdate;
                        upgradeAvailable = true;
                    }
                }
            }
            return upgradeAvailable;
        }
        
        private bool GetUserApprovals(com.evritra.utilities.CombinedReturnType checkResult) {
            bool isAutomaticUpdateApproved = false;
            if (((checkResult.AutoUpdateResult == com.evritra.utilities.ReturnType.SUCCESSNEWERVERSIONAVAILABLE) 
                        && (checkResult.LanguageUpdateResult == com.evritra.utilities.ReturnType.SUCCESSNEWERVERSIONAVAILABLE))) {
                isAutomaticUpdateApproved = ((com.evritra.utilities.Update.AutoUpdateManager.Instance.IsApprovedToRun == true) 
                            || com.evritra.utilities.Update.LanguageUpdateManager.Instance.IsApprovedToRun);
            }
            else {
                if ((checkResult.AutoUpdateResult == com.evritra.utilities.ReturnType.SUCCESSNEWERVERSIONAVAILABLE)) {
                    isAutomaticUpdateApproved = com.evritra.utilities.Update.AutoUpdateManager.Instance.IsApprovedToRun;
                }
                else {
                    if ((checkResult.LanguageUpdateResult == com.evritra.utilities.ReturnType.SUCCESSNEWERVERSIONAVAILABLE)) {
                        isAutomaticUpdateApproved = com.evritra.utilities.Update.LanguageUpdateManager.Instance.IsApprovedToRun;
                    }
                }
            }
            return isAutomaticUpdateApproved;
        }
        
        private void DelayUserNotification() {
            bool userBusy = (CheckIfUserInteracting() || IsWindowOpen());
            while (userBusy) {
                System.Threading.Thread.Sleep(TIMEDELAYUSERNOTIFICATION);
                userBusy = (CheckIfUserInteracting() || IsWindowOpen());
            }
        }
        
        public async void CompletePendingApplicationUpdate() {
            com.evritra.utilities.Update.UpdateManager.Instance.Init(com.evritra.utilities.LanguageManager.Instance.CurrentRecoEngine.ToString());
            com.evritra.utilities.Update.UpdateManager.Instance.Cleanup();
        }
        
        private bool IsAutomaticUpgradeSelected() {
            bool? auto_Upgrade_Mode = null;
            if ((com.evritra.writeanywhere.Settings.SettingsManager.Instance.TryGet(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.AutoUpdate_Upgrade_Mode, out auto_Upgrade_Mode, com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.WRITEitData) != true)) {
                auto_Upgrade_Mode = false;
            }
            if ((auto_Upgrade_Mode == null)) {
                return false;
            }
            return auto_Upgrade_Mode.Value;
        }
        
        private bool IsWindowOpen(string name = "") {
            bool result = false;
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() => 
                        {
                            foreach (System.Windows.Window window in System.Windows.Application.Current.Windows) {
                                if ((window != null)) {
                                    if (window.IsActive) {
                                        result = true;
                                        break;
                                    }
                                }
                            }
                        }));
            return result;
        }
        
        private bool CheckIfUserInteracting() {
            bool userInteracting = false;
            if ((_mainWindow != null)) {
                if (_mainWindow.IndicatorsVisible) {
                    userInteracting = true;
                }
                else {
                    userInteracting = false;
                }
            }
            return userInteracting;
        }
        
        private string GetMessageForReturnType(com.evritra.utilities.ReturnType checkResult, ControlType controlType = ControlType.ApplicationUpdate) {
            string message = string.Empty;
            switch (checkResult) {
                case com.evritra.utilities.ReturnType.ERRORNOTUPDATED:
                    if ((controlType == ControlType.LanguageUpdate)) {
                        message = com.evritra.utilities.Resources.Strings.Resource.LangUpdate_NoUpdate;
                    }
                    else {
                        message = com.evritra.utilities.Resources.Strings.Resource.Update_NoUpdate;
                    }
                    break;
                case com.evritra.utilities.ReturnType.ERRORINVALIDURIXMLFILE:
                    message = com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_UpdateXmlError;
                    break;
                case com.evritra.utilities.ReturnType.ERRORINVALIDURI:
                    message = com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_UpdateXmlUriError;
                    break;
                case com.evritra.utilities.ReturnType.ERRORINVALIDURIXMLFILESIGN:
                    message = com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_UpdateXmlSignedError;
                    break;
                case com.evritra.utilities.ReturnType.ERRORINVALIDXMLFILE:
                    message = com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_UpdateXmlValuesError;
                    break;
                case com.evritra.utilities.ReturnType.ERRORCHECKSUM:
                    message = com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_UpdateChecksumError;
                    break;
                case com.evritra.utilities.ReturnType.ERRORINVALIDXMLFILESIGN:
                    if ((controlType == ControlType.LanguageUpdate)) {
                        message = com.evritra.utilities.Resources.Strings.Resource.LangUpdate_UpdateSignedError;
                    }
                    else {
                        message = com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_UpdateSignedError;
                    }
                    break;
                case com.evritra.utilities.ReturnType.ERRORINVALIDURIFILE:
                    message = com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_UpdateURLError;
                    break;
                case com.evritra.utilities.ReturnType.ERRORCANNOTCHECKUPDATE:
                    if ((controlType == ControlType.LanguageUpdate)) {
                        message = com.evritra.utilities.Resources.Strings.Resource.LangUpdate_CheckFailureMessage;
                    }
                    else {
                        message = com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_CheckFailureMessage;
                    }
                    break;
                case com.evritra.utilities.ReturnType.ERRORCANNOTDOWNLOADUPDATE:
                    if ((controlType == ControlType.LanguageUpdate)) {
                        message = com.evritra.utilities.Resources.Strings.Resource.LangUpdate_UpdateDownloadError;
                    }
                    else {
                        message = com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_UpdateDownloadError;
                    }
                    break;
                default:
                    message = null;
                    break;
            }
            return message;
        }
        
        private void DisplayMessage(com.evritra.utilities.CombinedReturnType combinedResult, ControlType controlType = ControlType.ApplicationUpdate) {
            string message = "";
            com.evritra.utilities.ReturnType checkResult = com.evritra.utilities.ReturnType.UNKNOWN;
            if ((combinedResult != null)) {
                message = GetMessageForReturnType(combinedResult.AutoUpdateResult, ControlType.ApplicationUpdate);
                checkResult = combinedResult.AutoUpdateResult;
            }
            if ((string.IsNullOrEmpty(message) == false)) {
                if (checkResult.ToString().StartsWith("ERROR")) {
                    ShowMessage(ControlMode.Exception, message, controlType);
                }
                else {
                    ShowMessage(ControlMode.Information, message, controlType);
                }
            }
        }
        
        private bool CheckResultIsError(com.evritra.utilities.CombinedReturnType combinedResult) {
            com.evritra.utilities.ReturnType checkResult = com.evritra.utilities.ReturnType.UNKNOWN;
            if ((combinedResult != null)) {
                checkResult = combinedResult.AutoUpdateResult;
            }
            return checkResult.ToString().StartsWith("ERROR");
        }
        
        private com.evritra.utilities.Update.Status GetStatus(com.evritra.utilities.Update.UpdateState state) {
            com.evritra.utilities.Update.Status status = com.evritra.utilities.Update.Status.Initializing_Download_Checking;
            switch (state) {
                case com.evritra.utilities.Update.UpdateState.None:
                case com.evritra.utilities.Update.UpdateState.Complete:
                    status = com.evritra.utilities.Update.Status.Initializing_Download_Checking;
                    break;
                case com.evritra.utilities.Update.UpdateState.Checking:
                case com.evritra.utilities.Update.UpdateState.Downloading:
                case com.evritra.utilities.Update.UpdateState.Error:
                    status = com.evritra.utilities.Update.Status.Started_In_Progress;
                    break;
                case com.evritra.utilities.Update.UpdateState.UpdateAvailable:
                case com.evritra.utilities.Update.UpdateState.UpdateReady:
                    status = com.evritra.utilities.Update.Status.Success;
                    break;
                case com.evritra.utilities.Update.UpdateState.CheckError:
                case com.evritra.utilities.Update.UpdateState.DownloadError:
                    status = com.evritra.utilities.Update.Status.ErrorInProcess;
                    break;
            }
            return status;
        }
        
        private System.Windows.MessageBoxResult ShowStatus(ControlMode mode, string headerMessage, ControlType controlType, com.evritra.utilities.CombinedReturnType results) {
            System.Windows.MessageBoxResult msgResult = System.Windows.MessageBoxResult.None;
            com.evritra.utilities.Update.ApplicationUpdateStatus appUpdateStatus = new com.evritra.utilities.Update.ApplicationUpdateStatus() {
                    AutoUpdateDetails = new com.evritra.utilities.Update.UdpateStatusDetails() {
                            Message = GetMessageForReturnType(results.AutoUpdateResult, ControlType.ApplicationUpdate), 
                            Status = GetStatus(com.evritra.utilities.Update.AutoUpdateManager.Instance.State)}, 
                    LanguageUpdateDetails = new com.evritra.utilities.Update.UdpateStatusDetails() {
                            Message = GetMessageForReturnType(results.LanguageUpdateResult, ControlType.ApplicationUpdate), 
                            Status = GetStatus(com.evritra.utilities.Update.LanguageUpdateManager.Instance.State)}};
            bool needValidation = true;
            if ((com.evritra.utilities.Update.UpdateManager.Instance.IsTriggeredByUser == false)) {
                if (((mode == ControlMode.CheckUpdate) 
                            && ((results.AutoUpdateResult == com.evritra.utilities.ReturnType.SUCCESSNEWERVERSIONAVAILABLE) 
                            || (results.LanguageUpdateResult == com.evritra.utilities.ReturnType.SUCCESSNEWERVERSIONAVAILABLE)))) {
                    needValidation = true;
                }
                else if (((mode == ControlMode.RunUpdate) 
                            && ((results.AutoUpdateResult == com.evritra.utilities.ReturnType.SUCCESSDOWNLOADED) 
                            || (results.LanguageUpdateResult == com.evritra.utilities.ReturnType.SUCCESSDOWNLOADED)))) {
                    needValidation = true;
                }
                else {
                    needValidation = false;
                }
            }
            if ((needValidation == true)) {
                System.Windows.Threading.Dispatcher syncObj = System.Windows.Application.Current.Dispatcher;
                syncObj.Invoke(new System.Action(() => 
                            {
                                MultiUpgradeViewer controlClone = new MultiUpgradeViewer(mode, controlType, ((_mainWindow != null) 
                                                ? System.Windows.Window.GetWindow(_mainWindow) : null));
                                controlClone.Tag = this;
                                msgResult = controlClone.ShowStatus(appUpdateStatus, headerMessage, true);
                            }), System.Windows.Threading.DispatcherPriority.Normal);
            }
            return msgResult;
        }
        
        private System.Windows.MessageBoxResult ShowMessageWithResult(ControlMode mode, string message, ControlType controlType = ControlType.Both) {
            System.Windows.MessageBoxResult msgResult = System.Windows.MessageBoxResult.None;
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() => 
                        {
                            AutoUpgradeViewer messageControl = new AutoUpgradeViewer(mode, controlType);
                            messageControl.Owner = _mainWindow;
                            msgResult = messageControl.ShowMessage(message);
                        }), System.Windows.Threading.DispatcherPriority.Normal);
            return msgResult;
        }
        
        private void ShowMessage(ControlMode mode, string message, ControlType controlType = ControlType.ApplicationUpdate) {
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() => 
                        {
                            if ((mode == ControlMode.Exception)) {
                                AutoUpgradeViewer messageControl = new AutoUpgradeViewer(mode, controlType);
                                messageControl.Owner = _mainWindow;
                                messageControl.ShowMessage(message);
                            }
                            else {
                                System.Windows.Forms.ToolTipIcon iconType = System.Windows.Forms.ToolTipIcon.Info;
                                string tipTitle = com.evritra.utilities.Resources.Strings.Resource.AutoUpdateTitle_Evritra;
                                if ((ControlType.LanguageUpdate == controlType)) {
                                    tipTitle = $"{tipTitle} {com.evritra.utilities.Resources.Strings.Resource.LangUpdate_Header}";
                                }
                                else {
                                    tipTitle = $"{tipTitle} {com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_Header}";
                                }
                                if ((_mainWindow != null)) {
                                    _mainWindow.ShowTrayIconBalloonTip(1000, tipTitle, message, iconType, null);
                                }
                            }
                        }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        
        public App() {
            try {
                this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
                System.AppDomain.CurrentDomain.UnhandledException += new System.UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            }
            catch (System.Exception ex) {
                this.handleException(ex);
            }
        }
        
        protected override void OnStartup(System.Windows.StartupEventArgs e) {
            base.OnStartup(e);
            bool needMainWindow = false;
            try {
                com.evritra.utilities.DesktopLogger.Initialize(com.evritra.writeanywhere.Settings.SettingsManager.Instance);
                if ((this.ProcessAnyCommandLine(e) == false)) {
                    needMainWindow = this.CheckForSingleInstance();
                    if ((needMainWindow == false)) {
                        // Let other instance know.
                        this.PostMessage(1124, new System.IntPtr(1), new System.IntPtr(0));
                    }
                }
                if ((needMainWindow == false)) {
                    this.Close();
                }
                else {
                    this.InitLanguage();
                    this.InvokeMainWindowInitialization();
                }
            }
            catch (System.Exception ex) {
                com.evritra.utilities.DesktopLogger.WriteLine("App.OnStartup : Failed to start up the WRITEit instance.", ex);
            }
        }
        
        /// <summary>
        /// Event raised just before application exits.
        /// </summary>
        protected override void OnExit(System.Windows.ExitEventArgs e) {
            //Release mutex(if any) and close it
            try {
                if (this.mInstanceMutex != null) {
                    this.mInstanceMutex.ReleaseMutex();
                }
            }
            catch {
                    //do nothing
            }
            finally {
                try {
                    if (this.mInstanceMutex != null) {
                        this.mInstanceMutex.Close();
                        this.mInstanceMutex = null;
                    }
                }
                catch {
                    //do nothing
                }
            }

            com.evritra.utilities.Update.AutoUpdateManager.Instance.Stop();
            if (((_updateTimer != null) 
                        && _updateTimer.IsEnabled)) {
                _updateTimer.Stop();
            }
            if ((EXITCODE_RESTART != e.ApplicationExitCode)) {
                // base version of OnExit() should always be called
                base.OnExit(e);
                return;
            }
            try {
                // If a .cmd file exists beside the app executable then run that, else run the app executable itself
                // The program's executable (the assembly itself is WRITEit.dll beside it).
                string cmdFileName = (System.Environment.ProcessPath + ".cmd");
                string argList = !string.IsNullOrEmpty(this._restartArguments) ? this._restartArguments : null;
                if (System.IO.File.Exists(cmdFileName)) {
                    com.evritra.writeanywhere.Core.Util.RunProgramNoWindow(cmdFileName, argList, false);
                }
                else {
                    com.evritra.writeanywhere.Core.Util.RunProgramNoWindow(System.Environment.ProcessPath, argList, false);
                }
                // Sleep for enough time to allow the new instance of app to load its
                // resources and file locks, etc. before the current instance exits.
                System.Threading.Thread.Sleep(1000);
                e.ApplicationExitCode = 0;
                // base version of OnExit() should always be called
                base.OnExit(e);
            }
            catch (System.Exception pex) {
                // Log the exception to a file since DebugLogger may not have been initialized
                try {
                    System.IO.File.WriteAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "WRITEit.log"), "RunProgram Exception: " + pex.ToString());
                }
                catch {
                }
            }
        }
        
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            com.evritra.utilities.Update.AutoUpdateManager.Instance.Stop();
            if (((_updateTimer != null) 
                        && _updateTimer.IsEnabled)) {
                _updateTimer.Stop();
            }
            this.handleException(e.Exception);
            e.Handled = true;
        }
        
        private void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e) {
            try {
                this.handleException(((System.Exception)(e.ExceptionObject)));
                com.evritra.utilities.Update.AutoUpdateManager.Instance.Stop();
                if (((_updateTimer != null) 
                            && _updateTimer.IsEnabled)) {
                    _updateTimer.Stop();
                }
            }
            catch (System.Exception ex) {
                this.handleException(ex);
            }
        }
        
        private void InitLanguage() {
            this.languageManager = com.evritra.utilities.LanguageManager.Instance;
            if ((this.languageManager.IsLanguageLoadedFromConfiguration == false)) {
                if ((this.languageManager.IsLanguageSupported == false)) {
                    this.languageManager.SetSystemCulture();
                    // Warn initially at log-on is good.
                    this.WarnUserAboutOSLanguage(this.languageManager.BestFitCultureInfo, this.languageManager.SystemCultureInfo);
                    this.languageManager.SetDefaultCulture();
                }
                else {
                    this.languageManager.SetBestFitCulture();
                    com.evritra.writeanywhere.Settings.SettingsManager.Instance.Set(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.UnsupportedOSLanguageDateWarned, "", com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.WRITEitData);
                    com.evritra.writeanywhere.Settings.SettingsManager.Instance.Set(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.UnsupportedOSLanguageNameWarned, "", com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.WRITEitData);
                }
            }
            else {
                this.languageManager.SetConfiguredCulture();
            }
        }
        
        /// <summary>
        /// Create and load the main window of the application.
        /// </summary>
        private void InitializeMainWindow() {
            try {
                this._mainWindow = new MainWindow();
                this._mainWindow.AppUpdateMenuClick += new com.evritra.writeanywhere.app.MainWindow.OnApplicationUpdateMenuClick(this.mainWindow_AppUpdateMenuClick);
            }
            catch (System.Exception ex) {
                com.evritra.utilities.DesktopLogger.WriteLine("Exception while loading the Main page of the application.", ex);
            }
        }
        
        /// <summary>
        /// Closes this instance.
        /// </summary>
        private void Close() {
            this.Properties[FLAG_QUIT] = true;
            this.Shutdown();
        }
        
        /// <summary>
        /// Get the exclusive lock using <see cref="System.Threading.Mutex"/>
        /// </summary>
        /// <returns></returns>
        /// <remarks>Creat the mutex with the unique name and exit duplicating this
        /// app instance by return application's <see cref="System.Threading.Mutex"/> created flag.</remarks>
        private bool CheckForSingleInstance() {
            bool createdNew = false;
            string mutexName = App.MUTEX_NAME;
            this.mInstanceMutex = new System.Threading.Mutex(true, mutexName, out createdNew);
            return createdNew;
        }
        
        /// <summary>
        /// Enumerates windows
        /// </summary>
        private bool EnumWindowsProc(System.IntPtr hWnd, System.IntPtr lParam) {
            int capacity = 256;
            System.Text.StringBuilder sb = new System.Text.StringBuilder(capacity);
            int count = com.evritra.writeanywhere.Core.Native.GetWindowText(hWnd, sb, capacity);
            if ((count <= 0)) {
                return true;
            }
            // Continue enumeration
            string windowText = sb.ToString();
            if ((windowText != App.MAINWINDOW_NAME)) {
                return true;
            }
            // Continue enumeration
            int wStyle = com.evritra.writeanywhere.Core.Native.GetWindowLong(hWnd, ((int)(com.evritra.writeanywhere.Core.Native.GWL.USERDATA)));
            if ((wStyle == com.evritra.writeanywhere.app.App.FLAG_MAINWINDOW)) {
                mMainWndHandle = hWnd;
                return false;
            }
            return true;
        }
        
        private System.IntPtr GetMainWindowHandle() {
            mMainWndHandle = System.IntPtr.Zero;
            com.evritra.writeanywhere.Core.Native.EnumWindowsProc proc = new com.evritra.writeanywhere.Core.Native.EnumWindowsProc(this.EnumWindowsProc);
            com.evritra.writeanywhere.Core.Native.EnumWindows(proc, System.IntPtr.Zero);
            return mMainWndHandle;
        }
        
        private void PostMessage(int msg, System.IntPtr wParam, System.IntPtr lParam) {
            System.IntPtr mainWindowHandle = GetMainWindowHandle();
            if (mainWindowHandle != System.IntPtr.Zero) {
                com.evritra.writeanywhere.Core.Native.PostMessage(mainWindowHandle, msg, wParam, lParam);
            }
        }
        
        private bool ProcessAnyCommandLine(System.Windows.StartupEventArgs e) {
            bool exiting = false;
            try {
                this.Properties[FLAG_RESTART] = null;
                for (int i = 0; (i < e.Args.Length); i++) {
                    string arg = e.Args[i].ToLower();
                    if ((arg == "/kill")) {
                        exiting = true;
                        // Since we will be going down, unpin WRITEit to prevent duplicate taskbar icons
                        com.evritra.writeanywhere.Core.TaskbarIcon.UnpinFromTaskbar(System.Environment.ProcessPath);
                        System.IntPtr mainWindowHandle = GetMainWindowHandle();
                        if ((mainWindowHandle != System.IntPtr.Zero)) {
                            com.evritra.writeanywhere.Core.Native.SendMessage(mainWindowHandle, ((int)(com.evritra.writeanywhere.Core.Native.WM.CLOSE)), System.IntPtr.Zero, System.IntPtr.Zero);
                            // Until SendMessage() can be made synchronous, based on the Main Window's WM_CLOSE handling,
                            // can't run the restart "start" until the current instance has really closed, so pause a second.
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    else {
                        if ((arg == "/postmsg")) {
                            exiting = true;
                            int[] values = new int[3];
                            int jEnd = (++i + 3);
                            if ((jEnd > e.Args.Length)) {
                                jEnd = (e.Args.Length - i);
                            }
                            else {
                                jEnd = 3;
                            }
                            for (int j = 0; (j < jEnd); j++) {
                                values[j] = System.Convert.ToInt32(e.Args[(i + j)]);
                            }
                            i = (i + jEnd - 1);
                            if ((values[0] != 0)) {
                                this.PostMessage(values[0], new System.IntPtr(values[1]), new System.IntPtr(values[2]));
                            }
                        }
                        else {
                            if ((string.Compare("/start", arg, true, System.Globalization.CultureInfo.InvariantCulture) == 0)) {
                                this.Properties[FLAG_RESTART] = true;
                            }
                            else {
                                if ((string.Compare("/autorun", arg, true, System.Globalization.CultureInfo.InvariantCulture) == 0)) {
                                    this.Properties[FLAG_AUTORUN] = true;
                                }
                                else {
                                    if ((string.Compare("/textinput", arg, true, System.Globalization.CultureInfo.InvariantCulture) == 0)) {
                                        this.Properties[FLAG_TEXTINPUT_EANBLE] = true;
                                    }
                                    else {
                                        if ((string.Compare("/ppi", arg, true, System.Globalization.CultureInfo.InvariantCulture) == 0)) {
                                            exiting = true;
                                            // PPI will not execute unless previous instance is completely released. Sleep 2 seconds to give it time to release.
                                            if (com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.IsEnabled) {
                                                com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics.GetCurrentDeviceMode();
                                                com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.LogAppInstalled(com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics.AppStatusState.Uninstall.ToString(), deviceMode);
                                                System.Threading.Thread.Sleep(2000);
                                            }
                                        }
                                        else {
                                            if ((string.Compare("/installed", arg, true, System.Globalization.CultureInfo.InvariantCulture) == 0)) {
                                                exiting = true;
                                                // Installed metric will not execute unless previous instance is completely released. Sleep 2 seconds to give it time to release.
                                                if (com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.IsEnabled) {
                                                    com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics.GetCurrentDeviceMode();
                                                    com.evritra.utilities.writeit.metrics.WRITEitMetricsManager.Instance.LogAppInstalled(com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics.AppStatusState.Install.ToString(), deviceMode);
                                                    System.Threading.Thread.Sleep(2000);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex) {
                com.evritra.utilities.DesktopLogger.WriteLine("Exception while killing the instance through command line argument.", ex);
            }
            return exiting;
        }
        
        /// <summary>
        /// Handles the exceptions and shuts down the app
        /// </summary>
        private void handleException(System.Exception e) {
            com.evritra.utilities.DesktopLogger.WriteLine("This is an unhandled exception", e);
            System.Windows.MessageBox.Show(com.evritra.utilities.Resources.Strings.Resource.ExceptionMsg, com.evritra.utilities.Resources.Strings.Resource.AppName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            System.IntPtr mainWindowHandle = GetMainWindowHandle();
            if ((mainWindowHandle != System.IntPtr.Zero)) {
                com.evritra.writeanywhere.Core.Native.PostMessage(mainWindowHandle, ((int)(com.evritra.writeanywhere.Core.Native.WM.CLOSE)), System.IntPtr.Zero, System.IntPtr.Zero);
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (this._contentLoaded) {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/WRITEit;component/app.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.STAThreadAttribute()]
        public static void Main() {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
        
        public delegate void PostUpdateProcess();
    }
}
