/*
 * Polygon result built from a single stroke with score 1; its label is "Polygon" and its
 * probability weight is 0.
 */
using Windows.Foundation;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.results
{
    public class RPolygon : RShape
    {
        public RPolygon(StrokeNode s)
            : base(s, 1)
        {
        }

        public override string GetLabel()
        {
            return "Polygon";
        }

        public override double GetProbabilityWeight()
        {
            return 0.0f;
        }
    }
}
