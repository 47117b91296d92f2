/*
 * Supplies one settings level from a signed XML subscription file fetched from a configured base
 * URI, with a copy cached in the settings folder. The constructor runs Init, which downloads only
 * when CheckToDownloadSubscriptionFile finds the last check older than the configured interval or
 * finds no cached copy. A download passing the signature check becomes the XmlDataManager and is
 * written to the cache. When nothing has loaded after that, Init reads the cached copy instead.
 * Reads go through Get, Set always returns false, and ForceReload deletes the cache before forcing
 * a download.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using com.evritra.utilities;
using Evritra.CertificateValidation;

namespace com.evritra.writeanywhere.Settings
{
    /// <summary>
    /// Manages xml file downloaded from web.
    /// </summary>
    public class WebSubscriptionSettings : SettingsBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the WebSubscriptionSettings class.
        /// </summary>
        /// <param name="nextLevelSettings">Settings before current level, if any.</param>
        /// <param name="location">Location of current level settings.</param>
        public WebSubscriptionSettings(SettingsBase nextLevelSettings, Enumerations.SettingsLocation location)
            : base(nextLevelSettings, location)
        {
            // Passing false leaves the download decision to CheckToDownloadSubscriptionFile; only
            // ForceReload passes true.
            Init(false);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Initializes the manager.
        /// </summary>
        private void Init(bool forceLoad = false)
        {
            try
            {
                // forceLoad skips the interval and cache checks entirely.
                if (forceLoad || CheckToDownloadSubscriptionFile())
                {
                    string baseUri = SettingsUtil.GetAppSettingString(Constants.Path.WebSubscriptionFilePathKey);
                    string subscriptionFileName = SettingsUtil.GetAppSettingString(Constants.Path.WebSubscriptionFileName);

                    // With no base URI configured nothing is downloaded, and the finally block
                    // falls back to the cached file.
                    if (!string.IsNullOrEmpty(baseUri))
                    {
                        // A malformed base URI throws here; the general catch logs it and the
                        // finally block still tries the cache.
                        Uri baseFilePath = new Uri(baseUri);
                        if (!string.IsNullOrEmpty(subscriptionFileName))
                        {
                            LoadSubscriptionFile(baseFilePath, subscriptionFileName);
                        }

                        // Saving only when IsSettingsLoaded is true keeps a failed or unverified
                        // download from being written over the cache.
                        if (IsSettingsLoaded)
                        {
                            SaveCachedSubscriptionFile();
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                DesktopLogger.WriteLine("Failed to download the Web subscription file.", webEx);
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Failed to initialize the Web Subscription file settings.", ex);
            }
            finally
            {
                // This runs on success and on every failure path. That includes the case where no
                // download was needed, so within the interval settings are normally loaded from
                // the cache here.
                try
                {
                    //Try to load cached web subscription file if its exists.
                    if (!IsSettingsLoaded)
                    {
                        DesktopLogger.WriteLine("Trying to load cached subscription file.");
                        LoadCachedSubscriptionFile();
                    }
                }
                catch (Exception ex)
                {
                    DesktopLogger.WriteLine("Failed to download the Web subscription file Or failed to find Web subscription cached file.\n " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns true when a download is due. For example, with a 24-hour interval, a last check
        /// 30 hours ago gives 30 &gt; 24 and so true. A check 10 hours ago gives false unless the
        /// cached file is missing.
        /// </summary>
        private bool CheckToDownloadSubscriptionFile()
        {
            bool result = false;

            try
            {
                string timeString = "";

                DateTime tempDataTime = DateTime.MinValue;
                Enumerations.SettingsLocation tempLocation = Enumerations.SettingsLocation.User;
                //Try to obtain web subscription file downloaded last time from user settings file.
                if (_nextLevelSettings != null)
                {
                    // The last check time comes from the next-level settings. Without a next level
                    // the time stays DateTime.MinValue, so the elapsed hours are huge and a
                    // download is due.
                    timeString = _nextLevelSettings.GetSettings<string>(Enumerations.SettingsKey.AutomaticUpdateCheckDateTime.GetDescription(), ref tempLocation);

                    if (!string.IsNullOrEmpty(timeString))
                    {
                        try
                        {
                            // An unparseable timestamp is treated like no timestamp, which forces
                            // a download.
                            tempDataTime = Convert.ToDateTime(timeString);
                        }
                        catch
                        {
                            tempDataTime = DateTime.MinValue;
                        }
                    }
                }

                // A non-numeric value makes Convert.ToInt32 throw. The empty catch then leaves
                // result false, so only the cache-existence check in finally decides.
                string autoUpdateIntervalHours = System.Configuration.ConfigurationSettings.AppSettings.Get("AutoUpdateIntervalHours");
                int interval = 24;
                if (!string.IsNullOrEmpty(autoUpdateIntervalHours))
                {
                    interval = Convert.ToInt32(autoUpdateIntervalHours);
                }

                // Zero would make any elapsed time trigger a download, so it is replaced by the
                // 24-hour default.
                if (interval == 0)
                {
                    interval = 24;
                }

                //if last update downloaded xgsettings within the update interval, then no need to download again.
                TimeSpan timeDiff = DateTime.Now.Subtract(tempDataTime);
                result = (timeDiff.TotalHours > (interval));
            }
            catch { }
            finally
            {
                //Check if subscription file exists
                if (!result)
                {
                    // Even inside the interval, a missing cache file forces a download so that
                    // there is something to load.
                    result = !IsSubscriptionFileCached();
                }
            }

            return result;
        }

        /// <summary>
        /// Failures are logged and not rethrown. Init learns of them only through IsSettingsLoaded
        /// staying false.
        /// </summary>
        private void LoadSubscriptionFile(Uri baseUri, string subscriptionFileName)
        {
            try
            {
                if (!string.IsNullOrEmpty(subscriptionFileName))
                {
                    //If its a web source, then add a query string with random no to bypass web cahce. (To make sure that the latest file is dowloaded from web everytime)
                    if (baseUri.Scheme == Uri.UriSchemeHttp || baseUri.Scheme == Uri.UriSchemeHttps)
                    {
                        // The random query value is added only for http and https URIs, so each
                        // request differs and cached responses are not reused.
                        Random rnd = new Random();
                        subscriptionFileName = subscriptionFileName + "?var=" + rnd.Next().ToString();
                    }

                    Uri fullPath = null;
                    if (Uri.TryCreate(baseUri, subscriptionFileName, out fullPath))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.PreserveWhitespace = true;

                        if (ConnectionUtility.ConnectAndLoad(fullPath, out doc))
                        {
                            // Any status other than OK throws below. The catch logs it, so the
                            // unverified content is never used.
                            if (XMLFileValidator.GetTrustStatus(doc) == TrustStatus.OK)
                            {
                                // The data manager is built from the verified document's XML text
                                // rather than from the URI, so the content that was checked is the
                                // content that is loaded.
                                _dataManager = new XmlDataManager(new StringReader(doc.InnerXml));
                                IsSettingsLoaded = true;
                                DesktopLogger.WriteLine("WebSubscriptionSettings.Init(): Found settings: " + fullPath.ToString());
                            }
                            else
                            {
                                throw new Exception("Web subscription file is not signed. Validation of signature failed.");
                            }
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                DesktopLogger.WriteLine("Failed to download the Web subscription file.", webEx);
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Failed to initialize the Web Subscription file settings.", ex);
            }
        }

        /// <summary>
        /// True only if the cache file exists at the settings folder path.
        /// </summary>
        private bool IsSubscriptionFileCached()
        {
            bool result = false;

            string cachedPath = SettingsUtil.GetSettingsFolder() + @"\" + Constants.Path.CachedSubcriptionFileName;
            if (!string.IsNullOrEmpty(cachedPath) && File.Exists(cachedPath))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// True when the cached file was last written at or after lastModified; false when the file
        /// is missing.
        /// </summary>
        private bool IsCachedSubscriptionFileUpdated(DateTime lastModified)
        {
            bool result = false;

            string cachedPath = SettingsUtil.GetSettingsFolder() + @"\" + Constants.Path.CachedSubcriptionFileName;
            if (!string.IsNullOrEmpty(cachedPath) && File.Exists(cachedPath))
            {
                DateTime cachedFileTime = File.GetLastWriteTime(cachedPath);
                result = (cachedFileTime >= lastModified);
            }

            return result;
        }

        /// <summary>
        /// A missing file is logged and leaves IsSettingsLoaded unchanged.
        /// </summary>
        private void LoadCachedSubscriptionFile()
        {
            try
            {
                string cachedSubscriptionFile = SettingsUtil.GetSettingsFolder() + @"\" + Constants.Path.CachedSubcriptionFileName;
                if (!string.IsNullOrEmpty(cachedSubscriptionFile) && File.Exists(cachedSubscriptionFile))
                {
                    _dataManager = new XmlDataManager(cachedSubscriptionFile);
                    IsSettingsLoaded = true;
                }
                else
                {
                    DesktopLogger.WriteLine(string.Format("Failed to find Web subscription cached file at {0}.", cachedSubscriptionFile));
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Failed to load Web subscription cached file.", ex);
            }
        }

        /// <summary>
        /// The settings folder is created before saving. A save failure is only logged, and the
        /// downloaded data stays in use in memory.
        /// </summary>
        private async void SaveCachedSubscriptionFile()
        {
            try
            {
                string cachedSubscriptionFile = SettingsUtil.GetSettingsFolder() + @"\" + Constants.Path.CachedSubcriptionFileName;
                if (!string.IsNullOrEmpty(cachedSubscriptionFile))
                {
                    //Make sure that the directory in which file will be saved is created.
                    SettingsUtil.CreateDirectory(SettingsUtil.GetSettingsFolder());

                    _dataManager.Save(cachedSubscriptionFile);
                    DesktopLogger.WriteLine("WebSubscriptionSettings.Init(): Saving cached settings: " + cachedSubscriptionFile);
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Failed to cache Web subscription file dowloaded from web.", ex);
            }
        }

        /// <summary>
        /// Returns true only when the file existed and was deleted; a missing file or a delete
        /// error returns false.
        /// </summary>
        private bool DeleteSubscriptionFile()
        {
            try
            {
                string cachedSubscriptionFile = SettingsUtil.GetSettingsFolder() + @"\" + Constants.Path.CachedSubcriptionFileName;
                if (!string.IsNullOrEmpty(cachedSubscriptionFile) && File.Exists(cachedSubscriptionFile))
                {
                    File.Delete(cachedSubscriptionFile);
                    DesktopLogger.WriteLine("WebSubscriptionSettings.DeleteSubscriptionFile(): Delete cached settings: " + cachedSubscriptionFile);
                    return true;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Failed to delete the cached Web subscription file.", ex);
            }

            return false;
        }

        #endregion

        #region Overrides

        protected override bool Get<T>(string key, ref T value)
        {
            // The settings header is prepended because keys are stored under a root tag in the
            // subscription XML.
            key = Constants.Application.SettingsHeader + key;
            return _dataManager.GetData<T>(key, ref value);
        }

        protected override bool Set<T>(string key, T value)
        {
            // This level accepts no writes; it reports failure without changing anything.
            return false;
        }

        protected override bool ForceReload(Enumerations.SettingsLocation location)
        {
            // Because the cache is deleted first, a failed forced download cannot fall back to the
            // old cached copy. The location argument is not used, and true is returned whatever
            // Init achieved.
            DeleteSubscriptionFile();
            Init(true);
            return true;
        }

        #endregion
    }
}
