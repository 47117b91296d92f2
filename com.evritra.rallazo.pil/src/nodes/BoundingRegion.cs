/*
 * Rebuilds a rectangle as the union of the regions of a list of stroke nodes, and tests whether
 * nodes, RectF values or Windows rects fall inside it or overlap it. A new region is all zero
 * until calculate runs. InkNode.CalculateBoundingRegion calls calculate each time a node's
 * geometry is updated.
 */
using System.Collections.Generic;

namespace com.evritra.rallazo.pil.nodes
{

    /// <summary>
    /// Rectangle that can be rebuilt from a list of stroke node regions.
    /// </summary>
    public class BoundingRegion : RectF
    {
        private static readonly string TAG = typeof(BoundingRegion).Name;

        public BoundingRegion()
        {
        }
        /// <summary>
        /// The arguments are edges, not a size. MaxX becomes right and MaxY becomes bottom, so a
        /// MaxX below MinX makes the Rect constructor throw.
        /// </summary>
        public BoundingRegion(double MinX, double MinY, double MaxX, double MaxY)
            : base(MinX, MinY, MaxX, MaxY)
        {

        }
        public void calculate(List<StrokeNode> strokeNodeList)
        {
            // A null list leaves the region as it was; an empty list sets it to empty.
            if (strokeNodeList == null)
            {
                return;
            }

            // Clearing first means old bounds never survive. Union then skips all-zero regions,
            // and the first non-empty one replaces the empty start. For example, regions (0,0,0,0)
            // and (10,5,20,15) give (10,5,20,15).
            setEmpty();
            for (int i = 0; i < strokeNodeList.Count; i++)
            {
                union((RectF)strokeNodeList[i].GetBoundingRegion());
            }
        }

        public bool contains(Node node)
        {
            if (node == null)
            {
                return false;
            }
            // Both the node's top-left corner and its bottom-right corner must fall inside this
            // region's Rect.
            return contains((RectF)node.GetBoundingRegion());
        }
        public bool intersects(Node node)
        {
            if (node == null)
            {
                return false;
            }

            // The edge tests are inclusive, so regions that only touch count as overlapping.
            return RectF.intersects((RectF)this, (RectF)node.GetBoundingRegion());
        }
        public bool intersects(RectF r)
        {
            if (r == null)
            {
                return false;
            }

            return RectF.intersects((RectF)this, r);
        }
        public bool intersects(Windows.Foundation.Rect r)
        {
            // Edges are cut to whole numbers toward zero before the test, e.g. 3.9 becomes 3.
            System.Int32 l = (int)r.Left;
            System.Int32 t = (int)r.Top;
            System.Int32 rgt = (int)r.Right;
            System.Int32 b = (int)r.Bottom;
            RectF rect = new RectF(l, t, rgt, b);
            return RectF.intersects((RectF)this, rect);
        }
        /// <summary>
        /// Returns left, then top, as a two-element array.
        /// </summary>
        public double[] getLowerCorner()
        {
            return new double[]
			{
				getLeft(),
				getTop()
			};
        }
        public override string ToString()
        {
            return "left = " + getLeft().ToString()
                    + " bottom = " + getBottom().ToString()
                    + " top = " + getTop().ToString()
                    + " right = " + getRight().ToString();
        }
    }
}
