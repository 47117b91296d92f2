/*
 * Groups handwritten TextLine children into a paragraph and derives layout values from them: line
 * spacing, word spacing, width, wrap limits and top baseline. Adding a line through
 * AddChild(TextLine) recomputes these. updateGeometry then anchors the limits to the current
 * bounds. updateWrapImp clears the lines and lays every word out again, greedily and left to
 * right, at baselines spaced by the line spacing and around wrap rectangles. DeleteReflowWords
 * removes chosen words and closes the gaps they leave by moving stroke nodes. It can pull words up
 * from lower lines through DeleteReflowFollowingWords, and it returns every node it moved so the
 * caller can redraw them.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation;
using com.evritra.rallazo.pil.model;
using System.Runtime.CompilerServices;

namespace com.evritra.rallazo.pil.nodes
{
    public class Paragraph : NodeLayout
    {
        private static readonly string TAG = typeof(Paragraph).Name;
        //
        private static double GUIDE_LINE_WIDTH = 1.0;
        

        /// <summary>
        /// Widest MaxTextLineWidth among lines added through AddChild(TextLine). It starts at
        /// MinValue so the first line always sets it, and this class only ever raises it. The
        /// delete reflow uses it for its right bound.
        /// </summary>
        private double maxParagraphWidth = double.MinValue;       

        //
        protected String m_text;
        /// <summary>
        /// Set by updateConstants; until then updateWrap first computes bounds, constants and
        /// geometry.
        /// </summary>
        protected bool m_initialized;

		public Paragraph ()
		{

			m_text = "";
			
			// The limits start inverted (left at MaxValue, right at MinValue) until updateGeometry
			// or updateConstants sets them from real bounds.
			m_lineSpacing = PageConstants.DEFAULT_LINE_SPACING;
            m_wordSpacing = PageConstants.DEFAULT_WORD_SPACING;
            m_leftLim = double.MaxValue;
            m_rightLim = double.MinValue;
		}

		public Paragraph (List<TextLine> currentPara) : this()
        {
            foreach (TextLine tl in currentPara)
            {
                AddChild(tl);
                
            }


        }
        

        /// <summary>
        /// Constants are recomputed after every line, so the spacing always reflects all lines
        /// added so far.
        /// </summary>
        public void AddChild(TextLine tl)
        {
            AddChild(tl,-1);
            updateConstants();

            if(tl.MaxTextLineWidth > maxParagraphWidth)
            {
                maxParagraphWidth = tl.MaxTextLineWidth;
            }

        }

        /// <summary>
        /// GetWords lists words by line and then in child order, so this is the last child word of
        /// the last line; it returns null when there are no words.
        /// </summary>
        public InkWord lastWord()
        {
            List<InkWord> words = GetWords();
            if (words.Count == 0)
            {
                return null;
            }
            else
            {
                return words[words.Count - 1];
            }
        }

        /// <summary>
        /// Needs at least one child line; every child is cast to TextLine.
        /// </summary>
        public TextLine lastLine()
        {
            return (TextLine) this.m_children[this.m_children.Count - 1];
        }

        public TextLine firstLine()
        {
            return (TextLine)(m_children[0]);
        }

        /// <summary>
        /// Sums each height divided by the word count: heights 20 and 30 give 10 + 15 = 25. With no
        /// words the loop never runs and the result is 0.
        /// </summary>
        public double averageWordHeight()
        {
            double avg = 0.0;

            List<InkWord> words = GetWords();
            int numWords = words.Count;

            foreach (InkWord w in words)
            {
                double words_height = w.GetBoundingRegion().getHeight();
                double average = words_height / numWords;
                avg += average;
            }
            return avg;
        }

        public double getWordSpacing()
        {

            double spacing = 0.0;
            // Divisor is the total word count, so the per-line weights sum to one.
            int numWords = GetWords().Count;

            if(numWords == 0)
            {
                return 0;
            }

            // Weighted by word count: a 3-word line with spacing 10 and a 1-word line with spacing
            // 20 give 10 * 3/4 + 20 * 1/4 = 12.5.
            foreach (Node tl in m_children)
            {
                double n = ((TextLine)(tl)).getWordSpacing();
                double d = ((TextLine)(tl)).getWords().Count;
                spacing += ((n * d) / numWords);
            }

            return spacing;
        }

        /// <summary>
        /// Mean gap between consecutive baselines: baselines 100, 150 and 210 give (50 + 60) / 2 =
        /// 55. Fewer than two lines, or a mean of zero or less, falls back to the default.
        /// </summary>
        public double GetAverageLineSpacing()
        {
            double spacing = 0.0;
            int numSpaces = m_children.Count - 1;
            if (numSpaces > 0)
            {
                double temp = 0.0;
                for (int i = 1; i <= numSpaces; i++)
                {
                    temp += ((TextLine)(m_children[i])).CalculateBaseline() - ((TextLine)(m_children[i - 1])).CalculateBaseline();
                }
                spacing = temp / numSpaces;
            }
            if (spacing <= 0.0)
                spacing = PageConstants.DEFAULT_LINE_SPACING;
            return spacing;
        }
        

        /// <summary>
        /// Wrap rectangles are dropped as well. Each copied line goes through AddChild(TextLine),
        /// so the constants follow the new lines, while maxParagraphWidth can only grow.
        /// </summary>
        public void set(Paragraph p)
        {
            m_wrapRects.Clear();
            m_children.Clear();
            foreach (Node n in p.GetChildren())
            {
                AddChild((TextLine)n);
            }
        }

        public void setText(String text)
        {
            this.m_text = text;
        }

        /// <summary>
        /// Rebuilds m_text from the lines, adding a newline after each one and skipping lines whose
        /// text is null, so any value from setText is overwritten.
        /// </summary>
        public override String GetText()
        {
            m_text = "";
            if (GetChildren().Count > 0)
            {
                foreach (Node n in GetChildren())
                {
                    if (n is TextLine)
                    {
                        if (((TextLine)(n)).GetText() != null)
                        {
                            m_text += ((TextLine)(n)).GetText();
                            m_text += "\n";
                        }
                    }
                }
            }
            return m_text;
        }

        //returns the strokes in this paragraph
        public override List<Stroke> GetStrokes()
        {
            List<Stroke> strokes = new List<Stroke>();
            foreach ( Node n in m_children )
            {
                if (n is TextLine)
                    strokes.AddRange(((TextLine) n).GetStrokes());
            }
            return strokes;
        }

        public override List<StrokeNode> GetStrokeNodeList()
        {
            List<StrokeNode> strokenodes = new List<StrokeNode>();
            foreach (Node n in m_children)
            {
                if (n is TextLine)
                    strokenodes.AddRange(((TextLine)n).GetStrokeNodeList());
            }
            return strokenodes;
        }

        /// <summary>
        /// Collects only InkWord children of TextLine children, in line order.
        /// </summary>
        public override List<InkWord> GetWords()
        {
            List<InkWord> words = new List<InkWord>();
            foreach (Node n in m_children)
            {
                if (n is TextLine)
                {
                    foreach (Node inkword in n.GetChildren())
                    {
                        if (inkword is InkWord)
                            words.Add((InkWord)inkword);
                    }
                }
            }
            return words;
        }

        /// <summary>
        /// Mean bounding height of the child lines, or 0 with no lines.
        /// </summary>
        public override double GetAverageLineHeight()
        {
            double avgHeight = 0;
            if(m_children.Count >0)
            {
                foreach (Node n in m_children)
                {

                    avgHeight += n.GetBoundingRegion().getHeight();
                }
                return avgHeight / m_children.Count;
            }

            return 0;
            
        }

        /// <summary>
        /// Total word width divided by the total character count of the words' text: widths 60 and
        /// 40 with texts of 3 and 2 letters give 100 / 5 = 20. It returns 50 when no letters are
        /// counted.
        /// </summary>
        public override double GetAverageLetterWidth()
        {
            double avgWidth = 0;
            int numLetters = 0;
            foreach(Node n in m_children)
            {
                if(n is TextLine)
                {
                    foreach (Node n2 in n.GetChildren())
                    {
                        if(n2 is InkWord)
                        {
                            avgWidth += n2.GetBoundingRegion().getWidth();
                            numLetters += n2.GetText().Length;
                        }
                    }
                }
            }

            if(numLetters > 0)
                return avgWidth / numLetters;
            return 50;
        }

        public override List<StrokeNode> getStrokeNodes()
        {
            List<StrokeNode> strokeNodes = new List<StrokeNode>();
            foreach (Node inkWord in GetWords())
            {
                foreach (Node n in inkWord.GetChildren())
                {
                    if (n is StrokeNode)
                        strokeNodes.Add((StrokeNode)n);
                }
            }
            return strokeNodes;
        }

        public override List<TextLine> GetLines()
        {
            List<TextLine> lines = new List<TextLine>();
            foreach (Node n in m_children)
            {
                lines.Add((TextLine)n);
            }
            return lines;
        }

        /// <summary>
        /// Pre-order listing: the paragraph itself when requested, then each line followed by its
        /// words, and each word followed by its own children when includeStrokeNode is set.
        /// </summary>
        public override List<Node> getAllNodes(Boolean includePara, Boolean includeStrokeNode)
        {
            List<Node> nodes = new List<Node>();
            if(includePara == true)
                nodes.Add(this);
            foreach (Node line in m_children)
            {
                nodes.Add(line);
                foreach (Node w in line.GetChildren())
                {
                    nodes.Add(w);
                    if(includeStrokeNode == true)
                        nodes.AddRange(w.GetChildren());
                }

            }
            return nodes;
        }

        /// <summary>
        /// Searches lines from last to first and handles only the first line holding the stroke. A
        /// line left with no strokes is dropped. Bounds are recalculated only when the line reports
        /// success; null or a stroke that is not found gives false.
        /// </summary>
        internal override bool RemoveStroke(Stroke s)
        {
            bool done = false;
            if (s != null)
            {
                for (int i = (m_children.Count - 1); i >= 0; i--)
                {
                    if (m_children[i].GetStrokes().Contains(s))
                    {
                        done = m_children[i].RemoveStroke(s);
                        if (m_children[i].GetStrokes().Count == 0)
                            m_children.RemoveAt(i);
                        if (!done)
                            break;
						CalculateBoundingRegion();
                        break;
                    }
                }
            }
            return done;
        }

        //removes specific word
        public override Boolean removeWord(InkWord w)
        {
            // Only the first line found, searching from the end, loses the word. An emptied line
            // is removed before the rewrap.
            if (w != null)
            {
                for (int i = (m_children.Count - 1); i >= 0; i--)
                {
                    if (m_children[i].GetChildren().Contains(w))
                    {
                        m_children[i].RemoveChild(w);
                        if (m_children[i].HasNoChildren())
                        {
                            m_children.RemoveAt(i);
                        }
                        updateWrap();
                        return true;
                    }
                }
            }
            return false;
        }

        public override void removeWords(List<InkWord> l)
        {
            if (l != null)
            {
                // Every word is checked against every line. The order afterwards matters:
                // updateGeometry refreshes m_topBaseline and the limits that updateWrapImp reads.
                foreach (InkWord w in l)
                {
                    for (int i = (m_children.Count - 1); i >= 0; i--)
                    {
                        TextLine tl = (TextLine)m_children[i]; 
                        if (tl.GetChildren().Contains(w))
                        {
                            // Removed through RemoveChild, as removeWord does.
                            tl.RemoveChild(w);
                            if (tl.HasNoChildren())
                            {
                                m_children.RemoveAt(i);
                            }
                        }
                    }
                }
                CalculateTimeStamp();
                updateGeometry();
                updateWrap();
            }
        }

        public override void updateWrap()
        {
            // The lazy setup covers a paragraph that has never run updateConstants. Paragraphs
            // with a single line never reflow here.
            if (!m_initialized)
            {
               CalculateBoundingRegion();
               updateConstants();
               updateGeometry();
            }
            if (m_children.Count > 1)
            {
                updateWrapImp();
            }
        }

        public double MaxParagraphWidth
        {
            get
            {
                return this.maxParagraphWidth;
            }
        }
      
        

        protected override void registerElements()
        {
            // The guide branch is empty, so this always ends up in the base registration.
            if (PageConstants.ENABLE_HW_GUIDES)
            {
            }
            base.registerElements();
        }

        protected override String printContents(int level)
        {
            return Node.indent(level) + "P" + m_ID;
        } //end print
        

        //only for debug view purposes
        protected override void calculateGuides()
        {
            base.calculateGuides();
            if (m_children.Count > 1)
            {
                double w = (m_children[0]).GetBoundingRegion().getHeight();
                double s = m_children[1].GetBaseline() - m_children[0].GetBaseline();
                double x = m_leftLim;
                TextLine tl = firstLine();
                TextLine fl = lastLine();
                Point tl_start = new Point(x, tl.GetBoundingRegion().getTop() - (2 * tl.GetBoundingRegion().getHeight() / 8)); //start of the line bottom guide
                Point tl_end = new Point(x, fl.GetBoundingRegion().getBottom() + (6 * tl.GetBoundingRegion().getHeight() / 4) + s);//end of the line bottom guide
                // Loops Count + 1 times, giving one guide per line plus one below: baselines 100
                // and 140 give s = 40 and guide y values 100, 140, 180.
                for (int i = 0; i <= m_children.Count; i++)
                {
                    double guideY = m_children[0].GetBaseline();
                    double offsetY = guideY + (s * i);
                    Point start = new Point(GetBoundingRegion().getLeft() - w, offsetY);
                    Point end = new Point(GetBoundingRegion().getRight() + w, offsetY);
                }
            }
        }

        /// <summary>
        /// The right limit is rebuilt from the stored width, so the wrap width survives when the
        /// block moves: left 50 and width 400 give a right limit of 450.
        /// </summary>
        internal override void updateGeometry()
        {
            base.updateGeometry();
            
            if (m_children.Count > 0)
            {
                this.m_topBaseline = ((TextLine)m_children[0]).GetBaseline();
            }

            this.m_leftLim = this.m_boundingRegion.getLeft();
            this.m_rightLim = this.m_leftLim + this.m_width;

        }

		/// <summary>
		/// Line spacing is the baseline span divided by the gaps: baselines 100 and 190 over 3
		/// lines give 45. Word spacing is a plain mean of per-line spacing, unlike the
		/// word-weighted getWordSpacing. With no lines both spacings keep their values, but the
		/// width is still taken and the paragraph is marked initialized.
		/// </summary>
		protected void updateConstants()
        {
           if (m_children.Count != 0)
            {

                if(m_children.Count == 1)
                {
                    this.m_lineSpacing = PageConstants.DEFAULT_LINE_SPACING;
                }
                else
                {
                    this.m_lineSpacing = (m_children[m_children.Count - 1].GetBaseline() - m_children[0].GetBaseline()) / (m_children.Count - 1);
                }
                this.m_wordSpacing = 0;
                foreach (Node n in m_children)
                {
                    this.m_wordSpacing += (((TextLine)n).getWordSpacing() / m_children.Count);
                }

            }

            this.m_width = m_boundingRegion.getWidth();
            m_initialized = true;

        }

        protected void updateWrapImp()
        {
            
            RectF boundingRegion = GetBoundingRegion();
            List<InkWord> words = GetWords();

            // Wrap rectangles that no longer touch the paragraph are discarded, so they don't push
            // words around.
            for (int i = m_wrapRects.Count - 1; i >= 0; i--)
            {
                if (!RectF.intersects(boundingRegion, m_wrapRects[i]))
                {
                    m_wrapRects.RemoveAt(i);
                }
            }

            double yTop = this.m_topBaseline;
            // Words were collected before the lines are cleared; the words are then placed again
            // and grouped into new lines.
            this.m_children.Clear();

            int currentLine = 0;
            List<TextLine> wrappedLines = new List<TextLine>();
            Point p = new Point();
            while (words.Count != 0)
            {

                List<InkNode> currentWords = new List<InkNode>();
                bool endOfLine = false;

                p.X = m_leftLim;
                p.Y = (m_lineSpacing * currentLine) + yTop;

                double adjust = 0.0;

                while (!endOfLine && words.Count != 0)
                {
                    InkWord w = words[0];
                    RectF r = new RectF(w.GetBoundingRegion());

                    // Puts the word's baseline on p.Y: a word with top 80 and baseline 100 gets
                    // its top at p.Y - 20.
                    r.offsetTo(p.X + adjust, p.Y + w.GetBoundingRegion().getTop() - w.GetBaseline());

                    foreach (RectF rf in this.m_wrapRects)
                    {
                        if (RectF.intersects(r, rf))
                        {
                            // The word jumps past the rectangle plus one word spacing: rectangle
                            // right 300, word left 250 and spacing 10 give a shift of 60. adjust
                            // carries the shift to later words on the same line and is reset for
                            // each line.
                            double rf_right = rf.getRight() - r.getLeft() + m_wordSpacing;
                            adjust += rf_right; //adjust Width
                            r.offset(rf_right, 0);
                        }
                    }

                    // A word that does not fit starts a new line; it stays first in the list and
                    // is retried there. A word that fits on no line is placed alone on its own line.
                    if (r.getRight() > m_rightLim && currentWords.Count != 0)
                    {
                        currentLine += 1;
                        endOfLine = true;
                        p.X = m_leftLim;
                        p.Y = (m_lineSpacing * currentLine) + yTop;
                    }
                    else
                    {
                        // The word itself is moved to the computed rectangle. p.X advances by
                        // width plus spacing, while adjust is added on top of it separately.
                        w.SetCenter(r.getCenterX(), r.getCenterY());
                        currentWords.Add(w);
                        words.Remove(w);
                        p.X = p.X + w.GetBoundingRegion().getWidth() + m_wordSpacing;
                        p.Y = (m_lineSpacing * currentLine) + yTop;
                    }
                }

                
                if (currentWords.Count != 0)
                {
                    wrappedLines.Add(new TextLine(currentWords));
                }

            }
            // The base AddChild is used, so the layout constants and maxParagraphWidth are not
            // recomputed from the wrapped lines.
            foreach (TextLine tl in wrappedLines)
            {
                AddChild(tl, -1);
            }
        }

        /// <summary>
        /// The reflow limit is the larger of the paragraph's left + MaxParagraphWidth and the page
        /// right margin: left 100, width 500 and margin 550 give 600. It returns each stroke node,
        /// word and line that was moved or changed.
        /// </summary>
        public List<Node> DeleteReflowWords(List<InkWord> deleteWords)
        {
            List<Node> modifiedNodes = new List<Node>();
            List<Node> children = GetChildren();
            List<Node> rm_lines = new List<Node>();
            RectF boundingRegion = new RectF(GetBoundingRegion());
            var rightMargin = Settings.GetInstance().PageRightMargin.X;
            var paragraphMaxX = boundingRegion.getLeft() + MaxParagraphWidth;
            
            var maxX = paragraphMaxX > rightMargin ? paragraphMaxX : rightMargin;

            // List.Sort reorders the caller's list in place.
            this.SortWord(deleteWords);
            foreach (InkWord cw in deleteWords)
            {
                Node line = cw.GetParent();
                if (line != null && line is TextLine)
                {
                    if (!rm_lines.Contains(line))
                    {
                        rm_lines.Add(line);
                    }
                }
            }

            // Lines without a deleted word are skipped and dropped from the work list.
            while (children.Count != 0)
            {
                Node line = children[0];
                RectF lineBounds = new RectF(line.GetBoundingRegion());
                if (!rm_lines.Contains(line))
                {
                    children.Remove(line);
                    continue;
                }

                List<InkWord> lineWords = new List<InkWord>();

                foreach (Node w in line.GetChildren())
                {
                    if (w is InkWord)
                    {
                        lineWords.Add((InkWord)w);
                    }
                }

                bool deleteWord = false;
                bool offsetCalc = false;
                RectF checkWord = null;
                double offset = 0f;

                while (lineWords.Count != 0)
                {
                    InkWord w = lineWords[0];
                    RectF wordbounds = new RectF(w.GetBoundingRegion());

                    if (deleteWords.Contains(w))
                    {
                        // A run of deleted words produces one offset: their widths plus the gaps
                        // inside the run. Widths 30 and 40 with a gap of 10 give 80.
                        offset = wordbounds.getWidth();
                        checkWord = new RectF(wordbounds);
                        lineWords.Remove(w);
                        line.RemoveChild(w);

                        //if there are consecutive words to delete
                        bool end = true;
                        while (end && lineWords.Count != 0)
                        {
                            InkWord next = lineWords[0];
                            if (deleteWords.Contains(next))
                            {
                                double wordSpacing = (next.GetBoundingRegion().getLeft() - checkWord.getRight());
                                offset += wordSpacing;
                                offset += next.GetBoundingRegion().getWidth();
                                lineWords.Remove(next);
                                checkWord = new RectF(next.GetBoundingRegion());
                                line.RemoveChild(next);

                            }
                            else
                            {
                                end = false;
                            }
                        }
                            
                        deleteWord = true;
                    }
                    else
                    {

                        if (deleteWord)
                        {
                            if (!offsetCalc)
                            {
                                // The gap after the run is added once, before the first kept word,
                                // unless the stroke reflow setting is on: with a gap of 12 the 80
                                // becomes 92. Every later kept word on the line moves left by that
                                // total.
                                double gap = wordbounds.getLeft() - checkWord.getRight();
                                if (!Settings.GetInstance().M_isStrokeReflow)
                                {
                                    offset += gap;
                                }
                                offsetCalc = true;

                            }
                            foreach (Node n in w.GetChildren())
                            {
                                if (n is StrokeNode)
                                {
                                    n.Offset(-offset, 0);
                                    if (!modifiedNodes.Contains(n))
                                    {
                                        modifiedNodes.Add(n);
                                    }
                                }
                            }
                            w.updateGeometry();

                            if (!modifiedNodes.Contains(w))
                            {
                                modifiedNodes.Add(w);
                            }
                        }
                        lineWords.Remove(w);
                    }
                }

                line.updateGeometry();

                children.Remove(line);

                //follow reflow
                List<Node> followingLines = new List<Node>();
                foreach (Node followLine in children)
                {
                    RectF followLineBounds = new RectF(followLine.GetBoundingRegion());
                    // A following line lies wholly lower: both its top and its bottom are below
                    // this line's.
                    if (followLineBounds.getTop() > lineBounds.getTop() && followLineBounds.getBottom() > lineBounds.getBottom())
                    {
                        followingLines.Add(followLine);
                    }
                }

                List<Node> deleteLineChildren = line.GetChildren(); //removed line

                // A line that still has words pulls up the first word of the next lower line only
                // if it fits before maxX after one default word spacing. The first child of that
                // line must be an InkWord.
                if (deleteLineChildren.Count > 0 && followingLines.Count > 0)
                {
                    double spacing = PageConstants.DEFAULT_WORD_SPACING;
                    double rightEnd = line.GetBoundingRegion().getRight() + spacing;
                    double space = maxX - rightEnd;
                    InkWord firstWord = (InkWord)followingLines[0].GetChildren()[0];

                    var bounds = new RectF(firstWord.GetBoundingRegion());
                    double width = bounds.getWidth();
                    TextLine prevLine = (TextLine)line;

                    if (space >= width)
                    {
                        List<Node> tempRF = DeleteReflowFollowingWords(deleteWords, followingLines, prevLine);
                        modifiedNodes.AddRange(tempRF);
                        // Clearing the work list ends the outer loop, because the following-words
                        // pass has dealt with all lower lines.
                        children.Clear();
                    }
                    else
                    {
                        if (!modifiedNodes.Contains(line))
                        {
                            modifiedNodes.Add(line);
                        }
                    }
                }
                else if (deleteLineChildren.Count > 0 && followingLines.Count == 0)
                {
                    modifiedNodes.Add(line);
                }
                else if (deleteLineChildren.Count == 0 && followingLines.Count > 0)
                {
                    // The line was emptied, so lower lines move up by the distance between the
                    // first lower line's top and the removed line's top. Lines with deletions of
                    // their own are moved but left out of the result here; they stay in the work
                    // list for the outer loop.
                    double lineOffsetY = followingLines[0].GetBoundingRegion().getTop() - lineBounds.getTop();
                    foreach (Node eLine in followingLines)
                    {
                        bool editedLine = rm_lines.Contains(eLine);
                        List<Node> words = eLine.GetChildren();
                        foreach (Node w in words)
                        {
                            List<Node> strokenodes = w.GetChildren();
                            foreach (Node n in strokenodes)
                            {
                                if (n is StrokeNode)
                                {
                                    n.Offset(0, -lineOffsetY);
                                    if (!editedLine && !modifiedNodes.Contains(n))
                                    {
                                        modifiedNodes.Add(n);
                                    }
                                }
                            }

                            w.updateGeometry();

                            if (!editedLine && !modifiedNodes.Contains(w))
                            {
                                modifiedNodes.Add(w);
                            }
                        }
                        eLine.updateGeometry();
                        if (!editedLine && !modifiedNodes.Contains(eLine))
                        {
                            modifiedNodes.Add(eLine);
                        }
                    }
                }

            }

            //further lines
              
            { 
                List<Node> paraChildren = GetChildren();

                // Makes a single pass, ended by the break below, that pushes overlapping lines
                // apart. Each non-empty line is compared with the previous non-empty one, and
                // leading empty or null lines are skipped first.
                if(paraChildren.Count > 1)
                {
                    while (paraChildren.Count != 0)
                    {
                        Node previousLine = paraChildren[0];

                        if(previousLine == null || previousLine.GetChildren().Count == 0)
                        {
                            paraChildren.RemoveAt(0);
                            continue;
                        }

                        for (int i = 1; i < paraChildren.Count; i++) 
                        {
                            Node currentLine = paraChildren[i];

                            if(currentLine != null && currentLine.GetChildren().Count > 0)
                            {
                                double previousBottom = previousLine.GetBoundingRegion().getBottom();
                                double currentTop = currentLine.GetBoundingRegion().getTop();

                                // Lines that overlap or sit within 10 units move down so the gap
                                // becomes 20: previous bottom 200 and current top 195 give a
                                // distance of 25, putting the top at 220.
                                if (currentTop <= previousBottom || (Math.Abs(currentTop - previousBottom) < 10))
                                {
                                    double distance = (previousBottom - currentTop) + 20;

                                    foreach (Node inkword in currentLine.GetChildren())
                                    {
                                        foreach (Node w in inkword.GetChildren())
                                        {
                                            if (w is StrokeNode)
                                            {
                                                w.Offset(0, distance);
                                                if (!modifiedNodes.Contains(w))
                                                {
                                                    modifiedNodes.Add(w);
                                                }
                                            }
                                        }
                                        inkword.updateGeometry();
                                        if (!modifiedNodes.Contains(inkword))
                                        {
                                            modifiedNodes.Add(inkword);
                                        }
                                    }

                                    currentLine.updateGeometry();
                                    if (!modifiedNodes.Contains(currentLine))
                                    {
                                        modifiedNodes.Add(currentLine);
                                    }
                                }
                                previousLine = currentLine;
                            }
                        }
                        break;
                    }
                    
                    
                }
            }
            
            return modifiedNodes;
        }

		/// <summary>
		/// Moves the kept words of the lower lines onto prevLine, one line at a time. When a word
		/// would pass maxX, the rest of that line is slid left instead and the line becomes the
		/// target for the next line's words. Deleted words met on the way are removed.
		/// </summary>
		public List<Node> DeleteReflowFollowingWords(List<InkWord> deleteWords, List<Node> followingLines, Node prevLine)
        {
            List<Node> modifiedNodes = new List<Node>();
            RectF boundingRegion = new RectF(GetBoundingRegion());

            var rightMargin = Settings.GetInstance().PageRightMargin.X;
            var paragraphMaxX = boundingRegion.getLeft() + MaxParagraphWidth;
            var maxX = paragraphMaxX > rightMargin ? paragraphMaxX : rightMargin;

			var prevRight = prevLine.GetBoundingRegion().getRight() + PageConstants.DEFAULT_WORD_SPACING;

            Node currentLine = null;
			RectF currentLineBounds = null;
            List<Node> currentLineChildren = null;

            bool prevLineReflow = false;
            bool startOfLine = false;

            Point p = default(Point);
            RectF currentWordBounds = null;
            Node currentWord = null;

            while (followingLines.Count != 0)
            {

                currentLine = followingLines[0];
                currentLineBounds = new RectF(currentLine.GetBoundingRegion());
                currentLineChildren = currentLine.GetChildren();
                startOfLine = false;
                prevLineReflow = false;
                currentWordBounds = null;


                

                    while (currentLineChildren.Count != 0)
                    {
                        currentWord = currentLineChildren[0];
                        RectF bounds = new RectF(currentWord.GetBoundingRegion());

                        if (deleteWords.Contains((InkWord)currentWord))
                        {
                            currentWordBounds = new RectF(bounds);
                            currentLineChildren.Remove(currentWord);
                            currentLine.RemoveChild(currentWord);
                        }
                        else
                        {

                            if (!startOfLine)
                            {
                                // The first kept word on a line starts one default word spacing
                                // after prevLine's right edge. Later words keep their original gap
                                // from the word before them, measured from prevLine's current
                                // right edge.
                                p.X = prevRight;
								startOfLine = true;
                            }
                            else
                            {
                                double space = bounds.getLeft() - currentWordBounds.getRight();
                                p.X = prevLine.GetBoundingRegion().getRight() + space;
                            }

                            // Aligns the word's baseline with prevLine's: baseline 250 against 200
                            // lifts the word by 50.
                            double offset = currentWord.GetBaseline() - prevLine.GetBaseline();
                            var newBounds = new RectF(bounds);
                            p.Y = bounds.getTop() - offset;

							newBounds.offsetTo(p.X, p.Y);
                            if (newBounds.getRight() > maxX)
                            {
                                prevLineReflow = true;

                                //undo reflow on first line and stop
                                double lineOffsetX = bounds.getLeft() - currentLineBounds.getLeft();
                                if (lineOffsetX != 0)
                                {
                                    while (currentLineChildren.Count != 0)
                                    {
                                        Node w = currentLineChildren[0];
                                        List<Node> strokenodes = w.GetChildren();
                                        foreach (Node n in strokenodes)
                                        {
                                            if (n is StrokeNode)
                                            {
                                                n.Offset(-lineOffsetX, 0);
                                                if (!modifiedNodes.Contains(n))
                                                {
                                                    modifiedNodes.Add(n);
                                                }
                                            }
                                        }
                                        w.updateGeometry();
                                        if (!modifiedNodes.Contains(w))
                                        {
                                            modifiedNodes.Add(w);
                                        }
                                        currentLineChildren.Remove(w);
                                    }
                                }
                                else
                                {
                                    currentLineChildren.Clear();
                                }
                            }
                            else
                            {
                                // Widths are unchanged, so the center difference equals the
                                // left-edge difference.
                                double delta_x = newBounds.getCenterX() - bounds.getCenterX();
                                double delta_y = newBounds.getTop() - bounds.getTop();
                                foreach (Node n in currentWord.GetChildren())
                                {
                                    if (n is StrokeNode)
                                    {
                                        n.Offset(delta_x, delta_y);
                                        if (!modifiedNodes.Contains(n))
                                        {
                                            modifiedNodes.Add(n);
                                        }
                                    }
                                }
                                currentWord.updateGeometry();
                                // A word changes parent only when the target line is not its own
                                // line.
                                if (!prevLine.Equals(currentLine))
                                {
                                    currentLine.RemoveChild(currentWord);
                                    prevLine.AddChild(currentWord, -1);
                                }
                                if (!modifiedNodes.Contains(currentWord))
                                {
                                    modifiedNodes.Add(currentWord);
                                }

                                currentWordBounds = new RectF(bounds);
                                currentLineChildren.Remove(currentWord);
                            }
                        }
                    }

                    //removed empty line
                    if (currentLineChildren.Count == 0 && !prevLineReflow)
                    {
                        followingLines.Remove(currentLine);
                        if (followingLines.Count > 0)
                        {
                            prevRight = prevLine.GetBoundingRegion().getRight() + PageConstants.DEFAULT_WORD_SPACING;
                            double lineOffset = followingLines[0].GetBoundingRegion().getTop() - currentLineBounds.getTop(); //negative here
                            foreach (Node n_1 in followingLines)
                            {
                                List<Node> words = n_1.GetChildren();
                                foreach (Node w in words)
                                {
                                    bool deleteWord = false;
                                    if (deleteWords.Contains((InkWord)w))
                                    {
                                        deleteWord = true;
                                    }

                                    List<Node> strokenodes = w.GetChildren();

                                    foreach (Node n in strokenodes)
                                    {
                                        n.Offset(0, -lineOffset);
                                        if (!deleteWord)
                                        {
                                            if (!modifiedNodes.Contains(n))
                                            {
                                                modifiedNodes.Add(n);
                                            }
                                        }
                                    }

                                    w.updateGeometry();

                                    if (!deleteWord)
                                    {
                                        if (!modifiedNodes.Contains(w))
                                        {
                                            modifiedNodes.Add(w);
                                        }
                                    }


                                }
                                n_1.updateGeometry();
                            }
                        }
                        else
                        {
                            // The last lower line has been absorbed, so only prevLine is reported.
                            prevLine.updateGeometry();
                            if (!modifiedNodes.Contains(prevLine))
                            {
                                modifiedNodes.Add(prevLine);
                            }
                        }
                    }
                    else if (currentLineChildren.Count == 0)
                    {
                        if (prevLineReflow)
                        {
                            prevLine.updateGeometry();
                            if (!modifiedNodes.Contains(prevLine))
                            {
                                modifiedNodes.Add(prevLine);
                            }
                            currentLine.updateGeometry();
                            followingLines.Remove(currentLine);


                            if (followingLines.Count == 0)
                            {
                                if (!modifiedNodes.Contains(currentLine))
                                {
                                    modifiedNodes.Add(currentLine);
                                }
                            }
                            else
                            {
                                // After an overflow, the overflowed line becomes the target for
                                // the next line's words.
                                prevLine = currentLine;
                                prevRight = currentLine.GetBoundingRegion().getRight() + PageConstants.DEFAULT_WORD_SPACING;
                            }
                        }

                    }
            }
            
            return modifiedNodes;
        }



        #region public void SortWords List<InkWord> words
        //utility method
        private void SortWord(List<InkWord> wordlist)
        {
            // Sorts left to right when two words don't overlap horizontally; otherwise the word
            // with the higher baseline comes first. Two overlapping words with baselines 100 and
            // 150 sort with the 100 one first.
            wordlist.Sort((InkWord lhs, InkWord rhs) =>
            {

                RectF lhsBounds = lhs.GetBoundingRegion();
                RectF rhsBounds = rhs.GetBoundingRegion();
                if (lhsBounds.getRight() < rhsBounds.getLeft())
                {
                    return -1;
                }

                if (lhsBounds.getLeft() > rhsBounds.getRight())
                {
                    return 1;
                }

                if (lhs.CalculateBaseline() > rhs.CalculateBaseline())
                {
                    return 1;
                }


                if (lhs.CalculateBaseline() < rhs.CalculateBaseline())
                {
                    return -1;
                }

                return 0;
            });
        }
        #endregion

    }
}
