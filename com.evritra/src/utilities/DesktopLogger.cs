/*
 * Buffers log text from any thread and appends it to one log file from a background worker, with
 * daily rotation and pruning of old files. Callers go through the WriteLine overloads, which set
 * shared static flags such as _isNewLine and _fileName around Write. Write filters by level, adds
 * a timestamp, tabs and exception text, reports real exceptions to the metrics manager and
 * enqueues the result. A BackgroundWorker, started by Initialize or the DebugLevel setter, loops
 * every three seconds. On each pass it renames the file when the day of month changes, lets
 * LogArchiveUtility trim the folder, then drains the queue into basePath + fileName. No log text
 * is appended until an Initialize overload has run, so earlier entries wait in the queue; Flush
 * stops the worker and drains the rest on the calling thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using com.evritra.writeanywhere;
using System.Threading;
using com.evritra.utilities.writeit.metrics;
using System.Text;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;

namespace com.evritra.utilities
{
    /// <summary>
    /// All state is static and shared by every caller; only the queue is guarded by a lock, while
    /// the flags, indent count and file name are read and written without one.
    /// </summary>
    public static class DesktopLogger
    {
        //Configuration Settings hard code strings
        private const string AppConfigSetting_FileName =
            "DebugLogFileName";
        private const string AppConfigSetting_ApplicationName =
            "ApplicationName";
        private const string AppConfigSetting_LogPath =
            "LogPath";
        private const string AppConfigSetting_LoggingLevel =
               "LoggingLevel";
        private const string AppConfigSetting_LogFileLineLength =
            "LogFileLineLength";

        /// <summary>
        /// Values rise with severity: WriteLine with a level keeps an entry only when its level is
        /// at least the current DebugLevel, so at MODERATE (3) a VERBOSE (2) entry is dropped and a
        /// TERSE (4) one kept. The aliases share numbers with TERSE and EXCEPTIONS, but
        /// ConvertLoggingLevelToEnum does not accept them as setting text.
        /// </summary>
        public enum DEBUG_LEVEL
        {
            /// <summary>
            /// OFF makes Write discard every entry and keeps InitBackgroundWorker from starting a
            /// worker.
            /// </summary>
            OFF = 0,
            DEBUG = 1,
            VERBOSE = 2,
            MODERATE = 3,
            TERSE = 4,
            /// <summary>
            /// At this level Write keeps only entries that take its exception path; plain text
            /// entries are dropped.
            /// </summary>
            EXCEPTIONS = 5,
            // Other names callers use.
            High = TERSE,
            SEVERE = EXCEPTIONS,
            HANDWRITING_INPUT_TOOL = EXCEPTIONS
        }

        /// <summary>
        /// Set while a report is being handed to the metrics manager, so that a nested report made
        /// during that call is skipped instead of recursing; it is cleared in the finally block.
        /// </summary>
        private static bool sendingExceptionMetrics = false;

        /// <summary>
        /// Internally used static bool to specify whether the Initialise has been called and passed in all the good stuff.
        /// </summary>
        private static bool _initialisationIsDone = false;

        /// <summary>
        /// Internally used constant specifying the date stamp
        /// </summary>
        private const string DateStampFormat = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// WriteLine with level EXCEPTIONS wraps plain text in an exception carrying this message
        /// so that it survives the EXCEPTIONS filter; Write then strips the message from the output
        /// and does not report it to metrics.
        /// </summary>
        private const string _exceptionDummyString = "This is a dummy exception; passed along because this Log entry was deemed EXCEPTIONS level Log";

        /// <summary>
        /// Internally used field specifying the number of indents of the debug message.  The Indent and Unindent
        /// functions change this member.
        /// </summary>
        private static int _indents = 0;

        /// <summary>
        /// The day of the entry into the log file
        /// </summary>
        private static int _recycleDay = 0;

        /// <summary>
        /// Internally used field specifying whether or not the current write character is a new line.
        /// </summary>
        private static bool _isNewLine = true;

        /// <summary>
        /// Internally used field specifying whether or not WriteIt is executing a command for the first time
        /// </summary>
        private static bool _isNewExecution = true;

        /// <summary>
        /// Internally used field specifying whether or not a log entry is an Exception or not
        /// </summary>
        private static bool _isAnException = true;

        /// <summary>
        /// Joined to _basePath by plain concatenation when appending and rotating; it is read at
        /// write time, so changing it also redirects entries that are already queued.
        /// </summary>
        private static string _fileName;

        /// <summary>
        /// Taken from Constants.Application.Name by either Initialize overload whenever that value
        /// is not blank.
        /// </summary>
        private static string _applicationName;

        /// <summary>
        /// Must end with a directory separator, since paths are built as _basePath + _fileName
        /// without Path.Combine.
        /// </summary>
        private static string _basePath;

        /// <summary>
        /// Raw level text from settings or the caller; ConvertLoggingLevelToEnum converts it on
        /// each Initialize, and it stays null if never given, which yields OFF.
        /// </summary>
        private static string _loggingLevel;

        /// <summary>
        /// Default wrap width in characters for FormatLogSpacing, and the fallback value of
        /// GetAppSettingsInt.
        /// </summary>
        private const int MaxLogFileLineLength = 129;
        private static int _maxLogFileLineLength = MaxLogFileLineLength;

        /// <summary>
        /// Private member to hold values about any problems during Configuring the Desktop Logger.
        /// </summary>
        private static string _confgurationSettingsErrorMessage;

        /// <summary>
        /// Backing field for the static debug level value.
        /// </summary>
        private static DEBUG_LEVEL _debugLevel;

        /// <summary>
        /// Background worker to allow all the debug logging to logging happen on a background thread.
        /// </summary>
        private static BackgroundWorker _backgroundWorker;

        /// <summary>
        /// Queue used for queueing up debug log entries on whichever thread logging data, so that the background 
        /// thread can dequeue it and write it out without collisions.
        /// </summary>
        private static Queue _queueInner = null;
        /// <summary>
        /// Write and DeQueue lock this wrapper as well, so DeQueue's count check and its batch of
        /// dequeues run as one step.
        /// </summary>
        private static Queue _queueLog = null;

        /// <summary>
        /// Sets up the log queue and the default file name, log path, debug level and application name.
        /// </summary>
        static DesktopLogger()
        {
            _queueInner = new Queue();
            // The wrapper makes single Enqueue and Dequeue calls thread-safe; after this the inner
            // queue is reached only through it.
            _queueLog = Queue.Synchronized(_queueInner);

            _fileName = "debug.log";
            // If building the AppData path throws, a logs2 folder under Program Files is used
            // instead. The trailing separator is needed by the concatenation in DeQueue and
            // RecycleFile.
            try
            {
                _basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evritra",
                Constants.Application.Name, "logs") + Path.DirectorySeparatorChar;
            }
            catch 
            {
                _basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Evritra",
                Constants.Application.Name, "logs2") + Path.DirectorySeparatorChar;
            }
            // Default until Initialize runs. No worker is started here, so entries stay in memory
            // until Initialize or the DebugLevel setter starts one.
            _debugLevel = DEBUG_LEVEL.EXCEPTIONS;
            _applicationName = "Unknown Application";

            _maxLogFileLineLength = MaxLogFileLineLength;

            // Starts empty so Initialize records its success text; GetAppSettingString appends to
            // it on failures.
            _confgurationSettingsErrorMessage = "";
            
        }

        /// <summary>
        /// Reads overrides from the settings manager, and each blank value keeps the current
        /// default. It ends by converting the level, starting the worker if the level is not OFF,
        /// and unlocking DeQueue.
        /// </summary>
        public static void Initialize(SettingsManager SettingsManagerInstance)
        {

            string FileNameConfigValue  =
                SettingsManagerInstance.Get<string>(SettingsKey.DebugLogFileName, SettingsLocation.Any);
            string BasePathConfigValue =
                SettingsManagerInstance.Get<string>(SettingsKey.LogPath  , SettingsLocation.Any);
            // This value comes from the LoggingLevel key and becomes _loggingLevel.
            string ApplicationNameConfigValue  =
                SettingsManagerInstance.Get<string>(SettingsKey.LoggingLevel, SettingsLocation.Any);
            string  appConfigSetting_ApplicationNameBuiltInTest = 
                Constants.Application.Name;
            string  LogFileLineLengthConfigValue =
                SettingsManagerInstance.Get<int>(SettingsKey.LogFileLineLength, SettingsLocation.Any).ToString();
            if (!String.IsNullOrWhiteSpace(FileNameConfigValue))
            {
                _fileName = FileNameConfigValue;
            }

            if (!String.IsNullOrWhiteSpace(BasePathConfigValue))
            {
                _basePath = BasePathConfigValue;
            }

            if (!String.IsNullOrWhiteSpace(appConfigSetting_ApplicationNameBuiltInTest))
            {
                _applicationName = appConfigSetting_ApplicationNameBuiltInTest;
            }

            if (!String.IsNullOrWhiteSpace(ApplicationNameConfigValue))
            {
                _loggingLevel = ApplicationNameConfigValue;
            }
            if (String.IsNullOrWhiteSpace(_confgurationSettingsErrorMessage))
            {
                _confgurationSettingsErrorMessage =
                    "App.Config Settings Configured without Exception";
            }

            // If no level text has ever been supplied, _loggingLevel is null and this yields OFF,
            // replacing the EXCEPTIONS default from the static constructor; Write then discards
            // everything and no worker starts.
            _debugLevel = ConvertLoggingLevelToEnum(_loggingLevel);

            InitBackgroundWorker();
            // Set last: DeQueue and Flush write nothing until this flag is true.
            _initialisationIsDone = true;
        }


        /// <summary>
        /// Same steps as the settings overload, with values given directly. Blank arguments leave
        /// the current values in place, so a second call with a null level reuses the earlier
        /// level.
        /// </summary>
        public static void Initialize(string fileName, string basePath, string loggingLevel, int lineLength = MaxLogFileLineLength)
        {
            string appConfigSetting_ApplicationNameBuiltInTest = Constants.Application.Name;
            if (!String.IsNullOrWhiteSpace(fileName))
            {
                _fileName = fileName;
            }

            if (!String.IsNullOrWhiteSpace(basePath))
            {
                _basePath = basePath;
            }

            if (!String.IsNullOrWhiteSpace(appConfigSetting_ApplicationNameBuiltInTest))
            {
                _applicationName = appConfigSetting_ApplicationNameBuiltInTest;
            }

            if (!String.IsNullOrWhiteSpace(loggingLevel))
            {
                _loggingLevel = loggingLevel;
            }
            if (String.IsNullOrWhiteSpace(_confgurationSettingsErrorMessage))
            {
                _confgurationSettingsErrorMessage =
                    "App.Config Settings Configured without Exception";
            }

            _debugLevel = ConvertLoggingLevelToEnum(_loggingLevel);

            InitBackgroundWorker();
            _initialisationIsDone = true;
        }

        /// <summary>
        /// Sets the internally used logging level for the background worker.  At this time, changing this property will not 
        /// actually shut down any debug that had been taking place at the previous logging level, the debugs are just changed
        /// to the new debug level.
        /// </summary>
        public static DEBUG_LEVEL DebugLevel
        {
            get
            {
                return _debugLevel;
            }
            set
            {
                _debugLevel = value;
                // Setting any level other than OFF starts a worker when none is running. Setting
                // OFF leaves a running worker alive, but Write then drops every entry.
                InitBackgroundWorker();
            }
        }

        public static string BasePath
        {
            get
            {
                return _basePath;
            }
            set
            {
                // No separator is added here: "logs" followed by FileName "debug.log" gives the
                // path "logsdebug.log".
                _basePath = value;
            }
        }

        public static string ApplicationName
        {
            get
            {
                return _applicationName;
            }
            set
            {
                _applicationName = value;
            }
        }

        /// <summary>
        /// Sets the internally used 'debugFileName' field to the specified value.  As soon as this property is set, the logging
        /// service will cease writing to the previously specified file and will begin outputting debug info to the provided file
        /// name.
        /// </summary>
        public static string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        public static int LogFileLineLengthMax
        {
            get {
                return _maxLogFileLineLength;
            }
            set
            {
                // Wrap width that FormatLogSpacing reads on each call.
                _maxLogFileLineLength = value;
            }
        }

        /// <summary>
        /// Asks the worker to stop, then drains the queue on the calling thread, one DeQueue batch
        /// of about two million characters per pass. The worker only sees the cancel request after
        /// its current three-second sleep, so it may run one more DeQueue in parallel; the queue
        /// lock keeps the two from taking the same entries. A later DebugLevel set or Initialize
        /// with a level other than OFF starts a fresh worker.
        /// </summary>
        public static void Flush()
        {
            if (_backgroundWorker != null)
            {
                _backgroundWorker.CancelAsync();
            }
            // The initialisation check also keeps this loop from spinning forever, because DeQueue
            // removes nothing before Initialize.
            while (_queueLog != null && _initialisationIsDone && _queueLog.Count > 0)
            {
                DeQueue();
            }
        }

        /// <summary>
        /// Formats one entry and enqueues it; the WriteLine overloads wrap this call and reset
        /// _isNewLine afterwards. The exception argument doubles as a type marker: text containing
        /// the bogus marker string means plain text, and any other exception means a real one. A
        /// null exception, or any other failure, drops the entry silently through the catch at the
        /// end.
        /// </summary>
        public static void Write(string debugText, Exception exception)
        {
            bool isAnIgnoreException = false;
            try
            {
                if (_debugLevel != DEBUG_LEVEL.OFF)
                {
                    // The flag ends up true for a real exception, because the marker string means
                    // plain text.
                    if (exception.ToString().Contains("_This_iS_a_BoGus_ExCePYTioN_"))
                    {
                        isAnIgnoreException = false;
                    }
                    else
                    {
                        isAnIgnoreException = true;
                    }
                    // Only the first Write in the process adds one tab of indent, and that tab
                    // stays for all later entries until Unindent removes it.
                    if (_isNewExecution)
                    {
                        _isNewExecution = false;
                        _indents = _indents + 1;
                    }

                    // This overwrites the value the WriteLine overload set before calling, so the
                    // marker check alone decides the path.
                    _isAnException = isAnIgnoreException;

                    // At EXCEPTIONS level plain text is dropped here. EXCEPTIONS-level text from
                    // WriteLine arrives wrapped in the dummy exception, so it is kept.
                    bool exceptionMsgButNotExceptionLogLevel = ((_debugLevel == DEBUG_LEVEL.EXCEPTIONS) && (_isAnException == false));

                    if (!exceptionMsgButNotExceptionLogLevel)
                    {
                        string saveThis = "";

                        // Text, tabs and timestamp are added only when _isNewLine is set, and each
                        // WriteLine sets it again after its Write. For example, with one indent
                        // "Start\r\n" becomes the timestamp, a tab, a second tab, then
                        // "Start\r\n".
                        if (_isNewLine)
                        {
                            //Indent debug text in the file by tabs
                            for (int i = 0; i < _indents; i++)
                            {
                                debugText = "\t" + debugText;
                            }
                            saveThis = DateTime.Now.ToString(DateStampFormat) + "\t" + debugText;
                        }

                        if (_isAnException)
                        {
                            // The whole InnerException chain, each level followed by " : : \r\n",
                            // is appended after the entry's own "\r\n".
                            string exceptionArguments = GetExceptionArguments(exception);

                            if (!String.IsNullOrWhiteSpace(exceptionArguments))
                            {
                                saveThis += exceptionArguments;
                            }

                            // The dummy exception's ToString is "System.Exception: " plus the
                            // marker message. Once the message is removed, "System.Exception:  :
                            // :" is removed too, leaving only " \r\n" after the text.
                            if (saveThis.Contains(_exceptionDummyString))
                            {
                                saveThis = saveThis.Replace(_exceptionDummyString, "");
                                saveThis = saveThis.Replace("System.Exception:  : :", "");
                            }
                            else
                            {
                                // Only the exception text is reported, not the caller's message,
                                // and the result of the metrics call is not used.
                                SendExceptionStringToMetrics(exceptionArguments);
                            }
                        }

                        LogToDebugWindow(saveThis);

                        //If this was not an exception, and we have some fun debug levels going .. do the next section
                        if (!_isAnException)
                        {
                            //Make a debug text if appropriate
                            if (_debugLevel == DEBUG_LEVEL.TERSE)
                            {
                                // Truncation counts the timestamp and tabs too, and exception
                                // entries are never cut. At TERSE a 150-character entry keeps its
                                // first 100 characters, losing its own line ending, and gets a
                                // fresh "\r\n"; MODERATE works the same way at 200.
                                if (saveThis.Length >= 100)
                                {
                                    saveThis = saveThis.Substring(0, 100) + "\r\n";
                                }
                            }
                            else if (_debugLevel == DEBUG_LEVEL.MODERATE)
                            {
                                if (saveThis.Length >= 200)
                                {
                                    saveThis = saveThis.Substring(0, 200) + "\r\n";
                                }
                            }
                        }
                        if (_queueLog != null)
                        {
                            // Locked as well as synchronized so that an Enqueue cannot fall
                            // between DeQueue's count check and its dequeues.
                            lock (_queueLog)
                            {
                                _queueLog.Enqueue(saveThis);
                            }
                        }
                        // WriteLine sets this back to true after the call returns.
                        _isNewLine = false;
                        _fileName = FileName;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Passes an exception carrying the marker string so that Write treats the text as plain,
        /// then marks the next entry as a new line.
        /// </summary>
        public static void WriteLine(string debugText)
        {
            _isAnException = false;
            Write(debugText + "\r\n", new Exception("_This_iS_a_BoGus_ExCePYTioN_"));
            _isNewLine = true;
        }

        public static void WriteLine(string debugText, DEBUG_LEVEL debugLevel)
        {
            _isAnException = false;
            // Level filter: when the current level is TERSE (4), MODERATE (3) is dropped and
            // EXCEPTIONS (5) kept. When the current level is OFF, everything passes here but Write
            // drops it.
            if (debugLevel >= _debugLevel)
            {
                // EXCEPTIONS-level text goes through the exception path with the dummy exception,
                // so it survives Write's EXCEPTIONS filter without being reported to metrics.
                if (debugLevel == DEBUG_LEVEL.EXCEPTIONS)
                {
                    WriteLine(debugText, new Exception(_exceptionDummyString));
                }
                else
                {
                    WriteLine(debugText);
                }
            }
        }

        public static void WriteLine(string debugText, DEBUG_LEVEL debugLevel, string fileName)
        {
            _isAnException = false;
            // The new file name is kept for all later entries and also applies to entries still
            // queued, because DeQueue reads _fileName when it writes.
            _fileName = fileName;
            WriteLine(debugText, debugLevel);
        }

        public static void WriteLine(string debugText, string fileName)
        {
            _isAnException = false;
            _fileName = fileName;
            WriteLine(debugText);
        }

        /// <summary>
        /// Real-exception path: the exception chain is appended to the text and reported to
        /// metrics. It has no level filter, so it is kept at every level except OFF.
        /// </summary>
        public static void WriteLine(string debugText, Exception exception)
        {
            _isAnException = true;
            Write(debugText + "\r\n", exception);
            _isNewLine = true;
        }

        public static void WriteLine(string debugText, DEBUG_LEVEL debugLevel, Exception exception)
        {
            _isAnException = true;
            // Same level filter as the plain-text overload.
            if (debugLevel >= _debugLevel)
            {
                WriteLine(debugText, exception);
            }
        }

        public static void WriteLine(string debugText, DEBUG_LEVEL debugLevel, string fileName,
                                     Exception exception)
        {
            _isAnException = true;
            _fileName = fileName;
            WriteLine(debugText, debugLevel, exception);
        }

        public static void WriteLine(string debugText, string fileName, Exception exception)
        {
            _isAnException = true;
            _fileName = fileName;
            WriteLine(debugText, exception);
        }

        public static void Indent()
        {
            _indents += 1;
        }

        public static void Unindent()
        {
            // Stops at zero, so extra Unindent calls are ignored.
            if (_indents > 0)
            {
                _indents -= 1;
            }
        }


        /// <summary>
        /// Runs on the worker's thread until cancelled: rotate if the day changed, write one batch,
        /// sleep three seconds, so an entry can wait about three seconds before it reaches disk.
        /// Any exception, such as a failed folder creation or rename, ends the loop silently; the
        /// next InitBackgroundWorker call then finds the worker not busy and starts another.
        /// </summary>
        private static void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The folder is created only once, at start; if it is removed later, appends fail
                // and their batches are lost.
                if (!Directory.Exists(_basePath))
                    Directory.CreateDirectory(_basePath);
                BackgroundWorker _b = (BackgroundWorker)sender;
                while (!_b.CancellationPending)
                {
                    RecycleFile();
                    DeQueue();
                    Thread.Sleep(3000);
                }
            }
            catch (UnauthorizedAccessException)
            {
                //Silent catch
            }
            catch (Exception)
            {
                //Silent catch, no need to log something as non-critical as debugging data.
            }
        }

        /// <summary>
        /// Moves one batch from the queue to the file. Entries are concatenated under the lock and
        /// appended outside it, so callers of Write are not held up by file I/O. The size check
        /// runs before each append, so a batch stops once it reaches 2,097,152 characters and may
        /// exceed that by one entry; the rest waits for the next call.
        /// </summary>
        private static void DeQueue()
        {
            if (_queueLog != null && _initialisationIsDone)
            {
                StringBuilder _textToWrite = new StringBuilder();
                lock (_queueLog)
                {
                    if (_queueLog.Count > 0)
                    {
                        while (_queueLog.Count > 0 && _textToWrite.Length < 2097152) // 2MB : 2MB*8 = 16Mb. 
                        {
                            string dequeued = (string)_queueLog.Dequeue();
                            if (dequeued != null)
                            {
                                _textToWrite.Append(dequeued);
                            }
                        }
                    }
                }

                // Entries are already removed from the queue at this point, so an empty file name
                // or a failed append discards the batch.
                if (_fileName != "" && _textToWrite.Length > 0)
                {
                    try
                    {
                        string _textToActuallyWrite = _textToWrite.ToString();
                        System.IO.File.AppendAllText(_basePath + _fileName, _textToActuallyWrite);
                    }
                    catch
                    {
                        //Silent catch, no need to log something as unimportant as debugging data.
                    }
                }
            }
        }

        /// <summary>
        /// Case-insensitive match of the five names. Null, blank or anything else, including the
        /// alias names, gives OFF; for example "verbose" gives VERBOSE and "High" gives OFF.
        /// </summary>
        private static DEBUG_LEVEL ConvertLoggingLevelToEnum(string settingValue)
        {
            DEBUG_LEVEL returnValue = DEBUG_LEVEL.OFF;
            if (!string.IsNullOrWhiteSpace(settingValue))
            {
                switch (settingValue.ToUpper())
                {
                    case "DEBUG":
                        returnValue = DEBUG_LEVEL.DEBUG;
                        break;
                    case "VERBOSE":
                        returnValue = DEBUG_LEVEL.VERBOSE;
                        break;
                    case "MODERATE":
                        returnValue = DEBUG_LEVEL.MODERATE;
                        break;
                    case "TERSE":
                        returnValue = DEBUG_LEVEL.TERSE;
                        break;
                    case "EXCEPTIONS":
                        returnValue = DEBUG_LEVEL.EXCEPTIONS;
                        break;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Builds a sortable stamp yyyyMMdd_HHmmss_fff with each part zero-padded by hand; for
        /// example 9:05:03 and 7 ms give "_090503_007" after the date digits. RecycleFile uses it
        /// as the prefix of rotated log names.
        /// </summary>
        private static string GetDateTimeString(System.DateTime dtDateTime)
        {
            string dt;
            dt = dtDateTime.Year.ToString();
            dt = dt + (dtDateTime.Month < 10 ? "0" + dtDateTime.Month.ToString() : dtDateTime.Month.ToString());
            dt = dt + (dtDateTime.Day<10?"0"+dtDateTime.Day.ToString():dtDateTime.Day.ToString());
            dt = dt + "_" + (dtDateTime.Hour<10?"0"+dtDateTime.Hour.ToString():dtDateTime.Hour.ToString());
            dt = dt + (dtDateTime.Minute<10?"0"+dtDateTime.Minute.ToString():dtDateTime.Minute.ToString());
            dt = dt + (dtDateTime.Second < 10 ? "0" + dtDateTime.Second.ToString() : dtDateTime.Second.ToString());
            if (dtDateTime.Millisecond < 10)
            {
                dt = dt + "_00" + dtDateTime.Millisecond.ToString();
            }
            else if (dtDateTime.Millisecond < 100 )
            {
                dt = dt + "_0" + dtDateTime.Millisecond.ToString();
            }
            else
            {
                dt = dt + "_" + dtDateTime.Millisecond.ToString();
            }
            return dt;
        }

        /// <summary>
        /// Reads a string from the application's appSettings through AppSettingsReader. A blank
        /// value records a message and returns that blank value. A null key, or any other failure
        /// such as a missing key, appends " KEY WAS NULL; " and the exception text to
        /// _confgurationSettingsErrorMessage and returns null.
        /// </summary>
        private static string GetAppSettingString( string key)
        {
            string returnValue = null;
            var appSettingsReader = new AppSettingsReader();
            try
            {
                if (key != null)
                {
                    // key exists AND does not == null
                    object obj = appSettingsReader.GetValue(key, typeof(string));
                    returnValue = (string)obj;
               
                    if (String.IsNullOrWhiteSpace(returnValue))
                    {
                        // exception if key exists but == null
                        throw new MissingAppConfigException("Value missing for key: " + key);
                    }
                }
                else
                {
                    throw new Exception("Key was null");
                }
            }
            catch (MissingAppConfigException castError)
            {
                _confgurationSettingsErrorMessage = _confgurationSettingsErrorMessage +
                        "Could not apply App.Config settings: " + castError.ToString();
            }
            catch (Exception e)
            {
                _confgurationSettingsErrorMessage += " KEY WAS NULL; ";
                _confgurationSettingsErrorMessage = _confgurationSettingsErrorMessage +
                      "Uncaught Exception Configuring Application from settings: " + e.ToString();
            }
         
            return returnValue;
        }

        /// <summary>
        /// Falls back to MaxLogFileLineLength only when the text is not a number. A null setting
        /// converts to 0, and a value outside the Int16 range throws OverflowException to the
        /// caller.
        /// </summary>
        private static int GetAppSettingsInt(string key)
        {
            int lineLengthToUse = MaxLogFileLineLength;
            string appSetting = GetAppSettingString(key);
            try
            {
                lineLengthToUse = System.Convert.ToInt16(appSetting);
            }
            catch (FormatException)
            {
                // this is silent because we will get exceptions often here whet App.Config Settings are screwey.
                // no big deal
            }
            return lineLengthToUse;
        }

        /// <summary>
        /// Joins the ToString of each exception down the InnerException chain, each followed by " :
        /// : \r\n"; null gives an empty string. Exception.ToString already includes inner
        /// exceptions, so with one inner exception the result is the outer text (inner included), a
        /// separator, the inner text again, and a second separator.
        /// </summary>
        private static string GetExceptionArguments(Exception ex)
        {
            string returnObject = "";
     

            Exception _e = ex;
            while (_e != null)
            {
                returnObject = returnObject + _e.ToString();
                _e = _e.InnerException;
                returnObject = returnObject + " : : \r\n";
            }

            return returnObject;

        }

        /// <summary>
        /// Sends the given exception information to the metrics manager, guarding against re-entrant sends.
        /// </summary>
        /// <param name="additionalExceptionInformation"></param>
        private static string SendExceptionStringToMetrics(string additionalExceptionInformation)
        {
            // internalLog ends up as the text that was sent, a note that a send was already in
            // progress, or a placeholder, with any error text appended.
            String internalLog = "";
            string metricRecordingErrors = "";
            try
            {
                if (!sendingExceptionMetrics)
                {
                    // Raised before LogException, so an exception logged through DesktopLogger
                    // during that call finds the flag set and skips sending.
                    sendingExceptionMetrics = true;
                    // Single quotes are doubled and the namespace prefix shortened before sending;
                    // for example com.evritra.writeanywhere.Settings becomes WI.Settings.
                    internalLog = additionalExceptionInformation.Replace("; \r\n","");
                    internalLog = internalLog.Replace("'", "''");
                    internalLog = internalLog.Replace("com.evritra.writeanywhere.", "WI.");
                    WRITEitMetricsManager.Instance.LogException(internalLog);
                }
                else
                {
                    internalLog = "SendExceptionStringToMetrics is ALREADY sending ExceptionMetric; ";
                }
            }
            catch (Exception e)
            {
                // dont put exception recorsion here or you
                //will get an infinite loop where this catches
                //its own recuisng error be careful.
                if (string.IsNullOrWhiteSpace(metricRecordingErrors))
                {
                    // metricRecordingErrors is always empty when this runs, so the message and
                    // stack trace of the one failure are kept.
                    metricRecordingErrors = metricRecordingErrors + e.Message + e.StackTrace;
                }
            }
            finally
            {
                try
                {
                    // A blank internalLog means either the failure came before any assignment, for
                    // example a null argument making Replace throw, or the text itself was blank.
                    if (string.IsNullOrWhiteSpace(internalLog))
                    {
                        internalLog = "METRICS MANAGER COULD NOT BE INSTANTIATED IN DESKTOP LOGGER; ";
                    }
                    if (!string.IsNullOrWhiteSpace(metricRecordingErrors))
                    {
                        internalLog += metricRecordingErrors;
                    }
                }
                finally
                {
                    // The inner finally clears the flag even if building internalLog throws.
                    sendingExceptionMetrics = false;
                }
            }
            return internalLog;
        }

        /// <summary>
        /// Wraps long lines. Each line, found by GetIndexOfReturnCharacter, is copied whole when
        /// shorter than _maxLogFileLineLength; otherwise only that many characters are copied,
        /// followed by "\r\n   ", and the search resumes from there. With width 129, a
        /// 300-character line ending in "\r\n" becomes pieces of 129, 129 and 42 characters, the
        /// first two each followed by the break and three spaces.
        /// </summary>
        private static string FormatLogSpacing(string unformattedLogOutput)
        {
            StringBuilder formattedLogFileOutput = new StringBuilder();
            formattedLogFileOutput.Append("");

            int currentCounterIndex = 0;
            int sizeOfBlockRequired = 0;
            int lengthOfLogOutput = unformattedLogOutput.Length;
            bool needsExtraReturn = false;
            bool writeToEndOfLogAndBreak = false;
            string substring = "";
            do
            {
                needsExtraReturn = false;
                int indexOfReturnCharacter = GetIndexOfReturnCharacter(unformattedLogOutput, currentCounterIndex, lengthOfLogOutput);
                // The second condition ends the loop once currentCounterIndex reaches the end of
                // the text, even if a line end is reported.
                if (indexOfReturnCharacter != -1 && (currentCounterIndex + sizeOfBlockRequired) < lengthOfLogOutput)
                {
                    int subStringValue = (indexOfReturnCharacter - currentCounterIndex);
                    if (subStringValue < _maxLogFileLineLength)
                    {
                        sizeOfBlockRequired = sizeOfBlockRequired + subStringValue;
                    }
                    else
                    {
                        sizeOfBlockRequired = sizeOfBlockRequired + Math.Min(subStringValue, _maxLogFileLineLength);
                        needsExtraReturn = true;
                    }
                }
                else
                {
                    writeToEndOfLogAndBreak = true;
                }
                if (!writeToEndOfLogAndBreak)
                {
                    substring = unformattedLogOutput.Substring(currentCounterIndex, sizeOfBlockRequired);
                }
                else
                {
                    substring = unformattedLogOutput.Substring(currentCounterIndex);
                }
                formattedLogFileOutput.Append(substring);

                // The final remainder is copied without a trailing break.
                if (needsExtraReturn && !writeToEndOfLogAndBreak)
                {
                    formattedLogFileOutput.Append("\r\n   ");
                    //need some shift over or yiou cannot read else.
                }
                currentCounterIndex += sizeOfBlockRequired;
                sizeOfBlockRequired = 0;
                needsExtraReturn = false;
            }
            while (writeToEndOfLogAndBreak == false);


            return formattedLogFileOutput.ToString();
        }

        /// <summary>
        /// Looks for "\r\n" from currentCounterIndex and returns the index just past it; for
        /// example, in "ab\r\ncd" searched from 0, IndexOf gives 2 and the result is 4. If no
        /// "\r\n" is found, "\n" is searched from the start of the text with an offset of 4 instead
        /// of 2. Any result not beyond currentCounterIndex, and any exception, gives -1, which
        /// FormatLogSpacing takes as the end of the text.
        /// </summary>
        private static int GetIndexOfReturnCharacter(string unformattedLogOutput, int currentCounterIndex, int lengthOfLogOutput)
        {
            int returnResult = -1;
            string returnMessageForWindows = "\r\n";
            string returnMessageForMac = "\n";
            // Length of "\r\n", 2, added so that the result points just past the line end.
            int sizeOfReturnMessageForIndexOfTheReturnResult = returnMessageForWindows.ToCharArray().Length;
            try
            {
                // not assigning this right now..
                // but we want to keep this
                // around in case we need to use it
                // in the future. today .. not so much.
                System.Text.RegularExpressions.Regex TimeStampClock =
                    new System.Text.RegularExpressions.Regex("[\\d\\d\\d\\d-\\d\\d-\\d\\d \\d\\d:\\d\\d:\\d\\d.\\d\\d\\d]");

                returnResult = unformattedLogOutput.IndexOf(returnMessageForWindows, currentCounterIndex);
                if (returnResult == -1)
                {
                    returnResult = unformattedLogOutput.IndexOf(returnMessageForMac);
                    sizeOfReturnMessageForIndexOfTheReturnResult = sizeOfReturnMessageForIndexOfTheReturnResult + (returnMessageForWindows.ToCharArray().Length);
                }
                if (returnResult != -1)
                {
                    returnResult = returnResult + sizeOfReturnMessageForIndexOfTheReturnResult;
                }

                if (returnResult <= currentCounterIndex)
                {
                    returnResult = -1; // get it to break out for some reason it never breaks otherwise
                }
            }
            catch
            {
                returnResult = -1; // get it to break out for some reason it never breaks otherwise
            }
            return returnResult;
        }


        /// <summary>
        /// Moves the file on any date change
        /// </summary>
        private static void RecycleFile()
        {
            // Compares the day of month only. _recycleDay starts at 0, so the first pass after
            // start-up renames any log left from earlier.
            if (_recycleDay != DateTime.Now.Day)
            {
                _recycleDay = DateTime.Now.Day;
                if (System.IO.File.Exists(_basePath + FileName))
                {
                    // The rotated name puts the timestamp before the file name. Any exception from
                    // this rename reaches the catch in backgroundWorker_DoWork and ends the worker
                    // loop.
                    System.IO.File.Move(_basePath + FileName,
                                        _basePath + GetDateTimeString(DateTime.Now) + "_" + FileName);
                }
                // Runs even when there was nothing to rename, and prunes the whole folder, rotated
                // logs and any other files alike.
                LogArchiveUtility.StartArchiving(_basePath);
            }
        }

        /// <summary>
        /// A call with a level other than OFF starts a worker unless one is already running and
        /// not cancelled; this runs on each Initialize and each DebugLevel set.
        /// </summary>
        private static void InitBackgroundWorker()
        {
            if (_debugLevel != DEBUG_LEVEL.OFF &&
                (_backgroundWorker == null || !_backgroundWorker.IsBusy || _backgroundWorker.CancellationPending))
            {
                // A replaced worker that was cancelled keeps running until its sleep ends, so both
                // may briefly call DeQueue; the queue lock serialises them.
                _backgroundWorker = new BackgroundWorker();
                _backgroundWorker.WorkerSupportsCancellation = true;
                _backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);

                _backgroundWorker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// There is no Helper or Debugging Text Box Type anymore, so this does nothing.
        /// </summary>
        /// <param name="debugTextDTS"></param>
        private static void LogToDebugWindow(string debugTextDTS)
        {
        }
    }

     /// <summary>
     /// Trims a folder to its 31 newest files by creation time. ArchiveIsNeeded lists the folder
     /// first, and ExecuteArchive works from that cached listing, so the two must run in that
     /// order.
     /// </summary>
     class LogArchiveUtility
    {
        /// <summary>
        /// Set by StartArchiving and ArchiveIsNeeded and read by ExecuteArchive during the same
        /// run.
        /// </summary>
        static string _workingLogDirectory;

        static System.IO.FileInfo[] _logFiles;
        static int _logCount;

        /// <summary>
        /// Contains no await, so the whole check and deletion run synchronously on the calling
        /// thread, which here is the logging worker.
        /// </summary>
        internal static async void StartArchiving(string logDirectoryPath)
        {
            bool _ArchiveIsNeeded = true;
            _workingLogDirectory = logDirectoryPath;
            _ArchiveIsNeeded = ArchiveIsNeeded();
            if (_ArchiveIsNeeded)
            {
                ExecuteArchive();
            }

        }

        private static async void ExecuteArchive()
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(_workingLogDirectory) && _logFiles != null && _logFiles.Length > 0)
                {
                    List<System.IO.FileInfo> oldLogFiles = new List<System.IO.FileInfo>();
                    foreach (var fileInfo in _logFiles)
                    {
                        oldLogFiles.Add(fileInfo);
                    }
                    // Newest first, so indices 0 to 30 are kept; for example, 35 files lose the
                    // four oldest at indices 31 to 34. A failed deletion stops the loop and is
                    // logged from the catch.
                    var sortedList = oldLogFiles.OrderByDescending(o => o.CreationTime).ToList();
                    for (int i = 31; i < sortedList.Count; i++)
                    {
                        string pathToDelete = sortedList[i].FullName;
                        System.IO.File.Delete(pathToDelete);
                    }
                }
                else
                {
                    string args = "";
                    if (String.IsNullOrWhiteSpace(_workingLogDirectory))
                    {
                        args += "_workingLogDirectory is empty; ";
                    }
                    if (_logFiles == null)
                    {
                        args += "null == _logFiles; ";
                    }
                    else if (_logFiles.Length == 0)
                    {
                        args += "_logFiles.Length == 0; ";
                    }

                    if (!String.IsNullOrWhiteSpace(args))
                    {
                        // Logged at EXCEPTIONS level so the message is kept even when only
                        // exceptions are logged; it goes into the same queue and is written on a
                        // later pass.
                        DesktopLogger.WriteLine(
                        "Archive could not work: " + args, DesktopLogger.DEBUG_LEVEL.EXCEPTIONS);
                    }

                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine(
                        "Archive could not work: UNhandled Exception: ", e);
            }
        }

        private static bool ArchiveIsNeeded()
        {
            bool archiveNeeded = false;
            try
            {
                if (System.IO.Directory.Exists(_workingLogDirectory))
                {
                    System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(_workingLogDirectory);

                    _logFiles = dirInfo.GetFiles();
                    _logCount = _logFiles.Length;
                    // Counts every file in the folder, including the current log, and only more
                    // than 31 triggers pruning.
                    if (_logCount > 31)
                    {
                        archiveNeeded = true;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure here is logged as a real exception, so it is also reported to metrics,
                // and no pruning happens.
                DesktopLogger.WriteLine(
                        "Determining if we need to archive: UNhandled Exception: ", e);
            }

            return archiveNeeded;
        }
    }
}
