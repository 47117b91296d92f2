/*
 * A shape node for a recognized erasure gesture, passing it to InkShape without further state.
 */
using com.evritra.rallazo.pil.results;
 
namespace com.evritra.rallazo.pil.nodes
{
    class ScratchOut : InkShape
    {
        public ScratchOut() : base()
        {
        }
        public ScratchOut(RErasure rShape) : base(rShape)
        {
        }
    }
}
