/*
 * Shows a configurable confirmation dialog with a header, up to three message lines, two button
 * captions and an optional "do not show again" checkbox. The properties must be set before
 * InitializeComponent, because Window_Initialized copies them into the controls and removes the
 * rows that have no content. ShowMessage shows the window modally and returns MessageResult. That
 * result is Yes or No from the two buttons, and Cancel from the close button, from losing
 * activation, or when nothing was chosen. DoNotShowChecked tracks the checkbox so callers can read
 * it after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using com.evritra.utilities;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for CustomMessageBox.xaml
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        private string name = typeof(CustomMessageBox).Name;
        private bool isClosing = false;

        public string Header { get; set; }
        public string Message1 { get; set; }
        public string Message2 { get; set; }
        public string Message3 { get; set; }
        public string OKButtonText { get; set; }
        public string CancelButtonText { get; set; }
        public bool DoNotShowNeeded { get; set; }
        public bool DoNotShowChecked { get; set; }

        /// <summary>
        /// Starts as Cancel, so a dialog closed without a button press reports Cancel.
        /// </summary>
        public MessageBoxResult MessageResult = MessageBoxResult.Cancel;

        public CustomMessageBox(Window owner)
        {
            InitializeComponent();
            this.Owner = owner;
        }

        /// <summary>
        /// Every value is assigned before InitializeComponent so the initialization handler sees
        /// it. message2 and message3 default to empty, which removes those rows.
        /// </summary>
        public CustomMessageBox(Window owner, string header, string message1, string okButtonContent, string cancelButtonContent, bool doNotShowNeeded, string message2 = "", string message3 = "")
        {
            this.Header = header;
            this.Message1 = message1;
            this.Message2 = message2;
            this.Message3 = message3;
            this.OKButtonText = okButtonContent;
            this.CancelButtonText = cancelButtonContent;
            this.DoNotShowNeeded = doNotShowNeeded;

            InitializeComponent();
            this.Owner = owner;
        }

        /// <summary>
        /// Invoked when user tries to drag move this window
        /// Enables draging of the window when mouse is clicked on it
        /// </summary>
        private void DragMoveEvent(Object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                this.DragMove();
            }
            catch (Exception exception)
            {
                DesktopLogger.WriteLine("DragMoveEvent in AutoUpgradeViewer caused a fatal exception.  It has been swallowed", exception);
            }
        }

        public MessageBoxResult ShowMessage(string message = "", bool isOnTop = true)
        {
            try
            {
                // An empty message keeps the Message1 text that was set during initialization.
                if (!string.IsNullOrEmpty(message) && this.TextMessage1 != null)
                {
                    this.TextMessage1.Text = message;
                }
                // When isOnTop is false, Topmost is left at whatever value the window already has,
                // not forced off.
                if (isOnTop)
                {
                    this.Topmost = true;
                }
                this.ShowDialog();
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("CustomMessageBox.ShowMessage : Exception while showing the displaying message : " + this.Header, e);
            }
            // After an exception, whatever result was set so far is returned, Cancel unless a
            // button handler ran.
            return MessageResult;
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
        /// Invoked when the Window is deactivated.  Fires when the user clicks another window, for example.
        /// Closes the box with a Cancel result.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Closing a window also deactivates it. Without the isClosing guard, a Yes or No close
            // would have its result overwritten with Cancel and Close would be called again during
            // closing.
            if (!this.isClosing)
            {
                MessageResult = MessageBoxResult.Cancel;
                this.Close();
            }
        }


        /// <summary>
        /// Invoked when the Window is closed.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Set at the start of closing so Window_Deactivated can tell a normal close from the
            // user switching away.
            this.isClosing = true;
        }
        /// <summary>
        /// Invoked when the Window is initialized.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            this.HeaderTextBlock.Text = this.Header;
            this.TextMessage1.Text = this.Message1;
            // An empty or null message removes its TextBlock from the grid, so it takes no space.
            if (string.IsNullOrEmpty(this.Message2))
            {
                this.ContainerGrid.Children.Remove(this.TextMessage2);
            }
            else
            {
                this.TextMessage2.Text = this.Message2;
            }
            if (string.IsNullOrEmpty(this.Message3))
            {
                this.ContainerGrid.Children.Remove(this.TextMessage3);
            }
            else
            {
                this.TextMessage3.Text = this.Message3;
            }
            this.OKButton.Content = this.OKButtonText;
            this.CancelButton.Content = this.CancelButtonText;

            // Without the option, the checkbox is removed, and DoNotShowChecked then stays false.
            if (!this.DoNotShowNeeded)
            {
                this.ContainerGrid.Children.Remove(this.DoNotShowCheck);
            }
            // Reset so every showing starts unchecked. The Checked and Unchecked handlers keep the
            // value in step from then on.
            this.DoNotShowChecked = false;
        }

        private void DoNotShowCheck_Checked(object sender, RoutedEventArgs e)
        {
            this.DoNotShowChecked = true;
        }

        private void DoNotShowCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            this.DoNotShowChecked = false;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The close button gives Cancel, the same as dismissing the dialog by switching away,
            // which keeps it separate from an explicit No.
            MessageResult = MessageBoxResult.Cancel;
            this.Close();
        }
    }
}
