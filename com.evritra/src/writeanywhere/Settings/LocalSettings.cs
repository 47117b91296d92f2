using System;
using System.IO;
using com.evritra.utilities;

namespace com.evritra.writeanywhere.Settings
{
    /// <summary>
    /// Manages user settings.
    /// </summary>
    public class LocalSettings : SettingsBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the LocalSettings class.
        /// </summary>
        /// <param name="nextLevelSettings">Settings before current level, if any.</param>
        /// <param name="location">Location of current level settings.</param>
        public LocalSettings(SettingsBase nextLevelSettings, Enumerations.SettingsLocation location)
            : base(nextLevelSettings, location)
        {
            // Init catches its own exceptions, so construction does not fail when the file cannot
            // be created or read.
            Init();
        }

        #endregion

        #region Fields

        /// <summary>
        /// Path of the default settings file.
        /// </summary>
        private string _filePath = string.Empty;

        #endregion

        #region Private methods

        /// <summary>
        /// Initializes the local settings.
        /// </summary>
        private async void Init()
        {
            try
            {
                // The file is kept beside the executable, not in the settings folder that holds
                // the web cache.
                _filePath = AppDomain.CurrentDomain.BaseDirectory + @"\" + Constants.Path.LocalSettingsFileName;
                //Try to create local settings file if not exists.
                if (!File.Exists(_filePath))
                {
                    // A missing file is written with defaults before loading, so the data manager
                    // always opens an existing file on a first run.
                    DefaultSettings.CreateDefaultFile(_filePath, true);
                    DesktopLogger.WriteLine("LocalSettings.Init(): Creating default settings file: " + _filePath);
                }
                else
                {
                    DesktopLogger.WriteLine("LocalSettings.Init(): Found settings file: " + _filePath);
                }

                _dataManager = new XmlDataManager(_filePath);
                IsSettingsLoaded = true;
            }
            catch (Exception ex)
            {
                // A failure while logging is swallowed as well. IsSettingsLoaded then stays unset.
                try
                {
                    DesktopLogger.WriteLine("Failed to initialize Local Settings.", ex);
                }
                catch { }
            }
        }

        #endregion

        #region Overrides

        protected override bool Get<T>(string key, ref T value)
        {
            //Some settings key exists under a root tag. Hence get the full key.
            key = Constants.Application.SettingsHeader + key;
            return _dataManager.GetData<T>(key, ref value);
        }

        protected override bool Set<T>(string key, T value)
        {
            //Some settings key exists under a root tag. Hence get the full key.
            key = Constants.Application.SettingsHeader + key;

            return _dataManager.SetData<T>(key, value);
        }

        /// <summary>
        /// The local file is never reloaded; this always returns false.
        /// </summary>
        protected override bool ForceReload(Enumerations.SettingsLocation location)
        {
            return false;
        }

        #endregion
    }
}
