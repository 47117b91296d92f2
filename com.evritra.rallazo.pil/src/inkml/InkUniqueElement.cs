using System;
using System.Xml.Linq;

namespace com.evritra.rallazo.pil.inkml
{
    /**
     * InkUniqueElement provides an identifier to store an object in the
     * definitions part of the InkInkInterface.
     */
    internal abstract class InkUniqueElement : InkElement
    {
        private static readonly string INKML_ATTR_ID = "id";

        private string m_id;

        public InkUniqueElement() : base()
        {}

        public InkUniqueElement(InkInk ink) : base(ink)
        {}

        public InkUniqueElement(InkInk ink, string id) : this(ink)
        {
            SetId(id);
        }
	
	    /**
	     * Returns the id of the Element
	     * @return The id or null if not set
	     */
	    internal string GetId() {
		    return m_id;
	    }
	
	    /**
	     * Checks if the element has an id, ether by user assignment or canonical id
	     * @return True if it has an id
	     */
	    internal bool HasId() {
		    return GetId() != null;
	    }
	
	    /**
	     * Returns the id of the element and trys to CreateUniqueId() it from the Ink definitions
	     * @param prefix The Prefix to use this->id = ink.GetDefinitions->CreateUniqueId(prefix)
	     * @return
	     */
	    internal string GetIdNow(string prefix) {
		    // Lazily creates and registers an id on first request; later calls return the same id
		    // and do not register again.
		    if (m_id == null) {
			    m_id = GetInk().GetDefinitions().CreateUniqueId(prefix);
			    GetInk().GetDefinitions().add(this);
		    }
		    return m_id;
	    }
	
	    // Overridden methods
	
	    internal override void ExportToInkML(XElement node) {
		    try {
			    if (m_id != null) {
				    // Written as xml:id, in the XML namespace rather than the element's own
				    // namespace.
				    node.SetAttributeValue(XNamespace.Xml + InkUniqueElement.INKML_ATTR_ID, GetId());
			    }
		    } catch (Exception) {
                throw;
            }
        }

	    internal override void BuildFromXMLNode(XElement node) {
		    try {
			    // Only xml:id is read; a plain "id" attribute is ignored.
			    if (node.Attribute(XNamespace.Xml + InkUniqueElement.INKML_ATTR_ID) != null) {
				    SetId(node.Attribute(XNamespace.Xml + InkUniqueElement.INKML_ATTR_ID).Value);
			    }
		    } catch (Exception) {
                throw;
		    }
	    }
	
	    //=====================================================================
	    // Private methods
	    //=====================================================================
	
	    /**
	     * Sets the id of the element and registers with the definitions.
	     *
	     * @param id The desired id of the element (eg. "pen1")
	     * throws Exception if Id is taken from another element or no inkInk is given
	     */
        private void SetId(string id) {
		    InkInk ink = GetInk();
		    if (ink == null) {
                throw new Exception("GetInk() is null, The id " + id + " cannot be set.");
            }
            // Without definitions the id is silently left unchanged.
            if (ink.GetDefinitions() != null) {
                // Renaming to the id already held is allowed; only an id owned by another
                // definition is rejected.
                if (!id.Equals(m_id) && ink.GetDefinitions().ContainsKey(id)) {
                    throw new Exception("setId() error, The id " + id + " is already in use, you can not use it.");
                } else if (m_id == null) {
                    m_id = id;
                    ink.GetDefinitions().add(this);
                } else if (!m_id.Equals(id)) {
                    ink.GetDefinitions().remove(m_id);
                    m_id = id;
                    ink.GetDefinitions().add(this);
                }
            }
        }
    }
}
