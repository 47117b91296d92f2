using System.Windows;
using com.evritra.writeanywhere.app;
using com.evritra.writeanywhere.Core;

namespace com.evritra.utilities.Utility
{
    /// <summary>
    /// Rules on WPF rectangles shared by the target window and the writeable indicators; each is
    /// the rule this library already has under the same name (AutomationWrapper, EditBubble).
    /// </summary>
    public static class RectangleUtility
    {
        /// <summary>A rectangle on the primary screen's coordinates: origin not negative, size not zero (an empty Rect fails).</summary>
        public static bool IsAValidRect(Rect rectToBeChecked)
        {
            return AutomationWrapper.IsAValidRect(rectToBeChecked);
        }

        /// <summary>True if position or size differ.</summary>
        public static bool TheseRectanglesAreSizedDifferently(Rect rect1, Rect rect2)
        {
            return AutomationWrapper.TheseRectanglesAreSizedDifferently((UIA.Rect)rect1, (UIA.Rect)rect2);
        }

        /// <summary>Whether the point lies in the rectangle, edges included.</summary>
        public static bool IsPointInRectangle(double x, double y, Rect rect)
        {
            return EditBubble.IsPointInRectangle(x, y, rect);
        }
    }
}
