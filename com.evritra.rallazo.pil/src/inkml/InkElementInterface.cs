namespace com.evritra.rallazo.pil.inkml
{
    /// This INK ELEMENT INTERFACE is to ensure a common interface for
    /// all the Ink Elements such as INKCANVAS, INKTRACE, INKTRACEGROUP
    /// these classes are intended to mirror the document serialized ink XML format
    ///
    ///
    internal interface InkElementInterface
    {
        /// <summary>
        /// Gives the ink root that this element belongs to.
        /// </summary>
        InkInk GetInk();
    }
}
