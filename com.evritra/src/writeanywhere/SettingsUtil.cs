using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace com.evritra.writeanywhere
{
    /// <summary>
    /// Folders, app.config values and versions the settings and update code share.
    /// </summary>
    public static class SettingsUtil
    {
        /// <summary>
        /// The user's settings folder: %AppData%\Evritra\WRITEit\Settings.
        /// </summary>
        public static string GetSettingsFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Constants.Application.CompanyName, Constants.Application.Name, Constants.Application.SettingsFolderName);
        }

        public static void CreateDirectory(string folder)
        {
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }

        /// <summary>
        /// The appSettings value of key in the program's .config file, or null.
        /// </summary>
        public static string GetAppSettingString(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// The version of the program that runs (the entry assembly).
        /// </summary>
        public static Version GetExecutingApplicationVersion()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return assembly.GetName().Version;
        }

        /// <summary>
        /// The file version written into the file at filePath (e.g. a downloaded setup).
        /// </summary>
        public static Version GetFileVersion(string filePath)
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(filePath);
            return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
        }
    }
}
