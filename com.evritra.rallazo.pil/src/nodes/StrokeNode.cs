/*
 * Wraps a single ink stroke as a leaf node of the tree, taking its ID, timestamp and bounding
 * region from the stroke. Deleting detaches the node from its parent and flags it. HasNoChildren
 * reports that flag, so containers can treat a deleted stroke node as empty. Moving the node moves
 * the stroke's own points as well as the node state.
 */
using com.evritra.rallazo.pil.model;
using System;
using System.Collections.Generic;
using System.Text;

namespace com.evritra.rallazo.pil.nodes
{
    public class StrokeNode : Node
    {
        private static readonly string TAG = typeof(StrokeNode).Name;

        private const bool DEFAULT_STROKE_STATUS = true;

        private Stroke m_stroke;

        private bool m_deleted;

        /// <summary>
        /// s must not be null because its ID is read; with fullstroke false the bounding region is
        /// not computed until updateGeometry runs.
        /// </summary>
        public StrokeNode(Stroke s, bool fullstroke = true)
        {
            m_stroke = s;
            CalculateTimeStamp();
            if (fullstroke)
            {
                this.updateGeometry();
            }
            m_ID = s.ID;
        }

        public Stroke GetStroke()
        {
            return m_stroke;
        }

        /// <summary>
        /// Detaches first so the parent no longer lists it; restore only clears the flag and does
        /// not reattach the node.
        /// </summary>
        public void delete()
        {
            if (m_parent != null)
            {
                m_parent.RemoveChild(this);
                m_parent = null;
            }
            m_deleted = true;
        }

        public void restore()
        {
            m_deleted = false;
        }

        internal override void CalculateBoundingRegion()
        {
            m_boundingRegion.set(m_stroke.getBoundingRegion());
        }

        internal override void CalculateTimeStamp()
        {
            if (m_stroke != null)
            {
                m_timeStamp = m_stroke.getTimeStamp();
            }
            else
            {
                // Without a stroke, the timestamp is the milliseconds elapsed since the epoch
                // built in this line, read from the local clock: ticks are 100 ns, so dividing by
                // 10000 gives milliseconds.
                m_timeStamp = Decimal.ToInt64(Decimal.Divide(System.DateTime.Now.Ticks - new System.DateTime(1970, 1, 1, 8, 0, 0).Ticks, 10000));
            }
        }

        internal override void Offset(double dx, double dy)
        {
            // Shifts the stroke's points so the ink itself moves, then lets Node shift its own
            // state.
            m_stroke.offset(dx, dy);
            base.Offset(dx, dy);
        }

        internal override void Select()
        {
            base.Select();
        }

        internal override void Deselect()
        {
            base.Deselect();
        }

        public override bool HasNoChildren()
        {
            return m_deleted;
        }

        public override List<Stroke> GetStrokes()
        {
            List<Stroke> list = new List<Stroke>();
            if (m_stroke != null)
            {
                list.Add(m_stroke);
            }
            return list;
        }

        public override List<StrokeNode> GetStrokeNodeList()
        {
            List<StrokeNode> list = new List<StrokeNode>();
            if (m_stroke != null)
            {
                list.Add(this);
            }
            return list;
        }

        internal override Boolean RemoveStroke(Stroke s)
        {
            return true;
        }

        public override string GetText()
        {
            return "";
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append("SN " + m_ID);

            return sb.ToString();
        }

        protected override string printContents(int level)
        {
            if (m_stroke == null)
            {
                return indent(level) + " null";
            }
            else
            {
                return indent(level) + "SN " + m_ID;
            }
        }
        internal override void updateGeometry()
        {
            this.CalculateBoundingRegion();
        }
    }
}
