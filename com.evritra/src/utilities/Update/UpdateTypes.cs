namespace com.evritra.utilities.Update
{
    /// <summary>
    /// State of an update manager. The managers set the first eight names; the others are how the
    /// program's windows read the same states and share their values. Complete is read but never
    /// set.
    /// </summary>
    public enum UpdateState
    {
        NotRunning = 0,
        None = NotRunning,
        CheckingUpdate = 1,
        Checking = CheckingUpdate,
        CheckCompleted = 2,
        UpdateAvailable = CheckCompleted,
        CheckFailed = 3,
        CheckError = CheckFailed,
        DownloadingUpdate = 4,
        Downloading = DownloadingUpdate,
        InProgress = DownloadingUpdate,
        DownloadCompleted = 5,
        UpdateReady = DownloadCompleted,
        DownloadFailed = 6,
        DownloadError = DownloadFailed,
        Failed = DownloadFailed,
        RunningUpdates = 7,
        Error = RunningUpdates,
        Complete = 8
    }

    /// <summary>
    /// Which part an event is about.
    /// </summary>
    public enum UpdateType
    {
        AutoUpdate = 0,
        ApplicationUpdate = AutoUpdate,
        Application = AutoUpdate,
        LanguageUpdate = 1,
        Language = LanguageUpdate
    }

    /// <summary>
    /// Status shown for a part; the program sets the first name of each pair, the viewer reads the
    /// second.
    /// </summary>
    public enum Status
    {
        Initializing_Download_Checking = 0,
        CREATED = Initializing_Download_Checking,
        Started_In_Progress = 1,
        IN_PROGRESS = Started_In_Progress,
        Success = 2,
        COMPLETED = Success,
        ErrorInProcess = 3,
        FAILED = ErrorInProcess
    }

    /// <summary>
    /// Where the supported-language list was loaded from.
    /// </summary>
    public enum LangaugeDetailsSourceType
    {
        Default,
        FromCache,
        FromWeb
    }

    public delegate void OnCheckCompleted(object source, CombinedReturnType result);

    public delegate void OnDownloadCompleted(object source, UpdateType updateType, CombinedReturnType result);

    public delegate void OnDownloadProgressChanged(object source, UpdateType updateType, CombinedReturnType result);
}
