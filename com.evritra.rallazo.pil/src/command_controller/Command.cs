namespace com.evritra.rallazo.pil.command_controller
{
    /// <summary>
    /// Command is the enumeration for all commands supported
    /// by the page access
    /// </summary>
    public enum Command
    {
        /// <summary>
        /// Commands that page access supports; each constant is its own operation.
        /// </summary>
        COMMAND_UNDO,
        COMMAND_REDO,
        COMMAND_SELECT,
        COMMAND_CUT,
        COMMAND_COPY,
        COMMAND_PASTE,
        COMMAND_DELETE,
        COMMAND_INSERT,
        COMMAND_MOVE,
        /// <summary>
        /// Deletes the current selection, as opposed to COMMAND_DELETE.
        /// </summary>
        COMMAND_DELETE_SELECTION
    }
}
