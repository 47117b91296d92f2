namespace com.evritra.utilities.writeit.metrics
{
    /// <summary>
    /// Codes reported to analytics. Members without an explicit value are numbered by position,
    /// either from zero or from the previous explicit value. Inserting or reordering members
    /// therefore renumbers every later one.
    /// </summary>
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

            public enum AppStatusState
            {
                Open,
                Closed,
                Installed,
                Installed_PPI,
            };

            /// <summary>
            /// Members are ordered so the numeric value equals the count each one names, Zero = 0
            /// through Ten = 10. Reordering breaks that match.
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

            public enum BubbleHeightLevel
            {
                Right,
                Left,
            };

            public enum BubbleSelection
            {
                Dropdown_Only,      // Show the dropdown above the selected word but not the word menu
                Word_Replace,       // Show the dropdown and replace this word
                Word_Ignore,        // Show the dropdown and ignore this word
                Word_Dictionary,    // Show the dropdown and force this word into the dictionary
            };

            public enum BubbleStatus
            {
                Hidden,
                Active,
            };

            public enum CanvasActionType
            {
                Open, New, Save, Copy, Clip, View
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
            /// Values are explicit and 9 is unassigned. A new member without a value would take 14,
            /// after CanvasAction.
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
            /// Only AppUserID, MTM and AppStatus have explicit values, and the rest count up from
            /// them: Brand is 9, Locale 14, CanvasActionType 38. Codes 7 and 15 to 19 are unused. A
            /// member inserted anywhere shifts every code after it.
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
            };

            public enum HighlighterThickness
            {
                Thin,
                Medium,
                Thick,
            };

            /// <summary>
            /// Numbering starts at 1, so Gesture_Tab is 5 and default(InsertTextType) matches no
            /// member.
            /// </summary>
            public enum InsertTextType
            {
                Insert = 1,
                InsertTab,
                InsertEnt,
                Gesture_Return,
                Gesture_Tab
            };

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
            }

            public enum PenThickness
            {
                Thin,
                Medium,
                Thick,
            };

            public enum PenType
            {
                EMR,
                Active,
                Passive,
            };

            public enum SelfUpdateResult
            {
                Success,
                Failure,
            };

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
            /// False maps to Disable, true to Enable.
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
            /// Hand orientation is reported with BubbleHeightLevel values. False means left-handed
            /// and maps to Left.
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

            public static DeviceMode GetCurrentDeviceMode()
            {
                DeviceMode mode = DeviceMode.Tablet;

                return mode;
            }
        }
    }
}
