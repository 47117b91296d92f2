/*
 * Runs the notes-mode overlay of the main window: opening, minimizing, saving, clearing and
 * closing the onion-skin canvas, placing the pen menu and settings window around it, and reacting
 * to gestures and node removal on the ink page. The page controller holds the strokes, and most
 * handlers first ask it whether the page is empty before doing anything. The onion-skin window
 * raises events that OnionSkin_Free detaches. Closing goes through Closing_OnionSkin, which runs
 * SaveOnExitCheck and sets the saveOnionSkin flag, and then Closed_OnionSkin, which reads that
 * flag. Minimizing writes the page to the autosave file, and freeing the overlay deletes that
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Runtime.CompilerServices;
using System.Windows.Automation;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.OCRPreviewControl;
using com.evritra.penmenu;
using com.evritra.utilities;
using com.evritra.utilities.Utility;
using com.evritra.utilities.writeit.metrics;
using com.evritra.utilities.Resources.Strings;
using static com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using com.evritra.writeanywhere.view;
using Application = System.Windows.Application;
using Brushes = System.Windows.Media.Brushes;
using Cursors = System.Windows.Input.Cursors;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Windows.Size;
using StackPanel = System.Windows.Controls.StackPanel;
using UserControl = System.Windows.Controls.UserControl;
using Window = System.Windows.Window;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Shapes;
using System.Drawing;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, PageUpdateObserver
    {
        /// <summary>
        /// Private exception type with the three usual constructors (none, message, message plus
        /// inner exception), each passing its arguments to System.Exception.
        /// </summary>
        private class RerouteLogicException : System.Exception
        {
            public RerouteLogicException()
                : base() { }
            public RerouteLogicException(string message)
                : base(message) { }
            public RerouteLogicException(string message, System.Exception inner)
                : base(message, inner) { }
        }

        #region "Flyout Pen Menu"
        /// <summary>
        /// Whether a stroke is being held; PageController_NewCommandRecognized updates the OCR
        /// preview only in the Held state.
        /// </summary>
        private enum StrokeHoldState
        {
            None,
            Held
        }

        /// <summary>
        /// Native mouse hook handle; Closed_OnionSkin closes the main window from the tray-disabled
        /// path only while this is non-zero.
        /// </summary>
        private static IntPtr _mouseHookID = IntPtr.Zero;

        /// <summary>
        /// One tray icon shared by the class; Closed_OnionSkin clears its Tag and uses it for the
        /// still-running balloon tip.
        /// </summary>
        private static System.Windows.Forms.NotifyIcon TrayIcon = new System.Windows.Forms.NotifyIcon();

        #endregion

        private static DispatcherTimer wpfStylusRestartTimer = null;

        public static Uri uriFingerModeStyle = new Uri("Resources/Styles/FingerModeStyle.xaml", UriKind.RelativeOrAbsolute);
        public static Uri uriPenModeStyle = new Uri("Resources/Styles/PenModeStyle.xaml", UriKind.RelativeOrAbsolute);

        /// <summary>
        /// Returns false only when the user cancels the save prompt; Closing_OnionSkin then cancels
        /// the close. In every other case it returns true, and for a non-empty page it first sets
        /// saveOnionSkin for Closed_OnionSkin to act on.
        /// </summary>
        private bool SaveOnExitCheck()
        {
            if (m_pageController != null)
            {
                if (!m_pageController.IsPageEmpty())
                {
                    // A missing or unreadable setting counts as "show the prompt".
                    bool do_not_show = false;
                    if (!SettingsManager.Instance.TryGet(SettingsKey.PromptToSaveWorkOnExitNotesMode_DoNotShow, out do_not_show, SettingsLocation.Machine))
                    {
                        do_not_show = false;
                    }

                    if (!do_not_show)
                    {
                        CustomMessageBox promptSaveBox = new CustomMessageBox(
                            this,
                            Resource.SaveYourWork_Header,
                            Resource.SaveYourWork_UnsavedMessage,
                            Resource.SaveYourWork_YesSave,
                            Resource.SaveYourWork_NoClose,
                            true,
                            Resource.SaveYourWork_SaveQuestion);
                        MessageBoxResult saveQuestionResult = promptSaveBox.ShowMessage();
                        // Yes and No both store the do-not-show checkbox and the chosen answer, so
                        // a later exit with the prompt turned off can reuse the answer.
                        if (MessageBoxResult.Yes == saveQuestionResult)
                        {
                            saveOnionSkin = true;
                            SettingsManager.Instance.Set(SettingsKey.PromptToSaveWorkOnExitNotesMode_DoNotShow, promptSaveBox.DoNotShowChecked, SettingsLocation.Machine);
                            SettingsManager.Instance.Set(SettingsKey.PromptToSaveWorkOnExitNotesMode, saveOnionSkin, SettingsLocation.Machine);
                            // Keeps the main window above other windows while the save that
                            // follows the close takes place.
                            if (!this.Topmost)
                            {
                                this.Topmost = true;
                            }
                        }
                        else if (MessageBoxResult.No == saveQuestionResult)
                        {
                            saveOnionSkin = false;
                            SettingsManager.Instance.Set(SettingsKey.PromptToSaveWorkOnExitNotesMode_DoNotShow, promptSaveBox.DoNotShowChecked, SettingsLocation.Machine);
                            SettingsManager.Instance.Set(SettingsKey.PromptToSaveWorkOnExitNotesMode, saveOnionSkin, SettingsLocation.Machine);
                        }
                        else if (MessageBoxResult.Cancel == saveQuestionResult)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // When the prompt is turned off, the stored answer from an earlier prompt
                        // decides; with no stored answer the default is to save.
                        bool? notesMode_SaveOnionOnExit = null;
                        SettingsManager.Instance.TryGet(SettingsKey.PromptToSaveWorkOnExitNotesMode, out notesMode_SaveOnionOnExit, SettingsLocation.Machine);
                        if (!notesMode_SaveOnionOnExit.HasValue)
                        {
                            notesMode_SaveOnionOnExit = true;
                        }
                        saveOnionSkin = notesMode_SaveOnionOnExit.Value;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Window Closing handler: cancelling the event keeps both the window and the drawing open.
        /// </summary>
        private void Closing_OnionSkin(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Notify the user that there is content on the page before closing.
            bool canCloseApp = SaveOnExitCheck();

            if (!canCloseApp)
            {
                e.Cancel = true;
            }
            else
            {
                // Only after a confirmed close are the pen menu, settings window and flyouts put
                // away, and the pen menu position is stored for the next session.
                HidePenMenuWindow(false);
                if (mSettingsWindow != null && mSettingsWindow.IsVisible)
                {
                    mSettingsWindow.HideSettings(true);
                }                

                if (mPenMenuWindow != null)
                {
                    SavePenMenuLocation();
                    mPenMenuWindow._penMenu.CloseAllFlyouts();
                }
            }
        }

        /// <summary>
        /// Deletes the autosave file and detaches the onion-skin window events so that the old
        /// window stops calling back into this one, then drops the reference.
        /// </summary>
        private void OnionSkin_Free()
        {
            // FileInfo caches its state, so Refresh is needed before Exists reports whether the
            // file is on disk now.
            autosave_filename.Refresh();
            if (autosave_filename.Exists)
            {
                autosave_filename.Delete();
            }

            if (mOnionSkinWindow != null)
            {
                //Detach events
                mOnionSkinWindow.OnionSkinShown -= ShowPenMenuOnShowOnionSkin;
                mOnionSkinWindow.OnionSkinClosed -= Closed_OnionSkin;
                mOnionSkinWindow.OnionSkinSaveClick -= Save_OnionSkin_Click;
                mOnionSkinWindow.OnionNewCanvasClick -= NewCanvas_OnionSkin_Click;
                mOnionSkinWindow.OnionSkinCopyInkClick -= CopyInk_OnionSkin_Click;
                mOnionSkinWindow.OnionSkinMinimizeClick -= Minimize_OnionSkin_Click;
                mOnionSkinWindow.OnionSkinExitClick -= Exit_OnionSkin_Click;
                mOnionSkinWindow.OnionSkinClearClick -= Clear_OnionSkin_Click;
                mOnionSkinWindow.OnionSkinOpacityChanged -= Opacity_OnionSkin_Changed;
                mOnionSkinWindow.OnionSkinWindowStateChanged -= WindowState_OnionSkin_Changed;
                mOnionSkinWindow.OnionSkinWindowLocationChanged -= WindowLocation_OnionSkin_Changed;
                mOnionSkinWindow.OnionSkinSettingsClick -= OnionSkin_Settings_Click;
            }

            mOnionSkinWindow = null;
        }

        /// <summary>
        /// Places the pen menu whenever the onion skin is shown but not minimized, using the stored
        /// position clamped to a minimum offset.
        /// </summary>
        private void ShowPenMenuOnShowOnionSkin(object sender, EventArgs e)
        {
            // [HW:Saturn] PenMenu/PC shows on the right on the notes mode.
            // Top and Left properties shouldn't be used to determine the placement of the window because we
            //   could be in landscape or portrait mode.  Settings are already configured
            if (mPenMenuWindow != null && mOnionSkinWindow != null && WindowState.Minimized != mOnionSkinWindow.WindowState)
            {
                double left = SettingsManager.Instance.Get<double>(SettingsKey.NotesMode_PenMenu_X_Position, SettingsLocation.Machine);
                double top = SettingsManager.Instance.Get<double>(SettingsKey.NotesMode_PenMenu_Y_Position, SettingsLocation.Machine);
                // A stored NaN means there is no saved position, so the window keeps its current
                // Left and Top.
                if (!double.IsNaN(left) && !double.IsNaN(top))
                {
                    mPenMenuWindow.Left = left;
                    mPenMenuWindow.Top = top;
                }

                // The pen menu must sit at least 40 units below the onion-skin height and 40 right
                // of the work area's left edge. For example, with a height of 100, a work-area
                // left of 0 and a stored position of (10, 300), the result is (40, 300).
                double penMenuTop = this.GetOnionSkinWindowHeight() + 40;
                double penMenuLeft = SystemParameters.WorkArea.Left + 40;
                penMenuLeft = Math.Max(penMenuLeft, mPenMenuWindow.Left);
                penMenuTop = Math.Max(penMenuTop, mPenMenuWindow.Top);
                // The clamped values are written back so that the next show starts from them.
                SettingsManager.Instance.Set(SettingsKey.NotesMode_PenMenu_X_Position, penMenuLeft, SettingsLocation.Machine);
                SettingsManager.Instance.Set(SettingsKey.NotesMode_PenMenu_Y_Position, penMenuTop, SettingsLocation.Machine);
                ShowPenMenuWindow(penMenuLeft, penMenuTop, false);
            }
        }
        
        /// <summary>
        /// Runs after the onion-skin window closes; it saves first if SaveOnExitCheck chose to.
        /// </summary>
        private void Closed_OnionSkin(object sender, EventArgs e)
        {
            if (saveOnionSkin)
            {
                Save_OnionSkin(false, false);
            }

            // When the tray is disabled there is nothing left to fall back to, so the main window
            // closes as well, but only while the mouse hook is set. Otherwise the overlay is torn
            // down and the app keeps running from the tray.
            if (DisabledInTray)
            {
                if (IntPtr.Zero != _mouseHookID)
                {
                    this.Close();
                }
            }
            else
            {
                OnionSkin_Free();
                OnionSkin_End();
                TrayIcon.Tag = null;
                // Balloon tip shown for 1000 ms telling the user the app is still running.
                TrayIcon.ShowBalloonTip(1000, com.evritra.writeanywhere.Constants.Application.Name, Resource.WriteitStillRunningMessage, System.Windows.Forms.ToolTipIcon.Info);
            }
        }
        /// <summary>
        /// New-note button: saves the current page in the background (not to the clipboard and not
        /// logged as a user save), clears it, and restarts the overlay.
        /// </summary>
        private void Start_OnionSkin_Click(object sender, EventArgs e)
        {
            if (mOnionSkinWindow != null)
            {
                mOnionSkinWindow.Show();
            }

            if (WRITEitMetricsManager.Instance.IsEnabled)
            {
                string activeProcessName = Native.GetActiveProcessFileName();
                ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = ConstantsAndEnumerations.Metrics.GetCurrentDeviceMode();
                WRITEitMetricsManager.Instance.LogCanvasAction(ConstantsAndEnumerations.Metrics.ObjectName.OnionSkinNewNoteImageButton, deviceMode, ConstantsAndEnumerations.Metrics.CanvasActionType.Entered, activeProcessName);
            }

            Save_OnionSkin(false, true, false);
            // Called directly with null event args; Clear_OnionSkin_Click does not read them.
            Clear_OnionSkin_Click(sender, null);
            OnionSkin_Start(false);
        }

        /// <summary>
        /// Records whether the settings window was open before minimizing, so that
        /// MinimizeOnionSkin knows whether to remember its position.
        /// </summary>
        private void Minimize_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            // Save Setting Window state
            restoreSettingsWindow = mSettingsWindow.IsVisible;

            MinimizeOnionSkin();
        }

        /// <summary>
        /// Unlike Minimize_OnionSkin_Click, this does not update restoreSettingsWindow, so the
        /// value from the last recording is used.
        /// </summary>
        private void MinimizeOnAllNotes_Click(object sender, RoutedEventArgs e)
        {
            if (WRITEitMetricsManager.Instance.IsEnabled)
            {
                string activeProcessName = Native.GetActiveProcessFileName();
                ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = ConstantsAndEnumerations.Metrics.GetCurrentDeviceMode();
                WRITEitMetricsManager.Instance.LogCanvasAction(ConstantsAndEnumerations.Metrics.ObjectName.OnionSkinNotesImageButton, deviceMode, ConstantsAndEnumerations.Metrics.CanvasActionType.Exited, activeProcessName);
            }

            MinimizeOnionSkin();
        }

        /// <summary>
        /// Shared minimize path: stores the settings window position when it is to be restored,
        /// writes the page to the autosave file, then ends the overlay.
        /// </summary>
        private void MinimizeOnionSkin()
        {
            // Don't restore window if the Settings window was not visible
            if (mSettingsWindow != null && restoreSettingsWindow == true)
            {
                // Get Settings Window position
                restoreSettingsLeft = mSettingsWindow.Left;
                restoreSettingsTop = mSettingsWindow.Top;
            }
            
            // Save the current strokes on the screen to the autosave file and exit the onion skin experience
            if (null != autosave_filename && null != m_pageController)
            {
                autosave_filename.Refresh();
                // Each save uses a new Guid; a failed save only shows an error and does not stop
                // the overlay from ending.
                if (!storeink.SavePageToFile(autosave_filename, m_pageController.GetCurrentPage(), Guid.NewGuid()))
                {
                    MessageBox.Show(this, Resource.SaveYourWork_UnsavedMessage, com.evritra.writeanywhere.Constants.Application.Name, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                autosave_filename.Refresh();

            }

            OnionSkin_End();
        }
        /// <summary>
        /// Closing the window raises OnionSkinClosed, which leads to Closed_OnionSkin and its save
        /// or exit logic.
        /// </summary>
        private void Exit_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            //If the WindowState = Minimized then the NotesMode is hidden and the user is already doing their work on the desktop,
            //So, only process if it's visible
            if (mOnionSkinWindow != null && mOnionSkinWindow.WindowState != System.Windows.WindowState.Minimized)
            {
                mOnionSkinWindow.Close();
            }
        }
        /// <summary>
        /// Explicit save button: the save runs in the background and is logged as a user save.
        /// </summary>
        private void Save_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            Save_OnionSkin(false, true, true);
        }

        /// <summary>
        /// Copies the page to the clipboard through Save_OnionSkin; the action is logged as Cut.
        /// </summary>
        private void CopyInk_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            if (WRITEitMetricsManager.Instance.IsEnabled)
            {
                string activeProcessName = Native.GetActiveProcessFileName();
                ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = ConstantsAndEnumerations.Metrics.GetCurrentDeviceMode();
                WRITEitMetricsManager.Instance.LogCanvasAction(ConstantsAndEnumerations.Metrics.ObjectName.OnionSkinNotesImageButton, deviceMode, ConstantsAndEnumerations.Metrics.CanvasActionType.Cut, activeProcessName);
            }

            Save_OnionSkin(true);
        }
        /// <param name="userClickedSave">True when the user explicitly asked to save; only then the save action is logged.</param>
        private void Save_OnionSkin(bool saveToClipboard, bool saveInBackground = true, bool userClickedSave = false)
        {
            try
            {
                if (this.m_pageController != null)
                {
                    if (!m_pageController.IsPageEmpty())
                    {
                        if (WRITEitMetricsManager.Instance.IsEnabled)
                        {
                            if (userClickedSave)
                            {
                                string activeProcessName = Native.GetActiveProcessFileName();
                                ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = ConstantsAndEnumerations.Metrics.GetCurrentDeviceMode();
                                WRITEitMetricsManager.Instance.LogCanvasAction(ConstantsAndEnumerations.Metrics.ObjectName.OnionSkinNotesImageButton, deviceMode, ConstantsAndEnumerations.Metrics.CanvasActionType.Saved, activeProcessName);
                            }
                        }

                        // Visibility is read before hiding, so the menu is shown again only if the
                        // user had it open.
                        bool isPenMenuVisible = null != this.mPenMenuWindow ? this.mPenMenuWindow.IsVisible : false;
                        // Save-As (to desktop) or Save to file location
                        HidePenMenuWindow(false);
                        // A null result from SaveScreen is turned into an IOException so that the
                        // catch below reports it.
                        if (null == mOnionSkinWindow.SaveScreen(saveToClipboard ? String.Empty : null, saveToClipboard, saveInBackground))
                        {
                            throw new IOException(Resource.SaveYourWork_UnsavedMessage);
                        }

                        string fileLocation = OnionSkinWindow.GetSaveLocationFromSettings();
                        // The notification appears only for file saves that have a non-blank
                        // location from settings.
                        if (false == saveToClipboard && !String.IsNullOrWhiteSpace(fileLocation))
                        {
                            string excerpt = GetFileExcerpt(fileLocation);

                            // Save current file location into the save notification window
                            mSaveNotificationWindow.Location = fileLocation;
                            mSaveNotificationWindow.Excerpt = excerpt;
                            mSaveNotificationWindow.Show();
                        }

                        if (null != this.mPenMenuWindow)
                        {
                            if (true == isPenMenuVisible)
                            {
                                mPenMenuWindow.Show(false);
                            }
                        }
                    }
                    else if (m_pageController.IsPageEmpty())
                    {
                        // With an empty page nothing is saved, but an explicit click is still
                        // logged as Saved.
                        if (userClickedSave)
                        {
                            if (WRITEitMetricsManager.Instance.IsEnabled)
                            {
                                string activeProcessName = Native.GetActiveProcessFileName();
                                ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = ConstantsAndEnumerations.Metrics.GetCurrentDeviceMode();
                                WRITEitMetricsManager.Instance.LogCanvasAction(ConstantsAndEnumerations.Metrics.ObjectName.OnionSkinNotesImageButton, deviceMode, ConstantsAndEnumerations.Metrics.CanvasActionType.Saved, activeProcessName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Save_OnionSkin Exception ", ex);
                MessageBox.Show(this, ex.Message, com.evritra.writeanywhere.Constants.Application.Name, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Builds the short path shown in the save notification: "..." followed by the tail that
        /// GetExcerpt returns, or an empty string when that tail is blank or an exception occurs.
        /// </summary>
        private string GetFileExcerpt(string imagefilename)
        {
            string excerpt = "";
            string tmp = "";
            try
            {
                DesktopLogger.WriteLine(imagefilename);

                // Split always returns at least one token, so GetExcerpt is always reached here.
                string[] tokens = imagefilename.Split(new char[] { '\\' });
                int length = tokens.Length;
                if (length >= 1)
                {
                    //get the last item
                    tmp = GetExcerpt(imagefilename, false, length);
                }
                
                if (!string.IsNullOrWhiteSpace(tmp))
                {
                    excerpt += "..." + tmp;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine(" Get File Excerpt Exception: ", ex);
            }

            return excerpt;
        }
        /// <summary>
        /// Returns a tail of the path (isFront false) or a head of it (isFront true), moving up to
        /// two more separators past the first one found. Traced for the tail:
        /// "C:\Users\A\Notes\img.png" gives "\A\Notes\img.png", while "C:\img.png" gives
        /// "\img.png". The result is empty when the string has no backslash.
        /// </summary>
        private string GetExcerpt(string imagefilename, bool isFront, int whackCount)
        {
            string excerpt = "";
            string tmp = "";
            int index = -1;
            int index2 = -1;
            if (isFront)
            {
                index = imagefilename.IndexOf(@"\");
            }
            else
            {
                index = imagefilename.LastIndexOf(@"\");
            }

            if (index != -1)
            {
                if (isFront)
                {
                    tmp = imagefilename.Substring(index + 1);
                }
                else
                {
                    // The tail path cuts the string before the last separator, so that the next
                    // LastIndexOf finds the separator one level up.
                    tmp = imagefilename.Substring(0, index - 1);
                }
                //see if it's further down
                index2 = -1;
                if (isFront)
                {
                    index2 = imagefilename.IndexOf(@"\", index + 1);
                }
                else
                {
                    index2 = tmp.LastIndexOf(@"\");
                }
                // First step up: a separator one level higher becomes the new cut point.
                if (index2 > -1)
                {
                    index = index2;
                    tmp = imagefilename.Substring(0, index - 1);
                }
                index2 = -1;
                if (isFront)
                {
                    index2 = imagefilename.IndexOf(@"\", index + 1);
                }
                else
                {
                    index2 = tmp.LastIndexOf(@"\");
                }
                // Second step up; the excerpt starts at whichever separator was reached last.
                if (index2 > -1)
                {
                    index = index2;
                }
                if (isFront)
                {
                    excerpt = imagefilename.Substring(0, index + 1);
                }
                else
                {
                    excerpt = imagefilename.Substring(index);
                }
            }
            return excerpt;
        }
        /// <summary>
        /// Clear button: empties a non-empty page, disables the new-note button, and resets the pen
        /// menu eraser and the canvas eraser mode. An empty page is left alone, and all exceptions
        /// are swallowed.
        /// </summary>
        private void Clear_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.m_pageController != null)
                {
                    if (!m_pageController.IsPageEmpty())
                    {
                        m_pageController.ClearPage();
                        if (mOnionSkinWindow != null)
                        {
                            mOnionSkinWindow.OnionSkinNewNote.IsEnabled = false;
                        }
                        mPenMenuWindow.DisableEraser(PenMenu.CLEAR_ACTION.CLEAR_ALL);
                        m_inkCanvas.EraserMode = false;
                    }
                }
            }
            catch
            {
                // Ignore exceptions
            }
        }
        /// <summary>
        /// Same as Clear_OnionSkin_Click except that the pen menu is told CLEAR_ALL_DESKTOP instead
        /// of CLEAR_ALL.
        /// </summary>
        private void TrashOnPenMenu_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.m_pageController != null)
                {
                    if (!m_pageController.IsPageEmpty())
                    {
                        m_pageController.ClearPage();
                        if (mOnionSkinWindow != null)
                        {
                            mOnionSkinWindow.OnionSkinNewNote.IsEnabled = false;
                        }
                        mPenMenuWindow.DisableEraser(PenMenu.CLEAR_ACTION.CLEAR_ALL_DESKTOP);
                        m_inkCanvas.EraserMode = false;
                    }
                }
            }
            catch
            {
                // Ignore exceptions
            }
        }
        /// <summary>
        /// Applies the slider value as the opacity of the canvas background brush, but only while
        /// the canvas is visible and has a background.
        /// </summary>
        private void Opacity_OnionSkin_Changed(object sender, double e)
        {
            if (this.m_inkCanvas != null && (this.m_inkCanvas.Background != null && this.m_inkCanvas.Visibility == System.Windows.Visibility.Visible))
            {
                this.m_inkCanvas.Background.Opacity = e;
            }
        }
        /// <summary>
        /// Toggles the settings window from the onion skin: a visible window is hidden, otherwise
        /// it is shown 200 units right of the onion skin, below its height, and kept inside the
        /// application rectangle.
        /// </summary>
        private void OnionSkin_Settings_Click(object sender, RoutedEventArgs e)
        {
            if (isOnionSkinEnabled() && mSettingsWindow != null)
            {
                if (this.mSettingsWindow.IsVisible && this.mSettingsWindow.IsVisible)
                {
                    this.mSettingsWindow.HideSettings(true);
                    return;
                }

                // ShowSettingsWindowMenu returning false means the window was not shown, so it is
                // not positioned.
                if (!ShowSettingsWindowMenu(false, mOnionSkinWindow))
                {
                    return;
                }

                this.mSettingsWindow.Activate();
                this.mSettingsWindow.Left = mOnionSkinWindow.Left + 200;
                this.mSettingsWindow.Top = this.GetOnionSkinWindowHeight();

                if (this.mSettingsWindow.Top < 0)
                    this.mSettingsWindow.Top = 0;

                if (this.mSettingsWindow.Left < 0)
                    this.mSettingsWindow.Left = 0;

                // Clamping to the bottom edge: with a rectangle height of 1080, a window height of
                // 600 and a Top of 700, Top becomes 480.
                if (this.mSettingsWindow.Top + this.mSettingsWindow.Height > ApplicationWindowRectangle.Height)
                    this.mSettingsWindow.Top = ApplicationWindowRectangle.Height - this.mSettingsWindow.Height;

                if (this.mSettingsWindow.Left + this.mSettingsWindow.Width > ApplicationWindowRectangle.Width)
                    this.mSettingsWindow.Left = ApplicationWindowRectangle.Width - this.mSettingsWindow.Width;
                
                this.mSettingsWindow.UpdateLayout();
            }
        }

        /// <summary>
        /// Minimizing follows the same save-and-end path as the minimize button; any other state
        /// restarts the overlay and refreshes the display scaling.
        /// </summary>
        private void WindowState_OnionSkin_Changed(object sender, WindowState state)
        {
            if (WindowState.Minimized == state)
            {
                MinimizeOnionSkin();
            }
            else
            {
                // To pick Full Screen mode and refresh layout.
                OnionSkin_Start(false, false);

                // Refresh scaling factors .
                DesktopLogger.WriteLine("Restore OnionSkin canvas - Refresh scaling factors");
                DisplaySettings_Refresh();
            }

            // Afterwards the new-note button is enabled only when the page has strokes.
            if (isOnionSkinEnabled())
            {
                mOnionSkinWindow.OnionSkinNewNote.IsEnabled = !m_pageController.IsPageEmpty();
            }
        }


        /// <summary>
        /// Finds the Action Center by its window title and minimizes it if it is present.
        /// </summary>
        private void OnionSkin_HideActionCenter()
        {
            // Call to hide the Windows 8 Action Center.  Found out that when you invoked
            // an Ink Canvas and the Windows 8 Action Center was visible at the same time,
            // the user couldn't use the actual Action Center.  We had to add a little code
            // to hide it when the canvas was throwing up.  We hoped that when restoring the
            // action center would popup again, but it doesn't.  System settings need to be
            // changed to keep the Action Center visible.
            IntPtr wndActionCenter = Native.FindWindow(null, "Action center");
            if (IntPtr.Zero != wndActionCenter)
            {
                Native.ShowWindow(wndActionCenter, 6);              /* SW_MINIMIZE 6 */
            }
        }

        /// <summary>
        /// Adjusts Topmost for the foreground window: shell pop-ups such as jump lists, task view,
        /// the tray and the switch list drop it. Otherwise Topmost ends up true only on Windows 8
        /// with a Metro app in the foreground.
        /// </summary>
        private void OnionSkin_CheckForegroundFocus()
        {
            // Ignore if it hasn't been enabled
            if (isOnionSkinEnabled())
            {
                IntPtr ptrForegroundWindow = Native.GetForegroundWindow();
                // Each FindWindow call returns the handle of a known shell window (IntPtr.Zero if
                // absent), which is compared against the foreground window.
                if (Native.FindWindow("DV2ControlHost", null) == ptrForegroundWindow /* Jump List */
                    || Native.FindWindow(null, "Jump List") == ptrForegroundWindow /* Jump List */
                    || Native.FindWindow("TaskListThumbnailWnd", null) == ptrForegroundWindow /* TaskView */
                    || Native.FindWindow("NotifyIconOverflowWindow", null) == ptrForegroundWindow /* Notification Area Icons */
                    || Native.FindWindow("Shell_TrayWnd", null) == ptrForegroundWindow /* System Tray */
                    || Native.FindWindow("ImmersiveSwitchList", null) == ptrForegroundWindow /* Charms */)
                {
                    // Make sure that the drop down list from the TaskView or another system component, even Metro, shows up.
                    // We don't want to cover that stuff up if the user wants to go an switch selections.
                    if (this.Topmost)
                    {
                        this.Topmost = false;
                    }
                }
                else
                {
                    // Topmost is set on and then, in most cases, off again right away, so the
                    // window comes to the front but does not stay pinned above other windows.
                    if (!this.Topmost)
                    {
                        this.Topmost = true;
                    }

                    // Unless a Windows 8 Metro app is the active process, drop the topmost state again.
                    if (!VersionUtility.Instance.IsMachineSomeVersionOfWindows8() || !Native.IsActiveProcessMetro())
                    {
                        this.Topmost = false;
                    }

                }
            }
        }

        /// <summary>
        /// Occurs when the location of the window has changed.
        /// </summary>
        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When the onion skin moves, the canvas size is recomputed from the primary screen size.
        /// </summary>
        private void WindowLocation_OnionSkin_Changed(object sender, EventArgs e)
        {
            SwitchCanvasDimensionsBasedOnLandscape(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight, true);
        }

        /// <summary>
        /// Toggles crop mode on the ink canvas each time; the click is logged first.
        /// </summary>
        private void Crop_OnionSkin_Click(object sender, RoutedEventArgs e)
        {
            if (WRITEitMetricsManager.Instance.IsEnabled)
            {
                string activeProcessName = Native.GetActiveProcessFileName();
                ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = ConstantsAndEnumerations.Metrics.GetCurrentDeviceMode();
                WRITEitMetricsManager.Instance.LogCanvasAction(ConstantsAndEnumerations.Metrics.ObjectName.OnionSkinNotesImageButton, deviceMode, ConstantsAndEnumerations.Metrics.CanvasActionType.Clicked, activeProcessName);
            }

            m_inkCanvas.CropMode = !m_inkCanvas.CropMode;
        }

        /// <summary>
        /// Builds the window layout: the canvas holder and the click-injection canvas
        /// whose clip is the main rectangle with a hole cut out of it.
        /// </summary>
        public void InitializeComponent()
        {
            writeanywhere = this;
            writeanywhere.Loaded += Window_Loaded;

            // A borderless, transparent window over the desktop, not in the taskbar. App finds
            // the running window by this title (/kill, /postmsg, a second start).
            Title = "WRITEit";
            AutomationProperties.SetAutomationId(this, "writeanywhere");
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;
            // At the primary screen's origin; SwitchCanvasDimensionsBasedOnLandscape sizes it.
            Left = 0;
            Top = 0;

            CanvasHolder = new Canvas();

            CanvasHolderClickMain = new RectangleGeometry();
            CanvasHolderClickHole = new RectangleGeometry();
            GeometryGroup clickRegion = new GeometryGroup();
            clickRegion.FillRule = FillRule.EvenOdd;
            clickRegion.Children.Add(CanvasHolderClickMain);
            clickRegion.Children.Add(CanvasHolderClickHole);

            CanvasHolderInjectClick = new Canvas();
            CanvasHolderInjectClick.Clip = clickRegion;

            Grid layoutRoot = new Grid();
            layoutRoot.Children.Add(CanvasHolder);
            layoutRoot.Children.Add(CanvasHolderInjectClick);
            this.Content = layoutRoot;
        }

        /// <summary>
        /// Handles a recognized gesture: duplicate new-node gestures are dropped, the OCR preview
        /// may be updated, and the command is either run now or deferred to the delay timer.
        /// </summary>
        private void PageController_NewCommandRecognized(InkGesturePacket gesturePacket)
        {
            DesktopLogger.WriteLine("OnNewCommandRecognized:");
            DesktopLogger.WriteLine("\tgesture type is " + gesturePacket.GestureType);
            DesktopLogger.WriteLine("\tgesture is over ink? " + gesturePacket.OverInk);
            DesktopLogger.WriteLine("\tgesture has duplicate ink strokes? " + gesturePacket.DuplicateInkStrokes);
            DesktopLogger.WriteLine("\tdelay timer timeout is " + mCommandProcessingDelayTimer.Interval.TotalMilliseconds + " ms");
            // A zero interval means there is no delay, so the command is run immediately below.
            bool waitForGestureTimerToProcess = mCommandProcessingDelayTimer.Interval.TotalMilliseconds > 0;

            // A NODE_NEW gesture whose strokes duplicate existing ink is ignored entirely.
            if (gesturePacket.GestureType == GestureType.NODE_NEW && gesturePacket.DuplicateInkStrokes)
            {
                return;
            }

            // Bring up OCR preview window if eligible
            if (m_pageController.IsPageEmpty() && ocrBubble != null && m_inkCanvas.EraserMode == false)
            {
                string sNewNodeType = GetDisplayNameForGestureType(gesturePacket.GestureType);
                if (!string.IsNullOrEmpty(sNewNodeType))
                {
                    try
                    {
                        if (StrokeHoldState.Held == mStrokeHoldState && !isOnionSkinEnabled())
                        {
                            ocrBubble.UpdateGesture(gesturePacket, sNewNodeType, enableOCRPreview);
                        }
                    }
                    catch (Exception ex)
                    {
                        DesktopLogger.WriteLine("UpdateGesture Exception ", ex);
                    }
                }
            }

            // Restarting the timer and replacing mPendingCommandGesture means that only the last
            // gesture within the delay is kept; the canvas is told that these strokes are a
            // command.
            if (waitForGestureTimerToProcess)
            {
                TimerManager.RefreshTimer(mCommandProcessingDelayTimer);
                mPendingCommandGesture = gesturePacket;
                m_inkCanvas.NotifyStrokesAreInterpretedAsCommand(gesturePacket.StrokeCollection, gesturePacket.GestureType);
            }
            else
            {// Allow right away
                m_pageController_OnNewCommandRecognized(gesturePacket);
            }
        }

        /// <summary>
        /// Inserts the OCR text as if the insert button were pressed, then clears the recognition
        /// flag and resets the drawing mode.
        /// </summary>
        private void ProcessOcrBubbleTextCommand()
        {
            ocrBubble_TextCommand(ConstantsAndEnumerations.Metrics.InsertTextType.InsertTextButton);
            m_isDrawing_recognitionInProgress = false;
            ResetDrawingMode();
        }

        /// <summary>
        /// When recognition finishes, the pen menu is shown again over the redrawn onion skin.
        /// </summary>
        private void DisplayRecordingRecognitionComplete()
        {
            ReshowPenMenuOnRedrawOnionSkin();
        }

        /// <summary>
        /// Moves the OCR bubble to the bounding region of the line that remains; an
        /// InvalidOperationException from this is only logged.
        /// </summary>
        private void UpdateOcrBubbleOnNodeRemoved(TextLine line)
        {
            try
            {
                this.ocrBubble.UpdateProperties(line.GetBoundingRegion());
            }
            catch (InvalidOperationException ex)
            {
                DesktopLogger.WriteLine("Caught InvalidOperationException from NodeRemoved: ", ex);
            }
        }

        /// <summary>
        /// One-shot check after node removal: the timer is stopped first so that it does not fire
        /// again. An empty page then turns off the eraser, resets drawing and hides the OCR
        /// preview.
        /// </summary>
        private void NodeRemoveTimer_Tick(object sender, EventArgs e)
        {
            TimerManager.StopTimer(NodeRemoveTimer);

            try
            {
                if (m_pageController.IsPageEmpty())
                {
                    if (m_inkCanvas.EraserMode)
                    {
                        m_inkCanvas.EraserMode = false;
                        // The system cursor is switched back together with the eraser flag so the
                        // two stay in sync.
                        this.MouseTouchHelper.ChangeSystemCursor(m_inkCanvas.EraserMode);
                    }

                    if (mPenMenuWindow != null)
                    {
                        // In desktop pen mode the pen menu's eraser is disabled with no clear
                        // action, in other modes with CLEAR_ALL.
                        PenMenu.CLEAR_ACTION clearAction = PenMenu.CLEAR_ACTION.CLEAR_ALL;
                        if (PenMenu.PEN_MODE.DESKTOP_MODE == mPenMenuWindow._penMenu.PenMode)
                        {
                            clearAction = PenMenu.CLEAR_ACTION.NONE;
                        }

                        mPenMenuWindow.DisableEraser(clearAction);
                    }

                    ResetDrawingMode();
                    if (ocrBubble != null)
                    {// Empty page - hide OCR preview window
                        ocrBubble.Clear();
                    }
                }

                // The new-note button tracks whether the page has strokes, and the Action Center
                // is hidden again while the onion skin is up.
                if (isOnionSkinEnabled())
                {
                    mOnionSkinWindow.OnionSkinNewNote.IsEnabled = !m_pageController.IsPageEmpty();
                    OnionSkin_HideActionCenter();
                }

            }
            catch
            {
                // Ignore exceptions
            }
        }
    }
}
