/*
 * Startup helpers that probe the device and pick recognition settings, keeping their results in
 * static fields and in the shared Settings and SettingsManager singletons. InitializeSystemMetrics
 * caches touch values that SystemContainsPointer later falls back on, so it must run before any
 * pointer check that may accept touch. SetOCREngine and SetOCRLanguage turn the configured engine
 * name and the UI culture into RecoEngine and RecoLanguage values, with GetRecoLanguage as the
 * shared string-to-enum step. CheckDefaultPointerWriting and CheckEvritraSystem gate startup,
 * showing a warning box and returning false when the device does not qualify. Language support
 * queries go to LanguageUpdateManager or PageController depending on the engine currently
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using Windows.Devices.Input;
using com.evritra.rallazo.pil.model;
using com.evritra.utilities;
using com.evritra.utilities.Resources.Strings;
using com.evritra.utilities.Update;
using com.evritra.utilities.writeit.metrics;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using Forms = System.Windows.Forms;
using DColors = System.Drawing.Color;

namespace com.evritra.writeanywhere.app
{
    using Settings = com.evritra.rallazo.pil.model.Settings;

    public static class InitWASettings
    {
        /// <summary>
        /// Touch flag read from TouchCapabilities by InitializeSystemMetrics; it stays 0 until that
        /// runs, which makes SystemContainsPointer report no touch.
        /// </summary>
        private static int TouchPresent = 0;
        /// <summary>
        /// Maximum simultaneous touches from GetSystemMetrics; SystemContainsPointer needs both
        /// this and TouchPresent to be nonzero to accept a touch-only system.
        /// </summary>
        private static int GetSystemMetricsMaximumTouches = 0;
        /// <summary>
        /// Raw digitizer bit mask from GetSystemMetrics, written to the startup log in hex and
        /// binary.
        /// </summary>
        private static int GetSystemMetricsDigitizer = 0;

        /**
         * Collect metrics on the device
         *    TouchPresent
         *    GetSystemMetricsMaximumTouches
         *    GetSystemMetricsDigitizeBitMask
         **/
        public static void InitializeSystemMetrics()
        {
            TouchCapabilities tc = null;

            // Any failure is logged and swallowed; fields not yet reached keep their previous
            // values, so a throw from TouchCapabilities on the first call leaves all three at 0.
            try
            {
                tc = new TouchCapabilities();
                TouchPresent = tc.TouchPresent;
                DesktopLogger.WriteLine("InitWASettings - TouchPresent - " + TouchPresent);

                GetSystemMetricsMaximumTouches = Native.GetSystemMetrics(Native.SM_MAXIMUMTOUCHES);
                DesktopLogger.WriteLine("InitWASettings - GetSystemMetrics " + Native.SM_MAXIMUMTOUCHES + " = " +
                                        GetSystemMetricsMaximumTouches);

                GetSystemMetricsDigitizer = Native.GetSystemMetrics(Native.SM_DIGITIZER);
                // Logged as hex and as binary padded to at least 8 digits, so a mask of 5 prints
                // as 0x5 = 00000101.
                DesktopLogger.WriteLine("InitWASettings - GetSystemMetrics " + Native.SM_DIGITIZER + " = " + "0x" +
                                        GetSystemMetricsDigitizer.ToString("X") + " = " +
                                        Convert.ToString(GetSystemMetricsDigitizer, 2).PadLeft(8, '0'));

            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("InitWASettings - TouchPresent Exception", e);
            }
            finally
            {
                tc = null;
            }
        }


        public static RecoEngine GetOCREngine()
        {
            // Reads the engine already stored in Settings without re-reading configuration;
            // SetOCREngine is what applies the configured value.
            return Settings.GetInstance().RecoEngine;
        }

        /**
         * Chosse recognition engine
         */
        public static RecoEngine SetOCREngine()
        {
            // Maps the OcrEngine setting to Settings.RecoEngine and returns whatever engine
            // Settings holds afterwards; an empty, whitespace or unrecognised value leaves the
            // existing engine untouched, and any exception falls back to Microsoft_Win_8.
            try
            {
                String ocrEngineString = SettingsManager.Instance.Get<String>(SettingsKey.OcrEngine);

                if (String.IsNullOrWhiteSpace(ocrEngineString))
                {
                    DesktopLogger.WriteLine("Use default OCR engine");
                }
                else
                {
                    // Matching is case-insensitive through invariant upper-casing, so gardetix and
                    // GardeTix both select the GARDETIX branch whatever the current culture.
                    switch (ocrEngineString.ToUpper(CultureInfo.InvariantCulture))
                    {
                        case "MICROSOFT_WIN_8":
                            Settings.GetInstance().RecoEngine = RecoEngine.Microsoft_Win_8;
                            DesktopLogger.WriteLine("Use Microsoft_Win_8 OCR engine");
                            break;

                        case "GARDETIX":
                            // The adaptation profile folder under the roaming application data
                            // folder is created before the engine is switched, so the profile path
                            // exists by the time RecoEngine becomes GardeTix.
                            String mycspath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Evritra\\" + Constants.Application.Name + "\\Gardetix";
                            if (!System.IO.Directory.Exists(mycspath))
                            {
                                System.IO.Directory.CreateDirectory(mycspath);
                            }
                            Settings.GetInstance().WritingAdaptationProfilePath = mycspath;

                            Settings.GetInstance().RecoEngine = RecoEngine.GardeTix;
                            DesktopLogger.WriteLine("Use GardeTix OCR engine");
                            break;

                        case "HANVON":
                            Settings.GetInstance().RecoEngine = RecoEngine.Hanvon;
                            DesktopLogger.WriteLine("Use Hanvon OCR engine");
                            break;

                        case "MICROSOFT_XP_TABLET":
                            Settings.GetInstance().RecoEngine = RecoEngine.Microsoft_XP_Tablet;
                            DesktopLogger.WriteLine("Use Microsoft_XP_Tablet OCR engine");
                            break;

                        case "MICROSOFT_AUTO":
                            // Major version 6 with minor 0 to 2 takes the XP tablet engine; any
                            // other version decides by language, e.g. version 10.0 with culture
                            // fr_FR goes to Microsoft_Win_8 when PILUtil.IsLatin accepts fr_FR.
                            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor <= 2)
                            {
                                Settings.GetInstance().RecoEngine = RecoEngine.Microsoft_XP_Tablet;
                                DesktopLogger.WriteLine("Use Microsoft_XP_Tablet OCR engine (from Microsoft_Auto - Windows 8.0)");
                            }
                            else
                            {
                                String langauge = GetCurrentLanguage();

                                if (!String.IsNullOrWhiteSpace(langauge))
                                {
                                    // A culture name with no matching RecoLanguage member becomes
                                    // en_US inside GetRecoLanguage, so it is judged as that
                                    // language here.
                                    if (PILUtil.IsLatin(GetRecoLanguage(langauge)))
                                    {
                                        Settings.GetInstance().RecoEngine = RecoEngine.Microsoft_Win_8;
                                        DesktopLogger.WriteLine("Use Microsoft_Win_8 OCR engine (from Microsoft_Auto)");
                                    }
                                    else
                                    {
                                        Settings.GetInstance().RecoEngine = RecoEngine.Microsoft_XP_Tablet;
                                        DesktopLogger.WriteLine("Use Microsoft_XP_Tablet OCR engine (from Microsoft_Auto)");
                                    }
                                }
                                else
                                {
                                    Settings.GetInstance().RecoEngine = RecoEngine.Microsoft_Win_8;
                                    DesktopLogger.WriteLine("Use default Microsoft_Win_8 OCR engine (from Microsoft_Auto - unknown language)");
                                }
                            }
                            break;

                        default:
                            DesktopLogger.WriteLine("Use default OCR engine (Unknown value in Settings)");
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("Use Microsoft_Win_8 OCR engine - Exception loading OCR engine", e);
                // The fallback assignment has its own guard, so a second failure is only logged
                // and the method still returns the engine held in Settings.
                try
                {
                    //set the engine var to the default engine
                    Settings.GetInstance().RecoEngine = RecoEngine.Microsoft_Win_8;
                }
                catch (Exception ee)
                {
                    DesktopLogger.WriteLine("Use default OCR engine - Exception loading Microsoft_Win_8 OCR engine", ee);
                }
            }
            return Settings.GetInstance().RecoEngine;
        }


        public static String GetCurrentLanguage()
        {
            // Converts the UI culture name to the underscore form used by RecoLanguage member
            // names, e.g. fr-CA becomes fr_CA; callers check for an empty result before using it.
            return System.Threading.Thread.CurrentThread.CurrentUICulture.Name.Replace('-', '_');
        }


        #region Spanish language check
        /**
         * Return true if the current OS language is Spanish
         */
        public static bool IsCurrentLanguageSpanish()
        {
            // Compares at most the first two characters with es ignoring case, so es_MX and ES_es
            // match while eu_ES does not; a one-character name compares just that character and
            // fails.
            String langauge = GetCurrentLanguage();
            // OCR language strings are culture names, eg: 
            //      en_US, en_GB, fr_FR, es_MX, fr_CA
            return !String.IsNullOrWhiteSpace(langauge) && (0 == String.Compare("es", langauge.Substring(0, Math.Min(langauge.Length, 2)), true, CultureInfo.InvariantCulture));
        }
        #endregion Spanish language check


        /**
         * Decide on the OCR language based on the local language
         */
        public static void SetOCRLanguage()
        {
            // Leaves Settings.RecoLanguage unchanged when the culture name is empty or an
            // exception occurs; an unknown name is stored as en_US through GetRecoLanguage.
            try
            {
                String language = GetCurrentLanguage();

                if (String.IsNullOrWhiteSpace(language))
                {
                    DesktopLogger.WriteLine("Use default OCR language");
                }
                else
                {
                    DesktopLogger.WriteLine("Setting OCR language: " + language);
                    Settings.GetInstance().RecoLanguage = GetRecoLanguage(language);
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("Use default OCR language - Exception loading OCR engine", e);
            }
        }


        public static RecoLanguage GetRecoLanguage(String languageString)
        {
            try
            {
                // Parsing ignores case, so en_us yields RecoLanguage.en_US; any string that fails
                // to parse, including null, is logged and mapped to en_US, which callers cannot
                // tell apart from a genuine en_US.
                RecoLanguage rl = (RecoLanguage)Enum.Parse(typeof(RecoLanguage), languageString, true);
                return rl;
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("GetRecoLanguage - Exception", e);
                return RecoLanguage.en_US;
            }
        }


        public static bool CheckDefaultPointerWriting(Window owner = null, bool RetryIfFail = false)
        {
            // Starts as supported and turns false only when neither pen nor touch is found, or
            // touch alone is found without ShowFingerModeInSettings enabled; each false path shows
            // a warning box before returning.
            bool isSupportedDevice = true;

            bool containsPen = SystemContainsPointer(true);

            // An automatic retry 250ms later detects PEN before disabling writing
            if ((RetryIfFail && !containsPen))
            {
                DesktopLogger.WriteLine("No pen detected - RETRY");
                // Blocks the calling thread; with RetryIfFail both the pen and the touch retry can
                // run, adding up to 500 ms before the method returns.
                System.Threading.Thread.Sleep(250);
                containsPen = SystemContainsPointer(true);
            }

            if (!containsPen)
            {
                // Reached only when no pen was seen; SystemContainsPointer(false) tests pens
                // first, so a pen appearing now also counts.
                bool containsTouch = SystemContainsPointer(false);

                // An automatic retry 250ms later detects PEN and TOUCH before disabling writing
                if ((RetryIfFail && !containsTouch))
                {
                    DesktopLogger.WriteLine("No pen or touch detected - RETRY");
                    System.Threading.Thread.Sleep(250);
                    containsTouch = SystemContainsPointer(false);
                }

                if (!containsTouch)
                {
                    DesktopLogger.WriteLine("System does NOT have a pen OR touch pointer device - exit app");
                    ShowStartupErrorMessageBox(String.Format(Resource.NoPenTouchWarning, Environment.NewLine), Resource.NoPenTouchWarning_Header, owner);

                    isSupportedDevice = false;
                }
                else
                {
                    // Get the configured TouchModes
                    //    multi      -> all touch supported, gestures, ANY inkable pointer
                    //    single     -> single touch, no gestures, ANY inkable pointer
                    //    pen        -> multi touch,  no gestures, PEN inkable pointer
                    //    finger     -> multi touch, no gestures, TOUCH inkable pointer

                    String showFingerInSettings = null;
                    try
                    {
                        // A missing or unreadable setting is treated the same as one that is not
                        // set.
                        showFingerInSettings = SettingsManager.Instance.Get<String>(SettingsKey.ShowFingerModeInSettings);
                    }
                    catch
                    {
                        showFingerInSettings = null;
                    }

                    // We can set this to either "True" (valid) or "False"
                    if (!String.IsNullOrWhiteSpace(showFingerInSettings) && String.Compare("true", showFingerInSettings, true, CultureInfo.InvariantCulture) != 0)
                    {
                        // Any value other than true, compared case-insensitively, is discarded, so
                        // False or Yes both end in the unsupported branch below.
                        showFingerInSettings = null;
                    }

                    if (String.IsNullOrWhiteSpace(showFingerInSettings))
                    {
                        DesktopLogger.WriteLine("System does NOT have a pen pointer device - passive finger is NOT available - exit app");
                        ShowStartupErrorMessageBox(String.Format(Resource.NoPenWarning, Environment.NewLine), Resource.NoPenWarning_Header, owner);

                        isSupportedDevice = false;
                    }
                    else
                    {
                        DesktopLogger.WriteLine("System does NOT have a pen pointer device - ShowFingerModeInSettings IS available - use passive finger");
                        //Save settings - Single Touch
                        if (SettingsManager.Instance.Set(SettingsKey.FingerModeDefault, "Finger", SettingsLocation.User))
                        {
                            // TouchMode and the main window style change only when the setting was
                            // saved; the method still reports the device as supported if the save
                            // fails.
                            WASettings.getInstance().TouchMode = TouchMode.Single;
                            MainWindow.ChangeStyleForInputMode(TouchMode.Single);
                        }
                    }
                }
            }
            else
            {
                DesktopLogger.WriteLine("System DOES have a pen pointer device");
            }

            return isSupportedDevice;
        }


        public static bool SystemContainsPointer(bool CheckForPenOnly=false)
        {
            // True as soon as one listed device is a pen; otherwise, unless CheckForPenOnly, it
            // uses the values cached by InitializeSystemMetrics, e.g. TouchPresent 1 with 10
            // maximum touches gives true, while TouchPresent 1 with 0 touches gives false.
            bool bReturn = false;

            //Py # 50383 Ignore touch devices on CheckForPenOnly

            IReadOnlyList<PointerDevice>  pointerDeviceList = PointerDevice.GetPointerDevices();
            // A null device list counts as no pen.
            if (null != pointerDeviceList)
            {
                foreach (PointerDevice pd in pointerDeviceList)
                {
                    if (PointerDeviceType.Pen == pd.PointerDeviceType)
                    {
                        bReturn = true;
                        break;
                    }
                }
            }

            // If we don't find a pointerDevice then see if we have any touch detected
            // Windows .Net does not return Touch only systems when GetPointerDevices() is supposed to return all pointers

            if (!CheckForPenOnly && !bReturn)
            {
                bReturn = !(TouchPresent == 0);

                if (bReturn)
                {
                    bReturn = !(GetSystemMetricsMaximumTouches == 0);
                }
            }

            return bReturn;
        }


        public static bool PrimaryScreenContainsPointer(bool CheckForPenOnly = false)
        {
            // Returns true for the first pen, or touch device when CheckForPenOnly is false, whose
            // screen rectangle lies within the primary screen bounds; any exception is logged and
            // reported as false.
            bool bReturn = false;

            try
            {
                IReadOnlyList<PointerDevice> pointerDeviceList = PointerDevice.GetPointerDevices();
                if (null != pointerDeviceList)
                {
                    System.Drawing.Rectangle primaryScreenBounds = Forms.Screen.PrimaryScreen.Bounds;
                    DesktopLogger.WriteLine("PrimaryScreenContainsPointer, Screen=" + Forms.Screen.PrimaryScreen.DeviceName + " (Primary=" + Forms.Screen.PrimaryScreen.Primary + ") " + primaryScreenBounds);

                    foreach (PointerDevice pd in pointerDeviceList)
                    {
                        System.Drawing.Rectangle pdRect;
                        if ((PointerDeviceType.Pen == pd.PointerDeviceType) ||
                            (!CheckForPenOnly && (pd.PointerDeviceType == PointerDeviceType.Touch)))
                        {   //This is fine on only single monitor systems
                            // Each edge of the device rectangle goes through ScalingHelper's
                            // DPIValueConvertReverse before it is compared with the Forms screen
                            // bounds.
                            pdRect = System.Drawing.Rectangle.FromLTRB(
                            (int)ScalingHelper.getInstance().DPIValueConvertReverse(pd.ScreenRect.Left), (int)ScalingHelper.getInstance().DPIValueConvertReverse(pd.ScreenRect.Top), 
                            (int)ScalingHelper.getInstance().DPIValueConvertReverse(pd.ScreenRect.Right), (int)ScalingHelper.getInstance().DPIValueConvertReverse(pd.ScreenRect.Bottom));

                            // A device rectangle equal to or inside the primary bounds counts; one
                            // that only partly overlaps the primary screen is rejected and logged
                            // as outside.
                            if (primaryScreenBounds.Equals(pdRect) || primaryScreenBounds.Contains(pdRect))
                            {
                                DesktopLogger.WriteLine("FOUND   pointer device " + pd.PointerDeviceType + " screenrect=" + pd.ScreenRect + "-" + pdRect );
                                bReturn = true;
                                break;
                            }
                            DesktopLogger.WriteLine("Outside pointer device " + pd.PointerDeviceType + " screenrect=" + pd.ScreenRect + "-" + pdRect);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("PrimaryScreenContainsPointer Exception", e);
            }

            return bReturn;
        }


        #region detect PEN hardware ID
        public static String GetPenHWInfo()
        {
            // This is non-critical data.

            String PenHWInfo = null;
            uint outVendorId;
            uint outProductId;

            // DetectInstalledPen is consulted only when a pen pointer device is listed; otherwise
            // the result is null.
            bool refreshCache = SystemContainsPointer(CheckForPenOnly: true);

            if (refreshCache && Native.DetectInstalledPen(out outVendorId, out outProductId))
            {
                // Each ID is formatted as at least four upper-case hex digits, e.g. vendor 10 and
                // product 255 give 0x000A 0x00FF.
                PenHWInfo = "0x" + outVendorId.ToString("X4") + " 0x" + outProductId.ToString("X4");
            }

            return PenHWInfo;
        }
        #endregion detect PEN hardware ID


        private static MessageBoxResult ShowStartupErrorMessageBox(String text, String caption, Window owner = null)
        {
            // Without an owner the box is not tied to any window; with one it is shown modal over
            // that window. Both forms block until OK is pressed.
            if (owner == null)
            {
                return MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                return MessageBox.Show(owner, text, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        
        #region Check Evritra system

        public static bool CheckEvritraSystem(Window owner = null, SystemInfo sysinfo = null)
        {
            // A caller may pass a prepared SystemInfo; otherwise a new one is created for this
            // check.
            SystemInfo si = sysinfo;
            if (si == null)
            {
                si = new SystemInfo();
            }

            // A system that IsEvritraSystem rejects gets a warning box and a false result.
            if (si != null && !si.IsEvritraSystem())
            {
                // SI not supported on Non LE systems
                ShowStartupErrorMessageBox(String.Format(Resource.NotEvritraSystem, Environment.NewLine), Resource.NotEvritraSystem_Header, owner);
                return false;
            }
            else
            {
                return true;
            }
        }

        #endregion Check Evritra system

        #region Non-Latin Language Support Added

        public static List<System.Globalization.CultureInfo> GetSupportedLanguages()
        {
            // Delegates directly to PageController, whatever engine is selected.
            return com.evritra.rallazo.pil.controller_engine.PageController.GetSupportedLanguages();
        }


        // Keep existing version for backwards compatibility sake
        /**
         * Check if the language selected supported
         */
        public static bool IsSupportedLanguage(RecoLanguage recoLang)
        {
            bool languageResult = false;

            // The answer depends on the engine currently in Settings: GardeTix asks
            // LanguageUpdateManager by member name, and every other engine asks PageController by
            // enum value.
            if (Settings.GetInstance().RecoEngine == RecoEngine.GardeTix)
            {
                string languageString = recoLang.ToString().Replace('-', '_');
                languageResult = LanguageUpdateManager.Instance.IsSupportedLanguage(languageString);
            }
            else
            {
                languageResult = com.evritra.rallazo.pil.controller_engine.PageController.iSupportedLanguage(recoLang);
            }
            return languageResult;
        }

        /**
         * Check if the language selected supported
         */
        public static bool IsSupportedLanguage(string recoLangString)
        {
            bool languageResult = false;
            // A string with no matching member is checked as en_US, because GetRecoLanguage falls
            // back to that value.
            RecoLanguage recoLang = GetRecoLanguage(recoLangString);

            if (Settings.GetInstance().RecoEngine == RecoEngine.GardeTix)
            {
                string languageString = recoLang.ToString().Replace('-', '_');
                languageResult = LanguageUpdateManager.Instance.IsSupportedLanguage(languageString);
            }
            else
            {
                languageResult = com.evritra.rallazo.pil.controller_engine.PageController.iSupportedLanguage(recoLang);
            }
            return languageResult;
        }

        /**
         * Select the best language to use for the OCR, using the current language
         */
        public static CultureInfo GetBestLanguageForEngine(CultureInfo defaultCultureInfo)
        {
            // A null argument is replaced by en-US, which then takes the default branch and is
            // returned unchanged.
            if (defaultCultureInfo == null) defaultCultureInfo = new CultureInfo("en-US");

            CultureInfo languageResult = null;

            string current = defaultCultureInfo.Name;
            current = current.Replace('-', '_');

            RecoLanguage recoLang = InitWASettings.GetRecoLanguage(current); // returns RecoLanguage.en_US if not found
            
            // first test current language and parents to see if they're supported
            if (recoLang != RecoLanguage.en_US)
            {
                if (InitWASettings.IsSupportedLanguage(recoLang))
                {
                    languageResult = defaultCultureInfo; // the preferred language is supported, so use it
                }
                else
                {
                    // preferred language is not supported at this level, check other langs in same language-family
                    foreach (RecoLanguage supportedLang in Enum.GetValues(typeof(RecoLanguage)))
                    {
                        // Scans every RecoLanguage member in declaration order and returns the
                        // first supported one that shares the input's parent culture, e.g. an
                        // unsupported fr_CA has parent fr, so a supported fr_FR would be returned
                        // as fr-FR; if none qualifies the result stays null.
                        string culture = supportedLang.ToString();
                        if (culture != current)
                        {
                            // Member names are turned back into hyphenated culture names before a
                            // CultureInfo is built.
                            culture = culture.Replace('_', '-');
                            CultureInfo ci = new CultureInfo(culture);
                            if ((defaultCultureInfo != null) && (ci.Parent.Equals(defaultCultureInfo.Parent)))
                            {
                                if (InitWASettings.IsSupportedLanguage(supportedLang))
                                {
                                    languageResult = ci;
                                    break;
                                }
                            }
                        } 
                    }
                }
            }
            else // otherwise, use default
            {
                // Both a genuine en_US and any culture without a matching RecoLanguage member
                // reach this branch, so the input culture is returned without a support check.
                languageResult = defaultCultureInfo;
            }
            return languageResult;
        }
        #endregion Non-Latin Language Support Added

}
}
