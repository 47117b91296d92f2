/*
 * Coordinates the application self-update and the optional language-pack update by driving the
 * AutoUpdateManager and LanguageUpdateManager singletons and merging their per-part results into a
 * CombinedReturnType. Init must run first: it reads the check interval and last-check time and
 * subscribes to both sub-managers' download events. Those events then pass through
 * UpdateManager_DownloadCompleted and UpdateManager_DownloadProgressChanged and are raised again
 * for the caller's source. The usual cycle is check (Start or StartAsync), then download
 * (DownloadUpdateAsync or DownLoadUpdate), then install (RunUpdate). These calls share the
 * inherited _state and _source fields and _cumulativeDownResult, and ResetState or Cleanup return
 * them to their starting values.
 */
using System;
using System.Configuration;
using System.ComponentModel;
using System.Threading;

using com.evritra.utilities.writeit.metrics;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;

namespace com.evritra.utilities.Update
{
    public class UpdateManager : UpdateManagerBase
    {
      
        #region Class Members

        /// <summary>
        /// Static lock that serializes both event handlers. Sub-manager completions arriving on
        /// different threads therefore cannot interleave their updates to _cumulativeDownResult.
        /// </summary>
        private static object LOCKOBJECT = new Object();

        /// <summary>
        /// Defaults to 24 hours. LoadSettings replaces it from the AutoUpdateIntervalHours app
        /// setting and maps a value of 0 back to 24.
        /// </summary>
        private int _autoUpdateIntervalHours = 24;
        /// <summary>
        /// Holds the construction time until LoadSettings reads the stored user setting. This class
        /// only reads that setting and never writes it back.
        /// </summary>
        private DateTime _autoUpdateLastCheck = DateTime.Now;

        /// <summary>
        /// Thread created by StartAsync. StartAsync and Stop only clear this reference and never
        /// wait on the thread.
        /// </summary>
        private Thread _updateThread;
        /// <summary>
        /// Created on first use and then reused. Stop disposes it but leaves the field set, so
        /// later calls reuse the disposed object rather than creating a new one.
        /// </summary>
        private BackgroundWorker _downloadWorker;
        /// <summary>
        /// Same lifetime as _downloadWorker. It is also disposed by DownloadUpdateAsync once
        /// downloading begins.
        /// </summary>
        private BackgroundWorker _upgradeCheckWorker;

        /// <summary>
        /// Set by Start and StartAsync and exposed through IsTriggeredByUser. Nothing in this class
        /// branches on it.
        /// </summary>
        private bool _isTriggeredByUser;


        /// <summary>
        /// Set only by Init. It controls subscribing to, resetting, cleaning up and cancelling the
        /// language manager. DownloadUpdateInternal and RunUpdate consult the language manager's
        /// own approval and state instead.
        /// </summary>
        private bool _includeLanguageUpdate;

        /// <summary>
        /// Collects per-part download results across several DownloadCompleted callbacks until
        /// every approved part has reported. ResetState and Cleanup replace it with a fresh
        /// instance.
        /// </summary>
        CombinedReturnType _cumulativeDownResult = new CombinedReturnType();


        /// <summary>
        /// Created eagerly when the type is initialized. The private constructor makes this the
        /// only instance.
        /// </summary>
        static UpdateManager _instance = new UpdateManager();
       
        /// <summary>
        /// Guards Init so that the event handlers are attached only once. A second subscription
        /// would raise every forwarded event twice.
        /// </summary>
        bool isLoaded;
        bool _onFirstRun;
        bool _cancelledDownload;
        bool _isAsync;
        #endregion
      
        #region Events
        public override event OnCheckCompleted CheckCompleted;
        public override event OnDownloadCompleted DownloadCompleted;
        public override event OnDownloadProgressChanged DownloadProgressChanged;
        #endregion

        #region Properties

        public const int EXITCODE_RESTART = 0xFD;

        public static UpdateManager Instance
        {
            get { return UpdateManager._instance; }
        }

        /// <summary>
        /// StartAsync sets this to true and Start sets it to false.
        /// </summary>
        public bool IsAsync
        {
            get { return _isAsync; }
            set { _isAsync = value; }
        }

        public int AutoUpdateIntervalHours
        {
            get { return _autoUpdateIntervalHours; }
        }

        public DateTime AutoUpdateLastCheck
        {
            get { return _autoUpdateLastCheck; }
        }

        public bool IsTriggeredByUser
        {
            get { return _isTriggeredByUser; }
            set { _isTriggeredByUser = value; }
        }

        public bool OnFirstRun
        {
            get { return _onFirstRun; }
            set { _onFirstRun = value; }
        }

        public bool CancelledDownload
        {
            get { return _cancelledDownload; }
            set { _cancelledDownload = value; }
        }
        #endregion

        #region Constructors

        private UpdateManager()
            : base()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Runs only once; later calls, even with a different engine name, are ignored. The engine
        /// name is compared case-insensitively, so "gardetix" also turns on language updates.
        /// </summary>
        public void Init(string recoEngine)
        {
            if (!isLoaded)
            {
                // Check if the language update needs to be done
                if (!String.IsNullOrEmpty(recoEngine) && recoEngine.ToUpper().Equals("GARDETIX"))
                    _includeLanguageUpdate = true;

                // Settings are loaded before the handlers are attached. Both steps catch and log
                // their own exceptions, so a failure in either still lets Init finish and set
                // isLoaded.
                LoadSettings();
                InitAutoUpdataEvents();
                if (_includeLanguageUpdate)
                    InitLanguageUpdateEvents();

                isLoaded = true;
            }
        }

        /// <summary>
        /// Returns at once. The new thread runs CheckUpdateAsync, which hands the check to a
        /// BackgroundWorker, so CheckCompleted is raised on that worker's thread rather than on the
        /// caller's. Only failures to start the thread are caught and logged here.
        /// </summary>
        public void StartAsync(object source, bool isTriggeredByUser = false)
        {
            try
            {
                _isAsync = true;
                if (_updateThread != null)
                {
                    _updateThread = null;
                }

                _source = source;
                _isTriggeredByUser = isTriggeredByUser;
                _updateThread = new Thread(CheckUpdateAsync);
                _updateThread.Name = "Run Application and Language Update";
                _updateThread.IsBackground = true;
                // Must be set before Start, because SetApartmentState is rejected once the thread
                // is running.
                _updateThread.SetApartmentState(ApartmentState.STA);
                _updateThread.Start();
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("UpdateManager.Start : Failed to start Application and Language update process.", ex);
            }
        }

        /// <summary>
        /// Runs the whole check on the caller's thread, so CheckCompleted fires before this method
        /// returns. Any exception is logged and not rethrown.
        /// </summary>
        public void Start(object source, bool isTriggeredByUser = false)
        {
            try
            {
                _isAsync = false;
                _source = source;
                _isTriggeredByUser = isTriggeredByUser;
                CheckUpdate(source);
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("UpdateManager.Start : Failed to start Application and Language update process.", ex);
            }
        }

        /// <summary>
        /// Disposes the workers and clears the thread reference, but any work already in progress
        /// is not awaited.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (_upgradeCheckWorker != null)
                    _upgradeCheckWorker.Dispose();

                if (_downloadWorker != null)
                    _downloadWorker.Dispose();

                if (_updateThread != null)
                {
                    _updateThread = null;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("UpdateManager.Stop : Failed to stop Application and Language update process.", ex);
            }
        }

        /// <summary>
        /// The language manager is reset only when Init enabled language updates. Replacing
        /// _cumulativeDownResult matters for the next download cycle: otherwise a part result left
        /// over from an earlier cycle would count as already arrived in
        /// UpdateManager_DownloadCompleted.
        /// </summary>
        public void ResetState()
        {
            AutoUpdateManager.Instance.ResetState();
            if (_includeLanguageUpdate)
                LanguageUpdateManager.Instance.ResetState();

            // Revert back to Initial state
            _state = UpdateState.NotRunning;
            _cumulativeDownResult = new CombinedReturnType();
        }

        /// <summary>
        /// Awaits nothing, so despite the async modifier it runs to completion synchronously on the
        /// caller's thread, and callers cannot await it. When language updates are off, it asks the
        /// language manager to delete its GardeTix folder instead of cleaning up language
        /// downloads.
        /// </summary>
        public async void Cleanup()
        {
            AutoUpdateManager.Instance.Cleanup();
            if (_includeLanguageUpdate)
                LanguageUpdateManager.Instance.Cleanup();
            else
                LanguageUpdateManager.Instance.DeleteGardeTixFolder();

            // Revert back to Initial state
            _state = UpdateState.NotRunning;
            _cumulativeDownResult = new CombinedReturnType();
        }
        #endregion
        #region Private Methods
       
        /// <summary>
        /// Starts DownloadUpdateInternal on a BackgroundWorker. The check worker is disposed first
        /// because checking is over once downloading begins.
        /// </summary>
        public override ReturnType DownloadUpdateAsync(object source, string language = "")
        {
            ReturnType resultType = ReturnType.Unknown;

            try
            {
                DesktopLogger.WriteLine("UpdateManager.DownloadUpdatesAsync : Current thread name : " + Thread.CurrentThread.Name);

                if (_upgradeCheckWorker != null)
                    _upgradeCheckWorker.Dispose();

                if (_downloadWorker == null)
                {
                    // Setting up of the Asyncronous calls.
                    _downloadWorker = new BackgroundWorker();
                    _downloadWorker.WorkerSupportsCancellation = true;
                    _downloadWorker.DoWork += (s, e) =>
                    {
                        resultType =  DownloadUpdateInternal(source);
                    };
                }
                else if (_downloadWorker.IsBusy)
                    _downloadWorker.CancelAsync();

                if (!_downloadWorker.IsBusy)
                    _downloadWorker.RunWorkerAsync();

                // The DoWork assignment to resultType happens after this method has returned. So a
                // call that throws nothing returns INFO_SETUP_DOWNLOADING, and the real outcome
                // arrives through the DownloadCompleted event.
                resultType = ReturnType.INFO_SETUP_DOWNLOADING;
            }
            catch (System.Exception ex)
            {
                if (_downloadWorker != null)
                {
                    _downloadWorker.CancelAsync();
                    _downloadWorker.Dispose();
                }
                DesktopLogger.WriteLine("UpdateManager.DownloadUpdatesAsync : Failed to start downloading of the updates.", ex);
                // The worker is cancelled and disposed before rethrowing, but the field still
                // refers to it.
                throw ex;
            }
            return resultType;
        }

        /// <summary>
        /// Cancellation is forwarded only to managers approved to run, with this manager passed as
        /// the source. The language manager is also skipped unless Init enabled language updates.
        /// </summary>
        public override void DownloadUpdatesCancelAsync(object source)
        {

            _source = source;
            _cancelledDownload = true;
            // Cancel the Automatic update downloading
            if (AutoUpdateManager.Instance.IsApprovedToRun)
                AutoUpdateManager.Instance.DownloadUpdatesCancelAsync(this);

            // Cancel the Language update downloading
            if (_includeLanguageUpdate && LanguageUpdateManager.Instance.IsApprovedToRun)
                LanguageUpdateManager.Instance.DownloadUpdatesCancelAsync(this);
        }

        /// <summary>
        /// Installs only the parts whose manager reached DownloadCompleted. If neither part did,
        /// the fresh result is returned unchanged. Each sub-manager returns a full
        /// CombinedReturnType, and only its own field is copied.
        /// </summary>
        public override CombinedReturnType RunUpdate(object source)
        {
            DesktopLogger.WriteLine("UpdateManager.RunUpdates : Application and/or Language update started.");
            CombinedReturnType result = new CombinedReturnType();
            try
            {
                _state = UpdateState.RunningUpdates;
                _source = source;
                if (_downloadWorker != null)
                    _downloadWorker.Dispose();

                if (AutoUpdateManager.Instance.State == UpdateState.DownloadCompleted &&
                    LanguageUpdateManager.Instance.State == UpdateState.DownloadCompleted)
                {
                    // Both language pack installation and Application upgrade needs to be performed
                    // First install language pack and then application upgrade
                    result.LanguageUpdateResult = LanguageUpdateManager.Instance.RunUpdate(this).LanguageUpdateResult;
                    result.AutoUpdateResult = AutoUpdateManager.Instance.RunUpdate(this).AutoUpdateResult;
                }
                else if (AutoUpdateManager.Instance.State == UpdateState.DownloadCompleted)
                {
                    result.AutoUpdateResult = AutoUpdateManager.Instance.RunUpdate(this).AutoUpdateResult;
                }
                else if (LanguageUpdateManager.Instance.State == UpdateState.DownloadCompleted)
                {
                    result.LanguageUpdateResult = LanguageUpdateManager.Instance.RunUpdate(this).LanguageUpdateResult;
                }
            }
            catch (Exception ex)
            {
                // On failure, everything is reset and a FAILURE metric is logged against the
                // application version. The returned result keeps any part that finished before the
                // exception.
                DesktopLogger.WriteLine("UpdateManager.RunUpdates : Failed to run the updates installation process.", ex);
                ResetState();
                if (WRITEitMetricsManager.Instance.IsEnabled)
                    WRITEitMetricsManager.Instance.LogSelfUpdate(AutoUpdateManager.Instance.VersionInfo, "FAILURE");
            }

            return result;
        }

        /// <summary>
        /// Reads settings through ConfigurationSettings.AppSettings. A non-numeric interval makes
        /// Convert.ToInt32 throw, and the outer catch logs it. For example, "48" gives 48 and "0"
        /// gives 24, while "abc" keeps the previous interval and skips loading the last-check time.
        /// Negative values are accepted as they are.
        /// </summary>
        public override void LoadSettings()
        {
            try
            {
                if (ConfigurationSettings.AppSettings != null && ConfigurationSettings.AppSettings.HasKeys())
                {
                    string autoUpdateIntervalHours = ConfigurationSettings.AppSettings.Get("AutoUpdateIntervalHours");
                    if (!String.IsNullOrEmpty(autoUpdateIntervalHours))
                        _autoUpdateIntervalHours = Convert.ToInt32(autoUpdateIntervalHours);
                    if (_autoUpdateIntervalHours == 0)
                        _autoUpdateIntervalHours = 24;

                    string lastCheckTime = "";
                    // If the key is missing, the last-check time stays at construction time. A
                    // stored value that Convert.ToDateTime cannot parse under the current culture
                    // falls back to now. None of this runs when the app settings have no keys.
                    if (SettingsManager.Instance.TryGet<string>(SettingsKey.AutomaticUpdateCheckDateTime, out lastCheckTime, SettingsLocation.User))
                    {
                        try
                        {
                            _autoUpdateLastCheck = Convert.ToDateTime(lastCheckTime);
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
                DesktopLogger.WriteLine("UpdateManager.LoadSettings : Failed to load the settings for the updates process.", ex);
            }
        }

        /// <summary>
        /// Runs the downloads directly on the caller's thread instead of using the download worker.
        /// </summary>
        public override ReturnType DownLoadUpdate(object source)
        {

            
            ReturnType ret = ReturnType.Unknown;
            ret = DownloadUpdateInternal(source);
            return ret;

        }

        /// <summary>
        /// The return value only says whether the downloads could be started. It is
        /// INFO_SETUP_DOWNLOADING when every approved part started, and the per-part results
        /// arrive through the DownloadCompleted events. A part that could not start raises no
        /// event, so its error is returned instead.
        /// </summary>
        private ReturnType DownloadUpdateInternal(object source)
        {
            ReturnType resultType = ReturnType.Unknown;
            try
            {
                // _state and _source are set before any sub-manager starts. Their completion
                // events may arrive through the handlers below and read both fields.
                _state = UpdateState.DownloadingUpdate;
                _source = source;
                CombinedReturnType result = new CombinedReturnType();
                if (AutoUpdateManager.Instance.IsApprovedToRun)
                    result.AutoUpdateResult = AutoUpdateManager.Instance.DownLoadUpdate(this);

                // Unlike the cancel and cleanup paths, this checks the language manager's approval
                // without consulting _includeLanguageUpdate.
                if (LanguageUpdateManager.Instance.IsApprovedToRun)
                    result.LanguageUpdateResult = LanguageUpdateManager.Instance.DownLoadUpdate(this);

                resultType = ReturnType.INFO_SETUP_DOWNLOADING;
                // An application error takes precedence over a language error. For example, an
                // application result of INFO_SETUP_DOWNLOADING with a language error returns the
                // language error, and two errors return the application one. When neither part is
                // approved, INFO_SETUP_DOWNLOADING is still returned.
                if (result.AutoUpdateResult != ReturnType.Unknown && result.AutoUpdateResult != ReturnType.INFO_SETUP_DOWNLOADING)
                    resultType = result.AutoUpdateResult;
                else if (result.LanguageUpdateResult != ReturnType.Unknown && result.LanguageUpdateResult != ReturnType.INFO_SETUP_DOWNLOADING)
                    resultType = result.LanguageUpdateResult;
            }
            catch (System.Exception ex)
            {
                DesktopLogger.WriteLine("UpdateManager.DownLoadUpdates : Failed to download Application/Language updates.", ex);
                resultType = ReturnType.ERROR_UPGRADE_DOWNLOAD;
                // After an exception, the web clients of the sub-managers are released and a
                // FAILURE metric is logged against the application version.
                WebClientCleanup();
                if (WRITEitMetricsManager.Instance.IsEnabled)
                    WRITEitMetricsManager.Instance.LogSelfUpdate(AutoUpdateManager.Instance.VersionInfo, "FAILURE");
            }

            DesktopLogger.WriteLine("UpdateManager.DownLoadUpdates : Downloading Updates is invoked with return code - " + resultType.ToString());

            return resultType;
        }

        /// <summary>
        /// _source is set first so that CheckCompleted is raised for this caller's source.
        /// </summary>
        public override ReturnType CheckUpdate(object source)
        {
            ReturnType retVal = ReturnType.Unknown;
            _source = source;
            retVal = CheckUpdateInternal();
            return retVal;
        }


        /// <summary>
        /// Only the application manager is asked to check, so LanguageUpdateResult keeps the value
        /// it has when constructed and is logged as is. _state mirrors the application manager:
        /// CheckCompleted if it completed, otherwise CheckFailed.
        /// </summary>
        private ReturnType CheckUpdateInternal()
        {
            DesktopLogger.WriteLine("UpdateManager.CheckForUpdate : Current thread name : " + Thread.CurrentThread.Name);
            _state = UpdateState.CheckingUpdate;

            CombinedReturnType result = new CombinedReturnType();

            result.AutoUpdateResult = AutoUpdateManager.Instance.CheckUpdate(this);

            if (AutoUpdateManager.Instance.State == UpdateState.CheckCompleted)
                _state = UpdateState.CheckCompleted;
            else
                _state = UpdateState.CheckFailed;

            // Invoke the method back
            if (CheckCompleted != null)
            {
                DesktopLogger.WriteLine("UpdateManager.CheckForUpdate : Application Update check status : " + result.AutoUpdateResult.ToString());
                DesktopLogger.WriteLine("UpdateManager.CheckForUpdate : Language Update check status : " + result.LanguageUpdateResult.ToString());

                CheckCompleted(_source, result);
            }

            // Returns Unknown in every case; callers learn the outcome from CheckCompleted and
            // _state.
            return ReturnType.Unknown;
        }

        public override void WebClientCleanup()
        {
            AutoUpdateManager.Instance.WebClientCleanup();
            if (_includeLanguageUpdate)
                LanguageUpdateManager.Instance.WebClientCleanup();
        }

        /// <summary>
        /// Handles completions from both sub-managers. Only events whose source is this instance
        /// are processed, which covers the downloads this class started by passing itself. Every
        /// such event is first forwarded as a progress change.
        /// </summary>
        private void UpdateManager_DownloadCompleted(object source, UpdateType updateType, CombinedReturnType downloadResult)
        {
            // Flag whether to notify UpdateManager of Completion of the Download
            bool notifyCompletion = false;
            if (source == this)
            {
                try
                {
                    lock (LOCKOBJECT)
                    {
                        // Raise download progress changed event, for the caller's source
                        if (DownloadProgressChanged != null)
                            DownloadProgressChanged(_source, updateType, downloadResult);

                        // When both parts are approved, the event waits until each has reported.
                        // For example, if the application finishes first, its result is stored,
                        // the language result is still Unknown, and nothing fires. When the
                        // language part then finishes, both are set and DownloadCompleted is
                        // raised once, carrying both results.
                        notifyCompletion = false;
                        // When both Automatic Application upgrade and language upgrade are required, collect both results.
                        if (AutoUpdateManager.Instance.IsApprovedToRun && LanguageUpdateManager.Instance.IsApprovedToRun)
                        {
                            if ((AutoUpdateManager.Instance.State == UpdateState.DownloadCompleted
                                || AutoUpdateManager.Instance.State == UpdateState.DownloadFailed))
                            {
                                if (downloadResult.AutoUpdateResult != ReturnType.Unknown)
                                    _cumulativeDownResult.AutoUpdateResult = downloadResult.AutoUpdateResult;
                            }

                            if ((LanguageUpdateManager.Instance.State == UpdateState.DownloadCompleted
                                || LanguageUpdateManager.Instance.State == UpdateState.DownloadFailed))
                            {
                                // only when the Language update is completed and if should have the value DownloadCompleted.
                                if (downloadResult.LanguageUpdateResult != ReturnType.Unknown)
                                    _cumulativeDownResult.LanguageUpdateResult = downloadResult.LanguageUpdateResult;
                            }

                            // Both language upgrade and app upgrade downloads to the state of Download Completed. 
                            // Then only the _state should be marked as Completed and then the event Download Completed triggered.
                            if (_cumulativeDownResult.AutoUpdateResult != ReturnType.Unknown && _cumulativeDownResult.LanguageUpdateResult != ReturnType.Unknown)
                                notifyCompletion = true;
                        }
                        else
                        {
                            // only Automatic Application upgrade
                            if (AutoUpdateManager.Instance.IsApprovedToRun)
                            {
                                if ((AutoUpdateManager.Instance.State == UpdateState.DownloadCompleted
                                    || AutoUpdateManager.Instance.State == UpdateState.DownloadFailed))
                                {
                                    // Returning here leaves the lock and raises no completion for
                                    // this event.
                                    if (downloadResult.AutoUpdateResult == ReturnType.Unknown)
                                        return;
                                    notifyCompletion = true;
                                    _cumulativeDownResult.AutoUpdateResult = downloadResult.AutoUpdateResult;
                                }
                            }

                            // only language pack upgrade
                            if (LanguageUpdateManager.Instance.IsApprovedToRun)
                            {
                                if (LanguageUpdateManager.Instance.State == UpdateState.DownloadCompleted
                               || LanguageUpdateManager.Instance.State == UpdateState.DownloadFailed)
                                {
                                    // only when the Language update is completed and if should have the value DownloadCompleted.
                                    if (downloadResult.LanguageUpdateResult != ReturnType.Unknown)
                                    {
                                        _cumulativeDownResult.LanguageUpdateResult = downloadResult.LanguageUpdateResult;
                                        notifyCompletion = true;
                                    }
                                }
                            }
                        }

                        if (notifyCompletion)
                        {
                            // _state becomes DownloadCompleted even when a part ended as
                            // DownloadFailed. The per-part outcome is carried in
                            // _cumulativeDownResult.
                            _state = UpdateState.DownloadCompleted;


                            // Raise download completed event
                            if (DownloadCompleted != null)
                                DownloadCompleted(_source, updateType, _cumulativeDownResult);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    DesktopLogger.WriteLine("UpdateManager.UpdateManager_DownloadCompleted : Failed to download Application/Language updates.", ex);
                    // Cleanup also resets _state and the cumulative result, so the next cycle
                    // starts over.
                    Cleanup();
                }
            }
        }

        /// <summary>
        /// Raises the sub-manager's progress event again for the caller's source, under the same
        /// lock as completions. Events from other sources are ignored.
        /// </summary>
        private void UpdateManager_DownloadProgressChanged(object source, UpdateType updateType, CombinedReturnType results)
        {
            if (source == this)
            {
                try
                {
                    lock (LOCKOBJECT)
                    {
                        // Raise download progress changed event
                        if (DownloadProgressChanged != null)
                            DownloadProgressChanged(_source, updateType, results);
                    }
                }
                catch (System.Exception ex)
                {
                    DesktopLogger.WriteLine("UpdateManager.UpdateManager_DownloadProgressChanged : Failed to download Application/Language updates.", ex);
                    Cleanup();
                }
            }
        }

        /// <summary>
        /// Both sub-managers feed the same two handlers, and the UpdateType argument tells the
        /// parts apart. This is called only from Init, which runs once.
        /// </summary>
        private void InitAutoUpdataEvents()
        {
            try
            {
                AutoUpdateManager.Instance.DownloadProgressChanged += new OnDownloadProgressChanged(UpdateManager_DownloadProgressChanged);
                AutoUpdateManager.Instance.DownloadCompleted += new OnDownloadCompleted(UpdateManager_DownloadCompleted);
            }
            catch (System.Exception ex)
            {
                DesktopLogger.WriteLine("UpdateManager.InitAutoUpdataEvents : Failed to Initialize Application Update events.", ex);
            }
        }

        private void InitLanguageUpdateEvents()
        {
            try
            {
                LanguageUpdateManager.Instance.DownloadProgressChanged += new OnDownloadProgressChanged(UpdateManager_DownloadProgressChanged);
                LanguageUpdateManager.Instance.DownloadCompleted += new OnDownloadCompleted(UpdateManager_DownloadCompleted);
            }
            catch (System.Exception ex)
            {
                DesktopLogger.WriteLine("UpdateManager.InitLanguageUpdateEvents : Failed to Initialize Language Update events.", ex);
            }
        }

        /// <summary>
        /// Runs on _updateThread, and that thread's work ends as soon as the worker is queued. The
        /// check itself runs on the worker's thread. If the worker is still busy, cancellation is
        /// requested and no new run is started.
        /// </summary>
        private void CheckUpdateAsync()
        {
            try
            {
                if (_upgradeCheckWorker == null)
                {
                    // Setting up of the Asyncronous calls.
                    _upgradeCheckWorker = new BackgroundWorker();
                    _upgradeCheckWorker.WorkerSupportsCancellation = true;
                    _upgradeCheckWorker.DoWork += (s, e) =>
                    {
                        CheckUpdateInternal();
                    };
                }
                else if (_upgradeCheckWorker.IsBusy)
                    _upgradeCheckWorker.CancelAsync();

                if (!_upgradeCheckWorker.IsBusy)
                    _upgradeCheckWorker.RunWorkerAsync();
            }
            catch (System.Exception ex)
            {
                if (_upgradeCheckWorker != null)
                {
                    _upgradeCheckWorker.CancelAsync();
                    _upgradeCheckWorker.Dispose();
                }
                DesktopLogger.WriteLine("UpdateManager.RunAutoUpgrade : Failed to run application and Language Update process thread.", ex);
                // rethrow the expection
                throw ex;
            }
        }
        #endregion
    }
}
