namespace com.evritra.utilities
{
    /// <summary>
    /// Result of an update check, download or run. The managers report the INFO_/ERROR_UPGRADE_
    /// names; the other names are how the program's windows read the same results, so they share
    /// their values. Unknown (0) means "not reported".
    /// </summary>
    public enum ReturnType
    {
        Unknown = 0,
        UNKNOWN = Unknown,
        ERROR_NONE = Unknown,

        INFO_UPGRADEXML_AVAILABLE = 1,

        INFO_UPGRADE_AVAILABLE = 2,
        SUCCESSNEWERVERSIONAVAILABLE = INFO_UPGRADE_AVAILABLE,

        INFO_ALREADY_UPGRADED = 3,
        ERRORNOTUPDATED = INFO_ALREADY_UPGRADED,
        ERROR_UPDATE_CHECK_NOUPDATE = INFO_ALREADY_UPGRADED,

        INFO_DOWNLOAD_AVAILABLE = 4,
        SUCCESSDOWNLOADED = INFO_DOWNLOAD_AVAILABLE,
        ERROR_UPDATE_DOWNLOAD_SUCCESS = INFO_DOWNLOAD_AVAILABLE,

        INFO_SETUP_DOWNLOADING = 5,
        INPROGRESS = INFO_SETUP_DOWNLOADING,

        INFO_UPGRADE_RUNNING = 6,
        SUCCESSEXECUTABLE = INFO_UPGRADE_RUNNING,

        ERROR_UPGRADE_CHECK = 7,
        ERRORCANNOTCHECKUPDATE = ERROR_UPGRADE_CHECK,
        ERROR_CHECK_EXCEPTION = ERROR_UPGRADE_CHECK,

        ERROR_UPGRADE_CHECKSUM = 8,
        ERRORCHECKSUM = ERROR_UPGRADE_CHECKSUM,
        ERROR_UPDATE_DOWNLOAD_INVALID_CHECKSUM = ERROR_UPGRADE_CHECKSUM,

        ERROR_UPGRADE_DOWNLOAD = 9,
        ERRORCANNOTDOWNLOADUPDATE = ERROR_UPGRADE_DOWNLOAD,
        ERROR_UPDATE_DOWNLOAD = ERROR_UPGRADE_DOWNLOAD,

        ERROR_UPGRADE_SIGNED = 10,
        ERRORINVALIDXMLFILESIGN = ERROR_UPGRADE_SIGNED,
        ERROR_UPDATE_DOWNLOAD_INVALID_SIGNED = ERROR_UPGRADE_SIGNED,

        ERROR_UPGRADE_URI = 11,
        ERRORINVALIDURIFILE = ERROR_UPGRADE_URI,
        ERROR_UPDATE_FILE_URI = ERROR_UPGRADE_URI,

        ERROR_UPGRADE_XML = 12,
        ERRORINVALIDURIXMLFILE = ERROR_UPGRADE_XML,
        ERROR_UPDATE_FILE_XML_NODE = ERROR_UPGRADE_XML,

        ERROR_UPGRADE_XMLSIGNED = 13,
        ERRORINVALIDURIXMLFILESIGN = ERROR_UPGRADE_XMLSIGNED,
        ERROR_UPDATE_FILE_INVALID_SIGNED = ERROR_UPGRADE_XMLSIGNED,

        ERROR_UPGRADE_XMLURI = 14,
        ERRORINVALIDURI = ERROR_UPGRADE_XMLURI,
        ERROR_UPDATE_FILE_INVALID_URI = ERROR_UPGRADE_XMLURI,

        ERROR_UPGRADE_XMLVALUE = 15,
        ERRORINVALIDXMLFILE = ERROR_UPGRADE_XMLVALUE,
        ERROR_UPDATE_FILE_CHECKVALUE = ERROR_UPGRADE_XMLVALUE,

        /// <summary>Read by the settings window; no manager reports it.</summary>
        ERROR_DEVICE_NOT_SUPPORTED = 16
    }

    /// <summary>
    /// The application and language results of one check or download; a part not reported stays
    /// Unknown.
    /// </summary>
    public class CombinedReturnType
    {
        public ReturnType AutoUpdateResult { get; set; } = ReturnType.Unknown;
        public ReturnType LanguageUpdateResult { get; set; } = ReturnType.Unknown;

        public override string ToString()
        {
            return "Application: " + AutoUpdateResult + ", Language: " + LanguageUpdateResult;
        }
    }
}
