using Evritra.CertificateValidation;
using System;
using System.Linq;
using System.Configuration;
using System.Xml;
using System.Security.Cryptography;
using System.IO;
using com.evritra.writeanywhere;
using com.evritra.writeanywhere.Settings;
using com.evritra.utilities.writeit.metrics;
using System.Runtime.InteropServices;

namespace com.evritra.utilities.Update
{
    /// <summary>
    /// Static helpers for the update check. They load and validate the signed manifest and compare
    /// its version with the running application. They also validate a downloaded installer by
    /// version, SHA-256 checksum and code signature.
    /// </summary>
    public class AutoUpdateUtil
    {
        #region Constants

        private static IDataManager _registryManager = new RegistryDataManger();

        private const string FILENAMEXPATH = "/update/filename";
        private const string VERSIONXPATH = "/update/version";
        private const string CHECKSUMXPATH = "/update/checksum";

        #endregion

        #region PublicMethods

        /// <summary>
        /// API to check if the setup file has a valid signature or not.
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        public static bool IsSetupExeSigned(string FileName)
        {
            bool bReturn = false;
            try
            {
                bReturn = (TrustStatus.Valid == FileValidator.GetTrustStatus(FileName));
            }
            catch(Exception exp)
            {
                // A failure to query the trust status counts as unsigned.
                DesktopLogger.WriteLine("AutoUpdateUtil.IsSetupExeSigned : Failed to check if the application update setup is signed.", exp);
            }
            return bReturn;
        }

        /// <summary>
        /// API to get the SHA256 hash value for the given file name.
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        public static string SHA256Checksum(string FileName)
        {
            string sResult = null;

            try
            {
                using (var sha256 = SHA256.Create())
                {
                    using (var stream = File.OpenRead(FileName))
                    {
                        if (null != sha256)
                        {
                            byte[] bHash = sha256.ComputeHash(stream);
                            if (null != bHash)
                            {
                                // Example: hash bytes AB 01 ... become "AB-01-..." and then
                                // "ab01...". A SHA-256 result is always 64 hex characters.
                                sResult = BitConverter.ToString(bHash).Replace("-", "").ToLower();
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Any failure, such as a missing or unreadable file, yields null rather than an
                // exception.
                DesktopLogger.WriteLine("AutoUpdateUtil.SHA256Checksum : Failed to generate the checksum for the given file @ " + FileName, exp);
            }

            return sResult;
        }

        /// <summary>
        /// API to load the XML document from the base uri and the file name parameter.
        /// </summary>
        /// <param name="baseUriString">base URI to build the complete uri - http://127.0.0.1</param>
        /// <param name="fileName">file name to be appended to the base URI - Example.xml</param>
        /// <param name="xmlLangVersionDocument"></param>
        /// <returns></returns>
        public static ReturnType LoadXmlDocument(string baseUriString, string fileName, out XmlDocument xmlLangVersionDocument)
        {
            ReturnType ret = ReturnType.Unknown;

            xmlLangVersionDocument = null;

            // A null or relative base string throws here before any check. CheckForUpdate catches
            // it and reports ERROR_UPGRADE_XML.
            Uri baseUri = new Uri(baseUriString);

            Uri completeUri;

            // The cache-busting query is added only for http and https; other schemes such as file
            // keep the bare name. Example: "Update-3.xml" becomes "Update-3.xml?var=12345".
            if (baseUri.Scheme == Uri.UriSchemeHttp || baseUri.Scheme == Uri.UriSchemeHttps)
            {
                System.Random random = new System.Random();
                //When filename is appended to baseUri then uri is cached
                //To prevent caching and get the new recent XML we appending a random number to the uri
                fileName += "?var=" + random.Next().ToString();
            }

            if (Uri.TryCreate(baseUri, fileName, out completeUri))// out is used to output a value from the method (return more than 1 value)
            {
                // The connectivity timeout is 2000 ms in asynchronous mode and 1000 ms otherwise.
                if (ConnectionUtility.CheckURLConnectivity(completeUri, UpdateManager.Instance.IsAsync ? 2000 : 1000))
                {
                    if (ConnectionUtility.ConnectAndLoad(completeUri, out xmlLangVersionDocument))
                    {
                        // A document whose signature fails still comes back in the out parameter.
                        // Callers must read it only when the result is INFO_UPGRADEXML_AVAILABLE.
                        if (TrustStatus.Valid == XMLFileValidator.GetTrustStatus(xmlLangVersionDocument))
                        {
                            ret = ReturnType.INFO_UPGRADEXML_AVAILABLE;
                        }
                        else
                        {
                            ret = ReturnType.ERROR_UPGRADE_XMLSIGNED;
                            DesktopLogger.WriteLine("Check Updates : Failed to validate the signature of auto upgrade xml file.");
                        }
                    }
                    else
                    {
                        ret = ReturnType.ERROR_UPGRADE_XML;
                        // This throw discards the ret value just set. CheckForUpdate catches it
                        // and reports ERROR_UPGRADE_XML.
                        throw new Exception("Failed to connect to network to get the Update xml.Failed to create web request object.");
                    }
                }
                else
                {
                    ret = ReturnType.ERROR_UPGRADE_XML;
                    if (null != completeUri)
                    {
                        DesktopLogger.WriteLine(string.Format("Failed to load the upgrade xml file - {0}. Please check the Uri or filename in configuration.", completeUri.ToString()));
                    }
                    else
                    {
                        DesktopLogger.WriteLine("Failed to load the upgrade xml file. Please check the Uri or filename in configuration.");
                    }
                }
            }
            else
            {
                ret = ReturnType.ERROR_UPGRADE_XMLURI;
                if (null != completeUri)
                {
                    DesktopLogger.WriteLine(string.Format("Failed to load the auto upgrade xml file - {0}. Please check the Uri or filename in configuration.", completeUri.ToString()));
                }
                else
                {
                    DesktopLogger.WriteLine("Failed to load the auto upgrade xml file. Please check the Uri or filename in configuration.");
                }
            }

            return ret;
        }

        /// <summary>
        /// API to verify if application update is available or not.
        /// This checks if the application is upto-date or newer version is available for update.
        /// </summary>
        /// <param name="baseUriString">base URI of the update location</param>
        /// <param name="xmlFileName">auto upgrade xml file name</param>
        /// <param name="autoUpdateXmlDetails">details of the available update</param>
        /// <returns>return code denoting if application update available or not</returns>
        public static ReturnType CheckForUpdate(string baseUriString, string xmlFileName, ref UpdateDetail autoUpdateXmlDetails)
        {
            DesktopLogger.WriteLine("AutoUpdateUtil.CheckForUpdate : Check for application updates started.");

            //Assign out parameter
            autoUpdateXmlDetails = null;

            ReturnType ret = ReturnType.Unknown;
            XmlNode fileNode = null, versionNode = null, checknode = null;
            string upgradeFilename = string.Empty, upgradeVersion = string.Empty, upgradeChecksum = string.Empty;
            string tempSetupPath = string.Empty;

            upgradeFilename = "WRITEit-Setup.exe";

            try
            {
                XmlDocument xmlDoc = null;

                //Load the auto upgrade xml as XmlDocument
                //Ex: http://localhost/Update-2.xml.
                ret = LoadXmlDocument(baseUriString, xmlFileName, out xmlDoc);

                if (ReturnType.INFO_UPGRADEXML_AVAILABLE == ret && null != xmlDoc)
                {
                    fileNode = xmlDoc.SelectSingleNode(FILENAMEXPATH);
                    versionNode = xmlDoc.SelectSingleNode(VERSIONXPATH);
                    checknode = xmlDoc.SelectSingleNode(CHECKSUMXPATH);

                    // All three nodes must exist under the root element "update", otherwise the
                    // result is ERROR_UPGRADE_XMLVALUE. Empty text is accepted here. An empty file
                    // name or version fails later in VerifyUpdateDetails.
                    if (null != fileNode && null != versionNode && null != checknode)
                    {
                        upgradeFilename = fileNode.InnerText;
                        upgradeVersion = versionNode.InnerText;
                        upgradeChecksum = checknode.InnerText;
                    }
                    else
                    {
                        ret = ReturnType.ERROR_UPGRADE_XMLVALUE;
                        DesktopLogger.WriteLine("AutoUpdateUtil.CheckForUpdate : Application update xml values are incorrect.Please check the xml.");
                    }
                }
            }
            catch(Exception exp)
            {
                DesktopLogger.WriteLine("AutoUpdateUtil.CheckForUpdate : Failed while opening and reading Application update xml file. Please check the xml file.", exp);
                fileNode = null;
                ret = ReturnType.ERROR_UPGRADE_XML;
            }

            if (ReturnType.INFO_UPGRADEXML_AVAILABLE == ret)
            {
                // The installer path in the temp folder is fixed, and any file left there is
                // deleted before the new check. RemoveFile only logs failures, so a locked
                // leftover stays and the check still continues.
                tempSetupPath = Path.Combine(Path.GetTempPath(), "WRITE_F75549BD-375C-4CB2-8EA5-F348D459BC70_it.exe");
                RemoveFile(tempSetupPath);

                //Check if there is already new version available in the url.
                ret = VerifyUpdateDetails(baseUriString, upgradeFilename, upgradeVersion, upgradeChecksum, out autoUpdateXmlDetails);
                DesktopLogger.WriteLine("AutoUpdateUtil.CheckForUpdate : Checking for Application updates done returning code - " + ret.ToString());
            }
            return ret;
        }

        /// <summary>
        /// API to verify if the downloaded setup is having valid checksum value and a valid signature.
        /// This API will verify the downloaded setup against the checksum present in the
        /// Auto upgrade xml file.
        /// </summary>
        /// <param name="autoUpdateDetails">details read from the auto upgrade xml file</param>
        /// <param name="tempSetupPath">path of the downloaded setup file</param>
        /// <param name="updatedSetupExePath">path of the verified setup file</param>
        /// <returns></returns>
        public static ReturnType CheckValidSetup(UpdateDetail autoUpdateDetails, string tempSetupPath, out string updatedSetupExePath)
        {
            ReturnType ret = ReturnType.Unknown;
            updatedSetupExePath = null;
            try
            {

                string checksum = string.Empty;

                /**
                 * version check again because there might be race condition when configuration changes after download started
                 **/
                Version tempSetupVersion = SettingsUtil.GetFileVersion(tempSetupPath);
                Version currentAppVersion = GetExecutingApplicationVersion();
                DesktopLogger.WriteLine("AutoUpdateUtil.CheckValidSetup : Second level version check. new version : " + (null != tempSetupVersion ? tempSetupVersion.ToString() : "null") + " current version : " + (null != currentAppVersion ? currentAppVersion.ToString() : "null"));

                // This compares the version stamped in the downloaded file, not the manifest
                // value. A file that is not newer is rejected even when the manifest announced an
                // update. A null file version throws here and the catch reports
                // ERROR_UPGRADE_DOWNLOAD. A null current version lets any file version pass.
                if (tempSetupVersion.CompareTo(currentAppVersion) > 0)
                {
                    //Check SHA256Checksum for the application setup file in the temp folder
                    if (File.Exists(tempSetupPath))
                    {
                        checksum = SHA256Checksum(tempSetupPath);

                        // SHA256Checksum returns lowercase hex, or null on failure. The comparison
                        // ignores case, and a null result never matches, which gives
                        // ERROR_UPGRADE_CHECKSUM. A null autoUpdateDetails or Checksum throws and
                        // ends in the catch.
                        if (autoUpdateDetails.Checksum.Equals(checksum, StringComparison.InvariantCultureIgnoreCase))
                        {
                            //File is having valid checksum.
                            //Check if the file has a valid signature or not.
                            if (IsSetupExeSigned(tempSetupPath))
                            {
                                updatedSetupExePath = tempSetupPath;
                                ret = ReturnType.INFO_DOWNLOAD_AVAILABLE;
                                DesktopLogger.WriteLine("AutoUpdateUtil.CheckValidSetup : Application Update is available with version " + tempSetupVersion.ToString());
                            }
                            else
                            {
                                ret = ReturnType.ERROR_UPGRADE_SIGNED;
                                DesktopLogger.WriteLine("AutoUpdateUtil.CheckValidSetup : Application Update Setup executable may be corrupt or incorrect or not signed.");
                            }
                        }
                        else
                        {
                            ret = ReturnType.ERROR_UPGRADE_CHECKSUM;
                            DesktopLogger.WriteLine("AutoUpdateUtil.CheckValidSetup : Application Update setup is having invalid checksum.");
                        }
                    }
                    else
                    {
                        ret = ReturnType.ERROR_UPGRADE_DOWNLOAD;
                        DesktopLogger.WriteLine("AutoUpdateUtil.CheckValidSetup : Could not find the downloaded upgrade setup in the temporary location @ " + tempSetupPath);
                    }
                }
                else
                {
                    ret = ReturnType.ERROR_UPGRADE_CHECK;
                    DesktopLogger.WriteLine("AutoUpdateUtil.CheckValidSetup : Application is either up-to-date or problem in downloading the Update setup.");
                }
            }
            catch (Exception exp)
            {
                DesktopLogger.WriteLine("AutoUpdateUtil.CheckValidSetup : Failed to check validity of the application update setup.", exp);
                ret = ReturnType.ERROR_UPGRADE_DOWNLOAD;
            }

            DesktopLogger.WriteLine("AutoUpdateUtil.CheckValidSetup : Download application update setup is done with returncode - " + ret.ToString());
            return ret;
        }

        /// <summary>
        /// API to check if the given file is locked by another process.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool IsFileLocked(string filePath)
        {
            try
            {
                // File.Open with only a mode asks for read-write access with no sharing, so any
                // other open handle on the file makes this throw.
                using (File.Open(filePath, FileMode.Open))
                {

                }
            }
            catch (IOException ioExp)
            {
                // The low 16 bits of the HRESULT hold the Win32 error code: 32 is a sharing
                // violation and 33 a lock violation. Any other IOException returns false,
                // including a missing file. Exceptions that are not IOExceptions, such as access
                // denied, propagate to the caller.
                var errorCode = Marshal.GetHRForException(ioExp) & ((1 << 16) - 1);
                return errorCode == 32 || errorCode == 33;
            }
            return false;
        }

        public static void RemoveFile(string filePath)
        {
            try
            {
                // Null or empty paths and absent files are ignored. Delete failures are logged,
                // never thrown.
                if (!String.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception exp)
            {
                DesktopLogger.WriteLine("AutoUpdateUtil.RemoveFile : Failed to remove the setup file @ " + filePath, exp);
            }
        }

        /// <summary>
        /// API to determine if update setup is going to happen.
        /// Early determination of network connection avoids cleaning up the existing old setup.
        /// Checks Internet Connection and UpdateManager URL
        /// </summary>
        /// <returns></returns>
        public static bool CheckConnectivity()
        {
            bool bRet = false;
            // Missing or empty settings fall back to the built-in URL and file name.
            string baseUri = System.Configuration.ConfigurationSettings.AppSettings.Get("AutoUpdateBaseURL");
            if (string.IsNullOrEmpty(baseUri))
            {
                baseUri = "https://downloads.example/apps/WRITEit/Install/";
            }
            string xmlFileName = System.Configuration.ConfigurationSettings.AppSettings.Get("AutoUpdateXmlFile");
            if (string.IsNullOrEmpty(xmlFileName))
            {
                xmlFileName = "Update-3.xml";
            }
            // On systems that are not Evritra systems the manifest name gets an underscore
            // prefix, e.g. "Update-3.xml" becomes "_Update-3.xml".
            if (!IsEvritraSystem())
            {
                xmlFileName = "_" + xmlFileName;
            }

            // A malformed AutoUpdateBaseURL throws here, and this method does not catch it. Unlike
            // LoadXmlDocument, no random query is added and the timeout is always 2000 ms.
            Uri baseUriFromConfigFile = new Uri(baseUri);
            Uri completeUri;

            if (Uri.TryCreate(baseUriFromConfigFile, xmlFileName, out completeUri))
            {
                if (ConnectionUtility.CheckURLConnectivity(completeUri, 2000))
                {
                    bRet = true;
                }
            }

            return bRet;
        }

        public static bool IsEvritraSystem()
        {
            // Without a SystemInfo the machine is treated as a Evritra system, so the unprefixed
            // manifest name is used.
            if (sysinfo == null)
                return true;
            return sysinfo.IsEvritraSystem();
        }

        #endregion

        #region PrivateMethods

        private static Version GetExecutingApplicationVersion()
        {
            return SettingsUtil.GetExecutingApplicationVersion();
        }
        /// <summary>
        /// API to verify if application update is available or not.
        /// This checks if the application is upto-date or newer version is available for update.
        /// </summary>
        /// <param name="baseUriString">base URI of the update location</param>
        /// <param name="upgradeFilename">setup file name from the auto upgrade xml</param>
        /// <param name="upgradeVersion">setup version from the auto upgrade xml</param>
        /// <param name="upgradeFileChecksum">setup checksum from the auto upgrade xml</param>
        /// <param name="autoUpdateXmlDetails">out parameter with the details of the available update</param>
        /// <returns>return code denoting if application update available or not</returns>
        private static ReturnType VerifyUpdateDetails(string baseUriString, string upgradeFilename, string upgradeVersion, string upgradeFileChecksum, out UpdateDetail autoUpdateXmlDetails)
        {
            ReturnType ret = ReturnType.Unknown;
            autoUpdateXmlDetails = null;
            try
            {
                Uri baseUriFromConfigFile = new Uri(baseUriString);
                Uri uri = null;

                //Check if navigable uri exists or not
                if (!String.IsNullOrEmpty(upgradeFilename) && Uri.TryCreate(baseUriFromConfigFile, upgradeFilename, out uri))
                {
                    //Check Connectivity with the Destination URI
                    if (ConnectionUtility.CheckURLConnectivity(uri, UpdateManager.Instance.IsAsync ? 2000 : 1000))
                    {
                        Version tmpVersion = new Version(upgradeVersion);
                        Version appVersion = GetExecutingApplicationVersion();

                        DesktopLogger.WriteLine("AutoUpdateUtil.VerifyUpdateDetails : First level version check. new version : " + tmpVersion + " current version : " + (null != appVersion ? appVersion.ToString() : "null"));

                        if (tmpVersion.CompareTo(appVersion) > 0)
                        {
                            // The details keep the manifest strings as given. CheckValidSetup
                            // later compares Checksum against the downloaded file.
                            autoUpdateXmlDetails = new UpdateDetail(upgradeFilename, upgradeVersion, upgradeFileChecksum);
                            ret = ReturnType.INFO_UPGRADE_AVAILABLE;
                            DesktopLogger.WriteLine("AutoUpdateUtil.VerifyUpdateDetails : Application Update is available with version : " + autoUpdateXmlDetails.Version);
                        }
                        else
                        {
                            ret = ReturnType.INFO_ALREADY_UPGRADED;
                            DesktopLogger.WriteLine("AutoUpdateUtil.VerifyUpdateDetails : Application is up-to-date.");
                        }
                    }
                    else
                    {
                        ret = ReturnType.ERROR_UPGRADE_DOWNLOAD;
                        if (null != uri)
                        {
                            DesktopLogger.WriteLine(string.Format("AutoUpdateUtil.VerifyUpdateDetails : Failed to connect and download Application update using the url - {0}.", uri.ToString()));
                        }
                        else
                        {
                            DesktopLogger.WriteLine("AutoUpdateUtil.VerifyUpdateDetails : Failed to connect and download Application update.");
                        }
                    }
                }
                else
                {
                    ret = ReturnType.ERROR_UPGRADE_URI;
                    if (null != uri)
                    {
                        DesktopLogger.WriteLine(string.Format("AutoUpdateUtil.VerifyUpdateDetails : Failed to download Application update as the URL is incorrect - {0}.", uri.ToString()));
                    }
                    else
                    {
                        DesktopLogger.WriteLine("AutoUpdateUtil.VerifyUpdateDetails : Failed to download Application update as the URL is invalid.");
                    }
                }
            }
            catch(Exception exp)
            {
                DesktopLogger.WriteLine("AutoUpdateUtil.VerifyUpdateDetails : Failed to verify the Application update setup.", exp);
                ret = ReturnType.ERROR_UPGRADE_CHECK;
            }

            return ret;
        }

        protected static SystemInfo sysinfo = new SystemInfo();
        #endregion
    }
}
