/*
 * Builds the program's built-in settings from XML held in string fields of the class, so no file
 * on disk is needed. The constructor passes the next settings level and the location to
 * SettingsBase. Init then fills the _defaultEmptyXML frame with version 1.0, the general settings
 * block and the window rules block, encodes the result as UTF-8 and loads it into an
 * XmlDataManager stored in _dataManager. Get answers every read from that manager after prefixing
 * the key, while Set and ForceReload refuse every request, so this level is read-only. The static
 * CreateDefaultFile formats the same frame, full or with both blocks empty, and writes it to a
 * path.
 */
using System;
using System.IO;
using System.Text;

using com.evritra.utilities;
using com.evritra.writeanywhere.Settings.Enumerations;

namespace com.evritra.writeanywhere.Settings
{
    /// <summary>
    /// A settings level whose data comes only from the string fields at the bottom of this class.
    /// Those fields are parsed once, at construction, into _dataManager. The overrides below answer
    /// reads from that parsed copy and never write or reload, so what a caller sees here is fixed
    /// for the life of the object. The frame's {1} slot holds branches such as Pen, PenMenu,
    /// Cursor, TextRecognition, CommandGesture, Canvas, Touch, Log and App. The {2} slot holds one
    /// WindowClassConfiguration element with ExcludeOverlays, SpecialOverlays and WindowConditions.
    /// </summary>
    public class DefaultSettings : SettingsBase
    {
        //Initialize with the next level setting and the data location
        public DefaultSettings(SettingsBase nextLevelSettings, SettingsLocation location)
            : base(nextLevelSettings, location)
        {
            // Init runs only after the base constructor has finished, so whatever SettingsBase
            // sets up from nextLevelSettings and location already exists when the defaults are
            // parsed. Init catches every exception itself. A broken default block therefore never
            // makes this constructor throw: the object is still created, but IsSettingsLoaded is
            // not set by Init.
            Init();
        }

        /// <summary>
        /// Method to initialize the default value of the settings
        /// </summary>
        private void Init()
        {
            // Formatting, encoding and parsing all sit inside this try. A failure at any of these
            // steps skips the rest of the block, including the flag and the success log line, and
            // goes straight to the catch below.
            try
            {
                // String.Format fills the frame's three slots. {0} becomes 1.0 inside the version
                // attribute, {1} becomes the general settings block and {2} becomes the window
                // rules block. For example, the frame line holding {0} comes out as <Settings
                // version='1.0'>, and the first child after it is the Pen element. The two blocks
                // are passed as format arguments, not as part of the format string, so any braces
                // inside them are copied as they are and are not read as slots. In the result,
                // each WindowCondition attribute under SpecialOverlays, such as ForFolders or
                // ForChrome, matches the Name of a WindowCondition element under WindowConditions.
                // Renaming one of them means renaming the other.
                string formattedDefaultXmlData = String.Format(_defaultEmptyXML, "1.0", _defaultRegularSettingsXml, _defaultWindowConditionsXml);
                
                //Encodes the defaults file into a string in memory
                byte[] byteArray = Encoding.UTF8.GetBytes(formattedDefaultXmlData);

                // The stream covers the whole array, from offset 0 for byteArray.Length bytes, so
                // the data manager gets the complete document and nothing more. The bytes come
                // from Encoding.UTF8, which agrees with the encoding='utf-8' stated in the frame's
                // XML declaration.
                using (MemoryStream stream = new MemoryStream(byteArray, 0, byteArray.Length))
                {
                    // _dataManager is the only source that Get reads from, so it has to be
                    // assigned before this object answers any lookup. The stream is closed right
                    // after this statement. The manager must therefore have taken everything it
                    // needs from the stream while it was being constructed.
                    _dataManager = new XmlDataManager(stream);
                    // The flag is raised only when the manager was built without an exception. If
                    // the XmlDataManager constructor throws, control jumps to the catch and this
                    // assignment never runs.
                    IsSettingsLoaded = true;
                    // The using statement disposes the same stream again when the block is left,
                    // and disposing an already closed MemoryStream does not throw. Either call
                    // alone releases it, and the using also covers the path where an exception
                    // leaves the block early.
                    stream.Close();
                    // This message is logged only on the path where the manager was built and the
                    // flag was set. Its presence in the log therefore shows that the built-in
                    // defaults were loaded from the string.
                    DesktopLogger.WriteLine("DefaultSettings.Init(): Loaded default settings from string");
                }
            }
            catch (Exception ex)
            {
                // The inner try stops an exception thrown by the logger itself from leaving Init,
                // and with it the constructor. Such a second exception is dropped silently, so a
                // failed default load whose logging also fails leaves no record here.
                try
                {
                    DesktopLogger.WriteLine("Failed to initialize Default Settings.", ex);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Helper method to create an xml with specified file path with default values if required
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="withDefaultValues"></param>
        public static void CreateDefaultFile(string filePath,bool withDefaultValues)
        {
            //Encodes the default file to a string memory
            try
            {
                // Exactly one of the two branches below assigns byteArray, so it is always set
                // before the stream is built from it.
                byte[] byteArray;
                // When withDefaultValues is true, the file gets the same full document that Init
                // loads. When it is false, the file gets only the XML declaration and an empty
                // Settings root that still carries version 1.0.
                if (withDefaultValues)
                {
                    // This is the same format call as in Init: 1.0 goes into the version attribute
                    // and the two built-in blocks fill the body. A file made this way holds every
                    // default value, including the window rules, in the same layout that Get
                    // expects.
                    byteArray = Encoding.UTF8.GetBytes(String.Format(_defaultEmptyXML, "1.0", _defaultRegularSettingsXml, _defaultWindowConditionsXml));
                }
                else
                {
                    // Empty strings for {1} and {2} leave only the frame's own line breaks and
                    // indentation between the tags. The file then reads as the declaration,
                    // <Settings version='1.0'>, some whitespace, and </Settings>. It is
                    // well-formed XML with no setting elements, so every lookup against it finds
                    // nothing.
                    byteArray = Encoding.UTF8.GetBytes(String.Format(_defaultEmptyXML, "1.0", "", ""));
                }
                // XmlDataManager.CreateXmlFile is given a stream rather than text, so the encoded
                // bytes are wrapped in one that spans offset 0 to byteArray.Length, exactly as in
                // Init.
                using (MemoryStream stream = new MemoryStream(byteArray, 0, byteArray.Length))
                {
                    // filePath is passed on unchanged; this method checks nothing about it itself.
                    // Anything that this call, or the formatting and encoding above, throws ends
                    // in the catch below.
                    XmlDataManager.CreateXmlFile(filePath, stream);
                    // As in Init, this explicit Close and the disposal done by the using statement
                    // both release the same stream, and neither depends on the other.
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                // Every failure is logged and swallowed, so this method returns normally whether
                // or not the file was written. It gives the caller no result to test. Unlike Init,
                // the logging call here has no try of its own, so an exception thrown by the
                // logger does leave this method.
                DesktopLogger.WriteLine("Failed to create default settings file.", ex);
            }
        }

        /// <summary>
        /// This function is to get the value from the default settings.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">key ie. branch.item</param>
        /// <param name="value">key value</param>
        /// <returns>is the value retrieved successfuly</returns>
        protected override bool Get<T>(string key, ref T value)
        {
            // Every key is prefixed with Constants.Application.SettingsHeader as it stands, with
            // no separator added. Callers therefore pass keys relative to that header in the
            // branch.item form. For example, Pen.StrokeColor is looked up as the header followed
            // by Pen.StrokeColor, which in the built-in XML is the StrokeColor element under Pen
            // with the text #FF000000. The branch part is needed to tell apart names that appear
            // more than once: HighlighterThickness sits under both Pen and PenMenu, and IsEnabled
            // sits under OSK, EvritraId and Metrics. Reassigning key changes only the local
            // parameter, not the caller's string.
            key = Constants.Application.SettingsHeader + key;
            // Both the return value and whatever is written into value come straight from GetData.
            // This level adds no fallback of its own when a key is absent from the built-in XML.
            return _dataManager.GetData(key, ref value);
        }

        /// <summary>
        /// DefaultSettings do not provide setting capability
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected override bool Set<T>(string key, T value)
        {
            // Every write is refused. value is ignored and false is returned without touching
            // _dataManager, so the built-in defaults cannot be changed at runtime through this
            // level.
            return false;
        }

        /// <summary>
        /// DefaultSettings do not provide settings reload
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        protected override bool ForceReload(SettingsLocation location)
        {
            // The defaults are built from static strings in memory, so there is no outside source
            // to reload. false is returned for every location, and _dataManager is left exactly as
            // Init built it.
            return false;
        }

        //Default values of the regular settings
        private static readonly string _defaultRegularSettingsXml =
            "<Pen>\r\n" +
            "    <OnionSkinOpacity>0.75</OnionSkinOpacity>\r\n" +
            "    <EraserButtonFunction></EraserButtonFunction>\r\n" +
            "    <PrimaryButtonFunction></PrimaryButtonFunction>\r\n" +
            "    <SecondaryButtonFunction></SecondaryButtonFunction>\r\n" +
            "    <StrokeColor>#FF000000</StrokeColor>\r\n" +
            "    <!-- Change DEFAULT/YELLOW highlighter ARGB value here -->\r\n" +
            "    <HighlighterColor>#55FFFF00</HighlighterColor>\r\n" +
            "    <StrokeThickness>6</StrokeThickness>\r\n" +
            "    <HighlighterThickness>11</HighlighterThickness>\r\n" +
            "    <CommandStrokeColor>Red</CommandStrokeColor>\r\n" +
            "    <StrokeRenderingMethodPen>EvritraPressure</StrokeRenderingMethodPen>\r\n" +
            "    <StrokeRenderingMethodFinger>WindowsBezier</StrokeRenderingMethodFinger>\r\n" +
            "    <RegisterForPenEvents>true</RegisterForPenEvents>\r\n" +
            "    <IgnorePenBarrelButton>true</IgnorePenBarrelButton>\r\n" +
            "    <DisablePenMenu>false</DisablePenMenu>\r\n" +
            "  </Pen>\r\n" +
            "\r\n" +
            "  <PenMenu>\r\n" +
            "    <SavedX>0</SavedX>\r\n" +
            "    <SavedY>0</SavedY>\r\n" +
            "    <DrawerIsClosed>false</DrawerIsClosed>\r\n" +
            "    <HighlighterThickness>11</HighlighterThickness>\r\n" +
            "    <StrokeThickness>6</StrokeThickness>\r\n" +
            "    <OnionSkinOpacity>0.75</OnionSkinOpacity>\r\n" +
            "  </PenMenu>\r\n" +
            "\r\n" +
            "  <Cursor>\r\n" +
            "    <PenCursor>true</PenCursor>\r\n" +
            "    <CursorColor>Red</CursorColor>\r\n" +
            "    <CursorThickness>3</CursorThickness>\r\n" +
            "  </Cursor>\r\n" +
            "\r\n" +
            "  <!-- unused\r\n" +
            "  <Guideline>\r\n" +
            "    <Enabled>true</Enabled>\r\n" +
            "    <Space>40</Space>\r\n" +
            "  </Guideline>\r\n" +
            "  -->\r\n" +
            "\r\n" +
            "  <TextRecognition>\r\n" +
            "    <!-- unused <InputMode>pen</InputMode> -->\r\n" +
            "    <EnableOCRPreview>true</EnableOCRPreview>\r\n" +
            "    <EnableMaxWordsBufferInPreview>true</EnableMaxWordsBufferInPreview>\r\n" +
            "    <MaxWordsViewedInPreview>100</MaxWordsViewedInPreview>\r\n" +
            "\r\n" +
            "    //This provides flexibility while viewing the OCR preview control\r\n" +
            "    //For Left handed user this might be set to 'below'\r\n" +
            "    //For Right handed user this might be set to 'above'\r\n" +
            "    <OCRPreviewOpenMode>above</OCRPreviewOpenMode>\r\n" +
            "\r\n" +
            "    <OCRLanguage>en_US</OCRLanguage>\r\n" +
            "    <!-- Microsoft_Win_8, Microsoft_XP_Tablet, Microsoft_Auto (pick based on language), or GardeTix -->\r\n" +
            "    <OCREngine>Microsoft_Auto</OCREngine>\r\n" +
            "    <EnableStrokeAutoConversion>False</EnableStrokeAutoConversion>\r\n" +
            "    <TimeDelayConvertAllStrokesPen>1400</TimeDelayConvertAllStrokesPen>\r\n" +
            "    <TimeDelayConvertAllStrokesFinger>3000</TimeDelayConvertAllStrokesFinger>\r\n" +
            "    <ShortTimeDelayConvertAllStrokesPen>600</ShortTimeDelayConvertAllStrokesPen>\r\n" +
            "    <ShortTimeDelayConvertAllStrokesFinger>1500</ShortTimeDelayConvertAllStrokesFinger>\r\n" +
            "    <AllowInsertImage>true</AllowInsertImage>\r\n" +
            "    <SetFocusUsingInterpolation>false</SetFocusUsingInterpolation>\r\n" +
            "    <AlwaysUseMouseSelect>false</AlwaysUseMouseSelect>\r\n" +
            "\r\n" +
            "    <MagZoneWidthInitial>30</MagZoneWidthInitial>\r\n" +
            "    <MagZoneWidthFinal>140</MagZoneWidthFinal>\r\n" +
            "    <MagZoneHeightInitial>30</MagZoneHeightInitial>\r\n" +
            "    <MagZoneHeightFinal>60</MagZoneHeightFinal>\r\n" +
            "    <MagAnimationTimeMS>200</MagAnimationTimeMS>\r\n" +
            "    <MagFactor>3.0</MagFactor>\r\n" +
            "  \r\n" +
            "    <ShowAutoConvertTimeDelay>True</ShowAutoConvertTimeDelay>\r\n" +
            "    <AutoConvertTimeDelayValuesPen>800,1000,1200,1400,1600,1800</AutoConvertTimeDelayValuesPen>\r\n" +
            "    <AutoConvertTimeDelayValuesFinger>1800,2200,2600,3000,3400,3800</AutoConvertTimeDelayValuesFinger>\r\n" +
            "    <AutoConverShowTips>8</AutoConverShowTips>\r\n" +
            "  </TextRecognition>\r\n" +
            "\r\n" +
            "  <CommandGesture>\r\n" +
            "    <TimeDelayCommandProcessing>0</TimeDelayCommandProcessing>\r\n" +
            "    <TimeDelayHideIndicatorsAfterTapToShow>200</TimeDelayHideIndicatorsAfterTapToShow>\r\n" +
            "    <TapTimerInterval>160</TapTimerInterval>\r\n" +
            "    <HoldTimerInterval>600</HoldTimerInterval>\r\n" +
            "    \r\n" +
            "    <!-- Increase StrokeHoldTimerInterval to make active pens NOT lose strokes - but this causes longer gestures -->\r\n" +
            "    <StrokeHoldTimerInterval>500</StrokeHoldTimerInterval>\r\n" +
            "    <!-- StrokeHoldStrokeLengthSquaredMinimum = 0.3 for EMR pens, 0.2 for active pens -->\r\n" +
            "    <StrokeHoldStrokeLengthSquaredMinimum>0.2</StrokeHoldStrokeLengthSquaredMinimum><!--6^2 dips-->\r\n" +
            "    <!-- StrokeHoldDistanceSquaredThreshold = 1.0 for EMR pens, 0.667 for active pens -->\r\n" +
            "    <StrokeHoldDistanceSquaredThreshold>0.667</StrokeHoldDistanceSquaredThreshold><!--1^2 dips-->\r\n" +
            "    \r\n" +
            "    <MultiTapTimerInterval>500</MultiTapTimerInterval>\r\n" +
            "    <MultiTapMovementThreshold>400</MultiTapMovementThreshold><!--20^2 dips-->\r\n" +
            "    <BackspaceGestureEnabled>True</BackspaceGestureEnabled>\r\n" +
            "\r\n" +
            "    // Valid values are: CommandButtonOnly, FirstStrokes, HoldAfter\r\n" +
            "    <CommandGestureDisambiguationMode>HoldAfter</CommandGestureDisambiguationMode>\r\n" +
            "    <CommandGesturesEnabled>true</CommandGesturesEnabled>\r\n" +
            "  </CommandGesture>\r\n" +
            "\r\n" +
            "  <Canvas>\r\n" +
            "    <CanvasColor>White</CanvasColor>\r\n" +
            "    <CanvasPadding>50</CanvasPadding>\r\n" +
            "    <CanvasOpacity>0.10</CanvasOpacity>\r\n" +
            "    <CanvasHeightOffset>10</CanvasHeightOffset>\r\n" +
            "    <CanvasWidthOffset>10</CanvasWidthOffset>\r\n" +
            "    <!-- unused <CanvasHeightMinimum>20</CanvasHeightMinimum> -->\r\n" +
            "    <!-- unused <CanvasWidthMinimum>50</CanvasWidthMinimum> -->\r\n" +
            "    <BorderColor>Green</BorderColor>\r\n" +
            "    <BorderThickness>2.0</BorderThickness>\r\n" +
            "    <FieldBorderColor>Green</FieldBorderColor>\r\n" +
            "    <FieldBorderThicknessInactive>2.0</FieldBorderThicknessInactive>\r\n" +
            "    <FieldBorderThicknessActive>2.0</FieldBorderThicknessActive>\r\n" +
            "\r\n" +
            "    <!-- Setting to control if only a SINGLE focused text field should be shown -->\r\n" +
            "    <WriteableIndicatorFocusedOnly>true</WriteableIndicatorFocusedOnly>\r\n" +
            "    \r\n" +
            "    // Valid options are Always, TapToShow, StylusHover, Never\r\n" +
            "    <WriteableIndicatorConditionPen>StylusHover</WriteableIndicatorConditionPen>\r\n" +
            "    <WriteableIndicatorConditionFinger>Always</WriteableIndicatorConditionFinger>\r\n" +
            "  </Canvas>\r\n" +
            "\r\n" +
            "  <OSK>\r\n" +
            "    <IsEnabled>false</IsEnabled>\r\n" +
            "  </OSK>\r\n" +
            "  \r\n" +
            "  <EvritraId>\r\n" +
            "    <IsEnabled>false</IsEnabled>\r\n" +
            "  </EvritraId>\r\n" +
            "  \r\n" +
            "  <Touch>\r\n" +
            "    <TimeDelayHideUIAfterTouch>1500</TimeDelayHideUIAfterTouch>\r\n" +
            "\r\n" +
            "    // Valid values are: Pen, Finger\r\n" +
            "    // Note that in all modes an active pen will write,\r\n" +
            "    // if supported by the device....\r\n" +
            "    <TouchMode>Finger</TouchMode>\r\n" +
            "    <ShowFingerModeInSettings>true</ShowFingerModeInSettings>\r\n" +
            "    <ShowTapDetector>false</ShowTapDetector>\r\n" +
            "  </Touch>\r\n" +
            "\r\n" +
            "  <Log>\r\n" +
            "    <DebugLogFileName>debug.log</DebugLogFileName>\r\n" +
            "    <!-- By default, LogPath is empty which takes the User's AppData folder but if needed can be changed to any desired location. -->\r\n" +
            "    <LogPath></LogPath>\r\n" +
            "    <!-- OFF, VERBOSE, or EXCEPTIONS -->\r\n" +
            "    <LoggingLevel>EXCEPTIONS</LoggingLevel>\r\n" +
            "    <LogFileLineLength>129</LogFileLineLength>\r\n" +
            "    <ClientSettingsProvider.ServiceUri></ClientSettingsProvider.ServiceUri>\r\n" +
            "  </Log>\r\n" +
            "\r\n" +
            "  <Tutorial>\r\n" +
            "    <TutorialDoNotShowAgain>3</TutorialDoNotShowAgain>\r\n" +
            "  </Tutorial>\r\n" +
            "\r\n" +
            "  <Metrics>\r\n" +
            "    <IsEnabled>true</IsEnabled>\r\n" +
            "  </Metrics>\r\n" +
            "\r\n" +
            "  <AutoUpgrade>\r\n" +
            "    <AutomaticAutoUpdateChecked>False</AutomaticAutoUpdateChecked>\r\n" +
            "    <AutomaticUpdateCheckDateTime>1/1/0001 0:00:00 AM</AutomaticUpdateCheckDateTime>\r\n" +
            "    <LastUpdatedVersion>1.0.0.0</LastUpdatedVersion>\r\n" +
            "    <IsUpdatedTriggered>false</IsUpdatedTriggered>\r\n" +
            "  </AutoUpgrade>\r\n" +
            "\r\n" +
            "  <App>\r\n" +
            "    <ShowUnsupportedMessage>7</ShowUnsupportedMessage>\r\n" +
            "    <SendKeyInputTimeDelay>41</SendKeyInputTimeDelay>\r\n" +
            "    <DisablePasswordNotifyOptOut>false</DisablePasswordNotifyOptOut>\r\n" +
            "    <IsEnabledInSysTray>false</IsEnabledInSysTray>\r\n" +
            "    <ShowStillRunningMsgTime>3</ShowStillRunningMsgTime>\r\n" +
            "    <HasBeenEnabledOnce>false</HasBeenEnabledOnce>\r\n" +
            "    <EnableLocknoteMode>false</EnableLocknoteMode>\r\n" +
            "  </App>\r\n" +
            "\r\n" +
            "  <OnionSkin>\r\n" +
            "    <SaveLocation></SaveLocation>\r\n" +
            "    <SaveWorkDoNotShow>false</SaveWorkDoNotShow>\r\n" +
            "    <SaveOnExit>true</SaveOnExit>\r\n" +
            "  </OnionSkin>";

        //Default window class configuration and window conditions
        private static readonly string _defaultWindowConditionsXml =
            "\r\n" +
            "  <WindowClassConfiguration>\r\n" +
            "    <ExcludeOverlays>\r\n" +
            "      //Task Manger\r\n" +
            "      <WindowClass ClassName='TaskManagerWindow' Name=''/>\r\n" +
            "      <WindowClass ClassName='HwndWrapper' Name=''/>\r\n" +
            "      //Excel 1997, 2013\r\n" +
            "      <WindowClass ClassName='XLMAIN' Name=''/>\r\n" +
            "      //Lync instant message window\r\n" +
            "      <WindowClass ClassName='IMWindowClass' Name=''/>\r\n" +
            "      //powerpoint\r\n" +
            "      <WindowClass ClassName='PP12FrameClass' Name=''/>\r\n" +
            "      //powerpoint 2013\r\n" +
            "      <WindowClass ClassName='PPTFrameClass' Name=''/>\r\n" +
            "\r\n" +
            "      <WindowClass ClassName='Shell_TrayWnd' Name='' />\r\n" +
            "      <WindowClass ClassName='Shell_SecondaryTrayWnd' Name='' />\r\n" +
            "      //PDF Creator\r\n" +
            "      <WindowClass ClassName='ThunderRT6FormDC' Name=''/>\r\n" +
            "\r\n" +
            "      //Lotus Notes\r\n" +
            "      <WindowClass ClassName='SWT_Window0' Name=''/>\r\n" +
            "      //Evernote\r\n" +
            "      <WindowClass ClassName='Windows.UI.Core.CoreWindow' Name='Evernote Touch'/>\r\n" +
            "      //Onenote\r\n" +
            "      <WindowClass ClassName='Windows.UI.Core.CoreWindow' Name='OneNote'/>\r\n" +
            "      //Universal Mail App - If desired\r\n" +
            "      <!-- <WindowClass ClassName='ApplicationFrameWindow' Name='Mail'/> -->\r\n" +
            "    </ExcludeOverlays>\r\n" +
            "\r\n" +
            "    <SpecialOverlays>\r\n" +
            "      <WindowClass ClassName='CabinetWClass' Name='' WindowCondition='ForFolders' />\r\n" +
            "      <WindowClass ClassName='MozillaWindowClass' Name='' WindowCondition='ForMozilla' />\r\n" +
            "      <WindowClass ClassName='MozillaDialogClass' Name='' WindowCondition='ForMozilla' />\r\n" +
            "      <WindowClass ClassName='rctrl_renwnd32' Name='' WindowCondition='ForOutlook' />\r\n" +
            "      <WindowClass ClassName='IEFrame' Name='' WindowCondition='ForInternetExplorer' />\r\n" +
            "      <WindowClass ClassName='Chrome_WidgetWin_1' Name='' WindowCondition='ForChrome' />\r\n" +
            "      <WindowClass ClassName='#32770' Name='' WindowCondition='ForDialogs' />\r\n" +
            "    </SpecialOverlays>\r\n" +
            "\r\n" +
            "    <WindowConditions>\r\n" +
            "      //This will specify the window and classname of the window\r\n" +
            "      <WindowCondition Name='default' ControlType=''>\r\n" +
            "        //1. All the attributes in the Condition will be ANDed\r\n" +
            "        //2. All the conditions will be ORed to get a condition result for the window\r\n" +
            "        //3. The attributes with dot(.) in between like Value.IsReadOnly are special attributes which will be processed on each field in the window\r\n" +
            "        <SubConditions>          \r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true'  IsKeyboardFocusable='true' IsTextPatternAvailable='true'/>          \r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true'  IsKeyboardFocusable='true' IsScrollPatternAvailable='true' />\r\n" +
            "          //KT: add this to support QQ application\r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true'  IsKeyboardFocusable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'/>\r\n" +
            "          <!-- Add an Edit control where IsEnabled is NOT specified - this fixes some 'bad apps' -->\r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsKeyboardFocusable='true' IsTextPatternAvailable='true' Value.IsReadOnly='false'/>\r\n" +
            "\r\n" +
            "          <SubCondition ControlType='RICHEDIT50W' IsPassword='false' IsEnabled='true' IsKeyboardFocusable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false' />\r\n" +
            "\r\n" +
            "          <SubCondition ControlType='Document' IsPassword='false' IsEnabled='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'/>\r\n" +
            "          <SubCondition ControlType='Document' IsPassword='false' IsEnabled='true' IsTextPatternAvailable='true' ClassName='RichTextBox'/>\r\n" +
            "          <SubCondition ControlType='Document' IsEnabled='true' ClassName='_WwG' ></SubCondition>\r\n" +
            "          <SubCondition ControlType='Document' IsEnabled='true' AutomationId='_WRITEit_Force' ></SubCondition>\r\n" +
            "\r\n" +
            "          <SubCondition ControlType='Pane' IsPassword='false' IsEnabled='true' IsTextPatternAvailable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'/>\r\n" +
            "          <!-- Add pane control for outlook.com in Edge browser - Be CAREFUL with this - it can highlight webpages as well -->\r\n" +
            "          <SubCondition ControlType='Pane' IsPassword='false' IsEnabled='true' IsKeyboardFocusable='true' IsTextPatternAvailable='true' Name='Message body'/>\r\n" +
            "          <SubCondition ControlType='Pane' IsPassword='false' IsEnabled='true' ClassName='_WwG' ></SubCondition>\r\n" +
            "          <SubCondition ControlType='Pane' IsPassword='false' IsEnabled='true' ClassName='YIMInputWindow' ></SubCondition>\r\n" +
            "\r\n" +
            "          <SubCondition ControlType='ComboBox' IsPassword='false' IsEnabled='true' IsTextPatternAvailable='true' />\r\n" +
            "          \r\n" +
            "          //This condition is needed for Evritra Solution Center\r\n" +
            "          <SubCondition ControlType='Image' IsPassword='false' IsEnabled='true' IsKeyboardFocusable='true' IsTogglePatternAvailable='false' />\r\n" +
            "\r\n" +
            "          <!-- Duplicate conditions\r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true'  IsKeyboardFocusable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'/>\r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true'  IsKeyboardFocusable='true' IsTextPatternAvailable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'/>          \r\n" +
            "          \r\n" +
            "          <SubCondition ControlType='Document' IsPassword='false' IsEnabled='true' IsTextPatternAvailable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'/>\r\n" +
            "          <SubCondition ControlType='Document' IsPassword='false' IsEnabled='true' IsTextPatternAvailable='true' />\r\n" +
            "\r\n" +
            "          <SubCondition ControlType='ComboBox' IsPassword='false' IsEnabled='true' IsTextPatternAvailable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'/>\r\n" +
            "          -->\r\n" +
            "        </SubConditions>\r\n" +
            "      </WindowCondition>\r\n" +
            "\r\n" +
            "      <WindowCondition Name='ForFolders' ControlType=''>\r\n" +
            "        <SubConditions>\r\n" +
            "          <SubCondition ControlType='Document' IsPassword='false' IsEnabled='true' IsTextPatternAvailable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false' />\r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true' IsKeyboardFocusable='true' IsTextPatternAvailable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'/>\r\n" +
            "          <SubCondition ControlType='Edit' ClassName='Edit' IsPassword='false' IsEnabled='true' IsKeyboardFocusable='true'></SubCondition>\r\n" +
            "          <SubCondition ControlType='Edit' ClassName='SearchEditBox' IsPassword='false' IsEnabled='true' IsKeyboardFocusable='true'></SubCondition>\r\n" +
            "        </SubConditions>\r\n" +
            "      </WindowCondition>\r\n" +
            "\r\n" +
            "      <WindowCondition Name='ForDialogs' ControlType=''>\r\n" +
            "        <SubConditions>\r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true' IsKeyboardFocusable='true' IsTextPatternAvailable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'/>\r\n" +
            "          <!-- For Outlook 2016 Body -->\r\n" +
            "          <SubCondition ControlType='Document' IsEnabled='true' ClassName='_WwG'></SubCondition>\r\n" +
            "          <!-- For Outlook 2016 Subject -->\r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true' ClassName='RichEdit20WPT'></SubCondition>\r\n" +
            "        </SubConditions>\r\n" +
            "      </WindowCondition>\r\n" +
            "\r\n" +
            "      <WindowCondition Name='ForMozilla' ControlType=''>\r\n" +
            "        <SubConditions>\r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true' IsKeyboardFocusable='true'  IsInvokePatternAvailable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false' ></SubCondition>\r\n" +
            "          <SubCondition ControlType='Document' IsPassword='false' IsEnabled='true' IsKeyboardFocusable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false' />\r\n" +
            "          <SubCondition ControlType='ComboBox' IsPassword='false' IsEnabled='true' IsKeyboardFocusable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false' LegacyIAccessible.DefaultAction='activate' />\r\n" +
            "          \r\n" +
            "          <!-- Duplicate conditions\r\n" +
            "          - <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true' IsKeyboardFocusable='true'  IsInvokePatternAvailable='true' LegacyIAccessible.DefaultAction='activate' IsValuePatternAvailable='true' Value.IsReadOnly='false' ></SubCondition> -\r\n" +
            "          <SubCondition ControlType='Document' IsPassword='false' IsEnabled='true' IsKeyboardFocusable='true' IsInvokePatternAvailable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false' />\r\n" +
            "          -->\r\n" +
            "        </SubConditions>\r\n" +
            "      </WindowCondition>\r\n" +
            "\r\n" +
            "      <WindowCondition Name='ForOutlook' ControlType=''>\r\n" +
            "        <SubConditions>          \r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'></SubCondition>\r\n" +
            "          <SubCondition ControlType='Pane' IsPassword='false' IsEnabled='true' ClassName='_WwG'></SubCondition>\r\n" +
            "          <!-- For Outlook 2013 -->\r\n" +
            "          <SubCondition ControlType='Document' IsPassword='false' IsEnabled='true' IsTextPatternAvailable='true' Value.IsReadOnly='false'></SubCondition>\r\n" +
            "          <!-- For Outlook 365 and 2016 Body -->\r\n" +
            "          <SubCondition ControlType='Document' IsPassword='false' IsEnabled='true' ClassName='_WwG'></SubCondition>\r\n" +
            "          <!-- For Outlook 2016 Subject -->\r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true' ClassName='RichEdit20WPT'></SubCondition>\r\n" +
            "          <!-- For Outlook 2016 Message Body -->\r\n" +
            "          <SubCondition ControlType='Pane' IsPassword='false' IsEnabled='true' ClassName='AfxWndA'></SubCondition>\r\n" +
            "\r\n" +
            "          <!-- Duplicate conditions\r\n" +
            "          <SubCondition ControlType='Document' IsPassword='false' IsEnabled='true'  IsTextPatternAvailable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'></SubCondition>\r\n" +
            "          -->\r\n" +
            "        </SubConditions>\r\n" +
            "        <Dependencies>\r\n" +
            "          <!-- For English Language -->\r\n" +
            "          <Dependency>\r\n" +
            "            //Source and the condition which will define the target field behavior\r\n" +
            "            <Source Name='To' CheckCondition='Value.IsReadOnly=false'></Source>\r\n" +
            "            //Effects will be only enable or disable\r\n" +
            "            <Target Name='Message' Effect='enable'></Target>\r\n" +
            "          </Dependency>\r\n" +
            "          <Dependency>\r\n" +
            "            //Source and the condition which will define the target field behavior\r\n" +
            "            <Source Name='To' CheckCondition='Value.IsReadOnly=false'></Source>\r\n" +
            "            //Effects will be only enable or disable\r\n" +
            "            <Target Name='Subject' Effect='enable'></Target>\r\n" +
            "          </Dependency>\r\n" +
            "          <Dependency>\r\n" +
            "            //Source and the condition which will define the target field behavior\r\n" +
            "            <Source Name='To' CheckCondition='Value.IsReadOnly=false'></Source>\r\n" +
            "            //Effects will be only enable or disable\r\n" +
            "            <Target Name='Info Bar' Effect='disable'></Target>\r\n" +
            "          </Dependency>\r\n" +
            "          <Dependency>\r\n" +
            "            //Source and the condition which will define the target field behavior\r\n" +
            "            <Source Name='To' CheckCondition='Value.IsReadOnly=true'></Source>\r\n" +
            "            //Effects will be only enable or disable\r\n" +
            "            <Target Name='Info Bar' Effect='disable'></Target>\r\n" +
            "          </Dependency>\r\n" +
            "\r\n" +
            "          <!-- For Chinese Language -->\r\n" +
            "          <Dependency>\r\n" +
            "            <Source Name='收件人' CheckCondition='Value.IsReadOnly=false'></Source>\r\n" +
            "            <Target Name='邮件' Effect='enable'></Target>\r\n" +
            "          </Dependency>\r\n" +
            "          <Dependency>\r\n" +
            "            <Source Name='收件人' CheckCondition='Value.IsReadOnly=false'></Source>\r\n" +
            "            <Target Name='主题' Effect='enable'></Target>\r\n" +
            "          </Dependency>\r\n" +
            "          <Dependency>\r\n" +
            "            <Source Name='收件人' CheckCondition='Value.IsReadOnly=false'></Source>\r\n" +
            "            <Target Name='信息栏' Effect='disable'></Target>\r\n" +
            "          </Dependency>\r\n" +
            "          <Dependency>\r\n" +
            "            <Source Name='收件人' CheckCondition='Value.IsReadOnly=true'></Source>\r\n" +
            "            <Target Name='信息栏' Effect='disable'></Target>\r\n" +
            "          </Dependency>\r\n" +
            "        </Dependencies>\r\n" +
            "      </WindowCondition>\r\n" +
            "\r\n" +
            "      <WindowCondition Name='ForInternetExplorer' ControlType=''>\r\n" +
            "        <SubConditions>          \r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true'  IsKeyboardFocusable='true' IsTextPatternAvailable='true'/>\r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true'  IsKeyboardFocusable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'/>          \r\n" +
            "          <SubCondition ControlType='Document' IsPassword='false' IsEnabled='true' IsTextPatternAvailable='true' />\r\n" +
            "          <SubCondition ControlType='Document' IsPassword='false' IsEnabled='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'/>\r\n" +
            "          <SubCondition ControlType='Pane' IsPassword='false' IsEnabled='true' IsTextPatternAvailable='true' Name='Message body'  />\r\n" +
            "          <SubCondition ControlType='ComboBox' IsPassword='false' IsEnabled='true' IsTextPatternAvailable='true' />\r\n" +
            "          <SubCondition ControlType='ComboBox' IsPassword='false' IsEnabled='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'/>\r\n" +
            "\r\n" +
            "          <!-- Duplicate conditions\r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true'  IsKeyboardFocusable='true' IsTextPatternAvailable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'/>\r\n" +
            "          <SubCondition ControlType='ComboBox' IsPassword='false' IsEnabled='true' IsTextPatternAvailable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'/>\r\n" +
            "          -->\r\n" +
            "        </SubConditions>\r\n" +
            "      </WindowCondition>\r\n" +
            "\r\n" +
            "      <!-- This should not be used\r\n" +
            "      <WindowCondition Name='ForUniversalApp' ControlType=''>\r\n" +
            "        <SubConditions>\r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true'  IsKeyboardFocusable='true' IsTextPatternAvailable='true'/>\r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true'  IsKeyboardFocusable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'/>\r\n" +
            "          <SubCondition ControlType='Document' IsPassword='false' IsEnabled='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'/>\r\n" +
            "          <SubCondition ControlType='Document' IsPassword='false' IsEnabled='true' IsTextPatternAvailable='true' />\r\n" +
            "          <SubCondition ControlType='Pane' IsPassword='false' IsEnabled='true' IsTextPatternAvailable='true' Name='Message body'  />\r\n" +
            "          <SubCondition ControlType='ComboBox' IsPassword='false' IsEnabled='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'/>\r\n" +
            "        </SubConditions>\r\n" +
            "      </WindowCondition>\r\n" +
            "      -->\r\n" +
            "\r\n" +
            "      <WindowCondition Name='ForChrome' ControlType=''>\r\n" +
            "        <SubConditions>\r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true' IsKeyboardFocusable='true' IsTextPatternAvailable='true'/>\r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true' IsKeyboardFocusable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'/>\r\n" +
            "          <SubCondition ControlType='Edit' IsPassword='false' IsEnabled='true' IsTextPatternAvailable='true' IsValuePatternAvailable='true' Value.IsReadOnly='false'/>\r\n" +
            "          <SubCondition ControlType='Document' IsPassword='false' IsEnabled='true' IsScrollPatternAvailable='true' />\r\n" +
            "        </SubConditions>\r\n" +
            "      </WindowCondition>\r\n" +
            "\r\n" +
            "    </WindowConditions>\r\n" +
            "  </WindowClassConfiguration>\r\n";

        //Frame of the settings xml: {0} version, {1} regular settings, {2} window conditions
        private static readonly string _defaultEmptyXML =
            "<?xml version='1.0' encoding='utf-8' ?>\r\n" +
            "                                                <Settings version='{0}'>\r\n" +
            "                                                {1}\r\n" +
            "                                                {2}\r\n" +
            "                                                </Settings>";
    }
}
