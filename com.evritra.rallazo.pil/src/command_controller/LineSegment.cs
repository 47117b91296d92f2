/*
 * Holds two fixed endpoints for the intersection tests in CommandHelper; no setter exists, so a
 * segment never changes after construction.
 */
using System;
using System.Linq;
using Windows.Foundation;

namespace com.evritra.rallazo.pil.command_controller
{
    class LineSegment
    {
        private Point m_first;

        private Point m_second;

        public LineSegment(Point a, Point b)
        {
            m_first = a;
            m_second = b;
        }

        /// <summary>
        /// Returns [min corner, max corner]; for (5,1) to (2,4) it returns [(2,1), (5,4)], the
        /// layout IsBoundingBoxesIntersect expects.
        /// </summary>
        public Point[] GetBoundingBox()
        {
            return new Point[]{
                new Point(Math.Min(m_first.X, m_second.X),
                    Math.Min(m_first.Y, m_second.Y)),
                new Point(Math.Max(m_first.X, m_second.X),
                    Math.Max(m_first.Y, m_second.Y))
            };
        }

        public Point first
        {
            get
            {
                return this.m_first;
            }
        }

        public Point second
        {
            get
            {
                return this.m_second;
            }
        }
    }
}
