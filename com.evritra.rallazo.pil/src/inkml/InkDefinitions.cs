/*
 * Keeps two collections for an ink document: a map from id to element that serves lookups, and an
 * ordered list of the elements that belong in the definitions block. Reading fills both through
 * EnterElement, one element per recognised child, and writing emits only the list, in entry order,
 * under one definitions element. An element can be in the map without being written (add alone),
 * and an element without an id can be written yet never found by id.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace com.evritra.rallazo.pil.inkml
{
    /// <summary>
    /// Every element with an id, found by that id (add/remove/get), and the elements entered
    /// into the document's definitions block (EnterElement), which are written there.
    /// </summary>
    internal class InkDefinitions : InkElement
    {
        private static readonly string INKML_NAME = "definitions";

        private Dictionary<string, InkUniqueElement> m_elements = new Dictionary<string, InkUniqueElement>();
        private List<InkUniqueElement> m_entered = new List<InkUniqueElement>();

        public InkDefinitions(InkInk ink) : base(ink)
        {
        }

        /// <summary>
        /// Tries prefix0, prefix1 and so on, and returns the first that no element holds; with ids
        /// tf0 and tf1 taken and prefix tf, it returns tf2. The id is not reserved until an element
        /// carrying it is added.
        /// </summary>
        internal string CreateUniqueId(string prefix)
        {
            int i = 0;
            while (ContainsKey(prefix + i))
            {
                i++;
            }
            return prefix + i;
        }

        internal void add(InkUniqueElement element)
        {
            // A second element with the same id replaces the first in the map; the list is left
            // untouched.
            m_elements[element.GetId()] = element;
        }

        internal void remove(string id)
        {
            InkUniqueElement element = get(id);
            if (element != null)
            {
                // Removes from both collections, so a removed element is neither found nor
                // written.
                m_elements.Remove(id);
                m_entered.Remove(element);
            }
        }

        internal InkUniqueElement get(string id)
        {
            InkUniqueElement element;
            // A null id returns null here instead of reaching the dictionary, whose lookup throws
            // on a null key.
            return (id != null && m_elements.TryGetValue(id, out element)) ? element : null;
        }

        internal bool ContainsKey(string id)
        {
            return id != null && m_elements.ContainsKey(id);
        }

        /// <summary>
        /// True when the element of this id is written in the definitions block.
        /// </summary>
        internal bool ContainsElement(string id)
        {
            InkUniqueElement element = get(id);
            return element != null && m_entered.Contains(element);
        }

        internal void EnterElement(InkUniqueElement element)
        {
            // The list check keeps an element from being written twice when it is entered again.
            if (!m_entered.Contains(element))
            {
                m_entered.Add(element);
            }
            if (element.HasId())
            {
                add(element);
            }
        }

        internal override void BuildFromXMLNode(XElement node)
        {
            foreach (XElement child in node.Elements())
            {
                string name = child.Name.LocalName;
                InkUniqueElement element = null;
                if (name == InkBrush.GetInkmlName())
                {
                    element = new InkBrush(GetInk());
                }
                else if (name == InkCanvas.GetInkmlName())
                {
                    element = new InkCanvas(GetInk());
                }
                else if (name == InkCanvasTransform.GetInkmlName())
                {
                    element = new InkCanvasTransform(GetInk());
                }
                else if (name == InkTraceFormat.GetInkmlName())
                {
                    element = new InkTraceFormat(GetInk());
                }
                else if (name == InkContext.GetInkmlName())
                {
                    element = new InkContext(GetInk());
                }
                else if (name == InkMapping.GetInkmlName())
                {
                    // Mappings are built by MappingFactory, which picks the subclass from the type
                    // attribute and reads the node itself, so they skip the shared build step
                    // below.
                    EnterElement(InkMapping.MappingFactory(GetInk(), child));
                    continue;
                }

                // Children of any other name leave element null and are dropped.
                if (element != null)
                {
                    element.BuildFromXMLNode(child);
                    EnterElement(element);
                }
            }
        }

        internal override void ExportToInkML(XElement parent)
        {
            // With nothing entered, no empty definitions element is written.
            if (m_entered.Count == 0)
            {
                return;
            }

            // The parent's namespace is reused so the block lands in the same namespace as the ink
            // root.
            XElement node = new XElement(parent.Name.Namespace + INKML_NAME);
            parent.Add(node);
            foreach (InkUniqueElement element in m_entered)
            {
                element.ExportToInkML(node);
            }
        }

        internal static string GetInkmlName()
        {
            return INKML_NAME;
        }
    }
}
