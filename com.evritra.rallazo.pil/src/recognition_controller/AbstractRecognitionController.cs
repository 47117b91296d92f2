/*
 * Defines the contract for a recognizer: asynchronous recognition of a list of stroke nodes into
 * results, plus reset and cancellation.
 */
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.results;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace com.evritra.rallazo.pil.recognition_controller
{
    abstract class AbstractRecognitionController
    {
        public abstract Task<List<RResult>> Recognize(List<StrokeNode> strokelist);
        public abstract void Reset();
        public abstract void Cancel();
    }
}
