/*
 * Holds a recognized rectangle's bounds and transform matrix. It tests other nodes for containment
 * or intersection against a polygon approximation of the recognized shape, which is built on the
 * first test and cached afterwards.
 */
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.results;
using Windows.Foundation;
using Windows.UI.Xaml.Media;

namespace com.evritra.rallazo.pil.nodes
{
    class Rectangle : InkShape
    {
        private RectF m_rectangle;
        private Matrix m_matrix;
        private ArtificialPolygon m_polygon;

        public Rectangle() : base()
        {
        }
        public Rectangle(RRect rShape) : base(rShape)
        {
            // rShape is read without a null check, so it must not be null here, unlike the Circle
            // and Triangle constructors.
            m_rectangle = rShape.getRectangle();
            m_matrix = rShape.getMatrix();
        }

        public RectF getRectF()
        {
            return m_rectangle;
        }
        public Matrix getMatrix()
        {
            return m_matrix;
        }

        public override bool contains(Node n)
        {
            bool doesContain = false;
            if (n != null)
            {
                // Created lazily and then reused; the test compares only the other node's bounding
                // rectangle.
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
                // A null node returns false without building the polygon.
                if (m_polygon.intersect(n.GetBoundingRegion()))
                {
                    doesIntersect = true;
                }
            }
            return doesIntersect;
        }
    }
}
