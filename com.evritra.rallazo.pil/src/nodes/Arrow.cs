/*
 * Arrow holds a recognized arrow as two points read once from an RArrow result: GetTo becomes the
 * tip and GetFrom the tail. A null result, like the parameterless constructor, leaves both points
 * at (0,0).
 */
using Windows.Foundation;

using com.evritra.rallazo.pil.results;

namespace com.evritra.rallazo.pil.nodes
{

    internal class Arrow:InkShape
    {
	    private Windows.Foundation.Point m_tip, m_tail;
	
	    public Arrow():base()
        {
        }
	
	    public Arrow(RArrow rShape):base(rShape)
        {
            if (rShape != null)
            {
                this.m_tip = rShape.GetTo();
                this.m_tail = rShape.GetFrom();
            }
	    }
	
	    public Windows.Foundation.Point getTail()
		{
			return this.m_tail;
	    }
	
	    public Windows.Foundation.Point getTip()
		{
			return this.m_tip;
	    }
	}
}
