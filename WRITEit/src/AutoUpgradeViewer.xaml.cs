/*
 * Shows one small window that serves as an application or language update prompt, a download
 * progress panel, or a low-memory warning, with ControlMode deciding which controls show and what
 * OK, Cancel and losing focus do. The constructor sets texts from mode and ControlType first, then
 * InitMode sets visibility. ShowMessage runs the window modally and returns MessageResult, which
 * the button handlers set. In progress mode the window hides instead of closing, so the same
 * instance keeps taking UpdateProgress calls, and Cancel forwards to the matching update manager.
 * AdjustWindows stacks open instances in the bottom-right of the work area.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using com.evritra.utilities;
using com.evritra.writeanywhere.Settings.Enumerations;
using com.evritra.writeanywhere.Settings ;
using System.Windows.Controls.Primitives;
using com.evritra.utilities.Update;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Class that encapsulates all the logic and UI control over simple modal custom message box
    /// </summary>
    public partial class AutoUpgradeViewer : Window
    {
        private ControlMode _mode;

        /// <summary>
        /// Setting Mode reruns InitMode only, which changes visibility, widths and check state; the
        /// captions chosen in Initialize stay as they were at construction.
        /// </summary>
        public ControlMode Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                InitMode(_mode);
            }
        }

        /// <summary>
        /// Only the header text follows this setter; the caption and checkbox label set in
        /// Initialize are left untouched.
        /// </summary>
        public ControlType ControlType
        {
            get { return _controlType; }
            set
            {
                if (ControlType.LanguageUpdate == value)
                {
                    Title_Message.Text = com.evritra.utilities.Resources.Strings.Resource.LangUpdate_Header;
                }
                else 
                {
                    Title_Message.Text = com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_Header;
                }
                _controlType = value;
            }
        }

        /// <summary>
        /// Stays Cancel unless OK is clicked, so closing by deactivation or by an exception reports
        /// Cancel.
        /// </summary>
        public MessageBoxResult MessageResult = MessageBoxResult.Cancel;
        private ControlType _controlType;
        private string name = typeof(AutoUpgradeViewer).Name;
        /// <summary>
        /// Static, so UpdateProgress calls from every instance are serialized on the same lock.
        /// </summary>
        private static object LOCKOBJECT = new object();
        public AutoUpgradeViewer(ControlMode mode, ControlType controlType = ControlType.ApplicationUpdate)
        {
            InitializeComponent();
            Initialize(mode, controlType);
            InitMode(mode);
        }
        
        /// <summary>
        /// Each text control is null-checked before it is set. In LowMemoryWarning the same
        /// checkbox that otherwise controls automatic update checks is relabelled as the dismiss
        /// option, and the header is cleared.
        /// </summary>
        private void Initialize(ControlMode mode, ControlType controlType)
        {
            _controlType = controlType;

            if (mode == ControlMode.LowMemoryWarning)
            {
                if (Title_Message != null)
                {
                    Title_Message.Text = string.Empty;
                }

                if (Title_Evritra != null)
                {
                    Title_Evritra.Text = com.evritra.utilities.Resources.Strings.Resource.LowMemoryCaption;
                }

                if (AutomaticUpgradeCheck != null)
                {
                    AutomaticUpgradeCheck.Content = com.evritra.utilities.Resources.Strings.Resource.LowMemoryDismissMessage;
                }
            }
            else
            {
                if (Title_Evritra != null)
                {
                    Title_Evritra.Text = com.evritra.utilities.Resources.Strings.Resource.AutoUpdateTitle_Evritra;
                }

                if (Title_Message != null)
                {
                    if (ControlType.LanguageUpdate == controlType)
                    {
                        Title_Message.Text = com.evritra.utilities.Resources.Strings.Resource.LangUpdate_Header;
                    }
                    else
                    {
                        Title_Message.Text = com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_Header;
                    }
                }

                if (AutomaticUpgradeCheck != null)
                {
                    AutomaticUpgradeCheck.Content = com.evritra.utilities.Resources.Strings.Resource.AutoUpdate_AutomaticCheckMessage;
                }
            }
            // Any mouse button raises MouseDown, so a right click also reaches DragMove.
            MouseDown += DragMoveEvent;
        }

        /// <summary>
        /// Makes the window draggable
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">routed ve=vent args</param>
        private void DragMoveEvent(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marking the event handled first stops it from bubbling further. DragMove throws
                // when the left button is not down, and that exception is logged and swallowed
                // here.
                e.Handled = true;
                DragMove();
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("DragMoveEvent in AutoUpgradeViewer caused a fatal exception.  It has been swallowed", ex);
            }
        }

        /// <summary>
        /// Method for adjust the AutoUpgradeWindows
        /// Places the window at the bottom right of the work area, stacked above
        /// other open windows of the same kind
        /// </summary>
        public void AdjustWindows()
        {            
            // Queued at Background priority so it runs after pending layout work, when ActualWidth
            // and ActualHeight hold measured sizes.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // Right-aligns the window, e.g. work area 1920 wide and window 300 wide gives Left
                // 1620; Convert.ToInt32 rounds to a whole number.
                Left = Convert.ToInt32(System.Windows.SystemParameters.WorkArea.Width - ActualWidth);
                double actualHeight = System.Windows.SystemParameters.WorkArea.Height - ActualHeight;
                
                // Other instances are found by runtime type name, and each one is forced topmost.
                // Only those in the same column, with Left exactly equal, lower the slot. With
                // work area height 1040 and window height 120, the start is 920, and one sibling
                // 120 high at Left 1620 moves it to 800.
                foreach (Window item in Application.Current.Windows)
                {
                    string vtype = item.GetType().Name;
                    if (vtype.Equals(name) && item != this)
                    {
                        item.Topmost = true;
                        if (Left == item.Left)
                        {
                            actualHeight -= item.ActualHeight;
                        }
                        // When the column is full, the window steps one width further left and
                        // restarts at the bottom. Siblings checked after this are compared against
                        // the new Left.
                        if (actualHeight < 0)
                        {
                            Left -= ActualWidth;
                            actualHeight = System.Windows.SystemParameters.WorkArea.Bottom - ActualHeight;
                        }                        
                    }
                }
                Top = Convert.ToInt32(actualHeight);
            }, System.Windows.Threading.DispatcherPriority.Background);
        }//function.End
        
        /// <summary>
        /// Updates the progress.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="percentageDownloaded">The percentage downloaded.</param>
        public void UpdateProgress(string message, int percentageDownloaded)
        {
            // Message is null-checked but ProgressIndicator is not; the percentage goes straight
            // into the progress bar's Value.
            lock (LOCKOBJECT)
            {
                if (Message != null)
                {
                    Message.Text = message;
                }
                ProgressIndicator.Value = percentageDownloaded;
            }//lock.End
        }//function.End

        /// <summary>
        /// Method to show autoupgrade messagebox
        /// Passes on the message from the caller
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        public MessageBoxResult ShowMessage(string message)
        {
            try
            {
                if (Message != null)
                {
                    Message.Text = message;
                }
                // ShowDialog blocks, so the calls after it run only once the dialog loop has
                // returned.
                ShowDialog();
                Activate();
                // Setting Topmost and clearing it again raises the window above others without
                // leaving it pinned on top.
                Topmost = true;
                Topmost = false;
                Focus();                
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("AutoUpgradeMessageBox.Show : Exception while showing the Autoupgrade message box.", ex);
            }

            // Returns whatever the handlers left in MessageResult, including when showing failed
            // and the error was logged.
            return MessageResult;
        }//function.End

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Set before the try block, so the result is OK even if saving the setting fails.
            MessageResult = MessageBoxResult.OK;
            try
            {
                bool automaticUpgradeCheck;
                if (_mode == ControlMode.ConfirmationWithAutoUpdateCheck)
                {
                    // An indeterminate (null) checkbox counts as unchecked.
                    automaticUpgradeCheck = AutomaticUpgradeCheck.IsChecked.HasValue ? AutomaticUpgradeCheck.IsChecked.Value : false;
                    SettingsManager.Instance.Set<bool>(SettingsKey.EnableAutoUpgradeCheck, automaticUpgradeCheck, SettingsLocation.Roaming);
                }
                else if (ControlMode.LowMemoryWarning == _mode)
                {
                    // Here the checkbox means "don't show again" and is saved under
                    // DisableLowMemoryMessage in roaming settings.
                    bool enableLowMemoryMessage = AutomaticUpgradeCheck.IsChecked.HasValue ? AutomaticUpgradeCheck.IsChecked.Value : false;
                    SettingsManager.Instance.Set<bool>(SettingsKey.DisableLowMemoryMessage, enableLowMemoryMessage, SettingsLocation.Roaming);
                }
            }//try.End
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("AutoUpgradeMessageBox.Show : Exception while processing OK command in the confirmation message.", ex);
            }//catch.End
            finally
            {
                // The progress window is only hidden, so the instance survives for further
                // UpdateProgress calls; every other mode closes.
                if (_mode != ControlMode.InformationWithProgressIndication)
                {
                    Close();
                }//if.End
                else
                {
                    Hide();
                }//else.End
            }//finally.End
        }//function.End

        /// <summary>
        /// Set once closing starts and never reset, so later deactivations are ignored.
        /// </summary>
        private bool isClosing = false;
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            MessageResult = MessageBoxResult.Cancel;

            // In progress mode the running download is cancelled through the manager that matches
            // _controlType, with this viewer passed along, and the window is then hidden rather
            // than closed.
            if (_mode == ControlMode.InformationWithProgressIndication)
            {
                if (ControlType.LanguageUpdate == _controlType)
                {
                    LanguageUpdateManager.Instance.DownloadUpdatesCancelAsync(this);
                }
                else
                {
                    AutoUpdateManager.Instance.DownloadUpdatesCancelAsync(this);
                }
                Hide();
            }//if.End
            else
            {
                Close();
            }
        }//function.End

        /// <summary>
        /// Handles visibility of various UI controls
        /// </summary>
        /// <param name="mode">Depending on the mode, components in View will be visible or hidden. Look at enum for more details.</param>
        private void InitMode(ControlMode mode)
        {
            // Also stores the mode, so the constructor path, which never goes through the Mode
            // setter, still leaves _mode set for the handlers.
            _mode = mode;
            switch (mode)
            {
                case ControlMode.ConfirmationWithAutoUpdateCheck:
                    {
                        AutomaticUpgradeCheck.Visibility = Visibility.Visible;
                        ProgressIndicator.Visibility = Visibility.Hidden;
                        OKButton.Visibility = Visibility.Visible;
                        CancelButton.Visibility = Visibility.Visible;
                        OKButton.Width = 70;
                        CancelButton.Width = 70;
                        // Every run of InitMode in this mode ticks the checkbox again, including
                        // runs through the Mode setter.
                        AutomaticUpgradeCheck.IsChecked = true;
                        break;
                    }
                case ControlMode.InformationWithProgressIndication:
                    {
                        AutomaticUpgradeCheck.Visibility = Visibility.Hidden;
                        ProgressIndicator.Visibility = Visibility.Visible;
                        OKButton.Visibility = Visibility.Visible;
                        CancelButton.Visibility = Visibility.Visible;
                        OKButton.Width = 70;
                        CancelButton.Width = 70;
                        break;
                    }
                case ControlMode.InformationWithConfirmation:
                    {
                        AutomaticUpgradeCheck.Visibility = Visibility.Hidden;
                        ProgressIndicator.Visibility = Visibility.Hidden;
                        OKButton.Visibility = Visibility.Visible;
                        CancelButton.Visibility = Visibility.Visible;
                        OKButton.Width = 70;
                        CancelButton.Width = 70;
                        break;
                    }
                case ControlMode.Information:
                case ControlMode.Exception:
                    {
                        AutomaticUpgradeCheck.Visibility = Visibility.Hidden;
                        ProgressIndicator.Visibility = Visibility.Hidden;
                        OKButton.Visibility = Visibility.Visible;
                        CancelButton.Visibility = Visibility.Hidden;
                        OKButton.Width = 70;
                        // Hidden still takes layout space, so the width is also set to 0 to leave
                        // OK on its own.
                        CancelButton.Width = 0;
                        break;
                    }
                case ControlMode.LowMemoryWarning:
                    {
                        AutomaticUpgradeCheck.Visibility = Visibility.Visible;
                        ProgressIndicator.Visibility = Visibility.Hidden;
                        OKButton.Visibility = Visibility.Visible;
                        CancelButton.Visibility = Visibility.Hidden;
                        // The wider OK button leaves room for a longer label in the warning
                        // layout.
                        OKButton.Width = 140;

                        bool? hideMessageContent;
                        // If the setting is missing, or is stored as null, the checkbox starts
                        // unchecked.
                        if (!SettingsManager.Instance.TryGet<bool?>(SettingsKey.DisableLowMemoryMessage, out hideMessageContent, SettingsLocation.Roaming))
                        {
                            hideMessageContent = false;
                        }

                        AutomaticUpgradeCheck.IsChecked = hideMessageContent.HasValue ? hideMessageContent.Value : false;
                        break;
                    }
            }//switch.End
        }//function.End

        /// <summary>
        /// Handles the Deactivated event of the Window control. Hides or closes the window.
        /// </summary>
        /// <param name="sender">Contains a reference to the control/object that raised the event.</param>
        /// <param name="e">Contains the event data.</param>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Closing the window can raise Deactivated; the flag stops a second Close on a window
            // that is already closing, which WPF rejects with an exception. Progress windows only
            // hide when focus moves elsewhere.
            if (!isClosing)
            {
                if (_mode == ControlMode.InformationWithProgressIndication)
                {
                    Hide();
                }
                else
                {
                    this.Close();
                }
                
            }
        }

        /// <summary>
        /// Handles the Closing event of the Window control.
        /// </summary>
        /// <param name="sender">Contains a reference to the control/object that raised the event.</param>
        /// <param name="e">Contains the event data.</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs before the window closes, which sets the flag before any Deactivated event that
            // closing raises.
            isClosing = true;
        }
    }//class.End
}//namespace.End
