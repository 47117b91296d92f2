/*
 * Base class for recognized shape results. It keeps the stroke nodes a shape was built from and
 * its resemblance score, and leaves the label and probability weight to each subclass; ToString
 * returns the label.
 */
using com.evritra.rallazo.pil.nodes;
using System;
using System.Collections.Generic;

namespace com.evritra.rallazo.pil.results
{
    public abstract class RShape : RResult
    {
        /// <summary>
        /// A public field: subclasses such as RBracketPair append to it, and GetStrokeNodes returns
        /// this same list rather than a copy.
        /// </summary>
        public List<StrokeNode> m_strokeList;

        private double m_resemblanceScore;
        public RShape() { }
        public RShape(List<StrokeNode> sl, double resScore)
        {
            // The list is copied, so later changes to the caller's list do not affect this shape;
            // the StrokeNode objects themselves are shared.
            m_strokeList = new List<StrokeNode>(sl);
            m_resemblanceScore = resScore;
        }
        public RShape(StrokeNode s, double resScore)
        {
            m_strokeList = new List<StrokeNode>();
            m_strokeList.Add(s);
            m_resemblanceScore = resScore;
        }
        public virtual List<StrokeNode> GetStrokeNodes()
        {
            return m_strokeList;
        }

        public virtual double GetResemblanceScore()
        {
            return m_resemblanceScore;
        }

        public override String ToString()
        {
            return GetLabel();
        }
        public abstract String GetLabel();
        public abstract double GetProbabilityWeight();
    }
}
