/*
 * Runs the settings window: it loads each option from stored user settings or their defaults,
 * writes every later user change straight back to SettingsManager, logs the change when
 * WRITEitMetricsManager is enabled, and marks the window dirty. The bLoading flag keeps the change
 * handlers inert while Window_Loaded fills in the controls, and Resettings_Clicked raises it again
 * before reloading. Closing, deactivating or losing focus only hides the window, and a dirty
 * window reloads settings from SettingsManager first. Switching between pen and finger input swaps
 * the merged style dictionary and rebuilds the auto-convert delay slider for that mode. A
 * window-procedure hook turns pointer activate, enter and leave messages into PointerPoint events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using System.Windows.Input;
using com.evritra.utilities;
using com.evritra.utilities.Resources.Strings;
using com.evritra.utilities.writeit.metrics;
using System.ComponentModel;
using com.evritra.writeanywhere;
using com.evritra.writeanywhere.Core;
using System.Security.Policy;
using MahApps.Metro.Controls;
using System.Windows.Automation;
using static com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using System.Windows.Automation.Provider;
using Windows.UI.Input;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow
    {

        /// <summary>
        /// Invoked without a null check by Resettings_Clicked right after settings are reset to
        /// defaults, so the owner must attach a handler before the user can press reset.
        /// </summary>
        public SettingsEvent OnSettingsChanged { get; set; }
        /// <summary>
        /// Raised from OnDeactivated after any dirty reload and before the window hides.
        /// </summary>
        public SettingsEvent Deactivated { get; set; }
        /// <summary>
        /// Raised by TutorialClick when a handler is attached.
        /// </summary>
        public SettingsEvent TutorialLanuch { get; set; }
        /// <summary>
        /// Set by every change handler after it writes a setting; cleared once OnDeactivated or
        /// Window_Closing has reloaded settings.
        /// </summary>
        private bool isDirty = false;
        /// <summary>
        /// Created by Window_Loaded only in finger mode with custom tap enabled; kept so
        /// Resettings_Clicked can remove it before Window_Loaded runs again and adds a new one.
        /// </summary>
        private Button mLaunchTapSettingsButton = null;
        /// <summary>
        /// One popup shared by all controls using the click-to-show handlers; its content is
        /// swapped on each mouse down.
        /// </summary>
        private ToolTip toolTip;

        public delegate void SettingsEvent();

        /// <summary>
        /// Starts true so that control events raised while Window_Loaded sets initial values are
        /// not saved. Only a Window_Loaded run that reaches its end clears it, so an exception
        /// while loading leaves every change handler inert.
        /// </summary>
        private bool bLoading = true;
        /// <summary>
        /// Set to true by Show; apart from that only the IsSettingsWindowShown setter changes it.
        /// </summary>
        private bool _settingsWindowShow = false;
        
        public SettingsWindow()
            : base()
        {
            // Named controls such as FingerModeSwitcher exist only after InitializeComponent, so
            // the touch-only check has to come after it.
            InitializeComponent();
            if (toolTip == null)
            {
                toolTip = new ToolTip();
                toolTip.StaysOpen = false;
                toolTip.IsOpen = false;
                toolTip.BorderBrush = Brushes.LightGray;
                toolTip.Background = Brushes.White;

                // init setting win hidden option

                CheckForTouchOnly();
            }
        }

        /// <summary>
        /// On a system with no pointer device, forces finger mode on and disables the switch so the
        /// user cannot turn it off. FingerInput_Checked repeats the same lock if pen mode is chosen
        /// while no pointer is present.
        /// </summary>
        public void CheckForTouchOnly()
        {
            bool hasPointer = InitWASettings.SystemContainsPointer(true);
            if(!hasPointer && FingerModeSwitcher != null)
            {
                FingerModeSwitcher.IsChecked = true;
                FingerModeSwitcher.IsEnabled = false;
            }
        }
    
        public bool IsSettingsWindowShown { 
            get
            {
                return _settingsWindowShow;
            }
            set
            {
                _settingsWindowShow = value;
            }
        }

        /// <summary>
        /// True when the ink translator bubble box is unchecked. It is also true when that control
        /// does not exist yet, so a missing control reads as a hidden bubble.
        /// </summary>
        private bool IsBubbleOCRSettingHidden
        {
            get
            {
                bool result = true;
                if (this.ShowInkTranslatorWindow != null)
                {
                    result = !this.ShowInkTranslatorWindow.IsChecked.Value;
                }
                return result;
            }
        }

        /// <summary>
        /// Reads as true only while RightHanded is checked; a null IsChecked reads as false.
        /// Assigning false checks LeftHanded, and a left/right radio pairing then unchecks
        /// RightHanded.
        /// </summary>
        public bool OCRPreviewOnTop
        {
            get
            {
                if (this.RightHanded.IsChecked != null)
                {
                    return this.RightHanded.IsChecked.Value;
                }
                return false;
            }
            set
            {
                if (value == true)
                {
                    this.RightHanded.IsChecked = true;
                }
                else
                {
                    this.LeftHanded.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Maps IsBubbleOCRSettingHidden onto the metrics enum: Hidden when the bubble setting is
        /// hidden, Shown otherwise.
        /// </summary>
        public com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics.BubbleStatus OCRBubbleShownStatus
        {
            get
            {
                var bubbleShown = Metrics.BubbleStatus.Shown;
                if (IsBubbleOCRSettingHidden) bubbleShown = Metrics.BubbleStatus.Hidden;
                return bubbleShown;
            }
        }

        
        /// <summary>
        /// Closes the shared popup and drops its content when the pointer leaves, which undoes the
        /// StaysOpen set by toolTip_MouseDown.
        /// </summary>
        void toolTip_MouseLeave(object sender, MouseEventArgs e)
        {
            if (toolTip != null && toolTip.IsOpen)
            {
                toolTip.IsOpen = false;
                toolTip.StaysOpen = false;
                toolTip.Content = null;
            }
        }

        /// <summary>
        /// Copies the sender's own ToolTip value into the shared popup and opens it with StaysOpen,
        /// so it stays up after the click until toolTip_MouseLeave closes it.
        /// </summary>
        void toolTip_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement seC = sender as FrameworkElement;

            toolTip.Content = seC.ToolTip;
            toolTip.StaysOpen = true;
            toolTip.IsOpen = true;

        }

        /// <summary>
        /// Reads the current extended style and ORs in WS_EX_NOACTIVATE, so any extended style bits
        /// already set remain on the window.
        /// </summary>
        private void UnFocusCurrentWindow()
        {
            WindowInteropHelper h = new WindowInteropHelper(this);

            int extStyle = Native.GetWindowLong(h.Handle, (int)Native.GETWINDOWLONG_FLAGS.GWL_EXSTYLE); 
            extStyle |= (int)Native.EX_STYLES_WINDOW.WS_EX_NOACTIVATE;                               
            Native.SetWindowLong(h.Handle, (int)Native.GETWINDOWLONG_FLAGS.GWL_EXSTYLE, extStyle);    
        }

       
        /// <summary>
        /// Reload runs before Deactivated is raised, so handlers of that event see reloaded
        /// settings rather than this window's unsaved state.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            if (isDirty)
            {
                // if we change something in settings window, then deactivated it - without notifying our app - we need to reload settings from disk we can't change it using 
                // old settings, because other instance might have changed those settings and it will effect
                SettingsManager.Instance.Reload();          
                isDirty = false;            
            }
            if (Deactivated != null)
                Deactivated();
            base.OnDeactivated(e);

            // Deactivation always hides the window, whether or not anything changed.
            this.Hide();
        }

       /// <summary>
       /// we are not allowing user to close the window, but they can only dismiss our window
       /// </summary>
       /// <param name="sender"></param>
       /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (isDirty)
            {
                // if we change something in settings window, then deactivated it - without notifying our app - we need to reload settings from disk we can't change it using 
                // old settings, because other instance might have changed those settings and it will effect
                SettingsManager.Instance.Reload();
                isDirty = false;
            }
            e.Cancel = true;

            this.Visibility = Visibility.Hidden;
        
        }

        /// <summary>
        /// Also called directly by Resettings_Clicked with a null event argument, which it never
        /// reads. The repeated style change is harmless because ORing the same bit again changes
        /// nothing.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If we hide this window because of the user hitting escape key
            // then focus will go back to the current window - which is the main WRITEit window - even though we haven't removed our style
            // in FocusOnPrevious window
            // this can bring up context sensitive help on WRITEit window which doesn't make a lot of sense !!!!!
            // adding WS_EX_NOACTIVATE style to this window so that when a window is to become the foreground window, the system calls the SetForgroundWindow with the HWND of
            // a different window (in this case our WRITEit settings window)
            UnFocusCurrentWindow();

            try
            {
                // How to: grab settings, fallback to default settings if no settings found
                bool? autoConvertSetting = SettingsManager.Instance.Get<bool?>(SettingsKey.AUTO_CONVERT, SettingsLocation.PERSISTED_USER);
                // Each option below follows the same pattern: a nullable read from PERSISTED_USER,
                // where null means the user never saved a value, then a read from DEFAULT as the
                // fallback.
                if (autoConvertSetting != null)
                {
                    HandwritingAutoConverts.IsChecked = autoConvertSetting;
                }
                else
                {
                    // default setting
                    HandwritingAutoConverts.IsChecked = SettingsManager.Instance.Get<bool>(SettingsKey.AUTO_CONVERT, SettingsLocation.DEFAULT);
                }

                bool? autoConvertBarSetting = SettingsManager.Instance.Get<bool?>(SettingsKey.SHOW_INKTRANSLATOR_FLOATER, SettingsLocation.PERSISTED_USER);
                if (autoConvertBarSetting != null)
                {
                    ShowInkTranslatorWindow.IsChecked = autoConvertBarSetting;
                }
                else
                {
                    // default setting
                    ShowInkTranslatorWindow.IsChecked = SettingsManager.Instance.Get<bool>(SettingsKey.SHOW_INKTRANSLATOR_FLOATER, SettingsLocation.DEFAULT);
                }

                //Get the rest of the values within settings.
                int? autoConvertBufferSetting = SettingsManager.Instance.Get<int?>(SettingsKey.AUTO_CONVERT_BUFFER_SIZE, SettingsLocation.PERSISTED_USER);
                if (autoConvertBufferSetting != null)
                {
                    PreviewWords.Value = autoConvertBufferSetting.Value;
                }
                else
                {
                    // default setting
                    PreviewWords.Value = SettingsManager.Instance.Get<int>(SettingsKey.AUTO_CONVERT_BUFFER_SIZE, SettingsLocation.DEFAULT);
                }

                bool? enableInkGesturesSetting = SettingsManager.Instance.Get<bool?>(SettingsKey.ENABLE_INK_GESTURES, SettingsLocation.PERSISTED_USER);
                if (enableInkGesturesSetting != null)
                {
                    EnableInkGestures.IsChecked = enableInkGesturesSetting;
                }
                else
                {
                    EnableInkGestures.IsChecked = SettingsManager.Instance.Get<bool>(SettingsKey.ENABLE_INK_GESTURES, SettingsLocation.DEFAULT);
                }

                bool? convertImagesToTextSetting = SettingsManager.Instance.Get<bool?>(SettingsKey.CONVERT_IMAGES_TO_TEXT, SettingsLocation.PERSISTED_USER);
                if (convertImagesToTextSetting != null)
                {
                    AllowInsertOfInkAsImage.IsChecked = convertImagesToTextSetting;
                }
                else
                {
                    AllowInsertOfInkAsImage.IsChecked = SettingsManager.Instance.Get<bool>(SettingsKey.CONVERT_IMAGES_TO_TEXT, SettingsLocation.DEFAULT);
                }

                // The placement string is matched loosely: any value that contains "below" in any
                // letter case selects LeftHanded, and every other non-empty value selects
                // RightHanded. For example, "Below" becomes "below" and checks LeftHanded, and
                // "above" checks RightHanded.
                String floaterPlacement = SettingsManager.Instance.Get<string>(SettingsKey.OCR_FLOATER_LOCATION, SettingsLocation.PERSISTED_USER);
                if (!String.IsNullOrEmpty(floaterPlacement))
                {
                    if (floaterPlacement.ToLower().Contains(@"below"))
                    {
                        this.LeftHanded.IsChecked = true;
                    }
                    else
                    {
                        this.RightHanded.IsChecked = true;
                    }
                }
                else // Grab default setting no matter what
                {
                    floaterPlacement = SettingsManager.Instance.Get<string>(SettingsKey.OCR_FLOATER_LOCATION, SettingsLocation.DEFAULT);
                    // The default value is used without a null check here, unlike the user value
                    // above.
                    if (floaterPlacement.ToLower().Contains(@"below"))
                    {
                        this.LeftHanded.IsChecked = true;
                    }
                    else
                    {
                        this.RightHanded.IsChecked = true;
                    }
                }
                


                // This flag and the two below are read only from DEFAULT, never from the user's
                // saved settings. They count as on only when the string is "true" in any letter
                // case.
                String getSettingsValue = SettingsManager.Instance.Get<String>(SettingsKey.SHOW_PROPS, SettingsLocation.DEFAULT);
                if (!String.IsNullOrEmpty(getSettingsValue) && getSettingsValue.ToLower() == "true")
                {
                    this.InputMethod.Visibility = Visibility.Visible;
                }
                else
                {
                    this.InputMethod.Visibility = Visibility.Collapsed;
                }

                // Show AutoConvert Timeout by VIA bit with debug "AutoConvertTimeoutBtnEnabled" registry
                getSettingsValue = SettingsManager.Instance.Get<String>(SettingsKey.ENABLE_AUTOCONVERT_TIMEDELAY, SettingsLocation.DEFAULT);
                if (!String.IsNullOrEmpty(getSettingsValue) && getSettingsValue.ToLower() == "true")
                {
                    this.AutoConvertTimeDelayPanel.Visibility = Visibility.Visible;
                    // The delay slider is usable only while auto-convert is checked.
                    // RefreshAutoConvertTimeDelay then loads the delay table for the current mode
                    // and sets the panel visibility again.
                    this.AutoConvertTimeDelay.IsEnabled = this.HandwritingAutoConverts.IsChecked.Value;

                    RefreshAutoConvertTimeDelay(WASettings.getInstance().TouchMode);
                }
                else
                {
                    this.AutoConvertTimeDelayPanel.Visibility = Visibility.Collapsed;
                }

                // Applied on every load, so after a reset the style follows the newly chosen mode.
                ChangeWindowStyleForInputMode(WASettings.getInstance().TouchMode);

                if (WASettings.getInstance().TouchMode == Core.TouchMode.Finger_Enabled)
                {
                    if (FingerModeSwitcher != null)
                        FingerModeSwitcher.IsChecked = true;

                    getSettingsValue = SettingsManager.Instance.Get<String>(SettingsKey.ENABLE_CUSTOM_TAP, SettingsLocation.DEFAULT);
                    if (!String.IsNullOrEmpty(getSettingsValue) && getSettingsValue.ToLower() == "true")
                    {
                        mLaunchTapSettingsButton = new Button();
                        mLaunchTapSettingsButton.Content = "Tap Detector Settings";
                        mLaunchTapSettingsButton.MinHeight = Convert.ToDouble(Resources["CommonButtonMinHeight"]);
                        // Each click opens a new TapSettingsWindow; earlier ones are not reused.
                        mLaunchTapSettingsButton.Click += ((sender2, e2) =>
                        {
                            TapSettingsWindow wndTapSetting = new TapSettingsWindow();
                            wndTapSetting.Show();
                            wndTapSetting.Activate();
                        });
                        MainPanel.Children.Add(mLaunchTapSettingsButton);
                    } 
                }
                else
                {
                    if (FingerModeSwitcher != null)
                        FingerModeSwitcher.IsChecked = false;
                }

                // Reached only when every step above succeeded; from here on, control changes are
                // saved.
                bLoading = false;
            }
            catch (Exception exe)
            {
                DesktopLogger.WriteLine("Error occurred loading Settings manager.", DesktopLogger.DEBUG_LEVEL.SEVERE, exe);
            }

        }

        /// <summary>
        /// Losing keyboard focus hides the window without the dirty reload done by OnDeactivated
        /// and Window_Closing.
        /// </summary>
        private void Window_LostFocus(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }


        /// <summary>
        /// Keeps the rule that auto-convert and the ink translator bubble cannot both be off.
        /// Turning auto-convert off while the bubble is already off checks the box again and
        /// returns before anything is saved or logged.
        /// </summary>
        private void HandwritingAutoConverts_IsCheckedChanged(object sender, EventArgs e)
        {
            if (!bLoading)
            {
                // The delay panel is updated before the rule below may revert the box, so it
                // reflects the state the user clicked.
                this.CollapseAutoConvertDelayTimeControlIfAutoConvertIsOff();
                if (HandwritingAutoConverts.IsChecked != null)
                {
                    if (HandwritingAutoConverts.IsChecked == false)
                    {
                        if (ShowInkTranslatorWindow != null)
                        {
                            if (ShowInkTranslatorWindow.IsChecked == false)
                            {
                                // settings bubble is hidden, so user is fixing back to Inkless mode
                                // make sure we cannot set inkless + nobubble
                                HandwritingAutoConverts.IsChecked = true;
                                return;
                            }
                        }
                    }
                }
                SettingsManager.Instance.Set<bool>(SettingsKey.AUTO_CONVERT, HandwritingAutoConverts.IsChecked.Value, SettingsLocation.PERSISTED_USER);

                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    var enableValue = Metrics.GetEnableValueFromBool(HandwritingAutoConverts.IsChecked.Value);
                    var currentModeOfDevice = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogSettingChange_AutoConvertIsEnabled(enableValue, currentModeOfDevice);
                }
                isDirty = true;
            }
        }

        /// <summary>
        /// Shows and enables the delay slider only while auto-convert is checked, and collapses it
        /// otherwise. A null IsChecked leaves the panel unchanged.
        /// </summary>
        private void CollapseAutoConvertDelayTimeControlIfAutoConvertIsOff()
        {
            if (this.HandwritingAutoConverts.IsChecked != null)
            {
                this.AutoConvertTimeDelay.IsEnabled = this.HandwritingAutoConverts.IsChecked.Value;
                this.AutoConvertTimeDelayPanel.Visibility = (this.HandwritingAutoConverts.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Mirror of the auto-convert rule: hiding the bubble while auto-convert is off re-checks
        /// the bubble box and returns without saving.
        /// </summary>
        private void ShowInkTranslatorWindow_IsCheckedChanged(object sender, EventArgs e)
        {
            if (!bLoading)
            {
                if (ShowInkTranslatorWindow.IsChecked != null)
                {
                    if (ShowInkTranslatorWindow.IsChecked == false)
                    {
                        if (HandwritingAutoConverts != null)
                        {
                            if (HandwritingAutoConverts.IsChecked == false)
                            {
                                // auto convert bubble is off, so user is possibly fixing first to inkTrans. exe
                                ShowInkTranslatorWindow.IsChecked = true;
                                return; // don't save, user cannot get out of inkless + nobubble  
                            }
                        }
                    }
                }

                SettingsManager.Instance.Set<bool>(SettingsKey.SHOW_INKTRANSLATOR_FLOATER, ShowInkTranslatorWindow.IsChecked.Value, SettingsLocation.PERSISTED_USER);

                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    var enableValue = Metrics.GetEnableValueFromBool(ShowInkTranslatorWindow.IsChecked.Value);
                    var currentModeOfDevice = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogSettingChange_ShowBubbleIsEnabled(enableValue, currentModeOfDevice);
                }

                isDirty = true;
            }
        }

        /// <summary>
        /// The slider's double value is cast to int, which drops any fractional part, and that int
        /// is stored as the buffer size. For example, 3.7 is saved as 3.
        /// </summary>
        private void PreviewWords_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!bLoading)
            {
                SettingsManager.Instance.Set<int>(SettingsKey.AUTO_CONVERT_BUFFER_SIZE, (int)PreviewWords.Value, SettingsLocation.PERSISTED_USER);

                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    var currentModeOfDevice = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogSettingChange_AutoConvertBufferSize((int)PreviewWords.Value, currentModeOfDevice);
                }

                isDirty = true;
            }
        }

        /// <summary>
        /// This box is stored under CONVERT_IMAGES_TO_TEXT. Unlike the other handlers, the enable
        /// value is computed even when metrics are off, but it is logged only when they are on.
        /// </summary>
        private void AllowInsertOfInkAsImage_IsCheckedChanged(object sender, EventArgs e)
        {
            if (!bLoading)
            {
                SettingsManager.Instance.Set<bool>(SettingsKey.CONVERT_IMAGES_TO_TEXT, AllowInsertOfInkAsImage.IsChecked.Value, SettingsLocation.PERSISTED_USER);

                var enableValue = Metrics.GetEnableValueFromBool(AllowInsertOfInkAsImage.IsChecked.Value);
                com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics.DeviceMode currentModeOfDevice;
                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    currentModeOfDevice = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogSettingChange_ImageRenderingIsEnabled(enableValue, currentModeOfDevice);
                }

                isDirty = true;
            }
        }

        /// <summary>
        /// Stores "above" when RightHanded is checked and "below" otherwise, which matches the
        /// substring test Window_Loaded uses when reading the value back.
        /// </summary>
        private void RightHanded_Checked(object sender, RoutedEventArgs e)
        {
            if (!bLoading)
            {
                SettingsManager.Instance.Set<String>(SettingsKey.OCR_FLOATER_LOCATION, RightHanded.IsChecked.Value ? @"above" : @"below", SettingsLocation.PERSISTED_USER);

                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    var currentModeOfDevice = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogSettingChange_Handedness(RightHanded.IsChecked.Value, currentModeOfDevice);
                }
                isDirty = true;
            }
        }

        /// <summary>
        /// Writes the same value as RightHanded_Checked by reading RightHanded's state. With the
        /// two radio buttons exclusive, a checked LeftHanded saves "below".
        /// </summary>
        private void LeftHanded_Checked(object sender, RoutedEventArgs e)
        {
            if (!bLoading)
            {
                SettingsManager.Instance.Set<String>(SettingsKey.OCR_FLOATER_LOCATION, RightHanded.IsChecked.Value ? @"above" : @"below", SettingsLocation.PERSISTED_USER);

                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    var currentModeOfDevice = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogSettingChange_Handedness(RightHanded.IsChecked.Value, currentModeOfDevice);
                }
                isDirty = true;
            }
        }

        /// <summary>
        /// A null IsChecked is treated as pen mode. After the mode is stored, the main window
        /// style, this window's style and the delay slider table are all switched to it, in that
        /// order.
        /// </summary>
        private void FingerInput_Checked(object sender, RoutedEventArgs e)
        {
            if (bLoading)
                return;

            if (InitWASettings.SystemContainsPointer(true))
            {
                TouchMode mode = TouchMode.PenOnly;
                if (FingerModeSwitcher.IsChecked != null)
                    if (FingerModeSwitcher.IsChecked.Value == true)
                        mode = TouchMode.Finger_Enabled;

                WASettings.getInstance().TouchMode = mode;
                isDirty = true;

                MainWindow.ChangeStyleForInputMode(mode);
                ChangeWindowStyleForInputMode(mode);
                RefreshAutoConvertTimeDelay(mode);
            }
            else if (FingerModeSwitcher != null && FingerModeSwitcher.IsEnabled)
            {
                FingerModeSwitcher.IsChecked = true;
                FingerModeSwitcher.IsEnabled = false;
            }
        }

        private void Resettings_Clicked(object sender, RoutedEventArgs e)
        {
            if (!bLoading)
            {
                bool resetSettings = ResetMessageBoxResult();
                if (resetSettings)
                {
                    bool hasPointer = InitWASettings.SystemContainsPointer(true);
                    // The pointer check decides the reset mode: systems with a pointer go back to
                    // PenOnly, and touch-only systems go back to Finger_Enabled.
                    SettingsManager.Instance.ResetToDefault(hasPointer);

                    OnSettingsChanged();

                    TouchMode mode = hasPointer ? TouchMode.PenOnly : TouchMode.Finger_Enabled;
                    WASettings.getInstance().TouchMode = mode;
                    // This window's controls, style and delay slider are reloaded here, with the
                    // change handlers held off while loading.
                    MainWindow.ChangeStyleForInputMode(mode);
                    // Removing the tap button first keeps the reload from adding a second copy to
                    // MainPanel.
                    if (mLaunchTapSettingsButton != null)
                        MainPanel.Children.Remove(mLaunchTapSettingsButton);
                    // Raising bLoading again keeps the control updates made by Window_Loaded from
                    // being written back as user changes.
                    bLoading = true;
                    Window_Loaded(this, null);

                }                
            }
        }

        /// <summary>
        /// No is the default button, and only an explicit Yes returns true, so any other result
        /// keeps the current settings.
        /// </summary>
        private bool ResetMessageBoxResult()
        {
            MessageBoxResult resetMsgBoxResult = MessageBoxResult.No;
            String resetMessage = Resource.ResetDefaultSettingsMessage;
            String resetMsgBoxCaption = Resource.ResetDefaultSettingsCaption;

            resetMsgBoxResult = MessageBox.Show(resetMessage, resetMsgBoxCaption,
                                          MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No, MessageBoxOptions.None);

            if (MessageBoxResult.Yes == resetMsgBoxResult)
            {
                return true;
            }

            return false;
        }

        private void EnableInkGestures_IsCheckedChanged(object sender, EventArgs e)
        {
            if (!bLoading)
            {
                SettingsManager.Instance.Set<bool>(SettingsKey.ENABLE_INK_GESTURES, EnableInkGestures.IsChecked.Value, SettingsLocation.PERSISTED_USER);

                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    var currentModeOfDevice = Metrics.GetCurrentDeviceMode();
                    var enableValue = Metrics.GetEnableValueFromBool(EnableInkGestures.IsChecked.Value);
                    WRITEitMetricsManager.Instance.LogSettingChange_InkGesturesIsEnabled(enableValue, currentModeOfDevice);
                }
                isDirty = true;
            }
        }

        /// <summary>
        /// Docking to the bottom or right work-area edge is kept on resize. Example: work area
        /// bottom 1040, Top 640 and old height 400 give an old bottom of 1040, so the window counts
        /// as docked. If the new height is 500, Top becomes 540 and the bottom edge stays at 1040.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo info)
        {
            // Give precedence to the bottom right corner rather than the top left corner.
            // For that, enable the concept that the settingWindow is docket to the main window's edge 
            // Tolerance set to 1 pixel.
            if (Math.Abs(this.Top + info.PreviousSize.Height - SystemParameters.WorkArea.Bottom) < 1.0)
            {
                this.Top = SystemParameters.WorkArea.Bottom - info.NewSize.Height;
            }
            if (Math.Abs(this.Left + info.PreviousSize.Width - SystemParameters.WorkArea.Right) < 1.0)
            {
                this.Left = SystemParameters.WorkArea.Right - info.NewSize.Width;
            }
            base.OnRenderSizeChanged(info);
            // Now make sure we are still within the work area after the resize
            var newBottom = this.Top + info.NewSize.Height;
            if (newBottom > SystemParameters.WorkArea.Bottom)
            {
                this.Top = SystemParameters.WorkArea.Bottom - info.NewSize.Height;
            }
            // Now make sure we are still within the work area after the resize
            var newRight = this.Left + info.NewSize.Width;
            if (newRight > SystemParameters.WorkArea.Right)
            {
                this.Left = SystemParameters.WorkArea.Right - info.NewSize.Width;
            }
        }

        /// <summary>
        /// Hides Window.Show, so this runs only through a SettingsWindow-typed reference.
        /// ShowActivated is turned on so the window can take focus despite the WS_EX_NOACTIVATE
        /// style added when it loads.
        /// </summary>
        new public void Show()
        {
            _settingsWindowShow = true;

            //base.Show() needs to explicitly set ShowActivated = true so settingWindow can get focus
            //Since setting the windows to never be activated
            base.ShowActivated = true;
            base.Activate();
            base.Show();
            
            this.CollapseAutoConvertDelayTimeControlIfAutoConvertIsOff();
        }

        /// <summary>
        /// The window handle exists only from this point on, so the hook is attached here. Any
        /// failure is logged instead of stopping the window from opening.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            try
            {
                base.OnSourceInitialized(e);
                IntPtr windowHandle = new WindowInteropHelper(this).Handle;
                HwndSource source = HwndSource.FromHwnd(windowHandle);
                source.AddHook(new HwndSourceHook(WndProc));
            }
            catch (Exception ret)
            {
                DesktopLogger.WriteLine("SettingsWindow.OnSourceInitialized: Exception", ret);
            }
        }

        /// <summary>
        /// Raised from WndProc with the PointerPoint for the pointer named in the message.
        /// </summary>
        public delegate void PointerPointEventDelegate(PointerPoint p);
        public event PointerPointEventDelegate PointerActivate;
        public event PointerPointEventDelegate PointerEnter;
        public event PointerPointEventDelegate PointerLeave; 

        /// <summary>
        /// The handled flag always stays false and zero is returned, so WPF still processes every
        /// message, including the pointer ones that are forwarded here.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            handled = false;
            try
            {
                if (msg == (int)Native.WM_POINTERACTIVATE ||
                    msg == (int)Native.WM_POINTERENTER ||
                    msg == (int)Native.WM_POINTERLEAVE)
                {
                
                    // The pointer id is taken from wParam with the GET_POINTERID_WPARAM helper,
                    // then resolved to its current PointerPoint through the Windows.UI.Input API.
                    uint pointerId = (uint)Native.GET_POINTERID_WPARAM(wParam.ToInt32());

                    PointerPoint pp = PointerPoint.GetCurrentPoint(pointerId);

                    // The handler is copied into a local before the null check and the call.
                    PointerPointEventDelegate ppDel = null;

                    switch (msg)
                    {
                        case (int)Native.WM_POINTERACTIVATE: ppDel = PointerActivate; break;
                        case (int)Native.WM_POINTERENTER: ppDel = PointerEnter; break;
                        case (int)Native.WM_POINTERLEAVE: ppDel = PointerLeave; break;
                    }
                    if (ppDel != null)
                        ppDel(pp);
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("SettingsWindow.WndProc: Exception", ex);
                handled = false;
            }
            return IntPtr.Zero;
        }

        private void TutorialClick(object sender, RoutedEventArgs e)
        {
            if (TutorialLanuch != null)
                TutorialLanuch.Invoke();
        }

        /// <summary>
        /// The base directory ends in a separator, so GetDirectoryName returns that same folder
        /// without the trailing separator. For example, C:\App\ becomes C:\App. Quote characters
        /// are stripped first.
        /// </summary>
        private void ViewHelpResourceClick(object sender, RoutedEventArgs e)
        {
            // The program's folder.
            String sPath = AppDomain.CurrentDomain.BaseDirectory;
            sPath = sPath.Replace("\"", "");

            if (!String.IsNullOrEmpty(sPath))
            {
                String exeDir = System.IO.Path.GetDirectoryName(sPath);


                String gestureSheetFileName = Resource.GestureSheetFileName;
                // The help sheet is opened through the shell with its default associated program.
                // Nothing happens, and nothing is logged, when the file is not there.
                var fileToOpen = exeDir + @"/Resources/Files/" + gestureSheetFileName;
                if (System.IO.File.Exists(fileToOpen))
                {
                    if (WRITEitMetricsManager.Instance.IsEnabled)
                    {
                        var currentModeOfDevice = Metrics.GetCurrentDeviceMode();
                        WRITEitMetricsManager.Instance.LogObjectClick(Metrics.ObjectName.GestureCheatSheet.ToString(), currentModeOfDevice);
                    }
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fileToOpen) { UseShellExecute = true });
                }
            }
        }

        /// <summary>
        /// The FAQ address from the resources is shell-executed, so the system's default handler
        /// opens it. The using block disposes only the Process object, not the program it started.
        /// </summary>
        private void FAQClick(object sender, RoutedEventArgs e)
        {
            string url = Resource.FAQURL;
            System.Diagnostics.ProcessStartInfo processStartInfo = new System.Diagnostics.ProcessStartInfo();
            processStartInfo.FileName = url;
            processStartInfo.UseShellExecute = true;
            processStartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Maximized;

            using (System.Diagnostics.Process process = new System.Diagnostics.Process())
            {
                process.StartInfo = processStartInfo;
                process.Start();
            }
        }

        /// <summary>
        /// Swaps the Source of any merged dictionary that holds the pen or finger style over to the
        /// requested mode. A dictionary already in the right mode is left alone. When neither style
        /// is present, one for the mode is added.
        /// </summary>
        private void ChangeWindowStyleForInputMode(TouchMode mode)
        {
            bool styleFound = false;
            //change the style based on whether we are in touch mode or pen mode
            System.Collections.ObjectModel.Collection<ResourceDictionary> dCol = this.Resources.MergedDictionaries;
            foreach (ResourceDictionary d in dCol)
            {
                if (d.Source.Equals(MainWindow.uriPenModeStyle) || d.Source.Equals(MainWindow.uriFingerModeStyle))
                {
                    styleFound = true;
                    if (d.Source.Equals(MainWindow.uriFingerModeStyle) && mode == TouchMode.PenOnly)
                    {
                        d.Source = MainWindow.uriPenModeStyle;
                    }
                    else if (d.Source.Equals(MainWindow.uriPenModeStyle) && (TouchMode.Finger_Enabled == mode))
                    {
                        d.Source = MainWindow.uriFingerModeStyle;
                    }

                }
            }

            if (!styleFound)
            {
                dCol.Add(new ResourceDictionary() { Source = mode == TouchMode.PenOnly ? MainWindow.uriPenModeStyle : MainWindow.uriFingerModeStyle });
            }            
        }

        /// <summary>
        /// The slider position is an index into AutoConvertTimeDelayValues, and GetValue maps it to
        /// the stored delay. A negative position is ignored, which is how the -1 set by
        /// RefreshAutoConvertTimeDelay passes through without saving.
        /// </summary>
        private void AutoConvertTimeDelay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if ( !bLoading )
            {
                Slider slider = sender as Slider;
                int nLevel = (int)slider.Value;

                if (nLevel < 0)
                    return;

                int value = AutoConvertTimeDelayValues.Instance.GetValue(nLevel);

                // Pen and finger modes keep separate delay settings, chosen by the current
                // TouchMode rather than by the mode the slider was built for.
                if (WASettings.getInstance().TouchMode == Core.TouchMode.PenOnly)
                {
                    SettingsManager.Instance.Set<int>(SettingsKey.AUTO_CONVERT_TIMEDELAY, value, SettingsLocation.PERSISTED_USER);
                }
                else
                {
                    SettingsManager.Instance.Set<int>(SettingsKey.AUTO_CONVERT_TIMEDELAY_FINGER, value, SettingsLocation.PERSISTED_USER);
                }

                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    var currentModeOfDevice = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogSettingChange_TimeDelay(value, currentModeOfDevice);
                }
                isDirty = true;
            }
        }

        /// <summary>
        /// Rebuilds the delay table for the mode, then reads the saved delay from any settings
        /// location. If none is found, it falls back to 1400 in pen mode or 3000 in finger mode.
        /// </summary>
        private void RefreshAutoConvertTimeDelay(TouchMode mode)
        {
            AutoConvertTimeDelayValues.Instance.Refresh(mode);

            // Now GetValue
            int value = 0;

            if (mode == TouchMode.PenOnly)
            {
                if (!SettingsManager.Instance.TryGet<int>(SettingsKey.AUTO_CONVERT_TIMEDELAY, out value, SettingsLocation.Any))
                    value = 1400;
            }
            else
            {
                if (!SettingsManager.Instance.TryGet<int>(SettingsKey.AUTO_CONVERT_TIMEDELAY_FINGER, out value, SettingsLocation.Any))
                    value = 3000;
            }

            // An empty table hides the delay panel. Otherwise the slider range becomes 0 through
            // Count - 1, one step for each table entry.
            if (AutoConvertTimeDelayValues.Instance.Count == 0)
            {
                this.AutoConvertTimeDelayPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.AutoConvertTimeDelayPanel.Visibility = Visibility.Visible;
                AutoConvertTimeDelay.Maximum = AutoConvertTimeDelayValues.Instance.Count - 1;

                var level = AutoConvertTimeDelayValues.Instance.GetLevel(value);
                // An unknown delay puts the slider at level 0. Setting -1 first makes the
                // following assignment of the level a new value even when the slider already sits
                // there. When bLoading is false, that assignment reaches
                // AutoConvertTimeDelay_ValueChanged, which saves the delay for that level.
                if (level < 0)
                {
                    level = 0;
                    AutoConvertTimeDelay.Value = -1;
                }
                else if (level == AutoConvertTimeDelay.Value)
                    AutoConvertTimeDelay.Value = -1;
                AutoConvertTimeDelay.Value = level;
            }

            // Runs last so the auto-convert checkbox, not the table size, has the final say on
            // whether the delay panel shows.
            this.CollapseAutoConvertDelayTimeControlIfAutoConvertIsOff();
        }
    }
}
