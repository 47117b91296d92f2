/*
 * Parameterless void callback signature for recognition notifications.
 */
namespace com.evritra.rallazo.pil.model
{
    public delegate void NotifyRecognitionDelegate();
}
