/*
 * Input mode values; the four trailing names are aliases equal to Ink, Command or StrokeEraser.
 */
namespace com.evritra.rallazo.pil.model
{
    public enum InputMode
    {
        Ink,
        Command,
        StrokeEraser,
        PixelEraser,
        Select,
        InkConvertedToCommand,
        INK = Ink,
        isInkInput = Ink,
        isGestureInput = Command,
        isEraserInput = StrokeEraser
    }
}
