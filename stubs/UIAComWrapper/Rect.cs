// Stand-in (UIAComWrapper): the UI Automation rectangle type of namespace UIA, distinct from
// System.Windows.Rect; left, top, width and height in screen pixels.
namespace UIA
{
    public struct Rect
    {
        public Rect(double left, double top, double width, double height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public double Left { get; }
        public double Top { get; }
        public double Width { get; }
        public double Height { get; }
        public double X { get { return Left; } }
        public double Y { get { return Top; } }
        public System.Windows.Point BottomRight { get { return new System.Windows.Point(Left + Width, Top + Height); } }

        /// <summary>
        /// From the framework's UI Automation rectangles; its empty rectangle (infinite origin,
        /// negative infinite size) becomes (0, 0, 0, 0).
        /// </summary>
        public static implicit operator Rect(System.Windows.Rect rect)
        {
            return rect.IsEmpty ? new Rect(0, 0, 0, 0) : new Rect(rect.Left, rect.Top, rect.Width, rect.Height);
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Width, Height);
        }
    }
}
