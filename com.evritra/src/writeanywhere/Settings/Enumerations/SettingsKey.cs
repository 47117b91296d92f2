/*
 * Names each setting the settings chain stores, and gives as its Description the key it is stored
 * under. A member written as equal to an earlier one is an alias: it has that member's number, so
 * at run time nothing tells which name a caller wrote. Each alias repeats its target's
 * Description, so a lookup by value lands on the same key. A member with no explicit value takes
 * the previous member's number plus one, so None is 0, DebugLogFileName 1 and LogPath 2, and an
 * alias does not advance the count.
 */
using System.ComponentModel;

namespace com.evritra.writeanywhere.Settings.Enumerations
{
    /// <summary>
    /// Names of the settings. The store's key is the member's Description ("Section/Name"), read
    /// as "Settings/Section/Name" in the XML levels. Several parts name one setting differently:
    /// such names are set equal to the first name, so they share the stored value, the reset keep
    /// list and the property name of change events.
    /// </summary>
    public enum SettingsKey
    {
        /// <summary>No setting; default(SettingsKey) stands on the reset keep list.</summary>
        None = 0,

        // Log
        [Description("Log/DebugLogFileName")] DebugLogFileName,
        /// <summary>
        /// Adding a member in the middle shifts every later number by one, while the keys, taken
        /// from the Descriptions, stay as they are.
        /// </summary>
        [Description("Log/LogPath")] LogPath,
        [Description("Log/LoggingLevel")] LoggingLevel,
        [Description("Log/LogFileLineLength")] LogFileLineLength,
        /// <summary>
        /// The key keeps the dot of ClientSettingsProvider.ServiceUri. A C# name cannot hold a dot,
        /// so the member name has an underscore there.
        /// </summary>
        [Description("Log/ClientSettingsProvider.ServiceUri")] ClientSettingsProvider_ServiceUri,

        // Window classes
        [Description("WindowClassConfiguration/ExcludeOverlays")] EXCLUDED_WINDOWS,
        [Description("WindowClassConfiguration/SpecialOverlays")] SpecialWindows,
        /// <summary>
        /// EXCLUDED_WINDOWS is 6 and SpecialWindows is 7. SPECIAL_WINDOWS = SpecialWindows is also
        /// 7, and WindowConditions after it takes 7 + 1 = 8, so an alias placed right after its
        /// target leaves the count unchanged.
        /// </summary>
        [Description("WindowClassConfiguration/SpecialOverlays")] SPECIAL_WINDOWS = SpecialWindows,
        [Description("WindowClassConfiguration/WindowConditions")] WindowConditions,
        [Description("WindowClassConfiguration/WindowConditions")] WINDOW_CONDITIONS = WindowConditions,
        /// <summary>
        /// This key is one level below the WindowConditions key and is read as
        /// Settings/WindowClassConfiguration/WindowConditions/WindowCondition, not in the two-part
        /// Section/Name form.
        /// </summary>
        [Description("WindowClassConfiguration/WindowConditions/WindowCondition")] WindowCondition,

        // Pen
        [Description("Pen/EraserButtonFunction")] EraserButtonFunction,
        [Description("Pen/PrimaryButtonFunction")] PrimaryButtonFunction,
        [Description("Pen/SecondaryButtonFunction")] SecondaryButtonFunction,
        /// <summary>
        /// The name in the key (OnionSkinOpacity) is not the member's name. Only the Description
        /// decides which stored value this member reads and writes.
        /// </summary>
        [Description("Pen/OnionSkinOpacity")] InkOpacity,
        /// <summary>
        /// An alias set equal to a member further back would make the next plain member take that
        /// older number plus one. That number already belongs to another member, so the two
        /// settings would become one value.
        /// </summary>
        [Description("Pen/OnionSkinOpacity")] AnnotationOpacity = InkOpacity,
        [Description("Pen/StrokeColor")] PenStrokeColor,
        [Description("Pen/StrokeColor")] INKSTROKE_COLOR = PenStrokeColor,
        [Description("Pen/StrokeColor")] AnnotationColor = PenStrokeColor,
        /// <summary>
        /// PenStrokeColor and its three aliases are one value. Two switch cases on PenStrokeColor
        /// and AnnotationColor do not compile, and a dictionary keyed by SettingsKey holds a single
        /// entry for all four.
        /// </summary>
        [Description("Pen/StrokeColor")] writeIt_defaultPenColor = PenStrokeColor,
        [Description("Pen/HighlighterColor")] HighLightColor,
        [Description("Pen/HighlighterColor")] AnnotationHighlightColor = HighLightColor,
        [Description("Pen/StrokeThickness")] STROKE_WIDTH,
        [Description("Pen/StrokeThickness")] AnnotationThickness = STROKE_WIDTH,
        [Description("Pen/StrokeThickness")] writeIt_defaultPenHeight = STROKE_WIDTH,
        [Description("Pen/HighlighterThickness")] AnnotationHighlightThickness,
        [Description("Pen/CommandStrokeColor")] COMMANDSTROKE_COLOR,
        [Description("Pen/CommandStrokeColor")] writeIt_defaultCommandPenColor = COMMANDSTROKE_COLOR,
        [Description("Pen/StrokeRenderingMethodPen")] StrokeRenderingMethodPen,
        [Description("Pen/StrokeRenderingMethodPen")] STROKE_RENDERING_METHOD_PEN = StrokeRenderingMethodPen,
        [Description("Pen/StrokeRenderingMethodFinger")] StrokeRenderingMethodFinger,
        [Description("Pen/StrokeRenderingMethodFinger")] STROKE_RENDERING_METHOD_FINGER = StrokeRenderingMethodFinger,
        [Description("Pen/IgnorePenBarrelButton")] IgnorePenBarrelButton,
        [Description("Pen/DisablePenMenu")] com_evritra_writeHub_app_settings_optOutPenMenu,

        // Pen menu
        [Description("PenMenu/SavedX")] com_evritra_writeHub_app_settings_penMenu_left,
        [Description("PenMenu/SavedY")] com_evritra_writeHub_app_settings_penMenu_top,
        /// <summary>
        /// Stored as PenMenu/DrawerIsClosed. A search of the settings files for the member name
        /// finds nothing; a search for the Description's name part does.
        /// </summary>
        [Description("PenMenu/DrawerIsClosed")] AnnotationUserHasClickedExpander,
        [Description("PenMenu/NotesModeSavedX")] NotesMode_PenMenu_X_Position,
        [Description("PenMenu/NotesModeSavedY")] NotesMode_PenMenu_Y_Position,

        // Cursor
        [Description("Cursor/PenTipLooksLike")] PenTip_Looks_Like,

        // Text recognition
        [Description("TextRecognition/EnableOCRPreview")] OCRPreviewEnabled,
        [Description("TextRecognition/EnableOCRPreview")] SHOW_INKTRANSLATOR_FLOATER = OCRPreviewEnabled,
        [Description("TextRecognition/MaxWordsViewedInPreview")] OCRPreviewInRange,
        [Description("TextRecognition/MaxWordsViewedInPreview")] AUTO_CONVERT_BUFFER_SIZE = OCRPreviewInRange,
        [Description("TextRecognition/OCRPreviewOpenMode")] OCRPreviewOpeningPosition,
        [Description("TextRecognition/OCRPreviewOpenMode")] OCR_FLOATER_LOCATION = OCRPreviewOpeningPosition,
        [Description("TextRecognition/OCRPreviewOpenMode")] InkPlacement = OCRPreviewOpeningPosition,
        [Description("TextRecognition/OCRPreviewOpenMode")] RecognizedStringPreview_Position = OCRPreviewOpeningPosition,
        /// <summary>
        /// Five names share TextRecognition/OCRPreviewOpenMode, InkPlacement and GestureOrientation
        /// among them. A value written through any of them is what the other four read.
        /// </summary>
        [Description("TextRecognition/OCRPreviewOpenMode")] GestureOrientation = OCRPreviewOpeningPosition,
        [Description("TextRecognition/OCRLanguage")] OCRLanguage,
        [Description("TextRecognition/OCRLanguage")] RECO_LANGUAGE = OCRLanguage,
        [Description("TextRecognition/OCRLanguage")] OCR_CurrentLanguageCode = OCRLanguage,
        /// <summary>
        /// A language written through UserLanguage is what OCRLanguage, RECO_LANGUAGE and
        /// OCR_CurrentLanguageCode read next, since all four are one value with one key.
        /// </summary>
        [Description("TextRecognition/OCRLanguage")] UserLanguage = OCRLanguage,
        [Description("TextRecognition/OCREngine")] OCREngine,
        [Description("TextRecognition/OCREngine")] OcrEngine = OCREngine,
        [Description("TextRecognition/EnableStrokeAutoConversion")] StrokesAutoConvert,
        [Description("TextRecognition/EnableStrokeAutoConversion")] AUTO_CONVERT = StrokesAutoConvert,
        [Description("TextRecognition/EnableStrokeAutoConversion")] AutoConvert = StrokesAutoConvert,
        /// <summary>
        /// TexetConvertTimeout, AUTO_CONVERT_TIMEDELAY and AutoConvertTimeDelayPen are one value
        /// under the pen delay key.
        /// </summary>
        [Description("TextRecognition/TimeDelayConvertAllStrokesPen")] TexetConvertTimeout,
        [Description("TextRecognition/TimeDelayConvertAllStrokesPen")] AUTO_CONVERT_TIMEDELAY = TexetConvertTimeout,
        [Description("TextRecognition/TimeDelayConvertAllStrokesPen")] AutoConvertTimeDelayPen = TexetConvertTimeout,
        [Description("TextRecognition/TimeDelayConvertAllStrokesFinger")] TexetConvertTimeoutFinger,
        [Description("TextRecognition/TimeDelayConvertAllStrokesFinger")] AUTO_CONVERT_TIMEDELAY_FINGER = TexetConvertTimeoutFinger,
        [Description("TextRecognition/TimeDelayConvertAllStrokesFinger")] AutoConvertTimeDelayTouch = TexetConvertTimeoutFinger,
        /// <summary>
        /// The two short delays are separate keys with no aliases, apart from the longer pen and
        /// finger delays above.
        /// </summary>
        [Description("TextRecognition/ShortTimeDelayConvertAllStrokesPen")] ShortTexetConvertTimeout,
        [Description("TextRecognition/ShortTimeDelayConvertAllStrokesFinger")] ShortTexetConvertTimeoutFinger,
        [Description("TextRecognition/AllowInsertImage")] CONVERT_IMAGES_TO_TEXT,
        [Description("TextRecognition/AllowInsertImage")] OCRPreviewAlwaysAllowImage = CONVERT_IMAGES_TO_TEXT,
        [Description("TextRecognition/ShowAutoConvertTimeDelay")] ENABLE_AUTOCONVERT_TIMEDELAY,
        [Description("TextRecognition/ShowAutoConvertTimeDelay")] Internal_ShowAutoConvertTimeDelayInSettings = ENABLE_AUTOCONVERT_TIMEDELAY,
        [Description("TextRecognition/AutoConvertTimeDelayValuesPen")] AutoConvertTimeDelayValuesPen,
        [Description("TextRecognition/AutoConvertTimeDelayValuesPen")] AUTO_DELAY_PEN = AutoConvertTimeDelayValuesPen,
        [Description("TextRecognition/AutoConvertTimeDelayValuesFinger")] AutoConvertTimeDelayValuesFinger,
        [Description("TextRecognition/AutoConvertTimeDelayValuesFinger")] AUTO_DELAY_FINGER = AutoConvertTimeDelayValuesFinger,
        /// <summary>
        /// The key is spelled AutoConverShowTips. Changing that spelling makes a new key, under
        /// which a value already saved is not read.
        /// </summary>
        [Description("TextRecognition/AutoConverShowTips")] ShowAutoConversionTip,
        [Description("TextRecognition/ProcessGapSeconds")] process_gap_seconds,

        // Command gestures
        [Description("CommandGesture/TimeDelayCommandProcessing")] com_evritra_syncengine_ingestion_time_out,
        [Description("CommandGesture/CommandGestureDisambiguationMode")] CommandGestureDisambiguationMode,
        [Description("CommandGesture/CommandGestureDisambiguationMode")] COMMAND_GESTURE_DISAMBIGUATION_MODE = CommandGestureDisambiguationMode,
        /// <summary>
        /// LassoHoldSettings is a third name for the disambiguation mode, not a setting of its own.
        /// </summary>
        [Description("CommandGesture/CommandGestureDisambiguationMode")] LassoHoldSettings = CommandGestureDisambiguationMode,
        [Description("CommandGesture/CommandGesturesEnabled")] GesturesEnabled,
        [Description("CommandGesture/CommandGesturesEnabled")] ENABLE_INK_GESTURES = GesturesEnabled,
        [Description("CommandGesture/TimeDelayHideIndicatorsAfterTapToShow")] TIME_DELAY_SHOW_INDICATORS_AFTER_TAP,
        [Description("CommandGesture/TimeDelayHideIndicatorsAfterTapToShow")] IndicatorOffTimerMs = TIME_DELAY_SHOW_INDICATORS_AFTER_TAP,
        [Description("CommandGesture/TapTimerInterval")] TAP_TIMER_THRESHOLD_INTERVAL,
        [Description("CommandGesture/HoldTimerInterval")] HOLD_TIMER_THRESHOLD_INTERVAL,
        [Description("CommandGesture/StrokeHoldTimerInterval")] STROKE_HOLD_TIMER_THRESHOLD_INTERVAL,
        [Description("CommandGesture/StrokeHoldStrokeLengthSquaredMinimum")] STROKE_HOLD_STROKE_LENGTH_SQUARED_MINIMUM,
        [Description("CommandGesture/StrokeHoldDistanceSquaredThreshold")] STROKE_HOLD_DISTANCE_SQUARED_THRESHOLD,
        [Description("CommandGesture/MultiTapTimerInterval")] MULTI_TAP_TIMER_INTERVAL,
        [Description("CommandGesture/MultiTapMovementThreshold")] MULTI_TAP_MOVEMENT_THRESHOLD,
        [Description("CommandGesture/BackspaceGestureEnabled")] BACKSPACE_GESTURE_ENABLED,

        // Canvas and writeable indicators
        [Description("Canvas/CanvasColor")] SettingsCanvasBackgroundColorString,
        [Description("Canvas/CanvasOpacity")] SettingsCanvasBackgroundOpacity,
        [Description("Canvas/BorderColor")] SettingsCanvasBorderColorString,
        [Description("Canvas/BorderThickness")] SettingsCanvasBorderThickness,
        [Description("Canvas/FieldBorderColor")] _WriteReady_IndicatorInskecapeColor_String,
        [Description("Canvas/FieldBorderThicknessInactive")] _WriteReady_IndicatorUnderscoreThickness_Double,
        [Description("Canvas/FieldBorderThicknessActive")] _WriteReady_IndicatorOutlineThickness_Double,
        [Description("Canvas/WriteableIndicatorFocusedOnly")] ShowSingleFocusedIndicatorOnly,
        [Description("Canvas/WriteableIndicatorConditionPen")] WRITEABLE_INDICATOR_CONDITION_PEN,
        [Description("Canvas/WriteableIndicatorConditionFinger")] WRITEABLE_INDICATOR_CONDITION_FINGER,
        [Description("Canvas/FirstTimeIndicator")] FirstTimeIndicator,
        /// <summary>
        /// SEG_Color stands among the Canvas entries, but its key is in the EditBubble section. The
        /// section comes from the Description, not from where a member sits in the enum.
        /// </summary>
        [Description("EditBubble/SegmentColor")] SEG_Color,

        // Touch
        [Description("Touch/TouchMode")] TouchMode,
        [Description("Touch/TouchMode")] TOUCH_MODE = TouchMode,
        [Description("Touch/TouchMode")] FingerModeDefault = TouchMode,
        [Description("Touch/ShowFingerModeInSettings")] ShowFingerModeInSettings,
        [Description("Touch/ShowFingerModeInSettings")] SHOW_PROPS = ShowFingerModeInSettings,
        /// <summary>
        /// SHOW_PROPS and Internal_ShowInputMethod read the same flag as ShowFingerModeInSettings.
        /// </summary>
        [Description("Touch/ShowFingerModeInSettings")] Internal_ShowInputMethod = ShowFingerModeInSettings,
        [Description("Touch/ShowTapDetector")] ENABLE_CUSTOM_TAP,
        [Description("Touch/ShowTapDetector")] Internal_LaunchTapSettings = ENABLE_CUSTOM_TAP,
        [Description("Touch/TimeDelayHideUIAfterTouch")] MouseTouchMillisecondDelay,

        // OSK, metrics, opt-in
        [Description("OSK/IsEnabled")] OSK,
        [Description("Metrics/IsEnabled")] IsMetricsEnabled,
        /// <summary>
        /// MetricsOn is IsMetricsEnabled under another name; both are Metrics/IsEnabled.
        /// </summary>
        [Description("Metrics/IsEnabled")] MetricsOn = IsMetricsEnabled,
        [Description("OptIn/Accept")] OptInAccept,
        /// <summary>
        /// OptInAccept and AppOptInDate share one key, although the names suggest a flag and a
        /// date. What is stored there is set by whichever code writes it, not by the name it uses.
        /// </summary>
        [Description("OptIn/Accept")] AppOptInDate = OptInAccept,
        [Description("OptIn/OnBoot")] OptInBoot,
        [Description("OptIn/OnBoot")] AppOnBoot = OptInBoot,
        /// <summary>
        /// Three names, AutoRun among them, are the one OptIn/OnBoot value.
        /// </summary>
        [Description("OptIn/OnBoot")] AutoRun = OptInBoot,

        // Tutorial
        [Description("Tutorial/TutorialDoNotShowAgain")] TutorialDoNotShowAgain,
        [Description("Tutorial/TutorialDoNotShowAgain")] ShowTutorial = TutorialDoNotShowAgain,
        [Description("Tutorial/TutorialDoNotShowAgain")] Tutorial_Show = TutorialDoNotShowAgain,
        [Description("Tutorial/TutorialDoNotShowAgain")] TutorialShowTimes = TutorialDoNotShowAgain,
        /// <summary>
        /// Five names, ShowTutorial and TutorialShowTimes among them, read and write
        /// Tutorial/TutorialDoNotShowAgain. A write under one name replaces what a reader under
        /// another name gets.
        /// </summary>
        [Description("Tutorial/TutorialDoNotShowAgain")] TutorialPromptSequence = TutorialDoNotShowAgain,

        // Updates
        [Description("AutoUpgrade/AutomaticAutoUpdateChecked")] AutoUpdateCheck,
        [Description("AutoUpgrade/AutomaticAutoUpdateChecked")] EnableAutoUpgradeCheck = AutoUpdateCheck,
        /// <summary>
        /// EnableAutoUpgradeCheck and AutoUpdate_Upgrade_Mode are aliases of AutoUpdateCheck, so
        /// both read AutoUpgrade/AutomaticAutoUpdateChecked.
        /// </summary>
        [Description("AutoUpgrade/AutomaticAutoUpdateChecked")] AutoUpdate_Upgrade_Mode = AutoUpdateCheck,
        [Description("AutoUpgrade/AutomaticUpdateCheckDateTime")] AutomaticUpdateCheckDateTime,
        [Description("AutoUpgrade/AutomaticUpdateCheckDateTime")] AutoUpdateTimerLastChecked = AutomaticUpdateCheckDateTime,
        [Description("AutoUpgrade/LastUpdatedVersion")] LastReleasedVersion,
        /// <summary>
        /// PreviousApplicationVersion and LastReleasedVersion both read
        /// AutoUpgrade/LastUpdatedVersion.
        /// </summary>
        [Description("AutoUpgrade/LastUpdatedVersion")] PreviousApplicationVersion = LastReleasedVersion,
        [Description("AutoUpgrade/IsUpdatedTriggered")] IsUpdatedTriggered,
        [Description("AutoUpgrade/IsUpdatedTriggered")] ApplicationUpdated = IsUpdatedTriggered,
        [Description("AutoUpgrade/NewApplicationVersion")] NewApplicationVersion,

        // App
        [Description("App/ShowUnsupportedMessage")] ShowUnsupportedMessage,
        /// <summary>
        /// WarningDaysForUnsupportedOSLanguage and the two aliases below read the keys of
        /// ShowUnsupportedMessage, ShowUnsupportedMessageTime and LastSystemCultureName, one alias
        /// each.
        /// </summary>
        [Description("App/ShowUnsupportedMessage")] WarningDaysForUnsupportedOSLanguage = ShowUnsupportedMessage,
        [Description("App/ShowUnsupportedMessageTime")] ShowUnsupportedMessageTime,
        [Description("App/ShowUnsupportedMessageTime")] UnsupportedOSLanguageDateWarned = ShowUnsupportedMessageTime,
        [Description("App/LastSystemCultureName")] LastSystemCultureName,
        [Description("App/LastSystemCultureName")] UnsupportedOSLanguageNameWarned = LastSystemCultureName,
        [Description("App/SendKeyInputTimeDelay")] SendKeyInputTimeDelay,
        [Description("App/DismissLowMemoryWarning")] DismissLowMemoryWarning,
        [Description("App/DismissLowMemoryWarning")] DisableLowMemoryMessage = DismissLowMemoryWarning,
        [Description("App/DisablePasswordNotifyOptOut")] PasswordNotification_opt_out,
        [Description("App/IsEnabledInSysTray")] EnableWriteIt,
        /// <summary>
        /// ENABLE_WRITEIT and EnableWriteIt are the one App/IsEnabledInSysTray flag.
        /// </summary>
        [Description("App/IsEnabledInSysTray")] ENABLE_WRITEIT = EnableWriteIt,
        [Description("App/HasBeenEnabledOnce")] HasBeenEnabledOnceAlready,
        [Description("App/Debug_GlobalHover")] Debug_GlobalHover,

        // Notes mode (OnionSkin)
        [Description("OnionSkin/SaveLocation")] Default_Live_Ink_Share_Path,
        [Description("OnionSkin/SaveLocation")] InputSavePath = Default_Live_Ink_Share_Path,
        /// <summary>
        /// InputSavePath and DefaultSaveLocation are aliases of Default_Live_Ink_Share_Path and
        /// read OnionSkin/SaveLocation.
        /// </summary>
        [Description("OnionSkin/SaveLocation")] DefaultSaveLocation = Default_Live_Ink_Share_Path,
        [Description("OnionSkin/SaveOnExit")] PromptToSaveWorkOnExitNotesMode,
        [Description("OnionSkin/SaveOnExit")] AutoSaveCanvas = PromptToSaveWorkOnExitNotesMode,
        /// <summary>
        /// This is the last member, so a new one appended after it takes this number plus one and
        /// collides with no earlier member.
        /// </summary>
        [Description("OnionSkin/SaveWorkDoNotShow")] PromptToSaveWorkOnExitNotesMode_DoNotShow,
    }
}
