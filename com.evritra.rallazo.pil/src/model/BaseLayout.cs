/*
 * Keeps one page of handwriting as a list of root nodes: loose strokes and layouts (paragraphs and
 * bulleted lists) that hold lines, then words, then strokes. Alongside it keeps a selection set, a
 * copy buffer and an insert paragraph. Region queries walk this tree by bounding-box intersection.
 * The editing operations (stroke and word deletion, space insertion, paragraph splitting, and
 * reflow after a new stroke) all work the same way: they move strokes with Offset, call
 * updateGeometry from the inside out, and push the layouts below down. Each collects the nodes it
 * touched into lists and hands them to the registered MsgToViewThread in one batch at the end.
 * Most methods call that observer without a null check, so RegisterObserver has to run before any
 * page change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using com.evritra.rallazo.pil;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.results;
using Windows.Foundation;

namespace com.evritra.rallazo.pil.model
{
    /// <summary>
    /// Only root nodes are stored here. Lines, words and strokes inside layouts are reached through
    /// GetChildren and GetParent, so every tree edit must keep those links consistent as well as
    /// this class's lists.
    /// </summary>
    public class BaseLayout : IPageAccess
    {
        /// <summary>
        /// Built in the constructor with a reference to this page. BuildLayout uses it to turn
        /// recognition results into layouts, and CopyNode uses it to regroup copied words into
        /// paragraphs and bulleted lists.
        /// </summary>
        protected BaseLayoutAnalysis m_baseLayoutAnalysis;
        /// <summary>
        /// Root nodes of the page. LoadNode, AddNode and AddNodes check Contains before adding, so
        /// a node appears at most once. Whenever Sort runs on this list, non-layout nodes stay at
        /// the front and NodeLayouts move to the end in baseline order.
        /// </summary>
        protected List<Node> m_NodeList;

        // This contains the set of nodes which the user has selected for editing
        // Note: This set is of ROOT NODES ONLY!
        protected HashSet<Node> m_selectedNodeSet;
        // Save nodes which have been moved
        private List<Node> m_movedNodeList = new List<Node>();

        // This list contains a deep copy of the node list for paste buffer
        protected List<Node> m_copiedNodeList;

        protected List<Node> m_eraserNodeList;

        /// <summary>
        /// Starts as an empty Paragraph. It is only handed out and replaced through
        /// GetInsertParagraph and SetInsertParagraph.
        /// </summary>
        Paragraph m_insertParagraph;

        // Source of messages to view thread.
        protected MsgToViewThread m_PageUpdateObserver;

        /// <summary>
        /// Every collection is created here, so the getters never see a null list.
        /// m_PageUpdateObserver stays null until RegisterObserver is called.
        /// </summary>
        public BaseLayout()
        {
            m_NodeList = new List<Node>();
            m_copiedNodeList = new List<Node>();
            m_eraserNodeList = new List<Node>();
            m_selectedNodeSet = new HashSet<Node>();

            m_insertParagraph = new Paragraph();
            // Created last, so the page it receives already has all its lists in place.
            m_baseLayoutAnalysis = new BaseLayoutAnalysis(this);
        }
        // The mode whether page is scrolling or moving.
        private bool m_isMoving;

        // How much the cursor moved by compared to last position.
        private Point m_lastOffset = new Point(0.0, 0.0);
        // Last position of cursor.
        private Point m_lastMoveLocation;

        // Return the offset value that moving from when start to moving.
        public Point lastOffset
        {
            // Stored for callers as is; nothing in this class reads or updates it.
            get { return m_lastOffset; }
            set { m_lastOffset = value; }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so changes a caller makes to it are kept
        /// here.
        /// </summary>
        public List<Node> movedNodeList
        {
            get { return m_movedNodeList; }
        }

        /// <summary>
        /// A plain flag stored for callers; this class never consults it.
        /// </summary>
        public bool isMoving
        {
            get { return m_isMoving; }
            set { m_isMoving = value; }
        }

        // Return the stroke that moving from when start to moving.
        public Point lastMoveLocation
        {
            // Stored for callers together with lastOffset; no method here changes it.
            get { return m_lastMoveLocation; }
            set { m_lastMoveLocation = value; }
        }

        // LoadNode is used to load a node into memory without invoking any real-time classification.
        // Called during load file.
        public void LoadNode(Node newNode)
        {
            // Appends without sorting and without telling the observer, so a layout loaded this
            // way keeps its load position until some later call runs Sort.
            if (!m_NodeList.Contains(newNode))
            {
                m_NodeList.Add(newNode);
            }
        }

        // AddNode is used to load a node into memory while invoking real-time classification.
        // Called when we make new strokes.
        public void AddNode(Node newNode)
        {
            // Duplicates are skipped for the list, but the observer is still told to add the
            // graphic further down.
            if (!m_NodeList.Contains(newNode))
            {
                m_NodeList.Add(newNode);
                if (newNode is NodeLayout)
                {
                    // Only a new layout forces a re-sort. A stroke is appended at the end, among
                    // the layouts, and stays there until the next Sort.
                    Sort(m_NodeList);
                }
            }

            // Runs even when the node was already present, and it needs a registered observer.
            m_PageUpdateObserver.AddGraphic(newNode);
            //add for reflow
            bool reflow = Settings.GetInstance().InsertAutoReflow;
            if (reflow && newNode is StrokeNode)
            {
                AddNodeReflow(newNode);
            }
        }

        /// <summary>
        /// Sort can run once for each layout in the input. NodeAdded then receives the whole input
        /// list, including nodes that were already on the page.
        /// </summary>
        public void AddNodes(List<Node> newNodes)
        {
            foreach (Node pNode in newNodes)
            {
                if (!m_NodeList.Contains(pNode))
                {
                    m_NodeList.Add(pNode);

                    if (pNode is NodeLayout)
                    {
                        Sort(m_NodeList);
                    }
                }
            }
            m_PageUpdateObserver.NodeAdded(newNodes);
        }

        // For deleting a whole layout
        public void RemoveRootNode(Node newNode)
        {
            // For a layout, the removal notice lists the nodes getNodesInLayout returns with the
            // flags (true, false). For any other node, it lists just that node.
            List<Node> nodelist = new List<Node>();
            if (newNode is NodeLayout)
            {
                nodelist.AddRange(getNodesInLayout(newNode, true, false));
            }
            else
            {
                nodelist.Add(newNode);
            }

            // Every NodeRemoved call in this class is gated the same way, on the
            // DoesNotHaveLeadingQuote setting.
            if (nodelist.Count > 0 && Settings.GetInstance().DoesNotHaveLeadingQuote)
            {
                m_PageUpdateObserver.NodeRemoved(nodelist);
            }

            // The node is dropped from the selection and OnDelete runs only if it really was a
            // root. Removing a nested node here changes nothing in the tree, though the notice
            // above may already have gone out.
            if (m_NodeList.Remove(newNode))
            {
                m_selectedNodeSet.Remove(newNode);
                newNode.OnDelete();
            }
        }

        /// <summary>
        /// Scans loose root strokes only; strokes inside words are not considered. It picks the
        /// stroke whose getAge is smallest. For example, with ages 5, 2 and 9 it removes the stroke
        /// aged 2; on a tie the first one found stays chosen.
        /// </summary>
        public void RemoveLastStrokeNode()
        {
            StrokeNode lastStrokeNode = null;
            // Starting at long.MaxValue means any real age replaces it. A page with no loose
            // strokes leaves lastStrokeNode null, and nothing is removed.
            long nullAge = long.MaxValue;
            foreach (Node node in this.m_NodeList)
            {
                StrokeNode s_node = node as StrokeNode;
                if (s_node != null)
                {
                    var nAge = s_node.GetStroke().getAge();
                    if (nAge < nullAge)
                    {
                        lastStrokeNode = s_node;
                        nullAge = nAge;
                    }
                }
            }
            if (lastStrokeNode != null)
                this.RemoveNode(lastStrokeNode);
        }

        // Subscribe for updates to page content
        public void RegisterObserver(MsgToViewThread l)
        {
            // Holds a single observer; calling this again replaces the previous one.
            m_PageUpdateObserver = l;
        }

        public PageUpdateObserver GetObserver()
        {
            // Returns the MsgToViewThread stored by RegisterObserver, typed as PageUpdateObserver;
            // it is null before registration.
            return m_PageUpdateObserver;
        }

        // This function will retrieve unrecognized strokes on the page.   
        public List<StrokeNode> GetUnrecognizedStrokeList()
        {
            // Unrecognized means a loose StrokeNode at the root. Strokes that already belong to a
            // word or other layout are not returned.
            List<StrokeNode> strokeList = new List<StrokeNode>();
            if (m_NodeList != null)
            {
                foreach (Node node in m_NodeList)
                {
                    if (node is StrokeNode)
                    {
                        strokeList.Add((StrokeNode)node);
                    }
                }
            }
            return strokeList;
        }

        // This function will retrieve the list of recognized strokes. (shape, text...)
        public List<Stroke> GetAllStrokesList()
        {
            // Asks each root for its strokes, so strokes inside layouts come back through whatever
            // each node's GetStrokes gathers.
            List<Stroke> allStrokes = new List<Stroke>();
            if (m_NodeList != null)
            {
                foreach (Node node in m_NodeList)
                {
                    allStrokes.AddRange(node.GetStrokes());
                }
            }
            return allStrokes;
        }

        // This function will retrieve the list of nodes on this page ROOT ONLY!
        public List<Node> GetNodeList()
        {
            // A new list, so callers may add to it or remove from it while the page itself
            // changes. The nodes in it are the page's own objects.
            return new List<Node>(m_NodeList);
        }

        // This function will retrieve the list of selected nodes ROOT ONLY!
        public List<Node> GetSelectedNodes()
        {
            // Copies the set into a list; a HashSet gives no particular order, so callers must not
            // rely on the order of selection.
            return m_selectedNodeSet.ToList<Node>();
        }

        // This function selects a single node.
        public void SelectNode(Node n)
        {
            // Only a node that is not yet selected gets Select and a notice. The one-element list
            // always passes the Count check.
            if (m_selectedNodeSet != null)
            {
                if (!m_selectedNodeSet.Contains(n))
                {
                    m_selectedNodeSet.Add(n);
                    n.Select();
                    List<Node> updateselectedNodeSet = new List<Node>();
                    updateselectedNodeSet.Add(n);
                    if (updateselectedNodeSet.Count > 0)
                    {
                        m_PageUpdateObserver.NodeUpdated(updateselectedNodeSet);
                    }
                }
            }
        }

        // This function selects multiple nodes.
        public void SelectNodes(List<Node> nodes)
        {
            // Select runs on every input node, even ones already in the set. The notice that
            // follows covers every selected StrokeNode, old and new. Selected nodes of other types
            // are not reported here.
            if (nodes != null)
            {
                foreach (Node node in nodes)
                {
                    m_selectedNodeSet.Add(node);
                    node.Select();

                }
            }
            // Rebuilt from the whole selection set, not just from the nodes passed in.
            List<Node> updateselectedNodeSet = new List<Node>();
            foreach (Node node in m_selectedNodeSet)
            {
                if (node is StrokeNode)
                {
                    StrokeNode tempNode = (StrokeNode)node;
                    updateselectedNodeSet.Add(tempNode);
                }
            }

            if (updateselectedNodeSet.Count > 0)
            {
                m_PageUpdateObserver.NodeUpdated(updateselectedNodeSet);
            }
        }

        // This function deselect a single node.
        public void DeselectNode(Node n)
        {
            // if node is in list, remove it.
            if (m_selectedNodeSet.Remove(n))
            {
                n.Deselect();
                List<Node> updateselectedNodeSet = new List<Node>();
                updateselectedNodeSet.Add(n);
                if (updateselectedNodeSet.Count > 0)
                {
                    m_PageUpdateObserver.NodeUpdated(updateselectedNodeSet);
                }
            }
        }

        // This function deselect all nodes.
        public async void DeselectAllNodes()
        {
            // The method has no await, so it runs to completion on the calling thread. Clear
            // relies on this, because it deletes the nodes right after the call.
            List<Node> UpdateNodes = new List<Node>();
            foreach (Node node in m_selectedNodeSet)
            {
                node.Deselect();
                UpdateNodes.Add(node);
            }
            // The set is cleared only after the loop; changing a HashSet while enumerating it
            // would throw.
            m_selectedNodeSet.Clear();

            // An empty selection sends no notice. This is what lets Clear work on a page that has
            // nothing selected even before an observer is registered.
            if (UpdateNodes.Count > 0)
            {
                m_PageUpdateObserver.NodeUpdated(UpdateNodes);
            }
        }

        // This function copies the specified node into the copy buffer
        public void CopyNode(Node n)
        {
            // First adds a deep copy of an InkWord, StrokeNode or Paragraph to the buffer; other
            // node types are not copied. After that, every word in the whole buffer, including
            // words from earlier CopyNode calls, is pulled out and laid out again, so repeated
            // copies merge into shared paragraphs.
            if (n is InkWord)
            {
                List<StrokeNode> strokeNodeList = new List<StrokeNode>();

                foreach (Stroke stk in ((InkWord)n).GetStrokes())
                {
                    // Each Stroke is copied, as in the StrokeNode branch below, so moving the
                    // pasted word does not move the original.
                    strokeNodeList.Add(new StrokeNode(new Stroke(stk), true));
                }
                // The new word is built from the original word and the new stroke nodes, so it
                // does not share stroke nodes with the page.
                m_copiedNodeList.Add(new InkWord((InkWord)n, strokeNodeList));
            }
            else if (n is StrokeNode)
            {
                // The Stroke is copied before it is wrapped, so offsets applied to the pasted node
                // do not reach the page's stroke.
                Stroke tempStroke = new Stroke(((StrokeNode)n).GetStroke());
                m_copiedNodeList.Add(new StrokeNode(tempStroke, true));
            }
            else if (n is Paragraph)
            {
                // Rebuilds the paragraph level by level (lines, words, stroke nodes) with new
                // objects at each level, keeping the same nesting.
                Paragraph tempPara = (Paragraph)n;
                List<TextLine> tempTextLines = new List<TextLine>();
                foreach (TextLine line in tempPara.GetLines())
                {
                    List<InkWord> tempInkWords = new List<InkWord>();
                    foreach (InkWord word in line.getWords())
                    {
                        List<StrokeNode> tempStrokeList = new List<StrokeNode>();
                        foreach (Stroke stk in word.GetStrokes())
                        {
                            // The Stroke is copied, as in the branches above.
                            tempStrokeList.Add(new StrokeNode(new Stroke(stk), true));
                        }
                        tempInkWords.Add(new InkWord(word, tempStrokeList));
                    }
                    tempTextLines.Add(new TextLine(tempInkWords));
                }
                m_copiedNodeList.Add(new Paragraph(tempTextLines));
            }

            // Gerneral Solution for paragraph and para_with_bullet
            // we will wrap InkWord and just clone the structure of graphical layout for paragraph ,not 'copy ' here actually.
            // macke new paragraph or paragraph with bullet structure
            List<InkWord> wordsToReLayout = new List<InkWord>();
            // Walks backwards so that RemoveAt does not shift entries not yet visited. Words
            // therefore reach makeParagraphs in reverse buffer order. Loose StrokeNode copies stay
            // in the buffer untouched.
            for (int index = m_copiedNodeList.Count - 1; index >= 0; index--)
            {
                if (m_copiedNodeList[index] is InkWord)
                {
                    wordsToReLayout.Add((InkWord)m_copiedNodeList[index]);
                    m_copiedNodeList.RemoveAt(index);
                }
                else if (m_copiedNodeList[index] is NodeLayout) // can be paragraph or para_with_bullet
                {
                    // This also takes apart a Paragraph copied just above; its words are grouped
                    // again below together with every other copied word.
                    wordsToReLayout.AddRange(((NodeLayout)m_copiedNodeList[index]).GetWords());
                    m_copiedNodeList.RemoveAt(index);
                }
            }
            // The new paragraphs are passed to makeLists, and both results are appended to the
            // buffer. Whether the same words then appear under both is decided by
            // BaseLayoutAnalysis.
            List<Paragraph> paragraphsCopy = m_baseLayoutAnalysis.makeParagraphs(wordsToReLayout);
            List<BulletedList> bulletedListsCopy = m_baseLayoutAnalysis.makeLists(paragraphsCopy);
            m_copiedNodeList.AddRange(paragraphsCopy);
            m_copiedNodeList.AddRange(bulletedListsCopy);
        }

        // This function empties the contents of the copied node buffer
        public void DecopyAllNodes()
        {
            if (m_copiedNodeList != null)
            {
                // Empties the buffer in place; references callers got from GetCopiedNodes keep
                // their own list.
                m_copiedNodeList.Clear();
            }
        }

        // This function retrieves the copied nodes
        public List<Node> GetCopiedNodes()
        {
            // A new list over the same node objects, so pasting code that changes those nodes also
            // changes what the buffer holds.
            return new List<Node>(m_copiedNodeList);
        }

        // This function retrieves the current insert paragraph
        public Paragraph GetInsertParagraph()
        {
            // Returns the stored paragraph itself, so callers share it with this page.
            return m_insertParagraph;
        }

        // This function sets the insert paragraph
        public void SetInsertParagraph(Paragraph p)
        {
            // Replaces the stored paragraph; null is accepted and later returned as null.
            m_insertParagraph = p;
        }

        // This function clears the page of all its contents
        public async void Clear()
        {
            // Deselects first, so the observer hears about the deselection before PageCleared, and
            // OnDelete runs on roots that are no longer selected.
            DeselectAllNodes();
            foreach (Node node in m_NodeList)
            {
                // Only roots get OnDelete; nested nodes are reached only if a root's OnDelete
                // passes the call down.
                node.OnDelete();
            }
            m_NodeList.Clear();
            // This is the only observer call here with a null check, so clearing an unselected
            // page works before registration.
            if (m_PageUpdateObserver != null)
                m_PageUpdateObserver.PageCleared();
        }

        // This function removes a specific stroke
        public void RemoveStrokeNode(StrokeNode s)
        {
            List<Node> nodelist = new List<Node>();
            // Wraps the single stroke so it goes through the same parent-aware path as a batch
            // delete.
            nodelist.Add(s);
            RemoveStrokeNodeList(nodelist);
        }

        /// <summary>
        /// Drops loose root strokes directly, walking backwards so that RemoveAt keeps the
        /// unvisited indices valid. The observer is not told and OnDelete does not run, unlike
        /// RemoveRootNode.
        /// </summary>
        public void RemoveUnrecognizedStrokeNode()
        {
            if (m_NodeList != null)
            {
                for (int i = m_NodeList.Count - 1; i >= 0; --i)
                {
                    // Remove the unrecognized strokes.
                    if (m_NodeList.ElementAt<Node>(i) is StrokeNode)
                    {
                        m_NodeList.RemoveAt(i);
                    }
                }
            }
        }

        // This function removes a list of strokes
        public void RemoveStrokeNodeList(List<Node> strokeNodes)
        {
            // Deletes strokes in three steps. First, each stroke is grouped with its siblings when
            // all of them are being deleted. Second, the results are sorted into loose strokes and
            // whole words, keyed by paragraph. Third, strokeNodeDelete and inkWordDelete do the
            // removal and reflow, and one removal notice and one update notice go out at the end.
            // The input is expected to hold StrokeNodes.
            List<Node> removeNodeList = new List<Node>();              //save the list that need to be removed finally.
            List<Node> updateNodeList = new List<Node>();              //save the list that need to be updated finally.

            // Remove the stroke from its parent if it has parent
            List<Node> strokeDeleteList = new List<Node>();          // save the strokes which has no parent, need to be deleted directly
            // The key is the paragraph that holds the words to delete. Grouping by paragraph lets
            // inkWordDelete reflow each paragraph once for all of its deleted words.
            Dictionary<Node, List<InkWord>> inkWordDeleteDic = new Dictionary<Node, List<InkWord>>(); // save the inkword need to be deleted, key is the deleted inkword,value is beyond inkword containing this word.
            List<Node> delInkNodeList = new List<Node>();              //save the readyToDelete InkNodes
            if (strokeNodes.Count > 0)
            {
                List<Node> tempList = new List<Node>(strokeNodes);
                // Each pass takes the first remaining stroke and removes it from tempList, either
                // alone or together with all of its siblings.
                while (tempList.Count != 0)
                {
                    Node strokeNode = tempList[0];
                    if (strokeNode is StrokeNode)
                    {
                        // Example: a word with strokes A, B and C. If A, B and C are all in the
                        // input, the word itself is queued once. If only A is, A is queued on its
                        // own and the word keeps B and C.
                        Node delNodeTemp = strokeNode.GetParent();
                        if (delNodeTemp != null)
                        {
                            // get its parent's all children,eg:the parent of the stroke is Character, get all strokes contained in this character
                            List<Node> subDeleteStrokeNodes = delNodeTemp.GetChildren();
                            bool containAllStroke = true;
                            // check whether subDeleteStrokes contained in strokeNodes
                            foreach (Node node in subDeleteStrokeNodes)
                            {
                                // The check is against tempList, the strokes still waiting, so
                                // siblings that an earlier pass has already taken out count as
                                // absent.
                                if (!(tempList.Contains(node)))
                                {
                                    containAllStroke = false;
                                    break;
                                }
                            }
                            // if the whole strokenodes are contained in strokeNodes
                            if (containAllStroke)
                            {
                                // remove all subDeleteStrokes
                                foreach (Node node in subDeleteStrokeNodes)
                                {
                                    tempList.Remove(node);
                                }
                                // add the character to delInkNodeList handled later
                                delInkNodeList.Add(delNodeTemp);
                            }
                            else // else just delete the node
                            {
                                // Only part of the parent is being deleted, so just this stroke is
                                // queued.
                                delInkNodeList.Add(strokeNode);
                                tempList.Remove(strokeNode);
                            }
                        }
                        else
                        {
                            // A loose root stroke has no parent to merge into and is queued as it
                            // is.
                            delInkNodeList.Add(strokeNode);
                            tempList.Remove(strokeNode);
                        }
                    }
                }
            }
            // do real deletion about inkword.
            foreach (Node n in delInkNodeList)
            {
                // A queued InkWord is recorded only if its parent is a TextLine inside a
                // Paragraph. A queued parent that is neither an InkWord nor a StrokeNode gets no
                // further handling in this loop.
                if (n is InkWord)
                {
                    Node parentLine = n.GetParent();
                    if (parentLine != null)
                    {
                        if (parentLine is TextLine)
                        {
                            Node parentpara = parentLine.GetParent();
                            if (parentpara != null)
                            {
                                if (parentpara is Paragraph)
                                {
                                    // The same paragraph collects every word deleted from it, and
                                    // a word added twice is kept once.
                                    if (inkWordDeleteDic.ContainsKey((NodeLayout)parentpara))
                                    {
                                        List<InkWord> words = null;
                                        inkWordDeleteDic.TryGetValue((NodeLayout)parentpara, out words);
                                        if (words != null)
                                        {
                                            if (!(words.Contains((InkWord)n)))
                                            {
                                                words.Add((InkWord)n);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        List<InkWord> words = new List<InkWord>();
                                        words.Add((InkWord)n);
                                        inkWordDeleteDic.Add((NodeLayout)parentpara, words);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (n is StrokeNode)
                {
                    // Loose strokes are de-duplicated before deletion.
                    if ((!strokeDeleteList.Contains(n)))
                    {
                        strokeDeleteList.Add(n);
                    }
                }
            }

            // Partial strokes go first. strokeNodeDelete can itself call inkWordDelete for a
            // stroke at the edge of a word, before the whole words queued here are handled.
            if (strokeDeleteList.Count > 0)
            {
                strokeNodeDelete(strokeDeleteList, ref removeNodeList, ref updateNodeList);
            }
            if (inkWordDeleteDic.Count > 0)
            {
                inkWordDelete(inkWordDeleteDic, ref removeNodeList, ref updateNodeList);
            }
            // The removal and update notices are each sent once, for everything the helpers
            // gathered through their ref lists.
            if (removeNodeList.Count > 0 && Settings.GetInstance().DoesNotHaveLeadingQuote)
            {
                m_PageUpdateObserver.NodeRemoved(removeNodeList);
            }
            if (updateNodeList.Count > 0)
            {
                m_PageUpdateObserver.NodeUpdated(updateNodeList);
            }
        }

        // This function retrieves all the lines in all the layouts
        public List<TextLine> GetAllLines()
        {
            // Only root layouts contribute lines; loose root strokes add nothing.
            List<TextLine> linesList = new List<TextLine>();
            foreach (Node node in m_NodeList)
            {
                if (node is NodeLayout)
                {
                    List<TextLine> lines = ((NodeLayout)node).GetLines();
                    foreach (TextLine line in lines)
                    {
                        linesList.Add(line);
                    }
                }
            }
            return linesList;
        }

        // This function retrives all the words in all the layout
        public List<InkWord> GetAllWords()
        {
            // Like GetAllLines, but collecting the words of each root layout.
            List<InkWord> wordsList = new List<InkWord>();
            foreach (Node node in m_NodeList)
            {
                if (node is NodeLayout)
                {
                    List<InkWord> words = ((NodeLayout)node).GetWords();
                    foreach (InkWord word in words)
                    {
                        wordsList.Add(word);
                    }
                }
            }
            return wordsList;
        }

        // This function removes a specific node
        public void RemoveNode(Node node)
        {
            // Drops the node if it is a root. RemoveGraphic is sent whether or not it was one, and
            // neither OnDelete nor deselection happens here.
            if (m_NodeList.Count > 0)
            {
                if (m_NodeList.Contains(node))
                {
                    m_NodeList.Remove(node);
                }
            }
            m_PageUpdateObserver.RemoveGraphic(node);
        }

        // This function removes a set of specific nodes
        public void RemoveNodes(List<Node> nodes)
        {
            // Every input node goes into the removal notice, whether or not it was a root.
            List<Node> removeNodeList = new List<Node>();              //save the list that need to be removed finally.
            foreach (Node node in nodes)
            {
                if (m_NodeList.Count > 0)
                {
                    if (m_NodeList.Contains(node))
                    {
                        m_NodeList.Remove(node);
                    }
                }
                removeNodeList.Add(node);
            }
            if (removeNodeList.Count > 0 && Settings.GetInstance().DoesNotHaveLeadingQuote)
            {
                m_PageUpdateObserver.NodeRemoved(removeNodeList);
            }
        }

        // This function retrieves all the children in a rect region refer to Root nodes only.
        public List<Node> GetRootNodesInRectRegion(RectF rect)
        {
            // Tests root boxes only; the cast requires every root's bounding region to be a RectF.
            // The result keeps m_NodeList order.
            List<Node> ret = new List<Node>();

            foreach (Node node in m_NodeList)
            {
                if (RectF.intersects((RectF)node.GetBoundingRegion(), rect))
                {
                    ret.Add(node);
                }
            }

            return ret;
        }

        // This function retrieves all the children in a rect region refer to  all children.
        public List<Node> GetAllNodesInRectRegion(RectF rect)
        {
            // Each root hit is expanded with getChildrenInRect, which adds the root before its
            // descendants. So element 0, when present, is the first root hit; InsertSpace,
            // InsertParagraph and AddNodeReflow rely on that.
            List<Node> ret = new List<Node>();
            foreach (Node node in GetRootNodesInRectRegion(rect))
            {
                ret.AddRange(getChildrenInRect(node, rect));
            }
            return ret;
        }

        //return the most recently wrote node count
        public List<Node> GetMostRecentStrokeNodes(int count)
        {
            // An empty page or a non-positive count gives null, not an empty list, so callers must
            // check for null.
            if (m_NodeList == null)
                return null;
            if (m_NodeList.Count == 0)
                return null;
            if (count <= 0)
                return null;

            // Searches strokes at every depth, newest first. Example: count 3 with timestamps 10,
            // 40, 20 and 30 returns the strokes stamped 40, 30 and 20.
            return GetAllChildrenNodes().Where(n => n is StrokeNode).OrderByDescending(n => n.GetTimeStamp()).Take(count).ToList<Node>();
        }

        // This function retrieves all the strokes node in a rect region.
        public List<Node> GetAllEraserChildrenStrokeNodes(RectF rect)
        {
            // get all the nodes in region
            List<Node> ret = new List<Node>();
            // A root stroke counts if the root test hits it; the strokes of any other root are
            // tested one by one below.
            List<Node> rootNodes = GetRootNodesInRectRegion(rect);
            foreach (Node node in rootNodes)
            {
                // a strokeNode at root level is added directly
                if (node is StrokeNode)
                {
                    ret.Add(node);


                }
                else
                {
                    //for root node which is not strokenode,we need to add each stroke to the ret which are intersect with rect.
                    ret.AddRange(GetAllChildrenStrokeNodesInRectRegion(node, rect));
                }
            }


            return ret;
        }

        // This function does a recusrsive search for all the stroke in the child node and add them to return list.
        public List<Node> GetAllChildrenStrokeNodesInRectRegion(Node root, RectF rect)
        {
            // save all the strokeNode intersect with rect.
            List<Node> ret = new List<Node>();
            // for eg. if it is paragraph ,children of paragraph is textLines, for each textLine, if its instance of strokeNode add it to ret list,else go to rescure.until done.
            foreach (Node node in root.GetChildren())
            {
                // if the bounding of  node intersect with recteRegion and Node is StrokeNode,add this node to the ret.
                if (node is StrokeNode && RectF.intersects((RectF)node.GetBoundingRegion(), rect))
                {
                    ret.Add(node);
                }
                else
                {
                    // Recursion also runs on a stroke that misses the rect, through that stroke's
                    // own children.
                    ret.AddRange(GetAllChildrenStrokeNodesInRectRegion(node, rect));
                }


            }
            return ret;
        }


        // This function retrieves the root nodes in polygon region
        public List<Node> GetRootNodesInPolygonRegion(ArtificialPolygon polygon)
        {
            // The polygon's bounding rect cheaply narrows the roots first, and then each remaining
            // root's box is tested against the polygon itself. A null polygon gives an empty list.
            List<Node> ret = new List<Node>();

            if (polygon != null)
            {

                RectF rect = polygon.getBounds();
                List<Node> nodes = GetRootNodesInRectRegion(rect);
                foreach (Node node in nodes)
                {
                    if (polygon.intersect((RectF)node.GetBoundingRegion()))
                    {
                        ret.Add(node);
                    }
                }
            }
            return ret;
        }

        // This function retrieves all the nodes in polygon region
        public List<Node> GetAllNodesInPolygonRegion(ArtificialPolygon polygon)
        {
            // Same two-stage test as for roots, applied to every node GetAllNodesInRectRegion
            // finds under the polygon's bounds.
            List<Node> ret = new List<Node>();

            if (polygon != null)
            {

                RectF rect = polygon.getBounds();
                List<Node> allNodes = GetAllNodesInRectRegion(rect);
                foreach (Node node in allNodes)
                {
                    if (polygon.intersect((RectF)node.GetBoundingRegion()))
                    {
                        ret.Add(node);
                    }
                }
            }
            return ret;
        }

        // This function retrieves all the words in polygon region
        public List<InkWord> GetWordsInPolygonRegion(ArtificialPolygon polygon)
        {
            List<InkWord> ret = new List<InkWord>();

            if (polygon != null)
            {
                // GetAllNodesInPolygonRegion never returns null, so the null check below never
                // skips anything.
                List<Node> allPolygonNodes = GetAllNodesInPolygonRegion(polygon);
                if (allPolygonNodes != null)
                {
                    foreach (Node node in allPolygonNodes)
                    {
                        if (node is InkWord)
                        {
                            ret.Add((InkWord)node);
                        }
                    }
                }
            }
            return ret;
        }

        // This function retrieves all the shapes in recteRegion
        public List<InkShape> GetShapeNodesInRectRegion(RectF rect)
        {
            // Keeps the InkShape nodes among all nodes under the rect, at any depth.
            List<InkShape> ret = new List<InkShape>();
            List<Node> nodes = GetAllNodesInRectRegion(rect);
            if (nodes != null)
            {
                foreach (Node node in nodes)
                {
                    if (node is InkShape)
                    {
                        ret.Add((InkShape)node);
                    }
                }
            }

            return ret;
        }

        // This function retrieves all the words in recteRegion
        public List<InkWord> GetWordsInRectRegion(RectF rect)
        {
            // Keeps the InkWord nodes among all nodes under the rect, at any depth.
            List<InkWord> ret = new List<InkWord>();
            List<Node> nodes = GetAllNodesInRectRegion(rect);
            if (nodes != null)
            {
                foreach (Node node in nodes)
                {
                    if (node is InkWord)
                    {
                        ret.Add((InkWord)node);
                    }
                }
            }

            return ret;
        }

        // ToString() method override
        public override String ToString()
        {
            // One line per root node, using each node's own ToString; nested nodes appear only if
            // a root prints them.
            StringBuilder builder = new StringBuilder();

            foreach (Node n in m_NodeList)
            {
                builder.Append(n.ToString());
                builder.Append("\n");
            }

            return builder.ToString();
        }

        // Build layout for current page based on the input recognition result.
        public void BuildLayout(List<RResult> recoresult)
        {
            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();
            // The analysis object holds this page, so it builds layouts by calling back into it.
            m_baseLayoutAnalysis.BuildLayout(recoresult);
            stopWatch.Stop();
            long milli = stopWatch.ElapsedMilliseconds;
        }

        /// <summary>
        /// Collects the strokes to send for recognition: every loose stroke, plus the strokes of
        /// nearby unmarked words and of other non-layout roots, sorted oldest first. An empty list
        /// comes back when the page has no loose strokes.
        /// </summary>
        public List<StrokeNode> GenerateRecognitionRequest()
        {
            List<StrokeNode> ret = GetUnrecognizedStrokeList();
            // Returns a fresh empty list in place of ret; both are empty.
            if (ret.Count == 0)
                return new List<StrokeNode>();
            List<Node> lRootNodes;
            RectF r_rect = new RectF();
            foreach (StrokeNode node in ret)
            {
                // r_rect becomes the union of all loose-stroke boxes and is the base for both
                // search areas.
                r_rect.union((RectF)node.GetBoundingRegion());
            }
            //get more context except last double stroke
            RectF r_lastrect = new RectF(r_rect);
            // A wide neighborhood of four default context units, used only to sample nearby
            // layouts for their line height and letter width.
            r_lastrect.inset(-4.0 * PageConstants.CONTEXT_X_DEFAULT, -4.0 * PageConstants.CONTEXT_Y_DEFAULT);

            //get the average y 
            int averagecount = 0;
            double averageY = 0;
            double averageX = 0;
            foreach (Node node in GetRootNodesInRectRegion(r_lastrect))
            {
                NodeLayout layout = node as NodeLayout;
                if (layout != null)
                {
                    averageY += layout.GetAverageLineHeight();
                    averageX += layout.GetAverageLetterWidth();
                    averagecount++;
                }
            }
            if (averagecount > 0)
            {
                averageY = averageY / (double)averagecount;
                averageX = averageX / (double)averagecount;
                // The larger of the two averages is used for both axes. Example: mean line height
                // 30 and mean letter width 12 become 30 and 30.
                averageY = Math.Max(averageY, averageX);
                averageX = averageY;
            }
            else
            {
                // With no layout nearby, the defaults apply, one per axis.
                averageY = PageConstants.CONTEXT_Y_DEFAULT;
                averageX = PageConstants.CONTEXT_X_DEFAULT;
            }
            // Floors keep very small handwriting from shrinking the search box below the minimum.
            if (averageX < PageConstants.CONTEXT_X_MIN)
            {
                averageX = PageConstants.CONTEXT_X_MIN;
            }
            if (averageY < PageConstants.CONTEXT_Y_MIN)
            {
                averageY = PageConstants.CONTEXT_Y_MIN;
            }
            // The final box grows horizontally by 4 units for Latin scripts and 3 for others, and
            // vertically by 1. Example: with a unit of 30 and a Latin language, the inset is −120
            // horizontally and −30 vertically.
            if (PILUtil.IsLatin(Settings.GetInstance().RecoLanguage))
            {
                r_rect.inset(-4.0 * averageX, -1.0 * averageY);
            }
            else
            {
                r_rect.inset(-3.0 * averageX, -1.0 * averageY);
            }
            lRootNodes = GetRootNodesInRectRegion(r_rect);


            //expend non-recoginzed strokenode
            foreach (Node node in lRootNodes)
            {
                if (node is NodeLayout)
                {
                    NodeLayout nodelayout = (NodeLayout)node;
                    foreach (InkWord word in nodelayout.GetWords())
                    {
                        // Words flagged Marked are left out; the others add their stroke nodes
                        // only when their own box touches the grown rect.
                        if (RectF.intersects((RectF)word.GetBoundingRegion(), r_rect) && !word.Marked)
                        {
                            ret.AddRange(word.GetStrokeNodeList());
                        }
                    }
                }
                else if (!(node is StrokeNode))
                {
                    ret.AddRange(node.GetStrokeNodeList());
                }
            }
            // Sorted by timestamp, so the request follows writing order, not the order strokes
            // were gathered in.
            SortStroke(ret);
            return ret;
        }

        public List<Node> GetAllChildrenNodes()
        {
            // Layouts contribute whatever getNodesInLayout returns with both flags true; loose
            // strokes are added as is; other root types are left out.
            List<Node> childrenNodes = new List<Node>();
            foreach (Node node in m_NodeList)
            {
                if (node is NodeLayout)
                {
                    childrenNodes.AddRange(getNodesInLayout(node, true, true));
                }
                else if (node is StrokeNode)
                {
                    childrenNodes.Add(node);
                }
            }

            return childrenNodes;
        }

        // check whether the page is empty
        public bool IsEmpty()
        {
            // Counts roots only, so a page whose layouts are all empty still counts as non-empty.
            if (m_NodeList.Count > 0)
                return false;
            return true;
        }


        // insert space function
        public void InsertSpace(Point location)
        {
            // Opens a gap of InsertSpaceWidth at location inside a text line. First it finds the
            // target line. Then it shifts the words at and to the right of the point; words that
            // would pass the right wall flow into the lines below or into new lines. Finally it
            // separates lines that now overlap and pushes sibling items and root layouts below
            // down by how much the paragraph grew.
            List<Node> addNodeList = new List<Node>();               // save nodes add
            List<Node> updateNodeList = new List<Node>();            // save nodes update
            double iMove = Settings.GetInstance().InsertSpaceWidth;  // Incremental Movement

            // find the inner bounding
            Point rightEdge = Settings.GetInstance().PageRightMargin;
            double rightWall = rightEdge.X;
            Node currentPara = null;
            // A 1×1 probe centered on the tap point.
            RectF rectInsert = new RectF((location.X - 0.5), (location.Y - 0.5), (location.X + 0.5), (location.Y + 0.5));
            // Despite its name, this list holds the nodes under the probe; element 0 is the first
            // root layout hit, if any.
            List<Node> removeNodeList = GetAllNodesInRectRegion(rectInsert);

            Node node;
            List<Node> r_word;
            BoundingRegion presentBound, nextNodeBound;
            List<Node> linechildList;
            int index;
            RectF lastNodeBound, firstNodeBound;
            RectF lineBound;
            bool nextWord;
            List<Node> delnodeList;
            List<Node> childnode;
            if (removeNodeList.Count > 0 && removeNodeList[0] is NodeLayout)
            {

                node = removeNodeList[0];
                // Looks for the bullet item the probe lies in horizontally; the probe's center
                // must be strictly between the item's left and right.
                if (node is BulletedList)
                {
                    r_word = node.GetChildren();

                    foreach (Node bulletItem in r_word)
                    {
                        presentBound = bulletItem.GetBoundingRegion();
                        if (presentBound.intersect(rectInsert) && (presentBound.getLeft() < rectInsert.getCenterX()) && (rectInsert.getCenterX() < presentBound.getRight()))
                        {
                            currentPara = FindInsertLineInParagraph(bulletItem, rectInsert);
                            if (currentPara == null)
                            {
                                continue;
                            }
                            nextNodeBound = currentPara.GetBoundingRegion();
                            // The line is kept if it contains the probe or reaches past it. If the
                            // probe is past the line's end, the line is kept unless it is the
                            // item's last line, in which case there is nothing to shift.
                            if (nextNodeBound.intersect(rectInsert) || nextNodeBound.getRight() >= rectInsert.getRight())
                            {
                                break;
                            }
                            else
                            {
                                linechildList = bulletItem.GetChildren();
                                index = linechildList.IndexOf(currentPara);
                                if ((index + 1) != linechildList.Count)
                                {
                                    break;
                                }
                                else
                                {
                                    currentPara = null;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // When the probe misses the item sideways, a band across the list's
                            // full width at the item's height decides whether to try the side
                            // search.
                            lastNodeBound = node.GetBoundingRegion();
                            firstNodeBound = new RectF(lastNodeBound.getLeft(), presentBound.getTop(), lastNodeBound.getRight(), presentBound.getBottom());
                            if (firstNodeBound.intersect(rectInsert))
                            {
                                currentPara = null;

                                nextWord = FindInsertLineInParagraph2(bulletItem, rectInsert, ref currentPara);

                                if (nextWord)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (node is Paragraph)
                {
                    // Same rule for a plain paragraph: a probe past the end of the paragraph's
                    // last line means there is no target line.
                    currentPara = FindInsertLineInParagraph(node, rectInsert);
                    if (currentPara != null)
                    {
                        lineBound = new RectF((RectF)currentPara.GetBoundingRegion());
                        if ((!lineBound.intersect(rectInsert)) && (lineBound.getRight() < rectInsert.getRight()))
                        {
                            linechildList = node.GetChildren();//line list
                            index = linechildList.IndexOf(currentPara);
                            if ((index + 1) == linechildList.Count)
                            {
                                currentPara = null;
                            }
                        }
                    }
                }
            }
            else if (removeNodeList.Count == 0)
            {
                // The probe hit nothing, so each root layout is tried with the side search, which
                // accepts a probe within 80 of the layout's left or right side. The search stops
                // at the first layout that accepts, even if no line was chosen.
                List<Node> rootNodes = GetNodeList();
                foreach (Node nodeToSearch in rootNodes)
                {
                    bool isfind = false;
                    if (nodeToSearch is BulletedList)
                    {
                        childnode = nodeToSearch.GetChildren();

                        foreach (Node bulletItem in childnode)
                        {
                            currentPara = null;
                            isfind = FindInsertLineInParagraph2(bulletItem, rectInsert, ref currentPara);
                            if (isfind)
                            {
                                break;
                            }
                        }
                        if (!isfind)
                        {
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else if (nodeToSearch is Paragraph)
                    {
                        currentPara = null;
                        isfind = FindInsertLineInParagraph2(nodeToSearch, rectInsert, ref currentPara);
                        if (isfind)
                        {
                            break;
                        }
                    }
                }
            }

            // currentPara holds the target TextLine, not a paragraph; without one, the page is
            // left unchanged.
            if (currentPara != null)
            {
                // inner bounding move
                Node para = currentPara.GetParent();
                // para is the line's Paragraph or BulletItem, and paraparent is its list, or null
                // for a root paragraph.
                Node paraparent = para.GetParent();
                RectF paraBound = new RectF((RectF)para.GetBoundingRegion());
                RectF newParaBound = new RectF(paraBound);
                // paraBoundOrg keeps the paragraph's box from before any move, for measuring
                // growth later. newParaBound is the list's box when the paragraph sits in a list.
                RectF paraBoundOrg = new RectF(paraBound);

                if (paraparent != null)
                {
                    newParaBound = new RectF((RectF)paraparent.GetBoundingRegion());
                }
                // The right wall is the further of the page margin and the paragraph's own maximum
                // width. Example: left 100 and MaxParagraphWidth 600 give 700, which beats a
                // margin at 650. The cast requires para to be a Paragraph.
                double recoMaxRight = paraBound.getLeft() + ((Paragraph)para).MaxParagraphWidth;
                double currentRightWall = (recoMaxRight > rightWall) ? recoMaxRight : rightWall;

                //current Para's line list
                List<Node> lines = para.GetChildren();
                //line move down,if first line , whole para move down
                while (lines.Count != 0)
                {
                    Node line = lines[0];
                    RectF currentLineBound = new RectF((RectF)line.GetBoundingRegion());
                    //first line
                    if (line.Equals(currentPara))
                    {
                        bool next = false;//whether move next word List
                        Point loc = new Point(location.X, location.Y);
                        // Handles a point past the line's end, or inside the line's horizontal
                        // span.
                        if (currentLineBound.getRight() < rectInsert.getLeft() || (currentLineBound.getLeft() < location.X && location.X < currentLineBound.getRight()))
                        {
                            // useless but we want delete correctly
                            bool deleteLine = false;
                            if ((currentLineBound.getLeft() < location.X && location.X < currentLineBound.getRight()))
                            {
                                List<Node> words = line.GetChildren();
                                Node lastWord = words[words.Count - 1];
                                BoundingRegion byWord = lastWord.GetBoundingRegion();
                                //if the insert line is the last line in the para should be delete
                                if (byWord.getCenterX() < location.X && location.X < byWord.getRight())
                                {
                                    return;
                                }
                            }
                            else
                            {
                                // When the point lies past the line's end, the gap goes at the
                                // start of the next line: loc becomes 10 left of that line, at its
                                // vertical center.
                                deleteLine = true;
                            }
                            if (deleteLine)
                            {
                                lines.Remove(line);
                                if (lines.Count == 0)
                                {
                                    break;
                                }

                                line = lines[0];
                                currentLineBound = new RectF((RectF)line.GetBoundingRegion());
                                loc.X = (currentLineBound.getLeft() - 10);
                                loc.Y = currentLineBound.getCenterY();
                            }
                        }
                        //move right original inkword
                        List<Node> words1 = line.GetChildren();
                        // words1 starts as the line's words. Words left of loc are dropped from it
                        // without moving, and the rest shift right by iMove until one would pass
                        // the wall.
                        while (words1.Count != 0)
                        {
                            bool isbreak = false;
                            Node next_word = null;
                            while (!isbreak && words1.Count != 0)
                            {
                                Node word = words1[0];
                                RectF words1Bound = new RectF((RectF)word.GetBoundingRegion());
                                // one loop,one word is executed twice,useless,but need parameter check which is space or delete node is first child of line
                                if (next_word != word)
                                {
                                    // Any word that starts left of loc enters this branch. It is
                                    // dropped unless its center lies right of loc. Example with
                                    // loc at 200: a word spanning 180–240 (center 210) moves; one
                                    // spanning 150–210 (center 180) stays.
                                    if ((((words1Bound.getLeft() < loc.X) && (words1Bound.getRight() < loc.X))) || ((words1Bound.getLeft() < loc.X) && (words1Bound.getRight() > loc.X)))
                                    {
                                        // for inkword in insert line ,left bound small than insert point and  right bound large , we dont't move it.
                                        if ((words1Bound.getLeft() < loc.X) && (words1Bound.getCenterX() > loc.X))
                                        {
                                            next_word = word;
                                            // Goes round again with the same word; next_word now
                                            // equals it, so the left-of-point test is skipped and
                                            // the word falls through to the move.
                                            continue;
                                        }
                                        // for word in left ,we wont't move it to right.
                                        next_word = word;
                                        words1.Remove(word);

                                        continue;
                                    }
                                    next_word = word;
                                }
                                RectF r_wordMove = new RectF(words1Bound);
                                r_wordMove.offset(iMove, 0);

                                // The first word that would pass the wall stops the shifting; it
                                // and every word after it stay in words1 as overflow.
                                if (r_wordMove.getRight() > currentRightWall)
                                {
                                    isbreak = true;
                                }
                                else
                                {
                                    List<Node> r_strokes = word.GetChildren();
                                    foreach (Node strokenode in r_strokes)
                                    {
                                        if (strokenode is StrokeNode)
                                        {
                                            // Only the strokes move; updateGeometry then
                                            // recomputes the word's box from them.
                                            strokenode.Offset(iMove, 0);
                                            updateNodeList.Add(strokenode);
                                        }
                                    }
                                    word.updateGeometry();
                                    updateNodeList.Add(word);
                                    words1.Remove(word);
                                }
                            }
                            if (words1.Count != 0)
                            {
                                // If every child of the line is still in words1, nothing was moved
                                // or skipped, so the line is left as it is and the outer loop
                                // ends.
                                if (line.GetChildren().Count == words1.Count)
                                {
                                    line.updateGeometry();
                                    updateNodeList.Add(line);
                                    lines.Remove(line);
                                    words1.Clear();
                                    continue;
                                }
                                else
                                {
                                    foreach (Node word in words1)
                                    {
                                        // The overflow words are detached from the line, and next
                                        // tells the code below to place them further down.
                                        line.RemoveChild(word);
                                    }

                                    updateNodeList.Add(line);
                                    lines.Remove(line);
                                    next = true;
                                    break;
                                }
                            }
                            else
                            {
                                line.updateGeometry();
                                updateNodeList.Add(line);

                                lines.Remove(line);
                            }
                            continue;
                        }
                        if (next)
                        {
                            // lines below the insert line take over the words pushed out of it
                            List<Node> belowLines = new List<Node>();
                            // The lines of the same paragraph that lie fully below the target line
                            // can take the overflow.
                            foreach (Node belowLine in lines)
                            {
                                RectF belowLineBound = new RectF((RectF)belowLine.GetBoundingRegion());
                                if (belowLineBound.getTop() > currentLineBound.getTop() && belowLineBound.getBottom() > currentLineBound.getBottom())
                                {
                                    belowLines.Add(belowLine);
                                }
                            }
                            if (belowLines.Count > 0)
                            {
                                // Reflow order: first the overflow words, then the words of each
                                // line below, line by line.
                                List<Node> reflowWords = new List<Node>();
                                reflowWords.AddRange(words1);
                                foreach (Node belowLine in belowLines)
                                {
                                    reflowWords.AddRange(belowLine.GetChildren());
                                }
                                bool reachNextLine = false;
                                int lineIndex = 0;
                                while (reflowWords.Count != 0)
                                {
                                    bool lineFull = false;
                                    bool lastLineFull = false;
                                    bool spaceAdded = false;
                                    RectF beforeWord = null;
                                    // Each line is refilled from its own left edge; wordLoc.Y is
                                    // set again below from the baseline.
                                    Point wordLoc = new Point(belowLines[lineIndex].GetBoundingRegion().getLeft(), belowLines[lineIndex].GetBaseline());
                                    Node targetLine = belowLines[lineIndex];
                                    int insertIndex = 0;
                                    while (!lineFull && reflowWords.Count != 0)
                                    {
                                        Node reflowWord = reflowWords[0];
                                        Node wordParent = reflowWord.GetParent();
                                        RectF wordBound = new RectF((RectF)reflowWord.GetBoundingRegion());
                                        RectF wordMoveBound = new RectF(wordBound);
                                        if (beforeWord != null)
                                        {
                                            // A word from another line keeps the gap it had
                                            // before. But once the next word belongs to the
                                            // following line, the current line is settled and the
                                            // reflow ends.
                                            if (!wordParent.Equals(belowLines[lineIndex]))
                                            {
                                                // the word already belongs to the following line, this line is done
                                                if (lineIndex + 1 < belowLines.Count && wordParent.Equals(belowLines[lineIndex + 1]) && !lineFull)
                                                {
                                                    reachNextLine = true;
                                                    break;
                                                }
                                                double wordSpace = wordBound.getLeft() - beforeWord.getRight();
                                                wordLoc.X = wordLoc.X + beforeWord.getWidth() + wordSpace;
                                            }
                                            else if (!spaceAdded)
                                            {
                                                // The first word the line already held is placed one
                                                // InsertSpaceWidth after the last overflow word.
                                                wordLoc.X = wordLoc.X + beforeWord.getWidth() + iMove;
                                                spaceAdded = true;
                                            }
                                            else
                                            {
                                                // Later words keep their old gap, or get
                                                // InsertSpaceWidth where the old gap was not
                                                // positive. Example: the previous word placed at 100
                                                // with width 40 and an old gap of 12 puts this word
                                                // at 152.
                                                double wordSpace = ((wordBound.getLeft() - beforeWord.getRight()) > 0) ? (wordBound.getLeft() - beforeWord.getRight()) : iMove;
                                                wordLoc.X = wordLoc.X + beforeWord.getWidth() + wordSpace;
                                            }
                                        }
                                        double baselineDiff = reflowWord.GetBaseline() - targetLine.GetBaseline();
                                        // Aligns baselines. Example: a word with top 300 and
                                        // baseline 330 on a line with baseline 420 gets a
                                        // difference of −90, so its new top is 390 and its
                                        // baseline lands on 420.
                                        wordLoc.Y = wordBound.getTop() - baselineDiff;
                                        wordMoveBound.offsetTo(wordLoc.X, wordLoc.Y);
                                        if (wordMoveBound.getRight() > currentRightWall)
                                        {
                                            lineFull = true;
                                            // The line is full; if it is also the last line below,
                                            // any leftover words need new lines.
                                            if (lineIndex + 1 >= belowLines.Count)
                                            {
                                                lastLineFull = true;
                                            }
                                        }
                                        else
                                        {
                                            // The shift is measured from centers and tops, so the
                                            // strokes move by exactly the box's displacement.
                                            double moveX = wordMoveBound.getCenterX() - wordBound.getCenterX();
                                            double moveY = wordMoveBound.getTop() - wordBound.getTop();
                                            foreach (Node strokenode in reflowWord.GetChildren())
                                            {
                                                if (strokenode is StrokeNode)
                                                {
                                                    strokenode.Offset(moveX, moveY);
                                                    updateNodeList.Add(strokenode);
                                                }
                                            }
                                            if (!wordParent.Equals(belowLines[lineIndex]))
                                            {
                                                // Words coming from elsewhere are inserted in order
                                                // at the front of the line, ahead of the words it
                                                // already held.
                                                belowLines[lineIndex].AddChild(reflowWord, insertIndex);
                                                insertIndex++;
                                            }
                                            reflowWord.updateGeometry();
                                            updateNodeList.Add(reflowWord);
                                            // The word's old box is kept, because the next step
                                            // adds its width and measures its old gap.
                                            beforeWord = new RectF(wordBound);
                                            reflowWords.Remove(reflowWord);
                                        }
                                    }
                                    if (reachNextLine)
                                    {
                                        belowLines[lineIndex].updateGeometry();
                                        updateNodeList.Add(belowLines[lineIndex]);
                                        para.updateGeometry();
                                        updateNodeList.Add(para);
                                        reflowWords.Clear();
                                        lines.Clear();
                                        break;
                                    }
                                    if (reflowWords.Count == 0)
                                    {
                                        belowLines[lineIndex].updateGeometry();
                                        updateNodeList.Add(belowLines[lineIndex]);
                                        para.updateGeometry();
                                        updateNodeList.Add(para);
                                        lines.Clear();
                                    }
                                    else if (!lastLineFull && lineFull && reflowWords.Count != 0)
                                    {
                                        // words left over move on to the next line
                                        foreach (Node leftWord in reflowWords)
                                        {
                                            Node leftWordParent = leftWord.GetParent();
                                            if (belowLines[lineIndex].Equals(leftWordParent))
                                            {
                                                belowLines[lineIndex].RemoveChild(leftWord);
                                            }
                                        }
                                        belowLines[lineIndex].updateGeometry();
                                        updateNodeList.Add(belowLines[lineIndex]);
                                        lines.Remove(belowLines[lineIndex]);
                                        lineIndex++;
                                    }
                                    else if (lastLineFull && reflowWords.Count != 0)
                                    {
                                        // no line left, the remaining words need new lines
                                        foreach (Node leftWord in reflowWords)
                                        {
                                            Node leftWordParent = leftWord.GetParent();
                                            leftWordParent.RemoveChild(leftWord);
                                            leftWordParent.updateGeometry();
                                            if (!updateNodeList.Contains(leftWordParent))
                                            {
                                                updateNodeList.Add(leftWordParent);
                                            }
                                        }
                                        lines.Clear();
                                        List<Node> newLines = InsertReflowAddNewLine(para, reflowWords, ref updateNodeList);
                                        foreach (Node newLine in newLines)
                                        {
                                            ((Paragraph)para).AddChild((TextLine)newLine);
                                            addNodeList.Add(newLine);
                                        }
                                        para.updateGeometry();
                                        updateNodeList.Add(para);
                                    }
                                }
                            }
                            else
                            {
                                //need to add a node to move
                                List<Node> rInkWordNodes = InsertReflowAddNewLine(para, words1, ref updateNodeList);
                                //line move down
                                foreach (Node node2 in rInkWordNodes)
                                {
                                    ((Paragraph)para).AddChild((TextLine)node2);                // different from infinte mode
                                    addNodeList.Add(node2);
                                }
                                para.updateGeometry();
                                updateNodeList.Add(para);
                            }
                        }
                        else
                        {
                            para.updateGeometry();
                            updateNodeList.Add(para);
                            lines.Clear();
                        }
                        continue;

                    }
                    else
                    {
                        lines.Remove(line);
                    }
                }


                //second for stroke
                List<Node> secondchild = para.GetChildren();
                if (secondchild.Count > 1)
                {
                    Node first = secondchild[0];
                    for (int i = 1; i < secondchild.Count; i++)
                    {
                        Node second = secondchild[i];
                        // Boxes are read afresh each time, so a line moved in one step pushes the
                        // next comparison further down.
                        RectF firstBound = new RectF((RectF)first.GetBoundingRegion());
                        RectF secondBound = new RectF((RectF)second.GetBoundingRegion());
                        if (secondBound.getTop() <= firstBound.getBottom() || (secondBound.getTop() - firstBound.getBottom()) < 5)
                        {
                            double movementvalue = firstBound.getBottom() - secondBound.getTop() + 10;
                            List<Node> mwords = second.GetChildren();
                            // Moves every grandchild of the line, which assumes the words'
                            // children are the strokes.
                            foreach (Node linenode in mwords)
                            {
                                List<Node> mstrokenodes = linenode.GetChildren();
                                foreach (Node stroke in mstrokenodes)
                                {
                                    stroke.Offset(0, movementvalue);
                                    updateNodeList.Add(stroke);
                                }
                                linenode.updateGeometry();
                                updateNodeList.Add(linenode);
                            }
                            second.updateGeometry();
                            updateNodeList.Add(second);
                        }

                        first = second;
                    }
                    para.updateGeometry();
                }

                //third for the next nodelayout if next following node overlap with the currennt insert para
                if (paraparent != null)
                {
                    List<Node> paraparentchild = paraparent.GetChildren();
                    paraparentchild.Remove(para);
                    if (paraparentchild.Count > 0)
                    {
                        List<Node> updateNodeLists = new List<Node>();
                        foreach (Node paraparentnode in paraparentchild)
                        {
                            RectF paraparentnodeBound = new RectF((RectF)paraparentnode.GetBoundingRegion());
                            // the bottom of last line of previous one large than this paraBound
                            if (paraparentnodeBound.getTop() > paraBoundOrg.getTop() && paraparentnodeBound.getBottom() > paraBoundOrg.getBottom())
                            {
                                updateNodeLists.Add(paraparentnode);
                            }
                        }
                        if (updateNodeLists.Count > 0)
                        {
                            Node nextNode = updateNodeLists[0];
                            RectF nextNodeRect = new RectF((RectF)nextNode.GetBoundingRegion());
                            RectF currentParaRect = new RectF((RectF)para.GetBoundingRegion());
                            if (nextNodeRect.getTop() <= currentParaRect.getBottom())
                            {
                                double beforevlaue = nextNodeRect.getTop() - paraBoundOrg.getBottom();
                                double currentvalue = currentParaRect.getBottom() - nextNodeRect.getTop();
                                // The two parts add up to the new bottom minus the original
                                // bottom, which keeps the old gap. Example: original bottom 500,
                                // new bottom 540 and next top 520 give a move of 40, so the next
                                // top becomes 560.
                                double movementvalue = currentvalue + beforevlaue;
                                foreach (Node updatenode in updateNodeLists)
                                {
                                    delnodeList = ParagraphVerticalReflow(movementvalue, updatenode);
                                    updateNodeList.AddRange(delnodeList);
                                }
                            }
                        }
                    }
                    paraparent.updateGeometry();
                    updateNodeList.Add(paraparent);
                }

                //forth for the next nodelayout if next following node overlap with the currennt insert para
                List<Node> fourthBulletedList = new List<Node>();
                List<Node> rootNodes = GetNodeList();
                if (rootNodes.Contains(para))
                {
                    rootNodes.Remove(para);
                }
                if (paraparent != null && rootNodes.Contains(paraparent))
                {
                    rootNodes.Remove(paraparent);
                }
                foreach (Node node2 in rootNodes)
                {
                    if (node2 is NodeLayout)
                    {
                        RectF rootNodeBound = new RectF((RectF)node2.GetBoundingRegion());
                        if (rootNodeBound.getTop() > newParaBound.getTop() && rootNodeBound.getBottom() > newParaBound.getBottom())
                        {
                            fourthBulletedList.Add(node2);
                        }
                    }
                }
                if (fourthBulletedList.Count > 0)
                {
                    RectF nextRootBound = new RectF((RectF)fourthBulletedList[0].GetBoundingRegion());
                    RectF currentRootBound = new RectF((RectF)para.GetBoundingRegion());
                    if (paraparent != null)
                    {
                        currentRootBound = new RectF((RectF)paraparent.GetBoundingRegion());
                    }
                    if (nextRootBound.getTop() <= currentRootBound.getBottom())
                    {
                        double beforevlaue = nextRootBound.getTop() - newParaBound.getBottom();
                        double currentvalue = currentRootBound.getBottom() - nextRootBound.getTop();
                        // Again the new bottom minus the original bottom, with the list's box used
                        // when the paragraph is in a list.
                        double movementvalue = currentvalue + beforevlaue;
                        foreach (Node node2 in fourthBulletedList)
                        {
                            if (node2 is BulletedList)
                            {
                                delnodeList = BulletedListVerticalReflow(movementvalue, node2);
                                updateNodeList.AddRange(delnodeList);
                            }
                            else if (node2 is Paragraph)
                            {
                                delnodeList = ParagraphVerticalReflow(movementvalue, node2);
                                updateNodeList.AddRange(delnodeList);
                            }
                        }
                    }
                }

                //inform view
                if (addNodeList.Count > 0)
                {
                    m_PageUpdateObserver.NodeAdded(addNodeList);
                }
                if (updateNodeList.Count > 0)
                {
                    m_PageUpdateObserver.NodeUpdated(updateNodeList);
                }
            }
        }

        // insert paragraph or new line
        public void InsertParagraph(Point location)
        {
            // Splits the text at location into a new paragraph, or a new bullet item inside a
            // list, and moves the split part and the lines below it down. When the point is on no
            // line, it pushes the layouts below down by twice their mean line height. In both
            // cases, sibling items and root layouts below keep their old gaps.
            List<Node> addNodeList = new List<Node>();
            List<Node> updateNodeList = new List<Node>();
            List<Node> removeNodeList = new List<Node>();
            List<Node> rebottomBulletedList = new List<Node>();
            List<Node> rebottomParagraphs = new List<Node>();
            Node currentPara = null;
            // A probe 50 wide ending at the tap point, so its right edge is the split position.
            RectF rectInsert_par = new RectF((location.X - 50), (location.Y - 0.5), location.X, (location.Y + 0.5));
            List<Node> rifNodes = GetAllNodesInRectRegion(rectInsert_par);

            if (rifNodes.Count > 0 && rifNodes[0] is NodeLayout)
            {
                Node node = rifNodes[0];
                if (node is BulletedList)
                {
                    BoundingRegion leftFirstNode = node.GetBoundingRegion();
                    List<Node> bufnodeList = node.GetChildren();
                    // This starts with every item of the list; items the loop passes above the
                    // probe are removed again, so what remains are the items to push down.
                    rebottomBulletedList.AddRange(bufnodeList);
                    foreach (Node bulletItem in bufnodeList)
                    {
                        BoundingRegion bulletinknodebound = bulletItem.GetBoundingRegion();
                        if (bulletinknodebound.intersect(rectInsert_par) && bulletinknodebound.getLeft() < rectInsert_par.getRight() && rectInsert_par.getRight() < bulletinknodebound.getRight())
                        {
                            currentPara = FindInsertLineInParagraph(bulletItem, rectInsert_par);
                            if (currentPara == null)
                                break;
                            BoundingRegion paranodebound = currentPara.GetBoundingRegion();
                            // The split point falls inside this line, so the split happens here.
                            if (paranodebound.intersect(rectInsert_par) && paranodebound.getLeft() < rectInsert_par.getRight() && rectInsert_par.getRight() < paranodebound.getRight())
                            {
                                break;
                            }
                            else
                            {
                                List<Node> childlist = bulletItem.GetChildren();
                                int index = childlist.IndexOf(currentPara);
                                // A point before the item's first line means no split: the whole
                                // item is pushed down.
                                if (paranodebound.getLeft() > rectInsert_par.getRight() && index == 0)
                                {
                                    currentPara = null;
                                    rebottomParagraphs.Add(bulletItem);
                                    break;
                                }
                                // A point past the line's end makes the split start at the next
                                // line. After the item's last line, the next item is pushed down
                                // instead; after the last item, the first root layout below the
                                // list is.
                                if (paranodebound.getRight() < rectInsert_par.getRight())
                                {
                                    if (index + 1 != childlist.Count)
                                    {
                                        currentPara = childlist[index + 1];
                                        break;
                                    }
                                    else
                                    {
                                        currentPara = null;
                                        int index2 = bufnodeList.IndexOf(bulletItem);
                                        if ((index2 + 1) != bufnodeList.Count)
                                        {
                                            rebottomParagraphs.Add(bufnodeList[index2 + 1]);
                                            break;
                                        }
                                        else
                                        {
                                            List<Node> newrootnodelist = new List<Node>();
                                            List<Node> newrootnodelist22 = GetNodeList();
                                            foreach (Node rootnode in newrootnodelist22)
                                            {
                                                if (rootnode is NodeLayout && !rootnode.Equals(node))
                                                {
                                                    RectF rootbound = new RectF((RectF)rootnode.GetBoundingRegion());
                                                    if (rootbound.getTop() > leftFirstNode.getTop() && rootbound.getBottom() > leftFirstNode.getBottom())
                                                    {
                                                        newrootnodelist.Add(rootnode);
                                                        break;
                                                    }
                                                }
                                            }
                                            if (newrootnodelist.Count > 0)
                                                rebottomParagraphs.Add(newrootnodelist[0]);
                                            break;
                                        }
                                    }

                                }
                                break;
                            }
                        }
                        else
                        {
                            // For an item missed sideways, a band across the list's width at the
                            // item's height decides whether the point is level with it.
                            RectF leftrightbound = new RectF(leftFirstNode.getLeft(), bulletinknodebound.getTop(), leftFirstNode.getRight(), bulletinknodebound.getBottom());
                            if (leftrightbound.intersect(rectInsert_par))
                            {
                                List<Node> paraNodes = bulletItem.GetChildren();
                                foreach (Node tempnode in paraNodes)
                                {
                                    BoundingRegion paragraphboundTemp = tempnode.GetBoundingRegion();
                                    RectF newpararfBound = new RectF(leftFirstNode.getLeft(), paragraphboundTemp.getTop(), leftFirstNode.getRight(), paragraphboundTemp.getBottom());
                                    if (newpararfBound.intersect(rectInsert_par))
                                    {
                                        int index = paraNodes.IndexOf(tempnode);
                                        // A point left of a later line moves that whole line to
                                        // the new item; left of the first line, the whole item is
                                        // pushed down.
                                        if (paragraphboundTemp.getLeft() > rectInsert_par.getRight())
                                        {
                                            if (index == 0)
                                            {
                                                currentPara = null;
                                                rebottomParagraphs.Add(bulletItem);
                                                break;
                                            }
                                            currentPara = tempnode;
                                            break;
                                        }
                                        if (paragraphboundTemp.getRight() < rectInsert_par.getRight())
                                        {
                                            if (index + 1 != paraNodes.Count)
                                            {
                                                currentPara = paraNodes[index + 1];
                                                break;
                                            }
                                            else
                                            {
                                                currentPara = null;
                                                int index2 = bufnodeList.IndexOf(bulletItem);
                                                if ((index2 + 1) != bufnodeList.Count)
                                                {
                                                    rebottomParagraphs.Add(bufnodeList[index2 + 1]);
                                                    break;
                                                }
                                                else
                                                {
                                                    List<Node> newrootnodelist = new List<Node>();
                                                    List<Node> newrootnodelist22 = GetNodeList();
                                                    foreach (Node rootnode in newrootnodelist22)
                                                    {
                                                        if (rootnode is NodeLayout && !rootnode.Equals(node))
                                                        {
                                                            RectF rootbound = new RectF((RectF)rootnode.GetBoundingRegion());
                                                            if (rootbound.getTop() > leftFirstNode.getTop() && rootbound.getBottom() > leftFirstNode.getBottom())
                                                            {
                                                                newrootnodelist.Add(rootnode);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    if (newrootnodelist.Count > 0)
                                                        rebottomParagraphs.Add(newrootnodelist[0]);
                                                    break;
                                                }
                                            }

                                        }
                                        break;
                                    }
                                }
                                if (currentPara == null && rebottomParagraphs.Count > 0)
                                    break;

                                if (currentPara != null)
                                    break;
                                continue;
                            }
                            else if ((bulletinknodebound.getTop() > rectInsert_par.getTop()
                                && bulletinknodebound.getBottom() > rectInsert_par.getBottom()))
                            {
                                break;
                            }
                            rebottomBulletedList.Remove(bulletItem);
                        }
                    }
                }
                else if (node is Paragraph)
                {
                    // A plain paragraph follows the same split rules as a bullet item.
                    currentPara = FindInsertLineInParagraph(node, rectInsert_par);
                    if (currentPara != null)
                    {
                        BoundingRegion boundTemp = currentPara.GetBoundingRegion();
                        if (!boundTemp.intersect(rectInsert_par) || !(boundTemp.getLeft() < rectInsert_par.getRight() && rectInsert_par.getRight() < boundTemp.getRight()))
                        {
                            List<Node> childlist = node.GetChildren();
                            int index = childlist.IndexOf(currentPara);
                            if (boundTemp.getLeft() > rectInsert_par.getRight() && index == 0)
                            {
                                currentPara = null;
                                rebottomParagraphs.Add(node);
                            }
                            else if (boundTemp.getRight() < rectInsert_par.getRight())
                            {
                                if (index + 1 != childlist.Count)
                                {
                                    currentPara = childlist[index + 1];
                                }
                                else
                                {
                                    currentPara = null;
                                    BoundingRegion leftFirstNode = node.GetBoundingRegion();
                                    List<Node> newrootnodelist = new List<Node>();
                                    List<Node> newrootnodelist22 = GetNodeList();
                                    foreach (Node rootnode in newrootnodelist22)
                                    {
                                        if (rootnode is NodeLayout && !rootnode.Equals(node))
                                        {
                                            BoundingRegion rootbound = rootnode.GetBoundingRegion();
                                            if (rootbound.getTop() > leftFirstNode.getTop() && rootbound.getBottom() > leftFirstNode.getBottom())
                                            {
                                                newrootnodelist.Add(rootnode);
                                                break;
                                            }
                                        }
                                    }
                                    if (newrootnodelist.Count > 0)
                                        rebottomParagraphs.Add(newrootnodelist[0]);
                                }
                            }
                        }
                    }
                }
            }
            if (currentPara != null)
            {
                Node orPara = currentPara.GetParent();
                Node orParaParent = orPara.GetParent();
                RectF orgParaBound = new RectF((RectF)orPara.GetBoundingRegion());
                RectF orgParaParentBound = new RectF(orgParaBound);
                NodeLayout newPara = null;
                if (orParaParent != null)
                {
                    // A split inside a list yields a BulletItem; a root paragraph yields a new
                    // Paragraph.
                    newPara = new BulletItem();
                    orgParaParentBound = new RectF((RectF)orParaParent.GetBoundingRegion());
                }
                else
                {
                    newPara = new Paragraph();
                }
                // Set only when a brand-new TextLine is built below; that line is then reported as
                // added instead of updated.
                Guid currID = default(Guid);
                RectF currBound = new RectF((RectF)currentPara.GetBoundingRegion());
                if (currBound.intersect(rectInsert_par) && currBound.getLeft() < rectInsert_par.getRight() && rectInsert_par.getRight() < currBound.getRight())
                {
                    // skip the words left of the insert point, the rest goes to the new line
                    List<Node> moveWords = currentPara.GetChildren();
                    while (moveWords.Count != 0)
                    {
                        Node wordTemp = moveWords[0];
                        BoundingRegion wordBound = wordTemp.GetBoundingRegion();
                        // A word that starts left of the point stays, unless its center lies right
                        // of it, the same rule as in InsertSpace.
                        bool leftOfInsert = (wordBound.getLeft() < location.X && wordBound.getRight() < location.X)
                            || (wordBound.getLeft() < location.X && wordBound.getRight() > location.X);
                        if (!leftOfInsert || (wordBound.getLeft() < location.X && wordBound.getCenterX() > location.X))
                        {
                            break;
                        }
                        moveWords.Remove(wordTemp);
                    }
                    if (moveWords.Count > 0)
                    {
                        if (moveWords.Count == currentPara.GetChildren().Count)
                        {
                            if (orPara.GetChildren().IndexOf(currentPara) == 0)
                            {
                                // Everything from the first line moves, so the original paragraph
                                // itself is reused and simply moved down.
                                newPara = (NodeLayout)orPara;
                            }
                            else
                            {
                                orPara.RemoveChild(currentPara);
                                newPara.AddChild((TextLine)currentPara, -1);
                            }
                        }
                        else
                        {
                            TextLine newLine = new TextLine();
                            foreach (Node moveWord in moveWords)
                            {
                                currentPara.RemoveChild(moveWord);
                                newLine.AddChild((InkWord)moveWord);
                            }
                            currentPara.updateGeometry();
                            updateNodeList.Add(currentPara);
                            newPara.AddChild(newLine, -1);
                            currID = newLine.GetID();
                        }
                    }
                    else
                    {
                        // The point is past every word's center, so there is nothing to split and
                        // the page is left as it is, with no notice.
                        return;
                    }
                }
                else
                {
                    // The point is not inside the line, so the whole line moves to the new
                    // paragraph.
                    orPara.RemoveChild(currentPara);
                    newPara.AddChild((TextLine)currentPara, -1);
                }

                // lines below the insert line follow into the new paragraph
                List<Node> restLines = orPara.GetChildren();
                // The lines fully below the split line follow it into the new paragraph.
                restLines.Remove(currentPara);
                foreach (Node restLine in restLines)
                {
                    RectF restLineBound = new RectF((RectF)restLine.GetBoundingRegion());
                    if (restLineBound.getTop() > currBound.getTop() && restLineBound.getBottom() > currBound.getBottom())
                    {
                        orPara.RemoveChild(restLine);
                        newPara.AddChild((TextLine)restLine, -1);
                    }
                }
                // When the paragraph was reused, it is updated further down instead.
                if (!orPara.Equals(newPara))
                {
                    orPara.updateGeometry();
                    updateNodeList.Add(orPara);
                }

                Node currentParaMoveLine = null;
                if (newPara.GetChildren().Count > 0)
                {
                    // tranform bag of rwords to formal layout, 
                    newPara.Sort();
                    List<Node> currentParaNewlines = newPara.GetChildren();
                    RectF currentAfterLine = null;
                    // get bottom bound of current inputline
                    double y = 0;
                    double x = 0;
                    for (int i = 0; i < currentParaNewlines.Count; i++)
                    {
                        Node lineTemp = currentParaNewlines[i];
                        RectF lineBoundTemp = new RectF((RectF)lineTemp.GetBoundingRegion());
                        if (i == 0)
                        {
                            currentParaMoveLine = lineTemp;

                            // The first moved line goes below the old paragraph by twice the mean
                            // line height of the layouts beneath. A new paragraph is also indented
                            // by the mean letter width. Example: old bottom 400, gap 60 and line
                            // top 380 give y = 80, for a new top of 460.
                            double MovementValue = GetParaBoundHeight(orPara, orgParaBound);    // get average line height
                            x = 0;
                            if (!orPara.Equals(newPara))
                            {
                                x = GetParaLetterWidth(orPara, orgParaBound);        // get average letterwidth currentPara
                            }
                            y = orPara.GetBoundingRegion().getBottom() + MovementValue;
                            y = y - lineBoundTemp.getTop();
                            x = orgParaBound.getLeft() - lineBoundTemp.getLeft() + x;
                        }
                        else
                        {
                            // Later lines keep their original gap to the line above them, measured
                            // between the old boxes and applied below the line's new position, and
                            // are aligned to the old paragraph's left.
                            double moveValue = lineBoundTemp.getTop() - currentAfterLine.getBottom();
                            y = currentParaNewlines[i - 1].GetBoundingRegion().getBottom() + Math.Abs(moveValue) - lineBoundTemp.getTop();
                            x = orgParaBound.getLeft() - lineBoundTemp.getLeft();
                        }
                        // children
                        List<Node> childlist = lineTemp.GetChildren();
                        foreach (Node childNode in childlist)// for // for Characters in line
                        {
                            List<Node> words = childNode.GetChildren();
                            foreach (Node words2 in words)  // for Inkerwords in caharcters
                            {
                                if (words2 is StrokeNode)
                                {
                                    // Moves the strokes under each word, two levels below the
                                    // line.
                                    words2.Offset(x, y);
                                    updateNodeList.Add(words2);
                                }
                            }
                            childNode.updateGeometry();
                            updateNodeList.Add(childNode);
                        }
                        lineTemp.updateGeometry();
                        if (lineTemp.GetID().Equals(currID))
                        {
                            addNodeList.Add(lineTemp);
                        }
                        else
                        {
                            updateNodeList.Add(lineTemp);
                        }
                        currentAfterLine = lineBoundTemp;
                    }
                    // With InsertAutoReflow, the other lines are handed to
                    // Paragraph.DeleteReflowFollowingWords along with the first line, and any line
                    // left empty afterwards is removed.
                    bool bReflow = Settings.GetInstance().InsertAutoReflow;
                    if (bReflow)
                    {
                        List<Node> tempNlines223 = newPara.GetChildren();
                        if ((tempNlines223.Count > 1) && (currentParaMoveLine != null))
                        {
                            List<Node> deleteparareflow = new List<Node>();
                            foreach (Node localnode in tempNlines223)
                            {
                                if (!localnode.Equals(currentParaMoveLine))
                                {
                                    deleteparareflow.Add(localnode);
                                }
                            }
                            ((Paragraph)newPara).DeleteReflowFollowingWords(new List<InkWord>(), deleteparareflow, currentParaMoveLine);
                            foreach (Node line3 in tempNlines223)
                            {
                                if ((line3.GetChildren().Count == 0))
                                {
                                    newPara.RemoveChild(line3);
                                    removeNodeList.Add(line3);
                                    if (updateNodeList.Contains(line3))
                                        updateNodeList.Remove(line3);
                                }
                            }
                        }
                    }
                    newPara.updateGeometry();
                    // A reused paragraph is reported as updated, a new one as added.
                    if (newPara.GetID().Equals(orPara.GetID()))
                    {
                        updateNodeList.Add(newPara);
                    }
                    else
                    {
                        addNodeList.Add(newPara);
                    }
                }

                RectF NewORParaBound = new RectF((RectF)newPara.GetBoundingRegion());
                // for orginal bottom's layout and move.,especially for the last line's inkwork is deleted
                if (orParaParent != null)
                {
                    List<Node> belowParagraphs = new List<Node>();
                    List<Node> childllist = orParaParent.GetChildren();
                    childllist.Remove(orPara);
                    foreach (Node localnode in childllist)
                    {
                        RectF localBound = new RectF((RectF)localnode.GetBoundingRegion());
                        if ((localBound.getTop() > orgParaBound.getTop() && localBound.getBottom() > orgParaBound.getBottom())
                            || (localBound.getTop() > orgParaBound.getTop() && localBound.getBottom() < orgParaBound.getBottom()))
                        {
                            belowParagraphs.Add(localnode);
                        }
                    }
                    if (belowParagraphs.Count > 0)
                    {
                        double orMoveValue = belowParagraphs[0].GetBoundingRegion().getTop() - orgParaBound.getBottom();
                        double currentMoveValue = NewORParaBound.getBottom() + orMoveValue - belowParagraphs[0].GetBoundingRegion().getTop();
                        foreach (Node localnode in belowParagraphs)
                        {
                            List<Node> delnodeList2 = ParagraphVerticalReflow(currentMoveValue, localnode);
                            updateNodeList.AddRange(delnodeList2);
                        }
                    }
                    if (!orParaParent.GetChildren().Contains(newPara))
                    {
                        ((BulletedList)orParaParent).addChild((BulletItem)newPara);
                        orParaParent.Sort();
                    }

                    orParaParent.updateGeometry();
                    updateNodeList.Add(orParaParent);
                }

                // all layout below ,cover and move
                List<Node> afterAllNodes = GetNodeList();
                List<Node> needtobottomround = new List<Node>();
                if (afterAllNodes.Contains(orPara))
                    afterAllNodes.Remove(orPara);
                if (orParaParent != null && afterAllNodes.Contains(orParaParent))
                    afterAllNodes.Remove(orParaParent);
                foreach (Node afterNode in afterAllNodes)
                {
                    if (afterNode is NodeLayout)
                    {
                        RectF afterBound = new RectF((RectF)afterNode.GetBoundingRegion());
                        if (afterBound.getTop() > orgParaParentBound.getTop() && afterBound.getBottom() > orgParaParentBound.getBottom())
                        {
                            needtobottomround.Add(afterNode);
                        }
                    }
                }
                if (needtobottomround.Count > 0)
                {
                    Node aNode = needtobottomround[0];
                    RectF aNodeBound = new RectF((RectF)aNode.GetBoundingRegion());
                    double orMoveValue = aNodeBound.getTop() - orgParaParentBound.getBottom();
                    double currentMoveValue = NewORParaBound.getBottom() + orMoveValue - aNodeBound.getTop();
                    if (orParaParent != null)
                    {
                        RectF orParaParentBound = new RectF((RectF)orParaParent.GetBoundingRegion());
                        currentMoveValue = orParaParentBound.getBottom() + orMoveValue - aNodeBound.getTop();
                    }

                    foreach (Node have in needtobottomround)
                    {
                        if (have is BulletedList)
                        {
                            List<Node> bullNode = BulletedListVerticalReflow(currentMoveValue, have);
                            updateNodeList.AddRange(bullNode);
                        }
                        else if (have is Paragraph)
                        {
                            List<Node> bullNode = ParagraphVerticalReflow(currentMoveValue, have);
                            updateNodeList.AddRange(bullNode);
                        }
                    }
                }

                // A new root paragraph joins m_NodeList here and is reported through addNodeList,
                // not through AddGraphic.
                if (orParaParent == null && newPara.GetChildren().Count > 0 && !m_NodeList.Contains(newPara))
                {
                    m_NodeList.Add(newPara);
                    Sort(m_NodeList);
                }
            }
            else
            {
                List<Node> delnodeList;
                // The probe hit a layout but found no line to split: the chosen item or layout,
                // and whatever lies below it, is pushed down.
                if (rifNodes.Count > 0 && currentPara == null)
                {
                    if (rebottomParagraphs.Count > 0 || rebottomBulletedList.Count > 0)
                    {
                        double sumMovementValue = 0.0;
                        List<Node> updateLayout = new List<Node>();
                        // Collects the root layouts below the probe, skipping the one that holds
                        // the chosen target, and sums their average line heights.
                        foreach (Node node2 in GetNodeList())
                        {
                            if (node2 is NodeLayout)
                            {
                                if (rebottomParagraphs.Count > 0)
                                {
                                    Node lay = rebottomParagraphs[0];
                                    Node ne = lay.GetParent();
                                    if ((ne != null) && ne.Equals(node2))
                                    {
                                        continue;
                                    }
                                    if ((ne == null) && lay.Equals(node2))
                                    {
                                        continue;
                                    }
                                }
                                else if (rebottomBulletedList.Count > 0)
                                {
                                    Node lay = rebottomBulletedList[0].GetParent();
                                    if ((lay != null) && lay.Equals(node2))
                                    {
                                        continue;
                                    }
                                }
                                RectF rootNodeBound = new RectF((RectF)node2.GetBoundingRegion());
                                if (rootNodeBound.getTop() > rectInsert_par.getTop() && rootNodeBound.getBottom() > rectInsert_par.getBottom())
                                {
                                    updateLayout.Add(node2);
                                    sumMovementValue += ((NodeLayout)node2).GetAverageLineHeight();
                                }
                            }
                        }
                        double averageMoveValue = 0;
                        if (updateLayout.Count > 0)
                        {
                            // Twice the mean line height, with a floor. Example: heights 30 and 40
                            // give a mean of 35 and a move of 70.
                            averageMoveValue = 2 * sumMovementValue / updateLayout.Count;

                        }
                        if (averageMoveValue < PageConstants.PARACHECK_Y_MIN)
                        {
                            averageMoveValue = PageConstants.PARACHECK_Y_MIN;
                        }

                        RectF beforebound = null;
                        RectF afterbound = null;
                        if (rebottomParagraphs.Count > 0)
                        {
                            // A bullet item is pushed by a value taken from its siblings below.
                            // Those siblings then move by the item's growth, and the list is
                            // updated.
                            Node node2 = rebottomParagraphs[0];
                            if (node2 is BulletItem && node2.GetParent() != null)
                            {
                                Node node3 = node2.GetParent();
                                RectF bulletItemBound = new RectF((RectF)node2.GetBoundingRegion());
                                beforebound = new RectF((RectF)node3.GetBoundingRegion());

                                List<Node> child = node3.GetChildren();
                                child.Remove(node2);
                                sumMovementValue = 0.0;
                                List<Node> childUpdate = new List<Node>();
                                foreach (Node tempnode in child)
                                {
                                    BoundingRegion childBound = tempnode.GetBoundingRegion();
                                    if (childBound.getTop() > bulletItemBound.getTop() && childBound.getBottom() > bulletItemBound.getBottom())
                                    {
                                        childUpdate.Add(tempnode);
                                        sumMovementValue += ((NodeLayout)tempnode).GetAverageLineHeight();
                                    }
                                }
                                double averageMoveValue2 = 0;
                                if (childUpdate.Count > 0)
                                {
                                    averageMoveValue2 = 2 * sumMovementValue / childUpdate.Count;

                                }
                                if (averageMoveValue2 < PageConstants.PARACHECK_Y_MIN)
                                {
                                    averageMoveValue2 = PageConstants.PARACHECK_Y_MIN;
                                }
                                delnodeList = ParagraphVerticalReflow(averageMoveValue2, node2);
                                updateNodeList.AddRange(delnodeList);

                                if (childUpdate.Count > 0)
                                {
                                    Node nextNode = childUpdate[0];
                                    double gapValue = nextNode.GetBoundingRegion().getTop() - bulletItemBound.getBottom();
                                    // The item's new bottom minus its old bottom, so the siblings
                                    // keep their old gap.
                                    averageMoveValue2 = node2.GetBoundingRegion().getBottom() + gapValue - nextNode.GetBoundingRegion().getTop();
                                    foreach (Node updatenode in childUpdate)
                                    {
                                        delnodeList = ParagraphVerticalReflow(averageMoveValue2, updatenode);
                                        updateNodeList.AddRange(delnodeList);
                                    }
                                }

                                node3.updateGeometry();
                                updateNodeList.Add(node3);
                                afterbound = new RectF((RectF)node3.GetBoundingRegion());
                            }
                            else if (node2 is Paragraph)
                            {
                                beforebound = new RectF((RectF)node2.GetBoundingRegion());
                                delnodeList = ParagraphVerticalReflow(averageMoveValue, node2);
                                updateNodeList.AddRange(delnodeList);
                                afterbound = new RectF((RectF)node2.GetBoundingRegion());
                            }
                            else if (node2 is BulletedList)
                            {
                                beforebound = new RectF((RectF)node2.GetBoundingRegion());
                                delnodeList = BulletedListVerticalReflow(averageMoveValue, node2);
                                updateNodeList.AddRange(delnodeList);
                                afterbound = new RectF((RectF)node2.GetBoundingRegion());
                            }
                        }
                        else if (rebottomBulletedList.Count > 0)
                        {

                            // The items left in rebottomBulletedList move together by twice their
                            // mean line height, and their list is updated.
                            Node nextNode = rebottomBulletedList[0].GetParent();
                            beforebound = new RectF((RectF)nextNode.GetBoundingRegion());

                            sumMovementValue = 0.0;
                            foreach (Node tempnode in rebottomBulletedList)
                            {
                                sumMovementValue += ((NodeLayout)tempnode).GetAverageLineHeight();
                            }
                            double averageMoveValue2 = 0;
                            averageMoveValue2 = 2 * sumMovementValue / rebottomBulletedList.Count;
                            if (averageMoveValue2 < PageConstants.PARACHECK_Y_MIN)
                            {
                                averageMoveValue2 = PageConstants.PARACHECK_Y_MIN;
                            }
                            foreach (Node tempnode in rebottomBulletedList)
                            {
                                delnodeList = ParagraphVerticalReflow(averageMoveValue2, tempnode);
                                updateNodeList.AddRange(delnodeList);
                            }

                            nextNode.updateGeometry();
                            updateNodeList.Add(nextNode);
                            afterbound = new RectF((RectF)nextNode.GetBoundingRegion());
                        }
                        //add reflow
                        if (updateLayout.Count > 0)
                        {
                            double beforevlaue = updateLayout[0].GetBoundingRegion().getTop() - beforebound.getBottom();
                            double currentvalue = afterbound.getBottom() - updateLayout[0].GetBoundingRegion().getTop();
                            double movementvalue = currentvalue + beforevlaue;
                            foreach (Node bulletedlist in updateLayout)
                            {
                                if (bulletedlist is BulletedList)
                                {
                                    List<Node> delnodes = BulletedListVerticalReflow(movementvalue, bulletedlist);
                                    updateNodeList.AddRange(delnodes);
                                }
                                else if (bulletedlist is Paragraph)
                                {
                                    List<Node> delnodes = ParagraphVerticalReflow(movementvalue, bulletedlist);
                                    updateNodeList.AddRange(delnodes);
                                }
                            }
                        }

                    }
                }
                else if (rifNodes.Count == 0 && currentPara == null)
                {
                    // The probe hit nothing: every root layout whose top lies below the probe's
                    // top moves down by twice their mean line height.
                    List<Node> lineToRe = new List<Node>();
                    double sumMovementValue = 0.0;
                    foreach (Node node2 in GetNodeList())
                    {

                        if (node2 is NodeLayout)
                        {

                            RectF rootNodeBound = new RectF((RectF)node2.GetBoundingRegion());
                            if ((rootNodeBound.getTop() > rectInsert_par.getTop() && rootNodeBound.getBottom() > rectInsert_par.getBottom())
                                || (rootNodeBound.getTop() > rectInsert_par.getTop() && rootNodeBound.getBottom() < rectInsert_par.getBottom()))
                            {
                                lineToRe.Add(node2);
                                sumMovementValue += ((NodeLayout)node2).GetAverageLineHeight();
                            }
                        }
                    }
                    // get a bound extend 200 to the right
                    RectF deleteRect = new RectF(rectInsert_par.getLeft(), rectInsert_par.getTop(), rectInsert_par.getRight() + 200, rectInsert_par.getBottom());
                    List<Node> tempFindNodes = GetAllNodesInRectRegion(deleteRect);

                    if (tempFindNodes.Count > 0)
                    {
                        Node tempFindNode = tempFindNodes[0];

                        if (tempFindNode is NodeLayout)
                        {
                            lineToRe.Add(tempFindNode);
                            sumMovementValue += ((NodeLayout)tempFindNode).GetAverageLineHeight();
                        }
                    }

                    if (lineToRe.Count > 0)
                    {
                        Sort(lineToRe);
                        double averageMoveValue = 2 * sumMovementValue / lineToRe.Count;
                        if (averageMoveValue < PageConstants.PARACHECK_Y_MIN) averageMoveValue = PageConstants.PARACHECK_Y_MIN;
                        foreach (Node node2 in lineToRe)
                        {
                            if (node2 is BulletedList)
                            {
                                delnodeList = BulletedListVerticalReflow(averageMoveValue, node2);
                                updateNodeList.AddRange(delnodeList);
                            }
                            else if (node2 is Paragraph)
                            {
                                delnodeList = ParagraphVerticalReflow(averageMoveValue, node2);
                                updateNodeList.AddRange(delnodeList);
                            }
                        }
                    }

                }
            }

            // Removals, updates and additions each go out as one batch.
            if (removeNodeList.Count > 0 && Settings.GetInstance().DoesNotHaveLeadingQuote)
            {
                m_PageUpdateObserver.NodeRemoved(removeNodeList);
            }
            if (updateNodeList.Count > 0)
            {
                m_PageUpdateObserver.NodeUpdated(updateNodeList);
            }
            if (addNodeList.Count > 0)
            {
                m_PageUpdateObserver.NodeAdded(addNodeList);
            }
        }

        #region private functions

        private List<Node> getNodesInLayout(Node n, bool incluePara, bool includeStrokeNode)
        {
            // A node that is not a layout gives an empty list.
            List<Node> ret = new List<Node>();
            if (n is NodeLayout)
            {
                ret.AddRange(((NodeLayout)n).getAllNodes(incluePara, includeStrokeNode));
            }
            return ret;
        }

        // This function sorts a list of nodes
        private void Sort(List<Node> nodelist)
        {

            List<NodeLayout> nodeLayoutList = new List<NodeLayout>();
            foreach (Node node in nodelist)
            {
                if (node is NodeLayout)
                {
                    nodeLayoutList.Add((NodeLayout)node);
                }
            }
            foreach (NodeLayout node in nodeLayoutList)
            {
                nodelist.Remove(node);
            }
            nodeLayoutList.Sort(delegate(NodeLayout lhs, NodeLayout rhs)
            {
                BoundingRegion lhs_br = lhs.GetBoundingRegion();
                BoundingRegion rhs_br = rhs.GetBoundingRegion();
                if (lhs.CalculateBaseline() > rhs.CalculateBaseline())
                {
                    return 1;
                }
                else if (lhs.CalculateBaseline() < rhs.CalculateBaseline())
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
            );
            nodelist.AddRange(nodeLayoutList);
        }

        // This function sorts a list of stroke nodes
        private void SortStroke(List<StrokeNode> strokenodelist)
        {
            // Oldest timestamp first; this is the order GenerateRecognitionRequest hands strokes
            // out in.
            strokenodelist.Sort(
                delegate(StrokeNode lhs, StrokeNode rhs)
                {
                    long lhstimestap = lhs.GetTimeStamp();
                    long rhstimestap = rhs.GetTimeStamp();
                    if (lhstimestap < rhstimestap)
                    {
                        return -1;
                    }
                    else
                        if (lhstimestap > rhstimestap)
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                }
                                );
        }

        // This function gets the children in a rect region
        private List<Node> getChildrenInRect(Node n, RectF rect)
        {
            // Pre-order: a node comes before its descendants, and children are searched even when
            // their parent's box misses the rect.
            List<Node> ret = new List<Node>();
            if (RectF.intersects((RectF)n.GetBoundingRegion(), rect))
            {
                ret.Add(n);
            }
            foreach (Node childNode in n.GetChildren())
            {
                ret.AddRange(getChildrenInRect(childNode, rect));
            }
            return ret;
        }

        //can not add by root
        private void inkWordDelete(Dictionary<Node, List<InkWord>> inkWordDeleteDic, ref List<Node> removeNodeList, ref List<Node> updateNodeList)
        {
            bool auto_Reflow = Settings.GetInstance().DeleteAutoReflow;
            List<Node> sortedParents = inkWordDeleteDic.Keys.ToList<Node>();
            Sort(sortedParents);
            //remove the strokenode, the inkword,if it is the inkline or paragraph is empty,remove it  ,then reflow
            foreach (NodeLayout parent2 in sortedParents)
            {
                List<InkWord> currentInkWordList;
                inkWordDeleteDic.TryGetValue(parent2, out currentInkWordList);
                if (currentInkWordList != null)
                {
                    if (auto_Reflow)// for auto Reflow 
                    {
                        // for the object if the object is paragraph ,which means containing its lines, before delete 
                        //Parent bound,and childbound.for information when it is move
                        if (parent2 is Paragraph)
                        {
                            // Bounds are taken before the words go, so the paragraph's growth or
                            // shrinkage can be measured afterwards.
                            parent2.Sort();
                            RectF beforeDeletePara = new RectF((RectF)parent2.GetBoundingRegion());
                            RectF beforeDeleteParaParent = new RectF(beforeDeletePara);

                            Node para = parent2.GetParent();
                            if (para != null)
                            {
                                beforeDeleteParaParent = new RectF((RectF)para.GetBoundingRegion());
                            }
                            // call for real reflow.Especially the paragraph,include the horizontal reflow and vertical reflow(in normal line spcing)
                            List<Node> updatesNodes = ((Paragraph)parent2).DeleteReflowWords(currentInkWordList);
                            // save node to update
                            updateNodeList.AddRange(updatesNodes);
                            // cut stroke node and inkword
                            foreach (InkWord iw in currentInkWordList)
                            {
                                List<Node> strokeinB = iw.GetChildren();
                                foreach (Node strokeNodeTempinB in strokeinB)
                                {
                                    if (strokeNodeTempinB is StrokeNode)
                                    {
                                        //add the stroke node in ineword List need to delete
                                        removeNodeList.Add(strokeNodeTempinB);
                                        if (m_NodeList.Contains(strokeNodeTempinB))
                                        {
                                            m_NodeList.Remove(strokeNodeTempinB);
                                        }
                                    }
                                }
                                // add the inkword
                                removeNodeList.Add(iw);
                            }

                            //handing the remaining empty parent which contain no children after reflow.
                            List<Node> childlist = parent2.GetChildren();
                            foreach (Node child in childlist)// for check the Folder has sub-node or not
                            {
                                // Lines that the reflow left empty are dropped from the paragraph.
                                if (child != null && child.GetChildren().Count == 0)   // if  no sub-node remove
                                {
                                    parent2.RemoveChild(child);
                                    removeNodeList.Add(child);
                                }
                            }
                            List<Node> page_firs_buffer = new List<Node>();      // buffer for bound within a fixed par when it moving up
                            List<Node> page_second_buffer = new List<Node>();    // buffer for bound within a fixed par when it moving down

                            List<Node> layoutnodelist = GetNodeList();
                            if (para != null)
                            {
                                // remove if it is node layout
                                layoutnodelist.Remove(para);
                            }
                            else
                            {
                                layoutnodelist.Remove(parent2);
                            }
                            foreach (Node layout in layoutnodelist)
                            {
                                if (layout is NodeLayout)
                                {
                                    RectF layoutrectF = new RectF((RectF)layout.GetBoundingRegion());
                                    // Other root layouts are split into those fully below and
                                    // those fully above the paragraph, or its list, as it stood
                                    // before the deletion.
                                    if (layoutrectF.getTop() > beforeDeleteParaParent.getTop() && layoutrectF.getBottom() > beforeDeleteParaParent.getBottom())
                                    {
                                        page_second_buffer.Add(layout);
                                    }
                                    else if (layoutrectF.getTop() < beforeDeleteParaParent.getTop() && layoutrectF.getBottom() < beforeDeleteParaParent.getBottom())
                                    {
                                        page_firs_buffer.Add(layout);
                                    }
                                }
                            }


                            if (page_firs_buffer.Count > 0)
                            {
                                Sort(page_firs_buffer);
                            }
                            if (page_second_buffer.Count > 0)
                            {
                                Sort(page_second_buffer);
                            }
                            if (parent2.GetChildren().Count > 0)
                            {
                                parent2.updateGeometry();
                                updateNodeList.Add(parent2);
                                BoundingRegion afterDeletePara = parent2.GetBoundingRegion();
                                if (para != null)
                                {
                                    //  update the old para list
                                    List<Node> paragraphlist = para.GetChildren();
                                    if (paragraphlist.Contains(parent2))
                                    {
                                        paragraphlist.Remove(parent2);
                                    }
                                    List<Node> upMoveParaList = new List<Node>();
                                    List<Node> downMoveParaList = new List<Node>();
                                    foreach (Node layout in paragraphlist)
                                    {
                                        RectF layoutrectF = new RectF((RectF)layout.GetBoundingRegion());
                                        if (layoutrectF.getTop() > beforeDeletePara.getTop() && layoutrectF.getBottom() > beforeDeletePara.getBottom())
                                        {
                                            downMoveParaList.Add(layout);
                                        }
                                        else if (layoutrectF.getTop() < beforeDeletePara.getTop() && layoutrectF.getBottom() < beforeDeletePara.getBottom())
                                        {
                                            upMoveParaList.Add(layout);
                                        }
                                    }

                                    if (upMoveParaList.Count > 0)
                                    {
                                        Node lay = upMoveParaList[upMoveParaList.Count - 1];
                                        RectF layoutrectf = new RectF((RectF)lay.GetBoundingRegion());
                                        if (layoutrectf.getBottom() >= afterDeletePara.getTop())
                                        {
                                            // The two parts add up to the old top minus the new
                                            // top, which puts the item back at its old top.
                                            // Example: old top 200 and new top 180 give a move of
                                            // 20.
                                            double beforevlaue = beforeDeletePara.getTop() - layoutrectf.getBottom();
                                            double currentvalue = layoutrectf.getBottom() - afterDeletePara.getTop();
                                            double movementvalue = currentvalue + beforevlaue;
                                            List<Node> deleteNodes = ParagraphVerticalReflow(movementvalue, parent2);
                                            updateNodeList.AddRange(deleteNodes);
                                        }
                                    }

                                    if (downMoveParaList.Count > 0)
                                    {
                                        Node lay = downMoveParaList[0];
                                        RectF layoutrectf = new RectF((RectF)lay.GetBoundingRegion());
                                        if (layoutrectf.getTop() <= afterDeletePara.getBottom())
                                        {
                                            double beforevlaue = layoutrectf.getTop() - beforeDeletePara.getBottom();
                                            // The new bottom minus the old bottom; items below
                                            // move only when the first of them now overlaps the
                                            // item.
                                            double currentvalue = afterDeletePara.getBottom() - layoutrectf.getTop();
                                            double movementvalue = currentvalue + beforevlaue;
                                            foreach (Node test in downMoveParaList)
                                            {
                                                List<Node> deleteNodes = ParagraphVerticalReflow(movementvalue, test);
                                                updateNodeList.AddRange(deleteNodes);
                                            }
                                        }
                                    }
                                    para.updateGeometry();
                                    updateNodeList.Add(para);
                                }
                                // layouts above the paragraph
                                if (page_firs_buffer.Count > 0)
                                {
                                    if (para != null)
                                    {
                                        afterDeletePara = para.GetBoundingRegion();
                                    }
                                    Node lay = page_firs_buffer[page_firs_buffer.Count - 1];
                                    RectF layoutrectf = new RectF((RectF)lay.GetBoundingRegion());
                                    if (layoutrectf.getBottom() >= afterDeletePara.getTop())
                                    {
                                        // The old top of the paragraph, or of its list, minus the
                                        // new top; this is applied only when the nearest layout
                                        // above now overlaps.
                                        double beforevlaue = beforeDeleteParaParent.getTop() - layoutrectf.getBottom();
                                        double currentvalue = layoutrectf.getBottom() - afterDeletePara.getTop();
                                        double movementvalue = currentvalue + beforevlaue;
                                        if (para == null)
                                        {
                                            List<Node> deleteNodes = ParagraphVerticalReflow(movementvalue, parent2);
                                            updateNodeList.AddRange(deleteNodes);
                                        }
                                        else
                                        {
                                            List<Node> deleteNodes2 = BulletedListVerticalReflow(movementvalue, para);
                                            updateNodeList.AddRange(deleteNodes2);
                                        }
                                    }
                                }
                                // layouts below the paragraph
                                if (page_second_buffer.Count > 0)
                                {
                                    if (para != null)
                                    {
                                        afterDeletePara = para.GetBoundingRegion();
                                    }
                                    Node lay = page_second_buffer[0];
                                    RectF layoutrectf = new RectF((RectF)lay.GetBoundingRegion());
                                    if (layoutrectf.getTop() <= afterDeletePara.getBottom())
                                    {
                                        double beforevlaue = layoutrectf.getTop() - beforeDeleteParaParent.getBottom();
                                        double currentvalue = afterDeletePara.getBottom() - layoutrectf.getTop();
                                        double movementvalue = currentvalue + beforevlaue;
                                        foreach (Node layout in page_second_buffer)
                                        {
                                            if (layout is Paragraph)
                                            {
                                                List<Node> deleteNodes = ParagraphVerticalReflow(movementvalue, layout);
                                                updateNodeList.AddRange(deleteNodes);
                                            }
                                            else if (layout is BulletedList)
                                            {
                                                List<Node> deleteNodes2 = BulletedListVerticalReflow(movementvalue, layout);
                                                updateNodeList.AddRange(deleteNodes2);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Nothing is left in the paragraph, so it is removed.
                                if (para != null)
                                {
                                    para.RemoveChild(parent2);
                                    removeNodeList.Add(parent2);

                                    List<Node> paragraphlist = para.GetChildren();
                                    // reflow node behind para
                                    if (paragraphlist.Count > 0)
                                    {
                                        List<Node> downMoveParaList = new List<Node>();
                                        foreach (Node layout in paragraphlist)
                                        {
                                            RectF layoutrectF = new RectF((RectF)layout.GetBoundingRegion());
                                            if (layoutrectF.getTop() > beforeDeletePara.getTop() && layoutrectF.getBottom() > beforeDeletePara.getBottom())
                                            {
                                                downMoveParaList.Add(layout);
                                            }
                                        }
                                        //direct choose the first one to move
                                        if (downMoveParaList.Count > 0)
                                        {
                                            Node lay = downMoveParaList[0];
                                            RectF layoutrectf = new RectF((RectF)lay.GetBoundingRegion());
                                            // Items below move up so the first of them takes the
                                            // removed item's top. Example: removed top 200 and
                                            // next top 320 give −120.
                                            double movementvalue = beforeDeletePara.getTop() - layoutrectf.getTop();
                                            foreach (Node layout in downMoveParaList)
                                            {
                                                List<Node> deleteNodes = ParagraphVerticalReflow(movementvalue, layout);
                                                updateNodeList.AddRange(deleteNodes);
                                            }
                                        }
                                        para.updateGeometry();
                                        updateNodeList.Add(para);
                                    }
                                    else
                                    {
                                        if (m_NodeList.Contains(para))
                                        {
                                            m_NodeList.Remove(para);
                                        }
                                        // The list lost its last item, so it is removed and the
                                        // root layouts below move up into its place.
                                        removeNodeList.Add(para);
                                        //reflow node behind para
                                        if (page_second_buffer.Count > 0)
                                        {
                                            Node lay = page_second_buffer[0];
                                            RectF layoutrectf = new RectF((RectF)lay.GetBoundingRegion());
                                            double movementvalue = beforeDeleteParaParent.getTop() - layoutrectf.getTop();
                                            foreach (Node layout in page_second_buffer)
                                            {
                                                if (layout is Paragraph)
                                                {
                                                    List<Node> deleteNodes = ParagraphVerticalReflow(movementvalue, layout);
                                                    updateNodeList.AddRange(deleteNodes);
                                                }
                                                else if (layout is BulletedList)
                                                {
                                                    List<Node> deleteNodes2 = BulletedListVerticalReflow(movementvalue, layout);
                                                    updateNodeList.AddRange(deleteNodes2);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (m_NodeList.Contains(parent2))
                                    {
                                        m_NodeList.Remove(parent2);
                                    }
                                    // A root paragraph left empty is removed, and the layouts
                                    // below move up so the first of them takes its old top.
                                    removeNodeList.Add(parent2);
                                    //reflow node behind para
                                    if (page_second_buffer.Count > 0)
                                    {
                                        Node lay = page_second_buffer[0];
                                        RectF layoutrectf = new RectF((RectF)lay.GetBoundingRegion());
                                        double movementvalue = beforeDeletePara.getTop() - layoutrectf.getTop();
                                        foreach (Node layout in page_second_buffer)
                                        {
                                            if (layout is Paragraph)
                                            {
                                                List<Node> deleteNodes = ParagraphVerticalReflow(movementvalue, layout);
                                                updateNodeList.AddRange(deleteNodes);
                                            }
                                            else if (layout is BulletedList)
                                            {
                                                List<Node> deleteNodes2 = BulletedListVerticalReflow(movementvalue, layout);
                                                updateNodeList.AddRange(deleteNodes2);
                                            }
                                        }
                                    }
                                }

                            }
                        }

                    }
                    else
                    {
                        // Without reflow, each word's strokes and the word itself are removed, and
                        // the lines they sat in are collected for a check below.
                        List<Node> ReJudgeList = new List<Node>();//save the list that need to rejudge.
                        foreach (InkWord iw in currentInkWordList)
                        {
                            // remove the stroke via the inkword
                            List<Node> strokeInIw = iw.GetChildren();
                            foreach (Node childTemp3 in strokeInIw)
                            {
                                if (childTemp3 is StrokeNode)
                                {
                                    //add the stroke node in ineword List need to delete
                                    removeNodeList.Add(childTemp3);
                                    if (m_NodeList.Contains(childTemp3))
                                    {
                                        m_NodeList.Remove(childTemp3);
                                    }
                                }
                            }
                            Node Tempparent = iw.GetParent();
                            //add to the rejudge node list
                            if (Tempparent != null && !ReJudgeList.Contains(Tempparent))
                            {
                                ReJudgeList.Add(Tempparent);
                            }
                            //delete the InkWord
                            iw.onDelete();
                            removeNodeList.Add(iw);
                        }
                        foreach (Node undoList in ReJudgeList)
                        {
                            // Lines that still have words are updated; empty lines are detached
                            // from the paragraph.
                            if (undoList != null && undoList.GetChildren().Count > 0)
                            {
                                undoList.updateGeometry();
                                updateNodeList.Add(undoList);
                            }
                            else if (undoList != null && undoList.GetChildren().Count == 0)
                            {
                                //remove this child from parent if parent has no child to show empty
                                ((NodeLayout)parent2).RemoveChild(undoList);
                                removeNodeList.Add(undoList);
                            }
                        }//then for loop,if the one's child still has node update it.
                        // A paragraph with lines left is updated together with its list. An empty
                        // one is removed, and its list is removed too if that leaves the list
                        // empty.
                        if (((NodeLayout)parent2).GetChildren().Count > 0)
                        {
                            parent2.updateGeometry();
                            updateNodeList.Add(parent2);
                            Node parentOfParent = ((NodeLayout)parent2).GetParent();

                            if (parentOfParent != null)
                            {
                                parentOfParent.updateGeometry();
                                updateNodeList.Add(parentOfParent);
                            }

                        }
                        else
                        {

                            Node parentOfParent = ((NodeLayout)parent2).GetParent();
                            if (parentOfParent != null)
                            {
                                parentOfParent.RemoveChild(parent2);
                                removeNodeList.Add((Node)parent2);
                                if (parentOfParent.HasNoChildren())
                                {
                                    if (m_NodeList.Contains(parentOfParent))
                                    {
                                        m_NodeList.Remove(parentOfParent);
                                    }
                                    removeNodeList.Add(parentOfParent);
                                }
                                else
                                {
                                    parentOfParent.updateGeometry();
                                    updateNodeList.Add(parentOfParent);
                                }
                            }
                            else
                            {
                                if (m_NodeList.Contains(parent2))
                                {
                                    m_NodeList.Remove(parent2);
                                }
                                removeNodeList.Add(parent2);
                            }

                        }
                    }
                }

            }
        }

        // This function handles the case where we delete one stroke.
        private void strokeNodeDelete(List<Node> strokeNodeDeleteList, ref List<Node> removeNodeList, ref List<Node> updateNodeList)
        {
            List<Node> addList = new List<Node>();
            List<InkNode> updateInkNodeList = new List<InkNode>();
            bool auto_Reflow = Settings.GetInstance().DeleteAutoReflow;
            Dictionary<Node, List<InkWord>> inkWordDeleteDic = new Dictionary<Node, List<InkWord>>();
            InkWord deleteReflowWord = new InkWord();
            Node parenTempOfstrokenode = null;
            // Starts true and is only ever set to false, here or in the loop below.
            bool deletstrokenodeflag = true;     // because in for loop wont jude the flag enough early

            //save those  strokenode relevant strokenodes
            List<Node> realNode = new List<Node>();
            foreach (Node delNode in strokeNodeDeleteList)
            {
                if (delNode is StrokeNode)
                {
                    parenTempOfstrokenode = delNode.GetParent();
                    // get parent of strokenode, for instance word.
                    if (parenTempOfstrokenode != null)
                    {
                        if (auto_Reflow)
                        {
                            //get whole strokenode in the inkword
                            parenTempOfstrokenode.Sort();
                            realNode = parenTempOfstrokenode.GetChildren();
                            if (realNode[0].Equals(delNode))
                            {
                                deletstrokenodeflag = false;
                            }
                            else if (realNode[realNode.Count - 1].Equals(delNode))
                            {
                                deletstrokenodeflag = false;
                                // The setting is raised while the last stroke of a word is
                                // reflowed, and lowered once inkWordDelete has run.
                                Settings.GetInstance().M_isStrokeReflow = true;
                            }

                            if (deletstrokenodeflag == false)
                            {
                                Node lineNode = parenTempOfstrokenode.GetParent();
                                if (lineNode != null)
                                {
                                    Node paraNode = lineNode.GetParent();
                                    if (paraNode != null)
                                    {
                                        deleteReflowWord.AddChild((StrokeNode)delNode, -1);
                                        // Only when the last stroke of the input is reached is the
                                        // gathered word inserted into the line: before the
                                        // original word for a leading stroke, after it for a
                                        // trailing one. It is then registered for deletion under
                                        // its paragraph.
                                        if (strokeNodeDeleteList[strokeNodeDeleteList.Count - 1].Equals(delNode))
                                        {
                                            int index = lineNode.GetChildren().IndexOf(parenTempOfstrokenode);
                                            if (index != -1)
                                            {
                                                if (realNode[0].Equals(delNode))
                                                {
                                                    lineNode.AddChild(deleteReflowWord, index);
                                                }
                                                else
                                                {
                                                    lineNode.AddChild(deleteReflowWord, index + 1);
                                                }
                                            }
                                            if (inkWordDeleteDic.ContainsKey((NodeLayout)paraNode))
                                            {
                                                List<InkWord> words = null;
                                                inkWordDeleteDic.TryGetValue((NodeLayout)paraNode, out words);
                                                if (words != null)
                                                {
                                                    if (!(words.Contains(deleteReflowWord)))
                                                    {
                                                        words.Add(deleteReflowWord);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                List<InkWord> words = new List<InkWord>();
                                                words.Add(deleteReflowWord);
                                                inkWordDeleteDic.Add((NodeLayout)paraNode, words);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (deletstrokenodeflag == true)
                    {
                        ((StrokeNode)delNode).delete();
                        if (!removeNodeList.Contains(delNode)) // prevent strokenode removed multiple times
                        {
                            removeNodeList.Add(delNode);
                        }
                    }
                    // If has no parent, remove directly.
                    if (parenTempOfstrokenode == null)
                    {
                        if (m_NodeList.Contains(delNode))
                        {
                            m_NodeList.Remove(delNode);
                        }
                    }
                    //remove the strokeNode from its parent if it has parent
                    if (parenTempOfstrokenode != null)
                    {
                        if (parenTempOfstrokenode is InkNode)
                        {
                            // The stroke leaves its parent in every case, and the parent is queued
                            // to be dissolved below.
                            parenTempOfstrokenode.RemoveChild(delNode);
                            if (!updateInkNodeList.Contains<Node>(parenTempOfstrokenode))
                                updateInkNodeList.Add((InkNode)parenTempOfstrokenode);
                        }

                    }
                }
            }
            if (deletstrokenodeflag == false)
            {
                // Runs the reflow deletion for the gathered word, then lowers the setting again.
                inkWordDelete(inkWordDeleteDic, ref removeNodeList, ref updateNodeList);
                Settings.GetInstance().M_isStrokeReflow = false;
            }
            foreach (InkNode updateNode in updateInkNodeList)
            {
                // update the inknode Geometry remove add the empty inknode to update list
                updateNode.updateGeometry();
                Node parent = updateNode.GetParent();
                //release stroke node from deleted node
                foreach (Node child in updateNode.GetChildren())
                {
                    // The word's remaining strokes are released from it; they rejoin m_NodeList as
                    // loose strokes further down, so recognition will see them again.
                    child.SetParent(null);
                }
                //dont call remove child for inkNode, because we want to keep its children
                addList.AddRange(updateNode.GetChildren());
                updateNode.onDelete();
                removeNodeList.Add(updateNode);
                //for loop parent nodes for updategometery
                if (parent != null && parent.GetChildren().Count > 0)
                {
                    parent.updateGeometry();
                    if (!updateNodeList.Contains(parent))
                    {
                        updateNodeList.Add(parent);
                    }

                    Node parentOfParent = parent.GetParent();
                    if (parentOfParent != null)
                    {
                        parentOfParent.updateGeometry();
                        if (!updateNodeList.Contains(parentOfParent))
                        {
                            updateNodeList.Add(parentOfParent);
                        }
                        Node upperParentOfParent = parentOfParent.GetParent();
                        if (upperParentOfParent != null)
                        {
                            upperParentOfParent.updateGeometry();
                            if (!updateNodeList.Contains(upperParentOfParent))
                            {
                                updateNodeList.Add(upperParentOfParent);
                            }
                        }
                    }

                }
                else if (parent != null && parent.GetChildren().Count == 0)
                {
                    // A line left empty is removed from its paragraph, and an emptied paragraph
                    // from its list or from the root. A list left with no children is dropped from
                    // the page, and the observer is told to remove its graphic at once.
                    Node parentOfParent = parent.GetParent();

                    parentOfParent.RemoveChild(parent);
                    removeNodeList.Add(parent);
                    if (parentOfParent.GetChildren().Count > 0)
                    {
                        parentOfParent.updateGeometry();
                        updateNodeList.Add(parentOfParent);
                        Node uppParentOfParent = parentOfParent.GetParent();
                        if (uppParentOfParent != null)
                        {
                            uppParentOfParent.updateGeometry();
                            updateNodeList.Add(uppParentOfParent);
                        }
                    }
                    else
                    {
                        removeNodeList.Add(parentOfParent);
                        Node parentOfParent22 = parentOfParent.GetParent();
                        if (parentOfParent22 != null)
                        {
                            parentOfParent22.RemoveChild(parentOfParent);
                            if (parentOfParent22.HasNoChildren())
                            {
                                m_NodeList.Remove(parentOfParent22);
                                m_PageUpdateObserver.RemoveGraphic(parentOfParent22);
                                removeNodeList.Add(parentOfParent22);
                            }
                            else
                            {
                                parentOfParent22.updateGeometry();
                                updateNodeList.Add(parentOfParent22);
                            }
                        }
                        else if (m_NodeList.Contains(parentOfParent))
                        {
                            m_NodeList.Remove(parentOfParent);
                        }


                    }
                }
                if (parent != null)
                {
                    parent.Sort();
                }
            }
            // readd the strokes to the root list
            if (addList.Count > 0)
            {
                // The released strokes are added as roots once each, at the end of the list,
                // without sorting.
                foreach (Node foradd in addList)
                {
                    if (!m_NodeList.Contains(foradd))
                    {
                        m_NodeList.Add(foradd);
                    }
                }
            }
        }

        // for other layout only is Paragraph or BulletedList
        private List<Node> ParagraphVerticalReflow(double reflowValue, Node reflowNode)
        {
            // Moves a Paragraph, or a single TextLine, vertically by reflowValue; positive values
            // move toward larger y, which this class treats as further down. It returns every
            // moved stroke and every re-measured container for the caller's update notice. Other
            // node types give an empty list.
            List<Node> returnNodes = new List<Node>();
            if (reflowNode is Paragraph)
            {
                List<Node> supNodeList1 = reflowNode.GetChildren();
                foreach (Node midNode in supNodeList1)
                {
                    List<Node> subNodeList2 = midNode.GetChildren();
                    foreach (Node subNode in subNodeList2)
                    {
                        List<Node> subNodeList1 = subNode.GetChildren();
                        foreach (Node node in subNodeList1)
                        {
                            if (node is StrokeNode)
                            {
                                node.Offset(0, reflowValue);
                                returnNodes.Add(node);
                            }
                        }
                        subNode.updateGeometry();
                        returnNodes.Add(subNode);
                    }
                    midNode.updateGeometry();
                    returnNodes.Add(midNode);
                }
                reflowNode.updateGeometry();
                returnNodes.Add(reflowNode);
            }
            else if (reflowNode is TextLine)
            {
                List<Node> subNodeList2 = reflowNode.GetChildren();
                foreach (Node subNode in subNodeList2)
                {
                    List<Node> subNodeList1 = subNode.GetChildren();
                    foreach (Node node in subNodeList1)
                    {
                        if (node is StrokeNode)
                        {
                            node.Offset(0, reflowValue);
                            returnNodes.Add(node);
                        }
                    }
                    subNode.updateGeometry();
                    returnNodes.Add(subNode);
                }
                reflowNode.updateGeometry();
                returnNodes.Add(reflowNode);

            }
            return returnNodes;
        }

        private List<Node> BulletedListVerticalReflow(double reflowValue, Node reflowBulletedList)
        {
            // The four-level version: list, items, lines, words, then strokes, each level
            // re-measured from the inside out after its strokes move. A node that is not a
            // BulletedList gives an empty list.
            List<Node> returnNodes = new List<Node>();
            // only for bulletedlist
            if (reflowBulletedList is BulletedList)
            {
                List<Node> NodeList4 = reflowBulletedList.GetChildren();
                foreach (Node node4 in NodeList4)
                {
                    List<Node> NodeList3 = node4.GetChildren();
                    foreach (Node node3 in NodeList3)
                    {
                        List<Node> NodeList2 = node3.GetChildren();
                        foreach (Node node2 in NodeList2)
                        {
                            List<Node> NodeList1 = node2.GetChildren();
                            foreach (Node node1 in NodeList1)
                            {
                                if (node1 is StrokeNode)
                                {
                                    node1.Offset(0, reflowValue);
                                    returnNodes.Add(node1);
                                }
                            }
                            node2.updateGeometry();
                            returnNodes.Add(node2);
                        }
                        node3.updateGeometry();
                        returnNodes.Add(node3);
                    }
                    node4.updateGeometry();
                    returnNodes.Add(node4);
                }
                reflowBulletedList.updateGeometry();
                returnNodes.Add(reflowBulletedList);
            }
            return returnNodes;
        }

        /// <summary>
        /// Lays reflowWords out as new lines under currentPara. The first line starts
        /// DEFAULT_LINE_SPACING below the paragraph's bottom, at its left edge, and each line holds
        /// the words that fit before the wall. The list passed in is emptied, and the new lines are
        /// returned for the caller to attach.
        /// </summary>
        private List<Node> InsertReflowAddNewLine(Node currentPara, List<Node> reflowWords, ref List<Node> updateNodeList)
        {
            List<Node> NewNodeList = new List<Node>();
            RectF currentParaBound = new RectF((RectF)currentPara.GetBoundingRegion());
            Point rightWallEdge = Settings.GetInstance().PageRightMargin;
            double rightWall = rightWallEdge.X;
            double recoIRight = currentParaBound.getLeft() + ((Paragraph)currentPara).MaxParagraphWidth;
            // The same wall as in InsertSpace: the further of the page margin and the paragraph's
            // left plus its maximum width.
            double currentRightWall = (recoIRight > rightWall) ? recoIRight : rightWall;

            currentPara.updateGeometry();
            RectF curRectInser_par = new RectF((RectF)currentPara.GetBoundingRegion());
            Point loc = new Point(curRectInser_par.getLeft(), curRectInser_par.getBottom() + PageConstants.DEFAULT_LINE_SPACING);
            while (reflowWords.Count != 0)
            {
                List<InkNode> reflowWordSameLines = new List<InkNode>();
                bool isLocFind = false;
                RectF beforeWord = null;
                while (!isLocFind && reflowWords.Count != 0)
                {
                    Node reflowWord = reflowWords[0];
                    RectF currentWordRect = new RectF((RectF)reflowWord.GetBoundingRegion());
                    RectF afterWordMove = new RectF(currentWordRect);


                    if (beforeWord != null)
                    {
                        // Each word after the first keeps its old gap to the previous word, or
                        // gets InsertSpaceWidth where that gap is not positive. It sits right of
                        // the last placed word, with its baseline aligned to that word's.
                        double spaceWidth = ((currentWordRect.getLeft() - beforeWord.getRight()) > 0) ? (currentWordRect.getLeft() - beforeWord.getRight()) : Settings.GetInstance().InsertSpaceWidth;
                        Node line2 = reflowWordSameLines[reflowWordSameLines.Count - 1];
                        double baseLineTemp = line2.GetBaseline();
                        loc.X = (line2.GetBoundingRegion().getRight() + spaceWidth);
                        double MovementValue2 = reflowWord.GetBaseline() - baseLineTemp;
                        loc.Y = currentWordRect.getTop() - MovementValue2;
                    }
                    afterWordMove.offsetTo(loc.X, loc.Y);
                    // A word that does not fit closes the current line. It is not removed, and it
                    // starts the next line; the first word of a line is placed even when it is
                    // wider than the line.
                    if (afterWordMove.getRight() > currentRightWall && reflowWordSameLines.Count > 0)
                    {
                        isLocFind = true;   //break
                        continue;
                    }
                    else
                    {
                        double movex = afterWordMove.getCenterX() - currentWordRect.getCenterX();
                        double movey = (afterWordMove.getTop() - currentWordRect.getTop());
                        List<Node> strokenodes = reflowWord.GetChildren();
                        foreach (Node node in strokenodes)
                        {
                            if (node is StrokeNode)
                            {
                                node.Offset(movex, movey);
                                updateNodeList.Add(node);
                            }
                        }
                        // Words are cast to InkWord below, so the list is expected to hold only
                        // InkWords.
                        reflowWord.updateGeometry();
                        updateNodeList.Add(reflowWord);

                        beforeWord = new RectF(currentWordRect);
                        reflowWordSameLines.Add((InkWord)reflowWord);
                        reflowWords.Remove(reflowWord);
                    }
                }
                if (reflowWordSameLines.Count > 0)
                {
                    // A line is made from the words that fit, or from one word wider than the line.
                    TextLine newInKLine = new TextLine(reflowWordSameLines);
                    NewNodeList.Add(newInKLine);
                    // The next line starts at the paragraph's left, DEFAULT_LINE_SPACING below the
                    // line just built.
                    loc.X = curRectInser_par.getLeft();
                    loc.Y = newInKLine.GetBoundingRegion().getBottom() + PageConstants.DEFAULT_LINE_SPACING;
                }
            }
            return NewNodeList;
        }

        private void AddNodeReflow(Node newNode)
        {
            // Reacts to a new loose stroke. Near the start of a word in a line it opens a space in
            // that line. Near the top of a line or item below, it pushes those down by
            // DEFAULT_LINE_SPACING. It also moves the root layouts below by how much the touched
            // layout grew.
            List<Node> updateNodeList = new List<Node>();
            Node orgindnewnode = newNode;
            RectF boundOfnewNode = new RectF((RectF)newNode.GetBoundingRegion());
            RectF cloneFornewNode = new RectF(boundOfnewNode);
            List<Node> findNodes = GetAllNodesInRectRegion(boundOfnewNode);

            // The new stroke is already a root, so it would find itself first; removing it keeps
            // element 0 on the layout it landed on.
            if (findNodes.Contains(newNode))   // this is very important.especially test for eraser and the para is empty
            {
                findNodes.Remove(newNode);
            }

            if (findNodes.Count > 0 && findNodes[0] is NodeLayout)
            {
                Node firstFoundNode = findNodes[0];
                orgindnewnode = firstFoundNode;
                cloneFornewNode = new RectF((RectF)firstFoundNode.GetBoundingRegion());
                Node currentNode = null;
                if (firstFoundNode is BulletedList)
                {
                    List<Node> findChild = firstFoundNode.GetChildren();

                    foreach (Node childTemp in findChild)
                    {
                        RectF childRect = new RectF((RectF)childTemp.GetBoundingRegion());

                        // Finds the item the stroke touches, or the item whose band from the
                        // list's left edge reaches it.
                        if (childRect.intersect(boundOfnewNode))
                        {
                            currentNode = childTemp;
                            break;
                        }
                        BoundingRegion bulletBound = firstFoundNode.GetBoundingRegion();
                        RectF childRectFromBullet = new RectF(bulletBound.getLeft(), childRect.getTop(), childRect.getRight(), childRect.getBottom());
                        if (childRectFromBullet.intersect(boundOfnewNode))
                        {
                            currentNode = childTemp;
                            break;
                        }
                        else
                        {

                            if (childRect.getTop() > boundOfnewNode.getTop() && childRect.getBottom() > boundOfnewNode.getBottom())
                            {
                                int index = findChild.IndexOf(childTemp);
                                List<Node> delnodeList = findChild.GetRange(index, findChild.Count - index);
                                double movelineValue2 = delnodeList[0].GetBoundingRegion().getTop() - boundOfnewNode.getBottom();
                                // The first item below the stroke, if its gap to the stroke is
                                // between 15 and 80, moves down by DEFAULT_LINE_SPACING together
                                // with all later items. Either way the search ends at that item.
                                if (movelineValue2 > 15 && movelineValue2 < 80)
                                {
                                    double movementvalue = PageConstants.DEFAULT_LINE_SPACING;

                                    foreach (Node tempnode in delnodeList)
                                    {
                                        List<Node> delnodeList2 = ParagraphVerticalReflow(movementvalue, tempnode);
                                        updateNodeList.AddRange(delnodeList2);
                                    }

                                    firstFoundNode.updateGeometry();
                                    updateNodeList.Add(firstFoundNode);
                                }
                                break;
                            }
                        }
                    }

                }
                else if (firstFoundNode is Paragraph)
                {
                    currentNode = firstFoundNode;
                }

                if (currentNode != null)
                {

                    RectF currentBoundOfchild = new RectF((RectF)currentNode.GetBoundingRegion());
                    List<Node> inputlines = currentNode.GetChildren();
                    foreach (Node line in inputlines)
                    {
                        BoundingRegion lineBound = line.GetBoundingRegion();
                        // Each line's band is widened 80 to the left and 10 to the right of the
                        // item, so strokes written just beside a line still count as on it.
                        RectF newBoundOfLines = new RectF(currentBoundOfchild.getLeft() - 80, lineBound.getTop(), currentBoundOfchild.getRight() + 10, lineBound.getBottom());

                        if (newBoundOfLines.intersect(boundOfnewNode))
                        {
                            List<Node> words = line.GetChildren();
                            Node wordBeforeCur = null;
                            foreach (Node wordbuf in words)
                            {
                                BoundingRegion lastNodeBound = wordbuf.GetBoundingRegion();
                                RectF firstNodeBound = new RectF(boundOfnewNode.getLeft(), boundOfnewNode.getTop(), boundOfnewNode.getRight() + 80, boundOfnewNode.getBottom());
                                if (firstNodeBound.intersect((RectF)lastNodeBound) && lastNodeBound.getLeft() > boundOfnewNode.getLeft() && lastNodeBound.getRight() > boundOfnewNode.getRight())
                                {
                                    wordBeforeCur = wordbuf;
                                    break;
                                }
                            }
                            // A word starting 15 to 80 right of the stroke gets a space opened 5
                            // left of it, by InsertSpace, which sends its own notices. The method
                            // returns without the further steps.
                            if (wordBeforeCur != null && (wordBeforeCur.GetBoundingRegion().getLeft() - boundOfnewNode.getRight()) > 15 && (wordBeforeCur.GetBoundingRegion().getLeft() - boundOfnewNode.getRight()) < 80)
                            {
                                Point gzz = new Point();
                                gzz.X = (wordBeforeCur.GetBoundingRegion().getLeft() - 5);
                                gzz.Y = lineBound.getCenterY();
                                InsertSpace(gzz);
                            }

                            return;
                        }
                        else  // this one is below line node move down 
                        {
                            // The first line below the stroke, with a gap between 15 and 80, moves
                            // down by DEFAULT_LINE_SPACING along with every line after it.
                            if (lineBound.getTop() > boundOfnewNode.getTop() && lineBound.getBottom() > boundOfnewNode.getBottom() && (lineBound.getTop() - boundOfnewNode.getBottom()) > 15 && (lineBound.getTop() - boundOfnewNode.getBottom()) < 80)
                            {
                                double movelineValue = lineBound.getTop() - boundOfnewNode.getBottom();
                                double movementvalue = PageConstants.DEFAULT_LINE_SPACING;
                                if (!(movelineValue < 100 && movelineValue > 15))
                                {
                                    break;
                                }


                                int index = inputlines.IndexOf(line);
                                List<Node> delnodeList = inputlines.GetRange(index, inputlines.Count - index);

                                foreach (Node tempnode in delnodeList)
                                {
                                    List<Node> delnodeList2 = ParagraphVerticalReflow(movementvalue, tempnode);
                                    updateNodeList.AddRange(delnodeList2);
                                }
                                currentNode.updateGeometry();
                                updateNodeList.Add(currentNode);

                                if ((currentNode is BulletItem))
                                {
                                    List<Node> pageChildren = firstFoundNode.GetChildren();
                                    int currentBulindex = pageChildren.IndexOf(currentNode);
                                    if (currentBulindex == pageChildren.Count - 1)
                                    {
                                        break;
                                    }

                                    List<Node> bulNodeList = pageChildren.GetRange(currentBulindex + 1, pageChildren.Count - currentBulindex - 1);
                                    movelineValue = bulNodeList[0].GetBoundingRegion().getTop() - currentBoundOfchild.getBottom();
                                    // The item's new bottom minus its old bottom, so later items
                                    // keep their gap.
                                    movementvalue = currentNode.GetBoundingRegion().getBottom() + movelineValue - bulNodeList[0].GetBoundingRegion().getTop();
                                    foreach (Node tempnode in bulNodeList)
                                    {
                                        List<Node> delnodeList3 = ParagraphVerticalReflow(movementvalue, tempnode);
                                        updateNodeList.AddRange(delnodeList3);
                                    }
                                    firstFoundNode.updateGeometry();
                                    updateNodeList.Add(firstFoundNode);
                                }
                                break;
                            }
                        }
                    }

                }

            }

            // Root layouts below the touched layout, or below the stroke itself, are the
            // candidates for pushing down.
            List<Node> findotherl = new List<Node>();
            List<Node> rootNodes = GetNodeList();
            if (rootNodes.Contains(newNode))
            {
                rootNodes.Remove(newNode);
            }
            if (rootNodes.Contains(orgindnewnode))
            {
                rootNodes.Remove(orgindnewnode);
            }

            foreach (Node findother in rootNodes)
            {
                if (findother is NodeLayout)
                {
                    BoundingRegion rootNodeBound = findother.GetBoundingRegion();
                    // the bottom of last line of previous one large than this paraBound
                    if (rootNodeBound.getTop() > cloneFornewNode.getTop() && rootNodeBound.getBottom() > cloneFornewNode.getBottom())
                    {
                        findotherl.Add(findother);
                    }
                }
            }
            if (findotherl.Count > 0)
            {
                Node nextNodeOrginal = findotherl[0];
                double beforevlaue = nextNodeOrginal.GetBoundingRegion().getTop() - cloneFornewNode.getBottom();
                // The touched layout's new bottom minus its old bottom, so the layouts below keep
                // their gap.
                double movementvalue = orgindnewnode.GetBoundingRegion().getBottom() + beforevlaue - nextNodeOrginal.GetBoundingRegion().getTop();

                // a single stroke only pushes the layouts below when it is close to them
                if (orgindnewnode.Equals(newNode))
                {
                    // A stroke that landed on no layout pushes the layouts below only when the gap
                    // is between 40 and 80, and then by PARACHECK_Y_MIN.
                    if (beforevlaue > 40 && beforevlaue < 80)
                    {
                        movementvalue = PageConstants.PARACHECK_Y_MIN;
                    }
                    else
                    {
                        return;
                    }
                }

                foreach (Node delNode in findotherl)
                {
                    if (delNode is BulletedList)
                    {
                        List<Node> delnodeList = BulletedListVerticalReflow(movementvalue, delNode);
                        updateNodeList.AddRange(delnodeList);
                    }
                    else if (delNode is Paragraph)
                    {
                        List<Node> delnodeList = ParagraphVerticalReflow(movementvalue, delNode);
                        updateNodeList.AddRange(delnodeList);
                    }
                }
            }
            if (updateNodeList.Count > 0)
            {
                // Sent only when something moved; the early return above leaves this notice to
                // InsertSpace.
                m_PageUpdateObserver.NodeUpdated(updateNodeList);
            }
        }

        private Node FindInsertLineInParagraph(Node para, RectF recoInsertBound)
        {
            // Returns the first line whose span contains the probe's right edge. Otherwise it
            // looks at the first line level with the probe across the paragraph's width, and
            // returns it only when the probe ends before that line starts or after it ends; in any
            // other case it returns null.
            Node findChildLine = null;
            List<Node> childlist = para.GetChildren();
            foreach (Node childTemp in childlist)
            {
                BoundingRegion InsertLineBoundTemp = childTemp.GetBoundingRegion();
                if (InsertLineBoundTemp.intersect(recoInsertBound) && (InsertLineBoundTemp.getLeft() < recoInsertBound.getRight() && recoInsertBound.getRight() < InsertLineBoundTemp.getRight()))
                {
                    findChildLine = childTemp;
                    return findChildLine;
                }
                BoundingRegion paraBound = para.GetBoundingRegion();
                RectF lineBound = new RectF(paraBound.getLeft(), InsertLineBoundTemp.getTop(), paraBound.getRight(), InsertLineBoundTemp.getBottom());
                if (lineBound.intersect(recoInsertBound))
                {
                    if (((InsertLineBoundTemp.getLeft() > recoInsertBound.getRight()) || (InsertLineBoundTemp.getRight() < recoInsertBound.getRight())))
                    {
                        findChildLine = childTemp;
                    }

                    // The first level line ends the search, even when it is not chosen.
                    return findChildLine;
                }
            }
            return findChildLine;
        }

        /// <summary>
        /// For a probe outside the paragraph horizontally and within 80 of its side. Returns true
        /// when the probe touches the paragraph's widened band. intersectLine is set to the touched
        /// line if that line starts after the probe, or ends before it and is not the last line.
        /// </summary>
        private bool FindInsertLineInParagraph2(Node para, RectF recoInsertBound, ref Node intersectLine)
        {
            BoundingRegion paraBound = para.GetBoundingRegion();
            double insertLineLeft = recoInsertBound.getLeft();//for insert point getparent
            double insertLineRight = recoInsertBound.getRight();
            double recoLeft = paraBound.getLeft();
            double recoRight = paraBound.getRight();

            // Example: paragraph spanning 100–500 and probe at 560–561. leftValue is 60, which is
            // under 80, so the band spans 100–561 and each line is tested across that width.
            if ((insertLineRight < recoLeft) || (recoRight < insertLineLeft))//insert Point and two locations of a paragraph.
            {
                double rightValue = recoLeft - insertLineRight;
                double leftValue = insertLineLeft - recoRight;
                if ((rightValue < 80 && insertLineRight < recoLeft) || (leftValue < 80 && recoRight < insertLineLeft))// right is large than left
                {
                    double dealLineLeft = (insertLineLeft < recoLeft) ? insertLineLeft : recoLeft;
                    double dealLineRight = (insertLineRight > recoRight) ? insertLineRight : recoRight;
                    RectF dealWithLine = new RectF(dealLineLeft, paraBound.getTop(), dealLineRight, paraBound.getBottom());
                    if (dealWithLine.intersect(recoInsertBound))
                    {
                        List<Node> childlist = para.GetChildren();
                        foreach (Node childTemp in childlist)
                        {
                            BoundingRegion lineBound = childTemp.GetBoundingRegion();
                            RectF newlineBound = new RectF(dealLineLeft, lineBound.getTop(), dealLineRight, lineBound.getBottom());
                            if (newlineBound.intersect(recoInsertBound))
                            {
                                if (lineBound.getLeft() > recoInsertBound.getRight())
                                {
                                    intersectLine = childTemp;
                                }
                                else if (lineBound.getRight() < recoInsertBound.getLeft())
                                {
                                    int index = childlist.IndexOf(childTemp);
                                    if (index + 1 != childlist.Count)
                                    {
                                        intersectLine = childTemp;
                                    }
                                }
                                break;
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        // get layout average line height from insertpoint to left
        private double GetParaBoundHeight(Node currentPara, RectF recoCurrentParaBound)
        {
            // The gap placed above a split-off paragraph: twice the mean line height of the
            // layouts below the paragraph's old box, or of its siblings below when it sits in a
            // list. When the result is under PARACHECK_Y_MIN, including the case where nothing
            // lies below and PARACHECK_Y_MIN is positive, the result is PARACHECK_Y_MIN plus 30.
            double finLineHeight = 0;
            double sumLineHeight = 0;
            int count = 0;
            Node curParent = currentPara.GetParent();
            if (curParent == null)
            {
                List<Node> layoutList = GetNodeList();
                layoutList.Remove(currentPara);
                foreach (Node node in layoutList)
                {
                    if ((node is NodeLayout))
                    {
                        RectF nodeRect = new RectF((RectF)node.GetBoundingRegion());
                        if (nodeRect.getTop() > recoCurrentParaBound.getTop() && nodeRect.getBottom() > recoCurrentParaBound.getBottom())
                        {
                            sumLineHeight += ((NodeLayout)node).GetAverageLineHeight();
                            count++;
                        }
                    }
                }
            }
            else
            {
                List<Node> afterChildren = curParent.GetChildren();
                afterChildren.Remove(currentPara);
                foreach (Node node in afterChildren)
                {
                    RectF nodeRect = new RectF((RectF)node.GetBoundingRegion());
                    if (nodeRect.getTop() > recoCurrentParaBound.getTop() && nodeRect.getBottom() > recoCurrentParaBound.getBottom())
                    {
                        sumLineHeight += ((NodeLayout)node).GetAverageLineHeight();
                        count++;
                    }
                }
            }
            if (count > 0)
            {
                finLineHeight = 2 * sumLineHeight / count;
            }
            if (finLineHeight < PageConstants.PARACHECK_Y_MIN)
            {
                finLineHeight = PageConstants.PARACHECK_Y_MIN + 30;
            }
            return finLineHeight;
        }
        // get layout average letter width from insertpoint to left
        private double GetParaLetterWidth(Node currentPara, RectF recoCurrentParaBound)
        {
            // The indent for a new paragraph: the mean letter width of the layouts or siblings
            // below, not doubled, with CONTEXT_X_DEFAULT as the floor.
            double finLineHeight = 0;
            double sumLineHeight = 0;
            int count = 0;
            Node curParent = currentPara.GetParent();
            if (curParent == null)
            {
                List<Node> layoutList = GetNodeList();
                layoutList.Remove(currentPara);
                foreach (Node node in layoutList)
                {
                    if ((node is NodeLayout))
                    {
                        RectF nodeRect = new RectF((RectF)node.GetBoundingRegion());
                        if (nodeRect.getTop() > recoCurrentParaBound.getTop() && nodeRect.getBottom() > recoCurrentParaBound.getBottom())
                        {
                            sumLineHeight += ((NodeLayout)node).GetAverageLetterWidth();
                            count++;
                        }
                    }
                }
            }
            else
            {
                List<Node> afterChildren = curParent.GetChildren();
                afterChildren.Remove(currentPara);
                foreach (Node node in afterChildren)
                {
                    RectF nodeRect = new RectF((RectF)node.GetBoundingRegion());
                    if (nodeRect.getTop() > recoCurrentParaBound.getTop() && nodeRect.getBottom() > recoCurrentParaBound.getBottom())
                    {
                        sumLineHeight += ((NodeLayout)node).GetAverageLetterWidth();
                        count++;
                    }
                }
            }
            if (count > 0)
            {
                finLineHeight = sumLineHeight / count;
            }
            if (finLineHeight < PageConstants.CONTEXT_X_DEFAULT)
            {
                finLineHeight = PageConstants.CONTEXT_X_DEFAULT;
            }
            return finLineHeight;
        }
        
        #endregion

        /// <summary>
        /// The body is empty, so the observer set by RegisterObserver stays in place.
        /// </summary>
        public void UnRegisterObserver(MsgToViewThread I)
        {
        }
        /// <summary>
        /// Forwards changes made by the caller; an empty list sends nothing.
        /// </summary>
        public void UpdateNodes(List<Node> nodelist)
        {
            // Send update message when node changed.
            if (nodelist.Count > 0)
            {
                m_PageUpdateObserver.NodeUpdated(nodelist);
            }
        }
    }
}
