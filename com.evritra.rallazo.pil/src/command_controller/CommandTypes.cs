/*
 * Internal command-type tags; adding a stroke is the only one.
 */
namespace com.evritra.rallazo.pil.command_controller
{
    internal enum CommandTypes
    {
        ADD_STROKE
    }
}
