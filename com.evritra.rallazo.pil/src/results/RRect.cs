/*
 * Rectangle recognition result that holds a RectF and a XAML Matrix beside the strokes and score
 * kept by RShape. Its label is "Rectangle" and its weight is a fixed 2.0, above the triangle's 0.7
 * and the ellipse's 0.6.
 */
using com.evritra.rallazo.pil.nodes;
using System.Collections.Generic;
using Windows.UI.Xaml.Media;

/**
 * Rectangle
 */
namespace com.evritra.rallazo.pil.results
{
    public class RRect : RShape
    {
        public static readonly string TAG = typeof(RRect).Name;

        private RectF m_rectangle;
        private Matrix m_matrix;

        public RRect()
        {
        }

        public RRect(List<StrokeNode> sl, float resScore, RectF r, Matrix m) : base(sl, resScore)
        {
            m_rectangle = r;
            m_matrix = m;
        }

        public RectF getRectangle()
        {
            return m_rectangle;
        }

        public Matrix getMatrix()
        {
            return m_matrix;
        }

        /// <summary>
        /// Prints only the tag and the resemblance score, e.g. "RRect: RS = 0.9".
        /// </summary>
        public override string ToString()
        {
            return TAG + ": RS = " + GetResemblanceScore();
        }

        public override string GetLabel()
        {
            return "Rectangle";
        }

        public override double GetProbabilityWeight()
        {
            return 2.0f;
        }
    }
}
