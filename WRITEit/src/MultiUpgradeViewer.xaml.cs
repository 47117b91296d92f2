/*
 * Shows the progress of an application update and a language-pack update in one WPF window, in a
 * check, download or run mode. The constructor stores the mode and control type, and
 * Window_Initialized then lays the window out once through InitMode. Callers fill in status text
 * with ShowStatus or ShowMessage, which show the window modally and return MessageResult, and push
 * download progress through UpdateProgress. The OK, Cancel and Closing handlers set MessageResult
 * and share isPreClosureActionDone, so a close started by a button skips the confirmation that a
 * direct window close asks for during a download.
 */
using com.evritra.utilities;
using com.evritra.utilities.Resources.Strings;
using com.evritra.utilities.Update;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using Windows.Foundation.Metadata;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for MultiUpgradeViewer.xaml
    /// </summary>
    public partial class MultiUpgradeViewer : Window
    {
        /// <summary>
        /// Static, so one lock is shared by every viewer instance, and UpdateProgress calls from
        /// all of them are serialized on it.
        /// </summary>
        private static Object LOCKOBJECT = new Object();
        public ControlType ControlType
        {
            // Any value other than LanguageUpdate, including Both, gets the application-update
            // header. Setting this after layout replaces the title InitMode wrote, but grid
            // visibility stays as laid out for the type given to the constructor.
            set
            {
                if (value == ControlType.LanguageUpdate)
                {
                    this.Title_Message.Text = Resource.LangUpdate_Header;
                }
                else
                {
                    this.Title_Message.Text = Resource.AutoUpdate_Header;
                }

                _controlType = value;
            }

            get
            {
                return _controlType;
            }
        }
        /// <summary>
        /// Only a default; the constructor always overwrites it through Initialize.
        /// </summary>
        private ControlMode _mode = ControlMode.CheckUpdate;
        private ControlType _controlType = ControlType.Both;
        /// <summary>
        /// Set true by CloseControl and by Window_Closing; while true, Window_Closing neither asks
        /// for confirmation nor overwrites MessageResult.
        /// </summary>
        private bool isPreClosureActionDone = false;
        /// <summary>
        /// Guards Window_Initialized so InitMode runs at most once per window.
        /// </summary>
        private bool isLoaded = false;

        /// <summary>
        /// Outcome returned by ShowStatus and ShowMessage once the modal dialog closes. It stays at
        /// the enum default, MessageBoxResult.None, until OK, Cancel or Window_Closing assigns it.
        /// </summary>
        public MessageBoxResult MessageResult;

        private string name = typeof(MultiUpgradeViewer).Name;

        /// <summary>
        /// The owner is assigned only when one is given; otherwise the window has no owner.
        /// </summary>
        public MultiUpgradeViewer(ControlMode mode, ControlType controlType = ControlType.Both, Window owner = null)
        {
            if(owner != null)
                this.Owner = owner;
            this.Initialize(mode, controlType);
        }

        /// <summary>
        /// With forceDisplay false, only the controls are updated and the current MessageResult is
        /// returned without showing the window. Any exception is logged and swallowed, and
        /// MessageResult is returned as it stands.
        /// </summary>
        public MessageBoxResult ShowStatus(ApplicationUpdateStatus appUpdateStatus, string headerMessage, bool forceDisplay = true)
        {
            try
            {
                // Only a failed application update suppresses the header. In that case Message
                // keeps its text, and SetAutoUIElements has already swapped the buttons for a
                // single OK. A failed language update still writes headerMessage.
                bool statusFailed = false;

                if ( appUpdateStatus != null && appUpdateStatus.AutoUpdateDetails != null)
                {
                    statusFailed = appUpdateStatus.AutoUpdateDetails.Status == Status.FAILED;
                    this.SetAutoUIElements(appUpdateStatus.AutoUpdateDetails);
                }
                if (appUpdateStatus != null && appUpdateStatus.LanguageUpdateDetails != null)
                {
                    this.SetLanguageUIElements(appUpdateStatus.LanguageUpdateDetails);
                }

                if (this.Message != null && !statusFailed)
                    this.Message.Text = headerMessage;

                // ShowDialog blocks until the window closes, so the MessageResult returned below
                // already holds the button or close outcome.
                if (forceDisplay)
                    this.ShowDialog();
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("AutoUpgradeMessageBox.Show : Exception while showing the Autoupgrade message box.", ex);
            }

            return this.MessageResult;
        }

        public void CloseControl()
        {
            // The flag is set before Close so that Window_Closing skips its download confirmation
            // and keeps the MessageResult the button handler chose.
            isPreClosureActionDone = true;
            this.Close();
        }

        public void UpdateProgress(UpdateType updateType, string message, int percentageDownloaded)
        {
            // Monitor.Enter with a ref flag lets the finally block release the lock only if it was
            // actually acquired, even if Enter itself throws.
            bool lockWasTaken = false;
            Object temp = MultiUpgradeViewer.LOCKOBJECT;
            try
            {
                System.Threading.Monitor.Enter(temp, ref lockWasTaken);
                // The message replaces the details text of the matching section, and the
                // percentage goes straight into the progress bar Value. An UpdateType other than
                // Application or Language changes nothing.
                if (updateType == UpdateType.Application)
                {
                    this.AutoUpdateDetails.Text = message;
                    this.AutoUpgradeProgressIndicator.Value = percentageDownloaded;
                }
                else if (updateType == UpdateType.Language)
                {
                    this.LanguageUpdateDetails.Text = message;
                    this.LanguageUpgradeProgressIndicator.Value = percentageDownloaded;
                }
            }
            finally
            {
                if (lockWasTaken)
                {
                    Monitor.Exit(temp);
                }
            }
        }

        public MessageBoxResult ShowMessage(string message)
        {
            try
            {
                if (this.Message != null)
                    this.Message.Text = message;
                // Activate brings the window forward before the modal loop starts; the result is
                // whatever the button handlers or Window_Closing set.
                this.Activate();
                this.ShowDialog();
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("AutoUpgradeMessageBox.Show : Exception while showing the Autoupgrade message box.", ex);
            }

            return this.MessageResult;
        }

        /// <summary>
        /// Because this hides the base method with new, only calls through a MultiUpgradeViewer
        /// reference get Topmost. A call through a plain Window reference runs the base ShowDialog
        /// unchanged.
        /// </summary>
        public new void ShowDialog()
        {
            this.Topmost = true;
            this.Focus();
            base.ShowDialog();
        }

        public new void Show()
        {
            this.Topmost = true;
            this.Focus();
            base.Show();
        }

        private void Initialize(ControlMode mode, ControlType controlType)
        {
            // Both fields are assigned before InitializeComponent, because Window_Initialized
            // reads _mode and _controlType to choose the layout.
            this._controlType = controlType;
            this._mode = mode;
            this.InitializeComponent();
            // The handler is attached to MouseDown for every button, so the whole borderless
            // surface can be dragged.
            this.MouseDown += new MouseButtonEventHandler(this.DragMoveEvent);
        }

        /// <summary>
        /// WPF DragMove throws InvalidOperationException when the left button is not pressed, for
        /// example on a right click. That exception is logged and swallowed here, and Handled stops
        /// the press from bubbling further.
        /// </summary>
        private void DragMoveEvent(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                this.DragMove();
            }
            catch(Exception ex) {
                DesktopLogger.WriteLine("DragMoveEvent in AutoUpgradeViewer caused a fatal exception.  It has been swallowed", ex);
			}
        }

        /// <summary>
        /// CREATED and IN_PROGRESS share the in-progress text. A status not listed returns
        /// string.Empty, so callers would build a label ending in " - " with nothing after it.
        /// </summary>
        private string GetMessageOnStatus(Status status)
        {
            string statusMsg = string.Empty;
            switch (status)
            {
                case Status.CREATED:
                    statusMsg = Resource.Update_InProgressStatus;
                    break;
                case Status.IN_PROGRESS:
                    statusMsg = Resource.Update_InProgressStatus;
                    break;
                case Status.COMPLETED:
                    statusMsg = Resource.Update_DoneStatus;
                    break;
                case Status.FAILED:
                    statusMsg = Resource.Update_FailedStatus;
                    break;
            }
            return statusMsg;
        }
        /// <summary>
        /// Sets the application update control states and messages.
        /// </summary>
        /// <param name="autoUpdateDetails">Application update status object.</param>
        private void SetAutoUIElements(UdpateStatusDetails autoUpdateDetails)
        {
            //Update the status message.
            if (this.AutoUpdateDetails != null)
            {
                if (this.AutoUpdateText != null)
                {
                    // In CheckUpdate mode a COMPLETED status leaves AutoUpdateText as it is. Every
                    // other case writes "<application update> - <status>", for example
                    // DownLoadUpdate with COMPLETED gives the done text.
                    if (this._mode != ControlMode.CheckUpdate || autoUpdateDetails.Status != Status.COMPLETED) {
                        this.AutoUpdateText.Text = Resource.Update_ApplicationUpdate + " - " + GetMessageOnStatus(autoUpdateDetails.Status);
                    }
                }

                if (!string.IsNullOrEmpty(autoUpdateDetails.Message))
                {
                    this.AutoUpdateDetailsExpander.Visibility = System.Windows.Visibility.Visible;
                    this.AutoUpdateDetails.Text = autoUpdateDetails.Message;
                }
                else
                {
                    // Visibility.Hidden still reserves layout space in WPF, so the height is also
                    // set to 0 to make the empty expander take no room.
                    this.AutoUpdateDetailsExpander.Height = 0;
                    this.AutoUpdateDetailsExpander.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            //Update the status message colour.
            if (this.AutoUpdateDetails != null)
            {
                // A failure removes Cancel from the button panel entirely and relabels OK. In
                // CheckUpdate mode that label no longer equals ButtonDownloadText, so
                // OKButton_Click then returns Cancel and approves nothing.
                if (autoUpdateDetails.Status == Status.FAILED)
                {
                    this.AutoUpdateDetails.Foreground = new SolidColorBrush(Colors.Red);

                    this.ControlButtons.Children.Remove(this.CancelButton);
                    this.OKButton.Visibility = System.Windows.Visibility.Visible;
                    this.OKButton.Content = Resource.OK;
                }
                else
                {
                    this.AutoUpdateDetails.Foreground = new SolidColorBrush(Colors.Black);
                }
            }
            //Update the progressbar
            if (this.AutoUpgradeProgressIndicator != null)
            {
                // The bar is only visible, at height 15, while the status is IN_PROGRESS; every
                // other status hides it and collapses its height to 0.
                if (autoUpdateDetails.Status == Status.IN_PROGRESS)
                {
                    this.AutoUpgradeProgressIndicator.Visibility = System.Windows.Visibility.Visible;
                    this.AutoUpgradeProgressIndicator.Height = 15;
                }
                else
                {
                    this.AutoUpgradeProgressIndicator.Visibility = System.Windows.Visibility.Hidden;
                    this.AutoUpgradeProgressIndicator.Height = 0;
                }
            }
        }
        /// <summary>
        /// Sets the Language pack control states and messages.
        /// </summary>
        /// <param name="langUpdateDetails">Language update status object.</param>
        private void SetLanguageUIElements(UdpateStatusDetails langUpdateDetails)
        {
            // In CheckUpdate mode the language section is an opt-in check box, so only its label
            // is set. Other modes show a status line built from GetMessageOnStatus instead.
            if (this._mode == ControlMode.CheckUpdate)
            {
                if (this.LanguageUpgradeOption != null)
                {
                    this.LanguageUpgradeOption.Content = Resource.Update_LanguageUpdate;
                }
            }
            else
            {
                if (this.LanguageUpdateText != null)
                {
                    this.LanguageUpdateText.Text = Resource.Update_LanguageUpdate + " - " + GetMessageOnStatus(langUpdateDetails.Status);
                }
            }

            //Set the details code
            if (this.LanguageUpdateDetails != null)
            {
                if (!string.IsNullOrEmpty(langUpdateDetails.Message))
                {
                    this.LanguageUpdateDetailsExpander.Visibility = System.Windows.Visibility.Visible;
                    this.LanguageUpdateDetails.Text = langUpdateDetails.Message;
                }
                else
                {
                    // Height 0 together with Hidden removes the empty expander's space from the
                    // layout, the same as in the application section.
                    this.LanguageUpdateDetailsExpander.Height = 0;
                    this.LanguageUpdateDetailsExpander.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            //Update the status message colour and enable option checkbox.
            if (this.LanguageUpgradeOption != null && this.LanguageUpdateDetails != null)
            {
                // A failed language update turns its details red and disables the opt-in check
                // box, so the user cannot change their choice for the pack.
                if (langUpdateDetails.Status == Status.FAILED)
                {
                    this.LanguageUpdateDetails.Foreground = new SolidColorBrush(Colors.Red);
                    this.LanguageUpgradeOption.IsEnabled = false;
                }
                else
                {
                    this.LanguageUpdateDetails.Foreground = new SolidColorBrush(Colors.Black);
                    this.LanguageUpgradeOption.IsEnabled = true;
                }
            }
            //Update the progressbar
            if (this.LanguageUpgradeProgressIndicator != null)
            {
                // As with the application bar, the language bar is shown at height 15 only for
                // IN_PROGRESS and collapsed to height 0 otherwise.
                if (langUpdateDetails.Status == Status.IN_PROGRESS)
                {
                    this.LanguageUpgradeProgressIndicator.Visibility = System.Windows.Visibility.Visible;
                    this.LanguageUpgradeProgressIndicator.Height = 15;
                }
                else
                {
                    this.LanguageUpgradeProgressIndicator.Visibility = System.Windows.Visibility.Hidden;
                    this.LanguageUpgradeProgressIndicator.Height = 0;
                }
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // OK is the default result. In DownLoadUpdate and RunUpdate modes it stays OK; only
            // CheckUpdate mode can turn it into Cancel below.
            this.MessageResult = MessageBoxResult.OK;
            try
            {
                if (_mode == ControlMode.CheckUpdate)
                {
                    // The button label tells which case applies. It equals ButtonDownloadText only
                    // while InitMode's CheckUpdate label is still in place. After
                    // SetAutoUIElements relabels it for a failure, the click counts as Cancel.
                    if (Resource.ButtonDownloadText == this.OKButton.Content.ToString())
                    {
                        // The application update is approved unconditionally here. For the pack,
                        // IsChecked is a nullable bool, so an indeterminate check box (null)
                        // counts as not approved.
                        AutoUpdateManager.Instance.IsApprovedToRun = true;
                        // The language pack is approved by its check box.
                        LanguageUpdateManager.Instance.IsApprovedToRun = this.LanguageUpgradeOption.IsChecked == true;
                    }
                    else {
                        this.MessageResult = MessageBoxResult.Cancel;
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("MultiUpgradeViewer.OKButton_Click : Exception while processing OK command in the upgrade message.", ex);
            }
            finally {
                // The window is closed in finally, so it closes with the result chosen so far even
                // if setting the approvals throws.
                CloseControl();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            bool cancelClosure = false;
            try
            {
                // Only a running download asks for confirmation. In every other mode Cancel closes
                // at once with MessageBoxResult.Cancel.
                if (_mode == ControlMode.DownLoadUpdate)
                {
                    CustomMessageBox confirmationMessageScreen = new CustomMessageBox(this, Resource.Update_DownloadHeader,
                        Resource.Update_UpdateCancellationConfirmation, Resource.Yes, Resource.No, false);
                    MessageBoxResult result = confirmationMessageScreen.ShowMessage("");
                    if (result == System.Windows.MessageBoxResult.Yes)
                    {
                        // The cancel request passes the window's Tag and is sent only while
                        // UpdateManager reports InProgress. A Yes answer still closes the window
                        // when nothing is running.
                        if (UpdateManager.Instance.State == UpdateState.InProgress)
                        {                 
                            UpdateManager.Instance.DownloadUpdatesCancelAsync(this.Tag);
                        }
                    }
                    else
                    {
                        // Answering No sets cancelClosure, so the finally block leaves the window
                        // open and MessageResult untouched.
                        e.Handled = false;
                        cancelClosure = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("MultiUpgradeViewer.CancelButton_Click : Exception while processing Close command in the upgrade message.", ex);
            }
            finally {
                // If the confirmation box throws, cancelClosure is still false, so the window
                // closes with Cancel after the error is logged.
                if (!cancelClosure)
                {
                    this.MessageResult = MessageBoxResult.Cancel;
                    this.CloseControl();
                }
            }
        }

        private void InitMode(ControlMode mode)
        {
            // The mode picks the title, which buttons appear and which of the two update grids
            // show. A hidden grid also gets height 0 so it leaves no gap.
            this.Title_Evritra.Text = Resource.AppName;
            switch (mode)
            {
                case ControlMode.CheckUpdate:
                    this.Title_Message.Text = Resource.Update_CheckHeader;
                    this.OKButton.Visibility = System.Windows.Visibility.Visible;
                    this.OKButton.Content = Resource.ButtonDownloadText;
                    this.CancelButton.Visibility = System.Windows.Visibility.Visible;
                    // A check shows Download and Cancel and hides minimize. For ControlType.Both
                    // both grids are shown, with the language opt-in check box visible.
                    this.ButtonMinimize.Visibility = System.Windows.Visibility.Hidden;

                    if (this._controlType == ControlType.ApplicationUpdate)
                    {
                        this.AutoUpdateGrid.Visibility = System.Windows.Visibility.Visible;
                        this.AutoUpdateText.Visibility = System.Windows.Visibility.Visible;
                        this.LanguageUpdateGrid.Visibility = System.Windows.Visibility.Hidden;
                        this.LanguageUpdateGrid.Height = 0;
                        this.ReleaseNotesLink.IsEnabled = true;
                    }
                    else if (this._controlType == ControlType.LanguageUpdate)
                    {
                        this.LanguageUpdateGrid.Visibility = System.Windows.Visibility.Visible;
                        this.LanguageUpgradeOption.Visibility = System.Windows.Visibility.Visible;
                        this.AutoUpdateGrid.Visibility = System.Windows.Visibility.Hidden;
                        this.AutoUpdateGrid.Height = 0;
                    }
                    else
                    {
                        this.AutoUpdateGrid.Visibility = System.Windows.Visibility.Visible;
                        this.AutoUpdateText.Visibility = System.Windows.Visibility.Visible;
                        this.LanguageUpdateGrid.Visibility = System.Windows.Visibility.Visible;
                        this.LanguageUpgradeOption.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
                // While downloading, OK is hidden and minimize is offered. The default "in
                // progress" labels are written only when the text is empty, so text set before
                // layout is kept.
                case ControlMode.DownLoadUpdate:
                    this.Title_Message.Text = Resource.Update_DownloadHeader;
                    this.OKButton.Visibility = System.Windows.Visibility.Hidden;
                    this.CancelButton.Visibility = System.Windows.Visibility.Visible;
                    this.ButtonMinimize.Visibility = System.Windows.Visibility.Visible;
                    if (this._controlType == ControlType.ApplicationUpdate)
                    {
                        this.AutoUpdateGrid.Visibility = System.Windows.Visibility.Visible;
                        this.AutoUpdateText.Visibility = System.Windows.Visibility.Visible;
                        this.AutoUpgradeProgressIndicator.Visibility = System.Windows.Visibility.Visible;
                        this.LanguageUpdateGrid.Visibility = System.Windows.Visibility.Hidden;
                        this.LanguageUpdateGrid.Height = 0;
                        this.ReleaseNotesLink.IsEnabled = false;
                        // For example, an empty AutoUpdateText becomes "<application update> - <in
                        // progress>".
                        if (string.IsNullOrEmpty(this.AutoUpdateText.Text))
                            this.AutoUpdateText.Text = Resource.Update_ApplicationUpdate + " - " + Resource.Update_InProgressStatus;
                    }
                    else if (this._controlType == ControlType.LanguageUpdate)
                    {
                        this.LanguageUpdateGrid.Visibility = System.Windows.Visibility.Visible;
                        this.LanguageUpdateText.Visibility = System.Windows.Visibility.Visible;
                        this.LanguageUpgradeProgressIndicator.Visibility = System.Windows.Visibility.Visible;
                        this.AutoUpdateGrid.Visibility = System.Windows.Visibility.Hidden;
                        this.AutoUpdateGrid.Height = 0;
                        if (string.IsNullOrEmpty(this.LanguageUpdateText.Text))
                            this.LanguageUpdateText.Text = Resource.Update_LanguageUpdate + " - " + Resource.Update_InProgressStatus;
                    }
                    else
                    {
                        this.AutoUpdateGrid.Visibility = System.Windows.Visibility.Visible;
                        this.LanguageUpdateGrid.Visibility = System.Windows.Visibility.Visible;
                        this.AutoUpdateText.Visibility = System.Windows.Visibility.Visible;
                        this.LanguageUpdateText.Visibility = System.Windows.Visibility.Visible;
                        this.AutoUpgradeProgressIndicator.Visibility = System.Windows.Visibility.Visible;
                        this.LanguageUpgradeProgressIndicator.Visibility = System.Windows.Visibility.Visible;
                        if (string.IsNullOrEmpty(this.AutoUpdateText.Text))
                            this.AutoUpdateText.Text = Resource.Update_ApplicationUpdate + " - " + Resource.Update_InProgressStatus;
                        if (string.IsNullOrEmpty(this.LanguageUpdateText.Text))
                            this.LanguageUpdateText.Text = Resource.Update_LanguageUpdate + " - " + Resource.Update_InProgressStatus;
                    }
                    break;
                case ControlMode.RunUpdate:
                    // Cancel is removed from the panel rather than hidden, so it cannot come back
                    // for this window. Closing from the title bar then goes through
                    // Window_Closing, which in this mode closes with Cancel without asking.
                    this.ControlButtons.Children.Remove(this.CancelButton);
                    this.Title_Message.Text = Resource.Update_InstallationHeader;
                    this.OKButton.Visibility = System.Windows.Visibility.Visible;
                    this.OKButton.Content = Resource.ButtonLaunchUpdateText;
                    this.ButtonMinimize.Visibility = System.Windows.Visibility.Hidden;
                    if (this._controlType == ControlType.ApplicationUpdate)
                    {
                        this.AutoUpdateGrid.Visibility = System.Windows.Visibility.Visible;
                        this.AutoUpdateText.Visibility = System.Windows.Visibility.Visible;
                        this.LanguageUpdateGrid.Visibility = System.Windows.Visibility.Hidden;
                        this.LanguageUpdateGrid.Height = 0;
                        this.ReleaseNotesLink.IsEnabled = false;
                        // Unlike download mode, run mode always overwrites the labels with the
                        // not-started status.
                        this.AutoUpdateText.Text = Resource.Update_ApplicationUpdate + " - " + Resource.Update_NotStartedStatus;
                    }
                    else if (this._controlType == ControlType.LanguageUpdate)
                    {
                        this.LanguageUpdateGrid.Visibility = System.Windows.Visibility.Visible;
                        this.LanguageUpdateText.Visibility = System.Windows.Visibility.Visible;
                        this.AutoUpdateGrid.Visibility = System.Windows.Visibility.Hidden;
                        this.AutoUpdateGrid.Height = 0;
                        this.LanguageUpdateText.Text = Resource.Update_LanguageUpdate + " - " + Resource.Update_NotStartedStatus;
                    }
                    else
                    {
                        this.AutoUpdateGrid.Visibility = System.Windows.Visibility.Visible;
                        this.LanguageUpdateGrid.Visibility = System.Windows.Visibility.Visible;
                        this.AutoUpdateText.Visibility = System.Windows.Visibility.Visible;
                        this.LanguageUpdateText.Visibility = System.Windows.Visibility.Visible;
                        this.AutoUpdateText.Text = Resource.Update_ApplicationUpdate + " - " + Resource.Update_NotStartedStatus;
                        this.LanguageUpdateText.Text = Resource.Update_LanguageUpdate + " - " + Resource.Update_NotStartedStatus;
                    }
                    break;
            }
        }

        private void InitControlType(ControlType controlType)
        {
            
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // This runs only when the close did not come from CloseControl, for example from
                // the title bar. During a download the user confirms first.
                if (!isPreClosureActionDone)
                {
                    if (this._mode == ControlMode.DownLoadUpdate)
                    {
                        CustomMessageBox confirmationMessageScreen = new CustomMessageBox(this, Resource.Update_DownloadHeader,
                        Resource.Update_UpdateCancellationConfirmation, Resource.Yes, Resource.No, false);
                        MessageBoxResult result = confirmationMessageScreen.ShowMessage("");
                        if (result == System.Windows.MessageBoxResult.Yes)
                        {
                            if (UpdateManager.Instance.State == UpdateState.InProgress)
                            {
                                UpdateManager.Instance.DownloadUpdatesCancelAsync(this.Tag);
                            }
                        }
                        else
                        {
                            // Answering No cancels the close and returns before the flag is set,
                            // so the next close attempt asks again.
                            e.Cancel = true;
                            return;
                        }
                    }
                    // A direct close counts as Cancel. If anything above throws first, the error
                    // is logged, the close goes ahead, and MessageResult keeps its previous value.
                    this.MessageResult = MessageBoxResult.Cancel;
                    isPreClosureActionDone = true;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("MultiUpgradeViewer.Window_Closing : Exception while processing Window close action in the upgrade message.", ex);
            }
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            // ControlMode.None skips InitMode, leaving the layout as the markup declares it.
            if (!this.isLoaded && this._mode != ControlMode.None)
            {
                this.InitMode(this._mode);
                this.isLoaded = true;
            }
        }

        private void ButtonMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void ReleaseNotesLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Uri releaseNotesUrl = com.evritra.writeanywhere.Core.Util.GetReleaseNotesUrl();
                // The link opens only after CheckURLConnectivity succeeds with the shown limit of
                // 2000. UseShellExecute hands the address to the system's default handler.
                if (ConnectionUtility.CheckURLConnectivity(releaseNotesUrl, 2000))
                {
                    Process.Start(new ProcessStartInfo(releaseNotesUrl.AbsoluteUri) { UseShellExecute = true });
                    e.Handled = true;
                }
                else
                {
                    // An unreachable address is thrown into this method's own catch, so the
                    // failure is only logged and Handled stays false.
                    throw new Exception("Cannot connect to the URL specified in the configuration or find the file.");
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine(Resource.ReleaseNotesOpenError, ex);
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

        }
    }
}
