using System;
using System.Windows;
using System.Windows.Controls;

using com.evritra.writeanywhere.view;
using Point = com.evritra.utilities.LinearInterpolation.Point;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Grows the active element outward in steps when ink or a bubble nears its edges, without
    /// crossing the application window rectangle.
    /// </summary>
    public class CanvasStretcher
    {
        /// <summary>
        /// Thresholds are in percent of the application window size, since edge distances are
        /// scaled by 100 below.
        /// </summary>
        const double StretchThresholdForBubble = 5;
        const double StretchThresholdForInk = 1.5;        
        const double DefaultStretchIncrementForBubble = 50;
        const double StretchIncrementForInk = 100;

        private bool isStretchingForink = true;
        /// <summary>
        /// Returns to 100 on every check and grows when ink lands far beyond the right edge.
        /// </summary>
        private double _stretchIncrementForInk = StretchIncrementForInk;
        private FrameworkElement _activeElement;

        private bool stretchLeft = false;
        private bool stretchTop = false;
        private bool stretchRight = false;
        private bool stretchBottom = false;
        private Rect _applicationWindowRectangle;
        private WriteableIndicator _currentWriteableIndicator;

        /// <summary>
        /// Gets or sets the active element.
        /// </summary>
        /// <value>
        /// The active element.
        /// </value>
        public FrameworkElement ActiveElement
        {
            get { return _activeElement; }
            set { _activeElement = value; }
        }

        public double ActualStretchIncrementForInk
        {
            get { return _stretchIncrementForInk; }
            set { _stretchIncrementForInk = value; }
        }
        

        /// <summary>
        /// Gets or sets the application window rectangle.
        /// </summary>
        /// <value>
        /// The application window rectangle.
        /// </value>
        public Rect ApplicationWindowRectangle
        {
            get { return _applicationWindowRectangle; }
            set { _applicationWindowRectangle = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CanvasStretcher" /> class.
        /// </summary>
        /// <param name="activeElement">The active element.</param>
        /// <param name="applicationWindowRectangle">The application window rectangle.</param>
        /// <param name="currentWriteableIndicator">The current writeable indicator.</param>
        public CanvasStretcher(Canvas activeElement, Rect applicationWindowRectangle, WriteableIndicator currentWriteableIndicator)
        {
            _activeElement = activeElement;
            _applicationWindowRectangle = applicationWindowRectangle;
            _currentWriteableIndicator = currentWriteableIndicator;
        }

        /// <summary>
        /// Adjust the canvas.
        /// </summary>
        /// <returns></returns>
        public bool AdjustCanvas()
        {
            bool returnvalue = false;
            // Relies on the edge flags set by the last CheckWithinBoundary call; without a prior
            // check no stretch happens.
            if (IsPointNearToBoundary())
            {
                returnvalue = StretchActiveCanvas();
            }
            return returnvalue;
        }

        /// <summary>
        /// Determines whether this element is within the canvas.
        /// </summary>
        /// <param name="topLeftPoint">The top left point.</param>
        /// <returns></returns>
        public bool IsUIElementWithinCanvas(Point topLeftPoint)
        {
            // Bubble checks skip the far-outside rejection, so a bubble anywhere outside still
            // sets edge flags.
            isStretchingForink = false;
            return CheckWithinBoundary(topLeftPoint, StretchThresholdForBubble); ;
        }

        /// <summary>
        /// Determines whether the specified point is in writing range.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>
        ///   <c>true</c> if [is point in writing range] [the specified point]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsPointInWritingRange(Point point)
        {
            bool returnvalue = false;
            isStretchingForink = true;
            returnvalue = CheckWithinBoundary(point, StretchThresholdForInk);
            (ActiveElement as EditBubble).IsDirty = returnvalue;
            return returnvalue;
        }

        /// <summary>
        /// Checks whether the input point is within the boundary or not.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="stretchThreshold">The stretch threshold.</param>
        /// <returns>
        /// true or false depending on whether the point is within the boundary or not.
        /// </returns>
        private bool CheckWithinBoundary(Point point, double stretchThreshold)
        {
            bool returnvalue = false;
            // Flags are reset on every check, so they describe only the most recent point.
            stretchLeft = false;
            stretchTop = false;
            stretchRight = false;
            stretchBottom = false;
            ActualStretchIncrementForInk = StretchIncrementForInk;

            double activeElementMarginBottomRightXAxis = ActiveElement.Margin.Left + ActiveElement.Width;
            double activeElementMarginBottomRightYAxis = ActiveElement.Margin.Top + ActiveElement.Height;
            double activeElementMarginTopLeftXAxis = ActiveElement.Margin.Left;
            double activeElementMarginTopLeftYAxis = ActiveElement.Margin.Top;
            // Distance to each edge as a percentage of the window size, e.g. 40 px from the right
            // edge of a 1000 px wide window gives 4.
            double right = ((activeElementMarginBottomRightXAxis - point.X) / (ApplicationWindowRectangle.Width)) * StretchIncrementForInk;
            double bottom = ((activeElementMarginBottomRightYAxis - point.Y) / (ApplicationWindowRectangle.Height)) * StretchIncrementForInk;
            double left = ((point.X - activeElementMarginTopLeftXAxis) / (ApplicationWindowRectangle.Width)) * StretchIncrementForInk;
            double top = ((point.Y - activeElementMarginTopLeftYAxis) / (ApplicationWindowRectangle.Height)) * StretchIncrementForInk;

            if (isStretchingForink)
            {
                // Ink more than the threshold outside any edge, e.g. beyond 15 px on a 1000 px
                // window, is rejected without setting flags.
                if (right < -stretchThreshold || bottom < -stretchThreshold || left < -stretchThreshold || top < -stretchThreshold)
                {
                    returnvalue = false;
                    return returnvalue;
                }
            }
            if (right <= stretchThreshold)
            {
                stretchRight = true;
                // When ink is beyond the right edge by more than 90 px, the step grows to that
                // overshoot so one stretch reaches the point.
                if (point.X - activeElementMarginBottomRightXAxis + 10 > StretchIncrementForInk)
                {
                    ActualStretchIncrementForInk = point.X - activeElementMarginBottomRightXAxis;
                }
            }
            if (bottom <= stretchThreshold)
            {
                stretchBottom = true;
            }
            if (left <= stretchThreshold)
            {
                stretchLeft = true;
            }
            if (top <= stretchThreshold)
            {
                stretchTop = true;
            }
            returnvalue = true;
            return returnvalue;
        }

        /// <summary>
        /// Determines if the given point is near to the boundary.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is point near to boundary] [the specified point]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsPointNearToBoundary()
        {
            return stretchLeft || stretchTop || stretchRight || stretchBottom;
        }

        /// <summary>
        /// Stretches the Active Canvas according to the 'stretchBottom', 'stretchTop', 'stretchLeft', 
        /// 'stretchRight' variables.
        /// </summary>
        /// <returns>
        /// True or False depending on whether the stretching happened or not.
        /// </returns>
        private bool StretchActiveCanvas()
        {
            double xAxisLeft = ActiveElement.Margin.Left;
            double yAxisTop = ActiveElement.Margin.Top;
            double yAxisBottom = yAxisTop + ActiveElement.Height;
            double xAxisRight = xAxisLeft + ActiveElement.Width;
            bool returnValue = false;
            try
            {
                // Room is checked against the edges before any stretch, so a stretch does not
                // change the later checks in this call.
                bool leftIncrementPossible = IsThereRoomLeft(xAxisLeft, Direction.Left);
                bool topIncrementPossible = IsThereRoomLeft(yAxisTop, Direction.Top);
                bool rightIncrementPossible = IsThereRoomLeft(xAxisRight, Direction.Right);
                bool bottomIncrementPossible = IsThereRoomLeft(yAxisBottom, Direction.Bottom);

                if (stretchLeft)
                {
                    if (leftIncrementPossible)
                    {
                        StretchActiveCanvas(Direction.Left);
                        returnValue = true;
                    }
                }
                if (stretchTop)
                {
                    if (topIncrementPossible)
                    {
                        StretchActiveCanvas(Direction.Top);
                        returnValue = true;
                    }
                }
                if (stretchRight)
                {
                    if (rightIncrementPossible)
                    {
                        StretchActiveCanvas(Direction.Right);
                        returnValue = true;
                    }
                }
                if (stretchBottom)
                {
                    if (bottomIncrementPossible)
                    {
                        StretchActiveCanvas(Direction.Bottom);
                        returnValue = true;
                    }
                }
                if (returnValue) //if any stretching was done
                {
                    // Width and Height are used, since ActualWidth and ActualHeight may still hold
                    // the pre-stretch size until the next layout pass.
                    Rect ElementRectangle = new Rect(_activeElement.Margin.Left, _activeElement.Margin.Top, _activeElement.Width, _activeElement.Height);
                    WriteableIndicator.AdjustWriteableIndicator(ElementRectangle, _currentWriteableIndicator);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as no stretch, even if some edges were
                // already grown.
                com.evritra.utilities.DesktopLogger.WriteLine("Attempting to stretch: ", ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Determines whether there is room left for expanding the canvas
        /// </summary>
        /// <param name="desiredRoom">The desired room.</param>
        /// <param name="direction">The direction.</param>
        /// <returns></returns>
        private bool IsThereRoomLeft(double desiredRoom, Direction direction)
        {
            bool retVal = false;

            switch (direction)
            {
                case Direction.Left:
                    double left = ApplicationWindowRectangle.Left;
                    // Strict comparisons: an edge lying exactly on the window boundary cannot grow
                    // further, but one a few pixels inside can overshoot it by a full step.
                    retVal = desiredRoom > left;
                    break;
                case Direction.Top:
                    double top = ApplicationWindowRectangle.Top;
                    retVal = desiredRoom > top;
                    break;
                case Direction.Right:
                    double right = ApplicationWindowRectangle.Left + ApplicationWindowRectangle.Width;
                    retVal = desiredRoom < right;
                    break;
                case Direction.Bottom:
                    double bottom = ApplicationWindowRectangle.Top + ApplicationWindowRectangle.Height;
                    retVal = desiredRoom < bottom;
                    break;
                default:
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Stretches the active canvas.
        /// </summary>
        /// <param name="direction">The direction.</param>
        private void StretchActiveCanvas(Direction direction)
        {
            // Both branches use the current increment, so bubbles and ink stretch by the same
            // amount.
            double p = StretchIncrementForInk;
            if (!isStretchingForink)
            {
                p = ActualStretchIncrementForInk;
            }
            else
            {
                p = ActualStretchIncrementForInk;
            }
            switch (direction)
            {
                case Direction.Left:
                    // Growing left or up moves the margin back and adds the same amount to the
                    // size, so the opposite edge stays in place.
                    ActiveElement.Margin = new Thickness(ActiveElement.Margin.Left - p, ActiveElement.Margin.Top, ActiveElement.Margin.Right, ActiveElement.Margin.Bottom);
                    ActiveElement.Width = ActiveElement.Width + p;
                    break;
                case Direction.Top:
                    ActiveElement.Margin = new Thickness(ActiveElement.Margin.Left, ActiveElement.Margin.Top - p, ActiveElement.Margin.Right, ActiveElement.Margin.Bottom);
                    ActiveElement.Height = ActiveElement.Height + p;
                    break;
                case Direction.Right:
                    ActiveElement.Width = ActiveElement.Width + p;
                    break;
                case Direction.Bottom:
                    ActiveElement.Height = ActiveElement.Height + p;
                    break;
                default:
                    break;
            }
        }
    }
}
