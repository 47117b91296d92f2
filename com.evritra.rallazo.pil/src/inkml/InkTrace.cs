/*
 * Base of traces and trace groups that decides which context a trace is drawn in. The constructor
 * records the parent group and the ink's current context at that moment. Reading stores only the
 * contextRef id, which is looked up in the definitions each time it is needed.
 */
using System.Xml.Linq;

namespace com.evritra.rallazo.pil.inkml
{
    /// <summary>
    /// A trace or a trace group. Its context is its own (contextRef), else its parent's, else
    /// the context current in the ink when it was made.
    /// </summary>
    internal abstract class InkTrace : InkAnnotatedElement
    {
        private static readonly string INKML_ATTR_CONTEXTREF = "contextRef";

        private InkTraceGroup m_parent;
        private InkContext m_context;
        private string m_contextRef;

        public InkTrace() : base()
        {
        }

        public InkTrace(InkInk ink, InkTraceGroup parent) : base(ink)
        {
            m_parent = parent;
            m_context = ink.GetCurrentContext();
        }

        internal abstract bool IsLeaf();

        internal abstract bool TestFormat(InkTraceFormat canvasTraceFormat);

        internal bool IsRoot()
        {
            return m_parent == null;
        }

        internal InkTraceGroup GetParent()
        {
            return m_parent;
        }

        internal bool HasLocalContext()
        {
            return GetLocalContext() != null;
        }

        internal InkContext GetLocalContext()
        {
            // A ref to a missing id, or to an element that is no InkContext, gives null, so the
            // trace falls back as if it had no ref.
            return m_contextRef == null ? null : GetInk().GetDefinitions().get(m_contextRef) as InkContext;
        }

        internal InkContext GetCurrentContext()
        {
            return m_context;
        }

        internal InkContext GetContext()
        {
            if (HasLocalContext())
            {
                return GetLocalContext();
            }
            // Walks up the groups until one has a local context or the root is reached; for
            // example, a leaf in a root group with no refs anywhere returns the context that group
            // captured when it was built.
            return IsRoot() ? m_context : m_parent.GetContext();
        }

        internal override void BuildFromXMLNode(XElement node)
        {
            base.BuildFromXMLNode(node);
            m_contextRef = LoadAttribute(node, INKML_ATTR_CONTEXTREF, null);
        }

        internal override void ExportToInkML(XElement node)
        {
            base.ExportToInkML(node);
            WriteAttribute(node, INKML_ATTR_CONTEXTREF, m_contextRef, null);
        }
    }
}
