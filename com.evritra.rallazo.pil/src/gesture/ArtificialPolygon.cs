/*
 * Builds a closed polygon from sampled stroke points and answers geometric queries on it: whether
 * a point, a rectangle's corners or a rectangle's bounds fall inside or overlap it, and how far a
 * point lies from its nearest vertex. Points go through the nested Builder, which grows the side
 * list and a float-rounded bounding box one vertex at a time and closes the ring with a last side
 * back to the first vertex. Point containment first rejects points outside the bounding box, then
 * counts crossings between the polygon's sides and a segment drawn from just left of the box to
 * the point; an odd count means inside. The rectangle tests reuse point containment on the four
 * corners and record the share found inside in m_overlapWeight.
 */
using com.evritra.rallazo.pil.model;
using Windows.Foundation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.evritra.rallazo.pil.gesture
{
    public class ArtificialPolygon
    {
        #region Fields (5) 

        /// <summary>
        /// Upper bound on how many stroke points buildPolygon keeps as vertices.
        /// </summary>
        public const int PolygonPointsNum = 200;
        /// <summary>
        /// Box around all vertices, filled by the Builder; contains and getBounds read it, and it
        /// stays null for a polygon made with the public constructor.
        /// </summary>
        private PolyBoundingBox m_boundingBOx;
        /// <summary>
        /// Sides in vertex order, including the closing side from the last vertex back to the
        /// first.
        /// </summary>
        private List<ArtificialLine> m_sides;
        /// <summary>
        /// The vertices of this polygon, set by build; distanceToPoint measures to them.
        /// </summary>
        private List<Point> m_points = new List<Point>();
        /// <summary>
        /// Fraction of a tested rectangle's four corners found inside, 0.25 per corner; each
        /// rectangle test resets it to 0 first.
        /// </summary>
        private double m_overlapWeight;

        #endregion Fields 

        #region Constructors (2) 

        /// <summary>
        /// Creates a polygon with no sides, box or vertices; the queries need one made by
        /// Builder.build.
        /// </summary>
        public ArtificialPolygon()
        {
        }

        /// <summary>
        /// Called only from Builder.build, which fills m_points right after.
        /// </summary>
        private ArtificialPolygon(List<ArtificialLine> sides, PolyBoundingBox boundingBox)
        {
            m_sides = sides;
            m_boundingBOx = boundingBox;
        }

        #endregion Constructors 

        #region Methods (12) 

        // Public Methods (7) 

        public static Builder Build()
        {
            return new Builder();
        }

        /// <summary>
        /// Returns the straight-line distance to the nearest vertex, not to the nearest side,
        /// checking every vertex in turn.
        /// </summary>
        public double distanceToPoint(Point p)
        {
            double minDis;
            List<double> distance = new List<double>();
            foreach (var l in m_points)
            {
                var dis = pointToPointDistance(p, l);
                distance.Add(dis);
            }
            // A polygon not made by build has no vertices, and Min throws.
            minDis = distance.Min();
            return minDis;
        }


        /// <summary>
        /// Even-odd test; a point outside the bounding box returns false before any side is
        /// checked, and box edges count as inside the box.
        /// </summary>
        public bool contains(Point point)
        {
            if (inBoundingBox(point))
            {
                // The ray is a finite segment ending at the point itself, so only sides crossed
                // between the outside start and the point are counted.
                ArtificialLine ray = createRay(point);
                int numOfIntersect = 0;
                foreach (ArtificialLine side in m_sides)
                {
                    if (intersect(ray, side))
                        numOfIntersect++;
                }
                // An odd number of crossings means the point is enclosed; zero or an even count
                // means outside.
                if (numOfIntersect % 2 == 1)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when all four corners lie inside the polygon, and then sets the weight
        /// to 1; otherwise the weight keeps 0.25 per inside corner, so two corners inside leave 0.5
        /// and a false result.
        /// </summary>
        public bool contains(com.evritra.rallazo.pil.nodes.RectF rect)
        {
            bool left = false;
            bool right = false;
            bool top = false;
            bool bottom = false;
            m_overlapWeight = 0;
            Point leftTop = new Point(rect.getLeft(), rect.getTop());
            Point leftBottom = new Point(rect.getLeft(), rect.getBottom());
            Point rightTop = new Point(rect.getRight(), rect.getTop());
            Point rightBottom = new Point(rect.getRight(), rect.getBottom());
            if (contains(leftTop))
            {
                m_overlapWeight += 1.0 / 4.0;
                left = true;
            }
            if (contains(rightTop))
            {
                m_overlapWeight += 1.0 / 4.0;
                right = true;
            }
            if (contains(rightBottom))
            {
                m_overlapWeight += 1.0 / 4.0;
                top = true;
            }
            if (contains(leftBottom))
            {
                m_overlapWeight += 1.0 / 4.0;
                bottom = true;
            }
            if (left && right && top && bottom)
            {
                m_overlapWeight = 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports overlap if any corner of the rectangle is inside the polygon or if the polygon's
        /// bounding box intersects the rectangle; the second check alone can make this true when no
        /// corner is inside.
        /// </summary>
        public bool intersect(com.evritra.rallazo.pil.nodes.RectF rect)
        {
            bool intersect = false;
            m_overlapWeight = 0;
            Point leftTop = new Point(rect.getLeft(), rect.getTop());
            Point leftBottom = new Point(rect.getLeft(), rect.getBottom());
            Point rightTop = new Point(rect.getRight(), rect.getTop());
            Point rightBottom = new Point(rect.getRight(), rect.getBottom());
            if (contains(leftTop))
            {
                m_overlapWeight += 1.0 / 4.0;
                intersect = true;
            }
            if (contains(rightTop))
            {
                m_overlapWeight += 1.0 / 4.0;
                intersect = true;
            }
            if (contains(rightBottom))
            {
                m_overlapWeight += 1.0 / 4.0;
                intersect = true;
            }
            if (contains(leftBottom))
            {
                m_overlapWeight += 1.0 / 4.0;
                intersect = true;
            }

            com.evritra.rallazo.pil.nodes.RectF polyRect = getBounds();
            if (com.evritra.rallazo.pil.nodes.RectF.intersects(polyRect, rect))
                intersect = true;
            return intersect;
        }
        /// <summary>
        /// Stride for sampling about polygonPointNum points out of pointNum: 450 points and a cap
        /// of 200 give floor(450 / 200) = 2, while 150 points lower the cap to 150 and give step 1.
        /// </summary>
        public static int getStep(int pointNum, int polygonPointNum)
        {
            if (polygonPointNum > pointNum)
                polygonPointNum = pointNum;
            return (int)Math.Floor((double)pointNum / polygonPointNum);
        }
        /// <summary>
        /// Concatenates all strokes' x and y lists in stroke order, samples at most
        /// PolygonPointsNum of them at the step from getStep, and builds a closed polygon; fewer
        /// than three sampled points make build return null.
        /// </summary>
        public static ArtificialPolygon buildPolygon(List<Stroke> strokeList)
        {
            ArtificialPolygon.Builder builder = ArtificialPolygon.Build();
            int num;
            int step;
            List<double> xcordinate = new List<double>();
            List<double> ycordinate = new List<double>();
            for (int i = 0; i < strokeList.Count; i++)
            {
                xcordinate.AddRange(strokeList[i].getXList());
            }
            for (int i = 0; i < strokeList.Count; i++)
            {
                ycordinate.AddRange(strokeList[i].getYList());
            }

            step = getStep(xcordinate.Count, ArtificialPolygon.PolygonPointsNum);
            if (xcordinate.Count < ArtificialPolygon.PolygonPointsNum)
                num = xcordinate.Count;
            else
                num = ArtificialPolygon.PolygonPointsNum;
            // With 450 points and step 2, indices 0, 2, ... 398 are used; the index check keeps i
            // * step inside the lists.
            for (int i = 0; i < num; i++)
            {
                if (i * step < xcordinate.Count)
                {
                    Point poi = new Point(xcordinate[i * step], ycordinate[i * step]);
                    builder.addVertex(poi);
                }
            }
            return builder.build();
        }

       
        // Other Methods (5) 

        private double pointToPointDistance(Point A, Point B)
        {
            return Math.Sqrt((A.X - B.X) * (A.X - B.X) + (A.Y - B.Y) * (A.Y - B.Y));
        }

        /// <summary>
        /// Finds where the two infinite lines meet, then requires that point to lie within the x
        /// and y ranges of both segments. Parallel non-vertical lines and two vertical lines both
        /// count as no intersection.
        /// </summary>
        public static bool intersect(ArtificialLine ray, ArtificialLine side)
        {
            Point intersectPoint;
            if (!ray.isVertical() && !side.isVertical())
            {
                // Equal slopes mean parallel or coincident lines, which are treated as not
                // crossing.
                if (ray.getA() - side.getA() == 0)
                    return false;

                // Solves a1 * x + b1 = a2 * x + b2 for x; y then comes from the side's equation.
                double x_intersect = (side.getB() - ray.getB()) / (ray.getA() - side.getA());
                double y_intersect = side.getA() * x_intersect + side.getB();
                intersectPoint = new Point(x_intersect, y_intersect);
            }
            else if (ray.isVertical() && !side.isVertical())
            {
                // A vertical line fixes x at its start point; the other line's equation gives y,
                // here and in the mirrored case below.
                double x_intersect = ray.getStart().X;
                double y_intersect = side.getA() * x_intersect + side.getB();
                intersectPoint = new Point(x_intersect, y_intersect);
            }
            else if (!ray.isVertical() && side.isVertical())
            {
                double x_intersect = side.getStart().X;
                double y_intersect = ray.getA() * x_intersect + ray.getB();
                intersectPoint = new Point(x_intersect, y_intersect);
            }
            else
                return false;

            // isInside checks a segment's bounding rectangle, and for a point already on the line
            // that means the point lies on the segment.
            if (side.isInside(intersectPoint) && ray.isInside(intersectPoint))
            {
                return true;
            }
            return false;
        }

        private ArtificialLine createRay(Point point)
        {
            // The start lies one percent of the box width left of xMin at height yMin, so it sits
            // outside the box whenever the box has width: a box from x 0 to 100 gives a start at
            // (-1, yMin).
            double offset = (m_boundingBOx.xMax - m_boundingBOx.xMin) / 100.0;
            Point start = new Point(m_boundingBOx.xMin - offset, m_boundingBOx.yMin);

            ArtificialLine ray = new ArtificialLine(start, point);
            return ray;
        }

        private bool inBoundingBox(Point point)
        {
            if (point.X < m_boundingBOx.xMin || point.X > m_boundingBOx.xMax || point.Y < m_boundingBOx.yMin || point.Y > m_boundingBOx.yMax)
                return false;
            return true;
        }

        internal com.evritra.rallazo.pil.nodes.RectF getBounds()
        {
            return new com.evritra.rallazo.pil.nodes.RectF(m_boundingBOx.xMin, m_boundingBOx.yMin,
                                                          m_boundingBOx.xMax, m_boundingBOx.yMax);
        }


        #endregion Methods 

        #region Nested Classes (2) 

        /// <summary>
        /// Collects vertices one by one, adding a side between each new vertex and the previous one
        /// and widening the bounding box; close or build adds the closing side.
        /// </summary>
        public class Builder
        {
            #region Fields (5) 

            private List<Point> mm_vertexes = new List<Point>();
            private List<ArtificialLine> mm_sides = new List<ArtificialLine>();

            private PolyBoundingBox mm_boundingBOx;
            /// <summary>
            /// True until the first vertex of the current polygon seeds the bounding box.
            /// </summary>
            private bool mm_firstPoint = true;
            /// <summary>
            /// Set by close; the next addVertex then starts a new polygon.
            /// </summary>
            private bool mm_isClosed = false;

            #endregion Fields 

            #region Methods (5) 

            // Public Methods (3) 

            public ArtificialPolygon.Builder addVertex(Point point)
            {
                //if polygon has been closed, reinitialize this builder            
                if (mm_isClosed)
                {
                    // The sides and the bounding box start afresh for the next polygon.
                    mm_vertexes = new List<Point>();
                    mm_sides = new List<ArtificialLine>();
                    mm_firstPoint = true;
                    mm_isClosed = false;
                }

                // The box is updated before the vertex is stored, so after a reset above this
                // point reseeds it.
                updateBoundingBox(point);
                mm_vertexes.Add(point);
                // The first vertex has no predecessor, so sides start with the second.
                if (mm_vertexes.Count > 1)
                {
                    ArtificialLine side = new ArtificialLine(mm_vertexes[mm_vertexes.Count - 2], point);
                    mm_sides.Add(side);
                }
                return this;
            }

            /// <summary>
            /// Returns null when fewer than three vertices exist; otherwise appends the closing
            /// side and marks the builder closed.
            /// </summary>
            public ArtificialPolygon.Builder close()
            {
                if (!validPolygon())
                    return null;
                //Add line between last vertex and start vertex
                mm_sides.Add(new ArtificialLine(mm_vertexes[mm_vertexes.Count - 1], mm_vertexes[0]));

                mm_isClosed = true;
                return this;
            }

            /// <summary>
            /// Returns null below three vertices and adds the closing side unless close already
            /// did. The polygon keeps this builder's side list and bounding box objects, while the
            /// vertices are copied into a new list.
            /// </summary>
            public ArtificialPolygon build()
            {
                if (!validPolygon())
                    return null;
                //if polygon is not closed, closed it
                if (!mm_isClosed)
                    mm_sides.Add(new ArtificialLine(mm_vertexes[mm_vertexes.Count - 1], mm_vertexes[0]));

                ArtificialPolygon polygon = new ArtificialPolygon(mm_sides, mm_boundingBOx);
                polygon.m_points = new List<Point>(mm_vertexes);
                return polygon;
            }

            // Private Methods (2) 

            private void updateBoundingBox(Point point)
            {
                // The first point sets all four bounds, replacing the negative-infinity defaults.
                if (mm_firstPoint)
                {
                    mm_boundingBOx = new PolyBoundingBox();
                    mm_boundingBOx.xMax = (float)point.X;
                    mm_boundingBOx.xMin = (float)point.X;
                    mm_boundingBOx.yMax = (float)point.Y;
                    mm_boundingBOx.yMin = (float)point.Y;
                    mm_firstPoint = false;
                    return;
                }
                // Later points only widen the box; every bound is stored rounded to float.
                if (point.X > mm_boundingBOx.xMax)
                    mm_boundingBOx.xMax = (float)point.X;
                else if (point.X < mm_boundingBOx.xMin)
                    mm_boundingBOx.xMin = (float)point.X;
                if (point.Y > mm_boundingBOx.yMax)
                    mm_boundingBOx.yMax = (float)point.Y;
                else if (point.Y < mm_boundingBOx.yMin)
                    mm_boundingBOx.yMin = (float)point.Y;
            }

            /// <summary>
            /// Three vertices are the fewest that enclose an area.
            /// </summary>
            private bool validPolygon()
            {
                if (mm_vertexes.Count < 3)
                    return false;
                return true;
            }

            #endregion Methods 
        }
        /*************************
           ******** Builder ********
                   END
         *************************/
        private class PolyBoundingBox
        {
            #region Fields (4) 

            public double xMax = Double.NegativeInfinity;
            public double xMin = Double.NegativeInfinity;
            public double yMax = Double.NegativeInfinity;
            public double yMin = Double.NegativeInfinity;

            #endregion Fields 
        }

        #endregion Nested Classes 
    }
}
