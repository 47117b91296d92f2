/*
 * Marks strokes as an erasure result with the label "Erasure", a resemblance score fixed at 1 and
 * a probability weight of 0.
 */
using System.Collections.Generic;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.results
{
    public class RErasure : RShape
    {
        public RErasure()
        {
        }

        public RErasure(List<StrokeNode> sl) : base(sl, 1)
        {
        }

        public RErasure(StrokeNode s)
            : base(s, 1)
        {
        }

        public override List<StrokeNode> GetStrokeNodes()
        {
            return base.GetStrokeNodes();
        }

        /// <summary>
        /// Returns 1 without consulting RShape, so even a RErasure built with the parameterless
        /// constructor reports 1.
        /// </summary>
        public override double GetResemblanceScore()
        {
            return 1;
        }

        public override string GetLabel()
        {
            return "Erasure";
        }

        public override double GetProbabilityWeight()
        {
            return 0.0f;
        }
    }
}
