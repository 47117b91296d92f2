/*
 * Changes the line width of every stroke in the selected nodes as an undoable command. The
 * selection is read from the page on the first Execute only and reused on redo. Each Execute saves
 * every stroke's current pen alongside the stroke and assigns a Settings pen that keeps the old
 * color and customized property but uses the new width. Undo walks the saved pairs by index to
 * restore the old pens. The optional observer receives the node list after either operation so the
 * view can redraw.
 */
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.controller_engine;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace com.evritra.rallazo.pil.command_controller
{
    class ChangeSelectionWidthCommand : IUndoableCommand
    {
        private double m_width;
        private List<Node> m_nodes;
        private List<Stroke> m_strokes;
        private List<Pen> m_pens;
        private bool m_initialized;
        private MsgToViewThread m_pageUpdateObserver;

        public ChangeSelectionWidthCommand(double width)
        {
            m_width = width;
            m_strokes = new List<Stroke>();
            m_pens = new List<Pen>();
        }

        public MsgToViewThread pageUpdateObserver
        {
            set { m_pageUpdateObserver = value; }
        }

        public override async Task Execute(PageAccess page)
        {
            // Later executions skip this, so a redo acts on the originally selected nodes rather
            // than the current selection.
            if (!m_initialized)
            {
                m_nodes = page.GetSelectedNodes();
                m_initialized = true;
            }

            // Resetting both lists on every Execute keeps stroke and pen at matching indices and
            // avoids duplicate entries after redo.
            m_strokes.Clear();
            m_pens.Clear();
            foreach (Node node in m_nodes)
            {
                foreach (Stroke stroke in node.GetStrokes())
                {
                    Pen originPen = stroke.pen;
                    m_pens.Add(originPen);
                    Pen newPen = Settings.GetInstance().GetPen(
                        originPen.IntColor, m_width, stroke.pen.CustomizedProperty);
                    stroke.pen = newPen;
                    m_strokes.Add(stroke);
                }
            }
            if (m_pageUpdateObserver != null)
            {
                m_pageUpdateObserver.NodeUpdated(m_nodes);
            }
        }

        public override async Task Undo(PageAccess page)
        {
            // Index i pairs each stroke with the pen it had before the most recent Execute.
            for (int i = 0; i < m_strokes.Count; i++)
            {
                m_strokes[i].pen = m_pens[i];
            }
            if (m_pageUpdateObserver != null)
            {
                m_pageUpdateObserver.NodeUpdated(m_nodes);
            }
        }
    }
}
