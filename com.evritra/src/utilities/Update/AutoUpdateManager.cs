/*
 * Runs the application's self-update cycle through one shared instance. It reads the update source
 * and check interval from app settings, then checks a remote manifest on a background worker. It
 * downloads the setup file to a fixed temp path with a WebClient, validates the file when the
 * download completes, and launches it silently through cmd.exe. The steps must run in order:
 * DownLoadUpdate needs _autoUpdateDetails from a successful CheckUpdate, and RunUpdate launches a
 * setup only after download completion has set downloadedSetupPath. State and progress go into
 * fields inherited from UpdateManagerBase, and the download callbacks share a static lock while
 * they report through the DownloadCompleted and DownloadProgressChanged events.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.ComponentModel;
using System.Configuration;
using com.evritra.writeanywhere;
using System.Diagnostics;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;

namespace com.evritra.utilities.Update
{
    public class AutoUpdateManager : UpdateManagerBase
    {
        /// <summary>
        /// Static lock shared by both WebClient callbacks, so progress handling and completion
        /// handling do not run at the same time.
        /// </summary>
        private static object LOCKOBJECT = new object();
        /// <summary>
        /// Built eagerly by the static initializer, so the constructor's LoadSettings and temp-path
        /// setup run once per process.
        /// </summary>
        private static AutoUpdateManager _instance = new AutoUpdateManager();

        public const string CMDLINEEXECUTABLEPATH = @"C:\Windows\System32\cmd.exe";
        public const string CMDTORUNSETUP = @"/c ";
        /// <summary>
        /// The text inside the escaped quotes reaches the setup as a single argument holding the
        /// msiexec options for a quiet install with no restart.
        /// </summary>
        public const string ARGSTORUNSETUPSILENTMODE = @" /s /v"" /qn /norestart REBOOT=ReallySuppress""";
        /// <summary>
        /// Same as the line above plus AUTOLAUNCH=1; RunUpdate uses this variant.
        /// </summary>
        public const string ARGSTORUNSETUPSILENTMODEWITHRESTART = @" /s /v"" /qn /norestart REBOOT=ReallySuppress AUTOLAUNCH=1""";

        public override event OnCheckCompleted CheckCompleted;
        public override event OnDownloadCompleted DownloadCompleted;
        public override event OnDownloadProgressChanged DownloadProgressChanged;

        /// <summary>
        /// LoadSettings replaces this value and adds a leading underscore unless
        /// AutoUpdateUtil.IsEvritraSystem() returns true.
        /// </summary>
        private string _updateXmlFileName = "Update-3.xml";
        private Thread _updateThread;
        private BackgroundWorker _downloadWorker;
        private BackgroundWorker _upgradeCheckWorker;
        private UpdateDetail _autoUpdateDetails;
        /// <summary>
        /// Hours between checks; LoadSettings turns a configured 0 back into 24.
        /// </summary>
        private int _autoUpdateIntervalHours = 24;
        /// <summary>
        /// Starts as construction time; LoadSettings overwrites it with the stored
        /// AutomaticUpdateCheckDateTime user setting when one exists.
        /// </summary>
        private DateTime _autoUpdateLastCheck = DateTime.Now;
        
        private bool isApprovedToRun = false;

        /// <summary>
        /// One fixed temp file for every download, so each new download overwrites the previous
        /// one, and DeleteTempFiles removes it.
        /// </summary>
        private string _tempUpdateSetupPath;
        /// <summary>
        /// Taken from the manifest version after a successful check; it stays empty until then.
        /// </summary>
        private string ToVersion = string.Empty;
        /// <summary>
        /// Set by AutoUpdateUtil.CheckValidSetup when a download completes; RunUpdate launches
        /// nothing while it is null or empty.
        /// </summary>
        private string downloadedSetupPath;
        #region *** Method Members ***

        //  Opertions to support singleton pattern
        public static AutoUpdateManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Gets the IntervalHours
        /// </summary>
        public int AutoUpdateIntervalHours
        {
            get { return _autoUpdateIntervalHours; }
        }

        public DateTime AutoUpdateLastCheck
        {
            get { return _autoUpdateLastCheck; }
        }

        public bool IsApprovedToRun
        {
            get { return isApprovedToRun; }
            set { isApprovedToRun = value; }
        }

        /// <summary>
        /// Read fresh on each access from the running assembly's version; it is an empty string
        /// when no version is available.
        /// </summary>
        private string FromVersion
        {
            get
            {
                Version version = SettingsUtil.GetExecutingApplicationVersion();
                if (null != version)
                {
                    return version.ToString();
                }
                return string.Empty;
            }
        }

        public string VersionInfo
        {
            get
            {
                if (!string.IsNullOrEmpty(FromVersion) && !string.IsNullOrEmpty(FromVersion))
                {
                    return FromVersion + " to " + ToVersion;
                }
                else if (!string.IsNullOrEmpty(FromVersion))
                {
                    return FromVersion + " to ";
                }
                else if (!string.IsNullOrEmpty(ToVersion))
                {
                    return " to " + ToVersion;
                }
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Private constructor, so _instance is the only object; settings are loaded before the
        /// temp path is fixed.
        /// </summary>
        private AutoUpdateManager()
        {
            LoadSettings();
            // The temp file name is constant, so repeated runs reuse the same location.
            _tempUpdateSetupPath = Path.Combine(Path.GetTempPath(), "WRITE_F75549BD-375C-4CB2-8EA5-F348D459BC70_it.exe");

        }

        /// <summary>
        /// Starts the AutoUpgradeManager agent
        /// </summary>
        public void Start(object source)
        {
            try
            {
                // Only one update thread at a time. An earlier one has only queued its check, so
                // it is dropped before the new one starts.
                if (_updateThread != null)
                {
                    _updateThread = null;
                }
                // _source is stored before the thread starts because the check worker's
                // CheckUpdate call reads it later.
                _source = source;
                // The thread only queues the check on _upgradeCheckWorker and then ends; the check
                // itself runs on the worker's thread.
                _updateThread = new Thread(new ThreadStart(RunAutoUpgrade));
                _updateThread.Name = "Run Application Update";
                // A background thread does not keep the process alive when the application exits.
                _updateThread.IsBackground = true;
                _updateThread.SetApartmentState(ApartmentState.STA);
                _updateThread.Start();
            }
            catch (Exception ex)
            {
                // Failures are only logged; the caller gets no error.
                DesktopLogger.WriteLine("AutoUpgradeManager.Start : Failed to start application upgrade process.", ex);
            }
        }
        /// <summary>
        /// Stops the AutoUpgradeManager agent
        /// </summary>
        public void Stop()
        {
            // Disposes both workers and drops the thread reference; it does not touch a WebClient
            // download that is in progress.
            try
            {
                if (_upgradeCheckWorker != null)
                {
                    _upgradeCheckWorker.Dispose();
                }
                if (_downloadWorker != null)
                {
                    _downloadWorker.Dispose();
                }
                if (_updateThread != null)
                {
                    _updateThread = null;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("AutoUpgradeManager.Stop : Failed to stop application upgrade process.", ex);
            }
        }

        /// <summary>
        /// Runs DownLoadUpdate on _downloadWorker and returns INFO_SETUP_DOWNLOADING at once. The
        /// DoWork delegate writes its result into the captured local only after this method has
        /// returned, so callers must follow DownloadCompleted or State for the outcome. The handler
        /// is attached only when the worker is first created, so it keeps the source passed on that
        /// first call.
        /// </summary>
        public ReturnType DownLoadLanguagePackAsync(Object source,string language = "")
        {
            ReturnType result = ReturnType.Unknown;
            try
            {
                // State is set before the worker starts, so anyone polling State sees a download
                // right away.
                _state = UpdateState.DownloadingUpdate;
                DesktopLogger.WriteLine("AutoUpgradeManager.DownloadUpdatesAsync : Current thread name : " + Thread.CurrentThread.Name);
                if (_upgradeCheckWorker != null)
                {
                    _upgradeCheckWorker.Dispose();
                }
                if (_downloadWorker == null)
                {
                    _downloadWorker = new BackgroundWorker();
                    _downloadWorker.WorkerSupportsCancellation = true;
                    _downloadWorker.DoWork += delegate(object s, DoWorkEventArgs e)
                    {
                        result = DownLoadUpdate(source);
                    };
                }
                else if (_downloadWorker.IsBusy)
                {
                    // CancelAsync only asks for a stop; DownLoadUpdate never checks
                    // CancellationPending, so a busy worker keeps running and the IsBusy test
                    // below starts no second run.
                    _downloadWorker.CancelAsync();
                }
                if (!_downloadWorker.IsBusy)
                {
                    _downloadWorker.RunWorkerAsync();
                }
                result = ReturnType.INFO_SETUP_DOWNLOADING;
            }
            catch (Exception ex)
            {
                // On failure the worker is cancelled and disposed, then the exception is logged
                // and rethrown to the caller.
                if (_downloadWorker != null)
                {
                    _downloadWorker.CancelAsync();
                    _downloadWorker.Dispose();
                }
                DesktopLogger.WriteLine("AutoUpgradeManager.DownloadUpdatesAsync : Failed to download application updates.", ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Only resets State; Cleanup also deletes the temp file and releases the WebClient.
        /// </summary>
        public void ResetState()
        {
            _state = UpdateState.NotRunning;
        }

        /// <summary>
        /// Only asks the WebClient to stop; Client_DownloadFileCompleted then sees e.Cancelled,
        /// deletes the partial file and reports ERROR_UPGRADE_DOWNLOAD.
        /// </summary>
        public override void DownloadUpdatesCancelAsync(object source)
        {
            if (webClientToDownload != null)
            {
                webClientToDownload.CancelAsync();
            }
        }

        /// <summary>
        /// Launches the validated setup and records the update in user settings and, when enabled,
        /// in metrics. The launch is fire-and-forget, so the returned INFO_UPGRADE_RUNNING means
        /// the setup was started, not that it finished.
        /// </summary>
        public override CombinedReturnType RunUpdate(object source)
        {

            DesktopLogger.WriteLine("AutoUpgradeManager.RunUpdates : Running application updates.");
            CombinedReturnType autoUpgradeReturn = new CombinedReturnType();
            try
            {
                _state = UpdateState.RunningUpdates;
                if(_downloadWorker!=null)
                {
                    _downloadWorker.Dispose();
                }
                // Without a validated setup path the method returns a CombinedReturnType left at
                // its defaults, and State stays RunningUpdates.
                if (!string.IsNullOrEmpty(downloadedSetupPath))
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = CMDLINEEXECUTABLEPATH,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                    };

                    // Example: a path of C:\Temp\s.exe gives /c ""C:\Temp\s.exe" /s /v" /qn
                    // /norestart REBOOT=ReallySuppress AUTOLAUNCH=1""; cmd removes the outermost
                    // pair of quotes and runs the quoted path with the remaining arguments.
                    string args = CMDTORUNSETUP + "\"\"" + downloadedSetupPath + "\"" + ARGSTORUNSETUPSILENTMODEWITHRESTART + "\"";
                    startInfo.Arguments = args;
                    // Process.Start returns without waiting for the setup to exit.
                    Process.Start(startInfo);
                    autoUpgradeReturn.AutoUpdateResult = ReturnType.INFO_UPGRADE_RUNNING;
                    DesktopLogger.WriteLine("AutoUpgradeManager.RunUpdates : Running upgrade successfully.");
                    // Records in user settings that an update was triggered and which version was
                    // running when it started.
                    SettingsManager.Instance.Set<bool>(SettingsKey.IsUpdatedTriggered, true, SettingsLocation.User);
                    Version version = SettingsUtil.GetExecutingApplicationVersion();
                    SettingsManager.Instance.Set(SettingsKey.LastReleasedVersion, version.ToString(), SettingsLocation.User);
                    // Metrics are logged only when that manager is enabled; the target version
                    // comes from the downloaded file itself, not from ToVersion.
                    if (utilities.writeit.metrics.WRITEitMetricsManager.Instance.IsEnabled == true)
                    {
                        string tovers = SettingsUtil.GetFileVersion(downloadedSetupPath).ToString();
                        string fromvers = SettingsUtil.GetExecutingApplicationVersion().ToString();
                        if (!string.IsNullOrWhiteSpace(tovers) && !string.IsNullOrWhiteSpace(fromvers))
                        {
                            string updateInfo = fromvers+ " to " + tovers;
                            string result = autoUpgradeReturn.AutoUpdateResult.ToString();
                            utilities.writeit.metrics.WRITEitMetricsManager.Instance.LogSelfUpdate(updateInfo, result);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("AutoUpgradeManager.RunUpdates : Failed to run application updates.", ex);
                // Exceptions are logged and rethrown to the caller.
                throw ex;
            }
            return autoUpgradeReturn;
        }

        /// <summary>
        /// Replaces the base LoadSettings without calling it. Every value is read only when
        /// appSettings has at least one key; otherwise the field defaults stay in place.
        /// </summary>
        public override void LoadSettings()
        {
            try
            {
                if (ConfigurationSettings.AppSettings != null && ConfigurationSettings.AppSettings.HasKeys())
                {
                    string strManifestUpdateURL = ConfigurationSettings.AppSettings.Get("AutoUpdateBaseURL");
                    // A missing base URL falls back to the built-in default.
                    if (string.IsNullOrEmpty(strManifestUpdateURL))
                    {
                        strManifestUpdateURL = "https://downloads.example/apps/WRITEit/Install/";
                    }
                    updateBaseURL = strManifestUpdateURL;
                    string strManifestXMLFileName = ConfigurationSettings.AppSettings.Get("AutoUpdateXmlFile");
                    if (string.IsNullOrEmpty(strManifestXMLFileName))
                    {
                        strManifestXMLFileName = "Update-3.xml";
                    }
                    
                    // For example, Update-3.xml becomes _Update-3.xml when the check returns
                    // false.
                    if (!AutoUpdateUtil.IsEvritraSystem())
                    {
                        _updateXmlFileName = "_"+strManifestXMLFileName;
                    }
                    else
                    {
                        _updateXmlFileName = strManifestXMLFileName;
                    }
                    string strIntervalHours = ConfigurationSettings.AppSettings.Get("AutoUpdateIntervalHours");
                    if (!string.IsNullOrEmpty(strIntervalHours))
                    {
                        // Convert.ToInt32 throws on non-numeric text; the outer catch logs the
                        // error, and the remaining settings, including the last-check time, are
                        // then left unread.
                        _autoUpdateIntervalHours = Convert.ToInt32(strIntervalHours);
                    }
                    // Zero falls back to 24; negative values are kept as they are.
                    if (_autoUpdateIntervalHours == 0)
                    {
                        _autoUpdateIntervalHours = 24;// sets the default value as 24 hours
                    }

                    string updateCheckLastDateTime = "";
                    // A stored value is parsed only if present; one that cannot be parsed resets
                    // the last check to now instead of failing the whole load.
                    if (SettingsManager.Instance.TryGet<string>(SettingsKey.AutomaticUpdateCheckDateTime, out updateCheckLastDateTime, SettingsLocation.User))
                    {
                        try
                        {
                            _autoUpdateLastCheck = Convert.ToDateTime(updateCheckLastDateTime);
                        }
                        catch
                        {
                            _autoUpdateLastCheck = DateTime.Now;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("AutoUpgradeManager.LoadSettings : Failed to load settings for application updates.", ex);
            }
        }

        /// <summary>
        /// Runs synchronously, on the check worker when started through Start. It removes any old
        /// temp setup first, then asks AutoUpdateUtil to fetch the manifest into
        /// _autoUpdateDetails. INFO_UPGRADE_AVAILABLE and INFO_ALREADY_UPGRADED both count as a
        /// completed check; any other code counts as a failure.
        /// </summary>
        public override ReturnType CheckUpdate(object source)
        {
            ReturnType result = ReturnType.Unknown;
            DesktopLogger.WriteLine("AutoUpgradeManager.CheckForUpdate : Current thread name : " + Thread.CurrentThread.Name);
            try
            {
                _source = source;
                _state = UpdateState.CheckingUpdate;
                // DeleteTempFiles contains no awaits, so it runs to completion here, including up
                // to three one-second waits on a locked file.
                DeleteTempFiles();                
                result = AutoUpdateUtil.CheckForUpdate(updateBaseURL, _updateXmlFileName, ref _autoUpdateDetails);
                if ((result == ReturnType.INFO_UPGRADE_AVAILABLE) || (result == ReturnType.INFO_ALREADY_UPGRADED))
                {
                    _state = UpdateState.CheckCompleted;
                    // ToVersion keeps its previous value when the manifest supplies no version.
                    if (_autoUpdateDetails != null && !string.IsNullOrEmpty(_autoUpdateDetails.Version))
                    {
                        ToVersion = _autoUpdateDetails.Version;
                    }
                }
                else
                {
                    _state = UpdateState.CheckFailed;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("AutoUpgradeManager.CheckForUpdate : Failed to check application update.", ex);
                _state = UpdateState.CheckFailed;
                // Exceptions do not escape this method; they become ERROR_UPGRADE_CHECK.
                result = ReturnType.ERROR_UPGRADE_CHECK;
            }
            return result;
        }

        /// <summary>
        /// Removes the handlers that DownLoadUpdate added before the base class disposes the
        /// client; the next download attaches them to a new client.
        /// </summary>
        public override void WebClientCleanup()
        {
            if (webClientToDownload != null)
            {
                webClientToDownload.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(Client_DownloadProgressChanged);
                webClientToDownload.DownloadFileCompleted -= new AsyncCompletedEventHandler(Client_DownloadFileCompleted);
            }
            base.WebClientCleanup();
        }

        /// <summary>
        /// Starts an asynchronous download and returns INFO_SETUP_DOWNLOADING once it is queued;
        /// the outcome arrives later in Client_DownloadFileCompleted. It needs _autoUpdateDetails
        /// from a prior successful check; if that is null, the dereference throws and the general
        /// catch turns it into ERROR_UPGRADE_DOWNLOAD.
        /// </summary>
        public override ReturnType DownLoadUpdate(object source)
        {
            ReturnType result = ReturnType.Unknown;
            try
            {
                _source = source;
                Uri baseUri = new Uri(updateBaseURL);
                Uri downloadURL;
                // A relative FileName is resolved against the base URL, so the base must end in
                // '/' to append the name: .../Install/ plus setup.exe gives .../Install/setup.exe,
                // while .../Install gives .../setup.exe.
                if (Uri.TryCreate(baseUri, _autoUpdateDetails.FileName, out downloadURL))
                {
                    // The probe timeout is 2000 when UpdateManager.Instance.IsAsync is true and
                    // 1000 otherwise.
                    bool IsNetworkup = ConnectionUtility.CheckURLConnectivity(downloadURL, UpdateManager.Instance.IsAsync == true ? 2000 : 1000);
                    if (IsNetworkup)
                    {
                        webClientToDownload = new WebClient();
                        // The Refresh level stops the local cache from supplying an older copy of
                        // the setup.
                        webClientToDownload.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.Refresh);
                        webClientToDownload.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Client_DownloadProgressChanged);
                        webClientToDownload.DownloadFileCompleted += new AsyncCompletedEventHandler(Client_DownloadFileCompleted);
                        // Writes to the fixed temp path and overwrites any earlier file there.
                        webClientToDownload.DownloadFileAsync(downloadURL, _tempUpdateSetupPath);
                        _state = UpdateState.DownloadingUpdate;
                        result = ReturnType.INFO_SETUP_DOWNLOADING;

                    }
                    else
                    {
                        DesktopLogger.WriteLine("AutoUpgradeManager.DownLoadUpdates : Problem in downloading the Update setup. The download Uri or filename is incorrect.");
                        _state = UpdateState.DownloadFailed;
                        result = ReturnType.ERROR_UPGRADE_DOWNLOAD;
                    }
                }
                else
                {
                    DesktopLogger.WriteLine("AutoUpgradeManager.DownLoadUpdates : Problem in downloading the Update setup. The download Uri or filename is incorrect.");
                    _state = UpdateState.DownloadFailed;
                    result = ReturnType.ERROR_UPGRADE_URI;

                }
            }
            catch (WebException ex)
            {
                DesktopLogger.WriteLine("AutoUpgradeManager.DownLoadUpdates : Failed to download application update setup.", ex);
                _state = UpdateState.DownloadFailed;
                result = ReturnType.ERROR_UPGRADE_DOWNLOAD;
                // On failure the WebClient is detached and disposed, and State reads
                // DownloadFailed.
                WebClientCleanup();
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("AutoUpgradeManager.DownLoadUpdates : Failed to download application update setup.", ex);
                _state = UpdateState.DownloadFailed;
                result = ReturnType.ERROR_UPGRADE_DOWNLOAD;
                WebClientCleanup();
            }
            DesktopLogger.WriteLine("AutoUpgradeManager.DownLoadUpdates : Downloading application update setup is done.");
            return result;
        }
        /// <summary>
        /// Runs when the WebClient finishes, fails or is cancelled. A cancel or error deletes the
        /// partial file and reports ERROR_UPGRADE_DOWNLOAD. Otherwise CheckValidSetup checks the
        /// file against the manifest details and sets downloadedSetupPath, and
        /// INFO_DOWNLOAD_AVAILABLE or INFO_ALREADY_UPGRADED marks the download completed.
        /// </summary>
        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                lock (LOCKOBJECT)
                {
                    ReturnType autoUpgradeReturnCode = ReturnType.Unknown;
                    DesktopLogger.WriteLine("AutoUpgradeManager.Client_DownloadFileCompleted : Current thread name : " + Thread.CurrentThread.Name);
                    // Set on the failure path so that a cancelled or failed file is not validated.
                    bool isValueReturned = false;

                    if ((e.Cancelled == true) || (e.Error != null))
                    {
                        _state = UpdateState.DownloadFailed;
                        isValueReturned = true;
                        autoUpgradeReturnCode = ReturnType.ERROR_UPGRADE_DOWNLOAD;
                        // Delete if the file is partially downloaded
                          DeleteTempFiles();
                        WebClientCleanup();
                    }

                    if (isValueReturned == false)
                    {
                        autoUpgradeReturnCode = AutoUpdateUtil.CheckValidSetup(_autoUpdateDetails, _tempUpdateSetupPath, out downloadedSetupPath);
                        if ((autoUpgradeReturnCode == ReturnType.INFO_DOWNLOAD_AVAILABLE) || (autoUpgradeReturnCode == ReturnType.INFO_ALREADY_UPGRADED))
                        {
                            _state = UpdateState.DownloadCompleted;
                        }
                        else
                        {
                            _state = UpdateState.DownloadFailed;
                        }
                    }

                    if (DownloadCompleted != null)
                    {
                        CombinedReturnType autoUpgradeReturn = new CombinedReturnType
                        {
                            AutoUpdateResult = autoUpgradeReturnCode
                        };
                        // Subscribers run while LOCKOBJECT is held, on the thread that raised the
                        // completion.
                        DownloadCompleted(_source, UpdateType.AutoUpdate, autoUpgradeReturn);
                    }
                }
            }
            catch (Exception ex)
            {
                _state = UpdateState.DownloadFailed;
                DesktopLogger.WriteLine("AutoUpgradeManager.Client_DownloadFileCompleted : Downloading Application Update failed.", ex);
                // Exceptions are logged and rethrown out of the event handler.
                throw ex;
            }
        }

        /// <summary>
        /// Waits up to three seconds, in one-second sleeps, for the temp setup to be unlocked, then
        /// removes it whether or not the lock has cleared. It does nothing when the file is absent,
        /// and it blocks the calling thread because it never awaits.
        /// </summary>
        private async void DeleteTempFiles()
        {

            if ((!string.IsNullOrEmpty(_tempUpdateSetupPath) ) && File.Exists(_tempUpdateSetupPath))
            {
                int retry = 3;//try deleting for 3 times
                while (AutoUpdateUtil.IsFileLocked(_tempUpdateSetupPath))
                {
                    if (retry == 0)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(1000);//waiting till the file is accessable for deleting
                    retry--;
                }

                AutoUpdateUtil.RemoveFile(_tempUpdateSetupPath);
            }
        }
    
        /// <summary>
        /// Sets the manager back to NotRunning, deletes the temp setup and releases the WebClient.
        /// </summary>
        public void Cleanup()
        {
            ResetState();
            DeleteTempFiles();
            WebClientCleanup();
        }
        /// <summary>
        /// Copies the WebClient counts into the base fields behind BytesDownloaded, TotalBytes,
        /// PercentageDownloaded and GetProgressMessage, then signals subscribers with null details,
        /// so they must read those properties for the numbers. TotalBytesToReceive is -1 when the
        /// server sends no length.
        /// </summary>
        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                lock (LOCKOBJECT)
                {
                    _bytesDownloaded = e.BytesReceived;
                    _totalBytes = e.TotalBytesToReceive;
                    _percentageDownloaded = e.ProgressPercentage;
                    if (DownloadProgressChanged != null)
                    {
                        DownloadProgressChanged(_source, UpdateType.AutoUpdate, null);
                    }
                }
            }
            catch (WebException ex)
            {
                _state = UpdateState.DownloadFailed;
                DesktopLogger.WriteLine("AutoUpgradeManager.Client_DownloadProgressChanged : Downloading Application Update failed.", ex);
                throw ex;
            }
            catch (Exception ex)
            {
                _state = UpdateState.DownloadFailed;
                DesktopLogger.WriteLine("AutoUpgradeManager.Client_DownloadProgressChanged : Downloading Application Update failed.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Body of the thread that Start creates. It builds the check worker once, with a DoWork
        /// that passes whatever _source holds at run time, queues the check and returns without
        /// waiting.
        /// </summary>
        private void RunAutoUpgrade()
        {
            try
            {
                if (_upgradeCheckWorker == null)
                {
                    _upgradeCheckWorker = new BackgroundWorker();
                    _upgradeCheckWorker.WorkerSupportsCancellation = true;
                    _upgradeCheckWorker.DoWork += delegate(object s, DoWorkEventArgs e)
                    {
                        CheckUpdate(_source);
                    };
                }
                else if (_upgradeCheckWorker.IsBusy)
                {
                    // CancelAsync only asks for a stop; CheckUpdate does not poll for it, so a
                    // busy check keeps running and no second check is queued.
                    _upgradeCheckWorker.CancelAsync();
                }
                if (!_upgradeCheckWorker.IsBusy)
                {
                    _upgradeCheckWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                if (_upgradeCheckWorker != null)
                {
                    _upgradeCheckWorker.CancelAsync();
                    _upgradeCheckWorker.Dispose();
                }
                DesktopLogger.WriteLine("AutoUpgradeManager.RunAutoUpgrade : Failed to Run Application Update.", ex);
                throw ex;
            }
        }
        #endregion //Method Members
    }
}
