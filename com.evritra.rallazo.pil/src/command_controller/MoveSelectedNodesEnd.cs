/*
 * Finishes a drag of the selected nodes as an undoable command and reruns text recognition after
 * every change. The first Execute applies the last step from layout.lastMoveLocation, then stores
 * the moved nodes together with layout.lastOffset, the total shift since the begin step reset it
 * to (0, 0). Undo shifts those nodes back by that total. A later Execute finds the list already
 * stored and shifts the nodes by the same total again, without reading the layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.evritra.rallazo.pil.results;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.model;
using Windows.Foundation;
using com.evritra.rallazo.pil.recognition_controller;

namespace com.evritra.rallazo.pil.command_controller
{
    class MoveSelectedNodesEnd : IUndoableCommand
    {
        private Point m_movedLocation;

        /// <summary>
        /// Total offset of the drag. For example, a begin at (10, 10), a step to (15, 12) and an
        /// end at (20, 20) add (5, 2) and then (5, 8), so the total is (10, 10) and Undo shifts by
        /// (-10, -10).
        /// </summary>
        private Point m_offset;

        private List<Node> m_movedNodeList;

        private TextRecognitionController m_recoController;

        public MoveSelectedNodesEnd(Point p, TextRecognitionController recocontroller)
        {
            m_movedLocation = p;

            m_recoController = recocontroller;
        }

        public async override System.Threading.Tasks.Task Execute(PageAccess _pageAccess)
        {
            if (m_movedNodeList != null)
            {
                // Redo: the nodes move again by the offset Undo took back.
                _pageAccess.RemoveNodes(m_movedNodeList);
                foreach (Node item in m_movedNodeList)
                {
                    item.Offset(m_offset.X, m_offset.Y);
                }
                _pageAccess.AddNodes(m_movedNodeList);
                await RunRecognition(_pageAccess);
                return;
            }

            // update the geometry
            BaseLayout layout = _pageAccess.GetPage().GetLayout();
            layout.isMoving = true;

            List<Node> movedNodeList = layout.movedNodeList;

            if (layout.isMoving)
            {
                double globalOffsetX = m_movedLocation.X - layout.lastMoveLocation.X;
                double globalOffsetY = m_movedLocation.Y - layout.lastMoveLocation.Y;

                //store the offset between last move and now
                layout.lastOffset = new Point(layout.lastOffset.X + globalOffsetX, layout.lastOffset.Y + globalOffsetY);

                layout.lastMoveLocation = new Point(m_movedLocation.X, m_movedLocation.Y);

                //move each node
                List<Node> nodes = new List<Node>();

                _pageAccess.RemoveNodes(movedNodeList);

                foreach (Node item in movedNodeList)
                {                    
                    item.Offset(globalOffsetX, globalOffsetY);
                    nodes.Add(item);
                }

                _pageAccess.AddNodes(nodes);

                // This is stored after the final step's delta has been added, so the total used by
                // undo and redo includes the last step.
                m_offset = layout.lastOffset;
                m_movedNodeList = nodes;

                // Clearing isMoving ends the drag in the layout state that the move steps share.
                layout.isMoving = false;

                await RunRecognition(_pageAccess);
            }
        }

        public async override System.Threading.Tasks.Task Undo(PageAccess _pageAccess)
        {
            _pageAccess.RemoveNodes(m_movedNodeList);

            List<Node> nodes = new List<Node>();
            foreach (Node item in m_movedNodeList)
            {
                item.Offset(-m_offset.X, -m_offset.Y);
                nodes.Add(item);
            }

            _pageAccess.AddNodes(nodes);

            await RunRecognition(_pageAccess);
        }

        private async System.Threading.Tasks.Task RunRecognition(PageAccess _pageAccess)
        {
            // Recognition runs only when it is enabled in settings. A null or empty request ends
            // it early, and the layout is rebuilt only from a non-empty result list.
            if (Settings.GetInstance().RecognitionEnalbed)
            {
                List<StrokeNode> strokeList = _pageAccess.GenerateRecognitionRequest();

                if (strokeList == null || strokeList.Count <= 0)
                    return;

                List<RResult> resultList = await m_recoController.Recognize(strokeList);
                if (resultList != null && resultList.Count > 0)
                {
                    _pageAccess.BuildLayout(resultList);
                }
            }
        }
    }
}
