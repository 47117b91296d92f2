/*
 * Touch-mode page that asks for pen or finger mode. Each choice sends its message through
 * TutorialControl.NotifyWRITEitWindow and enables the TutorialDoShow check box and btnGo. The
 * check box reflects the Tutorial_Show value read from the registry, and toggling it sends message
 * 0x7ee. Next leads to a new TutorialWriteTextAnimation.
 */
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using System;
using System.Windows;
using System.Windows.Controls;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// TutorialTouchModeHanded.xaml 的交互逻辑
    /// </summary>
    public partial class TutorialTouchModeHanded : TutorialPage
    {
        int miShowTimes;

        private const string MAINWINDOW_NAME = "WriteAnywhere";
        private IntPtr hwndMainWindow;

        public TutorialTouchModeHanded()
        {
            this.InitializeComponent();

            // The stored value is read only when the check box exists. A count above 0 leaves it
            // unchecked; 0 or below checks it.
            if (this.TutorialDoShow != null)
            {
                miShowTimes = SettingsManager.Instance.Get<int>(SettingsKey.Tutorial_Show, SettingsLocation.Registry);
                if (miShowTimes > 0)
                    this.TutorialDoShow.IsChecked = false;
                else
                    this.TutorialDoShow.IsChecked = true;
            }
            this.NextPage = new TutorialWriteTextAnimation();
            this.NextPage.PreviousPage = this;
        }

        private void DoShowTutorial(object sender, RoutedEventArgs e)
        {
            int showtimes = 0;
            // Checked sends -1. Unchecked sends the count read at construction, so a stored 3 is
            // sent back as 3.
            if (this.TutorialDoShow.IsChecked==true)
            {
                showtimes = -1;
            }
            else
            {
                showtimes = miShowTimes;
            }
            TutorialControl.NotifyWRITEitWindow(0x7ee, new IntPtr(showtimes), IntPtr.Zero);
        }

        private void TutorialNextClick(object sender, RoutedEventArgs e)
        {
            this.GoForward();
        }

        private void PenMode_Checked(object sender, RoutedEventArgs e)
        {
            TutorialControl.NotifyWRITEitWindow(0x7ef, IntPtr.Zero, IntPtr.Zero);
            // The IsEnabled tests only skip assignments that would change nothing.
            if (this.TutorialDoShow.IsEnabled != true)
                this.TutorialDoShow.IsEnabled = true;
            if (this.btnGo.IsEnabled != true)
                this.btnGo.IsEnabled = true;
        }

        private void FingerMode_Checked(object sender, RoutedEventArgs e)
        {
            TutorialControl.NotifyWRITEitWindow(0x7f0, IntPtr.Zero, IntPtr.Zero);
            if (this.TutorialDoShow.IsEnabled != true)
                this.TutorialDoShow.IsEnabled = true;
            if (this.btnGo.IsEnabled != true)
                this.btnGo.IsEnabled = true;
        }
    }
}
