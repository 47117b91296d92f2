/*
 * Turns one batch of recognition results into page layout nodes. Recognized words become InkWord
 * objects. Existing paragraphs and bulleted lists near them are found, and the new words either
 * merge into those lines or are grouped into new lines, paragraphs and bulleted lists. BuildLayout
 * drives the whole flow: it first tunes the vertical search margin and average letter width from
 * nearby paragraphs, and only then does it run the grouping helpers (makeTextLines,
 * paragraphsFromLines, isNextLine, makeLists) that read those fields. Every change is collected
 * into removed, updated and added lists, which go to the layout's observer at the end.
 * Unrecognized strokes are added back as plain nodes after that.
 */
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.results;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace com.evritra.rallazo.pil.model
{
    /// <summary>
    /// Holds one BaseLayout and edits it in place. The threshold fields are reassigned inside
    /// BuildLayout and never reset, so the values from one call carry into the next call on the
    /// same instance.
    /// </summary>
    public class BaseLayoutAnalysis
    {
        // members
        protected bool m_paraCheckBoundHeightAuto = true;
        /// <summary>
        /// When false, isNextLine drops its horizontal left-edge test, so lines are joined into a
        /// paragraph on vertical distance (or same-line overlap) alone.
        /// </summary>
        protected bool m_paraCheckHorizon = true;
        /// <summary>
        /// Horizontal margin used to widen the words' union box when searching for neighbouring
        /// paragraphs and lines; it is set once from PageConstants.W_DX_MAX and not changed
        /// afterwards.
        /// </summary>
        protected double m_paraCheckBoundWidth;
        /// <summary>
        /// Vertical margin for the neighbour search, and also the largest baseline step isNextLine
        /// accepts between two lines of one paragraph. BuildLayout can replace it with 2.5 times
        /// the mean line height of nearby paragraphs, and it is floored at PARACHECK_Y_MIN.
        /// </summary>
        protected double m_paraCheckBoundHeight;
        /// <summary>
        /// Average letter width taken from nearby paragraphs and floored at AVE_LETTER_WIDTH_MIN.
        /// Twice this value is the indent step for bullet levels, and 2.5 times it is the left-edge
        /// tolerance in isNextLine. It keeps the default of zero until BuildLayout runs.
        /// </summary>
        protected double m_aveLetterWidth;
        // private data member
        private const double K_MIN = 0.75;	// 12/16
        private double m_aveWordHeight;
        private double m_aveArcLength;		// average arc length of the page's internal strokes
        /// <summary>
        /// Target of every insertion and removal made here; its observer also receives the three
        /// change lists at the end of BuildLayout.
        /// </summary>
        private BaseLayout m_layout;
        /// <summary>
        /// Seeds the thresholds from PageConstants. The vertical search margin starts at twice the
        /// default word height until BuildLayout derives it from real paragraphs on the page.
        /// </summary>
        public BaseLayoutAnalysis(BaseLayout baselayout)
        {
            this.m_layout = baselayout;
            // Default word height and arc length; they are set here only and are not read by the
            // shown methods.
            this.m_aveWordHeight = PageConstants.DEFAULT_W_HEIGHT;
            this.m_aveArcLength = PageConstants.DEFAULT_ARC;
            this.m_paraCheckBoundWidth = PageConstants.W_DX_MAX;
            // This seed applies only until the automatic estimate or the PARACHECK_Y_MIN floor in
            // BuildLayout replaces it.
            this.m_paraCheckBoundHeight = 2 * PageConstants.DEFAULT_W_HEIGHT;
        }
        
        /// <summary>
        /// Runs in stages: collect words, estimate local metrics, find nearby layout, merge or
        /// replace words in existing lines, group leftovers into lines, merge overlapping lines,
        /// and rebuild the touched content as paragraphs or bulleted lists. It then notifies the
        /// observer and finally re-adds unrecognized strokes. The order matters because each stage
        /// reads the lines produced by the stage before it.
        /// </summary>
        public virtual void BuildLayout(List<RResult> results)
        {
            // Change sets reported to the observer at the end. A node created during this call and
            // later merged away is taken out of addedNodes rather than listed as removed, because
            // the observer never saw it.
            List<Node> updatedNodes = new List<Node>();
            List<Node> addedNodes = new List<Node>();
            List<Node> removedNodes = new List<Node>();

            // origWords keeps every new word for the fallback paths, even after some of them have
            // been placed into lines.
            List<InkWord> origWords = new List<InkWord>();    // all ink words on page
            RectF origPageBoundRegion = new RectF();    // union of ink words

            // Runs before any grouping. The unrecognized strokes of this batch are added back only
            // after the observer has been notified.
            m_layout.RemoveUnrecognizedStrokeNode();

            // make ink word and collect all region
            foreach (RResult w in results)
            {
                // Only RWord results become InkWords here; RUnRecognizedStroke results are handled
                // in the last loop of the method.
                if (w is RWord)
                {
                    InkWord newW = new InkWord((RWord)w);
                    origWords.Add(newW);
                    // origPageBoundRegion grows to enclose every new word box and is the reference
                    // box for every later search.
                    origPageBoundRegion.union(newW.GetBoundingRegion());
                }
            }

            // contextual analysis (contextual line analysis)
            if (m_paraCheckBoundHeightAuto)
            {
                // The search uses a copy so that the inset, and any narrowing done by
                // FindIntersectedParagraph, leaves origPageBoundRegion unchanged.
                RectF rBound = new RectF(origPageBoundRegion);
                // A negative inset grows the box by 200 units on each side: a box spanning x 100
                // to 300 becomes -100 to 500.
                rBound.inset(-200.0, -200.0);
                // Paragraphs in this wide area supply the local line-height and letter-width
                // statistics.
                List<NodeLayout> paraIntersected = FindIntersectedParagraph(rBound, origPageBoundRegion);
                double lineHeight = 0.0;
                double charWidth = 0.0;
                int rectscnt = 0;
                foreach (NodeLayout paraNode in paraIntersected)
                {
                    // Null entries are skipped, so rectscnt counts only the paragraphs that
                    // actually contributed.
                    if (paraNode != null)
                    {
                        lineHeight += paraNode.GetAverageLineHeight();
                        charWidth += paraNode.GetAverageLetterWidth();
                        ++rectscnt;
                    }
                }

                if (rectscnt > 0)
                {
                    // Example: two paragraphs with average line heights 40 and 60 give lineHeight
                    // 100 and rectscnt 2, so the vertical margin becomes 2.5 × 100 / 2 = 125. If
                    // no paragraph was found, the previous values are kept.
                    m_paraCheckBoundHeight = 2.5 * lineHeight / (double)(rectscnt);
                    m_aveLetterWidth = charWidth / (double)(rectscnt);
                }
            }

            // Both floors apply even when the automatic estimate is off or found nothing, so the
            // margins below never drop under the PageConstants minimums.
            if (m_paraCheckBoundHeight < PageConstants.PARACHECK_Y_MIN)
            {
                m_paraCheckBoundHeight = PageConstants.PARACHECK_Y_MIN;
            }

            if (m_aveLetterWidth < PageConstants.AVE_LETTER_WIDTH_MIN)
            {
                m_aveLetterWidth = PageConstants.AVE_LETTER_WIDTH_MIN;
            }

            // A second search with the tuned margins decides whether the new words join existing
            // content or form content of their own.
            RectF rectBound = new RectF(origPageBoundRegion);
            rectBound.inset(-m_paraCheckBoundWidth, -m_paraCheckBoundHeight);
            // The result is ordered by SortParas, so lines are collected in reading order.
            List<NodeLayout> paras = FindIntersectedParagraph(rectBound, origPageBoundRegion);

            // With nearby layout, the affected paragraphs are taken apart and rebuilt. Without it,
            // the else branch at the end builds fresh paragraphs from the words alone.
            if (paras.Count > 0)
            {
                List<TextLine> lines = new List<TextLine>();
                foreach (NodeLayout n in paras)
                {
                    // Every line of every matched layout node is gathered and the node is taken
                    // out of the layout; the lines are rebuilt into paragraphs or lists further
                    // down. Only the children of bulleted lists are reported as removed here.
                    lines.AddRange(n.GetLines());
                    m_layout.RemoveNode(n);
                    if (n is BulletedList)
                    {
                        removedNodes.AddRange(n.GetChildren());
                    }
                }

                // This box is widened horizontally only, so newLines are the existing lines that
                // share the words' vertical band. These are the candidates for receiving or
                // replacing words.
                RectF boundPerChar = new RectF(origPageBoundRegion);
                boundPerChar.inset(-m_paraCheckBoundWidth, 0);
                List<TextLine> newLines = new List<TextLine>();
                foreach (TextLine nlt in lines)
                {
                    if (nlt.GetBoundingRegion().intersect(boundPerChar)) { newLines.Add(nlt); }
                }

                // Collects new words that share no strokes with any existing word; they are placed
                // afterwards.
                List<InkWord> remainingWords = new List<InkWord>();
                if (newLines.Count > 0)
                {
                    foreach (InkWord w in origWords)
                    {
                        // common turns true once w has matched an existing word in any line. Later
                        // matches for the same w count as duplicates.
                        bool common = false;
                        foreach (TextLine t in newLines)
                        {
                            bool hasCommonWords = false;    // has common words
                            // Existing words in line t whose boxes intersect w's box; only these
                            // are checked for shared strokes.
                            List<InkWord> newWords = FindIntersectedWord(w.GetBoundingRegion(), t);
                            if (newWords.Count > 0)
                            {
                                foreach (InkWord nw in newWords)
                                {
                                    // Shared strokes mean w is a re-recognition of an existing
                                    // word.
                                    if (nw.HasCommonStrokes(w))
                                    {
                                        // On the first match, w takes nw's place and its ID, so
                                        // the observer sees an update. Any later overlapping word,
                                        // or a match in a line that already holds w, is removed as
                                        // a repeat.
                                        if (!t.getWords().Contains(w) && !common)
                                        {
                                            w.SetID(nw.GetID());
                                            t.RemoveChild(nw); // remove the common and put the new word in the line
                                            t.AddChild(w);
                                            updatedNodes.Add(w);
                                        }
                                        else
                                        {
                                            t.RemoveChild(nw); // remove the new word because it is repeated
                                            removedNodes.Add(nw);
                                        }
                                        hasCommonWords = true;
                                        common = true;
                                    }
                                }
                            }
                            // Lines that lost or swapped words are re-sorted and have their
                            // geometry recomputed before any later stage reads their bounds.
                            if (hasCommonWords)
                            {
                                //Remove empty TextLine
                                if (t.GetChildren().Count == 0)
                                {
                                    // A line left without words is dropped from lines and reported
                                    // removed once; the Contains check prevents duplicate entries.
                                    lines.Remove(t);
                                    if (!removedNodes.Contains(t))
                                    {
                                        removedNodes.Add(t);
                                    }
                                }
                                t.Sort();
                                t.updateGeometry();
                                if (!updatedNodes.Contains(t))
                                {
                                    updatedNodes.Add(t);
                                }
                            }
                        }
                        if (!common) // word not recognized
                        {
                            remainingWords.Add(w);
                        }
                    }
                    // Runs backwards so that removing the current word does not shift entries not
                    // yet visited. Each word goes to the first new line whose last word it follows
                    // on the right.
                    for (int idx = remainingWords.Count - 1; idx >= 0; --idx)
                    {
                        InkWord tempInk = remainingWords[idx];
                        foreach (TextLine line in newLines)
                        {
                            // IsNextWord requires the word to lie right of the line's last word
                            // and to overlap it vertically above the threshold.
                            if (IsNextWord(line.lastWord(), tempInk, PageConstants.LINE_FORMAT_THREAHOLD))
                            {
                                line.AddChild(tempInk);
                                line.updateGeometry();
                                // Remove deletes the entry at idx, which is the current word; the
                                // loop then continues with the entries before it.
                                remainingWords.Remove(tempInk);
                                addedNodes.Add(tempInk);
                                if (!updatedNodes.Contains(line))
                                {
                                    updatedNodes.Add(line);
                                }
                                break;
                            }
                        }
                    }
                    // Words still unplaced are grouped among themselves. Each group that sits on
                    // the same line as an existing line is merged into it.
                    if (remainingWords.Count > 0)
                    {
                        List<TextLine> tlines = makeTextLines(remainingWords);
                        // Runs backwards so that tlines.Remove on the current group leaves the
                        // groups still to visit at their indices.
                        for (int j = tlines.Count - 1; j >= 0; j--)
                        {
                            TextLine tLine = tlines[j];
                            foreach (TextLine line in newLines)
                            {
                                if (isSameLine(tLine, line, PageConstants.LINE_FORMAT_THREAHOLD))
                                {
                                    foreach (Node child in tLine.GetChildren())
                                    {
                                        line.AddChild(child);
                                        addedNodes.Add(child);
                                    }
                                    line.updateGeometry();
                                    tlines.Remove(tLine);
                                    line.Sort();
                                    if (!updatedNodes.Contains(line))
                                    {
                                        updatedNodes.Add(line);
                                    }
                                    break;
                                }
                            }
                        }
                        // Groups that fit no existing line become new lines; each line and its
                        // children are reported as added.
                        if (tlines.Count > 0)
                        {
                            foreach (TextLine tLine in tlines)
                            {
                                tLine.Sort();
                                addedNodes.Add(tLine);
                                // Add TextLine strokes to addedNodes
                                addedNodes.AddRange(tLine.GetChildren());
                            }
                            lines.AddRange(tlines);
                            newLines.AddRange(tlines);
                        }
                    }
                    // After sorting, every pair of new lines is tested, and a later line on the
                    // same line as an earlier one is merged into it. The break allows at most one
                    // merge per later line, and removing index i is safe because i only decreases.
                    SortLines(newLines);
                    for (int i = newLines.Count - 1; i >= 0; --i)
                    {
                        for (int j = i - 1; j >= 0; --j)
                        {
                            TextLine tBefore = newLines[j];
                            TextLine tCurrent = newLines[i];
                            if (isSameLine(tBefore, tCurrent, PageConstants.LINE_FORMAT_THREAHOLD))
                            {
                                foreach (Node child in tCurrent.GetChildren())
                                {
                                    tBefore.AddChild(child);
                                }
                                tBefore.updateGeometry();
                                newLines.Remove(tCurrent);
                                if (lines.Contains(tCurrent)) { lines.Remove(tCurrent); }
                                tBefore.Sort();
                                if (!updatedNodes.Contains(tBefore) && !addedNodes.Contains(tBefore))
                                {
                                    updatedNodes.Add(tBefore);
                                }
                                // A merged line created during this call is simply dropped from
                                // addedNodes; only pre-existing lines are reported removed.
                                if (addedNodes.Contains(tCurrent)) { addedNodes.Remove(tCurrent); break; }
                                removedNodes.Add(tCurrent);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // No existing line shares the words' band, so all the words are grouped into
                    // fresh lines that sit beside the old ones.
                    List<TextLine> tlines = new List<TextLine>();
                    tlines = makeTextLines(origWords);
                    lines.AddRange(tlines);
                    foreach (TextLine tLine in tlines)
                    {
                        addedNodes.Add(tLine);
                        addedNodes.AddRange(tLine.GetChildren());
                    }
                }

                // The full set of lines is sorted so that index neighbours are reading-order
                // neighbours for the merge below.
                SortLines(lines);
                for (int i = lines.Count - 1; i > 0; --i)
                {
                    // A preceding line shorter than three characters absorbs the current line when
                    // one is more than three times as tall and their tops are closer than the
                    // taller height. Example: heights 20 and 70 with tops at 100 and 130 give 70 >
                    // 60 and 30 < 70, so the lines merge.
                    if (lines[i - 1].GetText().Length < 3)
                    {
                        RectF previousLineBound = lines[i - 1].GetBoundingRegion();
                        RectF currentLineBound = lines[i].GetBoundingRegion();
                        double minHeight = Math.Min(previousLineBound.getHeight(), currentLineBound.getHeight());
                        double maxHeight = Math.Max(previousLineBound.getHeight(), currentLineBound.getHeight());
                        double gap = Math.Abs(previousLineBound.getTop() - currentLineBound.getTop());
                        if ((maxHeight > 3 * minHeight) && gap < maxHeight)
                        {
                            foreach (Node child in lines[i].GetChildren())
                            {
                                lines[i - 1].AddChild(child);
                            }
                            lines[i - 1].updateGeometry();
                            lines[i - 1].Sort();
                            if (addedNodes.Contains(lines[i])) { addedNodes.Remove(lines[i]); }
                            else { removedNodes.Add(lines[i]); }
                            // After RemoveAt(i), lines[i - 1] is still the absorbing line, so the
                            // checks below refer to it.
                            lines.RemoveAt(i);
                            if (!addedNodes.Contains(lines[i - 1]) && !updatedNodes.Contains(lines[i - 1]))
                            {
                                updatedNodes.Add(lines[i - 1]);
                            }
                        }
                    }
                }

                // Becomes true once the lines have been placed into a bulleted list. Otherwise
                // they are split into paragraphs after this block.
                bool bulletLines = false;
                if (isBulletLine(lines.First()))
                {
                    // All the lines are wrapped in one temporary paragraph so that makeLists can
                    // split it at each bullet line.
                    Paragraph p = new Paragraph(lines);
                    List<Paragraph> tparas = new List<Paragraph>();
                    tparas.Add(p);
                    // makeLists returns a list only if at least one later line also starts with a
                    // bullet. Otherwise the neighbouring layout nodes are tried below.
                    List<BulletedList> newBlists = makeLists(tparas);
                    if (newBlists.Count > 0)
                    {
                        foreach (BulletedList bl in newBlists)
                        {
                            m_layout.AddNode(bl);
                            addedNodes.AddRange(bl.GetChildren());
                        }
                        bulletLines = true;
                    }
                    else
                    {
                        // Every layout-level node plus the temporary paragraph is sorted, to find
                        // what sits directly before and after the new lines.
                        List<NodeLayout> allNodesLayout = new List<NodeLayout>();
                        foreach (Node n in m_layout.GetNodeList())
                        {
                            if (n is NodeLayout)
                            {
                                allNodesLayout.Add((NodeLayout)n);
                            }
                        }
                        allNodesLayout.Add(p);
                        SortParas(allNodesLayout);
                        int paragraphIndex = allNodesLayout.IndexOf(p);
                        if (paragraphIndex > 0)
                        {
                            // Paragraph above
                            if (allNodesLayout[paragraphIndex - 1] is BulletedList)
                            {
                                // Previous esle if did not find any bullets, so try to find bullets now
                                // So we assume it to be Bulleted in advance
                                double xDifBoundary = 2 * this.m_aveLetterWidth;

                                // The left edge of the first child of the first item of the list
                                // above is the reference for the new item's indent.
                                double paragraphLeft = allNodesLayout[paragraphIndex - 1].GetChildren().First().GetChildren().First().GetBoundingRegion().getLeft();

                                double newParagraphLeft = lines.First().GetBoundingRegion().getLeft();

                                // Example: an average letter width of 10 gives a step of 20. Lines
                                // starting 45 units right of the reference get round(2.25) = level
                                // 2; lines to the left of it get a negative level.
                                int level = (int)Math.Round((newParagraphLeft - paragraphLeft) / xDifBoundary);
                                BulletItem newBulletItem = new BulletItem(lines, level);
                                allNodesLayout[paragraphIndex - 1].AddChild(newBulletItem);
                                bulletLines = true;
                                updatedNodes.Add(allNodesLayout[paragraphIndex - 1]);
                                addedNodes.Add(newBulletItem);
                            }
                            else
                            {
                                // Next else if did not find any bullets, so try to find bullets now
                                // So we assume it to be Bulleted in advance
                                List<TextLine> tempBulletedItemList = new List<TextLine>();
                                // The children of the preceding paragraph are cast to TextLine. If
                                // its first line starts with a bullet, that paragraph and the new
                                // lines form a fresh two-item list.
                                foreach (Node n in allNodesLayout[paragraphIndex - 1].GetChildren())
                                {
                                    tempBulletedItemList.Add((TextLine)n);
                                }
                                TextLine firstLine = tempBulletedItemList.First();
                                if (isBulletLine(firstLine))
                                {
                                    double xDifBoundary = 2 * this.m_aveLetterWidth;
                                    double firstWordsLeft = tempBulletedItemList.First().GetBoundingRegion().getLeft();

                                    BulletedList newBulletedList = new BulletedList(xDifBoundary);
                                    BulletItem newBulletItem = new BulletItem(tempBulletedItemList, 0);
                                    newBulletedList.addChild(newBulletItem);
                                    // The paragraph above is replaced in the layout by the new
                                    // list built from it, which is added once the second item is
                                    // in place.
                                    m_layout.RemoveNode(allNodesLayout[paragraphIndex - 1]);
                                    addedNodes.Add(newBulletItem);

                                    double bulletedListLeft = lines.First().GetBoundingRegion().getLeft();
                                    // The new lines are indented relative to the first line of the
                                    // paragraph above, in steps of 2 × m_aveLetterWidth.
                                    int level = (int)Math.Round((bulletedListLeft - firstWordsLeft) / xDifBoundary);
                                    newBulletItem = new BulletItem(lines, level);
                                    newBulletedList.addChild(newBulletItem);
                                    addedNodes.Add(newBulletItem);
                                    m_layout.AddNode(newBulletedList);
                                    bulletLines = true;
                                }
                            }
                        }

                        // The paragraph below is considered only if nothing above has already
                        // absorbed the lines.
                        if (!bulletLines && paragraphIndex < allNodesLayout.Count - 1)
                        {
                            // Paragraph below
                            if (allNodesLayout[paragraphIndex + 1] is BulletedList)
                            {
                                // So we assume it to be Bulleted in advance
                                double xDifBoundary = 2 * this.m_aveLetterWidth;

                                // The new lines become a level-0 item, and every existing item of
                                // the list below is re-levelled against their left edge.
                                double newBulletedListLeft = lines.First().GetBoundingRegion().getLeft();

                                int level = 0;
                                BulletItem newBulletItem = new BulletItem(lines, level);
                                BulletedList newBulletedList = new BulletedList(xDifBoundary);
                                newBulletedList.addChild(newBulletItem);
                                addedNodes.Add(newBulletItem);

                                foreach (Node n in allNodesLayout[paragraphIndex + 1].GetChildren())
                                {
                                    // Children of a BulletedList are cast to BulletItem and moved
                                    // into the new list.
                                    newBulletItem = (BulletItem)n;
                                    double right = newBulletItem.GetChildren().First().GetBoundingRegion().getLeft();
                                    // The value named right holds the item's left edge. Example:
                                    // an item left at 80, new lines at 100 and a step of 20 give
                                    // round(-1) = level -1.
                                    level = (int)Math.Round((right - newBulletedListLeft) / xDifBoundary);
                                    newBulletItem.setLevel(level);
                                    newBulletedList.addChild(newBulletItem);

                                }

                                // Remove paragraphIndex + 1 Node
                                m_layout.RemoveNode(allNodesLayout[paragraphIndex + 1]);
                                // Add BulletedList
                                m_layout.AddNode(newBulletedList);
                                bulletLines = true;
                            }
                            else
                            {
                                // So we assume it to be Bulleted in advance
                                List<TextLine> functionTestList = new List<TextLine>();
                                // The children of the following paragraph are cast to TextLine.
                                // The bullet test uses only its first line.
                                foreach (Node n in allNodesLayout[paragraphIndex + 1].GetChildren())
                                {
                                    functionTestList.Add((TextLine)n);
                                }
                                TextLine firstLine = functionTestList.First();
                                // If the paragraph below starts with a bullet, the new lines
                                // become item 0 and the paragraph below becomes the second item,
                                // indented relative to the new lines.
                                if (isBulletLine(firstLine))
                                {
                                    // So we assume it to be Bulleted in advance
                                    double xDifBoundary = 2 * this.m_aveLetterWidth;

                                    double newBulletedListLeft = lines.First().GetBoundingRegion().getLeft();

                                    BulletedList newBulletedList = new BulletedList(xDifBoundary);
                                    BulletItem newBulletItem = new BulletItem(lines, 0);
                                    newBulletedList.addChild(newBulletItem);
                                    m_layout.RemoveNode(allNodesLayout[paragraphIndex + 1]);
                                    addedNodes.Add(newBulletItem);
                                    
                                    double right = functionTestList.First().GetBoundingRegion().getLeft();
                                    int level = (int)Math.Round((right - newBulletedListLeft) / xDifBoundary);
                                    newBulletItem = new BulletItem(functionTestList, level);
                                    newBulletedList.addChild(newBulletItem);
                                    addedNodes.Add(newBulletItem);

                                    m_layout.AddNode(newBulletedList);
                                    bulletLines = true;
                                }
                            }
                        }
                    }
                }

                // Fallback: lines are split into paragraphs by isNextLine. makeLists then turns
                // any paragraph with at least two bullet lines into a list and removes it from
                // tparas, so each group is added exactly once, as either a paragraph or a list.
                if (!bulletLines)
                {
                    List<Paragraph> tparas = paragraphsFromLines(lines);
                    List<BulletedList> newBlists = makeLists(tparas);
                    foreach (Paragraph p in tparas)
                    {
                        m_layout.AddNode(p);
                    }
                    foreach (BulletedList bl in newBlists)
                    {
                        m_layout.AddNode(bl);
                        addedNodes.AddRange(bl.GetChildren());
                    }
                }

            }
            else
            {
                // no contextual line info, new lines
                List<Paragraph> tparas = makeParagraphs(origWords);
                // Fresh area with no nearby layout: paragraphs are built from the words alone, and
                // every descendant node is reported as added.
                foreach (Paragraph p in tparas)
                {
                    m_layout.AddNode(p);
                    addedNodes.AddRange(p.getAllNodes(false, false));
                }
            }

            // The observer may be null. Notifications go out in the order removed, updated, added.
            PageUpdateObserver observer = m_layout.GetObserver();
            if (observer != null)
            {
                // Removal notices also depend on the global Settings flag DoesNotHaveLeadingQuote;
                // updates and additions do not.
                if (removedNodes.Count > 0 && Settings.GetInstance().DoesNotHaveLeadingQuote)
                {
                    observer.NodeRemoved(removedNodes);
                }
                if (updatedNodes.Count > 0)
                {
                    observer.NodeUpdated(updatedNodes);
                }
                if (addedNodes.Count > 0)
                {
                    observer.NodeAdded(addedNodes);
                }
            }
            // Unrecognized strokes are added as standalone nodes after notification, so they never
            // appear in the observer's lists from this call.
            foreach (RResult rr in results)
            {
                if (rr is RUnRecognizedStroke)
                {
                    foreach (StrokeNode s in rr.GetStrokeNodes())
                    {
                        m_layout.AddNode(s);
                    }
                }
            }
        }
        /// - Parameter _contextualBound
        ///  The bouding region of paragraph
        /// - Parameter lines
        private List<TextLine> FindIntersectedTextLine(RectF _contextualBound, List<TextLine> lines)
        {
            // Keeps the lines whose box touches the bound and passes IsVerticalIntersect at
            // INTERSECT_OVERLAP_THRESHOLD, returned in SortLines order. The dictionary of ratios
            // is filled but does not affect the result.
            List<TextLine> retLine = new List<TextLine>();
            //key is the TextLine, value is its overlap ratio

            Dictionary<TextLine, double> dic = new Dictionary<TextLine, double>();
            List<TextLine> p = new List<TextLine>();
            foreach (TextLine t in lines)
            {
                bool inTextLine = false;
                double overlapRatio = 0.0;
                RectF lineRect = t.GetBoundingRegion();
                if (lineRect.intersect(_contextualBound))
                {
                    inTextLine = this.IsVerticalIntersect(_contextualBound, lineRect, PageConstants.INTERSECT_OVERLAP_THRESHOLD, out overlapRatio);
                    if (inTextLine)
                    {
                        if (!dic.ContainsKey(t))
                        {
                            dic.Add(t, overlapRatio);
                        }
                        retLine.Add(t);
                    }
                }
            }
            SortLines(retLine);
            return retLine;
        }
        /// <summary>
        /// Collects the root layout nodes in the region. If any of them extends past the box's
        /// right edge while also starting right of its left edge, the caller's RectF is narrowed in
        /// place, its right edge set to the words' right plus W_DX_MIN, and the search is repeated.
        /// This drops nodes that only reach in from the right.
        /// </summary>
        private List<NodeLayout> FindIntersectedParagraph(RectF _contextualBound, RectF _originalBound)
        {
            bool pDifferentRight = false;
            List<NodeLayout> paragraphs = new List<NodeLayout>();
            foreach (Node n in m_layout.GetRootNodesInRectRegion(_contextualBound))
            {
                if (n is NodeLayout)
                {
                    // IsOnRight is true when the node's right edge exceeds the bound's right edge
                    // and its left edge exceeds the bound's left edge.
                    if (this.IsOnRight(_contextualBound, n.GetBoundingRegion())) { pDifferentRight = true; }
                    paragraphs.Add((NodeLayout)n);
                }
            }
            // FindIntersectedParagraph for once more when rectBound is on  the upper right
            if (pDifferentRight)
            {
                _contextualBound.set(_contextualBound.getLeft(), _contextualBound.getTop(),
                                    _originalBound.getRight() + PageConstants.W_DX_MIN, _contextualBound.getBottom());
                paragraphs.Clear();
                foreach (Node n in m_layout.GetRootNodesInRectRegion(_contextualBound))
                {
                    if (n is NodeLayout)
                    {
                        paragraphs.Add((NodeLayout)n);
                    }
                }
            }
            SortParas(paragraphs);
            return paragraphs;
        }
        /// <summary>
        /// Tests each child of the node against the bound. If several children pass the vertical
        /// test, only those with a ratio of at least MULTILINE_OVERLAP_THRESHOLD are kept; a single
        /// passing child is kept whatever its ratio. Matching children are cast to NodeLayout.
        /// </summary>
        private List<NodeLayout> FindIntersectedBulletItem(RectF _contextualBound, NodeLayout node)
        {
            List<NodeLayout> paragraphs = new List<NodeLayout>();
            //key is the NodeLayout, value is its overlap ratio
            Dictionary<NodeLayout, double> dic = new Dictionary<NodeLayout, double>();

            foreach (Node n in node.GetChildren())
            {
                bool inBulletItem = false;
                double overlapRatio = 0.0;

                RectF itemRect = n.GetBoundingRegion();
                if (itemRect.intersect(_contextualBound))
                {
                    inBulletItem = this.IsVerticalIntersect(_contextualBound, itemRect, PageConstants.INTERSECT_OVERLAP_THRESHOLD, out overlapRatio);
                    if (inBulletItem && !dic.ContainsKey((NodeLayout)n))
                    {
                        dic.Add((NodeLayout)n, overlapRatio);
                    }
                }
            }
            //with several candidates, keep those whose overlap ratio reaches the multiline threshold
            if (dic.Count > 1)
            {
                foreach (KeyValuePair<NodeLayout, double> kvp in dic)
                {
                    if (kvp.Value >= PageConstants.MULTILINE_OVERLAP_THRESHOLD)
                    {
                        paragraphs.Add(kvp.Key);
                    }
                }
            }
            else if (dic.Count == 1)
            {
                paragraphs.Add(dic.ElementAt<KeyValuePair<NodeLayout, double>>(0).Key);
            }
            if (paragraphs.Count > 1) { SortParas(paragraphs); }
            return paragraphs;
        }
        // to find bullet lines, they are the children of bulletedList
        private List<NodeLayout> FindIntersectedBulletItem(RectF _contextualBound, RectF _originalBound, BulletedList bulletedList)
        {
            bool pDifferentRight = false;
            List<NodeLayout> paragraphs = new List<NodeLayout>();
            // Get all intersected TextLines from bulletedList
            List<Node> nodesChildList = new List<Node>();
            foreach (Node node in bulletedList.GetChildren())
            {
                if (RectF.intersects(node.GetBoundingRegion(), _contextualBound))
                {
                    nodesChildList.Add(node);
                }
            }

            foreach (Node n in nodesChildList)
            {
                if (n is NodeLayout)
                {
                    if (this.IsNodeOnRight(n, _contextualBound)) { pDifferentRight = true; }
                    paragraphs.Add((NodeLayout)n);
                }
            }

            //FindIntersectedParagraph for once more when rectBound is on  the upper right
            if (pDifferentRight)
            {
                _contextualBound.set(_contextualBound.getLeft(), _contextualBound.getTop(),
                                    _originalBound.getRight() + PageConstants.W_DX_MIN, _contextualBound.getBottom());
                paragraphs.Clear();
                foreach (Node n in m_layout.GetRootNodesInRectRegion(_contextualBound))
                {
                    if (n is NodeLayout)
                    {
                        paragraphs.Add((NodeLayout)n);
                    }
                }
            }
            SortParas(paragraphs);
            return paragraphs;
        }
        /// <summary>
        /// Same filter as the list-based overload, applied to the lines of one layout node.
        /// </summary>
        private List<TextLine> FindIntersectedTextLine(RectF _contextualBound, NodeLayout node)
        {
            List<TextLine> retLine = new List<TextLine>();
            Dictionary<TextLine, double> dic = new Dictionary<TextLine, double>();
            List<TextLine> p = new List<TextLine>();
            foreach (TextLine t in node.GetLines())
            {
                bool inTextLine = false;
                double overlapRatio = 0.0;
                RectF lineRect = t.GetBoundingRegion();
                if (lineRect.intersect(_contextualBound))
                {
                    inTextLine = this.IsVerticalIntersect(_contextualBound, lineRect, PageConstants.INTERSECT_OVERLAP_THRESHOLD, out overlapRatio);
                    if (inTextLine)
                    {
                        if (!dic.ContainsKey(t))
                        {
                            dic.Add(t, overlapRatio);
                        }
                        retLine.Add(t);
                    }
                }
            }
            SortLines(retLine);
            return retLine;
        }
        /// <summary>
        /// Returns the words of the line whose boxes intersect the bound, in the line's own word
        /// order.
        /// </summary>
        private List<InkWord> FindIntersectedWord(RectF _contextualBound, TextLine line)
        {
            List<InkWord> retWords = new List<InkWord>();
            foreach (InkWord ink in line.getWords())
            {
                if (ink.GetBoundingRegion().intersect(_contextualBound)) { retWords.Add(ink); }
            }
            return retWords;
        }
        /// <summary>
        /// Builds a search box with the recognized region's vertical extent. Each horizontal edge
        /// is pushed W_DX_MAX beyond the recognized region when that region lies within W_DX_MAX of
        /// the paragraph's matching edge; otherwise the paragraph's edge is used.
        /// </summary>
        private RectF determineContextualLineBound(RectF paraBound, RectF recoBound)
        {
            //left bound
            double left;
            if ((recoBound.getLeft() - paraBound.getLeft()) < PageConstants.W_DX_MAX)
            {
                left = recoBound.getLeft() - PageConstants.W_DX_MAX;
            }
            else
            {
                left = paraBound.getLeft();
            }
            //right bound
            double right;
            if (paraBound.getRight() - recoBound.getRight() < PageConstants.W_DX_MAX)
            {
                right = recoBound.getRight() + PageConstants.W_DX_MAX;
            }
            else
            {
                right = paraBound.getRight();
            }
            double top = recoBound.getTop();
            double bottom = recoBound.getBottom();

            return (new RectF(left, top, right, bottom));
        }
        /// <summary>
        /// True when the node's right edge exceeds the bound's right edge and its left edge exceeds
        /// the bound's left edge; the same test as IsOnRight.
        /// </summary>
        private bool IsNodeOnRight(Node n, RectF bound)
        {
            bool isOnRight = false;
            RectF nBounds = n.GetBoundingRegion();
            if (nBounds.getRight() > bound.getRight() && nBounds.getLeft() > bound.getLeft())
            {
                isOnRight = true;
            }
            return isOnRight;
        }
        /// <summary>
        /// Nodes that are horizontally disjoint are ordered left before right. Overlapping ones are
        /// ordered by ascending baseline. Example: spans 0–100 and 200–300 put the first node first
        /// whatever the baselines.
        /// </summary>
        public void SortParas(List<NodeLayout> paras)
        {
            paras.Sort(
                (lhs, rhs) =>
                {
                    RectF lhs_bound = lhs.GetBoundingRegion();
                    RectF rhs_bound = rhs.GetBoundingRegion();
                    if (lhs_bound.getRight() < rhs_bound.getLeft()) return -1;
                    if (lhs_bound.getLeft() > rhs_bound.getRight()) return 1;
                    double lhs_baseline = lhs.CalculateBaseline();
                    double rhs_baseline = rhs.CalculateBaseline();
                    if (lhs_baseline > rhs_baseline) return 1;
                    if (lhs_baseline < rhs_baseline) return -1;
                    return 0;
                }
            );
        }
        /// <summary>
        /// Same ordering as SortParas, applied to text lines: left-to-right for disjoint boxes,
        /// ascending baseline otherwise.
        /// </summary>
        public void SortLines(List<TextLine> lines)
        {
            lines.Sort(
                (lhs, rhs) =>
                {
                    RectF lhs_bound = lhs.GetBoundingRegion();
                    RectF rhs_bound = rhs.GetBoundingRegion();
                    if (lhs_bound.getRight() < rhs_bound.getLeft()) return -1;
                    if (lhs_bound.getLeft() > rhs_bound.getRight()) return 1;
                    double lhs_baseline = lhs.CalculateBaseline();
                    double rhs_baseline = rhs.CalculateBaseline();
                    if (lhs_baseline > rhs_baseline) return 1;
                    if (lhs_baseline < rhs_baseline) return -1;
                    return 0;
                }
            );
        }
        /** Estimate paragraph structure, creating new paragraphs from a flat
        list of words.
        */
        public List<Paragraph> makeParagraphs(List<InkWord> origWords)
        {
            // Works on a copy because makeTextLines removes entries from, and sorts, the list it
            // receives.
            List<Paragraph> retpars = new List<Paragraph>();
            if (origWords != null)
            {
                List<InkWord> words = new List<InkWord>();
                words.AddRange(origWords);

                // sort top to bottom
                List<TextLine> lines = makeTextLines(words);
                // Re-sorted by baseline alone, ignoring horizontal position unlike SortLines, so
                // paragraphsFromLines sees lines top to bottom.
                lines.Sort(
                    (lhs, rhs) =>
                    {
                        RectF lhs_bound = lhs.GetBoundingRegion();
                        RectF rhs_bound = rhs.GetBoundingRegion();
                        double lhs_baseline = lhs.CalculateBaseline();
                        double rhs_baseline = rhs.CalculateBaseline();

                        if (lhs_baseline > rhs_baseline) return 1;
                        if (lhs_baseline < rhs_baseline) return -1;
                        return 0;
                    }
                );
                if (lines.Count == 0)
                {
                    return retpars;
                }
                retpars = paragraphsFromLines(lines);
                return retpars;
            }
            return retpars;
        }
        /// <summary>
        /// Walks backwards because converted paragraphs are removed from the caller's list, which
        /// BuildLayout relies on to avoid adding them twice. A paragraph converts only if it has
        /// more than one line, its first line is a bullet line, and a later line is one too.
        /// </summary>
        public List<BulletedList> makeLists(List<Paragraph> paras)
        {
            List<BulletedList> lists = new List<BulletedList>();
            if (paras != null)
            {
                for (int i = paras.Count - 1; i >= 0; i--)
                {
                    List<Node> childrenLines = paras[i].GetChildren();
                    bool Bulleted = false;
                    if (childrenLines.Count > 1)
                    {
                        TextLine firstLine = (TextLine)childrenLines[0];
                        List<TextLine> tLines = new List<TextLine>();
                        List<List<TextLine>> tSectionList = new List<List<TextLine>>();
                        tLines.Add(firstLine);

                        if (isBulletLine(firstLine))
                        {
                            // Each bullet line starts a new item and the lines after it join that
                            // item. Example: "- a", "cont", "- b" become the items ["- a", "cont"]
                            // and ["- b"].
                            for (int j = 1; j < childrenLines.Count; j++)
                            {
                                TextLine tLine = (TextLine)childrenLines[j];
                                if (isBulletLine(tLine) == true)
                                {
                                    Bulleted = true;
                                    // New Paragraph
                                    tSectionList.Add(tLines);
                                    tLines = new List<TextLine>();
                                }
                                tLines.Add(tLine);
                            }

                            if (Bulleted == true)
                            {
                                //Last paragraph in the paragraph
                                if (tLines.Count != 0)
                                {
                                    tSectionList.Add(tLines);
                                }
                                //Remove useless Paragraph (If there are bullets a new Paragraph is created with all bulled listed items)
                                paras.Remove(paras[i]);

                                // Calucluate indents, so we know where to start
                                double start = tSectionList[0][0].GetBoundingRegion().getLeft();
                                double xDifBoundary = 2 * this.m_aveLetterWidth;

                                BulletedList blist = new BulletedList(xDifBoundary);
                                foreach (List<TextLine> tList in tSectionList)
                                {
                                    double left = tList[0].GetBoundingRegion().getLeft();

                                    // Calculate indent level for item
                                    int indentLevel = (int)Math.Round((left - start) / xDifBoundary);

                                    // Add Items to BulletItem.
                                    BulletItem tbitem = new BulletItem(tList, indentLevel);
                                    blist.addChild(tbitem);
                                }

                                // Add BulletedList
                                lists.Add(blist);
                            }
                        }
                    }
                }
            }
            return lists;

        }
        /// <summary>
        /// Edits the caller's list: dummy words are removed and the remaining words are sorted in
        /// place before lines are cut.
        /// </summary>
        public List<TextLine> makeTextLines(List<InkWord> words)
        {
            List<TextLine> retTextLines = new List<TextLine>();
            if (words != null)
            {
                //remove all \n (dummy words)
                for (int i = words.Count - 1; i >= 0; --i)
                {
                    if (words[i].GetText().Equals("\n") || words[i].GetText().Equals("")) { words.RemoveAt(i); }
                }

                // sort accroding to the time
                words.Sort(
                    (lhs, rhs) =>
                    {
                        long lhs_starttime = long.MaxValue;
                        long rhs_endtime = long.MaxValue;
                        foreach (Stroke s in lhs.GetStrokes())
                        {
                            if (lhs_starttime > s.getAge())
                            {
                                lhs_starttime = s.getAge();
                            }
                        }
                        foreach (Stroke s in rhs.GetStrokes())
                        {
                            if (rhs_endtime > s.getAge())
                            {
                                rhs_endtime = s.getAge();
                            }
                        }
                        if (lhs_starttime > rhs_endtime) return -1;
                        if (rhs_endtime > lhs_starttime) return 1;
                        return 0;
                    }
                );

                //split into lines
                List<InkWord> lineWords = new List<InkWord>();
                if (words.Count == 0)
                {
                    return retTextLines;
                }
                // Walking in that order, each word joins the current line while it follows the
                // previous word on the right with vertical overlap. Any other word starts a new
                // line.
                lineWords.Add(words[0]);
                for (int i = 0; i < words.Count - 1; i++)
                {
                    InkWord wordParent = words[i];
                    InkWord wordSon = words[i + 1];

                    if (IsNextWord(wordParent, wordSon, PageConstants.LINE_FORMAT_THREAHOLD))
                    {
                        lineWords.Add(wordSon);

                    }
                    else if (lineWords.Count > 0)
                    {
                        TextLine newLine = new TextLine(lineWords);
                        // Lines that end up with no children are not kept.
                        if (!(newLine.HasNoChildren()))
                            retTextLines.Add(newLine);
                        lineWords = new List<InkWord>();
                        lineWords.Add(wordSon);
                    }
                }

                if (lineWords.Count != 0)
                {
                    TextLine newLine = new TextLine(lineWords);
                    if (!(newLine.HasNoChildren()))
                        retTextLines.Add(newLine);
                }

                // Repeats until a full pass finds no pair on the same line. Each merge replaces
                // two lines with one new TextLine built from both word lists. The breaks are
                // needed because retTextLines is modified inside the foreach, and enumeration must
                // restart.
                bool isClear = false;
                while (isClear == false)
                {
                    bool shouldIterate = false;

                    // Merge All lines touching each other
                    foreach (TextLine t1 in retTextLines)
                    {
                        foreach (TextLine t2 in retTextLines)
                        {
                            // We assume that all lines are clear now,
                            // if a change was pressent the bool will be reset at the end of the iteration
                            isClear = true;
                            // Equals excludes comparing a line with itself. After a merge both
                            // breaks leave isClear false, so another pass runs.
                            if (!t1.Equals(t2) && isSameLine(t1, t2, PageConstants.LINE_FORMAT_THREAHOLD))
                            {
                                isClear = false;
                                shouldIterate = true;

                                List<InkWord> tmp_lineWords = new List<InkWord>();
                                tmp_lineWords.AddRange(t1.getWords());
                                tmp_lineWords.AddRange(t2.getWords());

                                TextLine newLine = new TextLine(tmp_lineWords);

                                // Remove lines
                                retTextLines.Remove(t1);
                                retTextLines.Remove(t2);

                                // Add Merged lines
                                retTextLines.Add(newLine);
                                break;
                            }
                        }
                        // Restart iterating foreach
                        if (shouldIterate)
                        {
                            break;
                        }
                    }

                }
            }
            return retTextLines;
        }
        /// <summary>
        /// Groups consecutive lines in the given order while isNextLine holds between neighbours,
        /// so the caller must pass lines already sorted top to bottom.
        /// </summary>
        private List<Paragraph> paragraphsFromLines(List<TextLine> lines)
        {
            List<Paragraph> pars = new List<Paragraph>();
            if (lines == null || lines.Count == 0)
            {
                return pars;
            }

            List<TextLine> lineWords = new List<TextLine>();
            lineWords.Add(lines[0]);

            for (int i = 0; i < lines.Count - 1; i++)
            {
                TextLine lineParent = lines[i];
                TextLine lineSon = lines[i + 1];

                // An aggressiveness of 1.0 makes the left-edge tolerance 2.5 × m_aveLetterWidth on
                // either side.
                if (this.isNextLine(lineParent, lineSon, 1.0))
                {
                    lineWords.Add(lineSon);
                }
                else
                {
                    // the paragraph is added in list paras
                    Paragraph newP = new Paragraph(lineWords);
                    pars.Add(newP);
                    lineWords = new List<TextLine>();
                    lineWords.Add(lineSon);
                }
            }
            //Continue with last words if exists
            if (lineWords.Count != 0)
            {
                Paragraph newP = new Paragraph(lineWords);
                pars.Add(newP);
            }
            return pars;
        }
        /// <summary>
        /// Ratio is the vertical overlap as a fraction of boundTwo's height, with the edges chosen
        /// by OnTop. Example: tops 0 and 30, bottoms 50 and 80, with OnTop true, give (50 − 30) /
        /// 50 = 0.4. When one box is more than four times the other's height, a larger edge gap
        /// under 1.2 × the taller height also counts. The out ratio is always the first figure.
        /// </summary>
        private bool IsVerticalIntersect(RectF boundOne, RectF boundTwo, double threshold, out double ratio)
        {
            bool isVerticalIntersect = false;
            if (boundOne.OnTop(boundTwo))
            {
                ratio = (boundOne.getBottom() - boundTwo.getTop()) / boundTwo.getHeight();
            }
            else
            {
                ratio = (boundTwo.getBottom() - boundOne.getTop()) / boundTwo.getHeight();
            }

            if (ratio > threshold)
            {
                isVerticalIntersect = true;
            }
            if (!isVerticalIntersect)
            {
                double minHeight = Math.Min(boundOne.getHeight(), boundTwo.getHeight());
                double maxHeight = Math.Max(boundOne.getHeight(), boundTwo.getHeight());
                if (maxHeight > 4 * minHeight)
                {
                    double gap = Math.Max(Math.Abs(boundTwo.getTop() - boundOne.getBottom()), Math.Abs(boundOne.getTop() - boundTwo.getBottom()));
                    if (gap < 1.2 * maxHeight)
                    {
                        isVerticalIntersect = true;
                    }
                }
            }
            return isVerticalIntersect;
        }
        /// <summary>
        /// Null words never follow. w2 must extend past w1's right edge and start right of w1's
        /// left edge, so overlapping boxes can still qualify, and it must also overlap w1
        /// vertically.
        /// </summary>
        private bool IsNextWord(InkWord w1, InkWord w2, double overlapthreshold)
        {
            if (w1 == null || w2 == null) { return false; }
            RectF line_bound = w1.GetBoundingRegion();
            RectF ink_bound = w2.GetBoundingRegion();
            double ratio;
            return IsOnRight(line_bound, ink_bound) && IsVerticalIntersect(line_bound, ink_bound, overlapthreshold, out ratio);
        }
        private bool IsOnRight(RectF boundOne, RectF boundTwo)
        {
            bool inRight = false;
            if (boundTwo.getRight() > boundOne.getRight() && boundTwo.getLeft() > boundOne.getLeft())
            {
                inRight = true;
            }
            return inRight;
        }
        /// <summary>
        /// Empty or null lines never match. Otherwise the lines match if t2's first word follows
        /// t1's last word, or if the whole line boxes overlap vertically by the threshold.
        /// </summary>
        private bool isSameLine(TextLine t1, TextLine t2, double overlapthreshold)
        {
            if (t1 == null || t2 == null || t1.HasNoChildren() || t2.HasNoChildren())
            {
                return false;
            }
            bool isIntersect_word1_word2 = IsNextWord(t1.lastWord(), t2.firstWord(), overlapthreshold);
            bool isIntersect_line1_word2 = false;

            RectF t1bounds = new RectF(t1.GetBoundingRegion());
            RectF t2bounds = new RectF(t2.GetBoundingRegion());

            double ratio;
            isIntersect_line1_word2 = IsVerticalIntersect(t1bounds, t2bounds, overlapthreshold, out ratio);
            
            if (!isIntersect_word1_word2)
            {
                return isIntersect_line1_word2;
            }
            return true;

        }

        /// <summary>
        /// t2 continues t1's paragraph when their left edges are within ±2.5 × aggressiveness ×
        /// m_aveLetterWidth and t2's baseline is at most m_paraCheckBoundHeight below t1's.
        /// Example: width 10 gives ±25 units. A negative dy passes, and same-line overlap at 0.2
        /// also counts.
        /// </summary>
        private bool isNextLine(TextLine t1, TextLine t2, double aggressiveness)
        {
            if (t1 == null || t2 == null)
            {
                return false;
            }
            RectF bounds1 = t1.GetBoundingRegion();
            RectF bounds2 = t2.GetBoundingRegion();
            double inchThreashold = aggressiveness;

            // calculations
            double left_x = bounds2.getLeft() - bounds1.getLeft();
            double dy = t2.GetBaseline() - t1.GetBaseline();
            double verticalThreashold = 0.0;
            bool isNear = (left_x > (-inchThreashold * 2.5 * (double)this.m_aveLetterWidth)) &&
                            left_x < (inchThreashold * 2.5 * m_aveLetterWidth);

            verticalThreashold = m_paraCheckBoundHeight;
            if (!this.m_paraCheckHorizon)
            {
                isNear = true;
            }
            bool isClose = dy <= verticalThreashold;
            return (isNear && isClose) || isSameLine(t1, t2, 0.2);
        }
        /// <summary>
        /// Returns true only when the text is not all uppercase and contains at least one of the
        /// lowercase letters b, d, f, g, h, l or y.
        /// </summary>
        private bool ADSenderContained(String input)
        {
            // if not all uppercase
            if (!input.All(c => Char.IsUpper(c)))
            {
                // aceknowledge all double letters
                foreach (char c in input)
                {
                    if (c == 'b' || c == 'd' || c == 'f' || c == 'g' || c == 'l' || c == 'y' || c == 'h')
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        // Bulleted list functions
        private bool isBulletLine(TextLine line)
        {
            bool containsBullet = false;
            if (line != null)
            {
                InkWord word = line.firstWord();
                if (word != null)
                {
                    {
                        String tstring = word.GetText();
                        if (tstring != null)
                        {
                            // The ^ anchor means only the first character is tested; the rest of
                            // the word is ignored.
                            containsBullet = Regex.IsMatch(tstring, @"^[\*\-\~\^_\=]");
                        }
                    }
                }
            }
            return containsBullet;
        }
    }
}
