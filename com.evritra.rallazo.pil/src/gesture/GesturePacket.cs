/*
 * Holds one recognized gesture: the ink shape that drew it plus its gesture type, scope and
 * target, set once in the constructor and exposed as public fields.
 */
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.gesture
{
    class GesturePacket
    {
        public InkShape m_gestureNode;
        public GestureType m_type;
        public Scope m_scope;
        public Target m_target;
        public GesturePacket(InkShape gestureNode,GestureType type,Scope scope,Target target)
        {
            m_gestureNode = gestureNode;
            m_type = type;
            m_scope = scope;
            m_target = target;
        }
    }
}
