/*
 * Keeps one drawable element per node, keyed by node ID, and keeps the ink canvas in step with
 * that map. Adding a node builds a fresh element and swaps it in for any element already held
 * under the same ID. Updating redraws the held element. Removing or clearing takes the visuals off
 * the canvas before the entries are dropped. Only stroke nodes get elements here; other node kinds
 * are ignored, and subclasses override AddGraphicElement to pick other kinds.
 */
using System;
using System.Collections.Generic;
using com.evritra.rallazo.pil.nodes;
using com.evritra.writeanywhere.view.graphic;
using com.evritra.writeanywhere.Settings;

namespace com.evritra.writeanywhere.view
{
    public class BaseRenderer : IDisposable
    {
        /// <summary>
        /// Integer form of the Zorder passed to the constructor.
        /// </summary>
        protected int zindex;
        private bool _disposed;
        protected Dictionary<Guid, GraphicElement> graphicElementDictionary;

        public BaseRenderer(Zorder order)
        {
            graphicElementDictionary = new Dictionary<Guid, GraphicElement>();
            zindex = (int)order;
        }

        /// <summary>
        /// Removes every held element's visuals from the canvas before emptying the dictionary, so
        /// nothing stays drawn without an entry that could remove it later.
        /// </summary>
        public virtual void Clear(WAInkCanvas canvas)
        {
            if (graphicElementDictionary.Count > 0)
            {
                foreach (var tempelementpair in graphicElementDictionary)
                {
                    tempelementpair.Value.Remove(canvas);
                }
                graphicElementDictionary.Clear();
            }
        }

        /// <summary>
        /// Forgets all elements without touching the canvas; any visuals they added stay drawn.
        /// </summary>
        public void ClearDictionary()
        {
            graphicElementDictionary.Clear();
        }

        public virtual void AddGraphicElement(Node node, WAInkCanvas canvas)
        {
            GraphicElement tempElement = null;
            if (node is StrokeNode)
            {
                tempElement = new StrokeElement((StrokeNode)node);
            }
            if (tempElement != null)
            {
                GraphicElement unused;
                // An ID that is already present means the node is being re-added. The old visuals
                // come off first, so the two elements are never on the canvas together.
                if (graphicElementDictionary.TryGetValue(node.GetID(), out unused))
                {
                    unused.Remove(canvas);

                    tempElement.Add(canvas, node);

                    graphicElementDictionary[node.GetID()] = tempElement;
                }
                else
                {
                    tempElement.Add(canvas, node);
                    graphicElementDictionary.Add(node.GetID(), tempElement);
                }
            }
        }

        /// <summary>
        /// Does nothing when no element is held for the node's ID.
        /// </summary>
        public virtual void UpdateGraphicElement(Node n, WAInkCanvas canvas)
        {
            GraphicElement unused;
            if (graphicElementDictionary.TryGetValue(n.GetID(), out unused))
            {
                unused.Update(canvas, n);
                graphicElementDictionary[n.GetID()] = unused;
            }
        }

        /// <summary>
        /// A null node or an unknown ID is ignored.
        /// </summary>
        public virtual void RemoveGraphicElement(Node n, WAInkCanvas canvas)
        {
            GraphicElement element;
            if (n != null && graphicElementDictionary.TryGetValue(n.GetID(), out element))
            {
                //remove from element
                element.Remove(canvas);
                //remove element from the dictionary
                graphicElementDictionary.Remove(n.GetID());
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            _disposed = true;
        }


    }
}
