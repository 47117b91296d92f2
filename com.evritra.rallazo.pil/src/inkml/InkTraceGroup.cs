using System.Collections.Generic;
using System.Xml.Linq;

namespace com.evritra.rallazo.pil.inkml
{
    /// <summary>
    /// A traceGroup: annotated traces and groups, with an optional brushRef its traces inherit.
    /// </summary>
    internal class InkTraceGroup : InkTrace
    {
        private static readonly string INKML_NAME = "traceGroup";
        private static readonly string INKML_ATTR_BRUSHREF = "brushRef";

        private List<InkTrace> m_traces = new List<InkTrace>();
        private string m_brushRef;

        public InkTraceGroup(InkInk ink, InkTraceGroup parent) : base(ink, parent)
        {
        }

        internal List<InkTrace> GetTraces()
        {
            return m_traces;
        }

        internal void AddTrace(InkTrace trace)
        {
            m_traces.Add(trace);
        }

        internal InkBrush GetBrush()
        {
            if (m_brushRef != null)
            {
                // Takes precedence over any context brush. A missing id gives null here rather
                // than falling back, and an id naming a non-brush throws on the cast.
                return (InkBrush)GetInk().GetDefinitions().get(m_brushRef);
            }
            else if (HasLocalContext() && GetLocalContext().GetBrush() != null)
            {
                return GetLocalContext().GetBrush();
            }
            else if (!IsRoot())
            {
                return GetParent().GetBrush();
            }
            // Reached only by a root group with no brushRef and no local brush.
            return GetContext() == null ? null : GetContext().GetBrush();
        }

        internal override bool IsLeaf()
        {
            return false;
        }

        internal override bool TestFormat(InkTraceFormat canvasTraceFormat)
        {
            // An empty group passes, since TrueForAll is true for an empty list.
            return m_traces.TrueForAll(t => t.TestFormat(canvasTraceFormat));
        }

        internal override void BuildFromXMLNode(XElement node)
        {
            base.BuildFromXMLNode(node);
            m_brushRef = LoadAttribute(node, INKML_ATTR_BRUSHREF, null);

            foreach (XElement child in node.Elements())
            {
                InkTrace trace = null;
                if (child.Name.LocalName == InkTraceLeaf.GetInkmlName())
                {
                    // Passing this as parent lets children inherit its context and brush.
                    trace = new InkTraceLeaf(GetInk(), this);
                }
                else if (child.Name.LocalName == INKML_NAME)
                {
                    trace = new InkTraceGroup(GetInk(), this);
                }

                // Children other than traces and trace groups are skipped.
                if (trace != null)
                {
                    trace.BuildFromXMLNode(child);
                    AddTrace(trace);
                }
            }
        }

        internal override void ExportToInkML(XElement parent)
        {
            // As for a trace: a root group in another context than the ink's writes that first.
            if (IsRoot() && parent.Name.LocalName.Equals(InkInk.GetInkmlName())
                && GetCurrentContext() != GetInk().GetCurrentContext())
            {
                // Written as a sibling just before the group, and only for a group made while
                // another context was current.
                GetCurrentContext().ExportToInkML(parent);
            }

            XElement node = new XElement(parent.Name.Namespace + INKML_NAME);
            parent.Add(node);
            base.ExportToInkML(node);
            WriteAttribute(node, INKML_ATTR_BRUSHREF, m_brushRef, null);

            foreach (InkTrace trace in m_traces)
            {
                trace.ExportToInkML(node);
            }
        }

        internal static string GetInkmlName()
        {
            return INKML_NAME;
        }
    }
}
