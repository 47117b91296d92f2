/*
 * Animation page for writing into images. Its NextPage is a new TutorialGestureAnimation, which
 * builds the rest of the chain. Try It opens a TutorialImage practice page that shares that
 * NextPage and returns here on Back.
 */
using System.Windows;
using System.Windows.Controls;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// TutorialImageAnimation.xaml 的交互逻辑
    /// </summary>
    public partial class TutorialImageAnimation : TutorialPage
    {
        private TutorialPage tryITPage;

        public TutorialImageAnimation()
        {
            this.InitializeComponent();

            this.NextPage = new TutorialGestureAnimation();
            this.NextPage.PreviousPage = this;

            this.tryITPage = new TutorialImage();
            // Copying NextPage lets Next on the practice page skip this page and go straight to
            // the gesture animation.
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
    }
}
