/*
 * Gates usage-metric events behind a lazily created singleton and forwards them to the quality
 * statistics client through EventFactory. The first read of Instance runs the private constructor,
 * which builds the EvritraQualityStats client in Init, and then loads the enabled flag from user
 * settings. Each public Log method checks three things in order: that Init succeeded, that metrics
 * are enabled, and that the client exists. Only then does it turn any enum and number arguments
 * into strings for the matching EventFactory call. EnableMetrics and DisableMetrics change the
 * shared enabled flag, log the change while the flag allows it, and write the flag back to user
 * settings.
 */
using System;
using System.Reflection;

using com.evritra.writeanywhere.Settings.Enumerations;
using com.evritra.writeanywhere.Settings;

using Evritra.QualityStats;
using System.Xml.Serialization;
using System.ComponentModel;

namespace com.evritra.utilities.writeit.metrics
{
    /// <summary>
    /// Instances are only created through Instance, since the constructor is private; the enabled
    /// flag and the version are static, while the client and the initialized flag belong to the
    /// instance.
    /// </summary>
    public class WRITEitMetricsManager
    {

        #region Private Fields
        
        /// <summary>
        /// Filled by ExeVersion on its first read and reused afterwards.
        /// </summary>
        private static System.Version _version;
        /// <summary>
        /// Set to true only when Init constructs the client without throwing; while false, every
        /// Log method returns without logging anything.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Static, so the value loaded by InitializeIsEnabled and changed by EnableMetrics or
        /// DisableMetrics is the one every Log method checks.
        /// </summary>
        private static bool _isEnabled;
        private static bool _isDisabledByAD;

        /// <summary>
        /// The singleton instance.
        /// </summary>
        private static WRITEitMetricsManager _Singleton = null;

        /// <summary>
        /// The Quality Stats Object that stores the Metrics Variables.
        /// </summary>
        private EvritraQualityStats evritraQualityStats;
        
        #endregion Private Fields

        #region Public Properties

       
        public static Version ExeVersion
        {
            get
            {
                if (null == _version)
                {
                    // GetExecutingAssembly yields the assembly that holds this class, so the
                    // version reported to the client is that assembly's version.
                    _version = Assembly.GetExecutingAssembly().GetName().Version;
                }

                return _version;
            }
        }

        /// <summary>
        /// Called by Instance right after construction, so the flag reflects stored settings before
        /// any Log call can run.
        /// </summary>
        private void InitializeIsEnabled()
        {
            // Reads a nullable bool from user-level settings; when no value is stored (null), the
            // else branch leaves metrics off, so metrics start disabled until a setting turns them
            // on.
            bool? isMetricEnabled = SettingsManager.Instance.Get<bool?>(SettingsKey.IsMetricsEnabled, SettingsLocation.User);
            if (isMetricEnabled.HasValue)
            {
                _isEnabled = isMetricEnabled.Value;
            }
            else
            {
                _isEnabled = false;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                // Changes only the in-memory flag; it reaches user settings only when
                // EnableMetrics or DisableMetrics calls UpdateSettings.
                _isEnabled = value;



            }
        }

        public bool IsDisabledByAD
        {
            get
            {
                // Defaults to false, so with no singleton or no client, for example after Init
                // failed, this reports false and EnableMetrics is not blocked.
                bool toReturn = false;

                if (_Singleton != null)
                {
                    if (_Singleton.evritraQualityStats != null)
                    {
                        // True only when the client itself says metrics are not enabled.
                        toReturn = !_Singleton.evritraQualityStats.AreMetricsEnabled();
                    }
                }

                return toReturn;

            }
        }


        /// <summary>
        /// Get an instance of WRITEitMetrics helper.
        /// Used to help send metrics to olympia.
        /// WRITEitMetrics is a singleton. 
        /// </summary>
        public static WRITEitMetricsManager Instance
        {
            get
            {
                if (_Singleton == null)
                {
                    // The constructor runs Init first, then InitializeIsEnabled loads the stored
                    // flag; both happen on the first read only, later reads return the same
                    // object.
                    _Singleton = new WRITEitMetricsManager();
                    _Singleton.InitializeIsEnabled();
                }

                return _Singleton;
            }
        }


        public Boolean LogToOlympia
        {
            get;
            private set;
        }

        public Boolean LogToAdobe
        {
            get;
            private set;
        }

        #endregion Public Properties

        #region Event Generation
        /// <summary>
        /// Log events to Olympia.
        /// </summary>
        public void LogAppInstalled(string installValue, ConstantsAndEnumerations.Metrics.DeviceMode deviceMode)
        {
            // Guard order shared by every Log method: client initialized, metrics enabled, client
            // not null; if any check fails, the event is dropped silently with no error.
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        // Enum arguments are sent by name, so a DeviceMode value reaches the
                        // client as its ToString() text.
                        EventFactory.LogAppInstalled(evritraQualityStats, installValue, deviceMode.ToString());
                    }
                }
            }
        }

        public void LogAppStatusChange(string statusValue, string sourceValue, string penType, ConstantsAndEnumerations.Metrics.DeviceMode deviceMode)
        {
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        EventFactory.LogAppStatusChange(evritraQualityStats, statusValue, sourceValue, penType, deviceMode.ToString());
                    }
                }
            }
        }


        /// <summary>
        /// Log events to Olympia.
        /// </summary>
        public void LogMetricsStatusChange(string statusValue)
        {
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        EventFactory.LogMetricsStatusChange(evritraQualityStats, statusValue);
                    }
                }  
            }
        }

        public void LogSelfUpdate(string selfUpdateVersions, string selfUpdateResult)
        {
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        EventFactory.LogSelfUpdate(evritraQualityStats, selfUpdateVersions, selfUpdateResult);
                    }
                }  
            }
        }
        
        public void LogException(string exceptionInfo)
        {
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        EventFactory.LogException(evritraQualityStats, exceptionInfo);
                    }
                }
            }

        }

        #region Settings Changes


        /// <summary>
        /// Generic form of the settings events, taking the setting name and value already as
        /// strings; the public wrappers below build the name from SettingControlName instead.
        /// </summary>
        private void LogSettingChange(string settingName, string settingValue, ConstantsAndEnumerations.Metrics.DeviceMode deviceMode)
        {
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        EventFactory.LogSettingChange(evritraQualityStats, settingName, settingValue, deviceMode.ToString());
                    }
                }
            }

        }

        public void LogSettingChange_AutoConvertBufferSize(int bufferSize, ConstantsAndEnumerations.Metrics.DeviceMode deviceMode)
        {
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        // The buffer size is sent as decimal text, so 50 is sent as "50" under the
                        // AutoConvertBufferSize setting name.
                        EventFactory.LogSettingChange(evritraQualityStats, ConstantsAndEnumerations.Metrics.SettingControlName.AutoConvertBufferSize.ToString(), bufferSize.ToString(), deviceMode.ToString());
                    }
                }
            }
        }

        public void LogSettingChange_AutoConvertIsEnabled(ConstantsAndEnumerations.Metrics.EnableValue enableValue, ConstantsAndEnumerations.Metrics.DeviceMode deviceMode)
        {
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        // The EnableValue name is sent as the value, under the Autoconvert setting
                        // name.
                        EventFactory.LogSettingChange(evritraQualityStats, ConstantsAndEnumerations.Metrics.SettingControlName.Autoconvert.ToString(), enableValue.ToString(), deviceMode.ToString());
                    }
                }
            }
        }

        public void LogSettingChange_ImageRenderingIsEnabled(ConstantsAndEnumerations.Metrics.EnableValue enabledEnum, ConstantsAndEnumerations.Metrics.DeviceMode deviceMode)
        {
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        // Image rendering is reported under the InsertImage setting name.
                        EventFactory.LogSettingChange(evritraQualityStats, ConstantsAndEnumerations.Metrics.SettingControlName.InsertImage.ToString(), enabledEnum.ToString(), deviceMode.ToString());
                    }
                }
            }
        }

        public void LogSettingChange_InkGesturesIsEnabled(ConstantsAndEnumerations.Metrics.EnableValue enabledEnum, ConstantsAndEnumerations.Metrics.DeviceMode deviceMode)
        {

            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        EventFactory.LogSettingChange(evritraQualityStats, ConstantsAndEnumerations.Metrics.SettingControlName.InkGestures.ToString(), enabledEnum.ToString(), deviceMode.ToString());
                    }
                }
            }
        }

        public void LogSettingChange_ShowBubbleIsEnabled(ConstantsAndEnumerations.Metrics.EnableValue enabledEnum, ConstantsAndEnumerations.Metrics.DeviceMode deviceMode)
        {
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        EventFactory.LogSettingChange(evritraQualityStats, ConstantsAndEnumerations.Metrics.SettingControlName.ShowBubble.ToString(), enabledEnum.ToString(), deviceMode.ToString());
                    }
                }
            }
        }

        public void LogSettingChange_Handedness(bool isRightHanded, ConstantsAndEnumerations.Metrics.DeviceMode deviceMode)
        {
            // The bool is mapped to an enum before the guards, so the mapping runs even when
            // nothing is logged; the enum's name becomes the value sent under HandOrientation.
            ConstantsAndEnumerations.Metrics.BubbleHeightLevel handOrientation = ConstantsAndEnumerations.Metrics.GetHandOrientationFromBool(isRightHanded);
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        EventFactory.LogSettingChange(evritraQualityStats, ConstantsAndEnumerations.Metrics.SettingControlName.HandOrientation.ToString(), handOrientation.ToString(), deviceMode.ToString());
                    }
                }
            }
        }

        public void LogSettingChange_TimeDelay(int timeDelay, ConstantsAndEnumerations.Metrics.DeviceMode deviceMode)
        {
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        // The delay is sent as plain decimal text with no unit attached.
                        EventFactory.LogSettingChange(evritraQualityStats, ConstantsAndEnumerations.Metrics.SettingControlName.AutoConvertTimeDelay.ToString(), timeDelay.ToString(), deviceMode.ToString());
                    }
                }
            }
        }

        public void LogSettingChange_AnnotationOpacity(int opacity, ConstantsAndEnumerations.Metrics.DeviceMode deviceMode)
        {
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        // The opacity number is sent as text under the Opacity setting name.
                        EventFactory.LogSettingChange(evritraQualityStats, ConstantsAndEnumerations.Metrics.SettingControlName.Opacity.ToString(), opacity.ToString(), deviceMode.ToString());
                    }
                }
            }
        }


        public void LogSettingChange_AutoSave(bool autoSave, ConstantsAndEnumerations.Metrics.DeviceMode deviceMode)
        {
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        // bool.ToString() gives "True" or "False", so that is the value text sent
                        // for AutoSave.
                        EventFactory.LogSettingChange(evritraQualityStats, ConstantsAndEnumerations.Metrics.SettingControlName.AutoSave.ToString(), autoSave.ToString(), deviceMode.ToString());
                    }
                }
            }
        }


        

        #endregion

        #region Insert
        public void LogInsertText(string hostAppName, string insertType, ConstantsAndEnumerations.Metrics.DeviceMode deviceMode, int numWords, ConstantsAndEnumerations.Metrics.BubbleStatus bubbleStatus)
        {
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        // numWords is sent as text, so 12 becomes "12", together with the bubble
                        // status name.
                        EventFactory.LogInsertText(evritraQualityStats, hostAppName, insertType, deviceMode.ToString(), numWords.ToString(), bubbleStatus.ToString());
                    }
                }
            }
        }

        public void LogInsertGesture(string hostAppName, string gestureType, ConstantsAndEnumerations.Metrics.DeviceMode deviceMode)
        {
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        EventFactory.LogInsertGesture(evritraQualityStats, hostAppName, gestureType, deviceMode.ToString());
                    }
                }
            }
        }
        
        #endregion Insert

        #region Clicks

        public void LogObjectClick(string objectName, ConstantsAndEnumerations.Metrics.DeviceMode deviceMode)
        {
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        // The object name is passed through unchanged as given by the caller.
                        EventFactory.LogObjectClick(evritraQualityStats, objectName, deviceMode.ToString());
                    }
                }
            }
        }

        public void LogPenMenuClick(string settingName, string settingValue, ConstantsAndEnumerations.Metrics.DeviceMode deviceMode)
        {
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        EventFactory.LogPenMenuClick(evritraQualityStats, settingName, settingValue, deviceMode.ToString());
                    }
                }
            }
        }

        public void LogTutorialClick(string objectName)
        {
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        EventFactory.LogTutorialClick(evritraQualityStats, objectName);
                    }
                }
            }
        }

        public void LogBubbleWordClick(ConstantsAndEnumerations.Metrics.BubbleSelection bubbleSelection)
        {
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        // Only the selection's enum name is sent; this event carries no device
                        // mode or host app.
                        EventFactory.LogBubbleWordClick(evritraQualityStats, bubbleSelection.ToString());
                    }
                }
            }
        }

        public void LogCanvasAction(ConstantsAndEnumerations.Metrics.ObjectName objectName, ConstantsAndEnumerations.Metrics.DeviceMode deviceMode,
            ConstantsAndEnumerations.Metrics.CanvasActionType canvasAction, string hostAppName)

        {
            if (_isInitialized)
            {
                if (_isEnabled)
                {
                    if (evritraQualityStats != null)
                    {
                        // The order passed here is object, action, device mode, then host app
                        // name, which differs from the parameter order of this method.
                        EventFactory.LogCanvasAction(evritraQualityStats, objectName.ToString(), canvasAction.ToString(), deviceMode.ToString(), hostAppName);
                    }
                }
            }
        }

        #endregion Clicks
        #endregion Event Generation

        /// <summary>
        /// <para>
        /// A private constructor that ensures that only this class can create 
        /// a copy that is stored in Singleton. 
        /// </para>
        /// 
        /// <para> 
        /// All interaction with the WRITEitMetrics class should be done 
        /// trough the static Instance property. 
        /// </para>
        /// </summary>
        private WRITEitMetricsManager()
        {
            // Init runs synchronously here, so the client is constructed on whichever thread first
            // reads Instance.
            Init();
        }
        
        /// <summary>
        /// Runs the Quality Stats Initialization in the background so that it does not block for any time. 
        /// </summary>
        private void BackgroundInitialization_DoWork(object sender, DoWorkEventArgs e)
        {
            Init();
        }

        /// <summary>
        /// Performs the Actual Initialization of the Metrics Logging. 
        /// </summary>
        private void Init()
        {
            try
            {
                // Any exception from the client constructor is caught below and ignored, leaving
                // _isInitialized false and every Log method silent; Instance never calls Init
                // again for the same object.
                evritraQualityStats = new EvritraQualityStats("WRITEit", ExeVersion.ToString(), "YOUR_METRICS_APP_ID", false, null);
                _isInitialized = true;
            }
            catch
            {

            }
        }

        public void DisableMetrics(bool forceMetric = false)
        {
            if (_Singleton != null)
            {
                // Reads the static flag, the same value the IsEnabled property returns.
                bool metricsEnabled = _isEnabled;
                // Without forceMetric an already disabled manager does nothing; with it, the log
                // call below is skipped by its own enabled check, so only the flag is rewritten
                // and saved.
                if (forceMetric || metricsEnabled)
                {
                    // Logged while still enabled, so the Disable event itself is recorded.
                    _Singleton.LogMetricsStatusChange(ConstantsAndEnumerations.Metrics.EnableValue.Disable.ToString());
                    IsEnabled = false;
                    // Saves the new false value so the next InitializeIsEnabled call also reads
                    // metrics as off.
                    UpdateSettings();
                    
                }
            }
        }


        public void EnableMetrics(bool forceMetric = false)
        {
            // Refused while a policy switches the statistics off, as the statistics client reports it.
            if (!IsDisabledByAD)
            {
                if (_Singleton != null)
                {
                    bool metricsEnabled = this.IsEnabled;
                    // With forceMetric an already enabled manager logs the Enable event again and
                    // saves the flag again; without it, nothing happens.
                    if (forceMetric || !metricsEnabled)
                    {
                        // Set before logging, because LogMetricsStatusChange drops events while
                        // the flag is false, so reversing these two lines would lose the Enable
                        // event.
                        IsEnabled = true;
                        _Singleton.LogMetricsStatusChange(ConstantsAndEnumerations.Metrics.EnableValue.Enable.ToString());
                        UpdateSettings();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the current static flag to user settings, the same key and location
        /// InitializeIsEnabled reads from.
        /// </summary>
        private void UpdateSettings()
        {
            try
            {
                // If saving throws, the error is swallowed, so the in-memory flag keeps its new
                // value even though the stored setting may still hold the old one.
                SettingsManager.Instance.Set<bool>(SettingsKey.IsMetricsEnabled, _isEnabled, SettingsLocation.User);
            }
            catch(Exception)
            {

            }
        }
    }
}
