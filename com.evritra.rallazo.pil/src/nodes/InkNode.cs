/*
 * InkNode groups stroke nodes into one ink element and derives its time stamp, bounding region and
 * baseline from them. The constructors, AddStrokeNode and removeStroke, and AddChild through Node,
 * end by recomputing the time stamp and geometry; the internal RemoveStroke only drops the child.
 * Stroke sets are compared by node ID. The centre of gravity weights each stroke by its point
 * count, and the baseline is derived from it.
 */
using System;
using System.Collections.Generic;
using com.evritra.rallazo.pil.model;

namespace com.evritra.rallazo.pil.nodes
{
    public abstract class InkNode : Node
    {
        private static readonly string TAG = typeof(InkNode).Name;

        public InkNode()
        {
        }

        /// <summary>
        /// Null entries and nodes already present are skipped, so a list holding one node twice
        /// yields one child. AddChild already recomputes after each add, and the final calls also
        /// cover an empty or all-null list.
        /// </summary>
        public InkNode(List<StrokeNode> sl)
        {
            foreach (StrokeNode sNode in sl)
            {
                if ((sNode != null))
                {
                    // no duplicates
                    if (!m_children.Contains(sNode))
                    {
                        this.AddChild(sNode);
                    }
                }
            }
            this.CalculateTimeStamp();
            this.updateGeometry();
        }
		
        public InkNode(StrokeNode s)
        {
            if (s != null)
            {
                this.AddChild(s);
                this.CalculateTimeStamp();
                this.updateGeometry();
            }
        }

        /// <summary>
        /// True when every stroke ID of word is also among this node's children, so it tests that
        /// word is a subset, not that the sets are equal; a word with no strokes gives true.
        /// </summary>
        public bool SameStrokes(InkWord word)
        {
            bool ret = true;
            Dictionary<Guid, Node> dictAllStrokes = new Dictionary<Guid, Node>();
            foreach (Node stroke in this.m_children)
            {
                dictAllStrokes.Add(stroke.GetID(), stroke);
            }            

            foreach (Node stroke in word.m_children)
            {
                if (!dictAllStrokes.ContainsKey(stroke.GetID()))
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// True as soon as one stroke ID of word is also a child of this node; if either side has
        /// no strokes the result is false.
        /// </summary>
        public bool HasCommonStrokes(InkWord word)
        {
            bool ret = false;
            Dictionary<Guid, Node> dictAllStrokes = new Dictionary<Guid, Node>();
            foreach (Node stroke in this.m_children)
            {
                if (!dictAllStrokes.ContainsKey(stroke.GetID()))
                    dictAllStrokes.Add(stroke.GetID(), stroke);
            }

            foreach (Node stroke in word.m_children)
            {
                if (dictAllStrokes.ContainsKey(stroke.GetID()))
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        internal void onDelete()
        {
            if (this.m_parent != null)
            {
                this.m_parent.RemoveChild(this);
                this.m_parent = null;
            }
        }
        /// <summary>
        /// A null node adds nothing, but the time stamp and geometry are still recomputed.
        /// </summary>
        public void AddStrokeNode(StrokeNode n)
        {
            if (n != null)
            {
                this.AddChild(n);
            }
            this.CalculateTimeStamp();
            this.updateGeometry();
        }

        /// <summary>
        /// Each child is cast to StrokeNode, so this assumes all children are stroke nodes; nodes
        /// whose stroke is null are left out.
        /// </summary>
        public override List<Stroke> GetStrokes()
        {
            List<Stroke> l = new List<Stroke>();
            foreach (Node n in this.m_children)
            {
                Stroke s = ((StrokeNode)n).GetStroke();
                if (s != null)
                {
                    l.Add(s);
                }
            }
            return l;
        }

        public override List<StrokeNode> GetStrokeNodeList()
        {
            List<StrokeNode> l = new List<StrokeNode>();
            foreach (Node n in this.m_children)
            {
                if (n is StrokeNode)
                {
                    l.Add((StrokeNode)n);
                }
            }
            return l;
        }

        /// <summary>
        /// Removes only the last child whose stroke equals s. Unlike removeStroke, it neither
        /// recomputes the time stamp and geometry nor clears the removed node's parent.
        /// </summary>
        internal override bool RemoveStroke(Stroke s)
        {
            bool ret = false;
            for (int i = this.m_children.Count - 1; i >= 0; i--)
            {
                if (((StrokeNode)this.m_children[i]).GetStroke().Equals(s))
                {
                    this.m_children.RemoveAt(i);
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Scans from the end and removes one matching child; the time stamp and geometry are
        /// recomputed only when something was removed.
        /// </summary>
        public bool removeStroke(StrokeNode s)
        {
            bool ret = false;
            for (int i = this.m_children.Count - 1; i >= 0; i--)
            {
                if(((StrokeNode) this.m_children[i]).Equals(s))
                {
                    ret = true;
                    this.m_children.RemoveAt(i);
                    break;
                }
            }
            if (ret)
            {
                this.CalculateTimeStamp();
                this.updateGeometry();
            }
            return ret;
        }

        internal override void CalculateBoundingRegion()
        {
            if (this.m_boundingRegion != null)
            {
                this.m_boundingRegion.calculate(this.GetStrokeNodeList());
            }
        }

        /// <summary>
        /// The baseline is the midpoint between the centre of gravity's Y and the bounding region's
        /// bottom: a COG at Y 10 and a bottom at 20 give 15.
        /// </summary>
        internal override double CalculateBaseline()
        {
            this.m_baseline = getCOG().Y;
            this.m_baseline = (this.m_baseline + this.m_boundingRegion.getBottom()) / 2;
            return this.m_baseline;
        }

        /// <summary>
        /// Returns true unless some child reports children of its own, so a node whose children are
        /// all leaves, or that has no children, counts as childless.
        /// </summary>
        public override bool HasNoChildren()
		{
			bool flag = true;

            foreach (Node current in this.m_children)
            {
                if (!current.HasNoChildren())
                {
                    flag = false;
                }
            }

			return (flag);
		}

        public int getPointCount()
        {
            int ret = 0;
            foreach (Stroke stroke in this.GetStrokes())
            {
                ret += stroke.getPointCount();
            }
            return ret;
        }

        public double getArcLength()
        {
            double ret = 0.0;
            foreach (Stroke stroke in this.GetStrokes())
            {
                    ret = ret + stroke.getArcLength();
            }
            return ret;
        }

        /// <summary>
        /// Averages the strokes' centres weighted by point count. Strokes of 2 points at (0,0) and
        /// 6 points at (4,8) give 8 points in total and a COG of (3,6). With no strokes the result
        /// is (0,0).
        /// </summary>
        protected Windows.Foundation.Point getCOG()
        {
            double _xCOG = 0.0;
            double _yCOG = 0.0;

            int _numPoints = 0;
            foreach (Stroke stroke in this.GetStrokes())
            {
                _numPoints += stroke.getPointCount();
            }

            foreach (Stroke stroke in this.GetStrokes())
            {
                Windows.Foundation.Point cog_temp = stroke.getCOG();
                _xCOG += cog_temp.X * stroke.getPointCount() / _numPoints;
                _yCOG += cog_temp.Y * stroke.getPointCount() / _numPoints;
            }
            return new Windows.Foundation.Point(_xCOG, _yCOG);
        }

        protected override string printContents(int level)
        {
            return Node.indent(level) + "IN" + this.m_ID;
        }
    }
}
