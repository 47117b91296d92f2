/*
 * Builds a bracket-pair shape by measuring the strokes of the open bracket and the close bracket
 * separately. It keeps four corner points that span the pair from its outer edges.
 */
using Windows.Foundation;

using com.evritra.rallazo.pil.results;

namespace com.evritra.rallazo.pil.nodes
{

	/// <summary>
	/// Bracket pair; the opening corners lie on the left edge of the open bracket's bounds and the
	/// closing corners on the right edge of the close bracket's bounds.
	/// </summary>
	internal class BracketNode:InkShape
	{
	    private Windows.Foundation.Point m_openTop, m_openBot, m_closeTop, m_closeBot;

	    public BracketNode():base()
        {
        }
	
	    /// <summary>
	    /// With a null pair, all four corners stay at the default point (0,0).
	    /// </summary>
	    public BracketNode(RBracketPair brackets) : base(brackets)
        {
            if (brackets != null)
            {
                BoundingRegion openRect = new BoundingRegion();
                BoundingRegion closeRect = new BoundingRegion();

                // Each bracket gets its own region, so its corners come only from its own strokes.
                // A null stroke list leaves the new region all zero, which puts that bracket's
                // corners at the origin.
                openRect.calculate(brackets.getOpenBracket().GetStrokeNodes());
                closeRect.calculate(brackets.getCloseBracket().GetStrokeNodes());


                this.m_openTop = new Windows.Foundation.Point(openRect.getLeft(), openRect.getTop());
                this.m_openBot = new Windows.Foundation.Point(openRect.getLeft(), openRect.getBottom());
                // For example, open bounds with left 10, top 5 and bottom 45, and close bounds
                // with right 90, top 8 and bottom 40, give openTop (10,5), openBot (10,45),
                // closeTop (90,8) and closeBot (90,40).
                this.m_closeTop = new Windows.Foundation.Point(closeRect.getRight(), closeRect.getTop());
                this.m_closeBot = new Windows.Foundation.Point(closeRect.getRight(), closeRect.getBottom());
            }
	    }

        public Windows.Foundation.Point getOpenTop()
		{
			return this.m_openTop;
	    }
	
	    public Windows.Foundation.Point getOpenBottom()
		{
			return this.m_openBot;
	    }
	
	    public Windows.Foundation.Point getCloseTop()
		{
			return this.m_closeTop;
	    }
	
	    public Windows.Foundation.Point getCloseBottom()
		{
			return this.m_closeBot;
	    }
	}  
}
