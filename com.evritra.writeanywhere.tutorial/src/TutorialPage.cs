/*
 * Base for the tutorial screens, which form a doubly linked chain. Each page holds its
 * PreviousPage and NextPage, and GoBack or GoForward asks the hosting NavigationService to show
 * that neighbour.
 */
using System.Windows;
using System.Windows.Controls;

namespace com.evritra.writeanywhere.tutorial
{
    public class TutorialPage : Page
    {
        private TutorialPage mPreviousPage;
        public TutorialPage PreviousPage
        {
            set { this.mPreviousPage = value; }
            get { return this.mPreviousPage; }
        }
        private TutorialPage mNextPage;
        public TutorialPage NextPage
        {
            get { return this.mNextPage; }
            set { this.mNextPage = value; }
        }
        public void GoBack()
        {
            // With no neighbour set, the call does nothing.
            if (this.mPreviousPage != null)
            {
                this.NavigationService.Navigate(this.mPreviousPage);
            }
        }
        public void GoForward()
        {
            if (this.mNextPage != null)
            {
                this.NavigationService.Navigate(this.mNextPage);
            }
        }
    }
}
