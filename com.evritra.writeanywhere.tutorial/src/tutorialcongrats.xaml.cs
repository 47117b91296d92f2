/*
 * Last tutorial screen. Done invokes the static actionDone handler and Back returns to the
 * previous page.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// TutorialCongrats.xaml 的交互逻辑
    /// </summary>
    public partial class TutorialCongrats : TutorialPage
    {
        public TutorialCongrats()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Because it is static, one handler assigned from outside serves every TutorialCongrats
        /// instance. With none assigned, Done does nothing.
        /// </summary>
        public static EventHandler<RoutedEventArgs> actionDone;
        private void TutorialDoneClick(object sender, RoutedEventArgs e)
        {
            if (actionDone != null)
            {
                actionDone(this, new RoutedEventArgs());
            }
        }

        private void TutorialBackClick(object sender, RoutedEventArgs e)
        {
            this.GoBack();
        }
    }
}
