/*
 * Touch-mode page that asks for handedness. It sends message 0x7f0 as soon as it is built, then
 * sends 0x7ed with 1 for right or 0 for left whenever a choice is checked. The TutorialDoShow
 * check box works as on TutorialTouchModeHanded, and Next leads to a new
 * TutorialWriteTextAnimation.
 */
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using System;
using System.Windows;
using System.Windows.Controls;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// TutorialTouchModePrompt.xaml 的交互逻辑
    /// </summary>
    public partial class TutorialTouchModePrompt : TutorialPage
    {
        int miShowTimes;
        public TutorialTouchModePrompt()
        {
            this.InitializeComponent();
            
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
            // Sent from the constructor, so the message goes out when the page is created, before
            // it is shown.
            TutorialControl.NotifyWRITEitWindow(0x7f0, IntPtr.Zero, IntPtr.Zero);
        }

        private void RightHanded_Checked(object sender, RoutedEventArgs e)
        {
            TutorialControl.NotifyWRITEitWindow(0x7ed, new IntPtr(1), IntPtr.Zero);
        }

        private void LeftHanded_Checked(object sender, RoutedEventArgs e)
        {
            TutorialControl.NotifyWRITEitWindow(0x7ed, new IntPtr(0), IntPtr.Zero);
        }

        private void DoShowTutorial(object sender, RoutedEventArgs e)
        {
            int showtimes = 0;
            // Checked sends -1. Otherwise the count read from the registry at construction is
            // sent.
            if (this.TutorialDoShow.IsChecked == true)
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
    }
}
