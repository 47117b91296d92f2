/*
 * Starts the program: it checks that .NET Framework 4 is registered, and if so sets the working
 * directory to the program folder and runs the WPF application; otherwise it shows an error box.
 * Main calls Main2, which branches on IsNetfx4Installed to either SetCurrentDirectory and
 * RunSimpleTap or DisplayErrorDlgNetNotInstalled. Every step sits in a try with an empty catch, so
 * an exception ends that step quietly and control returns toward Main.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;

using System.Runtime.CompilerServices;

namespace Evritra.SimpleTap
{
    sealed internal class WinFormsStartup
    {
        public WinFormsStartup()
        {
        }

        const string Netfx4DetectionKey = @"HKEY_LOCAL_MACHINE\Software\Microsoft\NET Framework Setup\NDP\v4";
        const string DotNetVersion = "Microsoft .NET Framework 4.0";
        const string NetClient = "Client";
        const string NetFull = "Full";
        const string InstallName = "Install";

        /// <summary>
        /// STAThread is needed because both the WPF application and the WinForms MessageBox require
        /// a single-threaded apartment on the calling thread.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            try
            {
                if (LogLibraryExists())
                {
                    Main2();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Kept separate and non-inlined so that the types it refers to are resolved when it is
        /// compiled at its call, which happens inside Main's try, so a load failure there is caught
        /// instead of escaping Main.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Main2()
        {
            bool isNetfx4Installed = IsNetfx4Installed();

            if (isNetfx4Installed)
            {
                SetCurrentDirectory();
                // UI App
                RunSimpleTap();
            }
            else
            {
                // display error and exit
                DisplayErrorDlgNetNotInstalled();
            }
        }

        private static void SetCurrentDirectory()
        {
            try
            {
                String currentDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                System.Environment.CurrentDirectory = currentDirectory;
            }
            catch (Exception)
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static private bool LogLibraryExists()
        {
            bool result = false;
            try
            {
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Also non-inlined, so the WPF and application types are loaded only on this branch and
        /// not when the error dialog path is taken.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RunSimpleTap()
        {
            try
            {
                Environment.CurrentDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                com.evritra.writeanywhere.app.App app = new com.evritra.writeanywhere.app.App();
                // Loads app.xaml: the resources the windows look up (TrayFontSize, styles).
                app.InitializeComponent();
                app.DispatcherUnhandledException += app_DispatcherUnhandledException;
                // With OnExplicitShutdown the application keeps running after its last window
                // closes; Run returns only after something calls Shutdown.
                System.Windows.Application.Current.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
                // Run blocks this thread and dispatches messages until shutdown.
                app.Run();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Marking the exception handled keeps the dispatcher loop running, so an exception thrown
        /// on the UI thread does not end Run.
        /// </summary>
        static void app_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                if (e != null)
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }
        
        public static void DisplayErrorDlgNetNotInstalled()
        {
            try
            {
                string message = com.evritra.utilities.Resources.Strings.Resource.DotNetInstallationRequiredMessage;
                string caption = com.evritra.utilities.Resources.Strings.Resource.DotNetInstallationRequiredCaption;
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the Install value under the Client key first, and under the Full key only if
        /// Client did not give 1; either one equal to 1 gives true. Registry.GetValue returns null
        /// for a missing key and the supplied default 0 for a missing value, so both give false; a
        /// value that is not an integer makes the cast throw, and the method returns false.
        /// </summary>
        public static bool IsNetfx4Installed()
        {
            bool result = false;
            try
            {
                object oValue = Registry.GetValue(Netfx4DetectionKey + @"\" + NetClient, InstallName, 0);
                if (oValue != null && (int)oValue == 1)
                {
                    result = true;
                }
                if (!result)
                {
                    oValue = Registry.GetValue(Netfx4DetectionKey + @"\" + NetFull, InstallName, 0);
                    if (oValue != null && (int)oValue == 1)
                    {
                        result = true;
                    }
                }

            }
            catch (Exception)
            {
            }

            return result;
        }
    }
}
