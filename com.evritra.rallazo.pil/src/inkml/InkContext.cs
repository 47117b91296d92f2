/*
 * Models an InkML context, which names the canvas, canvas transform, trace format and brush that
 * apply to traces. Each of these is mostly kept as an id string looked up in the ink's
 * definitions. A getter that finds no reference of its own follows contextRef to the parent
 * context, and finally falls back to a default such as the default canvas, the default trace
 * format or an identity transform. BuildFromXMLNode fills the references from attributes and
 * inline children. ExportToInkML writes either a reference to this context or its canvasRef,
 * together with the resolved source format.
 */
using System.Xml.Linq;
using System.Xml;
using System;

namespace com.evritra.rallazo.pil.inkml
{
    internal class InkContext : InkUniqueElement
    {
        private static readonly string INKML_NAME = "context";
        private static readonly string INKML_ATTR_CONTEXTREF = "contextRef";
        private static readonly string INKML_ATTR_CANVASREF = "canvasRef";

        private string m_contextRef;
        private string m_canvasRef;
        private string m_canvasTransformRef;
        private string m_traceFormatRef;
        private string m_brushRef;
        private InkTraceFormat m_format;

        /**
         * InkContext
         */
        public InkContext() : base()
        {
        }

        /**
         * InkContext
         * @param id The id of the context
         * @param inkInk A reference to the inkInk
         */
        public InkContext(InkInk ink, string id) : base(ink, id)
        {
        }

        /**
         * InkContext
         * @param inkInk A reference to the inkInk
         */
        public InkContext(InkInk inkInk) : base(inkInk)
        {
        }

        /**
         * Set the inkCanvas
         * @param canvas The inkCanvas
         */
        internal void SetCanvas(InkCanvas canvas) {
            // GetIdNow gives a canvas without an id a unique id with the "cv" prefix and registers
            // it in the definitions, so GetCanvas can later resolve the stored reference.
            m_canvasRef = canvas.GetIdNow(InkCanvas.GetIdPrefix());
        }

        /**
         * Sets the inkTraceFormat
         * @param format The inkTraceFormat
         */
        internal void SetInkTraceFormat(InkTraceFormat format) {
            m_format = format;
        }

        /**
         * Returns the inkTraceFormat
         * @return The inkTraceFormat
         */
        internal InkTraceFormat GetInkTraceFormat() {
            return m_format;
        }

        /**
         * Returns the inkCanvasTraceFormat to final transformed the canvas
         * @return The inkCanvasTraceFormat
         */
        internal InkTraceFormat GetCanvasTraceFormat() {
            return GetCanvas().GetTraceFormat();
        }

        /**
         * Returns the inkTraceFormat for output
         * @return The InkSourceFormat
         */
        internal InkTraceFormat GetSourceFormat() {
            // Resolution order is an explicit traceFormat reference, then a format set directly
            // through SetInkTraceFormat, then the parent context's source format, then the ink's
            // default trace format. A reference wins even when a direct format is also set.
            if (m_traceFormatRef != null) {
                return (InkTraceFormat) GetInk().GetDefinitions().get(m_traceFormatRef);
            }

            if (m_format != null) {
                return m_format;
            }

            if (m_contextRef != null) {
                return GetParentContext().GetSourceFormat();
            }

            return InkTraceFormat.GetDefaultTraceFormat(GetInk());
        }

        /**
         * Returns the inkCanvasTransform to transform the ink strokes to the canvas
         * @return The inkCanvasTransform
         */
        internal InkCanvasTransform GetCanvasTransform() {
            // The same chain without a direct field: own reference, then parent context, then an
            // identity transform stored under the id "identity", which GetIdentityTransform
            // creates on first use and reuses afterwards.
            if (m_canvasTransformRef != null) {
                return (InkCanvasTransform) GetInk().GetDefinitions().get(m_canvasTransformRef);
            }

            if (m_contextRef != null) {
                return GetParentContext().GetCanvasTransform();
            }

            return InkCanvasTransform.GetIdentityTransform(GetInk(), "identity", GetSourceFormat(), GetCanvasTraceFormat());
        }

        /**
         * Gets The refed inkBrush or null if no brushRef is set
         * @return The referenced inkBrush
         */
        internal InkBrush GetBrush() {
            // Unlike the other getters there is no default: with no brush reference anywhere up
            // the parent chain the result is null.
            if (m_brushRef != null) {
                return (InkBrush) GetInk().GetDefinitions().get(m_brushRef);
            } else if (HasParentContext()){
                return GetParentContext().GetBrush();
            } else {
                return null;
            }
        }

        /// <summary>
        /// Attributes are read first, with '#' removed by LoadAttribute. Then each inline brush,
        /// canvas, canvasTransform or traceFormat child is built against the same ink, and its id
        /// is kept as the reference. An inline canvas therefore overrides the canvasRef attribute,
        /// and a later child of the same kind overrides an earlier one. A child without xml:id
        /// yields a null id, which clears that reference so lookups fall back further.
        /// </summary>
        internal override void BuildFromXMLNode(XElement node) {
            base.BuildFromXMLNode(node);
            m_canvasRef = LoadAttribute(node, INKML_ATTR_CANVASREF, null);
            m_contextRef = LoadAttribute(node, INKML_ATTR_CONTEXTREF, null);

            XNode child = node.FirstNode;

            while(child != null)
            {
                if(child.NodeType == XmlNodeType.Element)
                {
                    XElement childNode = (XElement) child;
                    string childName = childNode.Name.LocalName;

                    if (childName.Equals(InkBrush.GetInkmlName())) {
                        InkBrush brush = new InkBrush(GetInk());
                        brush.BuildFromXMLNode(childNode);
                        m_brushRef = brush.GetId();
                    } else if (childName.Equals(InkCanvas.GetInkmlName()))
                    {
                        InkCanvas canvas = new InkCanvas(GetInk());
                        canvas.BuildFromXMLNode(childNode);
                        m_canvasRef = canvas.GetId();
                    } else if (childName.Equals(InkCanvasTransform.GetInkmlName()))
                    {
                        InkCanvasTransform canvasTransform = new InkCanvasTransform(GetInk());
                        canvasTransform.BuildFromXMLNode(childNode);
                        m_canvasTransformRef = canvasTransform.GetId();
                    } else if (childName.Equals(InkTraceFormat.GetInkmlName()))
                    {
                        InkTraceFormat traceFormat = new InkTraceFormat(GetInk());
                        traceFormat.BuildFromXMLNode(childNode);
                        m_traceFormatRef = traceFormat.GetId();
                    }
                }

                child = child.NextNode;
            }
        }

        internal override void ExportToInkML(XElement parent) {
            // Exporting directly under the ink root makes this the ink's current context before
            // anything is written.
            if (parent.Name.LocalName.Equals(InkInk.GetInkmlName())) {
                GetInk().SetCurrentContext(this);
            }

            XNamespace ns = parent.Name.Namespace;
            XElement node = new XElement(ns + INKML_NAME, "");

            // A context with settings of its own that is registered in the definitions and
            // exported outside the definitions element is written as a contextRef to its own id,
            // with WriteAttribute adding the '#'. Otherwise the canvasRef is written;
            // WriteAttribute skips it when null or empty.
            if (!IsReferenceOnly() && GetInk().GetDefinitions().ContainsElement(GetId()) && !parent.Name.LocalName.Equals(InkDefinitions.GetInkmlName()))
            {
                WriteAttribute(node, INKML_ATTR_CONTEXTREF, GetId(), "");
            } else {
                WriteAttribute(node, INKML_ATTR_CANVASREF, m_canvasRef, "");
            }

            // Writes the source format, which also covers a format kept only as a reference.
            GetSourceFormat().ExportToInkML(node);

            parent.Add(node);
        }

        internal static string GetInkmlName()
        {
            return INKML_NAME;
        }

        /********************************************
         *             PRIVATE METHODS              *
         ********************************************/

        private InkCanvas GetCanvas()
        {
            // Canvas lookup follows the own reference, then the parent context, then the ink's
            // default canvas from InkCanvas.
            if (m_canvasRef != null)
            {
                return (InkCanvas) GetInk().GetDefinitions().get(m_canvasRef);
            } else if(HasParentContext())
            {
                return GetParentContext().GetCanvas();
            } else {
                return InkCanvas.GetDefaultCanvas(GetInk());
            }
        }

        private bool HasParentContext()
        {
            return m_contextRef != null;
        }

        private InkContext GetParentContext()
        {
            return (InkContext) GetInk().GetDefinitions().get(m_contextRef);
        }

        /// <summary>
        /// True when the context only points at a parent context and declares no canvas, transform,
        /// trace format or brush reference of its own.
        /// </summary>
        private bool IsReferenceOnly()
        {
            return m_contextRef != null && m_canvasRef == null && m_canvasTransformRef == null &&
                m_traceFormatRef == null && m_brushRef == null;
        }
    }
}
