using System;
using System.Linq;
using Windows.Foundation;

namespace com.evritra.rallazo.pil.nodes
{
    /// <summary>
    /// Keeps a Windows Rect and mirrors its edges into fields through set(Rect); every change must
    /// end with set(rect) or the getters go stale.
    /// </summary>
    public class RectF
    {
        Rect rect;
        private double left;
        private double top;
        private double right;
        private double bottom;
        private double width;
        private double height;
        private double X;
        private double Y;
        Point start;
        Point end;

        /**
         * Create a new empty RectF.
         */
        public RectF()
        {
            rect = new Rect(0, 0, 0, 0);
            set(rect);
        }

        /**
         * Create a new rectangle with the specified coordinates. Note: no range
         * checking is performed, so the caller must ensure that left <= right and
         * top <= bottom.
         *
         * @param left   The X coordinate of the left side of the rectangle
         * @param top    The Y coordinate of the top of the rectangle
         * @param right  The X coordinate of the right side of the rectangle
         * @param bottom The Y coordinate of the bottom of the rectangle
         */
        public RectF(double left, double top, double right, double bottom)
        {

            // Width and height are right minus left and bottom minus top; Rect throws if either is
            // negative.
            rect = new Rect(left, top, right - left, bottom - top);
            set(rect);
        }

        /**
             * Create a new rectangle with the specified coordinates. Note: no range
             * checking is performed, so the caller must ensure that left <= right and
             * top <= bottom.
             *
             * @param left   The X coordinate of the left side of the rectangle
             * @param top    The Y coordinate of the top of the rectangle
             * @param right  The X coordinate of the right side of the rectangle
             * @param bottom The Y coordinate of the bottom of the rectangle
             */
        public RectF(double left, double top, double right, double bottom, Point startpoint, Point endpoint)
        {
            rect = new Rect(left, top, right - left, bottom - top);
            set(rect);
            start = startpoint;
            end = endpoint;
        }

        /**
         * Copy the coordinates from src into this RectF.
         *
         * @param r The RectF whose coordinates are copied into this RectF.
         */
        public RectF(RectF r)
        {
            if (r == null)
            {
                rect = new Rect(0, 0, 0, 0);
            }
            else
            {
                //右、下这两个参数无意义，请注意！！！
                rect = new Rect(r.getX(), r.getY(), r.getWidth(), r.getHeight());
            }
            set(rect);
        }

        /// <summary>
        /// Returns true if (x,y) is inside the rectangle. The left and top are
        ///	 considered to be inside, while the right and bottom are not. This means
        /// that for a x,y to be contained: left <= x < right and top <= y < bottom.
        /// An empty rectangle never contains any point.
        /// </summary>
        /// <param name="r">RectF</param>
        /// <returns></returns>
        public bool contains(RectF r)
        {
            if (r != null)
            {
                // Both the top-left and bottom-right corners of the other rect must lie inside.
                Point p = new Point(r.getX(), r.getY());
                return rect.Contains(p) && rect.Contains(new Point(r.getRight(), r.getBottom()));
            }
            return false;
        }

        public bool contains(Point p)
        {
            return rect.Contains(p);
        }

        public  bool Equals(RectF r)
        {
            if (left == r.left
                && right == r.right
                && top == r.top
                && bottom == r.bottom)
            {
                return true;
            }
            return false;
        }

        /**
         * Inset the rectangle by (dx,dy). If dx is positive, then the sides are moved
         * inwards, making the rectangle narrower. If dx is negative, then the sides
         * are moved outwards, making the rectangle wider. The same holds true for
         * dy and the top and bottom.
         *
         * @param dx The amount to add(subtract) from the rectangle's left(right)
         * @param dy The amount to add(subtract) from the rectangle's top(bottom)
         */

        public void inset(double dx, double dy)
        {
            // Each side moves by dx, e.g. inset(2,0) on width 10 gives width 6 shifted right by 2.
            rect.X += dx;
            rect.Y += dy;
            rect.Width -= 2 * dx;
            rect.Height -= 2 * dy;
            set(rect);
        }

        /**
         * Returns true if the specified rectangle intersects this rectangle. This
         * rectangle is not changed. No check is performed to see if either rectangle
         * is empty.
         *
         * @param left   The X coordinate of the left side of the rectangle
         * @param top    The Y coordinate of the top of the rectangle
         * @param right  The X coordinate of the right side of the rectangle
         * @param bottom The Y coordinate of the bottom of the rectangle
         *
         * @return true if the specified rectangle and this rectangle intersect,
         *         else false.
         */
        public bool intersect(double left, double top, double right, double bottom)
        {
            // a is a copy of the struct, so Intersect does not change this rectangle.
            Rect a = rect;
            Rect b = new Rect(left, top, right - left, bottom - top);

            a.Intersect(b);
            if (a.IsEmpty)
                return false;
            return true;

        }

        /**
         * Returns true if the specified rectangle intersects this rectangle. This
         * rectangle is not changed. No check is performed to see if either rectangle
         * is empty.
         *
         * @param r The rectangle being intersected with this rectangle.
         *
         * @return true if the specified rectangle and this rectangle intersect,
         *         else false.
         */
        public bool intersect(RectF r)
        {
            return intersect(r.getLeft(), r.getTop(), r.getRight(), r.getBottom());
        }

        public bool intersects(double left, double top, double right, double bottom)
        {
            // Edges that only touch count as intersecting, since the comparisons are inclusive.
            return (this.left <= right && left <= this.right && this.top <= bottom && top <= this.bottom);
        }

        /// <param name="a">RectF a</param>
        /// <param name="b">RectF b</param>
        public static bool intersects(RectF a, RectF b)
        {
            return (a.getLeft() <= b.getRight() && b.getLeft() <= a.getRight() && a.getTop() <= b.getBottom() && b.getTop() <= a.getBottom());
        }



        /// <summary>
        /// 
        /// </summary>
        /// <param name="rect">a</param>
        /// <returns>true if a is on top of b,false if a is on the bottom of b </returns>
        public bool OnTop(RectF rect)
        {
            return (this.top - rect.getTop())<0? true:false;
        }

        /// <summary>
        /// rect.offset
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        public void offset(double dx, double dy)
        {
            rect.X += dx;
            rect.Y += dy;
            set(rect);
        }

        /**
         * Offset the rectangle to a specific (left, top) position, keeping its width
         * and height the same.
         *
         * @param newLeft   The new "left" coordinate for the rectangle
         * @param newTop    The new "top" coordinate for the rectangle
         */
        public void offsetTo(double newLeft, double newTop)
        {
            rect.X = newLeft;
            rect.Y = newTop;
            set(rect);
        }

        /**
         * Set the rectangle's coordinates to the specified values. The rectangle
         * is left unchanged unless left < right and top < bottom.
         *
         * @param left   The X coordinate of the left side of the rectangle
         * @param top    The Y coordinate of the top of the rectangle
         * @param right  The X coordinate of the right side of the rectangle
         * @param bottom The Y coordinate of the bottom of the rectangle
         */
        public void set(double left, double top, double right, double bottom)
        {

            // Degenerate or inverted input is ignored and the rectangle keeps its old values.
            if (left < right && top < bottom)
            {
                rect.X = left;
                rect.Y = top;
                rect.Width = right - left;
                rect.Height = bottom - top;
                set(rect);
            }

        }

        /// <summary>
        /// Copy the coordinates from src into this Rect.
        ///
        /// Parameters 
        /// src  The rect whose coordinates are copied into this rectangle. 
        /// </summary>
        /// <param name="src"></param>
        public void set(RectF src)
        {
            Rect srcRect = new Rect(src.getX(), src.getY(), src.getWidth(), src.getHeight());
            rect.X = srcRect.X;
            rect.Y = srcRect.Y;
            rect.Width = srcRect.Width;
            rect.Height = srcRect.Height;
            set(rect);
        }

        /**
         * Set the rectangle to (0,0,0,0)
         */
        public void setEmpty()
        {
            rect.X = rect.Y = rect.Width = rect.Height = 0;
            set(rect);
        }

        /// <summary>
        /// Combine the specified coordinates with this canvasRect
        /// 
        /// Parameterss
        /// left  The X coordinate of the left side of the canvasRect 
        /// top  The Y coordinate of the top of the canvasRect 
        /// right  The X coordinate of the right side of the canvasRect 
        /// bottom  The Y coordinate of the bottom of the canvasRect 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="right"></param>
        /// <param name="bottom"></param>
        public void union(double left, double top, double right, double bottom)
        {
            Rect rectTemp = new Rect(left, top, right - left, bottom - top);
            
            this.rect.Union(rectTemp);
            set(rect);
        }

        /**
         * Add r's bounds to this Rect.
         *
         * @param r Bounds to union into this Rect.
         */
        public void union(RectF r)
        {

            // A source at (0,0) with zero size is skipped, so it never pulls the union toward the
            // origin.
            if (r.IsEmpty())
            {
                return;
            }

            Rect tempRect = new Rect(r.getX(), r.getY(), r.getWidth(), r.getHeight());
            // An all-zero rect is replaced instead of merged, because Rect.Union would otherwise
            // add the origin to the bounds.
            if (IsRectEmpty(this.rect)) this.rect = tempRect;
            else rect.Union(tempRect);

            set(rect);
        }

        public bool IsRectEmpty(Rect r)
        {
            // Only the exact all-zero rect counts as empty; a zero-size rect elsewhere does not.
            if (r.X == 0 && r.Y == 0 && r.Height == 0 && r.Width == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true iff this rectangle is empty.
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            if (getX() == 0 && getY() == 0 && getWidth() == 0 && getHeight() == 0)
            {
                return true;
            }
            return false;
        }

        public  double getX()
		{
			return X;
        }

        public double getY()
		{
			return Y;
        }

        public double getLeft()
		{
			return left;
        }

        public double getTop()
		{
			return top;
        }

        public double getRight()
		{
			return right;
        }

        public double getBottom()
		{
			return bottom;
        }

        public double getWidth()
		{
			return right - left;
        }

        public double getHeight()
		{
			return bottom - top;
        }

        public double[] getDimensions()
        {
            return new double[]
			{
				getWidth(),
				getHeight()
			};
        }

        public double getCenterX()
		{
			// Midpoint of the edges, e.g. left 2 and right 8 give 5.
			return (left + right) * 0.5f;
        }

        public double getCenterY()
		{
			return (top + bottom) * 0.5f;
        }

        public override String ToString()
        {
            return "left = " + left.ToString()
                    + " ---right = " + right.ToString()
                    + " --- top = " + top.ToString()
                    + " ---bottom = " + bottom.ToString();
        }

        private void set(Rect r)
        {
            this.X = r.X;
            this.Y = r.Y;
            this.left = r.Left;
            this.top = r.Top;
            this.right = r.Right;
            this.bottom = r.Bottom;
            this.width = r.Width;
            this.height = r.Height;
        }

        internal Point getStartPoint()
        {
            return this.start;
        }

        internal Point getEndPoint()
        {
            return this.end;
        }
    }
}
