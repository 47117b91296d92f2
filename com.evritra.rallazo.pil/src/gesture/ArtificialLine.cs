using System;
using System.Linq;
using Windows.Foundation;

namespace com.evritra.rallazo.pil.gesture
{
    /// <summary>
    /// A segment between two points. The line-equation values are worked out once, when the segment
    /// is built.
    /// </summary>
    public class ArtificialLine
    {
        #region Fields (5) 

        private Point m_start;
        private Point m_end;
        private bool m_vertical = false;
        private double m_a = Double.NaN;
        private double m_b = Double.NaN;


        #endregion Fields 

        #region Constructors (2) 

        public ArtificialLine()
        {
        }

        /// <summary>
        /// Stores the line as y = a*x + b; for (0,0)-(2,4) that gives a = 2 and b = 0. When both X
        /// values are equal the line is marked vertical and a and b stay NaN.
        /// </summary>
        public ArtificialLine(Point start, Point end)
        {
            m_start = start;
            m_end = end;
            if (m_end.X - m_start.X != 0)
            {
                m_a = (m_end.Y - m_start.Y) / (m_end.X - m_start.X);
                m_b = m_start.Y - m_a * m_start.X;
            }
            else
            {
                m_vertical = true;
            }
        }

        #endregion Constructors 

        #region Methods (8) 

        // Public Methods (7) 

        public bool isInside(Point point)
        {
           // The test is against the axis-aligned box spanned by the two endpoints. It only means
           // "on the segment" for a point already known to lie on this line, which is how the
           // intersection test uses it.
           double xMax;
           if (m_start.X > m_end.X) xMax = m_start.X; else xMax = m_end.X;
           double xMin;
           if (m_start.X < m_end.X) xMin = m_start.X; else xMin = m_end.X;
           double yMax;
           if (m_start.Y > m_end.Y) yMax = m_start.Y; else yMax = m_end.Y;
           double yMin;
           if (m_start.Y < m_end.Y) yMin = m_start.Y; else yMin = m_end.Y;
           if (point.X >= xMin && point.X <= xMax && point.Y >= yMin && point.Y <= yMax)
           {
               return true;
           }
           return false;
        }

        public bool isVertical()
        {
            return m_vertical;
        }

        public double getA()
        {
            return m_a;
        }

        public double getB()
        {
            return m_b;
        }

        public Point getStart()
        {
            return m_start;
        }

        public Point getEnd()
        {
            return m_end;
        }

        public double ptSegDist(Point  p)
        {
        double x1;
        double y1;
        double x2;
        double y2;
      
        x1 = getStart().X;
        y1 = getStart().Y;
        x2 = getEnd().X;
        y2 = getEnd().Y;
        // Only the squared helper is compared or clamped; the square root is taken here, once.
        return Math.Sqrt(ptSegDistSq(x1, y1, x2, y2, p.X, p.Y));
        }

        /// <summary>
        /// Returns the squared distance from (px,py) to the segment. The endpoint is first moved to
        /// the origin so that the dot products give the side of the projection.
        /// </summary>
        private static double ptSegDistSq(double x1, double y1, double x2, double y2, double px, double py)
        {
           x2 -= x1;
           y2 -= y1;

           px -= x1;
           py -= y1;

           double dotprod = px * x2 + py * y2;
           double projlenSq;
           if (dotprod <= 1e-15)
           {
               // px,py is on the side of x1,y1 away from x2,y2
               // distance to segment is distance to x1,y1
               projlenSq = 0;
           }
           else
           {

               // Flipping the vector to point from the far end lets the same dot-product sign test
               // check the second endpoint.
               px = x2 - px;
               py = y2 - py;
               dotprod = px * x2 + py * y2;
               if (dotprod <= 1e-15)
               {
                   // px,py is on the side of x2,y2 away from x1,y1
                   // distance to segment is distance to x2,y2
                   projlenSq = 0;
               }
               else
               {
                   // px,py is between x1,y1 and x2,y2
                   // dotprod is the length of the px,py vector
                   // projected on the x2,y2=x1,y1 vector times the
                   // length of the x1,y1=x2,y2 vector
                   projlenSq = (dotprod * dotprod) / (x2 * x2 + y2 * y2);
               }
           }
           // distance to line is now the length of the relative point
           // vector minus the length of its projection onto the line
           double lenSq = (px * px + py * py) - projlenSq;
           // Rounding error can leave a tiny negative value. Clamping it to zero keeps the square
           // root in ptSegDist from returning NaN.
           if (lenSq <= 1e-15)
           {
               lenSq = 0;
           }
           return lenSq;
        }



        #endregion Methods 
    }
}
