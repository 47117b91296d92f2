/*
 * Holds one XDocument: CreateNewXMLDocument or LoadFromFile sets it, GetDocument hands it out to
 * be read or filled, and SaveToFile writes it to a Windows StorageFile.
 */
using System;
using System.Xml.Linq;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage;

namespace com.evritra.rallazo.pil.inkml
{
	internal class XmlHandler
	{
        private XDocument m_xmlDocument;

		public XmlHandler()
		{
		}

        internal void CreateNewXMLDocument()
		{
            m_xmlDocument = new XDocument();
		}
        internal XDocument GetDocument()
		{
			return m_xmlDocument;
		}


		internal void LoadFromFile(XDocument file)
		{
			// A null argument keeps the current document; otherwise the given instance itself is
			// kept, not a copy.
			if (file != null)
			{
				try
				{
                    m_xmlDocument = file;
				}
				catch (Exception)
				{
                    throw;
				}
			}
		}

		internal async Task SaveToFile(StorageFile file)
        {
            // A null file does nothing. Errors while opening or saving reach the caller through
            // the returned task.
            if (file != null)
            {
                try
                {
                    using (Stream stream = await file.OpenStreamForWriteAsync())
                    {
                        // Truncating first stops a shorter document from leaving old bytes after
                        // its end; Save then needs a document set by one of the calls above.
                        stream.SetLength(0);
                        m_xmlDocument.Save(stream);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
       
    }
}
