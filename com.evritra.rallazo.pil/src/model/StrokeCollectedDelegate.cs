/*
 * Callback signature taking the StrokeNode of a collected stroke.
 */
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.model
{
    public delegate void StrokeCollectedDelegate(StrokeNode strokenode);
}
