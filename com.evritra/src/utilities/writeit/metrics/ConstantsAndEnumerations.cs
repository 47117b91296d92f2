/*
 * Defines the fixed vocabulary the metrics code reports with: a few string constants, enumerations
 * whose names and numbers describe app states, events, settings, gestures and UI objects, and
 * three helpers that turn a boolean or the device state into one of those enumerations. Many
 * enumerations add extra names that reuse an earlier member's value, so several caller spellings
 * end up as one reported number. EventID and EventVariable set explicit numbers with gaps, so each
 * name keeps a set number regardless of its position.
 */
namespace com.evritra.utilities.writeit.metrics
{
    public static class ConstantsAndEnumerations
    {
        public static class Metrics
        {
            public const string AppName = "WRITEit";

            public const string AdobeReportSuite = "YOUR_ADOBE_REPORT_SUITE_ID";

            public const string OlympaReportSuite = "YOUR_OLYMPA_REPORT_SUITE_ID";

            public enum AppSource
            {
                Preload,
                Download,
            };

            /// <summary>
            /// Members number 0 to 4 in order. Because the aliases below share those numbers,
            /// converting a value such as 2 back to text with ToString may give either Installed or
            /// Install.
            /// </summary>
            public enum AppStatusState
            {
                Open,
                Closed,
                Installed,
                Installed_PPI,
                Uninstall,
                // Other names callers use for the same states.
                Install = Installed,
                STARTED = Open,
                Quit = Closed,
            };

            /// <summary>
            /// Each name's value equals the count it spells, 0 to 10, so casting an int setting
            /// straight to this type gives the matching name, e.g. (AutoConvertBufferSize)3 is
            /// Three.
            /// </summary>
            public enum AutoConvertBufferSize
            {
                Zero,
                One,
                Two,
                Three,
                Four,
                Five,
                Six,
                Seven,
                Eight,
                Nine,
                Ten
            };

            /// <summary>
            /// Holds hand orientation rather than a height; GetHandOrientationFromBool below is the
            /// only code here that produces it.
            /// </summary>
            public enum BubbleHeightLevel
            {
                Right,
                Left,
            };

            /// <summary>
            /// The four base members take 0 to 3; the three aliases reuse them, so Scratch is 0 and
            /// Suggestion is 1.
            /// </summary>
            public enum BubbleSelection
            {
                Dropdown_Only,      // Show the dropdown above the selected word but not the word menu
                Word_Replace,       // Show the dropdown and replace this word
                Word_Ignore,        // Show the dropdown and ignore this word
                Word_Dictionary,    // Show the dropdown and force this word into the dictionary
                // Other names callers use: a dictionary pick, a suggestion pick, a dropdown closed
                // without a pick.
                Dictionary = Word_Dictionary,
                Suggestion = Word_Replace,
                Scratch = Dropdown_Only,
            };

            public enum BubbleStatus
            {
                Hidden,
                Active,
                DeleteOnly,
                OCROFF,
                Shown = Active,
            };

            /// <summary>
            /// Saved is given Save's value, 2. A member added after it without an explicit value
            /// would take 3 and collide with Copy.
            /// </summary>
            public enum CanvasActionType
            {
                Open, New, Save, Copy, Clip, View,
                BeginOnionSkin, Clear, LAUNCHED, PenMenuButton, Entered, Exited, Cut, Clicked,
                Saved = Save,
            }

            public enum DebugValue
            {
                Y,
                N,
            };

            public enum DeviceMode
            {
                Tablet,
                Laptop,
                Tent,
                Stand,
            };

            public enum EnableValue
            {
                Enable,
                Disable,
            };

            /// <summary>
            /// Numbers are explicit and skip 9, so inserting a name never shifts an existing
            /// event's number.
            /// </summary>
            public enum EventID
            {
                AppStatusChange = 1,
                MetricsStatusChange = 2,
                SelfUpdate = 3,
                Exception = 4,
                SettingChange = 5,
                InsertText = 6,
                InsertGesture = 7,
                ObjectClick = 8,
                TutorialClick = 10,
                BubbleWordClick = 11,
                AppInstalled = 12,
                CanvasAction = 13,
            };

            /// <summary>
            /// Implicit members count up from the last explicit one: AppUserID to ReportedDate are
            /// 1 to 6, MTM to Locale 8 to 14, and AppStatus to CanvasActionType 20 to 38. Adding a
            /// name inside a run would shift every later number in that run.
            /// </summary>
            public enum EventVariable
            {
                AppUserID = 1,
                Debug,
                AppName,
                CollectedDate,
                CollectedAppVersion,
                ReportedDate,
                MTM = 8,
                Brand,
                SubBrand,
                Family,
                OSVersion,
                Country,
                Locale,
                AppStatus = 20,
                MetricsStatus,
                SelfUpdateVersions,
                SelfUpdateResult,
                ExceptionInfo,
                SettingName,
                SettingValue,
                AppSource,
                PenType,
                HostAppName,
                GestureType,
                InsertType,
                ObjectName,
                DeviceMode,
                NumWords,
                BubbleSelection,
                BubbleStatus,
                InkOnScreen,
                CanvasActionType,
            };

            public enum GestureType
            {
                Select,
                Return,
                Tab,
                Erase_all,
                Strikethrough,
                Backspace,
                Insert_space,
                Insert_text,
                Failure,
                LeftClick,
                BackspaceFromGesture,
                Drag,
                // Other names callers use for the same gestures.
                Selection = Select,
                Space = Insert_space,
                BigX = Erase_all,
                Enter = Return,
            };

            public enum HighlighterThickness
            {
                Thin,
                Medium,
                Thick,
                Small = Thin,
                Large = Thick,
            };

            /// <summary>
            /// Starts at 1, so Gesture_Tab is 5 and the default value 0 matches no name here. Every
            /// alias below resolves to one of those five numbers, e.g. TIMEOUT is 5.
            /// </summary>
            public enum InsertTextType
            {
                Insert = 1,
                InsertTab,
                InsertEnt,
                Gesture_Return,
                Gesture_Tab,
                // Other names callers use. The text output sends Enter after the text for
                // CONVERT_BUTTON and OVERWRITE_RESULT and Tab for TAB_BUTTON and TIMEOUT, so each
                // name takes the value of the insert it asks for.
                TextOnly = Insert,
                Text = Insert,
                Manual = Insert,
                Mouse = Insert,
                HOVER = Insert,
                InsertTextButton = Insert,
                TextAndTab = InsertTab,
                TAB_BUTTON = InsertTab,
                TextAndReturn = InsertEnt,
                CONVERT_BUTTON = InsertEnt,
                Return = Gesture_Return,
                Return_Word = Gesture_Return,
                OVERWRITE_RESULT = Gesture_Return,
                Tab_Word = Gesture_Tab,
                TIMEOUT = Gesture_Tab,
            };

            /// <summary>
            /// Base members take 0 to 13 in order; the aliases placed after
            /// ScrolledOutOfBufferNotFirstLine both resolve to Image, which is 1.
            /// </summary>
            public enum InsertType
            {
                Text,
                Image,
                Autoconvert_Out_Of_Range,	// < 80%
                Autoconvert_Word_Limit,		// Reached 12 currently
                Autoconvert_New_Line,
                Autoconvert_Return_Gesture,	// Start new line
                Dismiss,
                Insert_Return,
                Insert_Tab,
                Autoconvert_Tab_Gesture,
                TIMEOUT,
                Auto,
                ScrolledOutOfBuffer,
                ScrolledOutOfBufferNotFirstLine,
                // An image insert puts the ink on the clipboard and pastes it.
                PASTE = Image,
                AutostrokeToTextConversion = Image,
            }

            public enum ObjectName
            {
                Settings,
                Feedback,
                EnableWriteIt,
                DisableWriteIt,
                Tutorial,
                Tutorial_Launch,
                Tutorial_Skip,
                Tutorial_Finish,
                Help,
                Exit,
                PenSetting,
                HighlighterSetting,
                Eraser,
                EraseAllInk,
                OpacitySlider,
                BoundingBox,
                LaunchNewPage,
                LaunchSettings,
                OpenPenMenu,
                ClosePenMenu,
                AppLaunch,
                Canvas,
                NewCanvas_Systray,
                NewCanvas_Taskbar,
                NewCanvas_ToolbarDeskband,
                Undo,
                // DO NOT ADD MORE
                // Names callers use that have no counterpart above, then other names of the ones above.
                OptionsMenu,
                PenMenuSysTray,
                TrayWRITEitNote,
                WriteHub_PenMenu,
                GestureCheatSheet,
                GesturesHelpLink,
                OnionSkinNewNoteImageButton,
                OnionSkinNotesImageButton,
                InkingTool = PenSetting,
                Trash = EraseAllInk,
                Highlighter = HighlighterSetting,
                APPLICATION = AppLaunch,
                PENMENU = OpenPenMenu,
                Enabled = EnableWriteIt,
                Disabled = DisableWriteIt,
                SettingsButton = Settings,
                FeedbackButton = Feedback,
                TrayQuit = Exit,
                TrayNewCanvas = NewCanvas_Systray,
            }

            /// <summary>
            /// The upper-case names are the same three numbers, 0 to 2, as the mixed-case ones.
            /// </summary>
            public enum PenThickness
            {
                Thin,
                Medium,
                Thick,
                THIN = Thin,
                MEDIUM = Medium,
                THICK = Thick,
            };

            public enum PenType
            {
                EMR,
                Active,
                Passive,
                NoPen,
            };

            public enum SelfUpdateResult
            {
                Success,
                Failure,
            };

            /// <summary>
            /// Numbers run 0 to 14 in order, so HighlightColor (8) and HighlighterColor (13) are
            /// distinct values, as are HighlightThickness (9) and HighlighterThickness (14).
            /// </summary>
            public enum SettingControlName
            {
                ShowBubble,
                Autoconvert,
                AutoConvertBufferSize,
                InkGestures,
                InsertImage,
                HandOrientation,
                PenColor,
                PenThickness,
                HighlightColor,
                HighlightThickness,
                AutoConvertTimeDelay,
                Opacity,
                AutoSave,
                HighlighterColor,
                HighlighterThickness,
                // DO NOT ADD MORE
            };

            /// <summary>
            /// Maps true to Enable and false to Disable. Note that Enable is 0, so an unset
            /// EnableValue field reads as Enable, not Disable.
            /// </summary>
            public static EnableValue GetEnableValueFromBool( bool enabledBoolean )
            {
                EnableValue enableValue = EnableValue.Disable;

                if ( enabledBoolean )
                {
                    enableValue = EnableValue.Enable;
                }

                return enableValue;
            }

            /// <summary>
            /// Maps true to Right and false to Left, the orientation names BubbleHeightLevel holds.
            /// </summary>
            public static BubbleHeightLevel GetHandOrientationFromBool( bool isRightHanded )
            {
                BubbleHeightLevel handOrientation = BubbleHeightLevel.Left;

                if ( isRightHanded )
                {
                    handOrientation = BubbleHeightLevel.Right;
                }

                return handOrientation;
            }

            /// <summary>
            /// Returns Tablet on every call, whatever the hardware, since nothing inspects the
            /// device.
            /// </summary>
            public static DeviceMode GetCurrentDeviceMode()
            {
                DeviceMode mode = DeviceMode.Tablet;

                return mode;
            }
        }
    }
}
