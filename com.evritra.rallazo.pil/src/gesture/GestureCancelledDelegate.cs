/*
 * Internal callback signature that takes the InkGesturePacket of a cancelled gesture.
 */
namespace com.evritra.rallazo.pil.gesture
{
    internal delegate void GestureCancelledDelegate(InkGesturePacket packet);
}
