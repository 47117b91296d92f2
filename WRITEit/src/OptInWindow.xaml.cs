namespace com.evritra.writeanywhere.app
{
    using com.evritra.utilities;
    using com.evritra.writeanywhere.Core;
    using com.evritra.writeanywhere.Settings;
    using com.evritra.writeanywhere.Settings.Enumerations;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// This window class handles the opt-in dialog and options e.g. to make the app
    /// start on boot.
    /// </summary>
    public partial class OptInWindow : Window
    {
        /// <summary>
        /// Constructor of the class.
        /// </summary>
        public OptInWindow()
        {
            InitializeComponent();           
        }

        /// <summary>
        /// Handles the window closing; no action is taken.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Set the title when the window is loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = com.evritra.utilities.Resources.Strings.Resource.AppName;
        }
        
        /// <summary>
        /// Updates the boot settings to match the users request, set the app boot settings to yes/no.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = OptIn.IsChecked == true;

            // determine if the start on boot box was checked.
            if (OnBoot.IsChecked != null)
            {
                string executionPath = Environment.ProcessPath;
                // retrieve the start up folder shortcut location.
                string executableName = Path.GetFileNameWithoutExtension(executionPath);
                string shortcutLocation = null;
                string startupLocation = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                // If no Startup folder is found, no shortcut is touched and no AppOnBoot value is
                // written.
                if (!string.IsNullOrWhiteSpace(startupLocation))
                {
                    shortcutLocation = Path.Combine(startupLocation, executableName + ".lnk");
                }

                if (shortcutLocation != null)
                {
                    // set app startup depending on check box value
                    if (OnBoot.IsChecked == true)
                    {
                        // The shortcut starts the app with /autorun so that a launch at login can
                        // be told apart from a manual start.
                        if (!Util.CreateStartupShortcut(shortcutLocation, executionPath, "/autorun", null))
                        {
                            DesktopLogger.WriteLine("Failure trying to create startup shortcut");
                        }

                        // AppOnBoot is set to true whatever CreateStartupShortcut returned.
                        SettingsManager.Instance.Set(SettingsKey.AppOnBoot, true, SettingsLocation.ApplicationData);
                    }
                    else
                    {
                        // If the shortcut cannot be deleted, AppOnBoot is still set to false.
                        try
                        {
                            if (File.Exists(shortcutLocation))
                            {
                                File.Delete(shortcutLocation);
                            }
                        }
                        catch
                        {
                            // Eat the exception as operating as designed.                        
                        }

                        SettingsManager.Instance.Set(SettingsKey.AppOnBoot, false, SettingsLocation.ApplicationData);
                    }
                }
                else
                {
                    DesktopLogger.WriteLine("Failure trying to get startup location");
                }
            }
            else
            {
                // no choice made for autorun, take no action but set the app setting
                SettingsManager.Instance.Set(SettingsKey.AppOnBoot, false, SettingsLocation.ApplicationData);
            }

            this.Close();
        }

        /// <summary>
        /// Retrieve and return the OPT in date.
        /// </summary>
        /// <returns></returns>
        public static string GetOptInDate()
        {
            return SettingsManager.Instance.Get<string>(SettingsKey.AppOptInDate, SettingsLocation.ApplicationData);            
        }

        /// <summary>
        /// Record the OPT in date to settings manager.
        /// </summary>
        /// <param name="forceOptIn">Explicitely set the OPT in flag, if set to null uses the checked setting of Opt.IsChecked.</param>
        /// <returns>True if accept check box is checked.</returns>
        public bool RecordOptInDate(bool? forceOptIn = null)
        {
            // An explicit argument takes precedence over the checkbox state. Null means "use the
            // checkbox".
            bool? optIn = forceOptIn;
            if (optIn == null)
            {
                optIn = OptIn.IsChecked;
            }
           
            // Allow Opt-In to be pre-selected.
            if (optIn != null)
            {
                if (optIn == true)
                {
                    // The date is stored with DateTime.Now.ToString(), so its format follows the
                    // current culture.
                    SettingsManager.Instance.Set(SettingsKey.AppOptInDate, DateTime.Now.ToString(), SettingsLocation.ApplicationData);
                    return true;
                }
            }
            
            // user selected - Don't Optin or closed so take no action but set the app setting
            SettingsManager.Instance.Set(SettingsKey.AppOptInDate, String.Empty, SettingsLocation.ApplicationData);
            return false;
        }

        /// <summary>
        /// Handles click event when user clicks Close.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OptCloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
