/*
 * Hosts the tutorial's page frame, starting it on a TutorialWriteTextAnimation page, and hands the
 * close button's click to whatever handler the owner assigns. A static helper launches WRITEit.exe
 * from the application folder with a "/postmsg" command line built from a message number and its
 * two parameters.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using com.evritra.writeanywhere.Core;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// Interaction logic for Tutorial.xaml
    /// </summary>
    public partial class TutorialControl : System.Windows.Controls.UserControl
    {
        public delegate void ClickEvent(object sender, RoutedEventArgs e);
        /// <summary>
        /// Because this is a settable delegate property, plain assignment replaces any earlier
        /// handler, while += (as TutorialWindow uses) adds to it.
        /// </summary>
        public ClickEvent DelegateCloseTutorial { get; set; }

        public TutorialControl()
        {
            InitializeComponent();
            TutorialWriteTextAnimation first = new TutorialWriteTextAnimation();
            if (TutorialContent != null && first != null)
            {
                TutorialContent.Navigate(first);
            }
        }

        private void TutorialCloseClick(object sender, RoutedEventArgs e)
        {
            if (DelegateCloseTutorial != null)
            {
                // The original sender and arguments are passed through, so the owner receives the
                // close button as sender.
                DelegateCloseTutorial(sender, e);
            }
        }

        public static void NotifyWRITEitWindow(int msg, IntPtr wParam, IntPtr lParam)
        {
            string folder = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            string cmd = Path.Combine(folder, "WRITEit.exe");
            // IntPtr formats as a decimal number, so msg 5, wParam 0 and lParam 800 give "/postmsg
            // 5 0 800".
            string arguments = String.Format("/postmsg {0} {1} {2}", msg, wParam, lParam);
            Util.RunProgramNoWindow(folder, cmd, arguments, false);
        }
    }
}
