/*
 * Stateless geometry helpers for stroke editing commands. IsStrokeIntersect decides whether two
 * strokes meet. For a short or tiny target stroke it uses a proximity box around the other
 * stroke's last point; otherwise it runs a pairwise segment test built from a bounding-box check
 * and two side-of-line checks. IsStrokeIntersectEraserPixelEraser finds the first stroke segment
 * that crosses the segment between a rectangle's start and end points and splits the stroke there
 * into the caller's list. The private functions are the cross-product primitives these tests
 * share.
 */
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;

namespace com.evritra.rallazo.pil.command_controller
{
    class CommandHelper
    {
        /// <summary>
        /// Tolerance for treating a cross product as zero, meaning the point lies on the line.
        /// </summary>
        static readonly double EPSILON = 0.000001;

        /// <summary>
        /// iStroke is the stroke tested against; eStroke supplies either its last point or its
        /// segments.
        /// </summary>
        public static bool IsStrokeIntersect(Stroke eStroke, Stroke iStroke)
        {
            bool ret = false;
            int eCount = iStroke.getPointCount();
            // eCount is iStroke's point count. The proximity path is taken for fewer than 10
            // points or a bounding box whose width plus height is under 10; for example, 3 wide
            // and 4 tall gives 7 and takes it.
            if (eCount < 10 || 10 > (iStroke.getmaxX() - iStroke.getminX()) + (iStroke.getmaxY() - iStroke.getminY()))
            {
                StrokePoint temp = eStroke.GetLastPoint();
                // A 20 by 20 square centered on eStroke's last point, reaching 10 units each way.
                Rect rect = new Rect(temp.X - 10, temp.Y - 10, 20, 20);
                foreach (StrokePoint p in iStroke.StrokePoints)
                {
                    if (rect.Contains(new Point(p.X, p.Y)))
                    {
                        ret = true;
                        break;
                    }
                }
            }
            else
            {
                // Every segment of eStroke is checked against every segment of iStroke, and both
                // loops stop at the first hit.
                int count = eStroke.getPointCount();
                for (int i = 1; i < count; i++)
                {
                    Point point1 = new Point(eStroke.getX(i - 1), eStroke.getY(i - 1));
                    Point point2 = new Point(eStroke.getX(i), eStroke.getY(i));
                    LineSegment line1 = new LineSegment(point1, point2);
                    Point[] bounding1 = line1.GetBoundingBox();

                    for (int j = 1; j < eCount; j++)
                    {
                        Point point3 = new Point(iStroke.getX(j - 1), iStroke.getY(j - 1));
                        Point point4 = new Point(iStroke.getX(j), iStroke.getY(j));
                        LineSegment line2 = new LineSegment(point3, point4);
                        Point[] bounding2 = line2.GetBoundingBox();

                        // Boxes are compared first as a cheap rejection. The two touch-or-cross
                        // checks are both needed, because each one only shows that one segment's
                        // endpoints straddle the other segment's infinite line.
                        if (IsBoundingBoxesIntersect(bounding1, bounding2) && IsLineSegmentTouchesOrCrossesLine(line1, line2) && IsLineSegmentTouchesOrCrossesLine(line2, line1))
                        {
                            ret = true;
                            break;                            
                        }
                    }
                    if (ret)
                    {
                        break;
                    }
                }
            }
            return ret;
        }

        /**
         * Check whether a stroke is intersecting with an eraser when erasing in bitmap mode.
         */
        public static bool IsStrokeIntersectEraserPixelEraser(RectF rectf, Stroke stroke, List<Stroke> returnList)
        {
            bool ret = false;

            Point startPoint = rectf.getStartPoint();
            Point endPoint = rectf.getEndPoint();
            List<StrokePoint> tempPoint = stroke.StrokePoints;

            int pointCount = tempPoint.Count;

            // Strokes with two or fewer points are never reported as hit, and returnList is left
            // unchanged.
            if (pointCount <= 2)
            {
                return ret;
            }
            for (int i = 0; i < pointCount; i++)
            {
                double x3 = tempPoint[i].X;
                double y3 = tempPoint[i].Y;

                // At i == 0 there is no previous point, so the first point itself is used as the
                // other end.
                double x4 = (i == 0) ? x3 : tempPoint[i - 1].X;
                double y4 = (i == 0) ? y3 : tempPoint[i - 1].Y;

                double tempMinx = (x3 > x4) ? x4 : x3;
                double tempMiny = (y3 > y4) ? y4 : y3;
                double tempMaxx = (x3 < x4) ? x4 : x3;
                double tempMaxy = (y3 < y4) ? y4 : y3;
               

                // Bounding-box overlap with the rectangle filters segments before the exact
                // cross-product test.
                if (rectf.intersects(tempMinx, tempMiny, tempMaxx, tempMaxy))
                {
                    Point point3 = new Point(x3, y3);
                    Point point4 = new Point(x4, y4);
                    // The first product pair is non-negative when the start and end points lie on
                    // opposite sides of, or on, the line through the segment. The second pair
                    // tests the segment's endpoints against the start-to-end line, so both
                    // together mean the two segments cross or touch.
                    if (Multi(startPoint, point4, point3) * Multi(point4, endPoint, point3) >= 0 && Multi(point3, endPoint, startPoint) * Multi(endPoint, point4, startPoint) >= 0)
                    {
                        ret = true;
                        // Only the first crossing segment causes a split. At i == 0 one piece
                        // built from index 1 onward is added; otherwise two pieces are built from
                        // the index ranges on either side of segment i-1..i.
                        if (i == 0)
                        {
                            Stroke s = new Stroke (stroke, i + 1, pointCount);
                            returnList.Add(s);
                            break;
                        }
                        else
                        {
                            Stroke s1 = new Stroke(stroke, 0, i - 1);
                            Stroke s2 = new Stroke(stroke, i + 1, pointCount);
                            returnList.Add(s1);
                            returnList.Add(s2);
                            break;
                        }
                    }
                }
            }
            
            return ret;
        }

        public static RectF GetStrokeNodeRectF(StrokeNode strokenode)
        {
            // Copies the node's bounding region edges into a RectF in left, top, right, bottom
            // order.
            RectF rect = new RectF(strokenode.GetBoundingRegion().getLeft(), strokenode.GetBoundingRegion().getTop(),
                strokenode.GetBoundingRegion().getRight(), strokenode.GetBoundingRegion().getBottom());
            return rect;
        }

        private static bool IsBoundingBoxesIntersect(Point[] a, Point[] b)
        {
            // Index 0 holds each box's minimum corner and index 1 its maximum, as GetBoundingBox
            // returns them. Shared edges count as intersecting.
            return a[0].X <= b[1].X && a[1].X >= b[0].X && a[0].Y <= b[1].Y && a[1].Y >= b[0].Y;
        }

        private static bool IsLineSegmentTouchesOrCrossesLine(LineSegment a, LineSegment b)
        {
            // True when an endpoint of b lies on a's infinite line, or b's endpoints fall on
            // different sides of that line.
            return IsPointOnLine(a, b.first) || IsPointOnLine(a, b.second) || (IsPointRightOfLine(a, b.first) ^ IsPointRightOfLine(a, b.second));
        }

        private static bool LineSegmentsIntersect(LineSegment a, LineSegment b)
        {
            return (CCW(a.first, b.first, b.second) != CCW(a.second, b.first, b.second) &&
                CCW(a.first, a.second, b.first) != CCW(a.first, a.second, b.second));
        }

        private static bool CCW(Point a, Point b, Point c)
        {
            return (c.Y - a.Y) * (b.X - a.X) > (b.Y - a.Y) * (c.X - a.X);
        }

        private static bool IsPointOnLine(LineSegment a, Point b)
        {
            // Both points are shifted so a.first becomes the origin. For a from (1,1) to (3,3) and
            // b = (2,2), the vectors are (2,2) and (1,1), whose cross product 2*1 - 1*2 = 0 marks
            // b as on the line.
            LineSegment aa = new LineSegment(new Point(0, 0), new Point(a.second.X - a.first.X, a.second.Y - a.first.Y));
            Point bb = new Point(b.X - a.first.X, b.Y - a.first.Y);
            double r = CrossProduct(aa.second, bb);

            return Math.Abs(r) < EPSILON;
        }

        private static bool IsPointOnLine2(LineSegment a, Point b)
        {
            Point a2 = a.second;

            return Math.Abs((double)((a2.X - a.first.X) * (b.Y - a.first.Y)
                    - (a.second.Y - a.first.Y) * (b.X - a.first.X))) < EPSILON;
        }

        private static bool IsPointRightOfLine(LineSegment a, Point b)
        {
            LineSegment aa = new LineSegment(new Point(0, 0), new Point(a.second.X - a.first.X, a.second.Y - a.first.Y));
            Point bb = new Point(b.X - a.first.X, b.Y - a.first.Y);

            // Only the sign is used, and the caller compares it for two points, so which side is
            // called right does not change the result.
            return CrossProduct(aa.second, bb) < 0;
        }

        private static double CrossProduct(Point a, Point b)
        {
            // The z component of the 2D cross product, zero for parallel vectors.
            return a.X * b.Y - b.X * a.Y;
        }

        private static double Multi(Point p1, Point p2, Point p0)
        {
            // Cross product of p1 - p0 and p2 - p0; its sign tells on which side of the line p0-p1
            // the point p2 lies.
            return ((p1.X - p0.X) * (p2.Y - p0.Y) - (p2.X - p0.X) * (p1.Y - p0.Y));
        }
    }
}
