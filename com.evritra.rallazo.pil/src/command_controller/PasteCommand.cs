/*
 * Pastes the page's copied nodes so that their combined bounding region is centered on a chosen
 * point, then re-runs text recognition; Undo removes those nodes and recognizes again. Execute
 * unions the bounding regions of the copied nodes and shifts each node by the gap between the
 * paste point and that union's center. It adds the nodes to the page, deselects everything and
 * clears the copied set before recognition, then marks the same nodes as copied again afterwards.
 * m_nodes is the state shared with Undo: it holds the nodes placed by the latest Execute.
 */
using System;
using System.Collections.Generic;

using com.evritra.rallazo.pil.nodes;
using Windows.UI.Input.Inking;
using Windows.UI.Xaml.Data;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI;
using Windows.UI.Core;

using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.results;
using System.Threading.Tasks;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.recognition_controller;

namespace com.evritra.rallazo.pil.command_controller
{
	internal class PasteCommand : IUndoableCommand
	{
		Point m_pastePoint;
		List<Node> m_nodes;
        TextRecognitionController m_recoController;

        public PasteCommand(Point pastePoint, TextRecognitionController recocontroller)
        {
			m_pastePoint = pastePoint;
            m_nodes = new List<Node>();
            m_recoController = recocontroller;
		}

        public override async Task Execute(PageAccess _pageAccess)
        {
            //execute

            #region paste node in ink page
            //paste
            List<Node> toBeCopiedNodes = _pageAccess.GetCopiedNodes();

            //set initial nodelist
            List<Node> nodes = new List<Node>(toBeCopiedNodes);
            // Cleared first so that a second Execute on the same command records only the nodes of
            // that run, and Undo removes nothing twice.
            m_nodes.Clear();

            //calculate the bounding region's center point
            com.evritra.rallazo.pil.nodes.RectF boundingRegion = new com.evritra.rallazo.pil.nodes.RectF();
            // The union covers every copied node, so a group keeps its internal layout and moves
            // as one block.
            foreach (Node n in nodes)
            {
                boundingRegion.union(n.GetBoundingRegion());
            }

            //calculate delt X and delt Y
            double deltX = m_pastePoint.X - boundingRegion.getCenterX();
            // Example: paste point (300, 200) and region center (100, 50) give deltX 200 and deltY
            // 150, which every node is shifted by.
            double deltY = m_pastePoint.Y - boundingRegion.getCenterY();

            //offset the nodes
            foreach (Node n in nodes)
            {
                n.Offset(deltX, deltY);
                // Recorded after offsetting so that Undo removes exactly the nodes that were
                // placed.
                m_nodes.Add(n);
            }

            //temporary add nodes to render colloction
            _pageAccess.AddNodes(m_nodes);

            //deselect all nodes before recognition.
            _pageAccess.DeselectAllNodes();

            //clear the copied items before recognition.
            _pageAccess.DecopyAllNodes();

            //Paste end
            #endregion

            #region reconition
            await RunRecognition(_pageAccess);

            //re-add the copied items.
            #endregion
            foreach (Node n in toBeCopiedNodes)
                 _pageAccess.CopyNode(n);
        }

        /// <summary>
        /// Recognition runs again after removal so that the layout no longer includes the pasted
        /// strokes.
        /// </summary>
        public override async Task Undo(PageAccess _pageAccess)
        {
            //undo
            _pageAccess.RemoveStrokeNodeList(m_nodes);
			await RunRecognition(_pageAccess);
		}

        /// <summary>
        /// BuildLayout runs only when recognition is enabled, the request has strokes and the
        /// recognizer returns results; otherwise the existing layout is left untouched.
        /// </summary>
        async Task RunRecognition(PageAccess _pageAccess)
        {
            if (Settings.GetInstance().RecognitionEnalbed)
            {

                List<StrokeNode> requestBody = _pageAccess.GenerateRecognitionRequest();
                if (requestBody != null && requestBody.Count > 0)
                {
                    var results = await m_recoController.Recognize(requestBody);
                    if (results != null && results.Count > 0)
                    {
                        { _pageAccess.BuildLayout(results); }
                    }
                }
            }
        }
    }
}
