namespace com.evritra.rallazo.pil.nodes
{
    /**
     * Indicates what set of actions should be taken for a given cache node.
     */

    public enum UpdateType
    {
        /** Draw the node */
        Draw,

        /** Selected the node - draw it highlighted */
        Select,

        /** Deselected the node - stop drawing highlights */
        Deselect,

        /** Moved bounding box around the node - draw it as if it is there and undo the highlights */
        Move
    }
}
