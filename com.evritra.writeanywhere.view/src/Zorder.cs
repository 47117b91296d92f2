namespace com.evritra.writeanywhere.view
{
    /// <summary>
    /// These are placed in the Z order.
    /// The indexes are equal to the padding for the z-axis
    /// </summary>
    public enum Zorder
    {
        /// <summary>
        /// Each value is passed to a renderer as its layer, ordered from Ink 4 down to DebugBox 1.
        /// </summary>
        Ink         = 4, 
        Guidelines  = 3,
        Textbox     = 2,
        DebugBox    = 1
    }
}
