/*
 * Reads the language update manifest and related version and resource manifests, turns their XML
 * into update detail objects, and supplies the file helpers the update flow needs. LoadXmlDocument
 * is the shared path for URI-based reads. It builds the URL, checks reachability, downloads the
 * document and accepts it only when its trust status is TRUSTED. GetLanguageUpdates,
 * GetVersionDetails and GetResourceFileDetails then read it with XPath and report the outcome as a
 * ReturnType. A stream overload of GetLanguageUpdates parses without downloading, and the
 * remaining methods hash, delete and unzip downloaded files and test whether a language folder
 * holds .res files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using Evritra.CertificateValidation;
using com.evritra.writeanywhere.Settings;

namespace com.evritra.utilities.Update
{
    public class LanguageUpdateUtil
    {
        #region PRIVATE XPATH CONSTANTS
        
        /// <summary>
        /// Absolute path: each resource element directly under the root resources element is one
        /// language pack entry.
        /// </summary>
        private const string RESOURCEXPATH = "/resources/resource";
        /// <summary>
        /// Used as an attribute name on each resource element through Attributes[], not as an XPath
        /// query.
        /// </summary>
        private const string LANGUAGEXPATH = "lang";
        /// <summary>
        /// Relative to a resource or file node; these name child elements whose inner text is
        /// copied.
        /// </summary>
        private const string FILENAMEXPATH = "filename";
        private const string VERSIONXPATH = "version";
        private const string CHECKSUMXPATH = "checksum";
        /// <summary>
        /// Paths inside a resource manifest, whose root element is resource rather than resources.
        /// </summary>
        private const string LOCALVERSIONXPATH = "/resource/version";
        private const string RESOURCEFILEDETAILSXPATH = "/resource/file";
        #endregion

        private static IDataManager _registryManager = new RegistryDataManger();

        #region PUBLIC METHODS
        /// <summary>
        /// Uses the calling thread's current culture name, such as en-US, so a culture changed on
        /// that thread is reported instead of the system setting.
        /// </summary>
        public static string GetCurrentOSLangauge()
        {
            string os_language = System.Globalization.CultureInfo.CurrentCulture.Name;
           return os_language;
        }

        
        /// <summary>
        /// Downloads the manifest through LoadXmlDocument and maps each resource node to a
        /// LanguageUpdateDetail. Any non-success status from LoadXmlDocument is returned unchanged
        /// and the list stays null. Any exception becomes ERROR_UPGRADE_XML, including the one
        /// thrown on a failed download or an invalid base URI. When loadingCached is false, a
        /// successfully parsed document is also saved to the cached folder; passing true skips that
        /// write.
        /// </summary>
        public static ReturnType GetLanguageUpdates(string baseUriString, string xmlFileName, out List<LanguageUpdateDetail> langUpdateXmlDetails, bool loadingCached = false)
        {
            DesktopLogger.WriteLine("Check for languages started.");

            langUpdateXmlDetails = null;
            ReturnType ret = ReturnType.Unknown;
            #region PATHCACHED
            /**Path for cached folder **/

            string cachedFolder = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Evritra\WRITEit\MyScripts\cached\");

            #endregion
            try
            {
                XmlDocument xmlLangVersionDocument = null;
                ret = LanguageUpdateUtil.LoadXmlDocument(baseUriString, xmlFileName, out xmlLangVersionDocument);
                if (ret == ReturnType.INFO_UPGRADEXML_AVAILABLE && xmlLangVersionDocument != null)
                {
                    var nodeCollection = xmlLangVersionDocument.SelectNodes(RESOURCEXPATH);
                    if (nodeCollection != null && nodeCollection.Count > 0)
                    {
                        // A missing attribute or child element yields an empty string rather than
                        // null. Setting Language also runs the on-disk installed check for every
                        // entry.
                        langUpdateXmlDetails = nodeCollection.OfType<XmlNode>().Select(node =>
                            new LanguageUpdateDetail
                            {
                                Language = (node.Attributes[LANGUAGEXPATH]) != null ? node.Attributes[LANGUAGEXPATH].InnerText : "",
                                FileName = (node.SelectSingleNode(FILENAMEXPATH)) != null ? node.SelectSingleNode(FILENAMEXPATH).InnerText : "",
                                Version = (node.SelectSingleNode(VERSIONXPATH)) != null ? node.SelectSingleNode(VERSIONXPATH).InnerText : "",
                                Checksum = (node.SelectSingleNode(CHECKSUMXPATH)) != null ? node.SelectSingleNode(CHECKSUMXPATH).InnerText : ""
                            }
                            ).ToList();

                        ret = ReturnType.INFO_UPGRADEXML_AVAILABLE;
                        if (!loadingCached)
                        {
                            ConnectionUtility.SaveFile(xmlLangVersionDocument, cachedFolder, "GardeTix_Cached.xml");
                        }
                    }
                    else
                    {
                        // A trusted manifest with no resource elements is reported as malformed,
                        // not as having no updates.
                        ret = ReturnType.ERROR_UPGRADE_XMLVALUE;
                        DesktopLogger.WriteLine("Check Updates : Auto upgrade xml values are incorrect.");
                    }
                }
                else
                {
                    DesktopLogger.WriteLine("Failed to read the xml update file.");
                }

            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Failed to read the xml update file.", ex);
                ret = ReturnType.ERROR_UPGRADE_XML;
            }
            return ret;
        }

        /// <summary>
        /// Resolves fileName against the configured LanguageUpdateBaseURL, or the built-in default,
        /// and reports whether CheckURLConnectivity reaches it within the 2000 limit. new Uri
        /// throws when the configured value is not an absolute URI. For example, a base ending in
        /// /Install/ plus pack.zip gives .../Install/pack.zip, but without the trailing slash the
        /// base's last segment is replaced.
        /// </summary>
        public static bool IsDownloadPossible(string fileName)
        {
            bool isDownloadPossible = false;

            string downloadURI =  System.Configuration.ConfigurationSettings.AppSettings.Get("LanguageUpdateBaseURL");
            if(string.IsNullOrEmpty(downloadURI))
            {	
                downloadURI =  "https://downloads.example/WRITEit/Install/";
            }
            Uri uri = new Uri(downloadURI);
            Uri completeResourceUri;

            if (Uri.TryCreate(uri, fileName, out completeResourceUri) && ConnectionUtility.CheckURLConnectivity(completeResourceUri, 2000))
            {
                isDownloadPossible = true;
            }

            return isDownloadPossible;
        }

        /// <summary>
        /// Same check as IsDownloadPossible, but aimed at the manifest file named by
        /// LanguageUpdateXmlFile, or GardeTix.xml when that setting is empty.
        /// </summary>
        public static bool CheckConnectivity()
        {
            bool checkConnectivity = false;
            string downloadURI =  System.Configuration.ConfigurationSettings.AppSettings.Get("LanguageUpdateBaseURL");
            if(string.IsNullOrEmpty(downloadURI))
            {	
                downloadURI =  "https://downloads.example/WRITEit/Install/";
            }
            string xmlFileName = System.Configuration.ConfigurationSettings.AppSettings.Get("LanguageUpdateXmlFile");
            if(string.IsNullOrEmpty(xmlFileName))
            {	
                xmlFileName = "GardeTix.xml";
            }
            Uri uri = new Uri(downloadURI);
            Uri completeXmlUri;

            if (Uri.TryCreate(uri, xmlFileName, out completeXmlUri) && ConnectionUtility.CheckURLConnectivity(completeXmlUri, 2000))
            {
                checkConnectivity = true;
            }

            return checkConnectivity;
        }
		
        /// <summary>
        /// Parses a manifest already held in a stream, with the same node mapping as the URI
        /// overload. Nothing is downloaded or cached here, and a null stream leaves the status
        /// Unknown.
        /// </summary>
        public static ReturnType GetLanguageUpdates(Stream xmlStreamObject, out List<LanguageUpdateDetail> langUpdateXmlDetails)
        {
            DesktopLogger.WriteLine("Check for languages started.");

            langUpdateXmlDetails = null;
            ReturnType ret = ReturnType.Unknown;
            try
            {
                if (xmlStreamObject != null)
                {
                    XmlDocument xmlLangVersionDocument = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the document are
                    // not fetched during Load.
                    xmlLangVersionDocument.XmlResolver = null;
                    xmlLangVersionDocument.Load(xmlStreamObject);
                    var nodeCollection = xmlLangVersionDocument.SelectNodes(RESOURCEXPATH);
                    if (nodeCollection != null && nodeCollection.Count > 0)
                    {
                        langUpdateXmlDetails = nodeCollection.OfType<XmlNode>().Select(node =>
                            new LanguageUpdateDetail
                            {
                                Language = (node.Attributes[LANGUAGEXPATH]) != null ? node.Attributes[LANGUAGEXPATH].InnerText : "",
                                FileName = (node.SelectSingleNode(FILENAMEXPATH)) != null ? node.SelectSingleNode(FILENAMEXPATH).InnerText : "",
                                Version = (node.SelectSingleNode(VERSIONXPATH)) != null ? node.SelectSingleNode(VERSIONXPATH).InnerText : "",
                                Checksum = (node.SelectSingleNode(CHECKSUMXPATH)) != null ? node.SelectSingleNode(CHECKSUMXPATH).InnerText : ""
                            }
                            ).ToList();

                        ret = ReturnType.INFO_UPGRADEXML_AVAILABLE;
                    }
                    else
                    {
                        ret = ReturnType.ERROR_UPGRADE_XMLVALUE;
                        DesktopLogger.WriteLine("Check Updates : Auto upgrade xml values are incorrect.");
                    }
                }
                else
                {
                    DesktopLogger.WriteLine("Failed to read the xml update file.");
                }

            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Failed to read the xml update file.", ex);
                ret = ReturnType.ERROR_UPGRADE_XML;
            }
            return ret;
        }

        /// <summary>
        /// Returns INFO_UPGRADEXML_AVAILABLE only when URL building, the reachability check, the
        /// download and the trust check all succeed. The out document may still be set when the
        /// status is ERROR_UPGRADE_XMLSIGNED, so callers check the status as well as null. A failed
        /// download throws, and so does new Uri on a base that is not absolute; the URI overload of
        /// GetLanguageUpdates catches both, but the other callers here do not.
        /// </summary>
        public static ReturnType LoadXmlDocument(string baseUriString, string fileName, out XmlDocument xmlLangVersionDocument)
        {
            ReturnType ret = ReturnType.Unknown;
            xmlLangVersionDocument = null;

            Uri baseUri = new Uri(baseUriString);
           
            if (baseUri.Scheme == Uri.UriSchemeHttp || baseUri.Scheme == Uri.UriSchemeHttps)
            {
                // Only http and https names get a random query, e.g. GardeTix.xml becomes
                // GardeTix.xml?var=123456, so repeated requests never share one URL. Other schemes
                // keep the name unchanged.
                Random random = new Random();
                fileName = fileName + "?var=" + random.Next().ToString();
            }

            Uri completeResourceUri;

            // Relative resolution replaces whatever follows the base's last slash, so the base
            // should end with one.
            if (Uri.TryCreate(baseUri, fileName, out completeResourceUri))
            {
                if (ConnectionUtility.CheckURLConnectivity(completeResourceUri, 2000))
                {
                    if (ConnectionUtility.ConnectAndLoad(completeResourceUri, out xmlLangVersionDocument))
                    {
                        if (XMLFileValidator.GetTrustStatus(xmlLangVersionDocument) == TrustStatus.TRUSTED)
                        {
                            ret = ReturnType.INFO_UPGRADEXML_AVAILABLE;
                        }
                        else
                        {
                            ret = ReturnType.ERROR_UPGRADE_XMLSIGNED;
                            DesktopLogger.WriteLine("Check Updates : Failed to validate the signature of auto upgrade xml file.");
                        }
                    }
                    else {
                        ret = ReturnType.ERROR_UPGRADE_XML;
                        // Thrown instead of returned, so the status set on the line above never
                        // reaches the caller.
                        throw new Exception("Failed to connect to network to get the Update xml.Failed to create web request object.");
                    }
                }
                else
                {
                    ret = ReturnType.ERROR_UPGRADE_XML;
                    if (null != completeResourceUri)
                    {
                        DesktopLogger.WriteLine(string.Format("Failed to load the upgrade xml file - {0}. Please check the Uri or filename in configuration.", completeResourceUri.ToString()));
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
                // TryCreate leaves its out value null on failure, so this path normally logs the
                // message without a URI.
                if (null != completeResourceUri)
                {
                    DesktopLogger.WriteLine(string.Format("Failed to load the auto upgrade xml file - {0}. Please check the Uri or filename in configuration.", completeResourceUri.ToString()));
                }
                else {
                    DesktopLogger.WriteLine("Failed to load the auto upgrade xml file. Please check the Uri or filename in configuration.");
                }                
            }

            return ret;
        }

        /// <summary>
        /// Loads a version manifest and parses /resource/version into a Version. Text with fewer
        /// than two or more than four numeric parts, such as 5 or 1.2.x, makes the constructor
        /// throw, and that exception is not caught here. Any other error status from
        /// LoadXmlDocument passes through unchanged.
        /// </summary>
        public static ReturnType GetVersionDetails(string baseUriString, string fileName, out Version version)
        {
            ReturnType ret = ReturnType.Unknown;
            version = null;

            XmlDocument xmlLocalVersionDocument = null;
            ret = LanguageUpdateUtil.LoadXmlDocument(baseUriString, fileName, out xmlLocalVersionDocument);

            if (ReturnType.INFO_UPGRADEXML_AVAILABLE == ret && xmlLocalVersionDocument != null)
            {
                XmlNode versionNode = xmlLocalVersionDocument.SelectSingleNode(LOCALVERSIONXPATH);

                if (versionNode != null && !string.IsNullOrEmpty(versionNode.InnerText))
                {
                    version = new Version(versionNode.InnerText);
                    ret = ReturnType.INFO_UPGRADEXML_AVAILABLE;
                }
                else
                {
                    ret = ReturnType.ERROR_UPGRADE_XMLVALUE;
                    DesktopLogger.WriteLine("Check Updates : Auto upgrade xml values are incorrect.");
                }
            }

            return ret;
        }

        /// <summary>
        /// Success is reported as INFO_DOWNLOAD_AVAILABLE, and a missing version or missing file
        /// entries turn it into ERROR_UPGRADE_XMLVALUE. resourceDetails is non-null whenever the
        /// document loaded, even on those errors. Each file entry carries the manifest's version
        /// text, or an empty string when there is none. Version.Parse throws on malformed text, as
        /// in GetVersionDetails.
        /// </summary>
        public static ReturnType GetResourceFileDetails(string baseUriString, string fileName, out ResourceDetails resourceDetails)
        {
            ReturnType ret = ReturnType.Unknown;
            resourceDetails = null;

            XmlDocument xmlLocalResourceDocument = null;
            ret = LanguageUpdateUtil.LoadXmlDocument(baseUriString, fileName, out xmlLocalResourceDocument);
            
            if (ret == ReturnType.INFO_UPGRADEXML_AVAILABLE && xmlLocalResourceDocument != null)
            {
                resourceDetails = new ResourceDetails();
                var versionNode = xmlLocalResourceDocument.SelectSingleNode(LOCALVERSIONXPATH);
                if (versionNode != null && !string.IsNullOrEmpty(versionNode.InnerText))
                {
                    resourceDetails.Version = Version.Parse(versionNode.InnerText);
                    ret = ReturnType.INFO_DOWNLOAD_AVAILABLE;
                }
                else
                {
                    ret = ReturnType.ERROR_UPGRADE_XMLVALUE;
                    DesktopLogger.WriteLine("Check Updates : Auto upgrade xml values are incorrect.");
                }

                // Runs even when the version was missing, so the file list can be filled while the
                // status reports an error.
                var nodeCollection = xmlLocalResourceDocument.SelectNodes(RESOURCEFILEDETAILSXPATH);
                if (nodeCollection != null && nodeCollection.Count > 0)
                {           
                        resourceDetails.ResourceFileList = nodeCollection.OfType<XmlNode>().Select(node =>
                            new ResourceFileDetail
                            {
                                FileName = (node.SelectSingleNode(FILENAMEXPATH)) != null ? node.SelectSingleNode(FILENAMEXPATH).InnerText : "",
                                Version = versionNode != null ? versionNode.InnerText : "",
                                Checksum = (node.SelectSingleNode(CHECKSUMXPATH)) != null ? node.SelectSingleNode(CHECKSUMXPATH).InnerText : ""
                            }
                            ).ToList();                    
                }
                else
                {
                    ret = ReturnType.ERROR_UPGRADE_XMLVALUE;
                    DesktopLogger.WriteLine("Check Updates : Auto upgrade xml values are incorrect.");
                }       
            }

            return ret;
        }

        /// <summary>
        /// Returns lowercase hex with no separators, 64 characters for SHA-256: bytes AB 01 become
        /// "AB-01" from BitConverter, then "ab01". If the file cannot be opened or read, the error
        /// is logged and null is returned.
        /// </summary>
        public static string SHA256Checksum(string FileName)
        {
            string hash = null;

            try
            {
                using (SHA256 sha256 = SHA256.Create())
                {
                    using (FileStream fs = File.OpenRead(FileName))
                    {
                        if (sha256 != null)
                        {
                            byte[] shaHash = sha256.ComputeHash(fs);
                            if (shaHash != null)
                            {
                                hash = BitConverter.ToString(shaHash).Replace("-", "").ToLower();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Failed to generate the checksum to check updates.", ex);
            }

            return hash;
        }

        /// <summary>
        /// Deletes the file only if it exists. Failures such as a locked file are logged and
        /// swallowed, so the caller cannot tell whether the file is gone.
        /// </summary>
        public static void RemoveFile(string filePath)
        {
            try
            {
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Failed to remove the setup file in temp folder.", ex);
            }
        }

        /// <summary>
        /// Deletes the folder and everything below it, logging and swallowing errors as RemoveFile
        /// does.
        /// </summary>
        public static void RemoveDirectory(string directoryPath)
        {
            try
            {
                if (!string.IsNullOrEmpty(directoryPath) && Directory.Exists(directoryPath))
                {
                    Directory.Delete(directoryPath, true);
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Failed to remove the setup file in temp folder.", ex);
            }
        }

        /// <summary>
        /// Returns false only when the zip is missing. Otherwise extraction errors, such as a
        /// target file that already exists or a corrupt archive, propagate to the caller.
        /// </summary>
        public static bool ExtractFilesFromZip(string sourceFilePath, string destinationPath)
        {
            if (File.Exists(sourceFilePath))
            {
                if (!Directory.Exists(destinationPath))
                {
                    Directory.CreateDirectory(destinationPath);
                }
                ZipFile.ExtractToDirectory(sourceFilePath, destinationPath);
                return true;
            }
            else
                return false;
            
        }

        #endregion

        #region Populate/check Items
        /// <summary>
        /// Counts a language as installed when targetPath plus the name is a folder holding at
        /// least one .res file at its top level. The parts are concatenated rather than combined,
        /// so targetPath must end with a separator, e.g. C:\Res\ and fr-FR give C:\Res\fr-FR\. A
        /// null name returns false, and an empty one tests targetPath itself.
        /// </summary>
        public static bool CheckLanguageInstalledInFolder(string targetPath, string languageName)
        {
            bool isLanguageInstalled = false;
            //"C:\Program Files (x86)\Evritra\WRITEit\Resources\en-US"
            if (languageName != null)
            {
                var resourcePath = Path.Combine(@targetPath + languageName + @"\");
                if (Directory.Exists(resourcePath))
                {
                    string[] resFile = Directory.GetFiles(resourcePath, "*.res", SearchOption.TopDirectoryOnly);
                    if (resFile.Length > 0)
                    {
                        isLanguageInstalled = true;
                    }
                }
            }
            return isLanguageInstalled;
        }
        #endregion
    }
}
