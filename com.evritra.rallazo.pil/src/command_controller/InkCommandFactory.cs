/*
 * Abstract base for objects that turn a detected gesture packet into an undoable handler.
 * CommandInvoker calls GetHandler once per matching gesture.
 */
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.nodes;
using System.Collections.Generic;
namespace com.evritra.rallazo.pil.command_controller
{
    abstract class InkCommandFactory
    {
        protected InkCommandFactory()
        {
        }

        public abstract InkCommandHandler GetHandler(GesturePacket p);

        public InkCommandHandler GetHandler(List<Node> nlist)
        {
            return null;
        }
    }
}
