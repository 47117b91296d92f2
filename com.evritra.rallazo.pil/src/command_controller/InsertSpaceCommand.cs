/*
 * Inserts space at a point on the page through PageAccess and makes that reflow undoable. Execute
 * first snapshots every paragraph and bullet item as a copied tree of lines and words that keeps
 * the original IDs. It then runs the reflow and records the node list that results. Undo walks the
 * recorded paragraphs and bulleted lists and matches each word to its snapshot by ID. It shifts
 * moved words back by the difference of their bounding-box centers, returns words to the line that
 * held them before, and drops lines left empty. All removals and updates then go to the page in
 * two batched calls.
 */
using com.evritra.rallazo.pil.nodes;
using System;
using System.Collections.Generic;
using System.Linq;
using com.evritra.rallazo.pil.results;
using com.evritra.rallazo.pil.model;
using Windows.Foundation;

namespace com.evritra.rallazo.pil.command_controller
{
    class InsertSpaceCommand : IUndoableCommand
    {
        private Point m_insertLocation;

        /// <summary>
        /// Snapshot keyed by node ID, holding one copied Paragraph per paragraph and one copied
        /// BulletItem per bullet item; bulleted lists themselves are not stored, only their items.
        /// It is cleared and refilled on each Execute, so running Execute again replaces the
        /// snapshot that Undo will compare against.
        /// </summary>
        private Dictionary<Guid, Node> m_nodesBeforeReflowDic;

        /// <summary>
        /// Top-level nodes read back after the reflow. Undo only visits entries that are a
        /// Paragraph or a BulletedList, so nodes of any other type stay where the reflow put them.
        /// </summary>
        private List<Node> m_nodesAfterReflow;

        public InsertSpaceCommand(Point location)
        {
            m_insertLocation = location;

            m_nodesBeforeReflowDic = new Dictionary<Guid, Node>();

            m_nodesAfterReflow = new List<Node>();
        }
               
        public async override System.Threading.Tasks.Task Execute(PageAccess _pageAccess)
        {
            // Get the analysis nodes before reflow for tracing and recovering
            List<Node> aAnalysisNodeList = _pageAccess.GetNodeList();
            // The snapshot has to be taken before InsertSpace runs, because Undo compares word
            // positions and line membership against the state that existed before the reflow.
            RecoNodesBeforeReflow(aAnalysisNodeList);
            
            // Reflow
            _pageAccess.InsertSpace(m_insertLocation);

            // Get the analysis nodes after reflow for tracing
            m_nodesAfterReflow = _pageAccess.GetNodeList();
        }

        /// <summary>
        /// Changes from all paragraphs and bullet items are collected first and then applied with
        /// at most one RemoveNodes and one UpdateNodes call; an empty list skips its call.
        /// </summary>
        public async override System.Threading.Tasks.Task Undo(PageAccess _pageAccess)
        {
            List<Node> removeNodeList = new List<Node>();
            List<Node> updateNodeList = new List<Node>();

            foreach (Node i in m_nodesAfterReflow)
            {
                if (i is Paragraph)
                {
                    List<Node> removingList = null;
                    List<Node> updatingList = null;

                    // False means the paragraph has no snapshot or none of its words changed
                    // bounds, and in that case its lists are ignored.
                    bool isChanged = RecoverNodesAfterReflow(i, out removingList, out updatingList);
                    if (isChanged)
                    {
                        removeNodeList.AddRange(removingList);
                        updateNodeList.AddRange(updatingList);
                    }
                }
                else if (i is BulletedList)
                {
                    bool isLayoutChanged = false;

                    List<Node> itemList = i.GetChildren();
                    foreach (Node j in itemList)
                    {
                        List<Node> removingList = null;
                        List<Node> updatingList = null;

                        bool isChanged = RecoverNodesAfterReflow(j, out removingList, out updatingList);
                        if (isChanged)
                        {
                            removeNodeList.AddRange(removingList);
                            updateNodeList.AddRange(updatingList);

                            isLayoutChanged = true;
                        }
                    }

                    // A bulleted list's own geometry is recomputed and reported only when at least
                    // one of its items changed.
                    if (isLayoutChanged)
                    {
                        i.updateGeometry();
                        updateNodeList.Add(i);
                    }
                }
            }
            
            if (removeNodeList.Count > 0)
            {
                _pageAccess.RemoveNodes(removeNodeList);
            }

            if (updateNodeList.Count > 0)
            {
                _pageAccess.UpdateNodes(updateNodeList);
            }
        }

        /// <summary>
        /// Copies only the structure that Undo compares. Each paragraph or bullet item is rebuilt
        /// from new TextLine and InkWord objects whose IDs are set to the source IDs, so nodes read
        /// after the reflow can be found by GetID. Each stroke is wrapped in a new StrokeNode
        /// instead of reusing the page's stroke nodes. Nodes of any other type are not recorded.
        /// </summary>
        private void RecoNodesBeforeReflow(List<Node> nodeList)
        {
            m_nodesBeforeReflowDic.Clear();

            foreach (Node i in nodeList)
            {
                if (i is Paragraph)
                {
                    Paragraph para = (Paragraph)i;
                    List<TextLine> lineList = new List<TextLine>();
                    foreach (TextLine line in para.GetLines())
                    {
                        List<InkWord> wordList = new List<InkWord>();
                        foreach (InkWord word in line.getWords())
                        {
                            List<StrokeNode> strokeNodeList = new List<StrokeNode>();
                            foreach (Stroke strk in word.GetStrokes())
                            {
                                strokeNodeList.Add(new StrokeNode(strk, true));
                            }

                            InkWord copiedWord = new InkWord(word, strokeNodeList);
                            copiedWord.SetID(word.GetID());
                            wordList.Add(copiedWord);
                        }

                        TextLine copiedLine = new TextLine(wordList);
                        copiedLine.SetID(line.GetID());
                        lineList.Add(copiedLine);
                    }

                    Paragraph copiedtpara = new Paragraph(lineList);
                    copiedtpara.SetID(para.GetID());

                    // When two nodes share an ID, the first copy is kept and later ones are
                    // ignored; the same rule holds for bullet items below.
                    if (!m_nodesBeforeReflowDic.ContainsKey(copiedtpara.GetID()))
                    {
                        m_nodesBeforeReflowDic.Add(copiedtpara.GetID(), copiedtpara);
                    }
                }
                else if (i is BulletedList)
                {
                    BulletedList bl = (BulletedList)i;

                    foreach (Node j in bl.GetChildren())
                    {
                        // Add Bullet
                        BulletItem bItem = (BulletItem)j;
                        int level = bItem.getLevel();
                        
                        List<TextLine> lineList = new List<TextLine>();
                        foreach (TextLine line in bItem.GetLines())
                        {
                            List<InkWord> wordList = new List<InkWord>();
                            foreach (InkWord word in line.getWords())
                            {
                                List<StrokeNode> strokeNodeList = new List<StrokeNode>();
                                foreach (Stroke strk in word.GetStrokes())
                                {
                                    strokeNodeList.Add(new StrokeNode(strk, true));
                                }

                                InkWord copiedWord = new InkWord(word, strokeNodeList);
                                copiedWord.SetID(word.GetID());
                                wordList.Add(copiedWord);
                            }

                            TextLine copiedLine = new TextLine(wordList);
                            copiedLine.SetID(line.GetID());
                            lineList.Add(copiedLine);
                        }

                        BulletItem copiedtpara = new BulletItem(lineList, level);
                        copiedtpara.SetID(bItem.GetID());
                        if (!m_nodesBeforeReflowDic.ContainsKey(copiedtpara.GetID()))
                        {
                            m_nodesBeforeReflowDic.Add(copiedtpara.GetID(), copiedtpara);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores one paragraph or bullet item toward its snapshot and returns whether any word's
        /// bounds had changed. Words are matched by ID between the current tree and the snapshot,
        /// and a word present on only one side is skipped.
        /// </summary>
        private bool RecoverNodesAfterReflow(
            Node anode,
            out List<Node> removeNodes,
            out List<Node> updateNodes)
        {
            removeNodes = new List<Node>();
            updateNodes = new List<Node>();

            bool bIsLayoutChanged = false;

            Dictionary<Guid, Node> nodesAfter = new Dictionary<Guid, Node>();
            Dictionary<Guid, Node> nodesBefore = new Dictionary<Guid, Node>();

            // Keyed by the ID of the line a word sat in before the reflow; holds the words that
            // must move back into that line.
            Dictionary<Guid, List<Node>> modifiedLineList = new Dictionary<Guid, List<Node>>();
            // Lines whose words moved but kept the same line; these only need their geometry
            // recomputed.
            List<Node> updatedLineList = new List<Node>();

            List<TextLine> lines = ((Paragraph)anode).GetLines();
            nodesAfter = GetWordsDicInLayout(anode);

            Node beforeReflowLayout = null;
            m_nodesBeforeReflowDic.TryGetValue(anode.GetID(), out beforeReflowLayout);

            if (beforeReflowLayout != null)
            {
                nodesBefore = GetWordsDicInLayout(beforeReflowLayout);

                // find out which node is changed
                foreach (KeyValuePair<System.Guid, Node> pair in nodesAfter)
                {
                    Node nAfter = pair.Value;
                    Node nBefore = null;
                    nodesBefore.TryGetValue(pair.Key, out nBefore);
                    if (nBefore != null)
                    {
                        RectF recAfter = new RectF(nAfter.GetBoundingRegion());
                        RectF recBefore = new RectF(nBefore.GetBoundingRegion());

                        if (!recAfter.Equals(recBefore))
                        {
                            // store the offset
                            if (!bIsLayoutChanged)
                            {
                                bIsLayoutChanged = true;
                            }

                            // The correction is the before center minus the after center. For
                            // example, a word whose center was at (120, 40) and is now at (60, 90)
                            // has its stroke children offset by (60, -50). Only StrokeNode
                            // children are offset, and the word's geometry is refreshed
                            // afterwards.
                            double offsetX = recBefore.getCenterX() - recAfter.getCenterX();
                            double offsetY = recBefore.getCenterY() - recAfter.getCenterY();

                            // chane the aftere reflow strokenode position to before reflow position
                            List<Node> nAfterChildrenlist = nAfter.GetChildren();
                            foreach (Node item in nAfterChildrenlist)
                            {
                                if (item is StrokeNode)
                                {
                                    item.Offset(offsetX, offsetY);
                                    updateNodes.Add(item);
                                }
                            }
                            nAfter.updateGeometry();

                            Node nAfterParent = nAfter.GetParent();
                            Node nBeforeParent = nBefore.GetParent();
                            // If either side has no parent, the word's strokes are still offset
                            // and reported, but the word is neither moved to another line nor
                            // reported itself.
                            if (nAfterParent != null && nBeforeParent != null)
                            {
                                Guid afterID = nAfter.GetParent().GetID();
                                Guid beforeID = nBefore.GetParent().GetID();

                                // need to change the parent
                                if (!afterID.Equals(beforeID))
                                {
                                    if (modifiedLineList.ContainsKey(beforeID))
                                    {
                                        List<Node> list = null;
                                        modifiedLineList.TryGetValue(beforeID, out list);
                                        if (list != null)
                                        {
                                            list.Add(nAfter);
                                        }
                                    }
                                    else
                                    {
                                        List<Node> list = new List<Node>();
                                        list.Add(nAfter);
                                        modifiedLineList.Add(beforeID, list);
                                    }
                                }
                                else // no need to change the parent
                                {
                                    updateNodes.Add(nAfter);

                                    if (!updatedLineList.Contains(nAfterParent))
                                    {
                                        updatedLineList.Add(nAfterParent);
                                    }
                                }
                            }
                        }
                    }
                }

                // recover the layout
                if (bIsLayoutChanged)
                {
                    // remove the lines without children or new lines
                    while (lines.Count != 0)
                    {
                        // Each pass handles lines[0] and then removes it from lines, so the loop
                        // works through the list as a queue and ends once every line has been
                        // visited.
                        Node aline = lines[0];
                        Guid id = aline.GetID();


                        // A line is dropped only if it has no words and is not a target for
                        // returning words; it is detached from the paragraph and reported for
                        // removal.
                        if (aline.GetChildren().Count == 0 && !modifiedLineList.ContainsKey(id))
                        {
                            anode.RemoveChild(aline);
                            removeNodes.Add(aline);         // remove the blank line

                            lines.Remove((TextLine)aline);
                        }
                        else
                        {
                            if (modifiedLineList.ContainsKey(id))
                            {
                                List<Node> list = null;
                                modifiedLineList.TryGetValue(id, out list);
                                // Words queued under a before-line ID are restored only if a line
                                // with that ID is still among the current lines; otherwise they
                                // stay where the reflow put them.
                                if (list != null)
                                {
                                    foreach (Node i in list)
                                    {
                                        Node p = i.GetParent();
                                        if (p != null)
                                        {
                                            // Words already in this line are left alone. Others
                                            // are detached from their current parent and appended
                                            // here, in the order in which they were found.
                                            if (!p.GetID().Equals(id))
                                            {
                                                p.RemoveChild(i);
                                                aline.AddChild(i);

                                                updateNodes.Add(i);
                                            }
                                        }
                                    }
                                    aline.updateGeometry();
                                    updateNodes.Add(aline);
                                }
                            }
                            else
                            {
                                // A line that kept the same words is refreshed once, and only when
                                // one of its words moved.
                                if (!modifiedLineList.ContainsKey(id) && updatedLineList.Contains(aline) && !updateNodes.Contains(aline))
                                {
                                    aline.updateGeometry();
                                    updateNodes.Add(aline);
                                }
                            }
                            lines.Remove((TextLine)aline);
                        }
                    }

                    // The paragraph's geometry is recomputed last, after all line changes, and the
                    // paragraph is reported as updated.
                    anode.updateGeometry();
                    updateNodes.Add(anode);
                }
            }
            return bIsLayoutChanged;
        }

        /// <summary>
        /// Flattens a node two levels deep, taking its children (lines) and their children (words),
        /// keyed by ID. On a duplicate ID the first word found is kept.
        /// </summary>
        private Dictionary<Guid, Node> GetWordsDicInLayout(Node layout)
        {
            Dictionary<Guid, Node> allWordsNodeDic = new Dictionary<Guid, Node>();

            List<Node> linlist = layout.GetChildren();

            foreach (Node aLine in linlist)
            {
                List<Node> wordList = aLine.GetChildren();
                foreach (Node aWords in wordList)
                {
                    if (!allWordsNodeDic.ContainsKey(aWords.GetID()))
                    {
                        allWordsNodeDic.Add(aWords.GetID(), aWords);
                    }
                }
            }
            return allWordsNodeDic;
        }
    }
}
