using System;
using System.Collections.Generic;
using System.Windows.Media;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.writeanywhere.view.graphic
{
    /// <summary>
    /// One node's on-screen drawing, kept as a list of DrawingVisuals that are put on or taken off
    /// the canvas's visual host together.
    /// </summary>
    public abstract class GraphicElement
    {
        protected List<DrawingVisual> m_DrawingElementList;
        protected Guid m_id;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="node"></param>
        public GraphicElement(Node node)
        {
            m_id = node.GetID();
            m_DrawingElementList = new List<DrawingVisual>();
        }


        /// <summary>
        /// Subclasses fill the visual list and then call this to put the visuals on the canvas.
        /// With an empty list nothing happens.
        /// </summary>
        public virtual void Add(WAInkCanvas canvas, Node node)
        {
            if (m_DrawingElementList.Count > 0)
            {
                foreach (var d in m_DrawingElementList)
                {
                    canvas.WAVisualHost.Children.Add(d);
                }
            }
        }

        /// <summary>
        /// drawAll is not used here. An update is a full remove and re-add.
        /// </summary>
        public virtual void Update(WAInkCanvas canvas, Node node, bool drawAll = false)
        {
            Remove(canvas);
            Add(canvas, node);
        }

        /// <summary>
        /// Clears the list after removing, so a later Add builds fresh visuals instead of adding
        /// stale ones a second time.
        /// </summary>
        public virtual void Remove(WAInkCanvas canvas)
        {
            if (m_DrawingElementList.Count > 0)
            {
                foreach (var d in m_DrawingElementList)
                {
                    canvas.WAVisualHost.Children.Remove(d);
                }
                m_DrawingElementList.Clear();
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers see later changes.
        /// </summary>
        public List<DrawingVisual> GetVisualDrawingElementList()
        {
            return m_DrawingElementList;
        }

        public Guid GetID()
        {
            return m_id;
        }

        /// <summary>
        /// Convert absolute X coordinate on screen to one relative to InkCanvas
        /// </summary>
        /// <param name="x">Absolut X coordinate</param>
        /// <param name="canvas">InkCanvas</param>
        /// <returns>X relative to InkCanvas</returns>
        protected double ConvertXToRelative(double x, WAInkCanvas canvas)
        {
            // Example: x = 150 with a left margin of 20 gives 130.
            return x - canvas.Margin.Left;
        }

        /// <summary>
        /// Convert absolute Y coordinate on screen to one relative to InkCanvas
        /// </summary>
        /// <param name="y">Absolut Y coordinate</param>
        /// <param name="canvas">InkCanvas</param>
        /// <returns>Y relative to InkCanvas</returns>
        protected double ConvertYToRelative(double y, WAInkCanvas canvas)
        {
            return y - canvas.Margin.Top;
        }       
    }
}
