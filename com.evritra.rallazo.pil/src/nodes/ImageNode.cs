/*
 * Places a bitmap in the node tree as a node that carries no ink. Its stroke queries return fresh
 * empty lists, stroke removal reports false and its text is empty, so code that walks strokes or
 * text passes over it. Offsetting, selection and registration defer to Node unchanged.
 */
using System.Collections.Generic;
using com.evritra.rallazo.pil.model;
using Windows.Foundation;
using Windows.UI.Xaml.Media.Imaging;

namespace com.evritra.rallazo.pil.nodes
{
    public class ImageNode : Node
    {
        private static readonly string TAG = typeof(ImageNode).Name;


        private WriteableBitmap m_image;

        public ImageNode() : base()
        {
        }

        public ImageNode(WriteableBitmap B, Point topLeft)
        {
            m_image = B;
            // CalculateBoundingRegion is empty in this class, so the bounding region keeps
            // whatever Node set up.
            CalculateBoundingRegion();

        }

        public WriteableBitmap getImage()
        {
            return m_image;
        }

        public override List<Stroke> GetStrokes()
        {
            return new List<Stroke>();
        }

        public override List<StrokeNode> GetStrokeNodeList()
        {
            return new List<StrokeNode>();
        }

        internal override bool RemoveStroke(Stroke s)
        {
            return false;
        }
        public override string GetText()
        {
            return "";
        }

        internal override void CalculateBoundingRegion()
        {
        }

        internal override void Offset(double dx, double dy)
        {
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

        /// <summary>
        /// Empty only when Node reports no children and no bitmap is held.
        /// </summary>
        public override bool HasNoChildren()
        {
            return base.HasNoChildren() && m_image == null;
        }
        /// <summary>
        /// ToString tags the node with IM while printContents below uses IN; both append the ID.
        /// </summary>
        public override string ToString()
        {
            return "IM" + m_ID;
        }

        protected override void registerElements()
        {
            base.registerElements();
        }
        protected override string printContents(int level)
        {
            return indent(level) + "IN" + m_ID;
        }
    }
}
