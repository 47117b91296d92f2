/*
 * Triangle recognition result: three vertices stored in the order given, with the strokes and a
 * float score passed to RShape. There are no setters, so only the constructor sets the vertices,
 * and the parameterless constructor leaves all three at (0,0). Its label is "Triangle" and its
 * weight is 0.7.
 */
using System.Collections.Generic;
using Windows.Foundation;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.results
{
    public class RTriangle : RShape
    {
        private static readonly string TAG = typeof(RTriangle).Name;

        private Point m_vertex1;
        private Point m_vertex2;
        private Point m_vertex3;

        public RTriangle()
        {
        }

        public RTriangle(List<StrokeNode> sl, float resScore, Point v1, Point v2, Point v3) : base(sl, resScore)
        {
            m_vertex1 = v1;
            m_vertex2 = v2;
            m_vertex3 = v3;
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

        public override string GetLabel()
        {
            return "Triangle";
        }

        public override double GetProbabilityWeight()
        {
            return 0.7;
        }
    }
}
