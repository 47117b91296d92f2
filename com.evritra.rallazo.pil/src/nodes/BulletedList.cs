using com.evritra.rallazo.pil.model;
using System;
using System.Collections.Generic;
using System.Text;


namespace com.evritra.rallazo.pil.nodes
{
    /**
	 * A BulleteList is our representation of a set of bullets.
	 * A set of words belong to a word can all be accessed through this class.
	 *
	 */
    public class BulletedList : NodeLayout
    {
        private static readonly string TAG = typeof(BulletedList).Name;

        private const uint GUIDE_COLOR = 4282033762u;
        private const uint BACK_COLOR = 809100151u;
        private const double GUIDE_LINE_WIDTH = 1d;

        private double m_indentSize = PageConstants.DEFAULT_WORD_SPACING * 4d;

        public BulletedList()
        {
        }

        public BulletedList(double indentSize)
        {
            m_indentSize = indentSize;
        }

        /**
         * Adds the given bullet item the the list
         * @param item
         */
        public void addChild(BulletItem item)
        {
            // An index of -1 is passed for the position; updateConstants must run after the add
            // because it reads the first child.
            AddChild(item, -1);
            updateConstants();
        }

        /**
         * Gets the indent size of the bulleted list
         * The indent size is how much the individual words in the list are indented from the left end of the soft boundary
         * @return Indent size
         */
        public Double getIndentSize()
        {
            return m_indentSize;
        }

        /**
         * Gets the first bullet in the list
         * @return the bullet character
         */
        public InkWord getFirstBullet()
        {
            // Throws when the list is empty, as do getLastBullet and getFirstItem.
            return ((BulletItem)m_children[0]).getBullet();
        }

        /**
         * Gets the last bullet in the list
         * @return the bullet character
         */
        public InkWord getLastBullet()
        {
            return ((BulletItem)m_children[m_children.Count - 1]).getBullet();
        }

        /**
         * Gets the first bullet item in the list
         * @return the first bullet item in the list
         */
        public BulletItem getFirstItem()
        {
            return (BulletItem)m_children[0];
        }

        /**
         * Copy protocol for the bulleted list. It copies every bullet item of the list.
         * @see BulletItem.set(BulletItem)
         * @param bl2
         */
        public void set(BulletedList bl2)
        {
            // Existing wrap rectangles and children are discarded first. Each added item runs
            // addChild, so the constants are recomputed once per item and end up based on the full
            // list. Each item of bl2 is rebuilt as a new item with its bullet and level; the lines
            // themselves are shared, not copied.
            m_wrapRects.Clear();
            m_children.Clear();
            foreach (Node n in bl2.GetChildren())
            {
                BulletItem item = (BulletItem)n;
                addChild(new BulletItem(item.GetLines(), item.getLevel()));
            }
        }

        /**
         * Gets all the words in a bulleted list.
         * @see NodeLayout.getWords()
         */
        public override List<InkWord> GetWords()
        {
            List<InkWord> words = new List<InkWord>();
            foreach (Node n in m_children)
            {
                // Each child is cast to Paragraph here while other methods cast to BulletItem, so
                // children must satisfy both casts.
                words.AddRange(((Paragraph)n).GetWords());
            }
            return words;
        }

        /**
         * Computes the average height of a line in bulleted list
         *
         * @see NodeLayout.getAverageLineHeight()
         */
        public override Double GetAverageLineHeight()
        {
            List<TextLine> lines = GetLines();
            if (lines.Count > 0)
            {
                double totHeight = 0;
                foreach (TextLine l in lines)
                {
                    totHeight += l.GetBoundingRegion().getHeight();
                }
                // Returns 0 for a list with no lines rather than dividing by zero.
                return totHeight / lines.Count;
            }
            return 0;
        }

        /**
         * Computes the letters width in a bulleted list
         *
         * @see NodeLayout.getAverageLetterWidth()
         */
        public override Double GetAverageLetterWidth()
        {
            double totwidth = 0;
            int numLetters = 0;
            foreach (Node n in m_children)
            {
                // Only InkWords directly under a TextLine of a BulletItem are counted.
                if (n is BulletItem)
                {
                    foreach (Node n2 in n.GetChildren())
                    {
                        if (n2 is TextLine)
                        {
                            foreach (Node n3 in n2.GetChildren())
                            {
                                if (n3 is InkWord)
                                {
                                    totwidth += n3.GetBoundingRegion().getWidth();
                                    // The width is spread over recognized characters, so a word
                                    // with no text adds width but no letters. Example: two words
                                    // 60 and 40 wide with texts of 4 and 6 letters give 100 / 10 =
                                    // 10. With no letters at all it returns 0.
                                    numLetters += n3.GetText().Length;
                                }
                            }
                        }
                    }
                }
            }
            if (numLetters > 0)
            {
                return totwidth / numLetters;
            }
            return 0;
        }


        /**
         * Returns an empty vector as the bulleted list has no stroke nodes
         *
         * @see NodeLayout.getStrokeNodes()
         */
        public override List<StrokeNode> getStrokeNodes()
        {
            List<StrokeNode> nodes = new List<StrokeNode>();
            return nodes;  // No StrokeNodes here
        }

        /**
         * Returns a list of TextLine with all the TextLines in the bulleted list
         *
         * @see NodeLayout.getLines()
         */
        public override List<TextLine> GetLines()
        {
            List<TextLine> lines = new List<TextLine>();
            foreach (Node n in m_children)
            {
                lines.AddRange(((BulletItem)n).GetLines());
            }
            return lines;
        }

        /**
         * Gets all the nodes in the bulleted list
         *
         * @see NodeLayout.getAllNodes()
         */
        public override List<Node> getAllNodes(bool includePara, bool includeStrokeNode)
        {
            List<Node> list = new List<Node>();
            if (includePara)
            {
                // The includePara flag adds this list and each item's direct children; bullet
                // items themselves are always added.
                list.Add(this);
            }
            foreach (Node n in m_children)
            {
                var bullet = (BulletItem)n;
                list.Add(bullet);
                foreach (Node n2 in bullet.GetChildren())
                {
                    if (includePara)
                    {
                        list.Add(n2);
                    }
                    foreach (Node n3 in n2.GetChildren())
                    {
                        // With includeStrokeNode, each grandchild and its own children are added,
                        // going two levels below the item's children.
                        if (includeStrokeNode)
                        {
                            list.Add(n3);
                            list.AddRange(n3.GetChildren());
                        }
                    }
                }
            }
            return list;
        }

        /**
         * Currently no support for this method
         * Future Support would be useful for command architecture.
         * @see NodeLayout.removeWord(InkWord)
         */
        public override Boolean removeWord(InkWord word)
        {
            return false;
        }

        /**
         * Removes any words from the bulleted list that are listed in the given list of words.
         * <p>
         * This method iterates through the bulted list searching for any words that appear in the list of words
         * passed as a parameter.
         * For example, this function can be used by a recognition manager to remove recognized text from its parent
         * node.
         * 
         * @param l
         *            A list of InkWords which try to remove from the bulleted list.
         */
        public override void removeWords(List<InkWord> l)
        {
            foreach (Node n in GetChildren())
            {
                ((BulletItem)n).removeWords(l);
            }
        }

        /**
         * Reflows the bulleted list to fit within the current bounding area of the bulleted list. This is an internal function called by a Page object
         * when requesting that all floating nodes updateWrap to fit within the current available area.
         * <p>
         * This function is typically only called from the root level of the node hierarchy (for example, by a page).
         * 
         * @see NodeLayout.updateWrap()
         */
        public override void updateWrap()
        {
            if (m_children.Count != 0)
            {
                // Placement starts from the baseline stored by updateConstants, not from the first
                // item's current position.
                double yval = m_topBaseline;
                for (int i = 0; i < m_children.Count; i++)
                {
                    BulletItem n = (BulletItem)m_children[i];
                    n.setConstants(m_lineSpacing, m_wordSpacing, m_rightLim);
                    // Each item is moved vertically so its first baseline lands on yval;
                    // horizontal position is left unchanged. The first item keeps m_topBaseline,
                    // so the list top stays put while items below it close up or spread out.
                    n.Offset(0, yval - n.firstLine().GetBaseline());
                    // Old wrap rectangles are dropped before the new ones are tested, so an item
                    // that moved out of an area no longer wraps around it.
                    n.clearWrapRects();
                    foreach (RectF wir in m_wrapRects)
                    {
                        // The test uses the item's bounding region after the offset above, so it
                        // has to come after the move.
                        if (RectF.intersects(n.GetBoundingRegion(), wir))
                        {
                            n.addWrapRect(wir);
                        }
                    }
                    // The next item starts one line spacing below this item's last baseline.
                    // Example: last baseline 200 and spacing 33 put the next first baseline at
                    // 233. This has to follow the wrap rectangles so the item's own lines are
                    // final before the next one is placed.
                    yval = n.lastLine().GetBaseline() + m_lineSpacing;
                }  // end for each paragraph
            } // end if not empty
        } // end updateWrap()

        /**
         * Get all the text the the bulleted list. Strokenodes not having an associated recognized text are skipped.
         *
         * @see NodeLayout.getText()
         */
        public override String GetText()
        {
            StringBuilder buf = new StringBuilder();
            foreach (Node n in m_children)
            {
                BulletItem item = (BulletItem)n;
                buf.Append(item.GetText());
                // Every item, the last included, ends with a newline, so an empty list yields an
                // empty string.
                buf.Append("\n");
            }
            return buf.ToString();
        }

        /**
         * Gets all the strokes in the bulleted list. This is usually used when extracting only that information that needs
         * to persisted to a file
         * @see NodeLayout.getStrokes()
         */
        public override List<Stroke> GetStrokes()
        {
            List<Stroke> strokes = new List<Stroke>();
            foreach (Node n in m_children)
            {
                strokes.AddRange(((BulletItem)n).GetStrokes());
            }
            return strokes;
        }

        /**
         * Get all the stroke nodes in the bulleted list
         *
         * @see NodeLayout.getStrokeNodeList()
         */
        public override List<StrokeNode> GetStrokeNodeList()
        {
            List<StrokeNode> nodes = new List<StrokeNode>();
            foreach (Node n in m_children)
            {
                nodes.AddRange(((BulletItem)n).GetStrokeNodeList());
            }
            return nodes;
        }

        /**
         * Remove the associated stroke of a strokenode. Currently we do not have a mechanism to gurantee that
         * a StrokeNode will always contain only one stroke in it.
         *
         * @see NodeLayout.removeStroke(Stroke)
         */
        internal override Boolean RemoveStroke(Stroke s)
        {
            Boolean output = false;
            if (s != null)
            {
                // Walks backwards so that RemoveAt on the matched child does not shift any index
                // still to be visited; the loop stops at the first child holding the stroke.
                for (int i = m_children.Count - 1; i >= 0; i--)
                {
                    if (m_children[i].GetStrokes().Contains(s))
                    {
                        output = m_children[i].RemoveStroke(s);
                        // A bullet item left with no strokes is removed from the list, even when
                        // RemoveStroke reported false.
                        if (m_children[i].GetStrokes().Count == 0)
                        {
                            m_children.RemoveAt(i);
                        }
                        if (output)
                        {
                            // The bounds are only recomputed when a stroke was actually removed.
                            CalculateBoundingRegion();
                        }
                        break;
                    }
                } // end for all children
            } // end if s!=null
            return output;
        } // end removeStroke(Stroke)

        /**
         *
         *
         *
         * @see NodeLayout.registerElements()
         */
        protected override void registerElements()
        {
            base.registerElements();
        }

        /**
         *
         *
         *
         * @see NodeLayout.calculateBoundingRegion()
         */
        internal override void CalculateBoundingRegion()
        {
            base.CalculateBoundingRegion();
            // A negative inset grows the region by 10 on each side, so the list's area is larger
            // than its ink.
            m_boundingRegion.inset(-10, -10); 
        }

        /**
         *
         *
         *
         * @see NodeLayout.printContents(int)
         */
        protected override String printContents(int level)
        {
            String repr = Node.indent(level) + "BL" + m_ID;
            return repr;
        }

        /**
         *
         *
         * @see NodeLayout.calculateGuides()
         */
        protected override void calculateGuides()
        {
            base.calculateGuides();
        }

        /**
         * Pre-Computes important values that will be used by the reflow algorithm
         *
         */
        private void updateConstants()
        {
            // Reads the first item's first line, so this needs at least one child; addChild always
            // adds before calling here, so the list is never empty at this point.
            m_topBaseline = ((BulletItem)m_children[0]).firstLine().GetBaseline();
            List<TextLine> lines = GetLines();
            m_lineSpacing = PageConstants.DEFAULT_LINE_SPACING;
            if (lines.Count > 1)
            {
                // Average baseline gap across the whole list. Example: three lines with baselines
                // 100, 130 and 166 give (166 - 100) / 2 = 33. With one line the page default is
                // used, since there is no gap to measure.
                m_lineSpacing = (lines[lines.Count - 1].GetBaseline() - lines[0].GetBaseline())
                        / (lines.Count - 1);
            }
            m_wordSpacing = getFirstItem().getWordSpacing();
            // Width and limits come from the bounding region as it stands now, before the new item
            // is folded in by any later recalculation.
            m_width = m_boundingRegion.getWidth();
            m_leftLim = m_boundingRegion.getLeft();
            m_rightLim = m_boundingRegion.getRight();
        }

    }
}
