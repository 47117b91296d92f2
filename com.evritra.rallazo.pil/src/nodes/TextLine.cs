/*
 * Groups ink nodes into one text line and keeps line-level measurements current as words are
 * added. These are the average gap between neighbouring words, the widest bounding width reached,
 * and a baseline averaged over children and weighted by stroke length. Text and stroke queries
 * consider only InkWord children, while removal and the baseline use every child. Children keep
 * the order they were added in until Sort arranges them left to right.
 */
using com.evritra.rallazo.pil.model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.evritra.rallazo.pil.nodes
{
    public class TextLine : Node
    {
        private static readonly string TAG = typeof(TextLine).Name;

        String m_text;
        /// <summary>
        /// Average positive gap between adjacent children, or the page default when there is none.
        /// </summary>
        protected double m_wordSpacing;

        /// <summary>
        /// Largest bounding width seen after any AddChild(InkNode) call; it starts at
        /// double.MinValue so the first measured width replaces it.
        /// </summary>
        double maxTextLineWidth = double.MinValue;

        public TextLine() : base()
        {
            m_text = "";
            m_wordSpacing = PageConstants.DEFAULT_WORD_SPACING;
            m_baseline = 0;
        }

        public TextLine(List<InkWord> wl) : this()
        {
            foreach (InkWord w in wl)
            {
                AddChild(w);
            }
        }

        public TextLine(List<InkNode> wl) : this()
        {
            foreach (InkNode w in wl)
            {
                AddChild(w);
            }
        }

        /// <summary>
        /// Rebuilds the text from the InkWord children on each call, overwriting any value given to
        /// setText.
        /// </summary>
        public override String GetText()
        {
            m_text = "";
            if (m_children.Count > 0)
            {
                List<InkWord> wordList = new List<InkWord>();
                foreach (Node n in GetChildren())
                {
                    if (n is InkWord)
                    {
                        wordList.Add((InkWord)n);
                    }
                }

                m_text = PILUtil.GetText(wordList, false, null);
            }
            return m_text;
        }

        public double MaxTextLineWidth { get { return maxTextLineWidth; } }
        
        public void setText(string text)
        {
            m_text = text;
        }

        public override List<Stroke> GetStrokes()
        {
            List<Stroke> result = new List<Stroke>();
            if (GetChildren().Count > 0)
            {
                foreach (Node n in GetChildren())
                {
                    if (n is InkWord && ((InkWord)n).GetStrokes() != null)
                    {
                        result.AddRange(((InkWord)n).GetStrokes());
                    }
                }
            }

            return result;
        }

        public override List<StrokeNode> GetStrokeNodeList()
        {
            List<StrokeNode> result = new List<StrokeNode>();

            if (GetChildren().Count > 0)
            {
                foreach (Node n in GetChildren())
                {
                    if (n is InkWord && ((InkWord)n).GetStrokes() != null)
                    {
                        result.AddRange(((InkWord)n).GetStrokeNodeList());
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Asks the children, from last to first, to remove the stroke and stops at the first that
        /// succeeds, so only one child is changed. That child is dropped if it has become empty,
        /// and the line's geometry is recomputed. A null stroke, or one found in no child, returns
        /// false.
        /// </summary>
        internal override bool RemoveStroke(Stroke removeStroke)
        {
            bool returnMe = false;
			if (removeStroke != null) {
				for (int i = m_children.Count - 1; i >= 0; i--) {
					if (m_children [i] is InkNode && ((InkNode)m_children [i]).RemoveStroke (removeStroke)) {
						returnMe = true;
						if (m_children [i].HasNoChildren ()) {
							m_children.RemoveAt (i);
						}

						this.updateGeometry ();
						break;
					}
				}
			}
            return returnMe;
        }

        public List<InkWord> getWords()
        {
            List<InkWord> retVal = new List<InkWord>();
            foreach (Node n in m_children)
            {
                if (n is InkWord)
                {
                    retVal.Add((InkWord)n);
                }
            }
            return retVal;
        }

        public double getWordSpacing()
        {
            return m_wordSpacing;
        }

        /// <summary>
        /// Returns null when the line is empty or when the first child is not an InkWord, even if
        /// later children are words; lastWord works the same way from the end.
        /// </summary>
        public InkWord firstWord()
        {
            if (m_children.Count == 0) return null;

            if (m_children[0] is InkWord)
            {
                InkWord retInkWord = (InkWord)m_children[0];
                return retInkWord;
            }
            else
            {
                return null;
            }
        }

        public InkWord lastWord()
        {
            int index = m_children.Count;
            if (index == 0) return null;

            if (m_children[index - 1] is InkWord)
            {
                InkWord retInkWord = (InkWord)m_children[index - 1];
                return retInkWord;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// After appending, recomputes the spacing over all neighbouring pairs in child order;
        /// overlapping or touching pairs count as 0 and are left out of the divisor. Example: boxes
        /// spanning 0–10, 15–25 and 24–40 give gaps of 5 and −1, so the sum is 5 over one pair and
        /// the spacing is 5. With no positive gap the page default is used.
        /// </summary>
        public void AddChild(InkNode word)
        {
            AddChild(word, -1);
            int numMods = 0;
            if (m_children.Count > 1)
            {
                m_wordSpacing = 0;
                for (int i = 0; i < m_children.Count - 1; i++)
                {
                    double nextBBLeft = m_children[i + 1].GetBoundingRegion().getLeft(); // next bounding box left
                    double currBBRight = m_children[i].GetBoundingRegion().getRight(); // current bounding box right

                    double wordSpacing = nextBBLeft - currBBRight;
                    if (wordSpacing <= 0)
                    {
                        wordSpacing = 0;
                    }
                    else
                    {
                        numMods++;
                    }
                    m_wordSpacing += wordSpacing;
                }
            }
            if (numMods > 0)
            {
                m_wordSpacing /= (double)numMods;
            }
            else
            {
                m_wordSpacing = PageConstants.DEFAULT_WORD_SPACING;
            }

            if (maxTextLineWidth < GetBoundingRegion().getWidth())
            {
                maxTextLineWidth = GetBoundingRegion().getWidth();
            }
        }

		/// <summary>
		/// Each child's baseline is weighted by the total arc length of its strokes. Example: child
		/// A with length 100 and baseline 50 and child B with length 300 and baseline 54 give (5000
		/// + 16200) / 400 = 53. When all lengths are zero, or there are no children, the baseline
		/// is 0.
		/// </summary>
		internal override double CalculateBaseline() {
			m_baseline = 0;
			double totalStrokeLength = 0;
			double totalStrokeBaseline = 0;

			for (int i = 0; i < m_children.Count; i++) {
				Node n = (Node)m_children.ElementAt (i);

				double totalNodeStrokeLength = 0;
				foreach (Stroke curStroke in n.GetStrokes()) { //get length of each stroke
					totalNodeStrokeLength += curStroke.getArcLength ();
				}
				totalStrokeLength += totalNodeStrokeLength;
				totalStrokeBaseline += totalNodeStrokeLength * n.GetBaseline ();
			}

			//take the stroke-length weighted baseline
			if (0 != totalStrokeLength) {
				m_baseline = totalStrokeBaseline / totalStrokeLength;
			}
			return m_baseline;

		}

        /// <summary>
        /// Orders children left to right by bounding box. Horizontally overlapping boxes compare as
        /// equal, and because List.Sort is not stable their relative order can change.
        /// </summary>
        internal override void Sort()
        {
            m_children.Sort(delegate (Node lhs, Node rhs)
            {
                RectF lhsBox = lhs.GetBoundingRegion();
                RectF rhsBox = rhs.GetBoundingRegion();
                if (lhsBox.getRight() < rhsBox.getLeft())
                {
                    return -1;
                }
                else if (lhsBox.getLeft() > rhsBox.getRight())
                {
                    return 1;
                }
                else return 0;

            });
        }

        /// <summary>
        /// Population variance of the InkWord baselines around the line's weighted baseline, which
        /// is recomputed and stored first. Non-word children affect the mean but not the sum; with
        /// no words the result is 0.
        /// </summary>
        public double calculateBaselineVariance()
        {
            double meanBaseline = CalculateBaseline();
            double variance = 0;
            int numITWDs = 0;
            foreach (Node n in GetChildren())
            {
                if (n is InkWord)
                {
                    InkWord thisWord = ((InkWord)n);
                    double bl = thisWord.GetBaseline();
                    variance += Math.Pow(bl - meanBaseline, 2);
                    numITWDs++;
                }
            }
            if (numITWDs != 0) { variance /= (double)(numITWDs); }
            return variance;
        }

        protected override string printContents(int level)
        {
            return indent(level) + "TL" + m_ID + ": \"" + GetText() + "\"";
        }

        public override String ToString()
        {
            return "TL " + m_ID + ": \"" + GetText() + "\"";
        }
    }
}
