/*
 * Draws stroke nodes as stroke elements held in the base renderer's dictionary by node ID, and
 * switches an existing element between command and ink looks. Nodes that are not strokes are
 * ignored. The first add for an ID creates and registers the element. A later add for the same ID
 * passes the stroke on only when the element's rendering method is not Standard; a Standard
 * element is left as first drawn. The two notify methods act only on an element already registered
 * as a stroke element, and only when its command flag actually changes, so a repeated notification
 * does not redraw.
 */
using com.evritra.writeanywhere.view.graphic;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.writeanywhere.view
{
    public class InkRenderer : BaseRenderer
    {
        public InkRenderer(Zorder order)
            : base(order)
        {
        }

        public override void AddGraphicElement(Node node, WAInkCanvas canvas)
        {
            if (!(node is StrokeNode))
            { return;}

            StrokeNode stroke = (StrokeNode)node;

            if (graphicElementDictionary.ContainsKey(node.GetID()))
            {
                StrokeElement strokeElement = (graphicElementDictionary[node.GetID()] as StrokeElement);
                // Standard elements get nothing from a repeated add; other rendering methods
                // receive the node again through Add.
                if (strokeElement.StrokeRenderingMethod != Core.StrokeRenderingMethod.Standard)
                {
                    strokeElement.Add(canvas,stroke);
                }
            }
            else
            {
                StrokeElement strokeElement = new StrokeElement(stroke);
                strokeElement.Add(canvas, node);

                graphicElementDictionary.Add(node.GetID(), strokeElement);
            }
        }

        public void NotifyStrokesAreInterpretedAsCommand(StrokeNode node, WAInkCanvas canvas)
        {
            GraphicElement graphElem;
            if (graphicElementDictionary.TryGetValue(node.GetID(), out graphElem))
            {
                StrokeElement strokeElem = graphElem as StrokeElement;
                if (strokeElem != null)
                {
                    if (!strokeElem.IsInterpretedAsCommand)
                    {
                        // The flag is set before Update so the redraw sees the command state.
                        strokeElem.IsInterpretedAsCommand = true;
                        strokeElem.Update(canvas, node);
                    }
                }
            }
        }

        public void NotifyStrokesAreInterpretedAsInk(StrokeNode node, WAInkCanvas canvas)
        {
            GraphicElement graphElem;
            if (graphicElementDictionary.TryGetValue(node.GetID(), out graphElem))
            {
                StrokeElement strokeElem = graphElem as StrokeElement;
                if (strokeElem != null)
                {
                    if (strokeElem.IsInterpretedAsCommand)
                    {
                        strokeElem.IsInterpretedAsCommand = false;
                        // Leaving command state redraws the whole stroke, unlike entering it.
                        strokeElem.Update(canvas, node, drawAll: true);
                    }
                }
            }
        }
    }
}
