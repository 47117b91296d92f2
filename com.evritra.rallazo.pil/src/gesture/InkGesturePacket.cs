/*
 * Bundles the result of one recognised gesture (its type, the strokes it covers and two flags)
 * into an object that is set once in the constructor and then only read through getters.
 */
namespace com.evritra.rallazo.pil.gesture
{
    using System.Collections.Generic;
    using com.evritra.rallazo.pil.nodes;

    public class InkGesturePacket
    {
        private GestureType m_type;
        private List<com.evritra.rallazo.pil.nodes.StrokeNode> m_strokelist;
        private bool m_overInk;
        private bool m_duplicateInkStrokes;

        public InkGesturePacket(GestureType type, List<com.evritra.rallazo.pil.nodes.StrokeNode> strokelist, bool overInk, bool duplicateInkStrokes)
        {
            m_type = type;
            // The caller's list is kept by reference, so later changes to that list show through
            // StrokeCollection.
            m_strokelist = strokelist;
            m_overInk = overInk;
            m_duplicateInkStrokes = duplicateInkStrokes;
        }

        public GestureType GestureType
        {
            get { return m_type; }
        }

        public List<StrokeNode> StrokeCollection
        {
            get { return m_strokelist; }
        }

        public bool OverInk
        {
            get { return m_overInk; }
        }

        public bool DuplicateInkStrokes
        {
            get { return m_duplicateInkStrokes; }
        }

    }
}
