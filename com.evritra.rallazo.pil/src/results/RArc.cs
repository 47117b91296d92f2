/*
 * Represents a recognized arc. It keeps the strokes and resemblance score through RShape and adds
 * the center, major and minor values, start and sweep angles, and orientation given to the
 * constructor. Its label is "Arc" and its probability weight is fixed.
 */
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using System.Collections.Generic;
using Windows.Foundation;

namespace com.evritra.rallazo.pil.results
{
    public class RArc : RShape
    {
        private Point m_center;
        private Point m_tip;
        private Point m_tail;
        private double m_major;
        private double m_minor;
        private double m_startAngle;
        private double m_sweepAngle;
        private double m_orientation;
        /// <summary>
        /// The parameterless constructor leaves the stroke list null and every value at its
        /// default.
        /// </summary>
        public RArc()
        {

        }
        /// <summary>
        /// Values are stored exactly as passed; the tip and tail points are not set by this
        /// constructor and keep their default values.
        /// </summary>
        public RArc(List<StrokeNode> sl, double resScore, Point center, double major, double minor, double startAngle, double sweepAngle, double orientation)
            : base(sl, resScore)
        {
            m_center = center;
            m_major = major;
            m_minor = minor;
            m_startAngle = startAngle;
            m_sweepAngle = sweepAngle;
            m_orientation = orientation;
        }

        public override string GetLabel()
        {
            return "Arc";
        }

        public Point getCenter()
        {
            return m_center;
        }
        public double getMajor()
        {
            return m_major;
        }
        public double getMinor()
        {
            return m_minor;
        }
        public double getStartAngle()
        {
            return m_startAngle;
        }
        public double getSweepAngle()
        {
            return m_sweepAngle;
        }
        public double getOrientation()
        {
            return m_orientation;
        }
        public Point getTail()
        {
            return m_tail;
        }
        public Point getTip()
        {
            return m_tip;
        }

        public override double GetProbabilityWeight()
        {
            // A constant that does not depend on this arc's resemblance score.
            return 0.4;
        }
    }
}
