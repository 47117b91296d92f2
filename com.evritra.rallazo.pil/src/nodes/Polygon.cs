/*
 * A shape node for a recognized polygon, adding nothing to InkShape.
 */
using com.evritra.rallazo.pil.results;

namespace com.evritra.rallazo.pil.nodes
{
    class Polygon : InkShape
    {
        public Polygon() : base()
        {
        }
        public Polygon(RPolygon rShape) : base(rShape)
        {
        }
    }
}
