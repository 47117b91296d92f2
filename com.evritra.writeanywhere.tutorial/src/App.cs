/*
 * Starts the tutorial. If Native.FindWindow finds a window titled TutorialWindow, that window is
 * brought to the front and this instance shuts down. Otherwise the command line is scanned for
 * /culture: switches, and a new TutorialWindow is shown only when at least one switch names a
 * culture that CultureInfo accepts.
 */
using com.evritra.writeanywhere.Core;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Stays true, and so leads to Shutdown below, unless a culture is actually applied in
            // the loop.
            bool bRun = true;
            IntPtr ptr = Native.FindWindow(null, "TutorialWindow");
            if (ptr != IntPtr.Zero)
            {
                Native.SetForegroundWindow(ptr);
            }
            else
            {
                for (int i = 0; i < e.Args.Length; i++)
                {
                    string text = e.Args[i].ToLower();
                    if (text.StartsWith("/culture:"))
                    {
                        // The prefix test ignores case, but the value is cut from the original
                        // argument at 9, the length of "/culture:". For example, "/Culture:en-US"
                        // yields "en-US".
                        string text2 = e.Args[i].Substring(9).Trim();
                        if (!string.IsNullOrEmpty(text2))
                        {
                            try
                            {
                                // An unknown culture name throws and is silently skipped. With
                                // several valid switches, the last one decides the thread culture.
                                CultureInfo cultureInfo = new CultureInfo(text2);
                                Thread.CurrentThread.CurrentUICulture = cultureInfo;
                                Thread.CurrentThread.CurrentCulture = cultureInfo;
                                bRun = false;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            if (bRun == true)
            {
                Shutdown();
                return;
            }
            TutorialWindow tutorialWindow = new TutorialWindow();
            tutorialWindow.Show();
        }
    }
}
