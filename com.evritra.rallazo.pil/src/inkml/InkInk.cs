/*
 * Holds an ink document in memory and converts it to and from XML. LoadFromXMLDocument walks the
 * root's direct children once, routing definitions, a context, traces, trace groups and
 * annotations to the matching builder, and ExportToInkML writes them back in a fixed order. The
 * definitions object is created with the document and reached by every element through its ink, so
 * ids read in are found later by contextRef lookups. The current context is made lazily and is
 * captured by each trace when that trace is constructed.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace com.evritra.rallazo.pil.inkml
{
    /// <summary>
    /// The root of an InkML document: its definitions, the current context, the traces and the
    /// document's annotations.
    /// </summary>
    internal class InkInk
    {
        private static readonly string INKML_NAME = "ink";
        private static readonly string INKML_NAMESPACE = "http://www.w3.org/2003/InkML";
        private static readonly string INKML_ATTR_DOCUMENTID = "documentID";
        private static readonly string INKML_ANNOTATION_NAME = "annotation";
        private static readonly string INKML_ANNOTATION_ATTR_TYPE = "type";

        private InkDefinitions m_definitions;
        private InkContext m_currentContext;
        private string m_documentId;
        private List<InkTrace> m_traces = new List<InkTrace>();
        private Dictionary<string, string> m_annotation = new Dictionary<string, string>();

        public InkInk()
        {
            m_definitions = new InkDefinitions(this);
        }

        internal InkDefinitions GetDefinitions()
        {
            return m_definitions;
        }

        internal void SetDefinitions(InkDefinitions definitions)
        {
            m_definitions = definitions;
        }

        /// <summary>
        /// The context new traces are drawn in; a document without one gets the default context.
        /// </summary>
        internal InkContext GetCurrentContext()
        {
            if (m_currentContext == null)
            {
                // Creating the default on first request gives every trace a non-null context even
                // in documents with no context element; once made, it is also written by
                // ExportToInkML.
                m_currentContext = new InkDefaultContext(this);
            }
            return m_currentContext;
        }

        internal void SetCurrentContext(InkContext context)
        {
            m_currentContext = context;
        }

        internal void SetDocumentId(string id)
        {
            m_documentId = id;
        }

        internal void AddTrace(InkTrace trace)
        {
            m_traces.Add(trace);
        }

        internal List<InkTrace> GetTraces()
        {
            return m_traces;
        }

        internal void Annotate(string key, string value)
        {
            // A repeated key overwrites the earlier value, so one annotation per type survives and
            // the last one read wins.
            m_annotation[key] = value;
        }

        /// <summary>
        /// Writes the ink element: annotations, definitions, the current context, then the traces.
        /// </summary>
        internal void ExportToInkML(XDocument document)
        {
            XNamespace ns = INKML_NAMESPACE;
            XElement root = new XElement(ns + INKML_NAME);
            // The attribute is left out entirely when no id was set.
            if (m_documentId != null)
            {
                root.SetAttributeValue(INKML_ATTR_DOCUMENTID, m_documentId);
            }
            document.Add(root);

            foreach (KeyValuePair<string, string> annotation in m_annotation)
            {
                root.Add(new XElement(ns + INKML_ANNOTATION_NAME, new XAttribute(INKML_ANNOTATION_ATTR_TYPE, annotation.Key), annotation.Value));
            }

            m_definitions.ExportToInkML(root);
            // Unlike GetCurrentContext, this check does not create the default context, so a
            // document whose context was never asked for writes none.
            if (m_currentContext != null)
            {
                m_currentContext.ExportToInkML(root);
            }

            foreach (InkTrace trace in m_traces)
            {
                trace.ExportToInkML(root);
            }
        }

        /// <summary>
        /// Reads an ink document; null when its root is no ink element.
        /// </summary>
        internal static InkInk LoadFromXMLDocument(XDocument document)
        {
            // Only the local name is compared, so an ink root in any namespace, or in none, is
            // accepted.
            if (document == null || document.Root == null || document.Root.Name.LocalName != INKML_NAME)
            {
                return null;
            }

            XElement root = document.Root;
            InkInk ink = new InkInk();
            if (root.Attribute(INKML_ATTR_DOCUMENTID) != null)
            {
                ink.SetDocumentId(root.Attribute(INKML_ATTR_DOCUMENTID).Value);
            }

            foreach (XElement child in root.Elements())
            {
                string name = child.Name.LocalName;
                if (name == InkDefinitions.GetInkmlName())
                {
                    ink.GetDefinitions().BuildFromXMLNode(child);
                }
                else if (name == InkContext.GetInkmlName())
                {
                    // A later context element replaces an earlier one as current; traces read
                    // after it capture it in their constructor, while those read before keep the
                    // one they already took.
                    InkContext context = new InkContext(ink);
                    context.BuildFromXMLNode(child);
                    ink.SetCurrentContext(context);
                }
                else if (name == InkTraceLeaf.GetInkmlName())
                {
                    // Top-level traces get no parent group, which makes them roots whose context
                    // falls back to the one captured at construction.
                    InkTraceLeaf leaf = new InkTraceLeaf(ink, null);
                    leaf.BuildFromXMLNode(child);
                    ink.AddTrace(leaf);
                }
                else if (name == InkTraceGroup.GetInkmlName())
                {
                    InkTraceGroup group = new InkTraceGroup(ink, null);
                    group.BuildFromXMLNode(child);
                    ink.AddTrace(group);
                }
                else if (name == INKML_ANNOTATION_NAME && child.Attribute(INKML_ANNOTATION_ATTR_TYPE) != null)
                {
                    ink.Annotate(child.Attribute(INKML_ANNOTATION_ATTR_TYPE).Value, child.Value);
                }
            }

            return ink;
        }

        internal static string GetInkmlName()
        {
            return INKML_NAME;
        }
    }
}
