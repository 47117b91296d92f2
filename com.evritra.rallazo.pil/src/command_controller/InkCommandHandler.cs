/*
 * Base for gesture-driven commands. The packet constructor keeps the gesture ink, its scope and
 * its target for subclasses, while the list constructor keeps only a copy of the given nodes.
 */
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.nodes;
using System.Collections.Generic;
namespace com.evritra.rallazo.pil.command_controller
{
    abstract class InkCommandHandler : IUndoableCommand
    {
        protected InkShape m_gesture;
        protected Scope m_scope;
        protected Target m_target;

        protected List<Node> m_nodeList;

        public InkCommandHandler(GesturePacket p)
        {
            m_gesture = p.m_gestureNode;
            m_scope = p.m_scope;
            m_target = p.m_target;
        }

        public InkCommandHandler(List<Node> nlist)
        {
            // This copies the caller's list, so later changes to that list do not reach the
            // handler. The gesture, scope and target fields stay unset on this path.
            m_nodeList = new List<Node>(nlist);
        }

    }
}
