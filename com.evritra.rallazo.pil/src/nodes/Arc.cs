/*
 * Arc holds an arc shape recognized from ink, copied once from an RArc result: its center, two
 * axis lengths, start and sweep angles, orientation and two end points. The RArc constructor reads
 * every value out of the result up front, so the getters return that snapshot. A null result, like
 * the parameterless constructor, leaves all points at (0,0) and all numbers at zero.
 */
using Windows.Foundation;

using com.evritra.rallazo.pil.results;

namespace com.evritra.rallazo.pil.nodes
{

	internal class Arc:InkShape
	{
	    private Windows.Foundation.Point m_center, m_tip1, m_tip2;
	    private double m_majorAxis, m_minorAxis, m_startAngle, m_sweepAngle, m_orientation;
		private RArc m_RArc;

	    public Arc():base()
        {
        }
	
	    public Arc(RArc rShape):base(rShape)
        {
            // The base constructor also accepts null, so a null result gives an arc with default
            // values instead of throwing.
            if (rShape != null)
            {
	            this.m_center = rShape.getCenter();
                this.m_majorAxis = rShape.getMajor();
                this.m_minorAxis = rShape.getMinor();
                this.m_startAngle = rShape.getStartAngle();
                this.m_sweepAngle = rShape.getSweepAngle();
                this.m_orientation = rShape.getOrientation();
                this.m_tip1 = rShape.getTip();
                this.m_tip2 = rShape.getTail();
	            this.m_RArc = rShape;
            }
	    }
	
	    public Windows.Foundation.Point getCenter()
		{
			return this.m_center;
	    }

        public Windows.Foundation.Point getTail()
        {
            return this.m_tip2;
        }

        public Windows.Foundation.Point getTip()
        {
            return this.m_tip1;
        }
	
	    public double getMajorAxis()
		{
			return this.m_majorAxis;
	    }

        public double getMinorAxis()
        {
            return this.m_minorAxis;
        }
	
	    public double getStartAngle()
		{
			return this.m_startAngle;
	    }
	
	    public double getSweepAngle()
		{
			return this.m_sweepAngle;
	    }
	
	    public double getOrientation()
		{
			return this.m_orientation;
	    }
	}
}
