/*
 * Animation page for writing text and the start of the tutorial chain. Constructing it creates
 * TutorialImageAnimation, which in turn creates the gesture and congratulations pages, so the
 * whole sequence exists once this page does. Try It opens a TutorialWriteText practice page that
 * shares this page's NextPage. The TutorialDoShow check box is handled as on the touch-mode pages.
 */
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using System;
using System.Windows;
using System.Windows.Controls;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// TutorialWriteTextAnimation.xaml 的交互逻辑
    /// </summary>
    public partial class TutorialWriteTextAnimation : TutorialPage
    {
        int miShowTimes;
        private TutorialPage tryITPage;

        public TutorialWriteTextAnimation()
        {
            this.InitializeComponent();

            // A Tutorial_Show count above 0 unchecks the box; 0 or below checks it.
            if (this.TutorialDoShow != null)
            {
                miShowTimes = SettingsManager.Instance.Get<int>(SettingsKey.Tutorial_Show, SettingsLocation.Registry);
                if (miShowTimes > 0)
                    this.TutorialDoShow.IsChecked = false;
                else
                    this.TutorialDoShow.IsChecked = true;
            }

            this.NextPage = new TutorialImageAnimation();
            this.NextPage.PreviousPage = this;

            this.tryITPage = new TutorialWriteText();
            this.tryITPage.NextPage = this.NextPage;
            this.tryITPage.PreviousPage = this;
        }

        private void TutorialTryItClick(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(this.tryITPage);
        }

        private void TutorialBackClick(object sender, RoutedEventArgs e)
        {
            this.GoBack();
        }

        private void TutorialNextClick(object sender, RoutedEventArgs e)
        {
            this.GoForward();
        }

        private void DoShowTutorial(object sender, RoutedEventArgs e)
        {
            int showtimes = 0;
            // Checked sends -1 with message 0x7ee. Unchecked sends back the count read in the
            // constructor.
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
    }
}
