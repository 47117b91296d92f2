using System.Xml;
using System.Xml.Linq;
using System;

namespace com.evritra.rallazo.pil.inkml
{
    /**
     * InkCanvas defines a the context of space which is to be mapped to a display or
     * hardcopy. The InkCanvas in InkML is defined in inkml:traceFormat known from
     * InkTraceFormat.
     */
    internal class InkCanvas : InkUniqueElement {
        private static readonly string INKML_NAME = "canvas";
        private static readonly string INKML_ATTR_TRACEFORMATREF = "traceFormatRef";

        private static readonly string ID_PREFIX = "cv";
        private static readonly string ID_DEFAULT_CANVAS = "DefaultCanvas";

        private static InkCanvas m_defaultCanvas = null;

        private InkTraceFormat m_inkTraceFormat;
        private string m_traceFormatRef;

        /**
         * InkCanvas
         *
         */
        public InkCanvas() : base()
        {
        }

        /**
         * InkCanvas
         * @param id The id of the canvas
         * @param inkInk A reference to the inkInk
         */
        public InkCanvas(InkInk ink, string id) : base(ink, id)
        {
        }

        public InkCanvas(InkInk ink) : base(ink)
        {
        }

        /**
         * Returns the traceFormat of the chanvas described by a channel declaration
         * @return The traceFormat
         */
        internal InkTraceFormat GetTraceFormat() {
            // An inline trace format wins over the traceFormatRef lookup.
            if (m_inkTraceFormat != null) {
                return m_inkTraceFormat;
            }

            return (InkTraceFormat) GetInk().GetDefinitions().get(m_traceFormatRef);
        }

        /**
         * Sets the inkTraceFormat
         * @param inkTraceFormat The new inkTraceFormat
         */
        internal void SetInkTraceFormat(InkTraceFormat inkTraceFormat) {
            m_inkTraceFormat = inkTraceFormat;
        }

        internal override void ExportToInkML(XElement parent) {
            XNamespace ns = parent.Name.Namespace;
            XElement node = new XElement(ns + INKML_NAME, "", new XAttribute(XNamespace.Xml + "id", GetId()));

            // An inline trace format is exported as a child; otherwise only the reference is
            // written.
            if (m_inkTraceFormat != null)
            {
                GetTraceFormat().ExportToInkML(node);
            }
            else {
                node.SetAttributeValue(INKML_ATTR_TRACEFORMATREF, m_traceFormatRef);
            }

            parent.Add(node);
        }

        internal override void BuildFromXMLNode(XElement node) {
            base.BuildFromXMLNode(node);
            m_traceFormatRef = LoadAttribute(node, INKML_ATTR_TRACEFORMATREF, null);

            int traceFormatCounter = 0;
            XNode secondNode = node.FirstNode;

            while(secondNode != null)
            {
                if(secondNode.NodeType == XmlNodeType.Element) {
                    XElement child = (XElement) secondNode;

                    if (child.Name.LocalName == InkTraceFormat.GetInkmlName()) {
                        InkTraceFormat inkmlTraceFormat = new InkTraceFormat(GetInk());

                        inkmlTraceFormat.BuildFromXMLNode(child);
                        m_inkTraceFormat = inkmlTraceFormat;

                        traceFormatCounter++;
                        // Only the first traceFormat child is read; later ones are ignored.
                        break;
                    }
                }

                secondNode = secondNode.NextNode;
            }

            // A canvas must have an inline trace format or a reference, otherwise loading fails.
            if (traceFormatCounter == 0 && m_traceFormatRef == null) {
                throw new Exception("Each canvas must ether contain a traceFormat, or link to one with the attribute traceFormatRef");
            }
        }

        /********************************************
         *              STATIC METHODS              *
         ********************************************/

        internal static InkCanvas GetDefaultCanvas(InkInk ink)
        {
            // The default canvas is cached in a static field and recreated when requested for a
            // different ink.
            if (m_defaultCanvas == null || m_defaultCanvas.GetInk() != ink)
            {
                // An already defined default canvas is returned without caching it.
                if(ink.GetDefinitions().ContainsKey(ID_DEFAULT_CANVAS))
                {
                    return (InkCanvas) ink.GetDefinitions().get(ID_DEFAULT_CANVAS);
                }

                m_defaultCanvas = new InkCanvas(ink, ID_DEFAULT_CANVAS);
                m_defaultCanvas.SetInkTraceFormat(new DefaultInkTraceFormat(ink));
            }
            
            return m_defaultCanvas;
        }

        internal static string GetInkmlName() {
            return INKML_NAME;
        }

        internal static string GetIdPrefix() {
            return ID_PREFIX;
        }
    }
}
