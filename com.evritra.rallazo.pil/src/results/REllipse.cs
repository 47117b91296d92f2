/*
 * Holds an ellipse recognized from strokes: its center, major and minor axes, and orientation. The
 * strokes and resemblance score are passed to the RShape base. Its label is "Ellipse" and its
 * probability weight is a fixed 0.6.
 */
using com.evritra.rallazo.pil.nodes;
using System.Collections.Generic;
using Windows.Foundation;

namespace com.evritra.rallazo.pil.results
{
    public class REllipse : RShape
    {
        public static readonly string TAG = typeof(REllipse).Name;

        private Point m_center;

        private double m_major;

        private double m_minor;

        private double m_orientation;

        /// <summary>
        /// Leaves the center at (0,0) and every measure at 0.
        /// </summary>
        public REllipse() { }

        public REllipse(List<StrokeNode> sl, double resScore, Point center, double major, double minor,
            double orientation) : base(sl, resScore)
        {
            m_center = center;
            m_major = major;
            m_minor = minor;
            m_orientation = orientation;
        }

        /// <summary>
        /// Point is a value type, so changing the returned center does not alter this result; use
        /// setCenter instead.
        /// </summary>
        public Point getCenter()
        {
            return m_center;
        }

        public double getMajorAxis()
        {
            return m_major;
        }

        public double getMinorAxis()
        {
            return m_minor;
        }

        public double getOrientation()
        {
            return m_orientation;
        }

        public void setCenter(Point newCenter)
        {
            m_center = newCenter;
        }

        /// <summary>
        /// The float argument widens to the double field without loss; the other two float setters
        /// do the same.
        /// </summary>
        public void setMajorAxis(float newMajorAxis)
        {
            m_major = newMajorAxis;
        }

        public void setMinorAxis(float newMinorAxis)
        {
            m_minor = newMinorAxis;
        }

        public void setOrientation(float newOrientation)
        {
            m_orientation = newOrientation;
        }

        public override string GetLabel()
        {
            return "Ellipse";
        }

        public override double GetProbabilityWeight()
        {
            return 0.6;
        }
    }
}
