namespace com.evritra.OCRPreviewControl
{
    /// <summary>
    /// The side of the ink the preview bubble is placed on. Above is the host's name for Top.
    /// </summary>
    public enum Orientation
    {
        Top,
        Bottom,
        Above = Top
    }
}
