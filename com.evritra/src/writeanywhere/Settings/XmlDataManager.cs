using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace com.evritra.writeanywhere.Settings
{
    /// <summary>
    /// Reads and writes one XML document through XPath keys. Only the file-path constructor gives
    /// it a path. Documents loaded from a stream or string take SetData changes in memory but never
    /// save them.
    /// </summary>
    public class XmlDataManager : IDataManager, IDisposable
    {
        #region Private Members

        private XDocument _xmldocument;
        private string _filePath = string.Empty;

        #endregion

        #region Public Methods

        public XmlDataManager(string xmlFilePath)
        {
            InitByPath(xmlFilePath);
        }

        public XmlDataManager(StringReader xmlData)
        {
            InitByStringData(xmlData);
        }

        public XmlDataManager(Stream stream)
        {
            InitByStream(stream);
        }

        /// <summary>
        /// Copies a stream to a file; whitespace is not preserved here, unlike in the loaders
        /// below.
        /// </summary>
        public static void CreateXmlFile(string filePath, Stream stream)
        {
            XDocument xDoc = XDocument.Load(stream);
            xDoc.Save(filePath);
        }

        public void Save(string filePath)
        {
            // An empty path means the document came from a stream or string, so there is nowhere
            // to save.
            if (!string.IsNullOrEmpty(filePath))
            {
                _xmldocument.Save(filePath);
            }
        }

        /// <summary>
        /// The key is an XPath from the document node, e.g. "Settings/Pen/StrokeColor", and the
        /// first match is used. Any failure returns false, including a bad XPath or a value that
        /// doesn't convert.
        /// </summary>
        public bool GetData<T>(string key, ref T value)
        {
            var result = false;

            try
            {

                XElement element = _xmldocument.XPathSelectElement(key);
                if (element != null)
                {
                    // Get the element value

                    string xmlvalue = string.Empty;
                    using (XmlReader reader = element.CreateReader())
                    {
                        reader.MoveToContent();
                        // An element with child elements (e.g. the window conditions) comes back
                        // as markup; a plain value comes back as the text SetData stored.
                        xmlvalue = element.HasElements ? reader.ReadInnerXml() : element.Value;
                    }

                    Type t = Nullable.GetUnderlyingType(typeof(T));
                    if (t == null)
                    {
                        // Not nullable - i.e. typeof(int)
                        try
                        {
                            // Invariant culture is tried first so "1.5" reads the same on every
                            // machine; the retry uses the current culture. Enum types can't be
                            // produced from a string this way and end in the outer catch.
                            value = (T)Convert.ChangeType(xmlvalue, typeof(T), CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            // backup in case we need that T could be string value without CultureInfo
                            value = (T)Convert.ChangeType(xmlvalue, typeof(T));
                        }
                    }
                    else
                    {
                        // Nullable - i.e. typeof(int?)
                        try
                        {
                            // An empty element can't convert to the underlying type, so a nullable
                            // T gets false rather than null.
                            value = (T)Convert.ChangeType(xmlvalue, t, CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            // backup in case we need that T could be string value without CultureInfo
                            value = (T)Convert.ChangeType(xmlvalue, t);
                        }
                    }

                    result = true;
                }
            }
            catch
            {
                // nothing to do
            }

            return result;
        }

        /// <summary>
        /// Unlike GetData, an invalid XPath throws to the caller. The file is rewritten on every
        /// call, even when nothing changed, and save errors also reach the caller.
        /// </summary>
        public bool SetData<T>(string key, T value)
        {
            // Always save data in string format since data is stored in XML file

            var result = false;

            XElement element = _xmldocument.XPathSelectElement(key);
            // A null value leaves an existing element as it is and, as below, gives false.
            if (element != null && value != null)
            {
                try
                {
                    element.Value = (string)Convert.ChangeType(value, typeof(string), CultureInfo.InvariantCulture);
                }
                catch
                {
                    // backup in case we need that T could be string value without CultureInfo
                    element.Value = (string)Convert.ChangeType(value, typeof(string));
                }
               

                result = true;
            }
            else
            {
                // Need to Create the XML element first
                string[] nodeName = key.Split('/');
                // A null value converts to null, so no node is created and the call returns false.
                string data = null;
                try
                {
                    data = (string)Convert.ChangeType(value, typeof(string), CultureInfo.InvariantCulture);
                }
                catch
                {
                    // backup in case we need that T could be string value without CultureInfo
                    data = (string)Convert.ChangeType(value, typeof(string));
                }

                if (data != null)
                {
                    CreateNodes(_xmldocument, nodeName, 0, data);
                    result = true;
                }
            }

            // Save the changes to the filesystem
            this.Save(_filePath);

            // return after saving
            return result;
        }

        /// <summary>
        /// After this the manager can't be used again, because the document is emptied and dropped.
        /// </summary>
        public void Dispose()
        {
            // ensure document is disposed
            _xmldocument.RemoveNodes();
            _xmldocument = null;
            _filePath = string.Empty;
        }

        #endregion

        #region Private Members

        private void InitByPath(string xmlFilePath)
        {
            try
            {
                _filePath = xmlFilePath;
                // PreserveWhitespace keeps the file's layout when SetData writes it back.
                _xmldocument = XDocument.Load(xmlFilePath, LoadOptions.PreserveWhitespace);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to load the file at : {0}", xmlFilePath), ex);
            }
        }

        private void InitByStream(Stream xmlStream)
        {
            try
            {
                _xmldocument = XDocument.Load(xmlStream, LoadOptions.PreserveWhitespace);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to load the file from Web"), ex);
            }
        }

        private void InitByStringData(TextReader xmlString)
        {
            try
            {
                _xmldocument = XDocument.Load(xmlString, LoadOptions.PreserveWhitespace);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to load the file from Web"), ex);
            }
        }

        /// <summary>
        /// Walks the key one segment at a time, reusing the first existing element for each segment
        /// and adding any that are missing. For example, "Settings/Pen/StrokeColor" with no Pen
        /// element adds Pen under Settings, then StrokeColor holding the value. The first segment
        /// is resolved against the document, which allows only one root, so it must name the
        /// existing root or Add throws.
        /// </summary>
        private XElement CreateNodes(XContainer parent, string[] nodeNames, int index, string value)
        {
            if (nodeNames.Length - 1 == index)
            {
                // we found the element let's create it with the correct value.
                return CreateElement(parent, nodeNames[index], value);
            }

            // find parent element in the xml
            XElement parentElement = parent.XPathSelectElement(nodeNames[index]);

            // if it's not created (null) then create it!
            if (parentElement == null)
            {
                parentElement = new XElement(nodeNames[index]);
                parent.Add(parentElement);
            }

            index++;

            // split the node to sub nodes.
            return CreateNodes(parentElement, nodeNames, index, value);
        }

        /// <summary>
        /// The name is evaluated as XPath relative to parent, so it must be a valid element name.
        /// </summary>
        private XElement CreateElement(XContainer parent, string name, string value)
        {
            // search for the correct element.
            XElement element = parent.XPathSelectElement(name);

            if (element == null) // nothing found, let's create it.
            {
                parent.Add(new XElement(name) { Value = value });
            }
            else // Element exists. Let's update it's value.
            {
                element.Value = value;
            }

            return element;
        }

        #endregion
    }
}
