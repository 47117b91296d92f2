/*
 * Shows a dialog telling the user an update was installed, with a link to the release notes. For a
 * major update it also lists seven feature lines from the string table. Otherwise that section is
 * hidden and collapsed. The constructor stores the major-update flag, and the initialization
 * handler builds the content from it once. ShowMessage sets the message text and shows the window
 * modally. It returns MessageResult, which the Yes and No buttons set before closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using com.evritra.utilities;
using com.evritra.writeanywhere.Core;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for AppUpdateDetails.xaml
    /// </summary>
       
    public partial class AppUpdateDetails : Window
    {
        private string name = typeof(AppUpdateDetails).Name;

        private static object LOCKOBJECT = new object();
        private bool isClosing = false;
        private bool isLoaded = false;
        private bool _isMajorUpdate = false;

        public MessageBoxResult MessageResult;

        public AppUpdateDetails(bool isMajorUpdate = false)
        {
            // Stored before InitializeComponent so the flag is in place when the initialization
            // handler calls Initialize and picks which section to build.
            this._isMajorUpdate = isMajorUpdate;
            InitializeComponent();
        }

        /// <summary>
        /// Blocks until the dialog closes. If neither button was pressed, for example after an
        /// exception, the result stays at the enum's default, MessageBoxResult.None.
        /// </summary>
        public MessageBoxResult ShowMessage(String message)
        {
            try
            {
                // The null check skips the text when the named control is not available, and the
                // dialog is still shown.
                if (this.Message != null)
                {
                    this.Message.Text = message;
                }

                ShowDialog();
                Activate();
                // Setting Topmost and then clearing it raises the window above others without
                // leaving it pinned on top.
                this.Topmost = true;
                this.Topmost = false;               
                this.Focus();
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so callers always receive a
                // MessageBoxResult.
                DesktopLogger.WriteLine("AutoUpgradeMessageBox.Show : Exception while showing the Autoupgrade message box.", e);
            }
            return MessageResult;

        }

        /// <summary>
        /// Runs once, guarded by isLoaded in Window_Initialized. The MouseDown subscription makes a
        /// press anywhere on the window start a drag.
        /// </summary>
        private void Initialize()
        {
            this.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.DragMoveEvent);

            ReleaseNotesLink.NavigateUri = Util.GetReleaseNotesUrl();
            this.Title_Evritra.Text = com.evritra.utilities.Resources.Strings.Resource.AppName;
            this.Title_Message.Text = com.evritra.utilities.Resources.Strings.Resource.Update_InstalledHeader;

            if (this._isMajorUpdate)
            {
                this.MajorUpdateSection.Visibility = System.Windows.Visibility.Visible;
                this.MajorUpdateDetailsHeader.Text = com.evritra.utilities.Resources.Strings.Resource.Update_NewFeaturesHeader;

                // Each call appends one line to the details panel, so the features appear in the
                // order of these calls, 1 through 7.
                AddMajorUpdateFeature(com.evritra.utilities.Resources.Strings.Resource.NewFeatureInBuild1);
                AddMajorUpdateFeature(com.evritra.utilities.Resources.Strings.Resource.NewFeatureInBuild2);
                AddMajorUpdateFeature(com.evritra.utilities.Resources.Strings.Resource.NewFeatureInBuild3);
                AddMajorUpdateFeature(com.evritra.utilities.Resources.Strings.Resource.NewFeatureInBuild4);
                AddMajorUpdateFeature(com.evritra.utilities.Resources.Strings.Resource.NewFeatureInBuild5);
                AddMajorUpdateFeature(com.evritra.utilities.Resources.Strings.Resource.NewFeatureInBuild6);
                AddMajorUpdateFeature(com.evritra.utilities.Resources.Strings.Resource.NewFeatureInBuild7);
            }
            else
            {
                // Hidden still reserves layout space, so the height is also set to 0 to take the
                // section out of the layout.
                this.MajorUpdateSection.Visibility = System.Windows.Visibility.Hidden;
                this.MajorUpdateSection.Height = 0;
            }
        }

        private void AddMajorUpdateFeature(string strFeatureDescription)
        {

            // Black, 12-point text that wraps, with a 5-unit margin on every side.
            System.Windows.Controls.TextBlock txtBlock1 = new System.Windows.Controls.TextBlock
            {
                Text = strFeatureDescription,
                Margin = new System.Windows.Thickness(5, 5, 5, 5),
				Foreground = new System.Windows.Media.SolidColorBrush(Color.FromRgb(0, 0, 0)),
				FontSize = 12,
                TextWrapping = TextWrapping.WrapWithOverflow
            };

            this.MajorUpdateDetailsSection.Children.Add(txtBlock1);

        }

        /// <summary>
        /// Invoked when user tries to drag move this window
        /// Enables dragging of the window when mouse is clicked on it
        /// </summary>
        private void DragMoveEvent(Object sender, RoutedEventArgs e)
        {
            try
            {
                // MouseDown fires for any button, but DragMove throws when the primary button is
                // not down, for example on a right-click. The catch logs that case instead of
                // letting it escape the handler.
                e.Handled = true;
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
            // isLoaded keeps a second Initialized call from adding the feature lines twice.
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

        private void ReleaseNotesLink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // AbsoluteUri gives the full escaped URL taken from the link's NavigateUri.
            var url = e.Uri.AbsoluteUri;

            // Shell execution opens the URL in the user's default handler.
            System.Diagnostics.ProcessStartInfo procUrl = new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true };
            // UseShellExecute hands the URL to the shell rather than treating it as an executable
            // path.
            System.Diagnostics.Process.Start(procUrl);
            // Marks the event handled so the hyperlink itself does not also try to navigate.
            e.Handled = true;
        }
    }
}
