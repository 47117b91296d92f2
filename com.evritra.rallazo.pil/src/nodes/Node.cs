/*
 * Node is the base of a tree of ink elements: each node has a GUID, a parent link, an ordered
 * child list, a bounding region, a baseline and a time stamp in milliseconds. Adding or removing a
 * child resets the time stamp to the newest child's and then calls updateGeometry. That works
 * bottom-up, so each parent's region is built from children already updated and its baseline from
 * that region. Selection and offsets spread down the tree recursively. ToString on a root prints
 * the whole tree, one node per line, indented by depth.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Windows.Foundation;

using com.evritra.rallazo.pil.model;

namespace com.evritra.rallazo.pil.nodes
{

    public abstract class Node : System.IComparable<Node>
    {
        private static readonly string TAG = typeof(Node).Name;
        private const int DEFAULT_INDEX = -1;

        protected Guid m_ID;
        protected BoundingRegion m_boundingRegion;
        protected long m_timeStamp;
        protected Node m_parent;
        protected List<Node> m_children;
        protected double m_baseline;

        // Debugging flag used for formatted tree drawing
        protected bool m_debugMode; // default to false

        protected bool m_selected;
         
        // Flags that determine whether a node is building or moving
        protected bool m_building;
        protected bool m_moving;

        protected abstract string printContents(int level);
        public abstract List<Stroke> GetStrokes();
        public abstract List<StrokeNode> GetStrokeNodeList();
        internal abstract bool RemoveStroke(Stroke s);
        public abstract String GetText();

        /// <summary>
        /// The public constructor always passes true, so every node gets a fresh GUID. The time
        /// stamp is the current local time in milliseconds from the fixed origin set here: ticks
        /// are units of 100 nanoseconds and are divided by 10000.
        /// </summary>
        private Node(bool Set_ID)
        {
            if (Set_ID)
            {
                this.m_ID = Guid.NewGuid();
            }
            this.m_boundingRegion = new BoundingRegion();
            this.m_timeStamp = decimal.ToInt64(decimal.Divide(DateTime.Now.Ticks - new DateTime(1970, 1, 1, 8, 0, 0).Ticks, 10000));
            this.m_parent = null;
            this.m_children = new List<Node>();
        }

        public Node()
            : this(true)
        {

        }

        public Guid GetID()
        {
            return this.m_ID;
        }

        public bool IsSelected
        {
            get { return this.m_selected; }
        }

        public bool IsBuilding
        {
            get { return this.m_building; }
        }

        public bool IsMoving
        {
            get { return this.m_moving; }
        }

        public BoundingRegion GetBoundingRegion()
        {
            return this.m_boundingRegion;
        }

        public Int64 GetTimeStamp()
        {
            return this.m_timeStamp;
        }

        public virtual bool HasNoChildren()
        {
            return (this.m_children.Count == 0);
        }

        /// <summary>
        /// A root prints itself and all its descendants; any other node prints only its own line.
        /// </summary>
        public override string ToString()
        {
            if (this.m_parent == null)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Root " + Node.printAtLevel(this, 0));
                return sb.ToString();
            }
            return this.printContents(0);
        }

        public double GetBaseline()
        {
            return this.m_baseline;
        }

        /// <summary>
        /// Orders nodes by the top of their bounding region, smaller top first; a null argument or
        /// equal tops give 0.
        /// </summary>
        public int CompareTo(Node rhs)
        {
            if (rhs != null)
            {
                Node n1 = (Node)this;
                double lBRTop = n1.GetBoundingRegion().getTop();
                double rBRTop = rhs.GetBoundingRegion().getTop();
                if (lBRTop < rBRTop)
                {
                    return -1;
                }
                else if (lBRTop > rBRTop)
                {
                    return 1;
                }
            }
            return 0;
        }

        internal void SetID(Guid ID)
        {
            this.m_ID = ID;
        }

        internal void SetBuildingState(bool b)
        {
            this.m_building = b;
        }

        internal void SetMovingState(bool b)
        {
            this.m_moving = b;
        }

        internal void SetTimeStamp(Int64 timeStamp)
        {
            this.m_timeStamp = timeStamp;
        }

        public Node GetParent()
        {
            return this.m_parent;
        }

        internal void SetParent(Node Parent)
        {
            this.m_parent = Parent;
        }

        /// <summary>
        /// Returns a copy, so changing the returned list does not change the children.
        /// </summary>
        public List<Node> GetChildren()
        {
            return new List<Node>(this.m_children);
        }

        internal Node OldestAncestor()
        {
            Node n;

            for (n = this; n.GetParent() != null; n = n.GetParent())
            {
            }

            return n;
        }

        /// <summary>
        /// Moves every descendant and then recomputes this node's geometry; the base version moves
        /// nothing of its own.
        /// </summary>
        internal virtual void Offset(double dx, double dy)
        {
            foreach (Node child in this.m_children)
            {
                child.Offset(dx, dy);
            }

            this.updateGeometry();
        }

        internal virtual void Select()
        {
            this.m_selected = true;

            for (int i = 0; i < this.m_children.Count; ++i)
            {
                Node n = this.m_children[i];
                n.Select();
            }
        }

        internal virtual void Deselect()
        {
            this.m_selected = false;

            for (int i = 0; i < this.m_children.Count; ++i)
            {
                Node n = this.m_children[i];
                n.Deselect();
            }
        }

        /// <summary>
        /// Rebuilds the region from empty as the union of the children's regions, recalculating
        /// each child's region first; with no children it stays empty.
        /// </summary>
        internal virtual void CalculateBoundingRegion()
        {
            if (this.m_boundingRegion != null)
            {
                this.m_boundingRegion.setEmpty();
                if (this.m_children.Count > 0)
                {
                    foreach (Node n in this.m_children)
                    {
                        n.CalculateBoundingRegion();
                        this.m_boundingRegion.union((RectF)n.GetBoundingRegion());
                    }
                }
            }
        }

        /// <summary>
        /// Takes the newest child time stamp: children at 100, 250 and 180 give 250. Without
        /// children the current value is kept.
        /// </summary>
        internal virtual void CalculateTimeStamp()
        {
            if (this.m_children.Count != 0)
            {
                this.m_timeStamp = this.m_children[0].GetTimeStamp();
                foreach (Node child in this.m_children)
                {
                    if (this.m_timeStamp < child.GetTimeStamp())
                    {   
                        this.m_timeStamp = child.GetTimeStamp();
                    }
                }
            }
        }

        /// <summary>
        /// Moves the node so its bounding centre lands on (x,y): a centre at (10,20) and a target
        /// of (15,15) give Offset(5,-5).
        /// </summary>
        internal void SetCenter(double x, double y)
        {
            double dx = x - this.GetBoundingRegion().getCenterX();
            double dy = y - this.GetBoundingRegion().getCenterY();
            this.Offset(dx, dy);
        }

        internal virtual double CalculateBaseline()
        {
            this.m_baseline = this.GetBoundingRegion().getBottom();

            return this.m_baseline;
        }

        /// <summary>
        /// An index of -1 appends, an index at or past the end also appends, and any other index
        /// inserts there; another negative index makes List.Insert throw. The new child's parent is
        /// set before the time stamp and geometry are recomputed.
        /// </summary>
        internal void AddChild(Node n, int index = Node.DEFAULT_INDEX)
        {
            if (index == Node.DEFAULT_INDEX)
            {
                this.m_children.Add(n);
            }
            else
            {
                if (index < this.m_children.Count)
                {
                    this.m_children.Insert(index, n);
                }
                else
                {
                    this.m_children.Add(n);
                }
            }
            n.SetParent(this);
            this.CalculateTimeStamp();
            this.updateGeometry();
        }

        /// <summary>
        /// Orders children left to right when their bounding regions do not overlap horizontally.
        /// When they do overlap, the smaller baseline comes first, and computing the baselines also
        /// stores them in each child.
        /// </summary>
        internal virtual void Sort()
        {
            this.m_children.Sort((Node lhs, Node rhs) =>
            {
                RectF rectLHS = lhs.GetBoundingRegion();
                RectF rectRHS = rhs.GetBoundingRegion();
                if (rectLHS.getRight() < rectRHS.getLeft())
                {
                    return -1;
                }
                else if (rectLHS.getLeft() > rectRHS.getRight())
                {
                    return 1;
                }
                else
                {
                        //Check if the baseline are equal
                        if (lhs.CalculateBaseline() > rhs.CalculateBaseline())
                            return 1;
                        else if (lhs.CalculateBaseline() < rhs.CalculateBaseline())
                            return -1;
                        else
                            return 0;
                }
            } );
        }

        /// <summary>
        /// Does nothing and returns false when n is not a child. It does not clear n's parent;
        /// OnDelete does that.
        /// </summary>
        internal bool RemoveChild(Node n)
        {
            bool ret = this.m_children.Contains(n);
            if (ret)
            {
                this.m_children.Remove(n);
                this.CalculateTimeStamp();
                this.updateGeometry();
            }
            return ret;
        }

        /// <summary>
        /// Detaches from the parent, as InkNode.onDelete does.
        /// </summary>
        internal void OnDelete()
        {
            if (this.m_parent != null)
            {
                this.m_parent.RemoveChild(this);
                this.m_parent = null;
            }
        }

        /// <summary>
        /// Children register first, then this node's guides are calculated, which also recurses
        /// into the children.
        /// </summary>
        protected virtual void registerElements()
        {
            foreach (Node child in this.m_children)
            {
                child.registerElements();
            }
            this.calculateGuides();
        }

        protected virtual void calculateGuides()
        {
            foreach (Node child in this.m_children)
            {
                child.calculateGuides();
            }
        }

        /// <summary>
        /// Children are updated before this node because its region is the union of theirs. The
        /// baseline is computed last because it reads that region.
        /// </summary>
        internal virtual void updateGeometry()
        {
            foreach (Node child in this.m_children)
            {
                child.updateGeometry();
            }

            this.CalculateBoundingRegion();

            this.CalculateBaseline();
        }

        /// <summary>
        /// Level 2 gives "--&gt;--&gt;" and level 0 an empty string.
        /// </summary>
        protected static string indent(int level)
        {
            string tab = "-->";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < level; i++)
			{
			    sb.Append(tab);
			}
            return sb.ToString();
        }

        /// <summary>
        /// Prints the node and then each child one level deeper, depth-first, each on a new line.
        /// </summary>
        private static string printAtLevel(Node n, int level)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(n.printContents(level));

            List<Node> children = n.GetChildren();

            foreach (Node child in children)
            {
                sb.Append("\n");
                sb.Append(Node.printAtLevel(child, level + 1));
            }
            return sb.ToString();
        }
    }
}
