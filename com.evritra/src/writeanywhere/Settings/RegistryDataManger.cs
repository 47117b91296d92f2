/*
 * Reads values from the current user's registry under Constants.Registry.WriteAnywherePath, taking
 * backslash-separated keys. Writes return false, and Save and Dispose do nothing.
 */
using Microsoft.Win32;
using System;

namespace com.evritra.writeanywhere.Settings
{
    public class RegistryDataManger : IDataManager
    {
        #region Public Methods

        public bool GetData<T>(string key, ref T value)
        {
            var result = false;

            // Parse the location from the key

            var indexOfLastSpace = key.LastIndexOf("\\");
            // Splits at the last backslash, so the key needs at least one. For example,
            // "Pen\StrokeColor" gives subkey "Pen" and value name "StrokeColor".
            var keyPath = key.Substring(0, indexOfLastSpace);
            var keyName = key.Substring(indexOfLastSpace + 1, key.Length - indexOfLastSpace - 1);
            using (RegistryKey windowsKey = Registry.CurrentUser.OpenSubKey(Constants.Registry.WriteAnywherePath + keyPath))
            {
                if (windowsKey != null)
                {
                    object registryValue = windowsKey.GetValue(keyName);
                    windowsKey.Close();
                    if (registryValue != null)
                    {
                        // This unboxing cast does no conversion, so T must match the stored kind
                        // exactly: int for a DWORD, string for a string value.
                        value = (T)registryValue;
                        result = true;
                    }
                }
            }

            return result;
        }

        public bool SetData<T>(string key, T value)
        {
            // We don't support write operations
            return false;
        }

        /// <summary>
        /// Read-only store: there is no file to write.
        /// </summary>
        public void Save(string filePath)
        {
        }

        public void Dispose()
        {
            // Nothing to do
        }

        #endregion

    }
}
