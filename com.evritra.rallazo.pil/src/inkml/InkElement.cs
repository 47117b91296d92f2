using System;
using System.Xml.Linq;


namespace com.evritra.rallazo.pil.inkml
{
    /**
     * Elements of the InkML specification
     */
    internal abstract class InkElement : InkElementInterface
    {
        private InkInk m_ink;

        internal abstract void BuildFromXMLNode(XElement node);

        internal abstract void ExportToInkML(XElement parent);

        /**
         * InkElement
         */
        public InkElement()
        {
        }

        /**
         * InkElement
         * @param ink The InkInkInterface in which the element is defined
         */
        public InkElement(InkInk ink)
        {
            m_ink = ink;
        }

        /**
         * Returns the InkInkInterface in which the element is defined
         * @return The InkInkInterface containing the Element
         */
        public InkInk GetInk()
        {
            return m_ink;
        }

        /**
         * Loads the given attribute from the given XMLElement
         * @param node The element to load from
         * @param name The name of the attribute
         * @param defaultValue The default value of the attribute (if not found)
         * @return The attribute's value or defaultValue
         */
        internal string LoadAttribute(XElement node, string name, string defaultValue)
        {
            // Attributes whose name contains "Ref" have the leading "#" stripped on load and
            // restored on write.
            if (node.Attribute(name) != null)
            {
                if (name.Contains("Ref"))
                {
                    return node.Attribute(name).Value.Replace("#", "");
                }

                return node.Attribute(name).Value;
            }

            return defaultValue;
        }

        /**
         * Writes the given attribute name, value, if value is not null
         * @param node               The XMLElement to write to
         * @param name         The name of the attribute value pair
         * @param value        The value to write or null for nothing
         * @param defaultValue If the value equals this value, the attribute will not be written at all
         */
        internal void WriteAttribute(XElement node, string name, string value, string defaultValue)
        {
            // Null values and values equal to the default are not written at all.
            if (value != null && !value.Equals(defaultValue))
            {
                if (name.Contains("Ref"))
                {
                    node.SetAttributeValue(name, "#" + value);
                }
                else
                {
                    node.SetAttributeValue(name, value);
                }
            }
        }
    }
}
