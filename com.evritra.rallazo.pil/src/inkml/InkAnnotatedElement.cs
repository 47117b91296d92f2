using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace com.evritra.rallazo.pil.inkml
{
    /**
     * InkAnnotatedElement is a InkUniqueElement with a unmodifiable map of annotations.
     */
    internal abstract class InkAnnotatedElement : InkUniqueElement {
        private static readonly string INKML_ANNOTATION_NAME = "annotation";
        private static readonly string INKML_ANNOTATION_ATTR_TYPE = "type";

        private Dictionary<string, string> m_annotation;

        public InkAnnotatedElement() : base()
        {
            m_annotation = new Dictionary<string, string>();
        }

        public InkAnnotatedElement(InkInk ink) : base(ink) {
            m_annotation = new Dictionary<string, string>();
        }

        public InkAnnotatedElement(InkInk ink, string id) : base(ink, id)
        {
            m_annotation = new Dictionary<string, string>();
        }

        /**
         * Adds an annotation to the internal annotation store
         * @param key The key of annotation
         * @param value The value of annotation
         */
        internal void Annotate(string key, string value)
        {
            // A repeated key replaces the value stored earlier for that key.
            m_annotation[key] = value;
        }

        /**
         * Gets an annotation from the internal storage
         * @param key The key where to look up the value
         * @return The annotation value if key is found, null if not
         */
        internal string GetAnnotation(string key)
        {
            if (m_annotation == null || m_annotation.Count == 0)
            {
                return null;
            }

            string value;
            return m_annotation.TryGetValue(key, out value) ? value : null;
        }

        internal override void BuildFromXMLNode(XElement node)
        {
            base.BuildFromXMLNode(node);

            XNode firstChild = node.FirstNode;

            while(firstChild != null)
            {
                if(firstChild.NodeType == XmlNodeType.Element)
                {
                    XElement child = (XElement) firstChild;

                    // Only children named "annotation" with a type attribute are kept; the element
                    // text becomes the value.
                    if(child.Name.LocalName.Equals(INKML_ANNOTATION_NAME))
                    {
                        if(child.Attribute(INKML_ANNOTATION_ATTR_TYPE) != null)
                        {
                            string name = child.Attribute(INKML_ANNOTATION_ATTR_TYPE).Value;
                            string value = child.Value;

                            Annotate(name, value);
                        }
                    }
                }

                firstChild = firstChild.NextNode;
            }
        }

        internal override void ExportToInkML(XElement node)
        {
            XNamespace ns = node.Name.Namespace;
            base.ExportToInkML(node);

            // Each annotation is written as a child whose text is the value and whose type
            // attribute is the key.
            foreach(string subType in m_annotation.Keys)
            {
                XElement childNode = new XElement(ns + INKML_ANNOTATION_NAME, "");

                childNode.Value = m_annotation[subType];
                childNode.SetAttributeValue(INKML_ANNOTATION_ATTR_TYPE, subType);

                node.Add(childNode);
            }
        }
    }
}
