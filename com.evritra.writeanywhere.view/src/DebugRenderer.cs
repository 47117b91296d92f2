/*
 * Draws outline boxes for structural nodes. It takes every node that is not a StrokeNode, the
 * reverse of the base renderer's filter, and wraps each one in a DebugElement. Any element already
 * held under the same node ID is replaced.
 */
using com.evritra.rallazo.pil.nodes;
using com.evritra.writeanywhere.view.graphic;

namespace com.evritra.writeanywhere.view
{
    public class DebugRenderer : BaseRenderer
    {

        public DebugRenderer(Zorder order) : base(order)
        {

        }

        public override void AddGraphicElement(Node node, WAInkCanvas canvas)
        {
            GraphicElement tempElement = null;
            if (!(node is StrokeNode))
            {
                tempElement = new DebugElement(node);
            }
            if (tempElement != null)
            {
                GraphicElement unused;
                // Same swap as the base class: the old visuals are removed before the new element
                // is drawn and stored.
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

        


    }

}
