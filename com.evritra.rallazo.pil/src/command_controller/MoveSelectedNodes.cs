/*
 * Applies one intermediate drag step to the nodes that the begin step stored in the layout's
 * movedNodeList. Each step moves those nodes by the distance from layout.lastMoveLocation to the
 * new point, adds that distance to layout.lastOffset, and makes the new point the start of the
 * next step. This step is not undoable; the end step records the whole move for undo.
 */
using System.Collections.Generic;
using com.evritra.rallazo.pil.results;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using Windows.Foundation;

namespace com.evritra.rallazo.pil.command_controller
{
    class MoveSelectedNodes : PageCommand
    {
        private Point m_movedLocation;

        public MoveSelectedNodes(Point p)
        {
            m_movedLocation = p;
        }

        public void Execute(PageAccess _pageAccess)
        {
            BaseLayout layout = _pageAccess.GetPage().GetLayout();
            layout.isMoving = true;

            List<Node> movedNodeList = layout.movedNodeList;

            if (layout.isMoving)
            {
                // The delta is measured from the previous step, not from the drag start: a last
                // point of (10, 10) and a current point of (15, 12) shift every node by (5, 2).
                double globalOffsetX = m_movedLocation.X - layout.lastMoveLocation.X;
                double globalOffsetY = m_movedLocation.Y - layout.lastMoveLocation.Y;

                //store the offset between last move and now
                layout.lastOffset = new Point(layout.lastOffset.X + globalOffsetX, layout.lastOffset.Y + globalOffsetY);

                //move each node 
                List<Node> nodes = new List<Node>();

                // Nodes are taken off the page before being offset and added back afterwards.
                _pageAccess.RemoveNodes(movedNodeList);

                foreach (var item in movedNodeList)
                {
                    StrokeNode strokeNode = (StrokeNode)(item as StrokeNode);
                    Stroke s = strokeNode.GetStroke();
                    
                    item.Offset(globalOffsetX, globalOffsetY);
                    nodes.Add(item);
                }

                _pageAccess.AddNodes(nodes);

                layout.lastMoveLocation = new Point(m_movedLocation.X, m_movedLocation.Y);
            }
        }
    }
}
