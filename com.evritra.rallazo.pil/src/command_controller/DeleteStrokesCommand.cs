/*
 * Deletes a set of stroke nodes from a page and undoes that deletion, re-running handwriting
 * recognition after each. When the DeleteAutoReflow setting is on, Execute first stores ID-keyed
 * deep copies of every paragraph and bullet item on the page. Undo then uses those copies to move
 * reflowed words back to their stored positions and lines before the strokes are re-added. The
 * snapshot lives in an instance field, so Undo relies on the snapshot taken by the most recent
 * Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.results;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.recognition_controller;

namespace com.evritra.rallazo.pil.command_controller
{
    /// <summary>
    /// Undoable command that keeps its own copy of the deleted nodes so that Undo can restore and
    /// re-add the same stroke objects.
    /// </summary>
    class DeleteStrokesCommand : IUndoableCommand
    {
        //delete strokeNodes list
        private List<Node> m_deleteStrokeNodes;
        private TextRecognitionController m_recoController;
        /// <summary>
        /// Snapshot keyed by paragraph or bullet item ID, with copied lines, words and strokes.
        /// Execute fills it and Undo reads it. If auto-reflow was off during Execute, it stays
        /// empty and Undo moves nothing.
        /// </summary>
        private Dictionary<Guid, Node> m_nodesBeforeReflowDic;

        public DeleteStrokesCommand(List<Node> strokenodes, TextRecognitionController recocontroller)
        {
            m_deleteStrokeNodes = new List<Node>(strokenodes); //avoid the caller call Clear to change the deleteStrokeNodes list
            m_recoController = recocontroller;
            m_nodesBeforeReflowDic = new Dictionary<Guid, Node>();
        }

        /// <summary>
        /// Does nothing for an empty list. Otherwise it takes the snapshot, removes the strokes,
        /// then recognizes again.
        /// </summary>
        public override async Task Execute(PageAccess _pageAccess)
        {
            if (m_deleteStrokeNodes.Count > 0)
            {
                // The snapshot must be taken before removal, so that it records the layout before
                // any reflow that the deletion and the new recognition cause.
                if (Settings.GetInstance().DeleteAutoReflow)
                {
                    List<Node> anodelist = _pageAccess.GetNodeList();
                    RecoNodesBeforeReflow(anodelist);
                }
                _pageAccess.RemoveStrokeNodeList(m_deleteStrokeNodes);


                // Recognition runs after removal, so the rebuilt layout reflects the page without
                // the deleted strokes.
                await RunRecognition(_pageAccess);
            }
        }

        /// <summary>
        /// Only entries that are StrokeNode are restored and re-added, and other node types in the
        /// list are skipped. If none qualify, Undo does nothing at all, including the reflow
        /// recovery.
        /// </summary>
        public override async Task Undo(PageAccess _pageAccess)
        {
            List<Node> strokenodes = new List<Node>();
            foreach (Node node in m_deleteStrokeNodes)
            {
                if (node is StrokeNode)
                {
                    ((StrokeNode)node).restore();
                    strokenodes.Add(node);
                }
            }

            if (strokenodes.Count > 0)
            {
                // The recovery works on the layout as it stands before the restored strokes are
                // added back, shifting words that are still on the page.
                if (Settings.GetInstance().DeleteAutoReflow)
                {
                    UndoDeleteAutoReflow(_pageAccess);
                }
                // The same stroke objects that Execute removed are re-added, after restore() has
                // been called on each.
                _pageAccess.AddNodes(strokenodes);
                await RunRecognition(_pageAccess);
            }
        }

        /// <summary>
        /// Does nothing when recognition is disabled, when the page yields a null or empty request,
        /// or when the recognizer returns a null or empty result. The page layout is rebuilt only
        /// from a non-empty result list.
        /// </summary>
        private async Task RunRecognition(PageAccess _pageAccess)
        {
            if (Settings.GetInstance().RecognitionEnalbed)
            {
                List<StrokeNode> recorequestnodes = _pageAccess.GenerateRecognitionRequest();
                if (null != recorequestnodes && recorequestnodes.Count > 0)
                {
                    List<RResult> resultList = await m_recoController.Recognize(recorequestnodes);
                    if (null != resultList && resultList.Count > 0)
                    {
                        _pageAccess.BuildLayout(resultList);
                    }
                }
            }  
        }

        /// <summary>
        /// Rebuilds each paragraph and each bullet item as a new node tree with new lines, words
        /// and StrokeNodes, copying the IDs at every level. Later moves on the live layout
        /// therefore leave these copies untouched. Bullet items are stored under their own IDs, not
        /// under the list's ID.
        /// </summary>
        private void RecoNodesBeforeReflow(List<Node> nodeList)
        {
            // Clearing means a later Execute replaces the snapshot instead of merging into it.
            m_nodesBeforeReflowDic.Clear();
            foreach (Node anode in nodeList)
            {
                if (anode is Paragraph)
                {
                    Paragraph ap = (Paragraph)anode;
                    List<TextLine> childrenlines = new List<TextLine>();
                    foreach (TextLine apline in ap.GetLines())
                    {
                        List<InkWord> childrenwords = new List<InkWord>();
                        foreach (InkWord apword in apline.getWords())
                        {
                            List<StrokeNode> childrenstrokenodes = new List<StrokeNode>();
                            foreach (Stroke s in apword.GetStrokes())
                            {
                                // A fresh StrokeNode wraps each Stroke, so the copy's word bounds
                                // match those of the live word at this moment.
                                childrenstrokenodes.Add(new StrokeNode(s, true));
                            }
                            // The copied word keeps the original's ID, because Undo pairs live
                            // words with copies by ID.
                            InkWord newword = new InkWord(apword, childrenstrokenodes);
                            newword.SetID(apword.GetID());
                            childrenwords.Add(newword);
                        }
                        TextLine newline = new TextLine(childrenwords);
                        newline.SetID(apline.GetID());
                        childrenlines.Add(newline);
                    }
                    Paragraph newparagraph = new Paragraph(childrenlines);
                    newparagraph.SetID(ap.GetID());
                    // If two nodes share an ID, the first one seen is kept.
                    if (!m_nodesBeforeReflowDic.ContainsKey(newparagraph.GetID()))
                    {
                        m_nodesBeforeReflowDic.Add(newparagraph.GetID(), newparagraph);
                    }
                }else if(anode is BulletedList){
                    BulletedList bl = (BulletedList)anode;
                    foreach(Node childNode in bl.GetChildren()){
                        // The item's level is copied so the stored BulletItem keeps its
                        // indentation level.
                        BulletItem ap = (BulletItem)childNode;
                        int apLevel = ap.getLevel();
                        List<TextLine> childrenlines = new List<TextLine>();
                        foreach (TextLine apline in ap.GetLines())
                        {
                            List<InkWord> childrenwords = new List<InkWord>();
                            foreach (InkWord apword in apline.getWords())
                            {
                                List<StrokeNode> childrenstrokenodes = new List<StrokeNode>();
                                foreach (Stroke s in apword.GetStrokes())
                                {
                                    childrenstrokenodes.Add(new StrokeNode(s, true));
                                }
                                InkWord newword = new InkWord(apword, childrenstrokenodes);
                                newword.SetID(apword.GetID());
                                childrenwords.Add(newword);
                            }
                            TextLine newline = new TextLine(childrenwords);
                            newline.SetID(apline.GetID());
                            childrenlines.Add(newline);
                        }
                        BulletItem newparagraph = new BulletItem(childrenlines, apLevel);
                        newparagraph.SetID(ap.GetID());
                        if (!m_nodesBeforeReflowDic.ContainsKey(newparagraph.GetID()))
                        {
                            m_nodesBeforeReflowDic.Add(newparagraph.GetID(), newparagraph);
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Walks the current page, recovers each paragraph and each item of a bulleted list against
        /// the snapshot, and sends all changed nodes to the page in one UpdateNodes call. Nodes
        /// with no snapshot entry are left as they are.
        /// </summary>
        private void UndoDeleteAutoReflow(PageAccess _pageAccess)
        {
            List<Node> anode;
            List<Node> updatenodes = new List<Node>();
            List<Node> pagenodes = new List<Node>();
            pagenodes = _pageAccess.GetNodeList();
            foreach (Node node in pagenodes)
            {
                if (node is Paragraph)
                {
                    anode = null;
                    bool recover = RecoverNodesAfterReflow(node, out anode);
                    if (recover)
                    {
                        updatenodes.AddRange(anode);
                    }
                }else if(node is BulletedList){
                    // A bulleted list is re-measured and reported once if any of its items
                    // changed, because moved words alter its extent.
                    bool nodeChanged = false;
                    List<Node> bulletitems = node.GetChildren();
                    for(int i = 0; i < bulletitems.Count; i ++){
                        anode = null;
                        bool recover = RecoverNodesAfterReflow(bulletitems[i], out anode);
                        if (recover)
                        {
                            updatenodes.AddRange(anode);
                            nodeChanged = true;
                        }
                    }
                    if(nodeChanged){
                        node.updateGeometry();
                        updatenodes.Add(node);
                    }
                }
            }
            if (updatenodes.Count > 0)
            {
                _pageAccess.UpdateNodes(updatenodes);
            }
        }


        /// <summary>
        /// Returns true and fills updateNodes when any word of anode differs in bounds from its
        /// snapshot copy with the same ID. Each such word's strokes are shifted by the difference
        /// between the two centers, and the word is moved to the line it had in the snapshot. The
        /// target is an existing line of anode with that ID, or a new TextLine created with that
        /// ID. Words with no copy in the snapshot are not touched.
        /// </summary>
        private bool RecoverNodesAfterReflow(Node anode, out List<Node> updateNodes)
        {
            updateNodes = new List<Node>();
            bool bParaChanged = false;
            Dictionary<Guid, Node> mpwordsbeforereflow = new Dictionary<Guid, Node>();
            Dictionary<Guid, Node> mpwordsafterreflow = new Dictionary<Guid, Node>();
            // Despite its name, this map holds anode's current lines. It is used to find an
            // existing line whose ID matches the word's line in the snapshot.
            Dictionary<Guid, Node> mclinesbeforereflow = new Dictionary<Guid, Node>();
            Dictionary<Guid, TextLine> mclinesafterreflow = new Dictionary<Guid, TextLine>();
            List<Guid> lpara = new List<Guid>();

            mpwordsafterreflow = GetWordsDicInLayout(anode);
            foreach (Node line in anode.GetChildren())
            {
                mclinesbeforereflow.Add(line.GetID(), line);
            }

            Node anodePara = null;
            // No snapshot entry means the method returns false with an empty list.
            m_nodesBeforeReflowDic.TryGetValue(anode.GetID(), out anodePara);
            if (null != anodePara)
            {
                mpwordsbeforereflow = GetWordsDicInLayout(anodePara);


                foreach (KeyValuePair<Guid, Node> kvp in mpwordsafterreflow)
                {
                    Node word = kvp.Value;
                    Node wordB = null;
                    mpwordsbeforereflow.TryGetValue(kvp.Key, out wordB);
                    if (null != wordB)
                    {
                        RectF rect1 = new RectF((RectF)word.GetBoundingRegion());
                        RectF rect2 = new RectF((RectF)wordB.GetBoundingRegion());
                        // Only words whose bounds changed are handled. A word at the same
                        // rectangle in the same line needs no update.
                        if (!rect1.Equals(rect2))
                        {
                            if (!bParaChanged)
                            {
                                bParaChanged = true;
                            }

                            // The offset is the snapshot center minus the current center. For
                            // example, a stored center of (120, 40) and a current center of (80,
                            // 70) give an offset of (40, -30), which moves the strokes back.
                            double xOffset = rect2.getCenterX() - rect1.getCenterX();
                            double yOffset = rect2.getCenterY() - rect1.getCenterY();
                            List<Node> strokes = word.GetChildren();
                            foreach (Node stroke in strokes)
                            {
                                if (stroke is StrokeNode)
                                {
                                    // Only StrokeNode children are offset. The word's bounds are
                                    // then recomputed from them on the next line.
                                    stroke.Offset(xOffset, yOffset);
                                    updateNodes.Add(stroke);
                                }
                            }

                            word.updateGeometry();
                            Node lineA = word.GetParent();
                            Node lineB = wordB.GetParent();

                            if (null != lineA && null != lineB)
                            {
                                Guid lineAID = word.GetParent().GetID();
                                Guid lineBID = wordB.GetParent().GetID();

                                // The word's current line is recorded so its order and geometry
                                // are redone after the word moves away or is shifted.
                                if (!lpara.Contains(lineAID))
                                {
                                    lpara.Add(lineAID);
                                }


                                // The word's snapshot line differs from its current line, so the
                                // word must change lines.
                                if (!lineAID.Equals(lineBID))
                                {
                                    Node lineab = null;

                                    // This looks up the snapshot line's ID among anode's current
                                    // lines. If a match exists, the word is appended there and
                                    // that line is also marked for re-sorting.
                                    mclinesbeforereflow.TryGetValue(lineBID, out lineab);
                                    if (null != lineab)
                                    {
                                        lineA.RemoveChild(word);
                                        lineab.AddChild(word, -1);
                                        updateNodes.Add(word);
                                        if (!lpara.Contains(lineBID))
                                        {
                                            lpara.Add(lineBID);
                                        }
                                    }
                                    else
                                    {
                                        // No current line has that ID, so the word is placed in a
                                        // new line that carries the snapshot line's ID. Later
                                        // words from the same stored line reuse it through
                                        // mclinesafterreflow.
                                        lineA.RemoveChild(word);
                                        if (mclinesafterreflow.ContainsKey(lineBID))
                                        {
                                            TextLine newline = null;
                                            mclinesafterreflow.TryGetValue(lineBID, out newline);
                                            newline.AddChild((InkNode)word);
                                            updateNodes.Add(word);

                                        }
                                        else
                                        {
                                            TextLine newline = new TextLine();
                                            newline.AddChild((InkNode)word);
                                            newline.SetID(lineBID);
                                            mclinesafterreflow.Add(lineBID, newline);
                                            updateNodes.Add(word);
                                        }
                                    }

                                }
                                else
                                {
                                    // The word stays in the same line, so only the shifted word
                                    // itself is reported.
                                    updateNodes.Add(word);
                                }
                            }
                        }
                    }
                }
                // Lines are sorted and re-measured only after every word has moved, so each line
                // is sorted once with its final set of words.
                if (bParaChanged)
                {
                    foreach (Node line in anode.GetChildren())
                    {
                        Guid lineID = line.GetID();
                        if (lpara.Contains(lineID))
                        {
                            line.Sort();
                            line.updateGeometry();
                            updateNodes.Add(line);
                        }

                    }

                    // Newly created lines are sorted, then appended to anode. anode is sorted
                    // afterwards, so their final order comes from Sort rather than from the order
                    // in which they were appended.
                    foreach (TextLine line in mclinesafterreflow.Values.ToList())
                    {
                        line.Sort();
                        line.updateGeometry();
                        anode.AddChild(line, -1);
                    }
                    anode.Sort();
                    anode.updateGeometry();
                    updateNodes.Add(anode);
                }
            }
            return bParaChanged;
        }

        /// <summary>
        /// Flattens a paragraph-like node into a map from word ID to word, through its lines. On
        /// duplicate IDs the first word found wins, matching how the snapshot was keyed.
        /// </summary>
        private Dictionary<Guid, Node> GetWordsDicInLayout(Node layout)
        {
            Dictionary<Guid, Node> mpwords = new Dictionary<Guid, Node>();
            List<Node> lines = layout.GetChildren();
            foreach (Node line in lines)
            {
                List<Node> words = line.GetChildren();
                foreach (Node word in words)
                {
                    if (!mpwords.ContainsKey(word.GetID()))
                    {
                        mpwords.Add(word.GetID(), word);
                    }
                }
            }
            return mpwords;
        }
    }
}
