// This file contains all the constants used in the project

namespace com.evritra.writeanywhere
{
    /// <summary>
    /// Groups setting key paths, file names and default values in nested static classes.
    /// Slash-separated keys such as "Pen/StrokeColor" serve both settings stores. UserSettings
    /// prefixes them with Settings/ and XmlDataManager resolves the result as an XPath.
    /// ActiveDirectorySettings turns each slash into a backslash, and RegistryDataManger then reads
    /// the value from the registry.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Registry location of the policy values read by ActiveDirectorySettings and
        /// RegistryDataManger.
        /// </summary>
        public static class Registry
        {
            /// <summary>
            /// The trailing backslash lets RegistryDataManger append a subkey path directly. For
            /// key "Pen/StrokeColor" it opens this path plus "Pen" under HKEY_CURRENT_USER and
            /// reads the value "StrokeColor". ActiveDirectorySettings counts its level as loaded
            /// only when this key exists. That level's Set always returns false, so values here are
            /// read and never written.
            /// </summary>
            public static readonly string WriteAnywherePath = @"Software\Policies\Evritra\WRITEit\";
        }

        /// <summary>
        /// Mostly slash-separated keys for application-wide settings, mixed with plain values such
        /// as names and language codes. A key constant names where a setting is stored, not the
        /// setting's value.
        /// </summary>
        public static class Application
        {
            public const string CompanyName = "Evritra";

            //related to logging
            public const string DebugLogFileName = "Log/DebugLogFileName";
            /// <summary>
            /// In the XML store each segment becomes a nested element. In the registry store the
            /// segments before the last form the subkey path and the last segment is the value
            /// name.
            /// </summary>
            public const string LogPath = "Log/LogPath";
            public const string LoggingLevel = "Log/LoggingLevel";
            public const string LogFileLineLength = "Log/LogFileLineLength";
            /// <summary>
            /// The dot is part of the last name and does not split it. XML names and XPath name
            /// tests both allow a dot, so this is one element.
            /// </summary>
            public const string ClientSettingsProvider_ServiceUri = "Log/ClientSettingsProvider.ServiceUri";

            //Related To Overlay
            public const string ExcludeOverlay = "WindowClassConfiguration/ExcludeOverlays";
            /// <summary>
            /// The window class keys all share the WindowClassConfiguration element.
            /// </summary>
            public const string SpecialOverlay = "WindowClassConfiguration/SpecialOverlays";
            public const string WindowConditions = "WindowClassConfiguration/WindowConditions";
            /// <summary>
            /// Nested one level below WindowConditions. XPathSelectElement returns only the first
            /// match, so reading this key through XmlDataManager yields the first WindowCondition
            /// even when several exist.
            /// </summary>
            public const string WindowCondition = "WindowClassConfiguration/WindowConditions/WindowCondition";
            /// <summary>
            /// Declared static readonly, unlike the const entries, so consumers read it at run
            /// time. A const value is copied into each calling assembly at compile time, and
            /// changing it needs those assemblies rebuilt.
            /// </summary>
            public static readonly string Name = "WRITEit";
            public static readonly string SettingsFolderName = "Settings";
            /// <summary>
            /// The trailing slash is required because UserSettings concatenates it with a key,
            /// turning "Pen/StrokeColor" into "Settings/Pen/StrokeColor".
            /// </summary>
            public static readonly string SettingsHeader = "Settings/";
            /// <summary>
            /// Has no WindowClassConfiguration prefix, so the path resolves against whichever node
            /// it is selected from.
            /// </summary>
            public const string WindowSubConditions = "SubConditions/SubCondition";
            /// <summary>
            /// A value, not a key path.
            /// </summary>
            public static readonly string DefaultWindowClass = "default";
            /// <summary>
            /// Relative like WindowSubConditions. Source and Target below are single element names
            /// with no path.
            /// </summary>
            public const string WindowDependencies = "Dependencies/Dependency";
            public const string DependencySource = "Source";
            public const string DependencyTarget = "Target";

            // related to spelling and grammar check
            public const string SpellCheckLanguageUSEnglish = "en_US";
            public const string SpellCheckLanguageFrench = "French";
            public const string SpellCheckLanguageGerman = "German";
            public const string SpellCheckLanguageItalian = "Italian";
            public const string SpellCheckLanguageSpanish = "Spanish";
            public const string SpellCheckLanguageFinnish = "Finnish";
            public const string SpellCheckLanguageCzech = "Czech";
            public const string SpellCheckLanguageDanish = "Danish";
            public const string SpellCheckLanguageDutch = "Dutch";
            public const string SpellCheckLanguageGreek = "Greek";
            public const string SpellCheckLanguageHungarian = "Hungarian";
            public const string SpellCheckLanguageNorwegian = "Norwegian";
            public const string SpellCheckLanguagePortugueseBrazilian = "Portuguese_br";
            public const string SpellCheckLanguagePortuguese = "Portuguese";
            public const string SpellCheckLanguageRomanian = "Romanian";
            public const string SpellCheckLanguageRussian = "Russian";
            /// <summary>
            /// Serbian appears three times: plain here, and with the _Cy and _La suffixes below.
            /// Each is a distinct string, so a comparison matches only the exact form.
            /// </summary>
            public const string SpellCheckLanguageSerbian = "Serbian";
            public const string SpellCheckLanguageSlovak = "Slovak";
            public const string SpellCheckLanguageSlovenian = "Slovenian";
            public const string SpellCheckLanguageSwedish = "Swedish";
            public const string SpellCheckLanguageTurkish = "Turkish";
            public const string SpellCheckLanguageSerbianCyrillic = "Serbian_Cy";
            public const string SpellCheckLanguageSerbianLatin = "Serbian_La";
            public const string SpellCheckLanguagePolish = "Polish";

            //Related To OSK
            public const string OSK = "OSK/IsEnabled";

            //Form Error Settings
            public const string TutorialDoNotShowAgain = "Tutorial/TutorialDoNotShowAgain";

            // Telemetry Settings
            public const string IsMetricsEnabled = "Metrics/IsEnabled";

            //Auto Update Settings
            public const string AutomaticAutoUpdateChecked = "AutoUpgrade/AutomaticAutoUpdateChecked";
            public const string AutomaticUpdateCheckDateTime = "AutoUpgrade/AutomaticUpdateCheckDateTime";
            /// <summary>
            /// The stored element is LastUpdatedVersion. Renaming the constant leaves stored data
            /// reachable, but editing the string makes existing values unreadable under the new
            /// key.
            /// </summary>
            public const string LastReleasedVersion = "AutoUpgrade/LastUpdatedVersion";
            public const string IsUpdatedTriggered = "AutoUpgrade/IsUpdatedTriggered";
            /// <summary>
            /// From here on the keys fall under the App element, although they follow the
            /// auto-update group.
            /// </summary>
            public const string ShowUnsupportedMessage = "App/ShowUnsupportedMessage";
            public const string ShowUnsupportedMessageTime = "App/ShowUnsupportedMessageTime";
            public const string LastSystemCultureName = "App/LastSystemCultureName";
            public const string ShowStillRunningMsgTime = "App/ShowStillRunningMsgTime";
            public const string SendKeyInputTimeDelay = "App/SendKeyInputTimeDelay";
            public const string DismissLowMemoryWarning = "App/DismissLowMemoryWarning";
            public const string DisablePasswordNotifyOptOut = "App/DisablePasswordNotifyOptOut";
            /// <summary>
            /// The stored name is IsEnabledInSysTray, whatever the constant is called.
            /// </summary>
            public const string EnableWriteIt = "App/IsEnabledInSysTray";
            public const string HasBeenEnabledOnce = "App/HasBeenEnabledOnce";
            /// <summary>
            /// Holds the same string as SpellCheckLanguageUSEnglish, so comparing a stored language
            /// against either gives the same result.
            /// </summary>
            public const string DEFAULTLANGUAGE = "en_US";
            public const string ScalingFactor = "App/ScalingFactor";
            public const string EnableLocknoteMode = "App/EnableLocknoteMode";
        }

        /// <summary>
        /// File names, plus the names of the settings that hold them. None of these contain
        /// slashes, unlike the settings keys.
        /// </summary>
        public static class Path
        {
            // Subscription file related settings
            public static readonly string WebSubscriptionFilePathKey = "SubscriptionFileURL";
            public static readonly string WebSubscriptionFileName = "SubscriptionFileName";
            public static readonly string DefaultWebSubscriptionFileName = "Settings.xml";
            public static readonly string LocalSettingsFileName = "WRITEit_Settings.xml";
            /// <summary>
            /// Composite format string whose {0} UserSettings fills with the Windows user name,
            /// giving one file per account.
            /// </summary>
            public static readonly string UserSettingsFileName = "WRITEit_{0}_User_Settings.xml";

            /// <summary>
            /// File name for the cached copy of the subscription file.
            /// </summary>
            public static readonly string CachedSubcriptionFileName = "WRITEit_SubscriptionFile_Cached.xml";
        }

        /// <summary>
        /// Plain key names, each paired with a Default value.
        /// </summary>
        public static class ApplicationUpdates
        {
            public const string AutoUpdateBaseURLName = "AutoUpdateBaseURL";
            public const string AutoUpdateXmlFileName = "AutoUpdateXmlFile";
            public const string AutoUpdateIntervalHours = "AutoUpdateIntervalHours";
            /// <summary>
            /// The trailing slash means a file name appended by plain concatenation lands inside
            /// this folder.
            /// </summary>
            public const string DefaultUpdateBaseUrl = "https://downloads.example/apps/WRITEit/Install/";
            public const string DefaultUpdateXMLFile = "Update-3.xml";
            public const string DefaultUpdateSetupFileName = "WRITEit-Setup.exe";
            public const string TempUpgradeFilename = "WRITE_F75549BD-375C-4CB2-8EA5-F348D459BC70_it.exe";
            public const string TempUpdateXMLFilename = "Update_F75549BD-375C-4CB2-8EA5-F348D459BC70.xml";
            public const string TempLanguageUpgradeFilename = "WRITEIT_LANGUPDATE_F75549BD-375C-4CB2-8EA5-F348D459BC70.zip";
            /// <summary>
            /// Paired with the AutoUpdateIntervalHours key; counted in hours, 24 is one check a
            /// day.
            /// </summary>
            public const int DefaultAutoUpdateInterval = 24;
            public const string DefaultReleaseNotesFileName = "WRITEit_Notes.txt";
            public const string WRITEitReleaseNotesFileName = "WRITEitReleaseNotesFileName";
        }

        /// <summary>
        /// Language data update keys, relative folder paths and file names.
        /// </summary>
        public static class LanguageUpdates
        {
            public const string LanguageUpdateBaseURLName = "LanguageUpdateBaseURL";
            public const string LanguageUpdateXmlFileName = "LanguageUpdateXmlFile";

            // default location for GardeTixs
            public const string RELATIVERESOURCEPATH = @"\Evritra\WRITEit\GardeTixs\resources\";
            /// <summary>
            /// These relative paths start with a backslash, so they are joined by concatenation to
            /// a base folder with no trailing separator; "C:\Data" plus this gives
            /// "C:\Data\Evritra\WRITEit\GardeTixs\cached\". Path.Combine would treat the leading
            /// backslash as a root and drop the base folder.
            /// </summary>
            public const string RELATIVECACHEDGARDETIXFILEPATH = @"\Evritra\WRITEit\GardeTixs\cached\";
            /// <summary>
            /// Has a backslash on both sides, so it joins two parts by concatenation. "C:\Data" +
            /// this + "GardeTix.xml" gives "C:\Data\GardeTixs\GardeTix.xml".
            /// </summary>
            public const string GARDETIXFOLDERNAME = @"\GardeTixs\";
            /// <summary>
            /// Has no trailing backslash, unlike the two paths above, so a separator must be added
            /// before a file name.
            /// </summary>
            public const string RELATIVEGARDETIXFOLDERPATH = @"\Evritra\WRITEit\GardeTixs";
            public const string DEFAULTGARDETIXXMLFILENAME = "GardeTix.xml";
            public const string CACHEDGARDETIXXMLFILENAME = "GardeTix_Cached.xml";
            /// <summary>
            /// Plain names with no separators, suited to Path.Combine.
            /// </summary>
            public const string VERSIONFILENAME = "version.xml";
            public const string STAGINGFOLDERNAME = "staging";
        }

        /// <summary>
        /// Toast notification paths and keys. Slash-separated entries are settings keys; plain ones
        /// are setting names with defaults alongside.
        /// </summary>
        public static class Notification
        {
            /// <summary>
            /// No leading backslash, unlike the GardeTixs paths, so this one suits Path.Combine,
            /// and plain concatenation needs a separator first.
            /// </summary>
            public const string RelativeNotificationFolder = @"Evritra\WRITEit\ToastNotification\";
            public const string CachedToastMessageFileName = @"ToastMessages.cache";
            public const string CachedNotificationXmlFileName = "Notification_Cached.xml";
            public const string NotificationFileURL = "NotificationFileURL";
            public const string NotificationFileName = "NotificationFileName";
            public const string DefaultNotificationBaseUrl = @"https://downloads.example/apps/WRITEit/Notification/";
            public const string DefaultNotificationFileName = "Notification.xml";
            public const string LastNotificationUpdateTime = "Notification/LastNotificationTime";
            public const string LastNotificationCheckTime = "Notification/LastNotificationCheckTime";
            public const string NotificationReminderEnabled = "Notification/IsNotificationReminderNeeded";
            public const string LapsedReminderAttempts = "Notification/LapsedReminderAttempts";
            /// <summary>
            /// Plain setting name for the number of reminder attempts, paired with a default of 2
            /// below.
            /// </summary>
            public const string NotificationReminderAttempts = "NotificationReminderAttempts";
            public const int DefaultNotificationReminderAttempts = 2;
            public const string NotificationScheduleIntervalHours = "NotificationIntervalHours";
            /// <summary>
            /// 168 hours is 7 × 24, one week between scheduled checks.
            /// </summary>
            public const int DefaultNotificationScheduleIntervalHours = 168;
        }

        /// <summary>
        /// Onion skin save options, all under the OnionSkin element.
        /// </summary>
        public static class OnionSkin
        {
            public const string SaveLocation = "OnionSkin/SaveLocation";
            public const string SaveOnExit = "OnionSkin/SaveOnExit";
            public const string SaveWorkDoNotShow = "OnionSkin/SaveWorkDoNotShow";
        }

        // Settings that are read at WRITEit load time
        public static class UI
        {
            /// <summary>
            /// Pen button function keys. The first segment groups the UI keys by area: Pen, Cursor,
            /// PenMenu, TextRecognition, CommandGesture, Canvas and Touch.
            /// </summary>
            public const string EraserButtonFunction = "Pen/EraserButtonFunction";
            public const string PrimaryButtonFunction = "Pen/PrimaryButtonFunction";
            public const string SecondaryButtonFunction = "Pen/SecondaryButtonFunction";

            /// <summary>
            /// Onion skin opacity is stored under Pen, not under the OnionSkin element used above.
            /// </summary>
            public const string OnionSkinOpacity = "Pen/OnionSkinOpacity";
            
            public const string PenStrokeColor = "Pen/StrokeColor";
            public const string HighlighterColor = "Pen/HighlighterColor";
            /// <summary>
            /// Thickness values read through XmlDataManager are parsed with the invariant culture
            /// first, so "2.5" reads as 2.5.
            /// </summary>
            public const string PenStrokeThickness = "Pen/StrokeThickness";
            public const string HighlighterThickness = "Pen/HighlighterThickness";
            public const string PenCommandStrokeColor = "Pen/CommandStrokeColor";

            /// <summary>
            /// Rendering method keys come in a pen and finger pair.
            /// </summary>
            public const string StrokeRenderingMethodPen = "Pen/StrokeRenderingMethodPen";
            public const string StrokeRenderingMethodFinger = "Pen/StrokeRenderingMethodFinger";

            /// <summary>
            /// Switches for pen events, the barrel button and the pen menu.
            /// </summary>
            public const string RegisterForPenEvents = "Pen/RegisterForPenEvents";
            public const string IgnorePenBarrelButton = "Pen/IgnorePenBarrelButton";
            public const string DisablePenMenu = "Pen/DisablePenMenu";
            public const string CollapsePenMenu = "Pen/CollapsePenMenu";

            /// <summary>
            /// Cursor keys live under the Cursor element, not under Pen.
            /// </summary>
            public const string PenCursor = "Cursor/PenCursor";
            public const string CursorColor = "Cursor/CursorColor";
            public const string CursorThickness = "Cursor/CursorThickness";

            /// <summary>
            /// The pen menu position is stored as two separate keys, one for X and one for Y.
            /// </summary>
            public const string PenMenuSavedX = "PenMenu/SavedX";
            public const string PenMenuSavedY = "PenMenu/SavedY";
            public const string PenMenuDrawerIsClosed = "PenMenu/DrawerIsClosed";

            // Text recognition settings
            public const string EnableOCRPreview = "TextRecognition/EnableOCRPreview";
            /// <summary>
            /// OCR preview keys sit under TextRecognition, alongside the word-count value and key
            /// that follow.
            /// </summary>
            public const string EnableMaxWordsBufferInPreview = "TextRecognition/EnableMaxWordsBufferInPreview";
            // initial number of words viewed in OCR preview
            public const int DEFAULTMAXWORDSINPREVIEW = 100;
            // remember how many words you have viewed in OCR preview (buffer)
            public const string MaxWordsViewedInPreview = "TextRecognition/MaxWordsViewedInPreview";
            /// <summary>
            /// Image insertion, selection, focus and OCR keys, all under TextRecognition.
            /// </summary>
            public const string AllowInsertImage = "TextRecognition/AllowInsertImage";
            public const string AlwaysUseMouseSelect = "TextRecognition/AlwaysUseMouseSelect";
            public const string SetFocusUsingInterpolation = "TextRecognition/SetFocusUsingInterpolation";
            public const string OCRPreviewOpenMode = "TextRecognition/OCRPreviewOpenMode";
            public const string OCRLanguage = "TextRecognition/OCRLanguage";
            public const string OCREngine = "TextRecognition/OCREngine";

            /// <summary>
            /// Auto-conversion delays come in pen and finger pairs, each with a normal and a short
            /// variant.
            /// </summary>
            public const string EnableStrokeAutoConversion = "TextRecognition/EnableStrokeAutoConversion";
            public const string TimeDelayConvertAllStrokesPen = "TextRecognition/TimeDelayConvertAllStrokesPen";
            public const string ShortTimeDelayConvertAllStrokesPen = "TextRecognition/ShortTimeDelayConvertAllStrokesPen";
            public const string TimeDelayConvertAllStrokesFinger = "TextRecognition/TimeDelayConvertAllStrokesFinger";
            public const string ShortTimeDelayConvertAllStrokesFinger = "TextRecognition/ShortTimeDelayConvertAllStrokesFinger";

            /// <summary>
            /// Magnifier zone sizes as initial and final width and height pairs, followed by the
            /// animation time and the factor.
            /// </summary>
            public const string MagZoneWidthInitial = "TextRecognition/MagZoneWidthInitial";
            public const string MagZoneWidthFinal = "TextRecognition/MagZoneWidthFinal";
            public const string MagZoneHeightInitial = "TextRecognition/MagZoneHeightInitial";
            public const string MagZoneHeightFinal = "TextRecognition/MagZoneHeightFinal";
            public const string MagAnimationTimeMS = "TextRecognition/MagAnimationTimeMS";
            public const string MagFactor = "TextRecognition/MagFactor";  // smaller number is more "zoomed"

            public const string ShowAutoConvertTimeDelay = "TextRecognition/ShowAutoConvertTimeDelay";
            public const string AutoConvertTimeDelayValuesPen = "TextRecognition/AutoConvertTimeDelayValuesPen";
            public const string AutoConvertTimeDelayValuesFinger = "TextRecognition/AutoConvertTimeDelayValuesFinger";
            public const string AutoConverShowTips = "TextRecognition/AutoConverShowTips";

            /// <summary>
            /// The command gesture keys all share the CommandGesture element.
            /// </summary>
            public const string TimeDelayCommandProcessing = "CommandGesture/TimeDelayCommandProcessing";

            /// <summary>
            /// Tap, hold, multi-tap and stroke-hold timing and threshold keys follow.
            /// </summary>
            public const string CommandGestureDisambiguationMode = "CommandGesture/CommandGestureDisambiguationMode";
            public const string CommandGesturesEnabled = "CommandGesture/CommandGesturesEnabled";
            public const string TimeDelayHideIndicatorsAfterTapToShow = "CommandGesture/TimeDelayHideIndicatorsAfterTapToShow";
            public const string TapTimerInterval = "CommandGesture/TapTimerInterval";
            public const string HoldTimerInterval = "CommandGesture/HoldTimerInterval";
            public const string StrokeHoldTimerInterval = "CommandGesture/StrokeHoldTimerInterval";
            public const string StrokeHoldStrokeLengthSquaredMinimum = "CommandGesture/StrokeHoldStrokeLengthSquaredMinimum";
            public const string StrokeHoldDistanceSquaredThreshold = "CommandGesture/StrokeHoldDistanceSquaredThreshold";
            public const string MultiTapTimerInterval = "CommandGesture/MultiTapTimerInterval";
            public const string MultiTapMovementThreshold = "CommandGesture/MultiTapMovementThreshold";
            
            public const string BackspaceGestureEnabled = "CommandGesture/BackspaceGestureEnabled";

            /// <summary>
            /// Canvas appearance keys. Border color is stored as BorderColor, without the Canvas
            /// prefix the constant name carries.
            /// </summary>
            public const string CanvasColor = "Canvas/CanvasColor";
            public const string CanvasPadding = "Canvas/CanvasPadding";
            public const string CanvasOpacity = "Canvas/CanvasOpacity";
            public const string CanvasHeightOffset = "Canvas/CanvasHeightOffset";
            public const string CanvasWidthOffset = "Canvas/CanvasWidthOffset";
            public const string CanvasBorderColor = "Canvas/BorderColor";
            public const string CanvasBorderThickness = "Canvas/BorderThickness";
            public const string CanvasFieldBorderColor = "Canvas/FieldBorderColor";
            public const string CanvasFieldBorderThicknessInactive = "Canvas/FieldBorderThicknessInactive";
            /// <summary>
            /// Inactive and active field border thickness are separate keys.
            /// </summary>
            public const string CanvasFieldBorderThicknessActive = "Canvas/FieldBorderThicknessActive";
            public const string WriteableIndicatorFocusedOnly = "Canvas/WriteableIndicatorFocusedOnly";
            public const string WriteableIndicatorConditionPen = "Canvas/WriteableIndicatorConditionPen"; //"W:H:S" - W=Width H=Height S=Score of two OR'd conditions
            /// <summary>
            /// Finger counterpart of the pen condition above.
            /// </summary>
            public const string WriteableIndicatorConditionFinger = "Canvas/WriteableIndicatorConditionFinger";

            /// <summary>
            /// Touch keys under the Touch element.
            /// </summary>
            public const string ShowFingerModeInSettings = "Touch/ShowFingerModeInSettings";
            public const string ShowTapDetector = "Touch/ShowTapDetector";
            public const string TimeDelayHideUIAfterTouch = "Touch/TimeDelayHideUIAfterTouch";

            /// <summary>
            /// TouchMode sits in the same Touch element as the keys above.
            /// </summary>
            public const string TouchMode = "Touch/TouchMode";

            /// <summary>
            /// Opt-in keys. OptInBoot is stored as OnBoot, not Boot.
            /// </summary>
            public const string OptInAccept = "OptIn/Accept";
            public const string OptInBoot = "OptIn/OnBoot";
            /// <summary>
            /// The identity switch is stored as IsEnabled under its own element.
            /// </summary>
            public const string EvritraIdEnabled = "EvritraId/IsEnabled";
        }
    }
}
