using com.evritra.rallazo.pil.model;
using com.evritra.writeanywhere.app;
using System;
using System.Globalization;

namespace com.evritra.utilities
{
    /// <summary>
    /// Works out the configured, system, best-fit and default cultures once, on first use of
    /// Instance, and applies one of them as the default thread culture on request. Settings and the
    /// update manager use underscores in language codes (en_US), while CultureInfo uses hyphens
    /// (en-US).
    /// </summary>
    public class LanguageManager
    {
        private const string DEFAULTLANGUAGESTR = "en_US";

        private static LanguageManager _instance;
        private bool isLanguageLoadedFromConfiguration = false;
        private bool isLanguageSupported = false;
        // Can differ from the system culture; set when a supported language is configured
        public CultureInfo ConfiguredCultureInfo = null;
        public CultureInfo SystemCultureInfo = null;
        public CultureInfo BestFitCultureInfo = null;

        private RecoEngine currentRecoEngine;
        public RecoEngine CurrentRecoEngine
        {
            get
            {
                return currentRecoEngine;
            }
            set
            {
                currentRecoEngine = value;
            }
        }

        public CultureInfo DefaultCultureInfo = new CultureInfo(DEFAULTLANGUAGESTR.Replace("_", "-"));

        private LanguageManager()
        { 
            // The engine is read first because both the pending pack update and the update-manager
            // calls in Initialze happen only for GardeTix.
            currentRecoEngine = ConvertToLocalRecoEngine(InitWASettings.SetOCREngine()); // (o) Check the current reco engine

            if (currentRecoEngine  == RecoEngine.GardeTix)
            {
                // Runs before Initialze queries the update manager for language details.
                CompletePendingLanguagePackUpdate(); // Complete the pending language pack update
            }

            Initialze();
        }

        // OCR Components should have same enum as the CoreApp RecoEngine
        private RecoEngine ConvertToLocalRecoEngine(com.evritra.rallazo.pil.model.RecoEngine recoEngine)
        {
            return recoEngine;
        }
        /// <summary>
        /// Instance of LanguageManager
        /// </summary>
        public static LanguageManager Instance
        {
            get
            {
                // Created on first access. The constructor reads settings and, for GardeTix,
                // completes a pending language pack update.
                if (_instance == null)
                {
                    _instance = new LanguageManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Returns True if the application is loaded with language from configuration file
        /// </summary>
        public bool IsLanguageLoadedFromConfiguration
        {
            get
            {
                return isLanguageLoadedFromConfiguration;
            }
            set
            {
                isLanguageLoadedFromConfiguration = value;
            }
        }

        /// <summary>
        /// Is a best fit language found for the system language
        /// </summary>
        public bool IsLanguageSupported
        {
            get
            {
                return isLanguageSupported;
            }
            set
            {
                isLanguageSupported = value;
            }
        }

        private void CompletePendingLanguagePackUpdate()
        {
            Update.LanguageUpdateManager.Instance.UpdatePendingLanguagePack();
        }

        private void Initialze()
        {
            Update.LanguageUpdateDetail languageDetails = null;

            string configuredLanguageStr = "";
            // If the setting is absent, ConfiguredCultureInfo stays null and
            // IsLanguageLoadedFromConfiguration stays false.
            if (com.evritra.writeanywhere.Settings.SettingsManager.Instance.TryGet<string>(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.OCR_CurrentLanguageCode, out configuredLanguageStr, com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation.HKCU))
            {
                if (!string.IsNullOrEmpty(configuredLanguageStr) && InitWASettings.IsSupportedLanguage(configuredLanguageStr))
                {
                    isLanguageLoadedFromConfiguration = true;
                    // For example, a stored fr_FR becomes fr-FR for CultureInfo.
                    ConfiguredCultureInfo = new CultureInfo(configuredLanguageStr.Replace("_", "-"));

                    if (currentRecoEngine == RecoEngine.GardeTix)
                    {
                        Update.LanguageUpdateManager.Instance.ConfiguredLanguage = configuredLanguageStr;
                    }
                }
                else
                {
                    isLanguageLoadedFromConfiguration = false;
                    ConfiguredCultureInfo = null;
                }
            }

            SystemCultureInfo = CultureInfo.CurrentCulture;
            if (currentRecoEngine == RecoEngine.GardeTix && SystemCultureInfo != null)
            {
                // For example, de-DE becomes de_DE before the lookup. CurrentOSLanguage is set
                // only when the update manager has details for that code.
                string OSLanguageStr = SystemCultureInfo.Name.Replace('-', '_');
                if (Update.LanguageUpdateManager.Instance.GetLanguageDetailsFromUpdates(
                                                                                    OSLanguageStr, out languageDetails))
                {
                    Update.LanguageUpdateManager.Instance.CurrentOSLanguage = OSLanguageStr;
                }
            }
            // Any exception from the engine lookup is logged and treated as no match.
            GetBestFitSupportedLanguage(SystemCultureInfo, out BestFitCultureInfo);
            if (BestFitCultureInfo != null)
            {
                isLanguageSupported = true;
                if (currentRecoEngine == RecoEngine.GardeTix)
                {
                    string BestFitLanguageStr = BestFitCultureInfo.Name.Replace("-", "_");
                    Update.LanguageUpdateManager.Instance.BestFitLanguage = BestFitLanguageStr;
                }
            }
            else
            {
                isLanguageSupported = false;
                // IsLanguageSupported stays false. That flag is the only sign that en-US here is a
                // fallback rather than a match.
                BestFitCultureInfo = DefaultCultureInfo;
            }
        }
        /// <summary>
        /// Set the Culture to CurrentUICulture and CurrentCulture type
        /// </summary>
        /// <param name="cultureInfo"></param>
        private void SetCulture(CultureInfo cultureInfo)
        {
            // These defaults apply to threads in the application domain that have no culture set
            // explicitly. A thread that assigned its own culture keeps it.
            CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
            CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
        }
        /// <summary>
        /// Sets the current culture to System culture
        /// </summary>
        public void SetSystemCulture()
        {
            SetCulture(SystemCultureInfo);
        }
        /// <summary>
        /// Sets the current culture to Default culture
        /// </summary>
        public void SetDefaultCulture()
        {
            SetCulture(DefaultCultureInfo);
        }
        /// <summary>
        /// Sets the current culture to BestFit culture
        /// </summary>
        public void SetBestFitCulture()
        {
            SetCulture(BestFitCultureInfo);
        }
        /// <summary>
        /// Sets the current culture to Configured culture. This is not same as System culture
        /// </summary>
        public void SetConfiguredCulture()
        {
            // ConfiguredCultureInfo is null unless a supported language was configured. In that
            // case null is what gets passed on.
            SetCulture(ConfiguredCultureInfo);
        }
        /// <summary>
        /// Get the Best Fit Supported language to the current default language
        /// </summary>
        /// <param name="sysCultureInfo"></param>
        /// <param name="bestCultureInfo"></param>
        private void GetBestFitSupportedLanguage(CultureInfo sysCultureInfo, out CultureInfo bestCultureInfo)
        {
            // Assigned first because an out parameter must be set on every path, including the
            // catch.
            bestCultureInfo = null;
            try
            {
                bestCultureInfo = InitWASettings.GetBestLanguageForEngine(sysCultureInfo);
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("App.GetAvailableLanguages : Failed to get Best fit language for the application.", e);
            }
        }

    }
}
