namespace com.evritra.rallazo.pil.gesture
{
    public enum GestureType
    {
        /** No defined gesture */
        Unknown,

        /** Lasso/Circle gesture for selection. */
        Lasso,

        /** Line to the left gesture for backspace/delete. */
        LineToLeft,

        /** Line to the right gesture for space. */
        LineToRight,

        /** Big X gesture for deletion (same as scratch?). */
        BigX,

        /** Vertical Line gesture for enter. */
        VerticalLine,

        /** Return gesture */
        Return,

        /** Like the letter V all rotated anticlockwise */
        ChevronDown,

        /** Like the letter A*/
        ChevronUp,

        /** long l like shape with a hook at the end */
        Tab,

        /** Go Back, Uses symbol at the bottom left corner of rect*/
        Backspace,

        // The names the preview bubble, com.evritra.writeanywhere and WRITEit use, each the gesture the detector reports for it.
        None = Unknown,
        SELECTOR = Unknown,
        Circle = Lasso,
        SelectionStroke = Lasso,
        CorrectAWord = Lasso,
        RECT = Lasso,
        Line = LineToLeft,
        Strikethrough = LineToLeft,
        ZigZag = LineToRight,
        DoubleStrikethrough = LineToRight,
        Clear = BigX,
        Space = VerticalLine,
        Caret = ChevronUp,
        CorrectAnInkStroke = ChevronUp,
        CaretBackwards = ChevronDown,
        ScribbleInWriteAnywhereArea = ChevronDown,
        Delete = Backspace,
        NODE_NEW = Backspace,
    }
}
