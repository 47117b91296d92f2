/*
 * Erases strokes from a page as an undoable command, in one of two modes. In stroke mode the
 * caller passes in the nodes to delete. In pixel mode Execute finds the stroke nodes in a
 * rectangle and removes each stroke with points inside it. It then adds back the parts of those
 * strokes that lie outside, which the recursive GetRemainderStroke splits off. The removed nodes
 * and the added parts are kept in fields so Undo can reverse both, and RunRecognition may rebuild
 * the layout after each change.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation.Collections;
using uv = com.evritra.rallazo.pil.results;

using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.results;
using com.evritra.rallazo.pil.recognition_controller;


namespace com.evritra.rallazo.pil.command_controller
{
    class EraserStrokesCommand : IUndoableCommand
    {
        private InputMode m_mode;
        private bool m_isRecognized;

        RectF m_rectf;
        /// <summary>
        /// Nodes taken off the page. In stroke mode this is the list object from the constructor
        /// argument itself, not a copy; in pixel mode Execute fills it.
        /// </summary>
        List<Node> m_eraserNodes;
        /// <summary>
        /// Split parts that Execute added to the page; this stays empty in stroke mode.
        /// </summary>
        List<Node> m_remainderNodes;
        private TextRecognitionController m_recoController;

        /// <summary>
        /// Expects obj[0] to be the InputMode, obj[1] a node list (stroke mode) or the eraser RectF
        /// (pixel mode), and obj[2] the recognized flag. In pixel mode with the flag true the
        /// rectangle is not read, and Execute then changes nothing.
        /// </summary>
        public EraserStrokesCommand(List<object> obj, TextRecognitionController recocontroller)
        {
            m_recoController = recocontroller;
            m_mode = (InputMode)obj[0];

            if (m_mode == InputMode.StrokeEraser)
            {
                m_eraserNodes = (List<Node>)obj[1];
                m_isRecognized = (bool)obj[2];
                m_remainderNodes = new List<Node>();
            }
            else if (m_mode == InputMode.PixelEraser)
            {
                m_isRecognized = (bool)obj[2];
                if (!m_isRecognized)
                {
                    m_rectf = (RectF)obj[1];
                }
                
                m_eraserNodes = new List<Node>();
                m_remainderNodes = new List<Node>();
            }
        }

        public async override Task Execute(PageAccess _pageAccess)
        {
            // Stroke mode removes the given nodes as they are, and recognition runs again only
            // when the constructor flag was set.
            if (m_mode == InputMode.StrokeEraser)
            {
                if (m_eraserNodes.Count > 0)
                {
                    _pageAccess.RemoveStrokeNodeList(m_eraserNodes);
                    
                    
                    if (m_isRecognized)
                    {
                        await RunRecognition(_pageAccess);
                    }
                }
                return;
            }

            if (m_mode == InputMode.PixelEraser)
            {
                if (!m_isRecognized)
                {
                    List<StrokeNode> affectedNodes = new List<StrokeNode>();
                    List<StrokeNode> eraserNodes = new List<StrokeNode>();
                    List<StrokeNode> splitNodes = new List<StrokeNode>();
                    List<StrokeNode> remainderNodes = new List<StrokeNode>();

                    // Only stroke nodes from the rectangle query are used; nodes of other types
                    // are left in place.
                    List<Node> nodes = _pageAccess.GetAllNodesInRectRegion(m_rectf);
                    foreach (Node node in nodes)
                    {
                        if (node is StrokeNode)
                        {
                            affectedNodes.Add((StrokeNode)node);
                        }
                    }

                    // When there is nothing to erase, this returns before touching the page, so
                    // Undo and GetEraserStatus see empty lists.
                    if (affectedNodes.Count == 0)
                    {
                        return;
                    }

                    foreach (StrokeNode node in affectedNodes)
                    {
                        Stroke s = node.GetStroke();

                        // Each stroke with at least one point inside the rectangle is marked for
                        // removal, and its outside parts collect in splitNodes.
                        bool returnstatus = GetRemainderStroke(s, m_rectf, splitNodes);
                        if(returnstatus&&!eraserNodes.Contains(node))
                            eraserNodes.Add(node);
                    }
                    remainderNodes.AddRange(splitNodes);

                    foreach (StrokeNode node in eraserNodes)
                    {
                        // Strokes with no points are not recorded, so Undo does not add them back.
                        if (node != null && node.GetStroke().getPointCount() != 0)
                        {
                            m_eraserNodes.Add(node);
                        }
                    }

                    if (m_eraserNodes.Count > 0)
                    {
                        _pageAccess.RemoveStrokeNodeList(m_eraserNodes);
                    }

                    foreach (StrokeNode node in remainderNodes)
                    {
                        // Parts with one point or fewer are dropped instead of being added to the
                        // page.
                        if (node.GetStroke().getPointCount() > 1)
                        {
                            m_remainderNodes.Add(node);
                        }                        
                    }

                    // In pixel mode recognition runs only when parts were added back.
                    if (m_remainderNodes.Count > 0)
                    {
                        _pageAccess.AddNodes(m_remainderNodes);
                
                        await RunRecognition(_pageAccess);
                    }
                }
            }
        }


        public async override Task Undo(PageAccess _pageAccess)
        {
            // The added parts come off before the originals are restored, so the page never holds
            // both a part and the stroke it was cut from.
            if (m_remainderNodes.Count > 0)
            {
                // Remove what was added
                _pageAccess.RemoveStrokeNodeList(m_remainderNodes);

                await RunRecognition(_pageAccess);
            }

            // Add back what was removed
            foreach (Node node in m_eraserNodes)
            {
                if (node is StrokeNode)
                {
                    (node as StrokeNode).restore();
                    _pageAccess.AddNode(node);
                }
            }

            if (m_eraserNodes.Count > 0)
            {
                await RunRecognition(_pageAccess);
            }
        }

        /// <summary>
        /// True when the command removed or added any node; in pixel mode both lists are filled
        /// only by Execute, so this is meaningful after Execute.
        /// </summary>
        public bool GetEraserStatus()
        {
            bool returnstatus = false;
            if (m_eraserNodes.Count > 0||m_remainderNodes.Count>0)
            {
                returnstatus = true;
            }

            return returnstatus;
        }

        /// <summary>
        /// Scans the points in order and returns true if any point lies inside m_rectf. At the
        /// first inside point j, a leading part built from the points before it is added when j
        /// &gt; 1. At the first outside point after that, the rest of the stroke from j is cut off
        /// and scanned again recursively, so a stroke that crosses the rectangle several times
        /// gives several parts. A tail with no inside points is added whole. Example: with 10
        /// points and points 3 to 5 inside, it adds Stroke(s, 0, 2) and Stroke(s, 6, 10).
        /// </summary>
        private bool GetRemainderStroke(Stroke s, RectF r, List<StrokeNode> returnList)
        {
            bool returnvalue = false;

            int pointsize = s.getPointCount();
            Stroke returnstroke = new Stroke(s);

                for (int j = 0; j < pointsize; j++)
                {
                    Windows.Foundation.Point point = new Windows.Foundation.Point(s.getX(j), s.getY(j));
                    if (m_rectf.contains(point))
                    {
                        if (!returnvalue)
                        {
                            returnvalue = true;
                            if (j > 1)
                            {
                                Stroke newstroke = new Stroke(s, 0, j - 1);
                                returnList.Add(new StrokeNode(newstroke, true));
                            }
                        }
                    }
                    else
                    {
                        if (returnvalue)
                        {
                            // When the first outside point is the last point, no tail part is
                            // made.
                            if (pointsize > j + 1)
                            {
                                Stroke newstroke = new Stroke(s, j, pointsize);
                                bool returnstatus = GetRemainderStroke(newstroke, m_rectf, returnList);
                                if (!returnstatus)
                                {
                                    returnList.Add(new StrokeNode(newstroke, true));
                                }
                            }

                            return returnvalue;
                        }
                    }
            }
            return returnvalue;
        }

        private bool GetRemainderStroke2(Stroke s, RectF r, List<StrokeNode> returnList)
        {
            bool returnvalue = false;


            int pointsize = s.getPointCount();
            Windows.Foundation.Point addpoint = new Windows.Foundation.Point();
            for (int j = 0; j < pointsize - 1; j++)
            {
                double thisX = s.StrokePoints[j].X;
                double thisY = s.StrokePoints[j].Y;
                double prevX = j == 0 ? thisX - s.pen.LineWidth : s.StrokePoints[j - 1].X;
                double prevY = j == 0 ? thisY - s.pen.LineWidth : s.StrokePoints[j - 1].Y;

                Windows.Foundation.Point p0 = new Windows.Foundation.Point(thisX, thisY);
                Windows.Foundation.Point p1 = new Windows.Foundation.Point(prevX, prevY);

                Windows.Foundation.Point p0r0 = m_rectf.getStartPoint();
                Windows.Foundation.Point p0r1 = m_rectf.getEndPoint();


                if (!returnvalue)
                {
                    returnvalue = true;
                    if (j > 1)
                    {
                        Stroke newstroke = new Stroke(s, 0, j + 1);

                        StrokePoint substrokepoint = new StrokePoint(addpoint.X, addpoint.Y);
                        newstroke.AddStrokePoint(substrokepoint);

                        returnList.Add(new StrokeNode(newstroke, true));
                    }
                }

                if (returnvalue)
                {
                    if (pointsize > j + 1)
                    {
                        Stroke newstroke = new Stroke(s.pen);

                        double remainderlost = Settings.GetInstance().EraserPen.LineWidth;
                        StrokePoint substrokepoint = new StrokePoint(addpoint.X + remainderlost, addpoint.Y);
                        newstroke.AddStrokePoint(substrokepoint);

                        for (int i = j + 1; i < pointsize; i++)
                        {
                            StrokePoint nextpoint = new StrokePoint(s.StrokePoints[i - 1].X, s.StrokePoints[i - 1].Y);
                            newstroke.AddStrokePoint(nextpoint);
                        }

                        bool returnstatus = GetRemainderStroke2(newstroke, m_rectf, returnList);
                        if (!returnstatus)
                        {
                            returnList.Add(new StrokeNode(newstroke, true));
                        }
                    }

                    return returnvalue;
                }
            }
            return returnvalue;
        }

        /// <summary>
        /// Does nothing unless recognition is enabled in Settings. Otherwise it asks the page for a
        /// request of stroke nodes and applies results to the layout only when the request and the
        /// returned list are both non-empty.
        /// </summary>
        private async Task RunRecognition(PageAccess _pageAccess)
        {
            if(Settings.GetInstance().RecognitionEnalbed)
            {
                List<StrokeNode> activeRequest = _pageAccess.GenerateRecognitionRequest();
                
                if (activeRequest != null && activeRequest.Count > 0) 
                {
                    List<RResult> results = await m_recoController.Recognize(activeRequest);
                    if (results != null && results.Count > 0)
                        _pageAccess.BuildLayout(results);
                }
            }
        }
    }
}
