/*
 * Represents a recognized circle with a center and radius, plus the strokes and resemblance score
 * kept by RShape; its label is "Circle" and its probability weight is a fixed 0.6.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation;


using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.utilities;

namespace com.evritra.rallazo.pil.results
{
    public class RCircle : RShape
    {
        private Point m_center;
        private double m_radius;
        static readonly String TAG = typeof(RCircle).Name; // TAG is used for logging


        /// <summary>
        /// Leaves the stroke list null, the center at its default and the radius at zero.
        /// </summary>
        public RCircle()
        {

        }

        /// <summary>
        /// The stroke list is copied by RShape; center and radius are stored as given.
        /// </summary>
        public RCircle(List<StrokeNode> sl, double resScore, Point center, double radius)
            : base(sl, resScore)
        {
            m_center = center;
            m_radius = radius;
        }
        public Point getCenter()
        {
            return m_center;
        }
        public double getRadius()
        {
            return m_radius;
        }

        public override string GetLabel()
        {
            return "Circle";
        }
        public override double GetProbabilityWeight()
        {
            return 0.6;
        }
    }
}
