/*
 * Shows recognized words as text-box elements held in the base renderer's dictionary by node ID,
 * and switches them between command and ink labels. Only InkWord nodes produce an element; other
 * nodes are ignored. Adding a word that already has an element takes the old visuals off the
 * canvas and puts a freshly built element in its place, so a word that is recognized again is
 * redrawn, not drawn twice. The notify methods change only a registered text-box element, and only
 * when its state flips. The state is read from whether the command label is null.
 */
using System.Windows;
using com.evritra.writeanywhere.view.graphic;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.nodes;
using com.evritra.writeanywhere.Core;

namespace com.evritra.writeanywhere.view
{
    public class TextBoxRenderer : BaseRenderer
    {
        /// <summary>
        /// Guards Dispose so that repeated calls reach base.Dispose only once.
        /// </summary>
        private bool _disposed = false;
        public TextBoxRenderer(Zorder order)
            : base(order)
        {
        }

        public override void AddGraphicElement(Node node, WAInkCanvas canvas)
        {
            GraphicElement graphicElement = null;
            if (node is InkWord) {
                graphicElement = new TextBoxElement((InkWord)node);
            }

            if (graphicElement != null)
            {
                GraphicElement oldGraphicElement;
                if (graphicElementDictionary.TryGetValue(node.GetID(), out oldGraphicElement))
                {
                    // The old visuals leave the canvas before the new ones are added, and the
                    // dictionary entry is overwritten in place.
                    oldGraphicElement.Remove(canvas);
                    graphicElement.Add(canvas, node);
                    graphicElementDictionary[node.GetID()] = graphicElement;
                }
                else
                {
                    graphicElement.Add(canvas, node);
                    graphicElementDictionary.Add(node.GetID(), graphicElement);
                }
            }
        }

        public void NotifyWordIsInterpretedAsCommand(InkWord node, WAInkCanvas canvas, GestureType gesture)
        {

            GraphicElement graphElem;
            if (graphicElementDictionary.TryGetValue(node.GetID(), out graphElem))
            {
                TextBoxElement textBoxElem = graphElem as TextBoxElement;
                if (textBoxElem != null)
                {
                    if (!textBoxElem.IsInterpretedAsCommand)
                    {
                        // A non-null gesture name is what makes IsInterpretedAsCommand true, so
                        // this assignment is the state change itself.
                        textBoxElem.CommandInterpretation = gesture.ToString();
                        textBoxElem.Update(canvas, node);
                    }
                }
            }
        }

        public void NotifyWordIsInterpretedAsInk(InkWord node, WAInkCanvas canvas)
        {
            GraphicElement graphElem;
            if (graphicElementDictionary.TryGetValue(node.GetID(), out graphElem))
            {
                TextBoxElement textBoxElem = graphElem as TextBoxElement;
                if (textBoxElem != null)
                {
                    if (textBoxElem.IsInterpretedAsCommand)
                    {
                        // Setting null returns the element to ink state and makes the next Update
                        // draw the word text and scores.
                        textBoxElem.CommandInterpretation = null;
                        textBoxElem.Update(canvas, node);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            base.Dispose(disposing);

            _disposed = true;
        }
    }
}
