/*
 * A shape node that adds no state or behaviour to InkShape; it only passes the recognized shape to
 * the base.
 */
using com.evritra.rallazo.pil.results;

namespace com.evritra.rallazo.pil.nodes
{
    public class EcksNode : InkShape
    {
        public EcksNode() : base()
        {
            
        }
        public EcksNode(RShape rShape) : base(rShape)
        {
        }
    }

}
