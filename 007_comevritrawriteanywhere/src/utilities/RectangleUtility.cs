using System.Windows;

namespace com.evritra.utilities.Utility
{
    /// <summary>
    /// Rules on WPF rectangles shared by the target window and the writeable indicators.
    /// </summary>
    public static class RectangleUtility
    {
        /// <summary>A rectangle on the primary screen's coordinates: origin not negative, size not zero (an empty Rect fails).</summary>
        public static bool IsAValidRect(Rect rectToBeChecked)
        {
            return !rectToBeChecked.IsEmpty && rectToBeChecked.Left >= 0 && rectToBeChecked.Top >= 0 &&
                   rectToBeChecked.Width > 0 && rectToBeChecked.Height > 0;
        }

        /// <summary>True if position or size differ.</summary>
        public static bool TheseRectanglesAreSizedDifferently(Rect rect1, Rect rect2)
        {
            return rect1.Top != rect2.Top || rect1.Left != rect2.Left ||
                   rect1.Width != rect2.Width || rect1.Height != rect2.Height;
        }

        /// <summary>Whether the point lies in the rectangle, edges included; an empty rectangle holds no point.</summary>
        public static bool IsPointInRectangle(double x, double y, Rect rect)
        {
            return !rect.IsEmpty && x >= rect.Left && x <= rect.Right && y >= rect.Top && y <= rect.Bottom;
        }
    }
}
