using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using com.evritra.utilities;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for MetricOptInWindow.xaml
    /// </summary>
       
    public partial class MetricOptInWindow : Window
    {
        private string name = typeof(MetricOptInWindow).Name;

        private static object LOCKOBJECT = new object();
        private bool isClosing = false;
        private bool isLoaded = false;

        /// <summary>
        /// Left at MessageBoxResult.None unless Yes or No is clicked, for example if the window is
        /// closed another way or showing it throws.
        /// </summary>
        public MessageBoxResult MessageResult;

        public MetricOptInWindow()
        {
            InitializeComponent();
        }

        public MessageBoxResult Display()
        {
            try
            {
                // Blocks until the window closes, so the value returned is whatever a button
                // handler set.
                ShowDialog();
                Activate();
                this.Topmost = true;
                this.Topmost = false;               
                this.Focus();
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("MetricOptInWindow.Show : Exception while showing the Metrics optin window.", e);
            }
            return MessageResult;
        }

        private void Initialize()
        {
            // The window has no title bar (WindowStyle None), so a press anywhere on it starts a
            // move.
            this.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.DragMoveEvent);

            // Title, question (before the privacy link) and disclaimer from the string table.
            this.Title_Evritra.Text = com.evritra.utilities.Resources.Strings.Resource.MetricOptIn_Title;
            this.Message.Inlines.InsertBefore(this.Message.Inlines.FirstInline,
                new System.Windows.Documents.Run(com.evritra.utilities.Resources.Strings.Resource.MetricOptIn_Question + " "));
            this.Disclaimer.Text = com.evritra.utilities.Resources.Strings.Resource.MetricOptIn_Disclaimer;
        }

        /// <summary>
        /// Invoked when user tries to drag move this window
        /// Enables dragging of the window when mouse is clicked on it
        /// </summary>
        private void DragMoveEvent(Object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                // MouseDown fires for every mouse button, but DragMove throws unless the left
                // button is down. The catch absorbs that.
                this.DragMove();
            }
            catch (Exception exception)
            {
                DesktopLogger.WriteLine("DragMoveEvent in AutoUpgradeViewer caused a fatal exception.  It has been swallowed", exception);
            }
        }

        /// <summary>
        /// When button "Yes" is pressed by user - Handler
        ///  - sets result of pressing button 
        ///  - closes the MessageBox
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            MessageResult = MessageBoxResult.Yes;
            this.Close();
        }

        /// <summary>
        /// When button "No" is pressed by user - Handler
        /// - sets result of pressing button 
        /// - closes the MessageBox
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            MessageResult = MessageBoxResult.No;
            this.Close();
        }

        /// <summary>
        /// Invoked when the Window is closed.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.isClosing = true;
        }
        /// <summary>
        /// Invoked when the Window is initialized.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            // Ensures the MouseDown handler is attached only once.
            if (!isLoaded)
            {
                Initialize();
                isLoaded = true;
            }
        }
        /// <summary>
        /// Provides button for minimizing the window.
        /// </summary>
        private void ButtonMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        // Opens the privacy statement through Explorer; the URL is passed in quotes.
        private void EvritraPrivacyStatementLink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // This constant, not e.Uri, picks the page, so the hyperlink's NavigateUri in the XAML
            // has no effect on where it opens.
            const string url = "http://www.vendor-privacy.example/privacy/us/en";
            string UrlParam = "\"" + url + "\"";
            MainWindow.StartWithoutWindow("explorer.exe", UrlParam, false);
        }
    }
}
