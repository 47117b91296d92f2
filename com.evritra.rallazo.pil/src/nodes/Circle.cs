/*
 * Holds a recognized circle's center and radius and answers containment and intersection tests
 * against other nodes. The tests use a polygon approximation of the recognized shape, which is
 * built from the inherited recognized shape on the first test and reused afterwards.
 */
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.results;
using Windows.Foundation;

namespace com.evritra.rallazo.pil.nodes
{
    class Circle : InkShape
    {
        private Point m_center;
        private double m_radius;

        private ArtificialPolygon m_polygon;

        public Circle() : base()
        {
        }
        public Circle(RCircle rShape) : base(rShape)
        {
            if (rShape != null)
            {
                // Copied once, so later changes to rShape are not reflected here; with a null
                // shape the center and radius stay at their defaults.
                m_center = rShape.getCenter();
                m_radius = rShape.getRadius();
            }
        }

        public Point getCenter()
        {
            return m_center;
        }

        public double getRadius()
        {
            return m_radius;
        }

        public override bool contains(Node n)
        {
            bool doesContain = false;
            if (n != null)
            {
                // Lazily built and cached, so later tests reuse it; a null node returns false
                // without building it.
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
                if (m_polygon.intersect(n.GetBoundingRegion()))
                {
                    doesIntersect = true;
                }
            }
            return doesIntersect;
        }
    }
}
