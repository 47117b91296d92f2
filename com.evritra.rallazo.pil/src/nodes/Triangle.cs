/*
 * Holds the three vertices of a recognized triangle. It tests other nodes for containment or
 * intersection against a polygon approximation of the recognized shape, which is built from the
 * inherited shape on the first test and cached for later tests.
 */
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.results;
using Windows.Foundation;

namespace com.evritra.rallazo.pil.nodes
{
    class Triangle : InkShape
    {
        private Point m_vertex1;
        private Point m_vertex2;
        private Point m_vertex3;
        private ArtificialPolygon m_polygon;

        public Triangle() : base()
        {
        }
        public Triangle(RTriangle rShape) : base(rShape)
        {
            // A null shape leaves all three vertices at their default of (0, 0).
            if (rShape != null)
            {
                m_vertex1 = rShape.getVertex1();
                m_vertex2 = rShape.getVertex2();
                m_vertex3 = rShape.getVertex3();
            }
        }

        public Point getVertex1()
        {
            return m_vertex1;
        }
        public Point getVertex2()
        {
            return m_vertex2;
        }
        public Point getVertex3()
        {
            return m_vertex3;
        }

        public override bool contains(Node n)
        {
            bool doesContain = false;
            if (n != null)
            {
                // Lazily built once; a null node skips this and the method returns false.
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
                // Intersection is judged on the other node's bounding rectangle only.
                if (m_polygon.intersect(n.GetBoundingRegion()))
                {
                    doesIntersect = true;
                }
            }
            return doesIntersect;
        }
    }
}
