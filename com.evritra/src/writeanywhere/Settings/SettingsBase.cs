using System;
using com.evritra.writeanywhere.Settings.Enumerations;

namespace com.evritra.writeanywhere.Settings
{
    /// <summary>
    /// One level in a chain of settings stores. Reads can fall through to the next level, while
    /// writes and reloads go to the level whose location matches.
    /// </summary>
    public abstract class SettingsBase
    {
        /// <summary>
        /// Constrcutor needs next level setting and location for faster search
        /// </summary>
        /// <param name="nextLevelSettings"></param>
        protected SettingsBase(SettingsBase nextLevelSettings, SettingsLocation location)
        {
            this._nextLevelSettings = nextLevelSettings;
            this._currentLocation = location;
        }

        /// <summary>
        /// Getter or Setter for the location in which the settings resides
        /// </summary>
        private SettingsLocation _currentLocation;

        /// <summary>
        /// Getter or Setter for the next level settings
        /// </summary>
        protected SettingsBase _nextLevelSettings;

        /// <summary>
        /// This property tells if the settings are loaded properly
        /// </summary>
        protected bool IsSettingsLoaded
        {
            get;
            set;
        }

        /// <summary>
        /// Getter or Setter for the data manager used by this level
        /// </summary>
        protected IDataManager _dataManager;
               

        #region Private methods

        private bool IsCurrentLocation(SettingsLocation location)
        {
            bool isCurrentLocation = (this._currentLocation == location);

            return isCurrentLocation;
        }

        private bool IsAnyLocation(SettingsLocation location)
        {
            bool isAnyLocation = (SettingsLocation.Any == location);

            return isAnyLocation;
        }

        private SettingsLocation GetCurrentLocation()
        {
            return this._currentLocation;
        }
        #endregion

        #region Public members

        /// <summary>
        /// Read settings data from Registry / XML file
        /// </summary>
        /// <typeparam name="T">Type of the value to be searched</typeparam>
        /// <param name="key">Key to get data for</param>
        /// <returns>Returns data as string</returns>
        public T GetSettings<T>(string key, ref SettingsLocation location)
        {
            // With a specific location, only that level answers, and a missing key gives
            // default(T) without trying other levels. With Any, the first loaded level that has
            // the key wins and location is set to that level's location, so a value here hides any
            // further down. If no level has it, location stays Any and default(T) comes back.
            T resultValue = default(T);

            // =======================================
            // This level contains the settings [CASE 1]
            // =======================================
            if (IsCurrentLocation(location) && IsSettingsLoaded)
            {
                if (!Get(key, ref resultValue))
                {
                    // Resets in case Get wrote to the value before failing.
                    T tem = default(T);
                    resultValue = tem;
                }
            }
            // =======================================
            // Ask the hierarchy of parent permissions settings of this level for the setting [CASE 2]
            // =======================================
            else if (IsAnyLocation(location) && IsSettingsLoaded)
            {
                if (!Get(key, ref resultValue))
                {
                    if (this._nextLevelSettings != null)
                    {
                        resultValue = this._nextLevelSettings.GetSettings<T>(key, ref location);
                    }
                }
                else
                {
                    // Tells the caller which level supplied the value.
                    location = GetCurrentLocation();
                }
            }
            // =======================================
            // Ask the parent level of this level to give the setting 
            // (because this level don't have the settings or it's not loaded) [CASE 3]
            // =======================================
            else
            {
                // Also reached when this level isn't loaded; the last level in the chain returns
                // default(T).
                if (this._nextLevelSettings != null)
                {
                    resultValue = this._nextLevelSettings.GetSettings<T>(key, ref location);
                }
            }

            return resultValue;
        }

        /// <summary>
        /// Saves data at the specified location
        /// </summary>
        /// <typeparam name="T">Value type</typeparam>
        /// <param name="key">Key to save the values for</param>
        /// <param name="data">Data to save</param>
        /// <param name="saveAt">Location to save the data at</param>
        /// <returns>Returns true if operation succeeded and false if not</returns>
        public bool SetSettings<T>(string key, T value, SettingsLocation location)
        {
            bool result = false;

            // There is no Any case and no IsSettingsLoaded check here. Location must name a level
            // in the chain, because the last level has no next level to pass to.
            if (IsCurrentLocation(location))
            {
                result = Set(key, value);
            }
            else
            {
                // Pass this call to the next level
                result = _nextLevelSettings.SetSettings(key, value, location);
            }

            return result;
        }

        /// <summary>
        /// Force Reload the configgration from the file.
        /// </summary>
        /// <param name="location">LocalSystem or ActiveDirectory for forced Reload.</param>
        /// <returns>true or false result for Reload</returns>
        public bool ForceReloadSettings(SettingsLocation location)
        {
            // Only this level and the next one are checked, and the next level's ForceReload runs
            // even if its location differs. UserSettings and ActiveDirectorySettings both return
            // false from ForceReload.
            bool result = false;

            /// if current location then go to force Reload ActiveDirxectory settings by ForceReaload call.
            if (IsCurrentLocation(location))
            {
                result = ForceReload(location);
            }
            else
            {
                /// Pass call through to LocalSystem configuration
                result = _nextLevelSettings.ForceReload(location);
            }

            return result;
        }


        /// <summary>
        /// Disposes the settings
        /// </summary>
        public void Dispose()
        {
            //ensure that setting manager is disposed
            if (_dataManager != null)
            {
                _dataManager.Dispose();
            }

            // ensure that next level is disposed
            if (_nextLevelSettings != null)
            {
                // Disposing the first level disposes the whole chain below it.
                _nextLevelSettings.Dispose();
            }
        }
       
        #endregion

        #region Protected members

        /// <summary>
        /// Gets data from registry for the given key
        /// </summary>
        /// <param name="key">Ket to get data for</param>
        /// <returns>Returns the string value for the specified key</returns>
        protected virtual bool Get<T>(string key, ref T value)
        {
            // Levels that don't override this never answer, so reads fall through to the next
            // level.
            return false;
        }

        /// <summary>
        /// Sets registry or xml value for the specified key
        /// </summary>
        /// <typeparam name="T">Type of the data</typeparam>
        /// <param name="key">Key to set data for</param>
        /// <param name="value">Value to set</param>
        /// <returns>Returns true if the operation succeeded</returns>
        protected virtual bool Set<T>(string key, T value)
        {
            return false;
        }

        /// <summary>
        /// Force Reload the settings from resepective location.
        /// </summary>
        /// <param name="location">specified location</param>
        /// <returns>True or False</returns>
        protected virtual bool ForceReload(SettingsLocation location)
        {
            return false;
        }
        #endregion
    }
}
