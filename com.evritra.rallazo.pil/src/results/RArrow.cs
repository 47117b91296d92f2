/*
 * Represents a recognized arrow with start and end points, its strokes and its score; its label is
 * "Arrow" and its probability weight is a fixed 50.
 */
using System.Collections.Generic;
using Windows.Foundation;

using System.Linq;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.results
{
	public class RArrow : RShape
	{
		private Point m_to;
		private Point m_from;

		public RArrow()
		{

		}

		public RArrow(List<StrokeNode> sl, Point to, Point from, float resScore): base(sl,resScore)
		{
			m_to = new Point(to.X, to.Y);
			m_from = new Point(from.X, from.Y);
		}

		public Point GetTo()
		{
			return m_to;
		}

		public Point GetFrom()
		{
			return m_from;
		}

		public override double GetResemblanceScore()
		{
			// Returns the score stored by RShape, unchanged.
			return base.GetResemblanceScore();
		}

		public override string GetLabel()
		{
			return "Arrow";
		}

        public override double GetProbabilityWeight()
        {
            return 50;
        }
    }
}
