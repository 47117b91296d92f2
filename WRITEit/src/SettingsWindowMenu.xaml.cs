/*
 * Backs a settings window whose visible controls mirror stored settings: Window_Loaded copies
 * values from SettingsManager (a user-level value wins over the machine-level one) into the
 * toggles, and each change handler writes its control's value back. The shared bLoading flag keeps
 * handlers from storing while code fills the controls, and isDirty makes deactivation or closing
 * call SettingsManager.Reload. The window is hidden rather than closed, and wasHiddenTimer briefly
 * blocks ShowSettings right after HideSettings. The language combo box either restarts the
 * application with EXITCODE_RESTART or starts a language-pack download whose completion events
 * drive the restart. A window hook forwards pointer messages as PointerPoint events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using com.evritra.utilities;
using com.evritra.utilities.Update;
using com.evritra.utilities.writeit.metrics;
using static com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using utility = com.evritra.utilities;
using MessageBox = System.Windows.MessageBox;
using Windows.UI.Input;
using RecoEngine = com.evritra.rallazo.pil.model.RecoEngine;

namespace com.evritra.writeanywhere.app
{

    /// <summary>
    /// Interaction logic for SettingsWindowMenu.xaml
    /// </summary>
    public partial class SettingsWindowMenu : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Passed to Application.Shutdown after an installed language is chosen or a language
        /// update has run, so the process exits with this code.
        /// </summary>
        public const int EXITCODE_RESTART = 253;
        /// <summary>
        /// Window message identifiers that WndProc compares against to pick which of the three
        /// pointer events to raise.
        /// </summary>
        private const int WM_POINTERENTER = 0x0249;
        private const int WM_POINTERLEAVE = 0x024A;
        private const int WM_POINTERACTIVATE = 0x024B;
        /// <summary>
        /// Set by handlers that store a setting. When true, OnDeactivated and Window_Closing call
        /// SettingsManager.Instance.Reload and clear it. The auto-save, metrics and update-check
        /// handlers do not set it.
        /// </summary>
        private bool isDirty = false;
        /// <summary>
        /// Created in Window_Loaded only in touch mode and only when the machine-level tap-settings
        /// flag reads "true".
        /// </summary>
        private Button mLaunchTapSettingsButton;
        /// <summary>
        /// The language the combo box should show. Several paths assign it back to
        /// AvailableLanguages.SelectedItem to undo a selection the user declined or a download that
        /// failed. InitLanguageSettings writes this field directly, so no PropertyChanged is raised
        /// there.
        /// </summary>
        SupportedLanguage _currentSupportedLanguage;
        //Temporary fix for touch input causing Settings close event.
        DispatcherTimer wasHiddenTimer = null;
        /// <summary>
        /// Backing field for CurrentSaveLocation, whose setter also copies the value into the
        /// SaveDirectory text box.
        /// </summary>
        private string _currentSaveLocation;
        private bool _isSavingFileLocation = false;
        /// <summary>
        /// Only ShowSettings and the public setter change it. HideSettings does not reset it.
        /// </summary>
        private bool _settingsWindowShow = false;
        /// <summary>
        /// Raised by SaveLocation_Click with the button's own sender and arguments. The subscriber
        /// is expected to pick and apply the folder.
        /// </summary>
        public event EventHandler<RoutedEventArgs> SaveLocationClicked;
        /// <summary>
        /// Raised at the end of a confirmed reset to defaults, after the settings and the save path
        /// have been rewritten.
        /// </summary>
        public event EventHandler<RoutedEventArgs> RestoredDefaultSettings;

        /// <summary>
        /// One ToolTip shared by all elements that use the toolTip_MouseDown and toolTip_MouseLeave
        /// handlers. It shows the clicked element's ToolTip content.
        /// </summary>
        private ToolTip toolTip = null;

        //Language update.
        private bool langEventsRegistered = false;
        /// <summary>
        /// Progress window for a language download. It is created lazily on the UI thread by
        /// StartInstallation, updated by the progress handler, and closed and set to null when the
        /// download completes.
        /// </summary>
        AutoUpgradeViewer langUpdateViewer = null;
        /// <summary>
        /// Signature of the three pointer events raised from WndProc with the PointerPoint for the
        /// message's pointer id.
        /// </summary>
        public delegate void PointerPointEventDelegate(PointerPoint p);
        /// <summary>
        /// Parameterless callback type used by the settable hooks below. Each property holds
        /// whatever single delegate the owner assigns.
        /// </summary>
        public delegate void SettingsEvent();
        public event PointerPointEventDelegate PointerActivate;
        public event PointerPointEventDelegate PointerEnter;
        public event PointerPointEventDelegate PointerLeave;

        /// <summary>
        /// Raised through OnPropertyChanged, which in this class is only called for
        /// CurrentSupportedLanguage.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The panel SetContentFrame last made visible. AutoConvertTimeDelay_ValueChanged stores a
        /// delay only while this is HANDWRITING, so slider moves made while another panel is
        /// showing are not saved.
        /// </summary>
        private CONTENT_MODE _currentContentMode;
        private bool _showOnHiddenTimerEnd = false;

        /// <summary>
        /// The setter writes straight into the SaveDirectory text box, so it must run on the UI
        /// thread after InitializeComponent.
        /// </summary>
        public string CurrentSaveLocation
        {
            get
            {
                return _currentSaveLocation;
            }
            set
            {
                _currentSaveLocation = value;
                SaveDirectory.Text = _currentSaveLocation;
            }
        }

        /// <summary>
        /// Selects which of the three content panels SetContentFrame shows.
        /// </summary>
        public enum CONTENT_MODE
        {
            GENERAL,
            HANDWRITING,
            CANVAS
        };
        /// <summary>
        /// Starts true, so change handlers that test it ignore everything until Window_Loaded
        /// finishes. The finally block there clears it even when loading throws.
        /// AutomaticUpdateCheck_IsCheckedChanged does not test it. MetricsEnabled_IsCheckedChanged
        /// runs its policy check before testing it.
        /// </summary>
        private bool bLoading = true;
        /// <summary>
        /// Resettings_Clicked calls this without a null check, so it has to be assigned before the
        /// user can confirm a reset.
        /// </summary>
        public SettingsEvent OnSettingsChanged
        {
            get;
            set;
        }
        /// <summary>
        /// Called from OnDeactivated after any pending reload, when it is assigned.
        /// </summary>
        public SettingsEvent Deactivated
        {
            get;
            set;
        }
        /// <summary>
        /// Called by TutorialClick when it is assigned.
        /// </summary>
        public SettingsEvent TutorialLanuch
        {
            get;
            set;
        }

        /// <summary>
        /// Timer interval in milliseconds. InitHiddenTimer reads it once, so changing it after
        /// construction does not affect the timer.
        /// </summary>
        private int wasHiddenTimeout = 200;
        public SettingsEvent OnSettingsLostFocus
        {
            get;
            set;
        }
        /// <summary>
        /// Called after the auto-convert toggle has been stored and isDirty set, when it is
        /// assigned.
        /// </summary>
        public SettingsEvent OnAutoConvertChange
        {
            get;
            set;
        }
        /// <summary>
        /// InitializeComponent must come first because CheckForTouchOnly and the later steps use
        /// named controls. DataContext is this window, so XAML bindings resolve against its
        /// properties such as SupportedLangaugeList and CurrentSupportedLanguage. The toolTip field
        /// starts null, so the ToolTip setup and the touch-only check run on every construction.
        /// The timer is built last and stays stopped until HideSettings starts it.
        /// </summary>
        public SettingsWindowMenu()
        {

            InitializeComponent();
            
            DataContext = this;
            if (toolTip == null)
            {
                toolTip = new ToolTip();
                toolTip.StaysOpen = false;
                toolTip.IsOpen = false;
                toolTip.BorderBrush = Brushes.LightGray;
                toolTip.Background = Brushes.White;

                CheckForTouchOnly();
            }

            InitLanguageSettings();
            InitHiddenTimer();
        }

        /// <summary>
        /// Filled once by InitLanguageSettings. The fallback at its end means it holds at least one
        /// entry after construction.
        /// </summary>
        public ObservableCollection<SupportedLanguage> SupportedLangaugeList
        {
            get;
            set;
        }

        /// <summary>
        /// The setter raises PropertyChanged so a bound combo box follows assignments made after
        /// construction.
        /// </summary>
        public SupportedLanguage CurrentSupportedLanguage
        {
            get
            {
                return this._currentSupportedLanguage;
            }

            set
            {
                this._currentSupportedLanguage = value;
                OnPropertyChanged("CurrentSupportedLanguage");
            }
        }

        /// <summary>
        /// Builds a stopped timer with a 200 ms interval from wasHiddenTimeout. It acts as a
        /// one-shot because wasHiddenTimer_Tick stops it.
        /// </summary>
        private void InitHiddenTimer()
        {
            wasHiddenTimer = new DispatcherTimer();
            wasHiddenTimer.Tag = null;
            wasHiddenTimer.Tick += new EventHandler(wasHiddenTimer_Tick);
            wasHiddenTimer.Interval = new TimeSpan(0, 0, 0, 0, wasHiddenTimeout);
        }

        /// <summary>
        /// Builds the language list from one of two sources, depending on the current recognition
        /// engine. The first source comes from LanguageUpdateManager and can include languages that
        /// are not installed. The second holds only installed cultures, all marked installed. Both
        /// branches select the entry matching CultureInfo.DefaultThreadCurrentCulture, so that
        /// culture needs to have been set before the window is built. Languages are kept with
        /// underscores, such as en_US.
        /// </summary>
        private void InitLanguageSettings()
        {
            this.SupportedLangaugeList = new ObservableCollection<SupportedLanguage>();

            if (LanguageManager.Instance.CurrentRecoEngine == RecoEngine.GardeTix)
            {
                if (LanguageUpdateManager.Instance.SupportedLanguageList != null && LanguageUpdateManager.Instance.SupportedLanguageList.Count > 0)
                {
                    foreach (LanguageUpdateDetail languageDetail in LanguageUpdateManager.Instance.SupportedLanguageList)
                    {
                        // Stored codes use an underscore, so it is turned into a hyphen for
                        // CultureInfo. A language that is not installed gets " - " and the
                        // localized download label after its display name, so the user can tell
                        // which choices start a download.
                        CultureInfo cultureInfo = new CultureInfo(languageDetail.Language.Replace("_", "-"));
                        string displayName = (languageDetail.IsInstalled) ? cultureInfo.DisplayName : (cultureInfo.DisplayName + " - " + utility.Resources.Strings.Resource.Download);

                        // IsInstalled is carried over so AvailableLanguages_SelectionChanged can
                        // choose between a restart prompt and a download prompt.
                        this.SupportedLangaugeList.Add(new SupportedLanguage() { Language = languageDetail.Language, DisplayName = displayName, IsInstalled = languageDetail.IsInstalled });
                    }

                    // Set the Combobox to the appropriate current language.
                    string currentLanguage = System.Globalization.CultureInfo.DefaultThreadCurrentCulture.Name.Replace("-", "_");

                    // Get the current supported language.
                    SupportedLanguage tempLanguage = this.SupportedLangaugeList.FirstOrDefault(s => s.Language == currentLanguage);

                    // If not supported language is found, default to english-united states.
                    if (tempLanguage == null)
                    {
                        // When neither the current culture nor en_US is in a non-empty list,
                        // tempLanguage stays null and so does the current language. The English
                        // fallback below runs only when the list is empty.
                        tempLanguage = this.SupportedLangaugeList.FirstOrDefault(s => s.Language == "en_US");
                    }

                    // Assigns the field, not the property, so no PropertyChanged is raised during
                    // construction.
                    this._currentSupportedLanguage = tempLanguage;
                }
            }
            else
            {
                // Initialize WPF version
                List<CultureInfo> installedSupportedLangs = InitWASettings.GetSupportedLanguages();

                // Every entry from this source is added with IsInstalled true, so choosing one of
                // them leads to the restart prompt and never to a download.
                if (installedSupportedLangs != null && installedSupportedLangs.Count > 0)
                {
                    foreach (CultureInfo langInfo in installedSupportedLangs)
                    {
                        // Converted to the underscore form so it compares equal to the converted
                        // current-culture name and to stored language values.
                        string language = langInfo.Name.Replace("-", "_");
                        string displayName = langInfo.DisplayName;

                        this.SupportedLangaugeList.Add(new SupportedLanguage { Language = language, DisplayName = displayName, IsInstalled = true });
                    }

                    // Set the Combobox to the appropriate current language.
                    string currentLanguage = System.Globalization.CultureInfo.DefaultThreadCurrentCulture.Name.Replace("-", "_");
                    // Get the current supported language.
                    SupportedLanguage tempLanguage = this.SupportedLangaugeList.FirstOrDefault(s => s.Language == currentLanguage);

                    // If not supported language is found, default to english-united states.
                    if (tempLanguage == null)
                    {
                        // Same fallback as in the other branch: an en_US entry when present,
                        // otherwise null.
                        tempLanguage = this.SupportedLangaugeList.FirstOrDefault(s => s.Language == "en_US");
                    }

                    this._currentSupportedLanguage = tempLanguage;
                }
            }

            // If there are no languages or supported languages, add english by default.
            if (this.SupportedLangaugeList.Count == 0)
            {
                // Reached when a source returned nothing. The single English entry becomes both
                // the list and the selection.
                this._currentSupportedLanguage = GetDefaultSupportedLanguage();
                this.SupportedLangaugeList.Add(this._currentSupportedLanguage);
            }
        }
        /// <summary>
        /// Stopping the timer ends the short period after a hide during which ShowSettings refuses
        /// to reopen the window.
        /// </summary>
        void wasHiddenTimer_Tick(object sender, EventArgs e)
        {
            if (wasHiddenTimer != null)
            {
                wasHiddenTimer.Stop();
            }
        }
        /// <summary>
        /// When SystemContainsPointer(true) reports no pointer device, finger mode is forced on and
        /// the switch is disabled so it cannot be turned off. FingerInput_Checked repeats the same
        /// step when a change arrives on such a system.
        /// </summary>
        public void CheckForTouchOnly()
        {
            bool isPointerDeviceAvailable = InitWASettings.SystemContainsPointer(true);
            if (!isPointerDeviceAvailable && FingerModeSwitcher != null)
            {
                this.FingerModeSwitcher.IsChecked = true;
                this.FingerModeSwitcher.IsEnabled = false;
            }
        }


        /// <summary>
        /// Reports the flag ShowSettings sets. Hiding the window does not clear it.
        /// </summary>
        public bool IsSettingsWindowShown
        {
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
        /// The getter treats an indeterminate AboveInk state as false. The setter checks one of the
        /// two radio buttons, and outside loading that runs its Checked handler, which stores the
        /// placement.
        /// </summary>
        public bool OCRPreviewOnTop
        {
            get
            {
                bool? b = AboveInk.IsChecked;
                if (b != null)
                    return (bool)AboveInk.IsChecked;
                else return false;
            }
            set
            {
                if (value == true)
                    AboveInk.IsChecked = true;
                else BelowInk.IsChecked = true;
            }
        }


        /// <summary>
        /// Reads the window's extended style, ORs in WS_EX_NOACTIVATE and writes it back, so the
        /// other style bits are kept. This needs a window handle, which exists by the time
        /// Window_Loaded calls it.
        /// </summary>
        private void UnFocusCurrentWindow()
        {
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
            int exstyle = (int)Native.GetWindowLong(helper.Handle, Native.GWL_EXSTYLE);

            exstyle |= Native.WS_EX_NOACTIVATE;
            Native.SetWindowLong(helper.Handle, Native.GWL_EXSTYLE, exstyle);
        }
        /// <summary>
        /// A pending change makes deactivation call SettingsManager.Instance.Reload once, then
        /// clear the flag so the next deactivation does not reload again unless another change was
        /// made. The owner's Deactivated callback runs after the reload, and the base method runs
        /// last.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            if (this.isDirty)
            {
                SettingsManager.Instance.Reload();
                this.isDirty = false;
            }
            if (this.Deactivated != null)
                Deactivated();
            base.OnDeactivated(e);
        }

        private void Window_Activated(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Does the same reload as OnDeactivated, so a close request that comes while changes are
        /// pending also reloads before the window hides.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.isDirty)
            {
                SettingsManager.Instance.Reload();
                this.isDirty = false;
            }
            // The close is cancelled so that ShowSettings can show the same window again.
            e.Cancel = true;
            this.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Copies every stored setting into its control while bLoading is true, so the change
        /// handlers fired by these assignments store nothing. For most settings the user-level
        /// value is read first and the machine-level one is the fallback. Auto-save is read only at
        /// machine level. It then applies the input-mode style and places the window in the
        /// bottom-right corner of the work area. Any exception is logged, and the finally block
        /// still clears bLoading.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UnFocusCurrentWindow();
            try
            {
                this.bLoading = true;
                bool? b;

                //Auto Save
                // Kept at the machine level, where notes mode's exit prompt reads and stores its answer.
                if (!SettingsManager.Instance.TryGet<bool?>(SettingsKey.AutoSaveCanvas, out b, SettingsLocation.AppDataMachine))
                {
                    // No stored value means auto-save defaults to on.
                    b = true;
                }
                // A value that was found but is null is also treated as on.
                this.CanvasAutoSave.IsChecked = b.HasValue ? b.Value : true;

                //Auto Convert
                b = SettingsManager.Instance.Get<bool?>(SettingsKey.AutoConvert, SettingsLocation.AppDataUser);
                // A user-level choice overrides the machine-level default, which is read as a
                // plain bool.
                if (b.HasValue)
                {
                    this.HandwritingAutoConverts.IsChecked = b;
                }
                else
                {
                    this.HandwritingAutoConverts.IsChecked = SettingsManager.Instance.Get<bool>(SettingsKey.AutoConvert, SettingsLocation.AppDataMachine);
                }

                //Usage Metrics
                b = SettingsManager.Instance.Get<bool?>(SettingsKey.MetricsOn, SettingsLocation.AppDataUser);
                // Same user-over-machine rule as auto-convert.
                if (b.HasValue)
                {
                    this.MetricsEnabled.IsChecked = b;
                }
                else
                {
                    this.MetricsEnabled.IsChecked = SettingsManager.Instance.Get<bool>(SettingsKey.MetricsOn, SettingsLocation.AppDataMachine);
                }

                //Auto Update
                if (!SettingsManager.Instance.TryGet<bool?>(SettingsKey.AutoUpdateCheck, out b, SettingsLocation.AppDataUser))
                {
                    // No stored value means automatic update checks default to off.
                    b = false;
                }
                this.AutomaticUpdateCheck.IsChecked = b.HasValue ? b.Value : false;

                //Ink Placement
                string str = SettingsManager.Instance.Get<string>(SettingsKey.InkPlacement, SettingsLocation.AppDataUser);
                // The match is a case-insensitive substring test on "below". For example "Below"
                // selects BelowInk, while "above" or any other non-empty text selects AboveInk.
                if (!string.IsNullOrEmpty(str))
                {
                    if (str.ToLower().Contains("below"))
                        this.BelowInk.IsChecked = true;
                    else
                        this.AboveInk.IsChecked = true;
                }
                else
                {
                    // Used only when the user level has no placement. The same "below" test then
                    // applies to the machine-level text.
                    str = SettingsManager.Instance.Get<string>(SettingsKey.InkPlacement, SettingsLocation.AppDataMachine);
                    if (str.ToLower().Contains("below"))
                        this.BelowInk.IsChecked = true;
                    else
                        this.AboveInk.IsChecked = true;
                }

                // These internal switches count as on only when the stored text equals "true",
                // ignoring case. Any other value, or none, collapses the control.
                str = SettingsManager.Instance.Get<string>(SettingsKey.Internal_ShowInputMethod, SettingsLocation.AppDataMachine);
                if (!string.IsNullOrEmpty(str) && str.ToLower() == "true")
                {
                    this.InputMethod.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.InputMethod.Visibility = System.Windows.Visibility.Collapsed;
               }                

                str = SettingsManager.Instance.Get<string>(SettingsKey.Internal_ShowAutoConvertTimeDelayInSettings, SettingsLocation.AppDataMachine);
                if (!string.IsNullOrEmpty(str) && str.ToLower() == "true")
                {
                    this.AutoConvertTimeDelayPanel.Visibility = System.Windows.Visibility.Visible;
                    // The refresh can collapse the panel again, either when there are no delay
                    // levels or when auto-convert is off.
                    RefreshAutoConvertTimeDelay(WASettings.getInstance().TouchMode);
                }
                else
                {
                    this.AutoConvertTimeDelayPanel.Visibility = System.Windows.Visibility.Collapsed;
                }


                // Loads the pen or finger style dictionary before the input-mode controls are set.
                ChangeWindowStyleForInputMode(WASettings.getInstance().TouchMode);
                //Input Mode
                if (WASettings.getInstance().TouchMode == TouchMode.Touch)
                {
                    if (null != this.FingerModeSwitcher)
                        this.FingerModeSwitcher.IsChecked = true;

                    str = SettingsManager.Instance.Get<string>(SettingsKey.Internal_LaunchTapSettings, SettingsLocation.AppDataMachine);
                    if (!string.IsNullOrEmpty(str) && str.ToLower() == "true")
                    {
                        //Launch settings dialog shown only if Touch Input is enabled.
                        //*****Do NOT remove or change the string in the Button - UI Test application performing Tap customization on Automation dialogs worked on analyzing the WPF button.****
                        mLaunchTapSettingsButton = new System.Windows.Controls.Button();
                        
                        mLaunchTapSettingsButton.Content = "Tap Detector Settings";
                        mLaunchTapSettingsButton.MinHeight = Convert.ToDouble(this.Resources["CommonButtonMinHeight"]); ;
                        // Attach delegate to launch dialog.
                        mLaunchTapSettingsButton.Click += delegate(object sender2, RoutedEventArgs e2)
                        {                            
                            // Each click opens a separate TapSettingsWindow.
                            System.Windows.Window win = new TapSettingsWindow();
                            win.Show();
                            win.Activate();
                        };

                        this.MainPanel.Children.Add(mLaunchTapSettingsButton);
                    }
                }
                else
                {
                    if (null != this.FingerModeSwitcher)
                        this.FingerModeSwitcher.IsChecked = false;
                }

                // Pins the window to the bottom-right corner. For a 1920×1040 work area and a
                // 400×600 window, Left becomes 1520 and Top becomes 440.
                Rect workArea = System.Windows.SystemParameters.WorkArea;
                this.Left = workArea.Right - this.Width;
                this.Top = workArea.Bottom - this.Height;

                this.bLoading = false;
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Error occurred loading Settings manager.",

                    DesktopLogger.DEBUG_LEVEL.HANDWRITING_INPUT_TOOL,
                    ex);
            }
            finally
            {
                // Clearing the flag here means user changes are stored even when loading stopped
                // partway through.
                this.bLoading = false;
            }
        }

        private void Window_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Makes the delay panel visible when auto-convert is checked and collapses it when
        /// unchecked. An indeterminate state leaves the visibility alone.
        /// </summary>
        private void CollapseAutoConvertDelayTimeControlIfAutoConvertIsOff()
        {
            bool? b = this.HandwritingAutoConverts.IsChecked;
            if (b != null)
                this.AutoConvertTimeDelayPanel.Visibility = (bool)this.HandwritingAutoConverts.IsChecked ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Stores "below" while BelowInk is checked, marks the window dirty and, when usage metrics
        /// are on, logs a handedness change with the AboveInk state.
        /// </summary>
        private void BelowInk_Checked(object sender, RoutedEventArgs e)
        {
            if (!bLoading)
            {
                SettingsManager.Instance.Set(SettingsKey.InkPlacement, (bool)(this.BelowInk.IsChecked) ? "below" : "above", SettingsLocation.AppDataUser);
                Metrics.DeviceMode deviceMode;

                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    deviceMode = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogSettingChange_Handedness((bool)this.AboveInk.IsChecked, deviceMode);
                }

                isDirty = true;
            }
        }
        /// <summary>
        /// Mirror of BelowInk_Checked: stores "above" while AboveInk is checked, logs the AboveInk
        /// state and marks the window dirty.
        /// </summary>
        private void AboveInk_Checked(object sender, RoutedEventArgs e)
        {
            if (!bLoading)
            {
                SettingsManager.Instance.Set(SettingsKey.InkPlacement, (bool)(this.AboveInk.IsChecked) ? "above" : "below", SettingsLocation.AppDataUser);
                Metrics.DeviceMode deviceMode;

                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    deviceMode = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogSettingChange_Handedness((bool)this.AboveInk.IsChecked, deviceMode);
                }

                isDirty = true;
            }
        }
        /// <summary>
        /// Also called from ClickOn_FingerMode. With a pointer device, a checked switch selects
        /// Touch and an unchecked or indeterminate one selects PenOn. The choice is stored in
        /// WASettings, the main window and this window are restyled, and the delay slider is
        /// reloaded for the new mode. Without a pointer device, the switch is forced on and
        /// disabled, and TouchMode is left unchanged.
        /// </summary>
        private void FingerInput_Checked(object sender, RoutedEventArgs e)
        {
            if (!bLoading)
            {
                if (InitWASettings.SystemContainsPointer(true))
                {
                    TouchMode touchMode = TouchMode.PenOn;
                    if (this.FingerModeSwitcher.IsChecked != null)
                    {
                        if ((bool)this.FingerModeSwitcher.IsChecked)
                            touchMode = TouchMode.Touch;
                    }
                    WASettings.getInstance().TouchMode = touchMode;

                    isDirty = true;
                    MainWindow.ChangeStyleForInputMode(touchMode);
                    ChangeWindowStyleForInputMode(touchMode);
                    RefreshAutoConvertTimeDelay(touchMode);
                }
                else if (this.FingerModeSwitcher != null && this.FingerModeSwitcher.IsEnabled)
                {
                    this.FingerModeSwitcher.IsChecked = true;
                    this.FingerModeSwitcher.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Loads the delay table for the given mode and moves the slider to the level of the delay
        /// that is in effect. Slider positions are table indexes, so the slider's maximum is Count
        /// − 1. For example, a five-entry table gives levels 0 to 4, and GetLevel returns the index
        /// of the stored delay.
        /// </summary>
        public void RefreshAutoConvertTimeDelay(TouchMode mode)
        {
            // The table must be refreshed for this mode before Count and GetLevel are read below.
            AutoConvertTimeDelayValues.Instance.Refresh(mode);

            int initialValue = 0;
            // Pen and touch keep separate delays. The start level comes from the value the program
            // uses (the user's choice over the machine's), falling back to 1400 ms for pen and
            // 3000 ms for touch when that value is missing. The slider handler writes the user-level
            // key.
            if (mode == TouchMode.PenOn)
            {
                if (!SettingsManager.Instance.TryGet<int>(SettingsKey.AutoConvertTimeDelayPen, out initialValue, SettingsLocation.Any))
                {
                    initialValue = 1400;
                }
            }
            else
            {
                if (!SettingsManager.Instance.TryGet<int>(SettingsKey.AutoConvertTimeDelayTouch, out initialValue, SettingsLocation.Any))
                {
                    initialValue = 3000;
                }
            }

            // With an empty table the panel is collapsed and the slider is left as it was.
            if (AutoConvertTimeDelayValues.Instance.Count == 0)
            {
                this.AutoConvertTimeDelayPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.AutoConvertTimeDelayPanel.Visibility = System.Windows.Visibility.Visible;
                this.AutoConvertTimeDelay.Maximum = AutoConvertTimeDelayValues.Instance.Count - 1;
                int currentLevel = AutoConvertTimeDelayValues.Instance.GetLevel(initialValue);

                // A negative level means the stored delay is not in the table, so the slider is
                // placed on level 0.
                if (currentLevel < 0)
                {
                    // Invalid settings. invoke PropertyChanged delegate of Slider. (Input Value = Output Value).
                    currentLevel = 0;
                    // Writing −1 first makes the following assignment a real change, so
                    // ValueChanged fires. AutoConvertTimeDelay_ValueChanged returns early for
                    // negative levels, so the −1 itself is never stored.
                    this.AutoConvertTimeDelay.Value = -1;
                }
                else if (currentLevel == this.AutoConvertTimeDelay.Value)
                {
                    // Invalid settings. invoke PropertyChanged delegate of Slider. (Input Value = Output Value).
                    this.AutoConvertTimeDelay.Value = -1;
                }
                this.AutoConvertTimeDelay.Value = currentLevel;
            }

            // Runs last, so the auto-convert toggle has the final say over the panel's visibility.
            CollapseAutoConvertDelayTimeControlIfAutoConvertIsOff();
        }

        /// <summary>
        /// After the user confirms, resets the stored settings with the pointer-device flag, lets
        /// the owner react through OnSettingsChanged, sets TouchMode to Touch, and points the save
        /// path at the user's Pictures folder. RestoredDefaultSettings is raised last. Nothing
        /// happens while bLoading is true.
        /// </summary>
        private void Resettings_Clicked(object sender, RoutedEventArgs e)
        {
            if (!bLoading)
            {
                bool bReset = ResetMessageBoxResult();
                if (bReset)
                {
                    bool isPointerAvailable = InitWASettings.SystemContainsPointer(true);
                    SettingsManager.Instance.ResetToDefault(isPointerAvailable);
                    this.OnSettingsChanged();
                    TouchMode touchMode = TouchMode.Touch;
                    WASettings.getInstance().TouchMode = touchMode;


                    // Default path is changing only on OCR Reset to default
                    // as this belongs to General Menu
                    string saveDefaultPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
                    SettingsManager.Instance.Set(SettingsKey.InputSavePath, saveDefaultPath, SettingsLocation.AppDataUser);

                    if (RestoredDefaultSettings != null)
                    {
                        RestoredDefaultSettings(sender, e);
                    }
                }
            }
        }

        /// <summary>
        /// The dialog's default button is No, and any result other than Yes counts as a refusal.
        /// </summary>
        private bool ResetMessageBoxResult()
        {
            MessageBoxResult messageBoxResult = MessageBoxResult.No;
            
            string resetDefaultSettingsMessage = utility.Resources.Strings.Resource.ResetDefaultSettingsMessage;

            string resetDefaultSettingsCaption = utility.Resources.Strings.Resource.ResetDefaultSettingsCaption;
            
            messageBoxResult = System.Windows.MessageBox.Show(resetDefaultSettingsMessage, resetDefaultSettingsCaption, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);

            if (MessageBoxResult.Yes == messageBoxResult)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps a window that sits against the bottom or right edge of the work area anchored
        /// there when it resizes. For example, with Top 440, an old height of 600 and a work-area
        /// bottom of 1040, the gap is 0, so a new height of 700 moves Top to 340. After the base
        /// call, the window is also pulled back inside the work area if it now extends past the
        /// bottom or right edge.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo info)
        {
            if (Math.Abs(this.Top
                + info.PreviousSize.Height
                - System.Windows.SystemParameters.WorkArea.Bottom) < 1)
                this.Top = System.Windows.SystemParameters.WorkArea.Bottom
                        - info.NewSize.Height;

            if (Math.Abs(this.Left
                + info.PreviousSize.Width
                - System.Windows.SystemParameters.WorkArea.Right) < 1)
                this.Left = System.Windows.SystemParameters.WorkArea.Right
                        - info.NewSize.Width;

            base.OnRenderSizeChanged(info);
            double bottom = this.Top + info.NewSize.Height;
            if (bottom > System.Windows.SystemParameters.WorkArea.Bottom)
                this.Top = System.Windows.SystemParameters.WorkArea.Bottom - info.NewSize.Height;

            double right = this.Left + info.NewSize.Width;
            if (right > System.Windows.SystemParameters.WorkArea.Right)
                this.Left = System.Windows.SystemParameters.WorkArea.Right - info.NewSize.Width;
        }

        /// <summary>
        /// Returns false, without showing, while the hide timer runs unless forceOpen is set.
        /// Otherwise it refreshes the metrics toggle from policy and the stored user value,
        /// switches to the General panel, activates and shows the window, and returns true.
        /// </summary>
        public bool ShowSettings(bool forceOpen = false)
        {
            try
            {
                if (!forceOpen)
                {
                    if (this.wasHiddenTimer != null && this.wasHiddenTimer.IsEnabled)
                    {
                        return false;
                    }
                }
                CheckActiveDirectoryToEnableMetricsToggle();
                this._settingsWindowShow = true;
                this.ShowActivated = true;

                this._currentContentMode = SettingsWindowMenu.CONTENT_MODE.GENERAL;
                SetContentFrame(CONTENT_MODE.GENERAL);
                Activate();               

                Show();

                return true;
            }
            catch (InvalidOperationException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Shows exactly one of the three panels and records the mode. Any value other than
        /// HANDWRITING or CANVAS shows General.
        /// </summary>
        private void SetContentFrame(CONTENT_MODE contentMode = CONTENT_MODE.GENERAL)
        {
            this._currentContentMode = contentMode;
            switch (this._currentContentMode)
            {
                case CONTENT_MODE.HANDWRITING:
                    this.ContentFrameCanvas.Visibility = System.Windows.Visibility.Collapsed;
                    this.ContentFrameGeneral.Visibility = System.Windows.Visibility.Collapsed;
                    this.ContentFrameHandwriting.Visibility = System.Windows.Visibility.Visible;
                    break;
                case CONTENT_MODE.CANVAS:
                    this.ContentFrameCanvas.Visibility = System.Windows.Visibility.Visible;
                    this.ContentFrameGeneral.Visibility = System.Windows.Visibility.Collapsed;
                    this.ContentFrameHandwriting.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                default:
                    this.ContentFrameCanvas.Visibility = System.Windows.Visibility.Collapsed;
                    this.ContentFrameGeneral.Visibility = System.Windows.Visibility.Visible;
                    this.ContentFrameHandwriting.Visibility = System.Windows.Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// When policy does not disable metrics, the toggle is enabled and set from the user-level
        /// MetricsOn value only, without Window_Loaded's machine-level fallback. If that assignment
        /// changes the state, MetricsEnabled_IsCheckedChanged stores the same value and turns
        /// collection on or off to match.
        /// </summary>
        private void CheckActiveDirectoryToEnableMetricsToggle()
        {
            bool adEnabled = DisableMetricsTogglePerActiveDirectory();
            if (!adEnabled)
            {
                this.MetricsEnabled.IsEnabled = true;
                bool userWantsMetrics = SettingsManager.Instance.Get<bool>(SettingsKey.MetricsOn, SettingsLocation.AppDataUser);
                SwtichMetricsToggleBasedOnUserCheck(userWantsMetrics);
            }
        }

        /// <summary>
        /// Returns the policy flag. When it is set, the toggle is forced off and disabled. Setting
        /// IsChecked to false raises the toggle's change handler, which calls this method again,
        /// but the second assignment changes nothing, so the nesting stops there.
        /// </summary>
        private bool DisableMetricsTogglePerActiveDirectory()
        {
            
            bool isDisabledByAD = WRITEitMetricsManager.Instance.IsDisabledByAD;
            if (isDisabledByAD)
            {
                this.MetricsEnabled.IsChecked = false;
                this.MetricsEnabled.IsEnabled = false;
            }
            else
            {
                this.MetricsEnabled.IsEnabled = true;
            }

            return isDisabledByAD;
        }

        /// <summary>
        /// Copies the bool into the toggle, so IsChecked is never left indeterminate by this path.
        /// </summary>
        private void SwtichMetricsToggleBasedOnUserCheck(bool userWantsMetrics)
        {
            if (userWantsMetrics)
            {
                this.MetricsEnabled.IsChecked = true;
            }
            else
            {
                this.MetricsEnabled.IsChecked = false;
            }
        }

        /// <summary>
        /// Ignored while the timer is already running. Otherwise it starts the timer, unless
        /// startTimer is false, and hides the window. For example, a ShowSettings call 150 ms after
        /// the hide returns false, while one after 250 ms shows the window.
        /// </summary>
        public void HideSettings(bool startTimer = true)
        {
            if (this.wasHiddenTimer == null || !this.wasHiddenTimer.IsEnabled)
            {
                DesktopLogger.WriteLine("Hide called: "+DateTime.Now.ToString());
                if (this.wasHiddenTimer != null)
                {
                    if (startTimer)
                        this.wasHiddenTimer.Start();
                }
                Hide();
            }
        }
        /// <summary>
        /// The window handle first exists at this point, so the message hook is added here. A
        /// failure is logged and the window works without pointer events.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            try
            {
                base.OnSourceInitialized(e);
                IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                System.Windows.Interop.HwndSource hwndSource = System.Windows.Interop.HwndSource.FromHwnd(hwnd);
                hwndSource.AddHook(new System.Windows.Interop.HwndSourceHook(this.WndProc));
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("SettingsWindow.OnSourceInitialized: Exception", ex);
            }
        }
        /// <summary>
        /// For the three pointer messages, takes the pointer id from wParam, asks
        /// Windows.UI.Input.PointerPoint for that pointer's current point, and raises the matching
        /// event if anyone subscribed. handled stays false and zero is returned, so every message
        /// still reaches WPF's normal processing. Exceptions are logged and swallowed.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, System.IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            handled = false;
            try
            {
                if (msg == WM_POINTERACTIVATE || msg == WM_POINTERENTER || msg == WM_POINTERLEAVE)
                {
                    uint pointerId = (uint)Native.GET_POINTERID_WPARAM(wParam.ToInt32());

                    // Get the current PointerPoint.
                    PointerPoint currentPoint = PointerPoint.GetCurrentPoint(pointerId);

                    // Handle WM_POINTER events.
                    PointerPointEventDelegate eventDelegate = null;
                    switch (msg)
                    {
                        case WM_POINTERACTIVATE:
                            {
                                eventDelegate = this.PointerActivate;
                                break;
                            }
                        case WM_POINTERENTER:
                            {
                                eventDelegate = this.PointerEnter;
                                break;
                            }
                        case WM_POINTERLEAVE:
                            {
                                eventDelegate = this.PointerLeave;
                                break;
                            }
                    }

                    if (eventDelegate != null)
                    {
                        eventDelegate(currentPoint);
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("SettingsWindow.WndProc: Exception", ex);
                handled = false;
            }

            return IntPtr.Zero;

        }

        /// <summary>
        /// Forwards the click to the owner's TutorialLanuch callback, if one is assigned.
        /// </summary>
        private void TutorialClick(object sender, RoutedEventArgs e)
        {
            if (this.TutorialLanuch != null)
                TutorialLanuch();
        }

        /// <summary>
        /// Builds the help path from the program's folder: Resources/Files plus the sheet name under
        /// it, and nothing opens when that file is missing.
        /// </summary>
        private void ViewHelpResourceClick(object sender, RoutedEventArgs e)
        {
            string strPathFile = "";
            string path = AppDomain.CurrentDomain.BaseDirectory;
            // Quotes are stripped from the base folder before the path is combined. The file is
            // opened through the shell, so its associated program displays it, and the click is
            // logged to metrics only when the file exists.
            path = path.Replace("\"", "");
            if (!string.IsNullOrEmpty(path))
            {
                strPathFile = System.IO.Path.Combine(path, "Resources/Files/" + utility.Resources.Strings.Resource.GestureSheetFileName);
                if (System.IO.File.Exists(strPathFile))
                {
                    if (WRITEitMetricsManager.Instance.IsEnabled)
                    {
                        Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
                        WRITEitMetricsManager.Instance.LogObjectClick(Metrics.ObjectName.GesturesHelpLink.ToString(), deviceMode);
                    }

                    Process.Start(new ProcessStartInfo(strPathFile) { UseShellExecute = true });
                }

            }

        }

        /// <summary>
        /// Opens the FAQ address from the string resources through the shell with a
        /// maximized-window hint. Disposing the Process object only releases the handle, and the
        /// launched program keeps running.
        /// </summary>
        private void FAQClick(object sender, RoutedEventArgs e)
        {

            string FAQUrl = utility.Resources.Strings.Resource.FAQURL;

            ProcessStartInfo StartInformation = new ProcessStartInfo();
            StartInformation.FileName = FAQUrl;
            StartInformation.UseShellExecute = true;
            StartInformation.WindowStyle = ProcessWindowStyle.Maximized;

            using (Process process = new Process())
            {
                process.StartInfo = StartInformation;
                process.Start();
            }
        }
        
        /// <summary>
        /// Makes the window's merged dictionaries hold the style that matches the mode. An existing
        /// pen or finger dictionary has its Source switched when it does not match, for example the
        /// pen dictionary becomes the finger one for Touch. If neither is present, one matching
        /// dictionary is added. A dictionary that already matches is left unchanged.
        /// </summary>
        public void ChangeWindowStyleForInputMode(TouchMode mode)
        {
            bool resDictionaryFound = false;
            System.Windows.ResourceDictionary resourceDictionary = this.Resources;
            // Remove any existing styles from the dictionary.
            foreach (System.Windows.ResourceDictionary res in resourceDictionary.MergedDictionaries)
            {
                if (res.Source.Equals(MainWindow.uriPenModeStyle) || res.Source.Equals(MainWindow.uriFingerModeStyle))
                {
                    resDictionaryFound = true;
                    if (res.Source.Equals(MainWindow.uriFingerModeStyle) && mode == TouchMode.PenOn)
                        res.Source = MainWindow.uriPenModeStyle;
                    else
                        if (res.Source.Equals(MainWindow.uriPenModeStyle) && TouchMode.Touch == mode)
                            res.Source = MainWindow.uriFingerModeStyle;
                }
            }

            if (resDictionaryFound == false)
            {
                this.Resources.MergedDictionaries.Add(new System.Windows.ResourceDictionary() { Source = mode == TouchMode.PenOn ? MainWindow.uriPenModeStyle : MainWindow.uriFingerModeStyle });
            }
        }

        /// <summary>
        /// Stores a slider move only after loading and only while the Handwriting panel is showing.
        /// The level is turned into milliseconds through the delay table and saved at user level
        /// under the pen or touch key for the current TouchMode. The change is logged when metrics
        /// are on, and the window is marked dirty.
        /// </summary>
        private void AutoConvertTimeDelay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!bLoading &&
                CONTENT_MODE.HANDWRITING == this._currentContentMode)
            {
                System.Windows.Controls.Slider control = sender as System.Windows.Controls.Slider;

                int sliderLevel = (int)control.Value;
                // Negative levels come from the −1 written by RefreshAutoConvertTimeDelay and are
                // not stored.
                if (sliderLevel < 0) return;
                int delayMilliseconds = AutoConvertTimeDelayValues.Instance.GetValue(sliderLevel);

                if (WASettings.getInstance().TouchMode == TouchMode.PenOn)
                {
                    SettingsManager.Instance.Set(SettingsKey.AutoConvertTimeDelayPen, delayMilliseconds, SettingsLocation.AppDataUser);
                }
                else
                {
                    SettingsManager.Instance.Set(SettingsKey.AutoConvertTimeDelayTouch, delayMilliseconds, SettingsLocation.AppDataUser);
                }

                //Log to WRITEit Metrics
                Metrics.DeviceMode deviceMode;

                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    deviceMode = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogSettingChange_TimeDelay(delayMilliseconds, deviceMode);
                }

                isDirty = true;
            }
        }

        /// <summary>
        /// Always returns DeleteOnly, whatever the controls show.
        /// </summary>
        public Metrics.BubbleStatus OCRBubbleShownStatus
        {
            get
            {
                Metrics.BubbleStatus status = Metrics.BubbleStatus.DeleteOnly;
                return status;
            }
        }

        /// <summary>
        /// Raises PropertyChanged with this window as sender, when it has subscribers.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Opens the language-switching address from the string resources through the shell.
        /// Marking the event handled keeps the Hyperlink from navigating on its own.
        /// </summary>
        private void WindowsLanguageSwitchingLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string languageClickableURI = utility.Resources.Strings.Resource.languageSwitchingURI;
            Process.Start(new ProcessStartInfo(languageClickableURI) { UseShellExecute = true });
            e.Handled = true;
        }

        private void WindowsLanguageSettingsLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Remember to use # for Location (e.g., #Locale,#Speech,#Date&Time).
            string sCmd = @"\control.exe";
            // Produces something like C:\Windows\system32\control.exe. The arguments start with a
            // space, so the plain concatenation below yields a valid command line for cmd /c,
            // which runs hidden.
            string sPath = Environment.GetFolderPath(Environment.SpecialFolder.System) + sCmd;
            string sArg = @" /name Microsoft.RegionalAndLanguageOptions /page /p:'keyboard'";

            Process.Start(new ProcessStartInfo("cmd", "/c " + sPath + sArg)
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
            });

            e.Handled = true; // No more bubbling.
        }

        /// <summary>
        /// Language update.
        /// </summary>  
        void LangaugeUpdateManager_DownloadProgressChanged(object source, UpdateType updateType, CombinedReturnType results)
        {
            if (source == this)
            {
                try
                {
                    DesktopLogger.WriteLine("App.LangaugeUpdateManager_DownloadProgressChanged : Language Update download progress changed in AppEx_Updates.cs.");
                    string progressMsgs = "";
                    progressMsgs = LanguageUpdateManager.Instance.GetProgressMessage();
                    
                    //Display on UI thread if it exits.
                    Application.Current.Dispatcher.Invoke(
                                new Action(() =>
                                {
                                    this.langUpdateViewer.UpdateProgress(progressMsgs, LanguageUpdateManager.Instance.PercentageDownloaded);
                                }), System.Windows.Threading.DispatcherPriority.Normal);
                }
                catch (Exception e)
                {
                    Application.Current.Dispatcher.Invoke(
                                new Action(() =>
                                {
                                    this.AvailableLanguages.SelectedItem = this._currentSupportedLanguage;
                                }), System.Windows.Threading.DispatcherPriority.Normal);

                    DesktopLogger.WriteLine("App.LangaugeUpdateManager_DownloadProgressChanged : Language Update download progress failed.", e);
                }
            }
        }

        /// <summary>
        /// Handles the end of a download this window started. The progress window is closed
        /// asynchronously. On success the user is asked to confirm. Confirming runs the update and,
        /// unless it fails, stores the configured language, pushes the selection through the
        /// binding and shuts down with the restart code. A failed download is reported, cleaned up
        /// and the selection reverted. The finally block unsubscribes the events, so a later
        /// download registers them again. Declining the prompt leaves the combo box selection as it
        /// is.
        /// </summary>
        void LangaugeUpdateManager_DownloadCompleted(object source, UpdateType updateType, CombinedReturnType resultDownload)
        {
            if (source == this)
            {
                try
                {
                    DesktopLogger.WriteLine("App.LangaugeUpdateManager_DownloadCompleted : Language Upgrade download completed in AppEx_Updates.cs.");
                    //Display on UI thread if it exits.
                    Application.Current.Dispatcher.InvokeAsync(
                        new Action(() =>
                        {
                            this.langUpdateViewer.Close();
                            this.langUpdateViewer = null;
                        }), DispatcherPriority.Normal);

                    bool userConsent = false;

                    if (resultDownload.LanguageUpdateResult == ReturnType.ERROR_UPDATE_DOWNLOAD_SUCCESS)
                    {
                        // Only OK from the confirmation window counts as consent.
                        MessageBoxResult msgResult = ShowMessageWithResult(ControlMode.InformationWithConfirmation, utility.Resources.Strings.Resource.AutoUpdate_DownloadSuccessMessage, ControlType.LanguageUpdate);
                        if (msgResult == MessageBoxResult.OK)
                        {
                            userConsent = true;
                        }
                        else
                        {
                            userConsent = false;
                        }

                        if (userConsent)
                        {
                            CombinedReturnType result = LanguageUpdateManager.Instance.RunUpdate(this);
                            // A Failed state with ERROR_DEVICE_NOT_SUPPORTED, like any state other
                            // than Failed, takes the else branch.
                            if (LanguageUpdateManager.Instance.State == UpdateState.Failed && result.LanguageUpdateResult != ReturnType.ERROR_DEVICE_NOT_SUPPORTED)
                            {
                                ShowMessage(ControlMode.InformationWithConfirmation, utility.Resources.Strings.Resource.LangUpdate_UpdateFailureMessage, ControlType.LanguageUpdate);
                                DesktopLogger.WriteLine("App.LangaugeUpdateManager_DownloadCompleted : Language Update download failed with exit code : " + result.LanguageUpdateResult.ToString());
                                Application.Current.Dispatcher.Invoke(
                                    new Action(() =>
                                    {
                                        this.AvailableLanguages.SelectedItem = this._currentSupportedLanguage;
                                    }), System.Windows.Threading.DispatcherPriority.Normal);
                            }
                            else
                            {
                                SettingsManager.Instance.Set<string>(SettingsKey.UserLanguage, LanguageUpdateManager.Instance.ConfiguredLanguage, SettingsLocation.AppDataUser);
                                DesktopLogger.WriteLine("App.LangaugeUpdateManager_DownloadCompleted : Language Update is processed but check with installer logs for status.");
                                LanguageUpdateManager.Instance.ResetState();
                                Application.Current.Dispatcher.Invoke(
                                    new Action(() =>
                                    {
                                        // Pushes the combo box's SelectedItem through its binding
                                        // before the shutdown starts.
                                        BindingExpression be = this.AvailableLanguages.GetBindingExpression(System.Windows.Controls.Primitives.Selector.SelectedItemProperty);
                                        be.UpdateSource();

                                        System.Windows.Application.Current.Shutdown(EXITCODE_RESTART);

                                    }), System.Windows.Threading.DispatcherPriority.Normal);

                                DesktopLogger.WriteLine("App.LangaugeUpdateManager_DownloadCompleted : App has called restart which is after language update download done. \n Restart is needed to complete the update process.");
                            }
                        }
                    }
                    else
                    {
                        DesktopLogger.WriteLine("App.LangaugeUpdateManager_DownloadCompleted : Language Update download failed with exit code : " + resultDownload.LanguageUpdateResult.ToString());
                        // Shows the download error text for the result, or nothing when
                        // GetMessageForReturnType has no text for it.
                        DisplayMessage(resultDownload, ControlType.LanguageUpdate);
                        LanguageUpdateManager.Instance.Cleanup();
                        Application.Current.Dispatcher.Invoke(
                                new Action(() =>
                                {
                                    this.AvailableLanguages.SelectedItem = this._currentSupportedLanguage;
                                }), System.Windows.Threading.DispatcherPriority.Normal);
                    }
                }
                catch (Exception e)
                {
                    Application.Current.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            this.AvailableLanguages.SelectedItem = this._currentSupportedLanguage;
                        }), System.Windows.Threading.DispatcherPriority.Normal);
                    LanguageUpdateManager.Instance.Cleanup();
                    DesktopLogger.WriteLine("App.LangaugeUpdateManager_DownloadCompleted : Language Update download failed.", e);
                }
                finally
                {
                    UnRegisterLanguageUpdateEvents();
                }
            }
        }

        /// <summary>
        /// Ignores a null selection and one equal to the current language. That makes the revert
        /// assignments safe: setting SelectedItem back raises this handler again, and it returns
        /// early. A language that is not installed prompts for a download and is reverted when the
        /// user refuses. An installed one prompts for a restart; on Yes it updates the binding,
        /// stores the language at user level and shuts down with EXITCODE_RESTART. On No, the new
        /// selection stays displayed.
        /// </summary>
        private void AvailableLanguages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            BindingExpression be = comboBox.GetBindingExpression(System.Windows.Controls.Primitives.Selector.SelectedItemProperty);
            if (comboBox.SelectedItem != null && comboBox.SelectedItem != this._currentSupportedLanguage)
            {
                SupportedLanguage value = comboBox.SelectedItem as SupportedLanguage;

                if (!value.IsInstalled)
                {
                    // Language is not installed, prompt user to enable language download.
                    if (MessageBox.Show(utility.Resources.Strings.Resource.Setting_LanguagePackDownloadMessage, utility.Resources.Strings.Resource.Settings_ApplicationLanguage, MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                    {
                        //Invoke Language update
                        StartInstallation(value);                        
                    }
                    else
                    {
                        comboBox.SelectedItem = this._currentSupportedLanguage;
                    }
                }
                else
                {
                    if (MessageBox.Show(utility.Resources.Strings.Resource.Setting_LanguageChangeMessage, utility.Resources.Strings.Resource.Settings_ApplicationLanguage, MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                    {
                        be.UpdateSource();

                        //Restart to pick the language change
                        SettingsManager.Instance.Set<string>(SettingsKey.UserLanguage, value.Language, SettingsLocation.AppDataUser);
                        System.Windows.Application.Current.Shutdown(EXITCODE_RESTART);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the English entry used when no other language is available. It is marked
        /// installed, so choosing it never starts a download.
        /// </summary>
        private SupportedLanguage GetDefaultSupportedLanguage()
        {
            CultureInfo cultureInfo = new CultureInfo("en-US");

            SupportedLanguage DefaultLanguage = new SupportedLanguage() { Language = "en_US", DisplayName = cultureInfo.DisplayName, IsInstalled = true };

            return DefaultLanguage;
        }

        /// <summary>
        /// Starts a download only when CheckLanguageDownload accepts the language; otherwise it
        /// shows a network failure message and reverts the selection. The owning MainWindow is the
        /// Owner itself or, failing that, the Owner's Owner. Its update-menu event is hooked, the
        /// download events are registered, and the download starts with this window as source. The
        /// progress window is then created if needed and shown on the UI thread.
        /// </summary>
        private void StartInstallation(SupportedLanguage value)
        {
            if (LanguageUpdateManager.Instance.CheckLanguageDownload(value.Language))
            {
                if (this.Owner != null)
                {
                    // In notes mode the owner is the notes toolbar, whose owner is the main window.
                    MainWindow mw = (this.Owner as MainWindow) ?? (this.Owner.Owner as MainWindow);
                    mw.AppUpdateMenuClick += new MainWindow.OnApplicationUpdateMenuClick(mainWindow_AppUpdateMenuClick);
                }

                //Display on UI thread if it exits.
                RegisterLanguageUpdateEvents();
                LanguageUpdateManager.Instance.DownloadUpdateAsync(this, value.Language);
                Application.Current.Dispatcher.InvokeAsync(
                    new Action(() =>
                    {
                        if (this.langUpdateViewer == null)
                        {
                            this.langUpdateViewer = new AutoUpgradeViewer(ControlMode.InformationWithProgressIndication, ControlType.LanguageUpdate);
                            this.langUpdateViewer.Owner = this;
                        }
                        string message = LanguageUpdateManager.Instance.GetProgressMessage();
                        this.langUpdateViewer.ShowMessage(message);
                    }), System.Windows.Threading.DispatcherPriority.Normal);
             }
             else
             {
                 MessageBox.Show(utility.Resources.Strings.Resource.Update_NetworkFailureUserMessage, utility.Resources.Strings.Resource.Settings_ApplicationLanguage, MessageBoxButton.OK, MessageBoxImage.Error);
                 this.AvailableLanguages.SelectedItem = this._currentSupportedLanguage;
             }
         }

        /// <summary>
        /// Reopens the progress message only while a download is running and LanguageUpdateManager
        /// reports this window as its source. Errors trigger Cleanup and are logged.
        /// </summary>
        void mainWindow_AppUpdateMenuClick()
        {
            try
            {
                if ((LanguageUpdateManager.Instance.State == UpdateState.Downloading) && (this == LanguageUpdateManager.Instance.GetSource()))
                {
                    //Display on UI thread if it exits.
                    string message = LanguageUpdateManager.Instance.GetProgressMessage();
                    Application.Current.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        if (this.langUpdateViewer != null)
                            this.langUpdateViewer.ShowMessage(message);
                    }), System.Windows.Threading.DispatcherPriority.Normal);
                }
            }
            catch (Exception e)
            {
                LanguageUpdateManager.Instance.Cleanup();
                DesktopLogger.WriteLine("App.mainWindow_AppUpdateMenuClick : User click to check application update status failed.", e);
            }
        }
        private void Instance_DownloadProgressUserRequest(object source)
        {
        }

        /// <summary>
        /// The flag keeps the handlers from being added twice, so each progress or completion event
        /// runs them once even if StartInstallation is called again before the download finishes.
        /// </summary>
        private void RegisterLanguageUpdateEvents()
        {
            try
            {
                if (!langEventsRegistered)
                {
                    LanguageUpdateManager.Instance.DownloadProgressChanged += LangaugeUpdateManager_DownloadProgressChanged;
                    LanguageUpdateManager.Instance.DownloadCompleted += LangaugeUpdateManager_DownloadCompleted;
                    langEventsRegistered = true;
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("App.RegisterLanguageUpdateEvents : Failed to Register Language Update Events.", e);
            }
        }

        /// <summary>
        /// Called from the completion handler's finally block. The flag makes a second call
        /// harmless.
        /// </summary>
        private void UnRegisterLanguageUpdateEvents()
        {
            try
            {
                if (langEventsRegistered)
                {
                    LanguageUpdateManager.Instance.DownloadProgressChanged -= LangaugeUpdateManager_DownloadProgressChanged;
                    LanguageUpdateManager.Instance.DownloadCompleted -= LangaugeUpdateManager_DownloadCompleted;
                    langEventsRegistered = false;
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("App.RegisterLanguageUpdateEvents : Failed to Register Language Update Events.", e);
            }
        }

        /// <summary>
        /// Chooses which result of the pair to report. If the language result is ERROR_NONE, the
        /// auto-update result is used; if only the auto-update result is ERROR_NONE, the language
        /// result is used; if both are set, auto-update wins. For example, a language download
        /// error with no auto-update result shows the language download error text. An empty
        /// message shows nothing. Results whose name starts with ERROR open a modal window, and the
        /// rest become a tray balloon.
        /// </summary>
        private void DisplayMessage(CombinedReturnType combinedResult, ControlType controlType = ControlType.ApplicationUpdate)
        {
            string message = "";
            ReturnType result = ReturnType.ERROR_NONE;

            if (combinedResult.LanguageUpdateResult == ReturnType.ERROR_NONE)
            {
                message = GetMessageForReturnType(combinedResult.AutoUpdateResult, ControlType.ApplicationUpdate);
                result = combinedResult.AutoUpdateResult;
            }
            else if (combinedResult.AutoUpdateResult == ReturnType.ERROR_NONE)
            {
                message = GetMessageForReturnType(combinedResult.LanguageUpdateResult, ControlType.LanguageUpdate);
                result = combinedResult.LanguageUpdateResult;
            }
            else
            {
                message = GetMessageForReturnType(combinedResult.AutoUpdateResult, ControlType.ApplicationUpdate);
                result = combinedResult.AutoUpdateResult;
            }

            //ReturnType.ERROR_NONE - supress the ToolTip message, output to log only.
            if (!string.IsNullOrEmpty(message))
            {
                if (result.ToString().StartsWith("ERROR"))
                {
                    //Modal dialog message.
                    ShowMessage(ControlMode.Exception, message, controlType);
                }
                else
                {
                    //Tray balloon message.
                    ShowMessage(ControlMode.Information, message, controlType);
                }
            }
        }

        private void DisplayMessage(ReturnType checkResult, ControlType controlType = ControlType.ApplicationUpdate)
        {
            string message = GetMessageForReturnType(checkResult, controlType);
            //ReturnType.ERROR_NONE - supress the ToolTip message, output to log only.
            if (!string.IsNullOrEmpty(message))
            {
                if (checkResult.ToString().StartsWith("ERROR"))
                {
                    //Modal dialog message.
                    ShowMessage(ControlMode.Exception, message, controlType);
                }
                else
                {
                    //Tray balloon message.
                    ShowMessage(ControlMode.Information, message, controlType);
                }
            }
        }

        /// <summary>
        /// Dispatcher.Invoke blocks until the window's ShowMessage returns, so msgResult holds the
        /// user's answer by the time it is returned. It stays None only if the call inside never
        /// assigns it.
        /// </summary>
        private MessageBoxResult ShowMessageWithResult(ControlMode mode, string message, ControlType controlType = ControlType.Both)
        {
            MessageBoxResult msgResult = MessageBoxResult.None;
            Application.Current.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        AutoUpgradeViewer win = new AutoUpgradeViewer(mode, controlType);
                        win.Owner = this;
                        msgResult = win.ShowMessage(message);
                    }), System.Windows.Threading.DispatcherPriority.Normal);

            return msgResult;
        }

        /// <summary>
        /// Maps a result to localized text. ERROR_UPDATE_CHECK_NOUPDATE is the only case that
        /// depends on controlType. Types not listed here, including ERROR_NONE and
        /// ERROR_UPDATE_DOWNLOAD_SUCCESS, yield an empty string, which the DisplayMessage methods
        /// treat as nothing to show.
        /// </summary>
        private string GetMessageForReturnType(ReturnType checkResult, ControlType controlType = ControlType.ApplicationUpdate)
        {
            string message = string.Empty;
           
            switch (checkResult)
            {
                case ReturnType.ERROR_UPDATE_CHECK_NOUPDATE:
                    if (controlType == ControlType.LanguageUpdate)
                    {
                        message = utility.Resources.Strings.Resource.LangUpdate_NoUpdate;
                    }
                    else
                    {
                        message = utility.Resources.Strings.Resource.Update_NoUpdate;
                    }
                    break;
                case ReturnType.ERROR_UPDATE_FILE_XML_NODE:
                    message = utility.Resources.Strings.Resource.AutoUpdate_UpdateXmlError;
                    break;
                case ReturnType.ERROR_UPDATE_FILE_INVALID_URI:
                    message = utility.Resources.Strings.Resource.AutoUpdate_UpdateXmlUriError;
                    break;
                case ReturnType.ERROR_UPDATE_FILE_INVALID_SIGNED:
                    message = utility.Resources.Strings.Resource.AutoUpdate_UpdateXmlSignedError;
                    break;
                case ReturnType.ERROR_UPDATE_FILE_CHECKVALUE:
                    message = utility.Resources.Strings.Resource.AutoUpdate_UpdateXmlValuesError;
                    break;
                case ReturnType.ERROR_UPDATE_DOWNLOAD_INVALID_CHECKSUM:
                    message = utility.Resources.Strings.Resource.AutoUpdate_UpdateChecksumError;
                    break;
                case ReturnType.ERROR_UPDATE_DOWNLOAD_INVALID_SIGNED:
                    message = utility.Resources.Strings.Resource.AutoUpdate_UpdateSignedError;
                    break;
                case ReturnType.ERROR_UPDATE_FILE_URI:
                    message = utility.Resources.Strings.Resource.AutoUpdate_UpdateURLError;
                    break;
                case ReturnType.ERROR_CHECK_EXCEPTION:
                    message = utility.Resources.Strings.Resource.AutoUpdate_CheckFailureMessage;
                    break;
                case ReturnType.ERROR_UPDATE_DOWNLOAD:
                    message = utility.Resources.Strings.Resource.AutoUpdate_UpdateDownloadError;
                    break;
            }

            return message;
        }

        /// <summary>
        /// Runs on the UI thread. Exception mode opens a window owned by this one. Every other mode
        /// shows a tray balloon through the owning MainWindow, titled with the product title plus
        /// the language or auto-update header. When the window has no Owner, the balloon is not
        /// shown.
        /// </summary>
        private void ShowMessage(ControlMode mode, string message, ControlType controlType = ControlType.ApplicationUpdate)
        {
           Application.Current.Dispatcher.Invoke(
                new Action(() =>
                {
                    if (mode == ControlMode.Exception)
                    {
                        AutoUpgradeViewer win = new AutoUpgradeViewer(mode, controlType);
                        win.Owner = this;
                        win.ShowMessage(message);
                    }
                    else
                    {
                        System.Windows.Forms.ToolTipIcon icon = System.Windows.Forms.ToolTipIcon.Info;

                        string balloonTitle = utility.Resources.Strings.Resource.AutoUpdateTitle_Evritra;
                        if (ControlType.LanguageUpdate == controlType)
                        {
                            balloonTitle = balloonTitle+" "+ utility.Resources.Strings.Resource.LangUpdate_Header;
                        }
                        else
                        {
                            balloonTitle = balloonTitle + " " + utility.Resources.Strings.Resource.AutoUpdate_Header;
                        }

                        if (this.Owner != null)
                        {
                            MainWindow mw = (this.Owner as MainWindow) ?? (MainWindow)this.Owner.Owner;
                            mw.ShowTrayIconBalloonTip(1000, balloonTitle, message, icon);
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Closes the shared tooltip only if it is open and clears its content, so the next click
        /// starts from an empty tooltip.
        /// </summary>
        private void toolTip_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.toolTip != null)
            {
                if (this.toolTip.IsOpen)
                {
                    this.toolTip.IsOpen = false;
                    this.toolTip.StaysOpen = false;
                    this.toolTip.Content = null;
                }
            }
        }

        /// <summary>
        /// The sender must be a FrameworkElement. Its own ToolTip value becomes the shared
        /// tooltip's content, which stays open until toolTip_MouseLeave closes it.
        /// </summary>
        private void toolTip_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            this.toolTip.Content = element.ToolTip;
            this.toolTip.StaysOpen = true;
            this.toolTip.IsOpen = true;
        }

        /// <summary>
        /// Each of these three handlers shows one panel through SetContentFrame, which also records
        /// the mode the delay slider checks.
        /// </summary>
        private void SetContentModeEvent_General(object sender, RoutedEventArgs e)
        {
            SetContentFrame(CONTENT_MODE.GENERAL);
        }

        private void SetContentModeEvent_Handwriting(object sender, RoutedEventArgs e)
        {
            SetContentFrame(CONTENT_MODE.HANDWRITING);
        }

        private void SetContentModeEvent_Canvas(object sender, RoutedEventArgs e)
        {
            SetContentFrame(CONTENT_MODE.CANVAS);
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on both Checked and Unchecked. Changes made by code while loading are skipped, as
        /// in the other handlers. Under policy it only forces the toggle off again; otherwise it
        /// stores the value and turns metrics collection on or off.
        /// </summary>
        private void MetricsEnabled_IsCheckedChanged(object sender, EventArgs e)
        {
            // The policy check runs before the loading test, so policy forces the toggle off even
            // while Window_Loaded is filling the controls. Outside loading, the user's choice is
            // stored at user level and collection is enabled or disabled to match.
            bool adEnabled = DisableMetricsTogglePerActiveDirectory();
            if (!adEnabled && !bLoading)
            {
                bool? isChecked = this.MetricsEnabled.IsChecked;
                if (isChecked != null)
                {
                    SettingsManager.Instance.Set(SettingsKey.MetricsOn, (bool)this.MetricsEnabled.IsChecked, SettingsLocation.AppDataUser);

                    SwtichMetricsToggleBasedOnUserCheck((bool)this.MetricsEnabled.IsChecked);

                    if ((bool)this.MetricsEnabled.IsChecked)
                    {
                        WRITEitMetricsManager.Instance.EnableMetrics();
                    }
                    else
                    {
                        WRITEitMetricsManager.Instance.DisableMetrics();
                    }
                }
            }
        }

        /// <summary>
        /// Reads and writes auto-save at machine level, the same level Window_Loaded reads. This
        /// handler does not set isDirty, so changing auto-save does not trigger a reload.
        /// </summary>
        private void AutoSave_Checked(object sender, RoutedEventArgs e)
        {
            if (!bLoading)
            {
                bool? isChecked = this.CanvasAutoSave.IsChecked;
                if (isChecked != null)
                {
                    // A change is logged only when a stored value already exists and differs. The new
                    // value is always stored.
                    bool? settingchecked = SettingsManager.Instance.Get<bool?>(SettingsKey.AutoSaveCanvas, SettingsLocation.AppDataMachine);
                    if (settingchecked != null)
                    {
                        if (((bool)settingchecked) != ((bool)this.CanvasAutoSave.IsChecked))
                        {
                            if (WRITEitMetricsManager.Instance.IsEnabled)
                            {
                                Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
                                WRITEitMetricsManager.Instance.LogSettingChange_AutoSave((bool)this.CanvasAutoSave.IsChecked, deviceMode);

                            }
                        }
                    }
                    SettingsManager.Instance.Set(SettingsKey.AutoSaveCanvas, (bool)this.CanvasAutoSave.IsChecked, SettingsLocation.AppDataMachine);
                }
            }
        }
         /// <summary>
         /// Raises SaveLocationClicked with the click's own arguments.
         /// </summary>
         private void SaveLocation_Click(object sender, RoutedEventArgs e)
        {
            this._isSavingFileLocation = true;
            if (SaveLocationClicked != null)
            {
                SaveLocationClicked(sender, e);
            }
         }
         /// <summary>
         /// The address is wrapped in quotes so it reaches explorer.exe as a single argument.
         /// </summary>
         private void PolicyLinkClick(object sender, RoutedEventArgs e)
         {
             string strLink = @"http://www.privacy-portal.example/privacy/us/en";
             string args = "\"" + strLink + "\"";
             MainWindow.StartWithoutWindow("explorer.exe", args);
         }

         /// <summary>
         /// Hides with the timer started, so a show request arriving right afterwards is refused.
         /// </summary>
         private void HideNotClose(object sender, RoutedEventArgs e)
         {
             this.HideSettings();
         }

         /// <summary>
         /// Sends a click on the finger-mode switch through the same path as its checked-state
         /// change.
         /// </summary>
         private void ClickOn_FingerMode(object sender, RoutedEventArgs e)
         {
             this.FingerInput_Checked(sender, e);
         }

         /// <summary>
         /// Outside loading, a definite check state is stored at user level and the window is
         /// marked dirty. The change is logged to metrics only when a user-level value already
         /// exists and differs, so a change made while only the machine default exists is not
         /// logged. The delay panel's visibility is updated before storing, and OnAutoConvertChange
         /// runs last.
         /// </summary>
         private void HandwritingAutoConverts_IsCheckedChanged(object sender, RoutedEventArgs e)
         {
             if (!bLoading)
             {
                 bool? isChecked = this.HandwritingAutoConverts.IsChecked;
                 if (isChecked != null)
                 {
                     bool? settingchecked = SettingsManager.Instance.Get<bool?>(SettingsKey.AutoConvert, SettingsLocation.AppDataUser);
                     if (settingchecked != null)
                     {
                         if (((bool)settingchecked) != ((bool)this.HandwritingAutoConverts.IsChecked))
                         {
                             if (WRITEitMetricsManager.Instance.IsEnabled)
                             {
                                 Metrics.EnableValue enableValue = Metrics.GetEnableValueFromBool((bool)this.HandwritingAutoConverts.IsChecked);
                                 Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
                                 WRITEitMetricsManager.Instance.LogSettingChange_AutoConvertIsEnabled(enableValue, deviceMode);
                             }
                         }
                     }

                     CollapseAutoConvertDelayTimeControlIfAutoConvertIsOff();

                     SettingsManager.Instance.Set(SettingsKey.AutoConvert, (bool)this.HandwritingAutoConverts.IsChecked, SettingsLocation.AppDataUser);
                     isDirty = true;
                     if (OnAutoConvertChange != null)
                     {
                         OnAutoConvertChange();
                     }
                 }

             }
         }

         /// <summary>
         /// An indeterminate state is stored as false. There is no bLoading test, so when
         /// Window_Loaded's assignment changes the toggle, this handler also stores the value that
         /// was just read.
         /// </summary>
         private void AutomaticUpdateCheck_IsCheckedChanged(object sender, RoutedEventArgs e)
         {
             bool enabled;
             bool? isChecked = this.AutomaticUpdateCheck.IsChecked;
             enabled = (isChecked != null) ? (bool)this.AutomaticUpdateCheck.IsChecked : false;

             SettingsManager.Instance.Set(SettingsKey.AutoUpdateCheck, enabled, SettingsLocation.AppDataUser);
         }
    }
}
