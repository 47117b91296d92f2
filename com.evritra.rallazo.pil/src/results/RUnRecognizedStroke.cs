/*
 * Wraps a stroke list with no shape or text data: it implements RResult directly rather than
 * RShape, keeps the caller's list by reference and reports a score of 1.0.
 */
using System.Collections.Generic;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.results
{
    public class RUnRecognizedStroke : RResult
    {
        private List<StrokeNode> mStrokes;

        public List<StrokeNode> GetStrokeNodes()
        {
            return mStrokes;
        }

        public double GetResemblanceScore()
        {
            return 1.0f;
        }

        public RUnRecognizedStroke(List<StrokeNode> strokes)
        {
            mStrokes = strokes;
        }
    }
}
