using System;
using System.Configuration;
using com.evritra.writeanywhere.Settings.Enumerations;
using System.Threading.Tasks;
using com.evritra.utilities;
using System.Collections.Generic;

namespace com.evritra.writeanywhere.Settings
{
    /// <summary>
    /// Provides the hierarchical configuration Settings stored in multiple locations.
    /// </summary>
    /// <remarks>
    /// Hierarchical Configuration settings are read in the following order.
    /// 1. Active Directory
    /// 2. Web Subscription Service
    /// 3. Local User Settings(Config File)
    /// 4. Local Registry Settings
    /// 5. Base.
    /// </remarks>
    public class SettingsManager
    {
        #region Variables

        /// <summary>
        /// Create an instance of the SettingsManager.
        /// </summary>
        private static SettingsManager _instance;

        /// <summary>
        /// Configuration Settings Provider object
        /// </summary>
        private SettingsBase configSettings;

        /// <summary>
        /// Flag to denote whether the configuration settings are loaded.
        /// </summary>
        private bool _isSettingsLoaded;

        #endregion Variables

        #region Singleton Implementation

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsManager"/> class.
        /// </summary>
        private SettingsManager()
        {
            // First, Initially set it to False, there's a check also in the Initialize() method.
            _isSettingsLoaded = false;

            // Initialize the Settings
            Initialize();
        }

        /// <summary>
        /// Gets an instance of the Settings Manager.
        /// </summary>
        /// <returns>The current instance of the Settings Manager</returns>
        public static SettingsManager Instance
        {
            get
            {
                // Created on first access. The constructor builds the whole settings chain, so the
                // first caller pays for that work.
                if (_instance == null)
                {
                    _instance = new SettingsManager();
                }
                return _instance;
            }
        }

        #endregion Singleton Implementation

        #region Settings Manager Methods

        /// <summary>
        /// Gets a given value from the application settings programatically from any location.
        /// </summary>
        /// <typeparam name="T">The type of the object to store</typeparam>
        /// <param name="key">The Key with which it is mapped/stored</param>
        /// <returns>The value of type T stored in the configuration</returns>
        public T Get<T>(SettingsKey key, SettingsLocation location = SettingsLocation.Any)
        {
            // Here location is a local copy, so anything the chain writes back through it is lost.
            // Use the ref overload to get it.
            T value = GetSettings<T>(key, ref location);

            return value;
        }

        /// <summary>
        /// Gets a given value from the application settings programatically from any location.
        /// </summary>
        /// <typeparam name="T">The type of the object to store</typeparam>
        /// <param name="key">The Key with which it is mapped/stored</param>
        /// <returns>The value of type T stored in the configuration</returns>
        public bool TryGet<T>(SettingsKey key, out T value, SettingsLocation location = SettingsLocation.Any)
        {
            bool retVal = false;
            
            try
            {
                // GetSettings returns default(T) when the chain throws, so true does not by itself
                // mean a value was found.
                value = GetSettings<T>(key, ref location);
                retVal = true;
            }
            catch
            {
                value = default(T);
            }

            return retVal;
        }

        /// <summary>
        /// Gets a given value from the application settings programatically from any location.
        /// </summary>
        /// <typeparam name="T">The type of the object to store</typeparam>
        /// <param name="key">The Key with which it is mapped/stored</param>
        /// /// <param name="location">The location with which it is mapped/stored</param>
        /// <returns>The value of type T stored in the configuration</returns>
        public T Get<T>(SettingsKey key, ref SettingsLocation location)
        {
            // The chain may write back through location, and callers of this overload receive that
            // value.
            T value = GetSettings<T>(key, ref location);

            return value;
        }

        /// <summary>
        /// Sets a value section to be stored in Configuration Settings with the key that was provided
        /// </summary>
        /// <typeparam name="T">The type of the object to store</typeparam>
        /// <param name="key">The key with which to set the given value.</param>
        /// <param name="value">The value to be set.</param>
        /// <param name="location">The location where the Setting is to set.</param>
        /// <returns>True, if successful. 
        /// False, if not i.e. not set with the given location and key.</returns>
        public bool Set<T>(SettingsKey key, T value, SettingsLocation location)
        {
            bool isSuccess = false;

            try
            {
                // configSettings stays null if Initialize failed before assigning it. Set then
                // returns false without throwing.
                if (configSettings != null)
                {
                    // The chain is keyed by key.GetDescription(), so Get and Set must resolve a
                    // key to the same text.
                    isSuccess = configSettings.SetSettings<T>(key.GetDescription(), value, location);
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Exception getting the configuration information.", ex);
            }

            return isSuccess;
        }

        /// <summary>
        /// Reload the configuration.
        /// </summary>
        public void Reload()
        {
            // Clear the Settings Information if any exists.
            if (configSettings != null)
            {
                configSettings.Dispose();
            }

            // Settings is not loaded, Initiailize the entire settings again.
            // This is to reinitialize the Settings class in real-time without having to restart the Ink. 
            _isSettingsLoaded = false;

            // Initialize the Settings
            Initialize();

            // Trigger the event to let any consumer know about the Configuration Reload.
            if (ReloadSettings != null)
            {
                // Subscribers are notified only after Initialize has run, so their reads go to the
                // rebuilt chain.
                ReloadSettings();
            }
        }

        /// <summary>
        /// Reload the configuration and notify consumers that the configuration has changed. This is useful after
        /// syncronizing one collection to another without setting each value individually.
        /// </summary>
        /// <param name="location">Location to reload from.</param>
        public void ForceReload(SettingsLocation location)
        {
            // Unlike Reload, this keeps the current chain and raises no ReloadSettings event.
            configSettings.ForceReloadSettings(location);
        }

        #endregion Settings Manager Methods

        #region Internal Methods

        /// <summary>
        /// Initializes the Configuration Settings.
        /// </summary>
        private void Initialize()
        {
            try
            {
                // Reload clears this flag before calling in. Otherwise a second call would leave
                // the existing chain untouched.
                if (_isSettingsLoaded == false)
                {
                    // Initialize the Default configuration.
                    //   1. Registry Settings
                    //   2. Config File Settings
                    LocalSettings localSettingsFile = new LocalSettings(new DefaultSettings(null, SettingsLocation.Default), SettingsLocation.Local);

                    //   3. User Settings
                    UserSettings userSettings = new UserSettings(localSettingsFile, SettingsLocation.User);

                    //   4. Web Subscription Service Settings
                    WebSubscriptionSettings webSubscriptionSettings = new WebSubscriptionSettings(userSettings, SettingsLocation.WebSubscription);
                    
                    //   5. Active Directory
                    ActiveDirectorySettings activeDirectorySettings = new ActiveDirectorySettings(webSubscriptionSettings, SettingsLocation.ActiveDirectory);
                    // Each layer wraps the next lower one, so the order runs Active Directory, web
                    // subscription, user, local, default. Only the outermost layer is kept.
                    configSettings = activeDirectorySettings;

                    // Setting the flag to true so that the settings can be stopped from getting reinitialized.
                    _isSettingsLoaded = true;
                }
            }
            catch (Exception ex)
            {
                // Just write the log and do not throw any exception.
                DesktopLogger.WriteLine("Initializing the configuration settings failed.", ex);
            }
        }


        /// <summary>
        /// Writes the default value into the User location for every key not in the keep list.
        /// Errors are logged and never rethrown.
        /// </summary>
        public async Task ResetToDefault(bool SystemContainsDevicePen)
        {
            try
            {
                Array allSettingKeys = System.Enum.GetValues(typeof(SettingsKey));
                // Only the first TouchMode value met in the loop goes through the pen check.
                bool touchModeFound = false;

                // Keys that keep the user's value when resetting to defaults.
                List<SettingsKey> settingsKeyNotToReset = new List<SettingsKey>
                {
                    SettingsKey.ClientSettingsProvider_ServiceUri, SettingsKey.WindowConditions, SettingsKey.OCREngine, SettingsKey.OCRLanguage,
                    SettingsKey.IsMetricsEnabled, SettingsKey.EnableWriteIt, SettingsKey.WindowCondition, SettingsKey.SpecialWindows,
                    SettingsKey.CommandGestureDisambiguationMode, SettingsKey.TutorialDoNotShowAgain, SettingsKey.DismissLowMemoryWarning,
                    SettingsKey.OptInAccept, SettingsKey.OptInBoot, default(SettingsKey), SettingsKey.EraserButtonFunction,
                    SettingsKey.PrimaryButtonFunction, SettingsKey.SecondaryButtonFunction, SettingsKey.StrokeRenderingMethodPen,
                    SettingsKey.StrokeRenderingMethodFinger, SettingsKey.AutoConvertTimeDelayValuesPen, SettingsKey.AutoConvertTimeDelayValuesFinger,
                    SettingsKey.AutomaticUpdateCheckDateTime, SettingsKey.ShowUnsupportedMessage, SettingsKey.ShowUnsupportedMessageTime,
                    SettingsKey.LastSystemCultureName, SettingsKey.SendKeyInputTimeDelay, SettingsKey.HasBeenEnabledOnceAlready,
                    SettingsKey.OSK, SettingsKey.IsUpdatedTriggered, SettingsKey.LastReleasedVersion
                };

                // Enum.GetValues returns the values sorted by their underlying number.
                foreach (SettingsKey currentKey in allSettingKeys)
                {
                    if (touchModeFound == false && currentKey == SettingsKey.TouchMode)
                    {
                        touchModeFound = true;

                        // The TouchMode setting is only reset when the system contains a pen.
                        if (!SystemContainsDevicePen)
                        {
                            // Without a pen, TouchMode keeps its user value.
                            continue;
                        }
                    }

                    if (!settingsKeyNotToReset.Contains(currentKey))
                    {
                        // Every key is read and written as a string, whatever type it is stored
                        // as.
                        ResetToDefault<string>(currentKey);
                    }
                }
            }
            catch (Exception ex)
            {
                // Just write the log and do not throw any exception.
                DesktopLogger.WriteLine("Initializing the configuration settings failed.", ex);
            }
        }


       
        /// <summary>
        /// Copies the Default value into the User location. This happens only when a read at User
        /// returns non-null and the default read is non-null too. Otherwise the user value stays as
        /// it is.
        /// </summary>
        private void ResetToDefault<T>(SettingsKey key)
        {
            T userValue = default(T);

            // bring the value only if the original key is not null
            if (TryGet<T>(key, out userValue, SettingsLocation.User) && userValue != null)
            {
                T currentValue = default(T);

                try
                {
                    // If this read throws, currentValue stays default(T), which is null for
                    // string, so the write is skipped.
                    currentValue = Get<T>(key, SettingsLocation.Default);
                }
              catch {}
               

                if (currentValue != null)
                {
                    try
                    {
                        // Set catches its own errors and returns false, and that result is ignored
                        // here.
                        Set<T>(key, currentValue, SettingsLocation.User);
                    }
                    catch { }
                }
            }
        }
        #endregion Internal Methods

        #region Getter Methods

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <typeparam name="T">The value of the settings stored in the T type.</typeparam>
        /// <param name="key">The key to be used for getting the information.</param>
        /// <param name="location">The location where the value is stored.</param>
        /// <returns>The value of the settings stored in the T type.</returns>
        private T GetSettings<T>(SettingsKey key, ref SettingsLocation location)
        {
            T value = default(T);
            try
            {
                if (configSettings != null)
                {
                    value = configSettings.GetSettings<T>(key.GetDescription(), ref location);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // Only the key is logged here. The caught exception is logged only if building
                    // this message throws.
                    DesktopLogger.WriteLine("Exception getting the configuration information for " + key.GetDescription());
                }
                catch (Exception exe)
                {                  
                        DesktopLogger.WriteLine("Exception getting the configuration information.", ex);
                        DesktopLogger.WriteLine("Exception getting the configuration description.", exe);                    
                   
                }
            }

            // default(T) is returned when no chain exists or the read failed.
            return value;
        }

        #endregion Getter Methods

        #region Events

        /// <summary>
        /// Delegate for an event that would be fired on Reloading the configuration.
        /// </summary>
        public delegate void OnReloadSettings();

        /// <summary>
        /// Externalized event to be fired when the the configuration is reloaded.
        /// </summary>
        public event OnReloadSettings ReloadSettings;

        #endregion Events
    }
}
