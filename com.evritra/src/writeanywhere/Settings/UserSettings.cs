/*
 * Backs one settings level with a per-user XML file in the settings folder. Each key gets
 * "Settings/" prepended before XmlDataManager resolves it as an XPath. The constructor attaches
 * the file only if it already exists; otherwise the level stays unloaded and reads fall through to
 * the next level. The first write then creates the file from defaults and loads it. Force reload
 * always returns false.
 */
using System;
using System.IO;
using com.evritra.utilities;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;

namespace com.evritra.writeanywhere.Settings
{
    public class UserSettings : SettingsBase
    {
        #region Private members

        private string _filePath = string.Empty;     

        #endregion

        #region Public methods

        public UserSettings(SettingsBase nextLevelSettings, SettingsLocation location)
            :base(nextLevelSettings, location)
        {
            Init();            
        }
        #endregion

        #region Protected methods

        protected override bool Get<T>(string key, ref T value)
        {
            // "Pen/StrokeColor" becomes "Settings/Pen/StrokeColor", selected from the document
            // root. The base class calls Get only when IsSettingsLoaded is true, and that flag is
            // set together with _dataManager.
            key = Constants.Application.SettingsHeader + key;
            return _dataManager.GetData(key, ref value);
        }

        protected override bool Set<T>(string key, T value)
        {
            key = Constants.Application.SettingsHeader + key;
            if (this._dataManager == null)
            {
                // On a first write with no file yet, this creates the folder and a default file
                // and loads it, so the value is written to that file.
                LoadUserSettings();
            }
            return _dataManager.SetData(key, value);
        }

        /// <summary>
        /// UserSetting Does n't have the Force reload.
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        protected override bool ForceReload(SettingsLocation location)
        {
            return false;
        }

        #endregion

        #region Private methods

        private async void Init()
        {
            try
            {
                // The {0} in the file name takes the Windows user name, so each account gets its
                // own file.
                _filePath = SettingsUtil.GetSettingsFolder() + "\\" + String.Format(Constants.Path.UserSettingsFileName, System.Environment.UserName);
                if (File.Exists(_filePath))
                {
                    _dataManager = new XmlDataManager(_filePath);
                    this.IsSettingsLoaded = true;
                    DesktopLogger.WriteLine("UserSettings.Init(): Found file: " + _filePath);
                }
                
            }
            catch (Exception ex)
            {
                try
                {
                    DesktopLogger.WriteLine("Failed to initialize the User Settings.", ex);
                }
                catch
                {
                }
            }       
        
        }

        private void LoadUserSettings()
        {
            _filePath = SettingsUtil.GetSettingsFolder() + "\\" + String.Format(Constants.Path.UserSettingsFileName, System.Environment.UserName);

            // if the setiings folder doesnt exist, create it and copy a defaults file from the installation folder
            if (!System.IO.File.Exists(_filePath))
            {
                // create the folder so that we can write the file into it below
                SettingsUtil.CreateDirectory(SettingsUtil.GetSettingsFolder());
                // The default file must exist here, because the XmlDataManager built below loads
                // it and throws if it cannot.
                DefaultSettings.CreateDefaultFile(_filePath, false);
                DesktopLogger.WriteLine("UserSettings.LoadUserSettings(): Creating default file: " + _filePath);
            }
            else
            {
                DesktopLogger.WriteLine("UserSettings.LoadUserSettings(): Found settings file: " + _filePath);
            }

            _dataManager = new XmlDataManager(_filePath);
            // From now on GetSettings reads this level from the file instead of passing straight
            // to the next level.
            this.IsSettingsLoaded = true;
        }
        #endregion
    }
}
