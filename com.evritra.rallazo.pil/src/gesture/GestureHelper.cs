/*
 * Decides whether a node's handwriting counts as selected by a lasso polygon or by a rectangle.
 * Both overloads walk the node's strokes, collect each stroke's points that fall inside the
 * region, and accept the node when one stroke alone holds more than half of all the node's points,
 * or when CalculateArea judges the inside part of that stroke to outweigh the rest. The scan stops
 * at the first stroke that qualifies.
 */
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using System.Collections.Generic;
using Windows.Foundation;

namespace com.evritra.rallazo.pil.gesture
{
    class GestureHelper
    {
        /// <summary>
        /// The percent compares one stroke's inside points with the whole node's total, not with
        /// that stroke's own count: a node of 100 points whose stroke has 60 inside gives 0.6 and
        /// is included.
        /// </summary>
        public static bool IsNodeIncluded(ArtificialPolygon poly, Node word)
        {
            bool IsIncluded = false;
            int TotalPoints = 0;
            float percent = 0.0f;
            foreach (Stroke s in word.GetStrokes())
            {
                TotalPoints += s.getPointCount();
            }
            foreach (Stroke stroke in word.GetStrokes())
            {
                List<Point> selectPoints = new List<Point>();
                foreach (StrokePoint p in stroke.StrokePoints)
                {
                    Point point = new Point(p.X, p.Y);
                    if (poly.contains(point))
                    {
                        selectPoints.Add(point);
                    }
                }
                if (selectPoints.Count > 0)
                {
                    percent = (float)selectPoints.Count/(float)TotalPoints;
                    if (percent > 0.5)
                    {
                        IsIncluded = true;
                        break;
                    }
                    // Below half, the stroke is still accepted if CalculateArea judges the inside
                    // part large enough; a false result lets the loop try the next stroke.
                    IsIncluded = CalculateArea(selectPoints, stroke);
                    if (IsIncluded)
                        break;
                }
            }
            return IsIncluded;
        }

        /// <summary>
        /// Same test as the polygon overload, with the rectangle's contains deciding which points
        /// are inside.
        /// </summary>
        public static bool IsNodeIncluded(RectF rectf, Node node)
        {
            bool IsIncluded = false;
            int TotalPoints = 0;
            float percent = 0.0f;
            foreach (Stroke s in node.GetStrokes())
            {
                TotalPoints += s.getPointCount();
            }
            foreach (Stroke stroke in node.GetStrokes())
            {
                List<Point> selectPoints = new List<Point>();
                foreach (StrokePoint p in stroke.StrokePoints)
                {
                    Point point = new Point(p.X, p.Y);
                    if (rectf.contains(point))
                    {
                        selectPoints.Add(point);
                    }
                }
                if (selectPoints.Count > 0)
                {
                    percent = (float)selectPoints.Count / (float)TotalPoints;
                    if (percent > 0.5)
                    {
                        IsIncluded = true;
                        break;
                    }
                    IsIncluded = CalculateArea(selectPoints, stroke);
                    if (IsIncluded)
                        break;
                }
            }
            return IsIncluded;
        }

        /// <summary>
        /// Splits the stroke by position: the inside points form one part, and the stroke's points
        /// from index selectPoints.Count onward form the rest, so a 10-point stroke with 3 inside
        /// points leaves points 3 to 9 as the rest. The cut counts when the inside part's bounding
        /// area exceeds half the whole stroke's area or the rest's area, or, failing that, when its
        /// arc length does the same.
        /// </summary>
        private static bool CalculateArea(List<Point> selectPoints, Stroke stroke)
        {
            bool isCut = false;
            Stroke firstStroke = new Stroke(stroke.pen);
            foreach (Point p in selectPoints)
            {
                firstStroke.AddStrokePoint(new StrokePoint(p.X, p.Y));
            }
            Stroke endStroke = new Stroke(stroke.pen);
            for (int i = selectPoints.Count; i < stroke.getPointCount(); i++)
            {
                endStroke.AddStrokePoint(new StrokePoint(stroke.getX(i), stroke.getY(i)));
            }
            BoundingRegion oldBoundingRegion = stroke.getBoundingRegion();
            BoundingRegion newBoundingRegion = firstStroke.getBoundingRegion();
            BoundingRegion endBoundingRegion = endStroke.getBoundingRegion();
            double oldArea = oldBoundingRegion.getHeight() * oldBoundingRegion.getWidth();
            double newArea = newBoundingRegion.getHeight() * newBoundingRegion.getWidth();
            double endArea = endBoundingRegion.getHeight() * endBoundingRegion.getWidth();

            double oldLength = stroke.getArcLength();
            double newLength = firstStroke.getArcLength();
            double endLength = endStroke.getArcLength();
            if (newArea > (oldArea / 2.0f) || newArea > endArea)
            {
                isCut = true;
            }
            else if (newLength > (oldLength / 2.0f) || newLength > endLength)
            {
                isCut = true;
            }
            return isCut;
        }
    }
}
