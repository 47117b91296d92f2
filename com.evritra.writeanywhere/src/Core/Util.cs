/*
 * Stateless static helpers for starting processes, handling input devices and windows, managing
 * startup shortcuts, checking platform updates and building update-related addresses. No fields
 * are shared, so the methods can be called in any order. IsAutorunSet and DeleteStartupShortcut
 * derive the same shortcut path from the entry assembly's file name. CreateStartupShortcut writes
 * wherever the caller says, so the three agree only when callers pass that same path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Windows.Devices.Input;
using System.Reflection;
using System.Windows;
using com.evritra.utilities;
using System.Configuration;
using static com.evritra.writeanywhere.Core.Native;


namespace com.evritra.writeanywhere.Core
{
    public class Util
    {
        /// <summary>
        /// Rounds half up by adding 0.5 and flooring: 2.5 gives 3 and 2.4 gives 2, while -2.5 gives
        /// -2 because floor(-2.0) is -2.
        /// </summary>
        public static int intConvert(double value)
        {
            value += 0.5;
            return (int)Math.Floor(value);
        }
        /// <summary>
        /// Returns -1 when Start returns false or, when waiting, when the process does not exit
        /// within 10 seconds. It returns 0 as soon as the process starts if not waiting, and the
        /// exit code otherwise. The process is not killed on timeout, and disposing the Process
        /// object leaves it running.
        /// </summary>
        public static int RunProgramNoWindow(String filename, String arguments, bool Wait = false)
        {
            int exitCode = -1;
            using (Process myProcess = new Process())
            {
                myProcess.EnableRaisingEvents = true;
                myProcess.StartInfo = new ProcessStartInfo();
                // Redirecting output needs UseShellExecute false; when waiting, the streams are
                // drained and discarded so a program that writes a lot does not block.
                myProcess.StartInfo.RedirectStandardOutput = true;
                myProcess.StartInfo.RedirectStandardError = true;
                myProcess.StartInfo.UseShellExecute = false;
                myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                myProcess.StartInfo.CreateNoWindow = true;
                myProcess.StartInfo.FileName = filename;
                if (arguments != null)
                {
                    myProcess.StartInfo.Arguments = arguments;
                }
                if (myProcess.Start())
                {
                    if (Wait)
                    {
                        myProcess.BeginOutputReadLine();
                        myProcess.BeginErrorReadLine();
                        if (myProcess.WaitForExit(10000))
                        {
                            exitCode = myProcess.ExitCode;
                        }
                    }
                    else
                    {
                        exitCode = 0;
                    }
                }
            }
            return exitCode;
        }
        /// <summary>
        /// Only pen devices count: the loop stops at the first device reporting the Pen type. A
        /// system with only touch or mouse pointers returns false, as does a null device list.
        /// </summary>
        public static bool SystemContainsPointer(bool CheckForPenOnly = false)
        {
            bool containsPointer = false;

            IReadOnlyList<PointerDevice> pointerDevices = PointerDevice.GetPointerDevices();
            if (pointerDevices != null)
            {
                foreach (PointerDevice pointer in pointerDevices)
                {
                    if (PointerDeviceType.Pen == pointer.PointerDeviceType)
                    {
                        containsPointer = true;
                        break;
                    }
                }
            }
            return containsPointer;
        }
        /// <summary>
        /// Same return values as the other overload, but the launch goes through the shell with no
        /// redirection, so filename can be anything the shell can open, and the working directory
        /// is set explicitly.
        /// </summary>
        public static int RunProgramNoWindow(String workDirectory, String filename, String arguments, bool Wait = false)
        {
            int exitCode = -1;
            using (Process myProcess = new Process())
            {
                myProcess.StartInfo = new ProcessStartInfo();
                myProcess.StartInfo.UseShellExecute = true;
                myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                myProcess.StartInfo.CreateNoWindow = true;
                myProcess.StartInfo.WorkingDirectory = workDirectory;
                myProcess.StartInfo.FileName = filename;
                if (arguments != null)
                {
                    myProcess.StartInfo.Arguments = arguments;
                }
                if (myProcess.Start())
                {
                    if (Wait)
                    {
                        if (myProcess.WaitForExit(10000))
                        {
                            exitCode = myProcess.ExitCode;
                        }
                    }
                    else
                    {
                        exitCode = 0;
                    }
                }
            }
            return exitCode;
        }
        /// <summary>
        /// Removes every tablet device from WPF's tablet collection by calling non-public WPF
        /// members through reflection, so WPF's own stylus handling no longer sees them. It does
        /// nothing when no tablets are listed or when the StylusLogic property reads null. If WPF
        /// lacks these members, InvokeMember throws.
        /// </summary>
        public static void DisableWPFTabletSupport()
        {
            // Get a collection of the tablet devices for this window.  
            System.Windows.Input.TabletDeviceCollection devices = System.Windows.Input.Tablet.TabletDevices;

            if (devices.Count > 0)
            {
                // Get the Type of InputManager.
                Type inputManagerType = typeof(System.Windows.Input.InputManager);

                // Call the StylusLogic method on the InputManager.Current instance.
                object stylusLogic = inputManagerType.InvokeMember("StylusLogic",
                    BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.NonPublic,
                    null, System.Windows.Input.InputManager.Current, null);

                if (stylusLogic != null)
                {
                    //  Get the type of the tablet device collection.
                    Type devicesType = devices.GetType();

                    //  Loop until there are no more devices to remove.
                    int tabletDeviceCollectionCount = devices.Count;
                    // Each pass removes index 0 and expects the count to drop by exactly one. With
                    // two devices the first pass expects 1; if the count is still 2, the method
                    // throws instead of looping forever.
                    while (devices.Count > 0)
                    {
                        // Remove the first tablet device in the devices collection.  
                        devicesType.InvokeMember("HandleTabletRemoved",
                            BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.NonPublic, null,
                            devices, new object[] { (uint)0 });

                        tabletDeviceCollectionCount--;

                        if (devices.Count != tabletDeviceCollectionCount)
                        {
                            throw new System.ComponentModel.Win32Exception("Unable to remove real-time stylus support.");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Only checks that a shortcut exists, not where it points. The name comes from the entry
        /// assembly's file, so an entry assembly named Foo.exe means Foo.lnk in the current user's
        /// Startup folder.
        /// </summary>
        public static bool IsAutorunSet()
        {
            string executablePath = System.Reflection.Assembly.GetEntryAssembly().Location;
            string linkname = Path.GetFileNameWithoutExtension(executablePath);
            string pathlink = null;
            string startupFolderPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Startup);
            // An empty Startup folder path means no autorun location is known, so the answer is
            // false.
            if (string.IsNullOrWhiteSpace(startupFolderPath))
            {
                return false;
            }
            pathlink = Path.Combine(startupFolderPath, linkname + ".lnk");
            if (File.Exists(pathlink))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same shortcut path as IsAutorunSet and returns true only when a file was there
        /// and was deleted; errors from File.Delete are not caught.
        /// </summary>
        public static bool DeleteStartupShortcut()
        {
            string executablePath = System.Reflection.Assembly.GetEntryAssembly().Location;
            string linkname = Path.GetFileNameWithoutExtension(executablePath);
            string pathlink = null;
            string startupFolderPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Startup);
            if (string.IsNullOrWhiteSpace(startupFolderPath))
            {
                return false;
            }
            pathlink = Path.Combine(startupFolderPath, linkname + ".lnk");
            if (File.Exists(pathlink))
            {
                File.Delete(pathlink);
                return true;
            }
            return false;
        }
        

        /// <summary>
        /// Writes a shortcut file at pathlink that points at targetpath, with the target's folder
        /// as its working directory; a blank description or blank arguments are left unset. Any
        /// failure, including COM errors from the Windows Script Host object, is logged and returns
        /// false.
        /// </summary>
        public static bool CreateStartupShortcut(string pathlink, string targetpath, string arguments = null, string description = null)
        {

            try
            {

                var shell = new IWshRuntimeLibrary.WshShell();
                if (shell != null)
                {
                    string startupFolderPath = shell.SpecialFolders["Startup"];
                    string shortcutAddress = startupFolderPath + @"\" + Constants.Application.Name + ".lnk";
                    var shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(pathlink);
                    shortcut.TargetPath = targetpath;
                    shortcut.WorkingDirectory = Path.GetDirectoryName(targetpath);
                    if (!string.IsNullOrWhiteSpace(description))
                    {
                        shortcut.Description = description;
                    }
                    if (!string.IsNullOrWhiteSpace(arguments))
                    {
                        shortcut.Arguments = arguments;
                    }
                    shortcut.Save();
                    return true;
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("CreateShortcut failed", e);
            }
            return false;

        }
        // check if all QFEs are installed.
        public static bool CheckWinF20QFEs()
        {
            bool isinstalled = false;
            if (Environment.OSVersion.Version.Major > 6)
            {
                isinstalled = true;
            }
            else if (Environment.OSVersion.Version.Major == 6 &&
                     Environment.OSVersion.Version.Minor >= 2)
            {
                if (6 == Environment.OSVersion.Version.Major && 2 == Environment.OSVersion.Version.Minor)
                {
                    isinstalled = false;
                }
                else if (6 == Environment.OSVersion.Version.Major && 3 == Environment.OSVersion.Version.Minor)
                {
                    //KB2929827, KB2937295, KB2965146 for all 6.3 platforms 
                    //KB2968599 for 6.3 non-tablets 
                    //KB2978002 for 6.3 tablets 
                    try
                    {
                        string output = null;
                        int commandRes = -1;
                        using (Process myProcess = new Process())
                        {
                            myProcess.EnableRaisingEvents = true;
                            myProcess.StartInfo = new ProcessStartInfo();
                            myProcess.StartInfo.RedirectStandardOutput = true;
                            myProcess.StartInfo.RedirectStandardError = true;
                            myProcess.StartInfo.UseShellExecute = false;
                            myProcess.StartInfo.CreateNoWindow = true;
                            myProcess.StartInfo.FileName = "wmic";
                            myProcess.StartInfo.Arguments = "qfe";
                            if (myProcess.Start())
                            {
                                // Standard output is read to the end before waiting, so a long
                                // listing cannot fill the pipe and keep wmic from exiting; the
                                // 30-second wait then only limits how long the exit can take.
                                output = myProcess.StandardOutput.ReadToEnd();
                                if (myProcess.WaitForExit(30000))
                                {
                                    commandRes = myProcess.ExitCode;
                                }
                            }
                        }
                        // A nonzero exit, a timeout or any exception leaves the result false.
                        if (commandRes == 0 && output != null)
                        {
                            // && binds tighter than ||, so this passes when all three common
                            // updates are listed or when either of the other two is. A listing
                            // with only 2929827 and 2937295 fails, and one containing 2978002
                            // passes. The matches are plain substring checks on the whole output.
                            if (output.Contains("2929827") && output.Contains("2937295") && output.Contains("2965146")
                                || output.Contains("2968599")
                                || output.Contains("2978002"))
                            {
                                isinstalled = true;
                            }
                            else
                            {
                                isinstalled = false;
                            }
                        }

                    }
                    catch { }
                }
                else
                {
                    isinstalled = true;
                }
            }
            else
            {
                isinstalled = false;
            }
            return isinstalled;
        }

        /// <summary>
        /// Whether the language pack of the recognition language (TextRecognition/OCRLanguage) is
        /// installed, checked off the calling thread; a missing pack is logged.
        /// </summary>
        public static System.Threading.Tasks.Task<bool> CheckLanguagePresentForWRITEitOnionMode()
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                string language = Settings.SettingsManager.Instance.Get<string>(
                    Settings.Enumerations.SettingsKey.OCRLanguage, Settings.Enumerations.SettingsLocation.Any);
                bool isPresent = com.evritra.utilities.Update.LanguageUpdateManager.Instance.CheckLanguagePackInstalled(language);
                if (!isPresent)
                {
                    DesktopLogger.WriteLine("Notes mode: no language pack installed for the recognition language " + language);
                }
                return isPresent;
            });
        }

        /// <summary>
        /// Combines the configured base address with the notes file name, falling back to built-in
        /// defaults for either one when its setting is empty. Because the name is resolved relative
        /// to the base, the base needs a trailing slash: a base ending in Install/ yields
        /// Install/WRITEit_Notes.txt, while a base ending in Install has that segment replaced by
        /// the file name.
        /// </summary>
        public static Uri GetReleaseNotesUrl()
        {
            string BaseURL = ConfigurationSettings.AppSettings.Get("AutoUpdateBaseURL");
            if (string.IsNullOrEmpty(BaseURL))
            {
                BaseURL = "http://downloads.example/metroapps/WRITEit/Install/";
            }
            // A malformed configured base throws UriFormatException here; only a failed
            // combination below falls back to the defaults.
            System.Uri rootUri = new Uri(BaseURL);

            string ReleaseNotesFile = ConfigurationSettings.AppSettings.Get("WRITEitReleaseNotesFileName");
            if (string.IsNullOrEmpty(ReleaseNotesFile))
            {
                ReleaseNotesFile = "WRITEit_Notes.txt";
            }

            System.Uri releaseNotesUrl = null;
            if (!Uri.TryCreate(rootUri, ReleaseNotesFile, out releaseNotesUrl))
            {
                Uri.TryCreate(new Uri("http://downloads.example/metroapps/WRITEit/Install/"),
                    "WRITEit_Notes.txt", out releaseNotesUrl);
            }
            return releaseNotesUrl;
        }
        /// <summary>
        /// Adds WS_EX_NOACTIVATE to the window's existing extended styles, so clicking the window
        /// does not take activation or focus from the window the user is working in. The window
        /// needs a native handle first; until it has one, WindowInteropHelper.Handle is zero.
        /// </summary>
        public static void UnFocusWindow(Window window)
        {
            System.Windows.Interop.WindowInteropHelper wndHelper =
                    new System.Windows.Interop.WindowInteropHelper(window);

            int exStyle = (int)Native.GetWindowLong(wndHelper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE);

            exStyle |= (int)ExtendedWindowStyles.WS_EX_NOACTIVATE;
            Native.SetWindowLong(wndHelper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE, exStyle);
        }
    }
}
