/*
 * Draws half-transparent outline rectangles around a node's bounding region, with a color and an
 * inset or outset for each node kind, so nested structures stay apart on screen. Add builds the
 * visuals into the element's list and then lets the base class put them on the canvas.
 */
using System.Globalization;
using System.Windows.Media;
using com.evritra.rallazo.pil.nodes;
using Colors = System.Windows.Media.Colors;
using FormattedText = System.Windows.Media.FormattedText;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace com.evritra.writeanywhere.view.graphic
{
    class DebugElement : GraphicElement
    {
        /// <summary>
        /// Unit for the insets and outsets below; a box grown by n units on each side gets 2n added
        /// to its width and height.
        /// </summary>
        private static readonly int margin = 1;

        public DebugElement(Node node) : base(node)
        {

        }

        public override void Add(WAInkCanvas canvas, Node node)
        {
            // Pass Through the Draw Methods                     
            if (node is InkWord)
            {
                // InkWord boxes shrink by two units per side: a 100 by 20 region at (10, 10)
                // becomes a 96 by 16 box at (12, 12).
                drawRectangle(((RectF)node.GetBoundingRegion()).getX() + (2 * margin), ((RectF)node.GetBoundingRegion()).getY() + (2 * margin), ((RectF)node.GetBoundingRegion()).getWidth() - (4 * margin), ((RectF)node.GetBoundingRegion()).getHeight() - (4 * margin), Colors.Red, canvas);
            }
            if (node is TextLine)
            {
                drawRectangle(((RectF)node.GetBoundingRegion()).getX(), ((RectF)node.GetBoundingRegion()).getY(), ((RectF)node.GetBoundingRegion()).getWidth(), ((RectF)node.GetBoundingRegion()).getHeight(), Colors.Gold, canvas);
            }
            if (node is BulletedList)
            {
                // Outsets grow from InkWord (inset 2) and TextLine (0) through Paragraph (2) and
                // BulletItem (4) to BulletedList (6), so an enclosing box sits outside the boxes
                // it contains.
                drawRectangle(((RectF)node.GetBoundingRegion()).getX() - (6 * margin), ((RectF)node.GetBoundingRegion()).getY() - (6 * margin), ((RectF)node.GetBoundingRegion()).getWidth() + (12 * margin), ((RectF)node.GetBoundingRegion()).getHeight() + (12 * margin), Colors.Black, canvas);
            }
            if (node is BulletItem)
            {
                drawRectangle(((RectF)node.GetBoundingRegion()).getX() - (4 * margin), ((RectF)node.GetBoundingRegion()).getY() - (4 * margin), ((RectF)node.GetBoundingRegion()).getWidth() + (8 * margin), ((RectF)node.GetBoundingRegion()).getHeight() + (8 * margin), Colors.DarkGreen, canvas);
            }
            else if(node is Paragraph)
            {
                // This branch is the else of the BulletItem check, so the Paragraph box is drawn
                // only for nodes that are not a BulletItem.
                drawRectangle(((RectF)node.GetBoundingRegion()).getX()-(2*margin), ((RectF)node.GetBoundingRegion()).getY() - (2 * margin), ((RectF)node.GetBoundingRegion()).getWidth() + (4 * margin), ((RectF)node.GetBoundingRegion()).getHeight() + (4 * margin), Colors.Blue, canvas);
            }
            // Puts the rectangles just built onto the canvas.
            base.Add(canvas, node);
        }


        private void drawRectangle(double x, double y, double width, double height, System.Windows.Media.Color color, WAInkCanvas canvas, string text = null)
        {
            // Only the origin is shifted into canvas coordinates; width and height need no shift.
            double xr = ConvertXToRelative(x, canvas);
            double yr = ConvertYToRelative(y, canvas);
            // Negative sizes are clamped to zero because a WPF Rect rejects them; the InkWord
            // inset would otherwise produce one for a region narrower than four units.
            if (width < 0)
                width = 0;
            if (height < 0)
                height = 0;
            DrawingVisual visual = new DrawingVisual();
            System.Windows.Media.Brush brush = new SolidColorBrush(color);
            brush.Opacity = 0.5;
            System.Windows.Media.Pen pen = new System.Windows.Media.Pen(brush, 0.6);
            System.Windows.Rect rect = new System.Windows.Rect(xr, yr, width, height);
            using (System.Windows.Media.DrawingContext context = visual.RenderOpen())
            {
                context.DrawRectangle(null, pen, rect);
            }
            m_DrawingElementList.Add(visual);
            // A label is drawn near the box's lower-left corner, about 12 units above the bottom
            // edge.
            if (text != null)
            {
                DrawingVisual visualText = new DrawingVisual();
                FormattedText text1 = new FormattedText(text, CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new System.Windows.Media.Typeface("Verdana"), 10, brush);

                System.Windows.Point point = new System.Windows.Point(xr + 1d, yr + height - 12d);

                using (System.Windows.Media.DrawingContext dc = visualText.RenderOpen())
                {
                    dc.DrawText(text1, point);
                }
                m_DrawingElementList.Add(visualText);
            }

        }

    }
}
