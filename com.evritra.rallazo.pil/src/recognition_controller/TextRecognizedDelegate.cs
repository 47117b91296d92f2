/*
 * Parameterless void callback signature for text recognition notifications.
 */
namespace com.evritra.rallazo.pil.recognition_controller
{
    public delegate void TextRecognizedDelegate();
}
