using System.Collections.Generic;

using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.model;
using System.Threading.Tasks;

namespace com.evritra.rallazo.pil.command_controller
{
    /// <summary>
    /// The class is to handle the operation of lasso selection. It decides if the pen stroke, or command gesture should be added to the selection
    /// </summary>
    class SelectionHandler : InkCommandHandler
    {
        public SelectionHandler(GesturePacket p)
            : base(p)
        {
        }

        public override async Task Execute (PageAccess _pageAccess)
        {
            //select ink gesture
            if (m_scope.Nodes.Count == 0)
            {
                //execute select
                ArtificialPolygon polygon = m_gesture.toPolygon();
                List<Node> nodeList = _pageAccess.GetRootNodesInPolygonRegion(polygon);
                foreach (Node n in nodeList)
                {
                    _pageAccess.SelectNode(n);
                }
                
            }
            else
            //select command gesture
            {
                foreach (Node n in m_scope.Nodes)
                {
                    _pageAccess.SelectNode(n);
                }
            }
        }

        /// <summary>
        /// Undo deselects only the scope nodes, so nodes picked up by a lasso stay selected after
        /// undo.
        /// </summary>
        public override async Task Undo(PageAccess _pageAccess)
        {
            foreach (Node n in m_scope.Nodes)
            {
                _pageAccess.DeselectNode(n);
            }
        }
    }



    class SelectionHandlerFactory : InkCommandFactory
    {
        public SelectionHandlerFactory()
        {
        }

        /// <summary>
        /// Each gesture packet gets its own handler, so Undo acts on that packet's scope.
        /// </summary>
        public override InkCommandHandler GetHandler(GesturePacket p)
        {
            SelectionHandler h = new SelectionHandler(p);

            return h;
        }
    }
}
