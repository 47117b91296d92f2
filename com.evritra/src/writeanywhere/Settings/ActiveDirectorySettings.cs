using com.evritra.writeanywhere.Settings.Enumerations;
using Microsoft.Win32;
using System;

namespace com.evritra.writeanywhere.Settings
{
    /// <summary>
    /// Read-only level for policy values under HKCU. It is marked loaded only when the policy key
    /// exists; without that key every read passes to the next level.
    /// </summary>
    public class ActiveDirectorySettings : SettingsBase
    {
        #region Contructors

        public ActiveDirectorySettings(SettingsBase nextLevelSettings, SettingsLocation location)
            : base(nextLevelSettings, location)
        {
            _dataManager = new RegistryDataManger();
            using (RegistryKey windowsKey = Registry.CurrentUser.OpenSubKey(Constants.Registry.WriteAnywherePath))
            {
                if (windowsKey != null)
                {
                    IsSettingsLoaded = true;
                    windowsKey.Close();
                    utilities.DesktopLogger.WriteLine("ActiveDirectorySettings.ActiveDirectorySettings(): Found settings: HKCU\\" + Constants.Registry.WriteAnywherePath);
                }
            }
            
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Get an item that is read through the ADM file
        /// </summary>
        /// <param name="key">Search key</param>
        /// <returns>Returns true if the value was found</returns>
        protected override bool Get<T>(string key, ref T value)
        {
            // Turns "Log/LogPath" into "Log\LogPath", the subkey-and-value form the registry
            // reader splits on.
            key = key.Replace("/", @"\");
            return _dataManager.GetData(key, ref value);
        }

        /// <summary>
        /// Set an item that is read through the ADM file
        /// </summary>
        /// <param name="key">Key to set the data for</param>
        /// <param name="value">Value to set</param>
        /// <returns>True if operation succeeded and false if not</returns>
        protected override bool Set<T>(string key, T value)
        {
            // Operation not supported since we shouldn't write data to the registry

            return false;
        }

        /// <summary>
        /// Active Directory don't have the Force Reload.
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        protected override bool ForceReload(SettingsLocation location)
        {

           return false;
        }

        #endregion
    }
}
