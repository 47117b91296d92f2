/*
 * Manages downloadable language packs through one shared instance. It builds the list of supported
 * languages from an update XML on the web, falling back to a cached copy and then to a copy
 * embedded in the entry assembly, and it picks the active language from three inputs. A check
 * started by Start runs on a BackgroundWorker and reports through CheckCompleted.
 * DownloadUpdateAsync then fetches the pack zip with a WebClient; the completion handler extracts
 * the zip into a staging folder, verifies its versions and SHA-256 checksums, and raises
 * DownloadCompleted. UpdatePendingLanguagePack later moves staged folders into the resource
 * folder. The check and the download share _state, _source and _languageUpdateDetail, so a check,
 * or DownloadUpdateAsync given a language, has to select a pack before a download can resolve its
 * file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.ComponentModel;
using System.Net;
using System.Configuration;
using Microsoft.Win32;

namespace com.evritra.utilities.Update
{
    /// <summary>
    /// The static initializer below creates the single instance. The private constructor loads
    /// settings and the language list, so the first use of the class already does file and network
    /// I/O.
    /// </summary>
    public class LanguageUpdateManager : UpdateManagerBase
    {
        /// <summary>
        /// Both resource paths end in a backslash, so callers append a language folder name
        /// directly. Path.Combine gets one string that is already concatenated, so it returns that
        /// string unchanged.
        /// </summary>
        public static readonly string ProgramDataResourcePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Evritra\\WRITEit\\MyScripts\\resources\\");
        /// <summary>
        /// The Program Files location is only read: CurrentLanguageResourcePath falls back to it
        /// and CheckIfDefaultResourcePath compares against it. Downloads, staging and installs all
        /// target the ProgramData path.
        /// </summary>
        public static readonly string ProgramFilesResourcePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\Evritra\\WRITEit\\MyScripts\\resources\\");        
        /// <summary>
        /// This instance is created eagerly, so LoadLanguageUpdates runs before any caller has set
        /// a language.
        /// </summary>
        private static LanguageUpdateManager _instance = new LanguageUpdateManager();

        /// <summary>
        /// There are three language inputs, which CurrentLanguage consults in priority order:
        /// configured first, then best fit, then the OS language.
        /// </summary>
        private string _currentOSLanguage = "";
        private string _bestFitLanguage = "";
        private string _configuredLanguage = "";

        /// <summary>
        /// Shared by the two WebClient handlers, so a progress report and the completion handling
        /// never run at the same time.
        /// </summary>
        object LOCKOBJECT = new object();

        /// <summary>
        /// Stays null until LoadLanguageUpdates succeeds with one of its sources. Every lookup
        /// treats a null or empty list as "language not found".
        /// </summary>
        List<LanguageUpdateDetail> _supportedLanguageList = null;
        /// <summary>
        /// Holds the pack chosen by the last check or by DownloadUpdateAsync. DownLoadUpdate reads
        /// its FileName, and the completion handler reads its Version and Checksum.
        /// </summary>
        private LanguageUpdateDetail _languageUpdateDetail;
        private bool isApprovedToRun = false;

        /// <summary>
        /// The thread only launches the check worker. Both BackgroundWorkers are created lazily on
        /// first use and then reused by later calls.
        /// </summary>
        private Thread _updateThread;
        private BackgroundWorker _upgradeCheckWorker = null;
        private BackgroundWorker _downloadWorker = null;
        private string _downloadedSetupPath;
        /// <summary>
        /// Records which of the three sources filled _supportedLanguageList.
        /// </summary>
        private LangaugeDetailsSourceType _currentLanguageDetailsLoadType;
        /// <summary>
        /// The default name of the web update XML. LoadSettings overrides it from appSettings.
        /// </summary>
        private string _gardeTixFileName = "GardeTix.xml";

        /// <summary>
        /// These events are raised from worker or WebClient callback threads. This class does not
        /// marshal them to any particular thread.
        /// </summary>
        public override event OnCheckCompleted CheckCompleted = null;
        public override event OnDownloadCompleted DownloadCompleted = null;
        public override event OnDownloadProgressChanged DownloadProgressChanged = null;

        /// <summary>
        /// Replacing the list through this setter changes every later lookup. LoadLanguageUpdates
        /// can also replace it.
        /// </summary>
        public List<LanguageUpdateDetail> SupportedLanguageList
        {
            get { return _supportedLanguageList; }
            set { _supportedLanguageList = value; }
        }

        /// <summary>
        /// This and BestFitLanguage are write-only inputs to CurrentLanguage. An empty value makes
        /// CurrentLanguage fall through to the next input.
        /// </summary>
        public string CurrentOSLanguage
        {
            set { _currentOSLanguage = value; }
        }

        public string BestFitLanguage
        {
            set { _bestFitLanguage = value; }
        }

        public string ConfiguredLanguage
        {
            get { return _configuredLanguage; }
            set { _configuredLanguage = value; }
        }

        /// <summary>
        /// The value is recomputed on every read, so every derived path follows a change at once.
        /// Example: configured "", best fit "de_DE" and OS "fr_FR" gives "de_DE". If all three are
        /// empty, the result is "en_US".
        /// </summary>
        private string CurrentLanguage
        {
            get
            {
                if(!string.IsNullOrEmpty(_configuredLanguage))
                {
                    return _configuredLanguage;
                }
                else if (!string.IsNullOrEmpty(_bestFitLanguage))
                {
                    return _bestFitLanguage;
                }
                else if (!string.IsNullOrEmpty(_currentOSLanguage))
                {
                    return _currentOSLanguage;
                }

                return "en_US";
            }
        }

        /// <summary>
        /// Installed packs go here. It is always the ProgramData location, even when
        /// CurrentLanguageResourcePath resolves to Program Files.
        /// </summary>
        public string ResourceFolderPath
        {
            get { return ProgramDataResourcePath; }
        }

        /// <summary>
        /// Lies inside the resource folder, as resources\staging\. Packs that were extracted and
        /// validated wait here until UpdatePendingLanguagePack moves them.
        /// </summary>
        public string StagingFolderPath
        {
            get
            {
                return Path.Combine(ProgramDataResourcePath + "staging\\");
            }
        }

        /// <summary>
        /// A downloaded pack under ProgramData wins over the installed one under Program Files. If
        /// neither folder exists, the ProgramData path is still returned, so callers must not
        /// assume the folder exists. Example: for "de_DE" with only the Program Files folder
        /// present, the result is the Program Files path, which CheckIfDefaultResourcePath then
        /// recognises.
        /// </summary>
        public string CurrentLanguageResourcePath
        {
            get
            {
                string programdatapath = Path.Combine(new string[] { ProgramDataResourcePath + CurrentLanguage + "\\" });
                if (Directory.Exists(programdatapath))
                {
                    return programdatapath;
                }

                string programfilespath = Path.Combine(new string[] { ProgramFilesResourcePath + CurrentLanguage + "\\" });
                if (Directory.Exists(programfilespath))
                {
                    return programfilespath;
                }

                return programdatapath;
            }
        }

        /// <summary>
        /// CheckValidLanguagePack extracts and validates packs here. Example: language "de_DE"
        /// gives resources\staging\de_DE\.
        /// </summary>
        public string CurrentLanguageStagingPath
        {
            get
            {
                return Path.Combine(new string[] { StagingFolderPath + CurrentLanguage + "\\" });
            }
        }

        /// <summary>
        /// The download zip uses one fixed file name, so each new download overwrites the previous
        /// one. Validation, failure handling and cleanup all delete it.
        /// </summary>
        public string TempLangPackPath
        {
            get { return Path.Combine(new string[] { ProgramDataResourcePath + "WRITEIT_LANGUPDATE_F75549BD-375C-4CB2-8EA5-F348D459BC70.zip" }); }
        }

        public bool IsApprovedToRun
        {
            get
            {
                return isApprovedToRun;
            }
            set
            {
                isApprovedToRun = value;
            }
        }

        public static LanguageUpdateManager Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// The order matters: LoadSettings sets the base URL and XML name that LoadLanguageUpdates
        /// uses. Each step's work is wrapped in try/catch blocks that log, so a missing network or
        /// config does not stop construction.
        /// </summary>
        private LanguageUpdateManager()
        {
            LoadSettings();
            LoadLanguageUpdates();
        }

        /// <summary>
        /// A previous thread is dropped before a new one starts. This thread only starts the
        /// BackgroundWorker and then ends; the check itself runs in DoWork on a thread-pool thread.
        /// </summary>
        public void Start(object source)
        {
            try
            {
                if (_updateThread != null)
                {
                    _updateThread = null;
                }
                _source = source;
                _updateThread = new Thread(RunLanguagePackChangeThread);
                _updateThread.Name = "Run Language Update";
                _updateThread.IsBackground = true;
                // STA applies only to this short-lived launcher thread. The worker's DoWork does
                // not inherit it.
                _updateThread.SetApartmentState(ApartmentState.STA);
                _updateThread.Start();
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("LanguageUpdateManager.Start : Failed to start language update process.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Disposing a BackgroundWorker does not stop a DoWork that is already running. Cleanup
        /// deletes the whole staging folder, so a pack that was validated but not yet moved by
        /// UpdatePendingLanguagePack is discarded.
        /// </summary>
        public void Stop()
        {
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
                Cleanup();
            }
            catch (System.Exception ex)
            {
                DesktopLogger.WriteLine("LanguageUpdateManager.Stop : Failed to stop language update process.", ex);
            }
        }

        /// <summary>
        /// Each staging subfolder is moved under the same name into the resource folder.
        /// An existing folder of that name is removed first, because Directory.Move throws when the
        /// destination already exists.
        /// </summary>
        public void UpdatePendingLanguagePack()
        {
            try
            {
                bool hasLanguagePackMoved = false;

                // If no staging folder exists, nothing happens, and the temp zip is not removed
                // either.
                if (Directory.Exists(StagingFolderPath))
                {
                    string[] stagingDirs = Directory.GetDirectories(StagingFolderPath);
                    if (stagingDirs != null && stagingDirs.Length > 0)
                    {
                        foreach (string folder in stagingDirs)
                        {
                            if (!string.IsNullOrEmpty(folder))
                            {
                                DirectoryInfo dirInfo = new DirectoryInfo(folder);
                                if (Directory.Exists(ResourceFolderPath + dirInfo.Name + "\\"))
                                {
                                    LanguageUpdateUtil.RemoveDirectory(ResourceFolderPath + dirInfo.Name + "\\");
                                }
                                // If a move throws, the remaining folders, the staging removal and
                                // the reload are all skipped; the catch only logs.
                                Directory.Move(dirInfo.FullName + "\\", ResourceFolderPath + dirInfo.Name + "\\");
                                hasLanguagePackMoved = true;
                            }
                        }
                    }

                    // The staging folder is removed even when it held no subfolders.
                    LanguageUpdateUtil.RemoveDirectory(StagingFolderPath);

                    LanguageUpdateUtil.RemoveFile(TempLangPackPath);

                    if (hasLanguagePackMoved)
                    {
                        // The list is reloaded only when something was moved. The reload may go to
                        // the web again.
                        LoadLanguageUpdates();
                    }

                }
            }
            catch (System.Exception ex)
            {
                DesktopLogger.WriteLine("LanguageUpdateManager.UpdatePendingLanguagePack : Failed to complete the language update process or removing the temporary folders.", ex);
            }
        }

        /// <summary>
        /// Matches Language exactly and case-sensitively, so "de_de" does not match "de_DE".
        /// Returns false when the list is null or empty.
        /// </summary>
        public bool IsSupportedLanguage(string language)
        {
            bool isSupportedLanguage = false;
            try
            {
                if (_supportedLanguageList != null && _supportedLanguageList.Count > 0)
                {
                    foreach (LanguageUpdateDetail languageUpdateDetail in _supportedLanguageList)
                    {
                        if (languageUpdateDetail.Language == language)
                        {
                            isSupportedLanguage = true;
                            break;
                        }
                    }

                }
            }
            catch (System.Exception ex)
            {
                DesktopLogger.WriteLine("LanguageUpdateManager.IsSupportedLanguage : Failed to check if the language is supported or not.", ex);
            }

            return isSupportedLanguage;
        }

        /// <summary>
        /// Uses the same lookup as GetLanguageDetailsFromUpdates but returns the entry's
        /// IsInstalled flag. An unknown language gives false, just like a listed language that is
        /// not installed.
        /// </summary>
        public bool IsLanguageInstalled(string language)
        {
            bool isInstalled = false;
            try
            {
                if (_supportedLanguageList != null && _supportedLanguageList.Count > 0)
                {
                    foreach (LanguageUpdateDetail languageUpdateDetail in _supportedLanguageList)
                    {
                        if (languageUpdateDetail.Language == language)
                        {
                            isInstalled = languageUpdateDetail.IsInstalled;
                            break;
                        }
                    }

                }
            }
            catch (System.Exception ex)
            {
                DesktopLogger.WriteLine("LanguageUpdateManager.IsSupportedLanguage : Failed to check if the language is supported or not.", ex);
            }

            return isInstalled;
        }

        public override ReturnType DownloadUpdateAsync(object source, string language = "")
        {
            ReturnType resultType = ReturnType.Unknown;
            try
            {
                // An unknown or empty language leaves both the selected pack and the configured
                // language unchanged, so the download uses whatever the last check selected.
                if (!string.IsNullOrEmpty(language))
                {
                    LanguageUpdateDetail langDetail = null;
                    if(GetLanguageDetailsFromUpdates(language, out langDetail))
                    {
                        _languageUpdateDetail = langDetail;
                        // Setting the configured language makes it win in CurrentLanguage. That
                        // also redirects CurrentLanguageStagingPath, which the validator extracts
                        // into.
                        _configuredLanguage = language;
                    }
                }

                // The worker is created once; its DoWork lambda downloads for the latest caller, so
                // a settings window opened later gets its own completion. DoWork returns as soon as
                // DownloadFileAsync has started, so IsBusy covers only the start of a download, not
                // the transfer.
                _source = source;
                if (_downloadWorker == null)
                {
                    _downloadWorker = new BackgroundWorker();
                    _downloadWorker.WorkerSupportsCancellation = true;
                    // The lambda stores DownLoadUpdate's result in the local variable of the call
                    // that created the worker. Each call returns INFO_SETUP_DOWNLOADING, so a
                    // failure before the transfer starts shows only in _state and the log.
                    _downloadWorker.DoWork += (s, e) => { resultType = DownLoadUpdate(_source); };
                }
                else if (_downloadWorker.IsBusy)
                {
                    // CancelAsync only sets CancellationPending, which DoWork never reads. If the
                    // worker is still busy, the next test skips starting another run.
                    _downloadWorker.CancelAsync();
                }

                if (!_downloadWorker.IsBusy)
                {
                    _downloadWorker.RunWorkerAsync();
                }
                resultType = ReturnType.INFO_SETUP_DOWNLOADING;
            }
            catch (System.Exception ex)
            {
                if (_downloadWorker != null)
                {
                    _downloadWorker.CancelAsync();
                    _downloadWorker.Dispose();
                }

                DesktopLogger.WriteLine("LanguageUpdateManager.DownLoadLanguagePackAsync : Failed to start the downloading process of language updates.", ex);
                throw ex;
            }

            return resultType;
        }

        public void ResetState()
        {
            // Only the state changes here; files and the WebClient are left alone.
            _state = UpdateState.NotRunning;
        }

        /// <summary>
        /// The order is: state reset, then the temp zip and the entire staging folder are deleted,
        /// then the WebClient handlers are detached and the base cleanup runs.
        /// </summary>
        public void Cleanup()
        {
            ResetState();
            DeleteTempFiles();
            WebClientCleanup();
        }

        /// <summary>
        /// Recursively deletes the whole scripts folder under ProgramData, which holds the
        /// resources, the staging folder and the cached list. It also deletes a per-user folder
        /// under ApplicationData. The in-memory language list is not reloaded here.
        /// </summary>
        public async void DeleteGardeTixFolder()
        {
            string lenovodatapath = Path.Combine(new string[] { Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Evritra\\WRITEit\\MyScripts" });
            if (Directory.Exists(lenovodatapath))
            {
                Directory.Delete(lenovodatapath, true);
            }

            string writeinappdatapath = Path.Combine(new string[] { Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Evritra\\" + com.evritra.writeanywhere.Constants.Application.Name + "\\Gardetix" });
            if (Directory.Exists(writeinappdatapath))
            {
                Directory.Delete(writeinappdatapath, true);
            }
        }

        public override ReturnType CheckUpdate(object source)
        {
            ReturnType resultType = ReturnType.Unknown;
            try
            {
                _source = source;
                _state = UpdateState.CheckingUpdate;
                if (CheckLanguagePackInstalled(CurrentLanguage))
                {
                    resultType = GetLanguageDetails(out _languageUpdateDetail);
                    if(resultType == ReturnType.INFO_UPGRADE_AVAILABLE && _languageUpdateDetail != null)
                    {
                        resultType = CheckForUpgrade(_languageUpdateDetail);
                    }
                }
                else
                {
                    resultType = GetLanguageDetails(out _languageUpdateDetail);
                }
                // INFO_ALREADY_UPGRADED completes without a probe. Any other code, such as
                // ERROR_UPGRADE_CHECK, sets CheckFailed and is returned unchanged.
                if (resultType == ReturnType.INFO_UPGRADE_AVAILABLE || resultType == ReturnType.INFO_ALREADY_UPGRADED)
                {
                    if (resultType == ReturnType.INFO_UPGRADE_AVAILABLE)
                    {
                        Uri downloadBaseURL = new Uri(updateBaseURL);
                        Uri updateFileFullPath;
                        if (Uri.TryCreate(downloadBaseURL, _languageUpdateDetail.FileName, out updateFileFullPath))
                        {
                            if (ConnectionUtility.CheckURLConnectivity(updateFileFullPath, 2000))
                            {
                                _state = UpdateState.CheckCompleted;
                                resultType = ReturnType.INFO_UPGRADE_AVAILABLE;
                            }
                            else
                            {
                                _state = UpdateState.CheckFailed;
                                resultType = ReturnType.ERROR_UPGRADE_DOWNLOAD;
                                DesktopLogger.WriteLine("LanguageUpdateManager.CheckForUpdate : Failed to connect to the Language Update setup filepath. The issue may be with the connection or download Uri or filename @ " + updateFileFullPath);
                            }
                        }
                        else
                        {
                            _state = UpdateState.CheckFailed;
                            resultType = ReturnType.ERROR_UPGRADE_URI;
                            DesktopLogger.WriteLine("LanguageUpdateManager.CheckForUpdate : Failed to connect to the Language Update setup filepath. The issue may be with the download Uri or filename.");
                        }
                    }
                    else
                    {
                        _state = UpdateState.CheckCompleted;
                    }
                }
                else
                {
                    _state = UpdateState.CheckFailed;
                }
            }
            catch (System.Exception ex)
            {
                DesktopLogger.WriteLine("LanguageUpdateManager.CheckForUpdate : Failed to check if there is any language update available.", ex);
                _state = UpdateState.CheckFailed;
            }
            return resultType;
        }

        public override void LoadSettings()
        {
            try
            {
                // Defaults are applied only when appSettings has at least one key. With no keys at
                // all, updateBaseURL stays as set before, and the XML name keeps its field
                // initialiser.
                if (ConfigurationSettings.AppSettings != null && ConfigurationSettings.AppSettings.HasKeys())
                {
                    string tempUpdateBaseURL = ConfigurationSettings.AppSettings.Get("LanguageUpdateBaseURL");
                    if (string.IsNullOrEmpty(tempUpdateBaseURL))
                    {
                        tempUpdateBaseURL = "https://downloads.example/WRITEit/Install/";
                    }

                    updateBaseURL = tempUpdateBaseURL;

                    string tempGardetixFileName = ConfigurationSettings.AppSettings.Get("LanguageUpdateXmlFile");
                    if (string.IsNullOrEmpty(tempGardetixFileName))
                    {
                        tempGardetixFileName = "GardeTix.xml";
                    }

                    _gardeTixFileName = tempGardetixFileName;
                }
            }
            catch (System.Exception ex)
            {
                DesktopLogger.WriteLine("LanguageUpdateManager.LoadSettings : Failed to load the settings for Language Update Manager.", ex);
            }
        }

        public override void WebClientCleanup()
        {
            if (webClientToDownload != null)
            {
                // Removing a newly constructed delegate works because delegate equality compares
                // target and method, so it matches the handler added in DownLoadUpdate.
                webClientToDownload.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(Client_DownloadProgressChanged);
                webClientToDownload.DownloadFileCompleted -= new AsyncCompletedEventHandler(Client_DownloadFileCompleted);
            }
            base.WebClientCleanup();
        }

        public override void DownloadUpdatesCancelAsync(object source)
        {
            if (webClientToDownload != null)
            {
                // After CancelAsync, the WebClient raises DownloadFileCompleted with Cancelled
                // set. The handler treats that as a failed download and deletes the partial zip.
                webClientToDownload.CancelAsync();
            }
        }

        /// <summary>
        /// Starts no work. It only sets the state and reports INFO_UPGRADE_RUNNING in the language
        /// slot of the combined result.
        /// </summary>
        public override CombinedReturnType RunUpdate(object source)
        {
            _source = source;
            _state = UpdateState.RunningUpdates;
            return new CombinedReturnType() { LanguageUpdateResult = ReturnType.INFO_UPGRADE_RUNNING };
        }

        /// <summary>
        /// Runs on the download worker. It resolves the pack URL, probes it, starts an asynchronous
        /// transfer into TempLangPackPath and returns at once. The result of the transfer arrives
        /// later in Client_DownloadFileCompleted. If no pack is selected, reading FileName throws,
        /// and the catch reports ERROR_UPGRADE_DOWNLOAD.
        /// </summary>
        public override ReturnType DownLoadUpdate(object source)
        {
            ReturnType resultType = ReturnType.Unknown;
            try
            {
                _state = UpdateState.DownloadingUpdate;
                _source = source;
                Uri downloadBaseURL = new Uri(updateBaseURL);
                Uri languageUpdateFullPath;
                if (Uri.TryCreate(downloadBaseURL, _languageUpdateDetail.FileName, out languageUpdateFullPath))
                {
                    if (ConnectionUtility.CheckURLConnectivity(languageUpdateFullPath, 2000))
                    {
                        webClientToDownload = new WebClient();
                        // The Refresh cache level makes the request go to the server or a
                        // non-local cache, so a stale local copy of the zip is not reused.
                        webClientToDownload.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.Refresh);
                        webClientToDownload.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Client_DownloadProgressChanged);
                        webClientToDownload.DownloadFileCompleted += new AsyncCompletedEventHandler(Client_DownloadFileCompleted);
                        // DownloadFileAsync does not create folders, so the target folder must
                        // exist before the transfer starts.
                        if (!Directory.Exists(ProgramDataResourcePath))
                        {
                            Directory.CreateDirectory(ProgramDataResourcePath);
                        }
                        webClientToDownload.DownloadFileAsync(languageUpdateFullPath, TempLangPackPath);
                        _state = UpdateState.DownloadingUpdate;
                        resultType = ReturnType.INFO_SETUP_DOWNLOADING;
                    }
                    else
                    {
                        _state = UpdateState.DownloadFailed;
                        resultType = ReturnType.ERROR_UPGRADE_DOWNLOAD;
                        DesktopLogger.WriteLine("LanguageUpdateManager.DownLoadUpdates : Failed to download the Language Update setup. The issue may be with the connection or download Uri or filename @ " + languageUpdateFullPath);
                    }
                }
                else
                {
                    _state = UpdateState.DownloadFailed;
                    resultType = ReturnType.ERROR_UPGRADE_URI;
                    DesktopLogger.WriteLine("LanguageUpdateManager.DownLoadUpdates : Failed to download the Language Update setup. The issue may be with the download Uri or filename.");
                }
            }
            catch (System.Exception ex)
            {
                DesktopLogger.WriteLine("LanguageUpdateManager.DownLoadUpdates : Failed to download language update package.", ex);
                resultType = ReturnType.ERROR_UPGRADE_DOWNLOAD;
                _state = UpdateState.DownloadFailed;
                WebClientCleanup();
            }

            DesktopLogger.WriteLine("LanguageUpdateManager.DownLoadUpdates : Download language upgrade package is done with return code - " + resultType.ToString());

            return resultType;
        }

        /// <summary>
        /// Runs under the shared lock. A cancelled or failed transfer deletes the partial zip and
        /// detaches the handlers. Otherwise CheckValidLanguagePack extracts and checks the zip, and
        /// only INFO_DOWNLOAD_AVAILABLE or INFO_ALREADY_UPGRADED counts as completed.
        /// DownloadCompleted is raised on both paths, so subscribers get one event per finished
        /// transfer.
        /// </summary>
        void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            bool cleanupCalled = false;
            try
            {
                lock (LOCKOBJECT)
                {
                    ReturnType resultType = ReturnType.Unknown;

                    DesktopLogger.WriteLine("LanguageUpdateManager.Client_DownloadFileCompleted : Current thread name : " + Thread.CurrentThread.Name);

                    if (e.Cancelled || e.Error != null)
                    {
                        // Setting this flag keeps the catch below from detaching the handlers a
                        // second time.
                        cleanupCalled = true;
                        _state = UpdateState.DownloadFailed;
                        resultType = ReturnType.ERROR_UPGRADE_DOWNLOAD;
                        LanguageUpdateUtil.RemoveFile(TempLangPackPath);
                        WebClientCleanup();
                    }
                    if (!cleanupCalled)
                    {
                        resultType = CheckValidLanguagePack(_languageUpdateDetail, TempLangPackPath, out _downloadedSetupPath);
                        if (resultType == ReturnType.INFO_DOWNLOAD_AVAILABLE || resultType == ReturnType.INFO_ALREADY_UPGRADED)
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
                        CombinedReturnType returnType = new CombinedReturnType() { LanguageUpdateResult = resultType };
                        DownloadCompleted(_source, UpdateType.LanguageUpdate, returnType);
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (!cleanupCalled)
                {
                    WebClientCleanup();
                }
                ResetState();
                DesktopLogger.WriteLine("LanguageUpdateManager.Client_DownloadFileCompleted : Failed while downloading language update package.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies the three progress values into the base fields under the lock. The event carries
        /// null, so subscribers read progress from those fields. TotalBytesToReceive is -1 when the
        /// server sends no length.
        /// </summary>
        void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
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
                        DownloadProgressChanged(_source, UpdateType.LanguageUpdate, null);
                    }
                }
            }
            catch (System.Exception ex)
            {
                WebClientCleanup();
                ResetState();
                DesktopLogger.WriteLine("LanguageUpdateManager.Client_DownloadFileCompleted : Failed while downloading the language update pack.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds the check worker once. Because DoWork ignores cancellation, a second Start while
        /// a check is running finds the worker busy and does not start another check.
        /// </summary>
        private void RunLanguagePackChangeThread()
        {
            try
            {
                if (_upgradeCheckWorker == null)
                {
                    _upgradeCheckWorker = new BackgroundWorker();
                    _upgradeCheckWorker.WorkerSupportsCancellation = true;
                    _upgradeCheckWorker.DoWork += (s, e) => { RunLanguagePackChange(); };
                }
                else if (_upgradeCheckWorker.IsBusy)
                {
                    _upgradeCheckWorker.CancelAsync();
                }

                if (!_upgradeCheckWorker.IsBusy)
                {
                    _upgradeCheckWorker.RunWorkerAsync();
                }
            }
            catch (System.Exception ex)
            {
                if (_upgradeCheckWorker != null)
                {
                    _upgradeCheckWorker.CancelAsync();
                    _upgradeCheckWorker.Dispose();
                }

                DesktopLogger.WriteLine("LanguageUpdateManager.RunLanguagePackChangeThread : Failed while starting the Language Change check process.", ex);
                throw ex;
            }

            return;
        }
        
        /// <summary>
        /// Unlike CheckUpdate, an installed current language is reported as INFO_ALREADY_UPGRADED
        /// without comparing versions. A listed en_US pack is also treated as already present.
        /// Example: fr_FR listed but not installed gives INFO_UPGRADE_AVAILABLE and then a URL
        /// probe. The finally block raises CheckCompleted on every path, including after an
        /// exception or the early return, with the last resultType.
        /// </summary>
        private void RunLanguagePackChange()
        {
            ReturnType resultType = ReturnType.Unknown;
            try
            {
                _state = UpdateState.CheckingUpdate;

                // A language that is neither installed nor listed gets ERROR_UPGRADE_CHECK from
                // GetLanguageDetails and ends as CheckFailed.
                if (!CheckLanguagePackInstalled(CurrentLanguage))
                {
                    resultType = GetLanguageDetails(out _languageUpdateDetail);
                    
                    if (resultType == ReturnType.INFO_UPGRADE_AVAILABLE && _languageUpdateDetail != null)
                    {
                        // en_US is never offered for download on this path. Clearing the selection
                        // leaves no pack for a following download that names no language.
                        if ("en_US" == _languageUpdateDetail.Language)
                        {
                            resultType = ReturnType.INFO_ALREADY_UPGRADED;
                            _languageUpdateDetail = null;
                        }
                    }
                }
                else
                {
                    resultType = ReturnType.INFO_ALREADY_UPGRADED;
                }
                
                if (resultType == ReturnType.INFO_UPGRADE_AVAILABLE || resultType == ReturnType.INFO_ALREADY_UPGRADED)
                {
                    if (resultType == ReturnType.INFO_UPGRADE_AVAILABLE)
                    {
                        Uri downloadBaseURL = new Uri(updateBaseURL);
                        Uri updateFileFullPath;
                        if (Uri.TryCreate(downloadBaseURL, _languageUpdateDetail.FileName, out updateFileFullPath))
                        {
                            if (ConnectionUtility.CheckURLConnectivity(updateFileFullPath, 2000))
                            {
                                _state = UpdateState.CheckCompleted;
                                resultType = ReturnType.INFO_UPGRADE_AVAILABLE;
                            }
                            else
                            {
                                _state = UpdateState.CheckFailed;
                                resultType = ReturnType.ERROR_UPGRADE_DOWNLOAD;
                                DesktopLogger.WriteLine("LanguageUpdateManager.RunLanguagePackChange : Failed to connect to the Language Update setup filepath. The issue may be with the connection or download Uri or filename @ " + updateFileFullPath);
                            }
                        }
                        else
                        {
                            _state = UpdateState.CheckFailed;
                            resultType = ReturnType.ERROR_UPGRADE_URI;
                            DesktopLogger.WriteLine("LanguageUpdateManager.RunLanguagePackChange : Failed to connect to the Language Update setup filepath. The issue may be with the download Uri or filename.");
                        }
                    }
                    else
                    {
                        _state = UpdateState.CheckCompleted;
                    }
                }
                else
                {
                    _state = UpdateState.CheckFailed;
                }

                return;
            }
            catch (System.Exception ex)
            {
                DesktopLogger.WriteLine("LanguageUpdateManager.RunLanguagePackChange : Failed to start language pack update process.", ex);
            }
            finally
            {
                if (CheckCompleted != null)
                {
                    CombinedReturnType returnType = new CombinedReturnType() { LanguageUpdateResult = resultType };
                    CheckCompleted(_source, returnType);
                }
            }
        }

        /// <summary>
        /// Does an exact, case-sensitive string comparison with the Program Files path for the
        /// current language. Because CurrentLanguageResourcePath builds that string the same way,
        /// the result is true exactly when it fell back to Program Files.
        /// </summary>
        private bool CheckIfDefaultResourcePath(string sPath)
        {
            bool isDefaultPath = false;
            if(!string.IsNullOrEmpty(sPath))
            {
                string defaultResourcePath = Path.Combine(new string[] { ProgramFilesResourcePath + CurrentLanguage + "\\" });
                isDefaultPath = sPath.Equals(defaultResourcePath);
            }

            return isDefaultPath;
        }

        /// <summary>
        /// Tries three sources in turn and stops at the first that returns
        /// INFO_UPGRADEXML_AVAILABLE: the web XML at updateBaseURL, a cached XML in the scripts
        /// "cached" folder, and an XML embedded in the entry assembly. A failing source never
        /// clears _supportedLanguageList, so a reload that fails everywhere keeps the previous
        /// list.
        /// </summary>
        private void LoadLanguageUpdates()
        {
            List<LanguageUpdateDetail> supportedLanguagesList = null;
            ReturnType resultType = ReturnType.Unknown;
            
            //Load the Script files from Web
            DesktopLogger.WriteLine("LanguageUpdateManager.LoadLanguageUpdates : Trying to load the Update xml file from web for language updates check...");
            try
            {
                resultType = LanguageUpdateUtil.GetLanguageUpdates(updateBaseURL, 
                    _gardeTixFileName, out supportedLanguagesList, false);

                if (resultType == ReturnType.INFO_UPGRADEXML_AVAILABLE)
                {
                    _supportedLanguageList = supportedLanguagesList;
                    _currentLanguageDetailsLoadType = LangaugeDetailsSourceType.FromWeb;
                }
            }
            catch (System.Exception ex)
            {
                DesktopLogger.WriteLine("LanguageUpdateManager.LoadLanguageUpdates : Failed to load xml containing Language Updates information locally from web.", ex);
            }

            //Load the cached Script files
            if (resultType != ReturnType.INFO_UPGRADEXML_AVAILABLE)
            {
                DesktopLogger.WriteLine("LanguageUpdateManager.LoadLanguageUpdates : Trying to load the cached Update xml file for language updates check...");

                try
                {
                    string downloadBaseURL = Path.Combine(new string[] { Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Evritra\\WRITEit\\MyScripts\\cached\\" });
                    
                    resultType = LanguageUpdateUtil.GetLanguageUpdates(downloadBaseURL,
                        "GardeTix_Cached.xml", out supportedLanguagesList, true);

                    if (resultType == ReturnType.INFO_UPGRADEXML_AVAILABLE)
                    {
                        _supportedLanguageList = supportedLanguagesList;
                        _currentLanguageDetailsLoadType = LangaugeDetailsSourceType.FromCache;
                    }
                }
                catch (System.Exception ex)
                {
                    DesktopLogger.WriteLine("LanguageUpdateManager.LoadLanguageUpdates : Failed to load cached xml containing Language Updates information.", ex);
                }
            }


            if (resultType != ReturnType.INFO_UPGRADEXML_AVAILABLE)
            {
                DesktopLogger.WriteLine("LanguageUpdateManager.LoadLanguageUpdates : Trying to load the default Update xml file for language updates check...");

                //Load the default Script file from local. 
                try
                {
                    // The resource name is the namespace of the type named "App" plus
                    // ".GardeTix.xml". SingleOrDefault throws if two types share that name, and a
                    // missing type makes .Namespace throw. Both are caught below.
                    string resourceFolder = Assembly.GetEntryAssembly().GetTypes().SingleOrDefault(t => t.Name == "App").Namespace;

                    // GetManifestResourceStream returns null when no resource has that name. In
                    // that case resultType and the list stay unchanged.
                    Stream streamLang = Assembly.GetEntryAssembly().GetManifestResourceStream(resourceFolder + ".GardeTix.xml");
                    
                    if(streamLang != null)
                    {
                        resultType = LanguageUpdateUtil.GetLanguageUpdates(streamLang, out supportedLanguagesList);

                        if (resultType == ReturnType.INFO_UPGRADEXML_AVAILABLE)
                        {
                            _supportedLanguageList = supportedLanguagesList;
                            _currentLanguageDetailsLoadType = LangaugeDetailsSourceType.Default;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    DesktopLogger.WriteLine("LanguageUpdateManager.LoadLanguageUpdates : Failed to load default xml containing Language Updates information.", ex);
                }
            }
        }

        private ReturnType CheckValidLanguagePack(LanguageUpdateDetail updateLangDetail, string tempSetupPath, out string updatedSetupExePath)
        {
            ReturnType resultType = ReturnType.Unknown;
            updatedSetupExePath = null;

            try
            {
                try
                {
                    string updatedLanguagePackVersion = updateLangDetail.Version;
                    // Version.Parse throws on a malformed string. The inner catch turns that into
                    // ERROR_UPGRADE_DOWNLOAD before anything is extracted.
                    Version uploadedVersion = Version.Parse(updatedLanguagePackVersion);

                    if (File.Exists(tempSetupPath) && LanguageUpdateUtil.ExtractFilesFromZip(tempSetupPath, CurrentLanguageStagingPath))
                    {
                        #region Checking the Version and the Checksum of the language pack in the staging folder
                        ResourceDetails resourceDetails;
                        LanguageUpdateUtil.GetResourceFileDetails(CurrentLanguageStagingPath, "version.xml", out resourceDetails);
                        
                        if (resourceDetails != null && null != resourceDetails.Version && resourceDetails.Version.CompareTo(uploadedVersion) >= 0)
                        {
                            string fileCheckSum = LanguageUpdateUtil.SHA256Checksum(tempSetupPath);
                            if (updateLangDetail.Checksum.Equals(fileCheckSum, StringComparison.InvariantCultureIgnoreCase))
                            {
                                #region Checking the Checksum of all the files present within the staging folder
                                if (resourceDetails.ResourceFileList != null && resourceDetails.ResourceFileList.Count > 0)
                                {
                                    string fileName;
                                    // The loop does not stop at the first mismatch, so every bad
                                    // file is logged. A single mismatch is enough to leave
                                    // ERROR_UPGRADE_CHECKSUM.
                                    foreach (ResourceFileDetail resFileDetail in resourceDetails.ResourceFileList)
                                    {
                                        fileName = resFileDetail.FileName;
                                        // File names are appended straight to the staging path,
                                        // which already ends in a backslash.
                                        fileCheckSum = LanguageUpdateUtil.SHA256Checksum(Path.Combine(new string[] { CurrentLanguageStagingPath + fileName }));

                                        if (!resFileDetail.Checksum.Equals(fileCheckSum, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            resultType = ReturnType.ERROR_UPGRADE_CHECKSUM;
                                            DesktopLogger.WriteLine("LanguageUpdateManager.CheckValidLanguagePack : Checksum is invalid of the language pack file - " + CurrentLanguageStagingPath + fileName);
                                        }
                                        
                                    }
                                    if (resultType == ReturnType.Unknown)
                                    {
                                        resultType = ReturnType.INFO_DOWNLOAD_AVAILABLE;
                                    }
                                }
                                else
                                {
                                    // A pack whose version.xml lists no files is rejected, even
                                    // when the zip checksum matched.
                                    resultType = ReturnType.ERROR_UPGRADE_DOWNLOAD;
                                    DesktopLogger.WriteLine("LanguageUpdateManager.CheckValidLanguagePack : Language Upgrade package is invalid." +
                                        "It deesnot contains the needed resource files.");
                                }
                                #endregion
                            }
                            else
                            {
                                resultType = ReturnType.ERROR_UPGRADE_CHECKSUM;
                                DesktopLogger.WriteLine("LanguageUpdateManager.CheckValidLanguagePack : Checksum is invalid of Language Update pack.");
                            }
                        }
                        else
                        {
                            resultType = ReturnType.ERROR_UPGRADE_DOWNLOAD;
                            DesktopLogger.WriteLine("LanguageUpdateManager.CheckValidLanguagePack : Application is already upgraded or problem in getting the version of the Language Update pack.");
                        }
                        #endregion
                    }
                    else
                    {
                        resultType = ReturnType.ERROR_UPGRADE_DOWNLOAD;
                        DesktopLogger.WriteLine("LanguageUpdateManager.CheckValidLanguagePack : Failed to unzip the language pack to the temporary file path for validity checking. Check the temporary file path - " + tempSetupPath);
                    }
                }
                catch (Exception ex)
                {
                    DesktopLogger.WriteLine("LanguageUpdateManager.CheckValidLanguagePack : Failed to check the validity of the Langauge update pack.", ex);
                    resultType = ReturnType.ERROR_UPGRADE_DOWNLOAD;
                }
            }
            finally
            {
                // The downloaded zip at TempLangPackPath is removed on every outcome. The
                // extracted copy under staging is kept only when the pack passed.
                LanguageUpdateUtil.RemoveFile(TempLangPackPath);
                if (resultType != ReturnType.INFO_DOWNLOAD_AVAILABLE)
                {
                    LanguageUpdateUtil.RemoveDirectory(CurrentLanguageStagingPath);
                }
            }

            return resultType;
        }

        private ReturnType CheckForUpgrade(LanguageUpdateDetail updateLangDetail)
        {
            ReturnType resultType = ReturnType.Unknown;
            try
            {
                Version newVersion = new Version(updateLangDetail.Version);
                Version currentVersion;
                resultType = LanguageUpdateUtil.GetVersionDetails(CurrentLanguageResourcePath, "version.xml", out currentVersion);
                if(ReturnType.ERROR_UPGRADE_XML == resultType && CheckIfDefaultResourcePath(CurrentLanguageResourcePath))
                {
                    //If version file is not existing in defualt installation path, then upgrade is possible
                    resultType = ReturnType.INFO_UPGRADE_AVAILABLE;
                }
                else if (ReturnType.INFO_UPGRADEXML_AVAILABLE == resultType)
                {
                    if (newVersion.CompareTo(currentVersion) > 0)
                    {
                        resultType = ReturnType.INFO_UPGRADE_AVAILABLE;
                    }
                    else
                    {
                        resultType = ReturnType.INFO_ALREADY_UPGRADED;
                    }
                }
            }
            catch (System.Exception ex)
            {
                DesktopLogger.WriteLine("LanguageUpdateManager.CheckForUpgrade : Failed to check if there language update needed.", ex);
                resultType = ReturnType.ERROR_UPGRADE_CHECK;
            }

            return resultType;
        }

        /// <summary>
        /// Looks up CurrentLanguage only. INFO_UPGRADE_AVAILABLE here only means the language is
        /// listed, not that its pack is newer. An unlisted language gives ERROR_UPGRADE_CHECK.
        /// </summary>
        private ReturnType GetLanguageDetails(out LanguageUpdateDetail languageUpdateDetail)
        {
            ReturnType resultType = ReturnType.Unknown;
            languageUpdateDetail = null;

            if (GetLanguageDetailsFromUpdates(CurrentLanguage, out languageUpdateDetail) && languageUpdateDetail != null)
            {
                resultType = ReturnType.INFO_UPGRADE_AVAILABLE;
            }
            else
            {
                resultType = ReturnType.ERROR_UPGRADE_CHECK;
            }

            return resultType;
        }

        /// <summary>
        /// Returns the listed IsInstalled flag. An empty, unlisted or unloaded language gives
        /// false.
        /// </summary>
        public bool CheckLanguagePackInstalled(string currentLanguage)
        {
            bool isLanguageInstalled = false;
            try
            {
                LanguageUpdateDetail languageUpdateDetail = null;
                if (!string.IsNullOrEmpty(currentLanguage) && GetLanguageDetailsFromUpdates(currentLanguage, out languageUpdateDetail))
                {
                    isLanguageInstalled = languageUpdateDetail.IsInstalled;
                }
            }
            catch (System.Exception ex)
            {
                DesktopLogger.WriteLine("LanguageUpdateManager.CheckLanguagePackInstalled : Failed to check whether there is a language pack installed for specified language - " + CurrentLanguage, ex);
            }

            return isLanguageInstalled;
        }

        /// <summary>
        /// True when the language is listed and either is installed or
        /// LanguageUpdateUtil.IsDownloadPossible accepts its file name. An unlisted language gives
        /// false.
        /// </summary>
        public bool CheckLanguageDownload(string language)
        {
            bool isAlreadyDownloaded = false;
            LanguageUpdateDetail languageUpdateDetail = null;
            if (GetLanguageDetailsFromUpdates(language, out languageUpdateDetail))
            {
                if (!languageUpdateDetail.IsInstalled)
                {
                    isAlreadyDownloaded = LanguageUpdateUtil.IsDownloadPossible(languageUpdateDetail.FileName);
                }
                else
                {
                    isAlreadyDownloaded = true;
                }
            }
            return isAlreadyDownloaded;
        }

        /// <summary>
        /// This lookup is shared by the other lookups here. The first exact, case-sensitive match
        /// wins, so any later duplicate entry for the same language is ignored. The return value
        /// and the out value agree: true comes with the entry, false with null.
        /// </summary>
        public bool GetLanguageDetailsFromUpdates(string language, out LanguageUpdateDetail updateLangDetail)
        {
            bool success = false;
            updateLangDetail = null;
            if (_supportedLanguageList != null && _supportedLanguageList.Count > 0)
            {
                foreach (LanguageUpdateDetail languageUpdateDetail in _supportedLanguageList)
                {
                    if (languageUpdateDetail.Language == language)
                    {
                        updateLangDetail = languageUpdateDetail;
                        success = true;
                        break;
                    }
                }
            }

            return success;
        }
        
        /// <summary>
        /// Removes the downloaded zip and the staging folder for every language, not just the
        /// current one.
        /// </summary>
        private void DeleteTempFiles()
        {
            if (!String.IsNullOrEmpty(TempLangPackPath))
            {
                LanguageUpdateUtil.RemoveFile(TempLangPackPath);
            }

            if (!String.IsNullOrEmpty(StagingFolderPath))
            {
                LanguageUpdateUtil.RemoveDirectory(StagingFolderPath);
            }
        }
    }
}
