using System;
using Microsoft.Win32;

namespace com.evritra.utilities.registry.access
{
    /// <summary>
    /// Reads machine-wide values that the installer or the maker writes under HKEY_LOCAL_MACHINE.
    /// </summary>
    public static class RegistrySettingsAccess
    {
        /// <summary>
        /// Returns the string value valueName of HKLM\subKey, or null when the key or the value is
        /// missing or cannot be read.
        /// </summary>
        public static string ReadStringValueFromRegistry(string valueName, string subKey)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKey))
                {
                    return key == null ? null : key.GetValue(valueName) as string;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("RegistrySettingsAccess: failed to read HKLM\\" + subKey + "\\" + valueName, ex);
                return null;
            }
        }
    }
}
