/*
 * Wraps the static System.Windows.Automation client calls so that none of them lets an exception
 * escape: any failure is logged through DesktopLogger and the caller gets a no-op or a false
 * result. It also supplies helpers for rectangles: converting between WPF Rect and UIA.Rect, and
 * testing them for validity, emptiness, a change in position or size, and placement wholly in
 * negative screen coordinates. The timeouts set by Initialize are process-wide, so they affect
 * every later UI Automation call the process makes.
 */
using com.evritra.utilities;
using System;
using System.Windows;
using System.Windows.Automation;

namespace com.evritra.writeanywhere.Core
{
    public class AutomationWrapper
    {
        public static void Initialize()
        {
            try
            {
                // 120000 ms is two minutes, allowing slow target applications time to answer
                // connection and transaction requests before the client gives up.
                Automation.ConnectionTimeout = 120000;
                Automation.TransactionTimeout = 120000;
            }
            catch (Exception exception)
            {
                // A failure is only logged, so the default timeouts stay in force and startup
                // continues.
                DesktopLogger.WriteLine("Unhandled Exception in AutomationWrapper.Initialize: ", exception);
            }
        }

        public static void AddAutomationFocusChangedEventHandler(AutomationFocusChangedEventHandler automationFocusChangedEventHandler)
        {
            try
            {
                // Registration errors are swallowed, so the caller gets no sign that the handler
                // was not attached.
                Automation.AddAutomationFocusChangedEventHandler(automationFocusChangedEventHandler);
            }
            catch (Exception exception)
            {
                DesktopLogger.WriteLine("Unhandled Exception in AutomationWrapper.AddFocusChangedHandler: ", exception);
            }
        }

        public static void RemoveAutomationFocusChangedEventHandler(AutomationFocusChangedEventHandler automationFocusChangedEventHandler)
        {
            try
            {
                Automation.RemoveAutomationFocusChangedEventHandler(automationFocusChangedEventHandler);
            }
            catch (Exception exception)
            {
                DesktopLogger.WriteLine("Unhandled Exception in AutomationWrapper.AddAutomationFocusChangedEventHandler: ", exception);
            }
        }

        public static void RemoveAllEventHandlers()
        {
            try
            {
                // This clears every UI Automation handler the process has registered, not only
                // those added through this class.
                Automation.RemoveAllEventHandlers();
            }
            catch (Exception exception)
            {
                DesktopLogger.WriteLine("Unhandled Exception in AutomationWrapper.RemoveAllEventHandlers:", exception);
            }
        }

        public static void AddAutomationPropertyChangedEventHandler(AutomationElement automationElement,
            TreeScope scope, AutomationPropertyChangedEventHandler eventHandler,
            params AutomationProperty[] properties)
        {
            try
            {
                // The properties array is passed through unchanged, so an empty params list
                // reaches Automation as an empty array.
                Automation.AddAutomationPropertyChangedEventHandler(automationElement,
                    scope, eventHandler, properties);
            }
            catch (Exception exception)
            {
                DesktopLogger.WriteLine("Unhandled Exception in AutomationWrapper.AddAutomationPropertyChangedEventHandler: ", exception);
            }
        }

        /// <summary>
        /// False is returned both for different elements and when the comparison throws, so a false
        /// result does not prove the elements are distinct.
        /// </summary>
        public static bool Compare(AutomationElement element1, AutomationElement element2)
        {
            bool compareResult = false;
            try
            {
                compareResult = Automation.Compare(element1, element2);
            }
            catch (Exception exception)
            {
                DesktopLogger.WriteLine("AutomationWrapper.Compare threw an Exception: ", exception);
            }
            return compareResult;
        }

        public static bool Compare(AutomationElementWrapper element1, AutomationElementWrapper element2)
        {
            bool compareResult = false;
            try
            {
                // Two null wrappers count as equal and exactly one null counts as unequal. Only
                // when both wrappers are non-null does the comparison reach Automation.Compare on
                // their Element values.
                if (element1 == null && element2 == null)
                {
                    compareResult = true;
                }
                else if ((element1 == null && element2 != null) || (element1 != null && element2 == null))
                {
                    compareResult = false;
                }
                else
                compareResult = Automation.Compare(element1.Element, element2.Element);
            }
            catch (Exception exception)
            {
                DesktopLogger.WriteLine("AutomationWrapper.Compare threw an Exception: ", exception);
            }
            return compareResult;
        }

        /// <summary>
        /// A rectangle is valid only with a non-negative origin and a strictly positive size. A
        /// window at Left -1920 on a monitor to the left of the primary one fails, and so does one
        /// that is zero pixels wide.
        /// </summary>
        public static bool IsAValidRect(UIA.Rect rectToBeChecked)
        {
            return (rectToBeChecked.Left >= 0 && rectToBeChecked.Top >= 0 &&
                    rectToBeChecked.Width > 0 && rectToBeChecked.Height > 0);
        }

        /// <summary>
        /// Position counts as well as size: a difference in Top, Left, Width or Height gives true.
        /// The else-if chain stops at the first difference, which gives the same result as OR-ing
        /// the four tests.
        /// </summary>
        public static bool TheseRectanglesAreSizedDifferently(UIA.Rect rect1, UIA.Rect rect2)
        {
            var isSizedDifferently = false;
            if (rect1.Top != rect2.Top)
            {
                isSizedDifferently = true;
            }
            else if (rect1.Left != rect2.Left)
            {
                isSizedDifferently = true;
            }
            else if (rect1.Width != rect2.Width)
            {
                isSizedDifferently = true;
            }
            else if (rect1.Height != rect2.Height)
            {
                isSizedDifferently = true;
            }
            return isSizedDifferently;
        }

        public static bool TheseRectsIndicateADifferentScreen(UIA.Rect elementRect, UIA.Rect rootElementRect)
        {
            var isDifferentScreen = false;

            // True when either rectangle's right or bottom edge is at or below zero, meaning it
            // lies entirely left of or above the origin. For example, Left -1920 with Width 1920
            // gives a right edge of 0, so the result is true.
            if (rootElementRect.Left + rootElementRect.Width <= 0 ||
                rootElementRect.Top + rootElementRect.Height <= 0 ||
                (elementRect.Left + elementRect.Width) <= 0 ||
                (elementRect.Top + elementRect.Height) <= 0)
            {
                isDifferentScreen = true;
            }

            return isDifferentScreen;
        }

        public static UIA.Rect GetUIARectFromRect(Rect rect)
        {
            // Input that fails the validity check becomes the all-zero rectangle, which
            // IsAnEmptyRectangle reports as empty.
            var result = new UIA.Rect(0, 0, 0, 0);

            if (com.evritra.utilities.Utility.RectangleUtility.IsAValidRect(rect))
            {
                result = new UIA.Rect(rect.Left, rect.Top, rect.Width, rect.Height);
            }
            return result;
        }

        public static Rect GetRectFromUIARect(UIA.Rect rect)
        {
            Rect result = new Rect(0, 0, 0, 0);

            // This uses this class's rule, so a rectangle with a negative origin or a zero size
            // comes back as Rect(0, 0, 0, 0).
            if (IsAValidRect(rect))
            {
                result = new Rect(rect.Left, rect.Top, rect.Width, rect.Height);
            }
            return result;
        }

        public static bool IsAnEmptyRectangle(UIA.Rect rect)
        {
            // Only all four fields being zero counts as empty here; a zero-size rectangle at (5,
            // 5) is not treated as empty.
            var isAnEmpryRect = rect.Left == 0 && rect.Top == 0 && rect.Width == 0 && rect.Height == 0;
            return isAnEmpryRect;
        }

        /// <summary>
        /// Runs the same four-field test across the two rectangle types, so a UIA.Rect can be
        /// checked against a WPF Rect without converting it first.
        /// </summary>
        public static bool TheseRectanglesAreSizedDifferently(UIA.Rect rect1, Rect rect2)
        {
            bool result = false;
            if (rect1.Top != rect2.Top)
            {
                result = true;
            }
            else if (rect1.Left != rect2.Left)
            {
                result = true;
            }
            else if (rect1.Width != rect2.Width)
            {
                result = true;
            }
            else if (rect1.Height != rect2.Height)
            {
                result = true;
            }

            return result;
        }
    }
}
