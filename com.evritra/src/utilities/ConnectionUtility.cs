using System;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Xml;

namespace com.evritra.utilities
{
    /// <summary>
    /// Network and file access for the update check, the language list and the web subscription
    /// file. An address is either http(s) or a local file; nothing here throws to the caller.
    /// </summary>
    public static class ConnectionUtility
    {
        public static bool CheckNetworkConnectivity()
        {
            try
            {
                return NetworkInterface.GetIsNetworkAvailable();
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("ConnectionUtility.CheckNetworkConnectivity : Failed to read the network state.", ex);
                return false;
            }
        }

        /// <summary>
        /// True when the address answers within the timeout with a success status, or, for a file
        /// address, when the file or folder exists.
        /// </summary>
        public static bool CheckURLConnectivity(Uri uri, int timeoutMilliseconds)
        {
            if (uri == null)
                return false;
            try
            {
                if (uri.IsFile)
                    return File.Exists(uri.LocalPath) || Directory.Exists(uri.LocalPath);

                using (HttpClient client = new HttpClient() { Timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds) })
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri))
                using (HttpResponseMessage response = client.Send(request, HttpCompletionOption.ResponseHeadersRead))
                {
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("ConnectionUtility.CheckURLConnectivity : No answer from " + uri, ex);
                return false;
            }
        }

        /// <summary>
        /// Loads the XML document at the address. Whitespace is kept, so a signature over the
        /// document can still be checked; no DTD or external entity is fetched.
        /// </summary>
        public static bool ConnectAndLoad(Uri uri, out XmlDocument document)
        {
            document = null;
            if (uri == null)
                return false;
            try
            {
                XmlDocument loaded = new XmlDocument() { PreserveWhitespace = true, XmlResolver = null };
                if (uri.IsFile)
                {
                    using (Stream stream = File.OpenRead(uri.LocalPath))
                        loaded.Load(stream);
                }
                else
                {
                    using (HttpClient client = new HttpClient())
                    using (Stream stream = client.GetStreamAsync(uri).GetAwaiter().GetResult())
                        loaded.Load(stream);
                }
                document = loaded;
                return true;
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("ConnectionUtility.ConnectAndLoad : Failed to load the xml from " + uri, ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the document to folder + fileName, creating the folder. A failure is logged.
        /// </summary>
        public static void SaveFile(XmlDocument document, string folder, string fileName)
        {
            try
            {
                Directory.CreateDirectory(folder);
                document.Save(Path.Combine(folder, fileName));
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("ConnectionUtility.SaveFile : Failed to save " + fileName + " in " + folder, ex);
            }
        }
    }
}
