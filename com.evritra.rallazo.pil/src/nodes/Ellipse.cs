/*
 * Holds a recognized ellipse's axes, center and orientation, copied from the recognition result at
 * construction. It tests other nodes for containment or intersection against a polygon
 * approximation of the recognized shape. The polygon is created on the first test and cached for
 * all later ones, in the same way as Circle and the other shape nodes here.
 */
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.results;
using Windows.Foundation;

namespace com.evritra.rallazo.pil.nodes
{
    class Ellipse : InkShape
    {
        private double m_majorAxis;
        private double m_minorAxis;
        private Point m_centerPoint;
        private double m_orientation;

        private ArtificialPolygon m_polygon;

        public Ellipse() : base()
        {
        }
        public Ellipse(REllipse re) : base(re)
        {
            // With a null result all four values stay at their zero defaults.
            if (re != null)
            {
                m_majorAxis = re.getMajorAxis();
                m_minorAxis = re.getMinorAxis();
                m_centerPoint = re.getCenter();
                m_orientation = re.getOrientation();
            }
        }

        public double getMajorAxis()
        {
            return m_majorAxis;
        }
        public double getMinorAxis()
        {
            return m_minorAxis;
        }
        public Point getCenterPoint()
        {
            return m_centerPoint;
        }
        public double getOrientation()
        {
            return m_orientation;
        }

        public override bool contains(Node n)
        {
            bool doesContain = false;
            if (n != null)
            {
                // Built once on demand from the inherited recognized shape; a null node skips this
                // and yields false.
                if (m_polygon == null)
                {
                    m_polygon = InkShape.buildPolygon(m_RShape);
                }
                if (m_polygon.contains(n.GetBoundingRegion()))
                {
                    doesContain = true;
                }
            }
            return doesContain;
        }

        public override bool intersects(Node n)
        {
            bool doesIntersect = false;
            if (n != null)
            {
                if (m_polygon == null)
                {
                    m_polygon = InkShape.buildPolygon(m_RShape);
                }
                // Only the node's bounding rectangle is tested, not its individual strokes.
                if (m_polygon.intersect(n.GetBoundingRegion()))
                {
                    doesIntersect = true;
                }
            }
            return doesIntersect;
        }

    }
}
