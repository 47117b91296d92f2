/*
 * NodeLayout is the base for nodes that lay words out into lines around a set of wrap rectangles,
 * within the limits and spacing held in its fields. Any change to the wrap rectangles calls the
 * subclass's updateWrap at once. Children are sorted by baseline alone.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation;

namespace com.evritra.rallazo.pil.nodes
{

    public abstract class NodeLayout : Node
    {
        // Set of rects with which to wrap the paragraph
        protected List<RectF> m_wrapRects;

        // Line spacing and horizontal spacing between words
        protected double m_lineSpacing;
        protected double m_wordSpacing;

        // Extent of the rectangles into which the text is laid out
        protected double m_leftLim, m_rightLim, m_width, m_topBaseline;

        private static readonly string TAG = typeof(NodeLayout).Name;
        public abstract void updateWrap();

        public abstract double GetAverageLineHeight();
        public abstract double GetAverageLetterWidth();

        public abstract List<TextLine> GetLines();
        public abstract List<StrokeNode> getStrokeNodes();
        public abstract List<InkWord> GetWords();
        public abstract List<Node> getAllNodes(bool includePara, bool includeStrokeNode);

        public abstract bool removeWord(InkWord word);
        public abstract void removeWords(List<InkWord> l);

        public NodeLayout()
        {
            m_wrapRects = new List<RectF>();
        }
	
		/// <summary>
		/// List.Contains compares by reference here, since RectF does not override Equals(object),
		/// so a separate rect with the same coordinates is still added; updateWrap runs either way.
		/// </summary>
		public void addWrapRect(RectF rect) {
			if(!m_wrapRects.Contains(rect))
				m_wrapRects.Add(rect);
			updateWrap();
		}

		/// <summary>
		/// With the list the constructor creates, the wrap is recomputed on every call, even one
		/// that finds the list already empty.
		/// </summary>
		public void clearWrapRects() {
			if (m_wrapRects != null) {
				m_wrapRects.Clear();
				updateWrap();
			}
		}

        /// <summary>
        /// Unlike Node.Sort, horizontal position is ignored: children compare by baseline alone,
        /// smaller first, and computing it stores each child's baseline.
        /// </summary>
        internal override void Sort()
        {
            this.m_children.Sort((Node lhs, Node rhs) =>
            {
                RectF rectLHS = lhs.GetBoundingRegion();
                RectF rectRHS = rhs.GetBoundingRegion();
                
                //Check if the baseline are equal
                if (lhs.CalculateBaseline() > rhs.CalculateBaseline())
                    return 1;
                else if (lhs.CalculateBaseline() < rhs.CalculateBaseline())
                    return -1;
                else
                    return 0;
            } );
        }
	}
}
