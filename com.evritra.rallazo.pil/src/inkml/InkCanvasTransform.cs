/*
 * Models an InkML canvasTransform: an element holding a foreward mapping and an optional backward
 * mapping between a source trace format and a canvas trace format. BuildFromXMLNode fills both
 * mappings from mapping children, and ExportToInkML writes the element with its id and foreward
 * mapping. Transform and BackTransform hand the point conversion to those mappings.
 * GetIdentityTransform supplies a transform built on InkIdentityMapping, registered in the ink's
 * definitions under the given id, for contexts that name none.
 */
using System.Xml.Linq;
using System.Xml;
using System.Collections.Generic;
using System;

namespace com.evritra.rallazo.pil.inkml
{
    internal class InkCanvasTransform : InkUniqueElement
    {
        private static readonly string INKML_NAME = "canvasTransform";
        private static readonly string ID_PREFIX = "ct";

        private InkMapping m_foreward;
        private InkMapping m_backward;

        public InkCanvasTransform() : base()
        {
        }

        public InkCanvasTransform(InkInk ink) : base(ink)
        {
        }

        public InkCanvasTransform(InkInk ink, string id) : base(ink, id)
        {
        }

        /// <summary>
        /// Mapping children are gathered in document order, and other elements and non-element
        /// nodes such as text or comments are skipped. The first becomes the foreward mapping and
        /// the second the backward one; any further mappings are ignored.
        /// </summary>
        internal override void BuildFromXMLNode(XElement node) {
            base.BuildFromXMLNode(node);

            // The first mapping in the ordered list is counted the foreward transform
            // The second mapping in the ordered list is counted the backward transform
            List<XElement> mappings = new List<XElement>();
            XNode child = node.FirstNode;

            while(child != null)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    XElement element = (XElement) child;

                    if (element.Name.LocalName == InkMapping.GetInkmlName())
                    {
                        mappings.Add(element);
                    }
                }

                child = child.NextNode;
            }

            // A canvasTransform with no mapping child is rejected, so every instance built from
            // XML has m_foreward set.
            if (mappings.Count == 0) {
                throw new Exception("A canvasTransform must contain a mapping");
            }

            InkMapping foreward = InkMapping.MappingFactory(GetInk(), mappings[0]);
            SetForewardMapping(foreward);

            if (mappings.Count > 1) {
                foreward = InkMapping.MappingFactory(GetInk(), mappings[1]);
                SetBackwardMapping(foreward);
            }
        }

        internal override void ExportToInkML(XElement parent)
        {
            XNamespace ns = parent.Name.Namespace;
            XElement node = new XElement(ns + INKML_NAME, "", new XAttribute(XNamespace.Xml + "id", GetId()));

            // The node is attached to the parent before the id and the foreward mapping are
            // written into it.
            parent.Add(node);

            base.ExportToInkML(node);
            
            if (m_foreward != null)
            {
                m_foreward.ExportToInkML(node);
            }
        }

        /********************************************
         *             PUBLIC METHODS               *
         ********************************************/

        internal void Transform(double[,] sourcePoints, double[,] points, InkTraceFormat sourceFormat, InkTraceFormat targetFormat)
        {
            m_foreward.Transform(sourcePoints, points, sourceFormat, targetFormat);
        }

        internal void BackTransform(double[,] points, double[,] sourcePoints, InkTraceFormat canvasFormat, InkTraceFormat sourceFormat)
        {
            // Tries three ways in turn: the inverse of the foreward mapping when it reports itself
            // invertible, then the backward mapping taken from the second mapping child, and
            // otherwise an exception.
            if(m_foreward.IsInvertible())
            {
                m_foreward.BackTransform(sourcePoints, points, canvasFormat, sourceFormat);
                return;
            }

            if (m_backward != null)
            {
                m_backward.Transform(points, sourcePoints, canvasFormat, sourceFormat);
                return;
            }
            
            throw new Exception("Backwards transformation is not given, and foreward transformation is not invertible.");
        }

        /********************************************
         *            PRIVATE METHODS               *
         ********************************************/

        private void SetForewardMapping(InkMapping foreward)
        {
            m_foreward = foreward;
        }

        private void SetBackwardMapping(InkMapping backward)
        {
            m_backward = backward;
        }

        /********************************************
         *              STATIC METHODS              *
         ********************************************/

        internal static InkCanvasTransform GetIdentityTransform(InkInk ink, string id, InkTraceFormat source, InkTraceFormat target)
        {
            // The transform is created only when no definition holds the id. The constructor's
            // SetId registers it, so later calls with the same id return the stored instance from
            // the else branch.
            if (!ink.GetDefinitions().ContainsKey(id)) {
                try {
                    InkCanvasTransform identity = new InkCanvasTransform(ink, id);
                    InkMapping map = new InkIdentityMapping(ink);
                    identity.SetForewardMapping(map);

                    return identity;
                } catch (Exception e) {
                    throw new Exception(e.StackTrace);
                }
            } else {
                return (InkCanvasTransform) ink.GetDefinitions().get(id);
            }
        }

        internal static string GetInkmlName() {
            return INKML_NAME;
        }

        internal static string GetIdPrefix() {
            return ID_PREFIX;
        }
    }
}
