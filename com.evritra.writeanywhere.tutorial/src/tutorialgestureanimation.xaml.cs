/*
 * Animation page for gestures that builds the end of the tutorial chain: its NextPage is a new
 * TutorialCongrats and its practice page is a new TutorialGesture. Try It navigates to the
 * practice page, whose Next also reaches the congratulations page and whose Back returns here. The
 * congratulations page's Back also returns here, not to the practice page.
 */
using com.evritra.utilities.Resources.Strings;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// TutorialGestureAnimation.xaml 的交互逻辑
    /// </summary>
    public partial class TutorialGestureAnimation : TutorialPage
    {
        private TutorialPage tryITPage;

        public TutorialGestureAnimation()
        {
            this.InitializeComponent();

            // NextPage must be set before the practice page is linked, because the practice page
            // copies it.
            this.NextPage = new TutorialCongrats();
            this.NextPage.PreviousPage = this;

            this.tryITPage = new TutorialGesture();
            this.tryITPage.NextPage = this.NextPage;
            this.tryITPage.PreviousPage = this;
        }

        private void TutorialTryItClick(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(this.tryITPage);
        }

        private void TutorialGestureClick(object sender, RoutedEventArgs e)
        {
            // Same lookup as on the practice page: the executable's folder plus Resources/Files.
            string imagePath = AppDomain.CurrentDomain.BaseDirectory;
            imagePath = imagePath.Replace("\"", "");
            // An empty folder path or a missing file leaves the click without effect.
            if (!string.IsNullOrEmpty(imagePath))
            {
                imagePath = Path.Combine(imagePath, "Resources/Files/" + Resource.GestureSheetFileName);
                if (File.Exists(imagePath))
                {
                    Process.Start(new ProcessStartInfo(imagePath) { UseShellExecute = true });
                }
            }
        }

        private void TutorialBackClick(object sender, RoutedEventArgs e)
        {
            this.GoBack();
        }

        private void TutorialNextClick(object sender, RoutedEventArgs e)
        {
            this.GoForward();
        }
    }
}
