using System.Collections.Generic;
using com.evritra.rallazo.pil.results;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.model;
using Windows.Foundation;

namespace com.evritra.rallazo.pil.command_controller
{
    /// <summary>
    /// Starts a drag: records the start point, fills the moved list from the selection and resets
    /// the running offset.
    /// </summary>
    class MoveSelectedNodesBegin : PageCommand
    {
        private Point m_beginLocation;

        public MoveSelectedNodesBegin(Point  p)
        {
            m_beginLocation = p;
        }

        public void Execute(PageAccess _pageAccess)
        {
            BaseLayout layout = _pageAccess.GetPage().GetLayout();
            layout.isMoving = true;
            layout.lastMoveLocation = new Point(m_beginLocation.X, m_beginLocation.Y);
                        
            List<Node> selectedNodes = _pageAccess.GetSelectedNodes();
            //move all the selected nodes
            if (selectedNodes.Count > 0)
            {
                // The previous drag's list is cleared so old nodes are not moved again.
                layout.movedNodeList.Clear();
                
                layout.lastOffset = new Point(0, 0);
                layout.lastMoveLocation = new Point(m_beginLocation.X, m_beginLocation.Y);

                foreach (Node item in selectedNodes)
                {
                    layout.movedNodeList.Add(item);
                }
            }
            else
            {
                // With nothing selected, isMoving is turned off, and the previous drag's list is
                // cleared so that the drag steps, which set isMoving again, move nothing.
                layout.isMoving = false;
                layout.movedNodeList.Clear();
            }
        }
    }
}
