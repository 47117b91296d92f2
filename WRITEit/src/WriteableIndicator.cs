/*
 * Builds, places and styles the translucent rectangles that mark writable fields on a WPF Canvas,
 * starting from UI Automation element bounds. GetAllWriteableIndicators runs each element through
 * GetVisibleRectangle, which clips the element to the root element's area, takes browser and
 * search margins off its edges, and trims it against an on-screen keyboard or settings window. It
 * then wraps the result in a WriteableIndicator, whose constructor grows small rects to a minimum
 * size. The State setter turns each IndicatorState into opacity, thickness and dash values from
 * static fields that the static constructor loads from settings. Hit-test helpers pick the
 * indicator under a point or a focused element, and DrawIndicatorRectangle, Destroy and Redraw add
 * or remove each instance's shape from the shared parent canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;

using com.evritra.writeanywhere.Core;
using com.evritra.utilities;
using com.evritra.utilities.Utility;

namespace com.evritra.writeanywhere.app
{
	/// <summary>
	/// Each instance owns one Rectangle shape and the bounds it is drawn at. The shape is in the
	/// canvas only between a DrawIndicatorRectangle call and the next Destroy.
	/// </summary>
	public class WriteableIndicator
	{
		/// <summary>
		/// Its Fill and Stroke are this instance's cloned brushes, so the State setter changes
		/// opacity on this indicator alone and not on the shared static brushes.
		/// </summary>
		private Rectangle mFieldBorderGraphic;
		private Canvas mParentCanvas;

		private Rect mFieldBounds;
		private string mAutomationID;
		private Brush mFieldFillBrush;
		private Brush mFieldBorderBrush;
		/// <summary>
		/// Template brushes that ReadSettings builds once from the configured colour. Every
		/// constructor clones them and never uses them directly.
		/// </summary>
		private static Brush sFieldFillBrush;
		
		private static Brush sFieldBorderBrush;

		/// <summary>
		/// Fill opacity for each state. Hidden is fully transparent, and the three other states use
		/// a near-invisible 0.01.
		/// </summary>
		private static double sFieldFillOpacityActive = 0.01;
		private static double sFieldFillOpacityInactive = 0.01;
		private static double sFieldFillOpacityAware = 0.01;
		private static double sFieldFillOpacityHidden = 0.00;

		/// <summary>
		/// Border opacity: Active and Inactive are opaque, Aware is almost invisible and Hidden is
		/// 0.
		/// </summary>
		private static double sFieldBorderOpacityActive = 1.0;
		private static double sFieldBorderOpacityInactive = 1.0;
		private static double sFieldBorderOpacityAware = 0.01;
		private static double sFieldBorderOpacityHidden = 0.00;

		/// <summary>
		/// Active and Inactive thickness come from settings in ReadSettings, falling back to 0.4
		/// and 2.0. Aware and Hidden draw no stroke width.
		/// </summary>
		private static double sFieldBorderThicknessActive;
		private static double sFieldBorderThicknessInactive;
		private static double sFieldBorderThicknessAware = 0.00;
		private static double sFieldBorderThicknessHidden = 0.00;

		/// <summary>
		/// All four dash arrays are null, so the border is a solid line in every state.
		/// </summary>
		private static DoubleCollection sFieldBorderStrokeDashArrayActive = null;
		private static DoubleCollection sFieldBorderStrokeDashArrayInactive = null;
		private static DoubleCollection sFieldBorderStrokeDashArrayAware = null;
		private static DoubleCollection sFieldBorderStrokeDashArrayHidden = null;

		/// <summary>
		/// Uninitialized is the default value of the backing field and can never be assigned
		/// through State. TransparentVisible draws the active border with the hidden, zero-opacity
		/// fill.
		/// </summary>
		public enum IndicatorState
		{
			Uninitialized,
			Hidden,
			Aware,
			InactiveVisible,
			ActiveVisible,
			TransparentVisible,
		}

		private IndicatorState _State;
		/// <summary>
		/// Any rect narrower or shorter than these is grown about its centre by the constructor and
		/// by Redraw. Only the short dimension grows.
		/// </summary>
		private static double sMinimumRectWidth = 120;
		private static double sMinimumRectHeight = 30;
		private static double preConvertedHeight;

		/// <summary>
		/// Holds the bounds after widening. Setting it only stores the value; the shape does not
		/// move until DrawIndicatorRectangle runs.
		/// </summary>
		public Rect Rectangle
		{
			get { return mFieldBounds; }
			set { mFieldBounds = value; }
		}

		public string AutomationID
		{
			get { return mAutomationID; }
			set { mAutomationID = value; }
		}

		public IndicatorState State
		{
			get { return _State; }
			set
			{
				// Assigning the current state again returns early, so brushes are touched only on
				// a real change. The second clause lets the very first assignment through while
				// the field is still Uninitialized.
				if (_State == value && _State != IndicatorState.Uninitialized)
				{
					return;
				}

				// A request for Uninitialized is ignored and the previous state stays in place.
				if (value == IndicatorState.Uninitialized)
				{
					return;
				}

				// The state is recorded even when no shape exists, so a later redraw does not need
				// it to be set again.
				_State = value;

				if (mFieldBorderGraphic == null)
				{
					return;
				}

				switch (_State)
				{
					// Uses the active stroke settings but the hidden fill opacity of 0, which
					// gives an outline with an empty interior.
					case IndicatorState.TransparentVisible:
						mFieldBorderGraphic.Fill.Opacity = sFieldFillOpacityHidden;
						mFieldBorderGraphic.Stroke.Opacity = sFieldBorderOpacityActive;
						mFieldBorderGraphic.StrokeThickness = sFieldBorderThicknessActive;
						mFieldBorderGraphic.StrokeDashArray = sFieldBorderStrokeDashArrayActive;
						break;
					case IndicatorState.ActiveVisible:
						mFieldBorderGraphic.Fill.Opacity = sFieldFillOpacityActive;
						mFieldBorderGraphic.Stroke.Opacity = sFieldBorderOpacityActive;
						mFieldBorderGraphic.StrokeThickness = sFieldBorderThicknessActive;
						mFieldBorderGraphic.StrokeDashArray = sFieldBorderStrokeDashArrayActive;
						break;
					case IndicatorState.InactiveVisible:
						mFieldBorderGraphic.Fill.Opacity = sFieldFillOpacityInactive;
						mFieldBorderGraphic.Stroke.Opacity = sFieldBorderOpacityInactive;
						mFieldBorderGraphic.StrokeThickness = sFieldBorderThicknessInactive;
						mFieldBorderGraphic.StrokeDashArray = sFieldBorderStrokeDashArrayInactive;
						break;
					case IndicatorState.Aware:
						mFieldBorderGraphic.Fill.Opacity = sFieldFillOpacityAware;
						mFieldBorderGraphic.Stroke.Opacity = sFieldBorderOpacityAware;
						mFieldBorderGraphic.StrokeThickness = sFieldBorderThicknessAware;
						mFieldBorderGraphic.StrokeDashArray = sFieldBorderStrokeDashArrayAware;
						break;
					// Hidden and any unlisted value zero out fill opacity, stroke opacity and
					// thickness.
					case IndicatorState.Hidden:
					default:
						mFieldBorderGraphic.Fill.Opacity = sFieldFillOpacityHidden;
						mFieldBorderGraphic.Stroke.Opacity = sFieldBorderOpacityHidden;
						mFieldBorderGraphic.StrokeThickness = sFieldBorderThicknessHidden;
						mFieldBorderGraphic.StrokeDashArray = sFieldBorderStrokeDashArrayHidden;
						break;
				}
			}
		}

		/// <summary>
		/// Runs once, before the first instance is built, so the template brushes and thicknesses
		/// exist before any constructor clones them.
		/// </summary>
		static WriteableIndicator()
		{
			ReadSettings();

		}
		/// <summary>
		/// Builds the shape and computes its bounds but does not add it to the canvas;
		/// DrawIndicatorRectangle does that. The indicator starts Hidden.
		/// </summary>
		public WriteableIndicator(Canvas grid, Rect rectangle, String automationID)
		{
			mParentCanvas = grid;
			mAutomationID = automationID;

			mFieldBorderGraphic = new Rectangle();
			// Clone gives this indicator brushes of its own, so changing their Opacity leaves
			// other indicators as they are.
			mFieldFillBrush = sFieldFillBrush.Clone();
			mFieldBorderBrush = sFieldBorderBrush.Clone();

			mFieldBorderGraphic.Fill = mFieldFillBrush;
			mFieldBorderGraphic.Stroke = mFieldBorderBrush;

			//Widen Small writeable fields
			if (rectangle.Width < sMinimumRectWidth ||
				 rectangle.Height < sMinimumRectHeight)
			{

				// Worked example: a 40x10 rect at (100,200) gives a height difference of 20 (half
				// 10) and a width difference of 80 (half 40), so the new rect is (60,190,120,30).
				// Math.Max keeps a dimension that is already large enough at a difference of 0.
				double heightDifference = Math.Max(sMinimumRectHeight - rectangle.Height, 0);
				double halfHeightDifference = heightDifference / 2;
				double widthDifference = Math.Max(sMinimumRectWidth - rectangle.Width, 0);
				double halfWidthDifference = widthDifference / 2;

				this.mFieldBounds = new Rect(
					rectangle.TopLeft.X - halfWidthDifference,
					rectangle.TopLeft.Y - halfHeightDifference,
					rectangle.Width + widthDifference,
					rectangle.Height + heightDifference);
			}
			else
			{
				this.mFieldBounds = rectangle;
			}

			// Because _State is still Uninitialized here, this assignment always runs the switch
			// and applies the zero-opacity Hidden styling to the new shape.
			State = IndicatorState.Hidden;
		}

		/// <summary>
		/// Removes the shape, recomputes the bounds with the same widening as the constructor, and
		/// adds the shape back. Destroy leaves the indicator Hidden, so a caller must set State
		/// again for it to show.
		/// </summary>
		public void Redraw(Rect newDrawingRectangle)
		{
			Destroy();

			//Widen Small writeable fields
			if (newDrawingRectangle.Width < sMinimumRectWidth ||
				 newDrawingRectangle.Height < sMinimumRectHeight)
			{
				double heightDifference = Math.Max(sMinimumRectHeight - newDrawingRectangle.Height, 0);
				double halfHeightDifference = heightDifference / 2;
				double widthDifference = Math.Max(sMinimumRectWidth - newDrawingRectangle.Width, 0);
				double halfWidthDifference = widthDifference / 2;

				this.mFieldBounds = new Rect(
					newDrawingRectangle.TopLeft.X - halfWidthDifference,
					newDrawingRectangle.TopLeft.Y - halfHeightDifference,
					newDrawingRectangle.Width + widthDifference,
					newDrawingRectangle.Height + heightDifference);
			}
			else
			{
				this.mFieldBounds = newDrawingRectangle;
			}

			DrawIndicatorRectangle();
		}

		/// <summary>
		/// Places the shape through its Margin offset from the canvas origin and sizes it to
		/// mFieldBounds. Repeated calls only move and resize it.
		/// </summary>
		public void DrawIndicatorRectangle()
		{

			mFieldBorderGraphic.Height = mFieldBounds.Height;
			mFieldBorderGraphic.Width = mFieldBounds.Width;
			mFieldBorderGraphic.Margin = new Thickness(mFieldBounds.Left, mFieldBounds.Top, 0, 0);

			mFieldBorderGraphic.SnapsToDevicePixels = true;
			// The Contains check means the shape is added at most once, with z-index 1.
			// UpdateLayout then forces a layout pass straight away rather than on the next
			// dispatcher cycle.
			if (!mParentCanvas.Children.Contains(mFieldBorderGraphic))
			{
				Panel.SetZIndex(mFieldBorderGraphic, 1);
				mParentCanvas.Children.Add(mFieldBorderGraphic);
				mParentCanvas.UpdateLayout();
			}
		}

		/// <summary>
		/// Hides the shape and removes it from the canvas but keeps the object, so a later
		/// DrawIndicatorRectangle can add it back.
		/// </summary>
		public void Destroy()
		{
			State = IndicatorState.Hidden;
			if (mParentCanvas.Children.Contains(mFieldBorderGraphic))
			{
				mParentCanvas.Children.Remove(mFieldBorderGraphic);
				mParentCanvas.UpdateLayout();
			}
		}

		/// <summary>
		/// Returns one undrawn indicator per element that passes the screen check, keeping the
		/// input order. An exception anywhere stops the loop, is logged, and the list built so far
		/// is returned. A null collection gives an empty list.
		/// </summary>
		public static List<WriteableIndicator> GetAllWriteableIndicators (
			Canvas canvas, 
			List<AutomationElementWrapper> automationElementCollection, 
			UIA.Rect rootElementRect, 
			bool isOskVisible, 
			System.Windows.Rect oskRect, 
			System.Windows.Rect settingsWindowRect, 
			bool isABrowser, 
			bool isMetro, bool isChrome, 
			AutomationElementWrapper facebookFirefoxSiblingEdit)
		{
			System.Collections.Generic.List<WriteableIndicator> ret = new System.Collections.Generic.List<WriteableIndicator>();
			// The Chrome-specific path in GetVisibleRectangle applies only when the window is also
			// flagged as a browser.
			bool isAChromeBrowser = (isABrowser ? isChrome : false);

			try
			{
				if (automationElementCollection != null)
				{
					foreach (AutomationElementWrapper aew in automationElementCollection)
					{

						#region //Handle Setting the writeable rectangle
						UIA.Rect elementRect = aew.BoundingRectangle;
						bool searchElement = IsASearchElement(aew);
						bool isElementOnDifferentDisplayThanRootElementDisplay = TheseRectsIndicateADifferentScreen(elementRect, rootElementRect);

						if (isElementOnDifferentDisplayThanRootElementDisplay)
						{
							continue;
						}
						// An all-zero result is still wrapped. The constructor then grows it to
						// 120x30 centred on the origin, at (-60,-15), and the hit-test methods
						// skip it because its left edge is negative.
						System.Windows.Rect writeableRect = GetVisibleRectangle(
							elementRect,
							rootElementRect,
							isOskVisible,
							oskRect,
							settingsWindowRect,
							isABrowser,
							searchElement,
							isMetro,
							isAChromeBrowser ,
							facebookFirefoxSiblingEdit);
						string currentFieldID = aew.AutomationId;
						WriteableIndicator wrappedWriteRectangle = new WriteableIndicator(canvas, writeableRect, currentFieldID);
						ret.Add(wrappedWriteRectangle);
						#endregion
					}//end foreach (AutomationElementWrapper aew in automationElementCollection)
				}//endif (automationElementCollection != null)
			}
			catch (Exception exc)
			{
				DesktopLogger.WriteLine(
					"How to handle this? - Trying to color Green Indicator, but AE won't take: ", exc
				);
			}

			return ret;
		}
		
		/// <summary>
		/// Returns true when either rect's right edge or bottom edge is at or left of/above zero.
		/// For example, an element at Left -1920 with Width 1900 ends at -20 and is skipped. The
		/// two rects are never compared with each other.
		/// </summary>
		private static bool TheseRectsIndicateADifferentScreen(
			UIA.Rect elementRect, 
			UIA.Rect rootElementRect)
		{

			bool ret = false;
			if (rootElementRect.Left + rootElementRect.Width <= 0 ||
				rootElementRect.Top + rootElementRect.Height <= 0 ||
				elementRect.Left + elementRect.Width <= 0 ||
				elementRect.Top + elementRect.Height <= 0)
			{
				ret = true;
			}


			return ret;
		}


		/// <summary>
		/// Decides how the new indicator relates to the first settled indicator it overlaps. It
		/// returns -1 when no overlap is found, the settled index i when that one should go, and
		/// -99 when the passed-in indicator should be dropped. Indexes already in removalIndexes
		/// are skipped, and this method does not modify that list.
		/// </summary>
		public static int IndexOfIndicatorToBeReplaced(WriteableIndicator indicatorPassedIn, List<WriteableIndicator> writeableCanvasIndicators, ref List<int> removalIndexes)
		{
			int uselessIndex = -1;

			Rect pirect = indicatorPassedIn.Rectangle;
			double passedInLeft = pirect.Left;
			double passedInTop = pirect.Top;
			double passedInWidth = pirect.Width;
			double passedInHeight = pirect.Height;
			double passedInRight = passedInWidth + passedInLeft;
			double passedInBottom = passedInHeight + passedInTop;
			var passedInArea = passedInWidth * passedInHeight;

			for (int i = 0; i < writeableCanvasIndicators.Count; ++i)
			{
				if (removalIndexes.Contains(i))
				{
					continue;
				}

				WriteableIndicator settledIndicator = writeableCanvasIndicators[i];

				var settledRect = settledIndicator.Rectangle;
				double settledLeft		 = settledRect.Left;
				double settledTop		 = settledRect.Top;
				double settledWidth		 = settledRect.Width;
				double settledHeight	 = settledRect.Height;
				double settledRight		 = settledWidth + settledLeft;
				double settledBottom	 = settledHeight + settledTop;
				double settledArea = settledWidth * settledHeight;

				//are these rects different _AND_ do they share a common area
				if (passedInLeft != settledLeft || passedInTop != settledTop || passedInWidth != settledWidth || passedInHeight != settledHeight)
				{
					// Overlap uses half-open spans, so rects that only touch do not count. For
					// example, a passed-in span from top 10 to bottom 30 and a settled top of 30
					// give 30 > 30, which is false.
					if ((passedInTop <= settledTop && passedInBottom > settledTop) ||
						(settledTop <= passedInTop && settledBottom > passedInTop))
					{
						if ((passedInLeft <= settledLeft && passedInRight > settledLeft) ||
							(settledLeft <= passedInLeft && settledRight > passedInLeft))
						{
							//now we need to figure out out which rect to remove...
							if (indicatorPassedIn.AutomationID == "tweet-box-global")
							{
								// Priority order: a passed-in "tweet-box-global" replaces the
								// settled one, and a settled "tweet-box-global" keeps its place.
								// Otherwise the larger area wins, and ties go to the settled
								// indicator. For example, a passed-in 100x20 (area 2000) against a
								// settled 50x50 (area 2500) returns -99.
								uselessIndex = i;
								break;
							}
							else if (settledIndicator.AutomationID == "tweet-box-global")
							{
								uselessIndex = -99;
								break;
							}
							else if( settledArea >= passedInArea )
							{
								uselessIndex = -99;
								break;
							}
							else
							{
								uselessIndex = i;
								break;
							}
						}
					}
				}
			}

			return uselessIndex;
		}

		/// <summary>
		/// Matches "search query" case-insensitively inside the class name, the name or the control
		/// type's programmatic name. Null or empty values are treated as "". Any exception is
		/// logged and the element is treated as not a search field.
		/// </summary>
		private static bool IsASearchElement(AutomationElementWrapper element)
		{
			bool ret = false;

			try
			{
				string searchQueryString = "search query";
				string className = (String.IsNullOrEmpty(element.ClassName) ? "" : element.ClassName.ToLower());
				string name = (String.IsNullOrEmpty(element.Name) ? "" : element.Name.ToLower());
				string controlName = (String.IsNullOrEmpty(element.ControlTypeProgrammaticName) ? "" : element.ControlTypeProgrammaticName.ToLower());
				ret = (className.Contains(searchQueryString) ||
							name.Contains(searchQueryString) ||
							controlName.Contains(searchQueryString));
			}
			catch (Exception ex)
			{
				DesktopLogger.WriteLine("Exception while checking if current field is Searchable.", ex);
			}

			return ret;
		}

		/// <summary>
		/// Returns the part of the element that is visible as a rect, or an all-zero rect when
		/// nothing is left or an exception occurs. Steps: clamp negative origins, clip the element
		/// to the root element's area, convert values through DPIValueConvert, trim away any
		/// on-screen keyboard or settings window, then apply a Windows 8 Metro edge margin.
		/// </summary>
		private static System.Windows.Rect GetVisibleRectangle(
			UIA.Rect elementRect,
			UIA.Rect rootElementRect,
			bool isOskVisible, 
			System.Windows.Rect oskRect, 
			System.Windows.Rect settingsWindowRect,
			bool isABrowser, 
			bool isASearchElement, 
			bool isMetro, 
			bool isAChromeBrowser, 
			AutomationElementWrapper facebookFirefoxSiblingEdit)
		{
			var ret = new System.Windows.Rect();
			try
			{
				#region DPI capture & setup
				// The scale factor is used only to choose the Chrome branch below, at 1.5 or more.
				double systemWideDPIScaleFactor = ScalingHelper.getInstance().SystemWideDPIScaleFactor;
				#endregion

				#region Vars for rendering mainly
				double extentHeight = 0;
				double extentWidth = 0;
				double uiOffsetTop = 0;
				double uiOffsetRight = 0;

				double metroSearchOffsetRight = 0;

				double obstructLeft = 0;
				double obstructTop = 0;
				double obstructWidth = 0;
				double obstructHeight = 0;
				double obstructBottom = 0;
				double obstructRight = 0;

				double[] listOfOffsetTypes = new double[4];
				bool isXYOffsetCalculated = false;

				// These offsets are subtracted from the backing's maximum x and y, so a browser
				// loses 29 units at the right and bottom of the clip area. The top and left limits
				// do not move.
				if (isABrowser)
				{
					uiOffsetTop = 29.0; //addressBar height
					uiOffsetRight = 29.0;
				}
				if (isASearchElement)
				{
					// A search field has 29 units taken off its width after clipping.
					metroSearchOffsetRight = 29.0;
				}

				double elementLeftEdgeDiffFrObAndBk = 0;
				double elementTopEdgeDiffFrObAndBk = 0;

				// A negative origin is shifted to 0 while the far edge stays where it was. For
				// example, Left -50 with Width 200 gives xMinActual 0 and xMaxActual 150.
				if (elementRect.Left < 0 && elementRect.Width > 0)
				{
					elementLeftEdgeDiffFrObAndBk = Math.Abs(elementRect.Left);
				}

				if (elementRect.Top < 0 && elementRect.Height > 0)
				{
					elementTopEdgeDiffFrObAndBk = Math.Abs(elementRect.Top);
				}

				double rootElementDiffFrObAndBk = 0;
				double rootElementDiffFrObAndBk2 = 0;

				// The root rect gets the same treatment, so a root at Left -100 with Width 1100
				// and no browser offset spans 0 to 1000.
				if (rootElementRect.Left < 0 && rootElementRect.Width > 0)
				{
					rootElementDiffFrObAndBk = Math.Abs(rootElementRect.Left);
				}

				if (rootElementRect.Top < 0 && rootElementRect.Height > 0)
				{
					rootElementDiffFrObAndBk2 = Math.Abs(rootElementRect.Top);
				}

				double xMinBacking = rootElementRect.Left + rootElementDiffFrObAndBk;

				double yMinBacking = rootElementRect.Top + rootElementDiffFrObAndBk2;

				double widthBacking = rootElementRect.Width;
				double heightBacking = rootElementRect.Height;
				
				double xMaxBacking = widthBacking + xMinBacking - rootElementDiffFrObAndBk - uiOffsetRight;
				double yMaxBacking = heightBacking + yMinBacking - rootElementDiffFrObAndBk2 - uiOffsetTop;


				double widthActual = elementRect.Width;
				double heightActual = elementRect.Height;

				double xMinActual = elementRect.Left + elementLeftEdgeDiffFrObAndBk;
				double yMinActual = elementRect.Top + elementTopEdgeDiffFrObAndBk;

				double xMaxActual = widthActual + xMinActual - elementLeftEdgeDiffFrObAndBk;

				double yMaxActual = heightActual + yMinActual - elementTopEdgeDiffFrObAndBk;

				#endregion

				#region Factor in On Screen Keyboard
				// The keyboard counts only when it is reported visible and its rect is valid. The
				// settings window counts whenever its rect is valid.
				bool isOskProperlyFormed = (isOskVisible && RectangleUtility.IsAValidRect(oskRect));
				bool isSettingsWindowProperlyFormed = RectangleUtility.IsAValidRect(settingsWindowRect);
				bool isAdditionalObstructProperlyFormed = (isOskProperlyFormed || isSettingsWindowProperlyFormed);

				if (isAdditionalObstructProperlyFormed)
				{
					// Determine the obstructing rect
					if (isOskProperlyFormed && isSettingsWindowProperlyFormed)
					{
						// When both windows are present, the code does not form their exact
						// bounding union. It takes the smaller left and top, together with the
						// larger of the two widths and the larger of the two heights.
						obstructLeft = Math.Min(settingsWindowRect.Left, oskRect.Left);
						obstructTop = Math.Min(settingsWindowRect.Top, oskRect.Top);
						obstructWidth = Math.Max(settingsWindowRect.Width, oskRect.Width);
						obstructHeight = Math.Max(settingsWindowRect.Height, oskRect.Height);
					}
					else if (isSettingsWindowProperlyFormed)
					{
						obstructLeft = settingsWindowRect.Left;
						obstructTop = settingsWindowRect.Top;
						obstructWidth = settingsWindowRect.Width;
						obstructHeight = settingsWindowRect.Height;
					}
					else
					{
						obstructLeft = oskRect.Left;
						obstructTop = oskRect.Top;
						obstructWidth = oskRect.Width;
						obstructHeight = oskRect.Height;
					}

					// Clamps the obstruction to a non-negative origin while keeping its far edge.
					// For example, Left -30 with Width 400 becomes Left 0 with Width 370.
					if (obstructLeft < 0)
					{
						obstructWidth += obstructLeft;
						obstructLeft = 0;
					}
					if (obstructTop < 0)
					{
						obstructHeight += obstructTop;
						obstructTop = 0;
					}

					obstructRight = obstructLeft + obstructWidth;
					obstructBottom = obstructTop + obstructHeight;

					// oskRect is replaced by the combined obstruction, so the point tests and the
					// edge trims below use it.
					oskRect = new System.Windows.Rect(obstructLeft, obstructTop, obstructWidth, obstructHeight);
				}
				#endregion

				#region Clip the element to the visible region of the backing rect
				// At 1.5 scale or more in Chrome, the element is neither clipped to the backing
				// nor passed through DPIValueConvert, and the sibling height override is not
				// applied.
				if (isAChromeBrowser && systemWideDPIScaleFactor >= 1.5)
				{
					extentWidth = -1;
					extentHeight = -1;
					if (xMinActual >= 0 && xMaxActual >= 0)
					{
						extentWidth = xMaxActual - xMinActual - metroSearchOffsetRight;
					}
					if (yMinActual >= 0 && yMaxActual >= 0)
					{
						extentHeight = yMaxActual - yMinActual;
					}
				}
				else
				{
					extentWidth = -1;
					extentHeight = -1;
					// Each edge is clamped into the backing area, or set to -1 when the element
					// lies wholly outside it. For example, with a backing of 0 to 1000 and an
					// element from 950 to 1100, the width becomes 50, or 21 for a search field.
					xMinActual = xMinActual >= xMaxBacking ? -1 : (xMinActual > xMinBacking ? xMinActual : xMinBacking);
					yMinActual = yMinActual >= yMaxBacking ? -1 : (yMinActual > yMinBacking ? yMinActual : yMinBacking);
					xMaxActual = xMaxActual <= xMinBacking ? -1 : (xMaxActual < xMaxBacking ? xMaxActual : xMaxBacking);
					if (xMinActual >= 0 && xMaxActual >= 0)
					{
						extentWidth = xMaxActual - xMinActual - metroSearchOffsetRight;
					}

					yMaxActual = yMaxActual <= yMinBacking ? -1 : (yMaxActual < yMaxBacking ? yMaxActual : yMaxBacking);
					if (yMinActual >= 0 && yMaxActual >= 0)
					{
						extentHeight = yMaxActual - yMinActual;
					}

					// When a sibling edit is supplied, its bounding height replaces the clipped
					// height, even when clipping produced -1.
					if (facebookFirefoxSiblingEdit != null)
					{
						extentHeight = facebookFirefoxSiblingEdit.BoundingRectangle.Height;
					}

					//scale actual rect coords and dims back to when we sent them in.
					xMinActual = ScalingHelper.getInstance().DPIValueConvert(xMinActual);
					// Only the field values are converted here. The obstruction rect is never
					// converted, and the backing maxima are converted only later.
					yMinActual = ScalingHelper.getInstance().DPIValueConvert(yMinActual);
					extentWidth = ScalingHelper.getInstance().DPIValueConvert(extentWidth);
					extentHeight = ScalingHelper.getInstance().DPIValueConvert(extentHeight);
				}
				#endregion

				// The far edges are taken after conversion, and the trims below update them.
				double fieldMaxY = yMinActual + extentHeight;
				double fieldMaxX = xMinActual + extentWidth;

				#region Determine the intersect
				// Trimming happens only when an obstruction exists and the field still has
				// positive size.
				if (isAdditionalObstructProperlyFormed && extentWidth > 0 && extentHeight > 0)
				{
					System.Windows.Rect currentFieldRect = new System.Windows.Rect(xMinActual, yMinActual, extentWidth, extentHeight);

					bool p1 = false;//topLeft of the obstructing window inside the field
					bool p2 = false;//bottomLeft of the obstructing window inside the field

					bool p3 = false;//topRight of the obstructing window inside the field
					bool p4 = false;//bottomRight of the obstructing window inside the field

					bool p5 = false;//topLeft of the field inside the obstructing window
					bool p6 = false;//bottomLeft of the field inside the obstructing window

					bool p7 = false;//topRight of the field inside the obstructing window
					bool p8 = false;//bottomRight of the field inside the obstructing window

					// Each corner is tested one unit inward, so windows that only share an edge
					// with the field do not register as inside it.
					if (RectangleUtility.IsPointInRectangle(obstructLeft + 1, obstructTop + 1, currentFieldRect))
					{
						p1 = true;
					}
					if (RectangleUtility.IsPointInRectangle(obstructLeft + 1, obstructBottom - 1, currentFieldRect))
					{
						p2 = true;
					}
					if (RectangleUtility.IsPointInRectangle(obstructRight - 1, obstructTop + 1, currentFieldRect))
					{
						p3 = true;
					}
					if (RectangleUtility.IsPointInRectangle(obstructRight - 1, obstructBottom - 1, currentFieldRect))
					{
						p4 = true;
					}
					if (RectangleUtility.IsPointInRectangle(xMinActual + 1, yMinActual + 1, oskRect))
					{
						p5 = true;
					}
					if (RectangleUtility.IsPointInRectangle(xMinActual + 1, fieldMaxY - 1, oskRect))
					{
						p6 = true;
					}
					if (RectangleUtility.IsPointInRectangle(fieldMaxX - 1, yMinActual + 1, oskRect))
					{
						p7 = true;
					}
					if (RectangleUtility.IsPointInRectangle(fieldMaxX - 1, fieldMaxY - 1, oskRect))
					{
						p8 = true;
					}

					#region  Determine offset lengths if the osk or settings window intersects
					if ((p5 && p6 && p7 && p8) || (p1 && p2 && p3 && p4))
					{
						//the osk or settings window covers the entire element, or lies entirely within it. Mark the element as having 0 size
						extentWidth = -1;
						extentHeight = -1;
					}
					else if (!p1 && !p2 && !p3 && !p4)
					{
						//the obstructing window extends beyond the element. Need to determine the extent
						isXYOffsetCalculated = true;
						// No obstruction corner lies inside the field, so each side case records
						// how much field remains before the obstruction. For example, a field from
						// x 100 to 500 and y 100 to 140, with an obstruction that starts at x 300
						// and spans the full height, stores 200 in slot 0.
						if (obstructLeft >= xMinActual && obstructLeft <= fieldMaxX &&
							obstructTop <= yMinActual && obstructBottom >= fieldMaxY)
						{//element is cut off at the right side
							listOfOffsetTypes[0] = obstructLeft - xMinActual;
							isXYOffsetCalculated = true;
						}
						if (obstructTop >= yMinActual && obstructTop <= fieldMaxY &&
							obstructLeft <= xMinActual && obstructRight >= fieldMaxX)
						{//element is cut off at the bottom side
							listOfOffsetTypes[1] = obstructTop - yMinActual;
							isXYOffsetCalculated = true;
						}
						if (obstructRight <= fieldMaxX && obstructRight >= xMinActual &&
							obstructTop <= yMinActual && obstructBottom >= fieldMaxY)
						{//element is cut off at the left side
							listOfOffsetTypes[2] = fieldMaxX - obstructRight;
							isXYOffsetCalculated = true;
						}
						if (obstructBottom <= fieldMaxY && obstructBottom >= yMinActual &&
							obstructLeft <= xMinActual && obstructRight >= fieldMaxX)
						{//element is cut off at the top side
							listOfOffsetTypes[3] = fieldMaxY - obstructBottom;
							isXYOffsetCalculated = true;
						}
					}
					else
					{
						isXYOffsetCalculated = true;
						// Each obstruction corner inside the field records the remaining length on
						// the two sides it borders. A later corner overwrites a slot set by an
						// earlier one. For example, field (100,100,400,100) with the obstruction's
						// top-left at (300,150) stores 200 in slot 0 and 50 in slot 1.
						if (p1)
						{
							listOfOffsetTypes[0] = obstructLeft - xMinActual;
							listOfOffsetTypes[1] = obstructTop - yMinActual;

						}
						if (p2)
						{
							listOfOffsetTypes[0] = obstructLeft - xMinActual;
							listOfOffsetTypes[3] = fieldMaxY - obstructBottom;
						}
						if (p3){
							listOfOffsetTypes[1] = obstructTop - yMinActual;
							listOfOffsetTypes[2] = fieldMaxX - obstructRight;
						}
						if (p4)
						{
							listOfOffsetTypes[3] = fieldMaxY - obstructBottom;
							listOfOffsetTypes[2] = fieldMaxX - obstructRight;
						}
					}
					#endregion

					#region Find the highest valued offset and handle it appropriately -- shorten the rect
					// The largest positive slot wins, which keeps the biggest remaining piece: 0
					// keeps the left part, 1 the top, 2 the right and 3 the bottom. On a tie the
					// lower index wins. If every slot is 0 or less the index stays -1 and nothing
					// is trimmed.
					if (isXYOffsetCalculated)
					{
						int indexOfMostOffset = -1;
						double highestValue = 0;

						//figure out which length is maximum
						for (int i = 0; i < listOfOffsetTypes.Length; ++i)
						{
							if (listOfOffsetTypes[i] > highestValue)
							{
								highestValue = listOfOffsetTypes[i];
								indexOfMostOffset = i;
							}
						}

						switch (indexOfMostOffset)
						{
							case 0:
								fieldMaxX = oskRect.Left;
								extentWidth = fieldMaxX - xMinActual;
								break;
							case 1:
								fieldMaxY = oskRect.Top;
								extentHeight = fieldMaxY - yMinActual;
								break;
							case 2:
								xMinActual = oskRect.Right;
								extentWidth = fieldMaxX - xMinActual;
								break;
							case 3:
								yMinActual = oskRect.Bottom;
								extentHeight = fieldMaxY - yMinActual;
								break;
						}
					}
					#endregion
				}
				#endregion

				#region Re-adjusting
				// The backing maxima are converted here only for the Metro edge check below.
				xMaxBacking = ScalingHelper.getInstance().DPIValueConvert(xMaxBacking);
				yMaxBacking = ScalingHelper.getInstance().DPIValueConvert(yMaxBacking);
				#endregion

				#region Build the resulting rect
				// A negative origin or a non-positive extent gives an all-zero rect.
				if (xMinActual < 0 || yMinActual < 0 || extentHeight <= 0 || extentWidth <= 0)
				{
					ret = new System.Windows.Rect(0, 0, 0, 0);
				}
				else
				{

					// On Windows 8 Metro, a field whose right or bottom edge is within 20 of the
					// backing edge loses 20 from that extent. For example, a backing max of 1366
					// and a field max of 1350 differ by 16, so 20 comes off the width.
					if (isMetro && VersionUtility.Instance.IsMachineSomeVersionOfWindows8())
					{
						if (Math.Abs(xMaxBacking - fieldMaxX) <= 20)
						{
							extentWidth -= 20;
						}
						if (Math.Abs(yMaxBacking - fieldMaxY) <= 20)
						{
							extentHeight -= 20;
						}
					}
					ret = new System.Windows.Rect(xMinActual, yMinActual, extentWidth, extentHeight);
				}
				#endregion
			}
			catch (Exception exc)
			{
				// ret is assigned only at the end, so an exception here returns the default
				// all-zero rect.
				DesktopLogger.WriteLine("Get Visible Rect Unhandled Exception: ", exc);
			}

			return ret;
		}

		/// <summary>
		/// Returns the index of the first indicator whose bounds contain the point, edges included,
		/// and passes it out. Null entries and rects with a negative origin or zero size are
		/// skipped. A negative point or a null or empty list is logged and gives -1 with a null out
		/// value; a point that hits nothing also gives -1.
		/// </summary>
		public static int GetActiveRectangleIndicator(com.evritra.utilities.LinearInterpolation.Point point, List<WriteableIndicator> writeableCanvasIndicators, out WriteableIndicator lastActiveWriteableIndicator)
		{
			int ret = -1;
			lastActiveWriteableIndicator = null;

			try
			{
				if (writeableCanvasIndicators != null && writeableCanvasIndicators.Count > 0)
				{
					double x = point.X;
					double y = point.Y;

					if (x < 0 || y < 0)
					{
						string message = String.Format("Point passed in has bad data: [{0},{1}]", x, y);
						throw new Exception(message);
					}

					for (int i = 0; i < writeableCanvasIndicators.Count; ++i)
					{
						WriteableIndicator wi = writeableCanvasIndicators[i];
						if (wi != null)
						{
							Rect rect = wi.mFieldBounds;
							double left = rect.Left;
							double top = rect.Top;
							double width = rect.Width;
							double height = rect.Height;

							if (left >= 0 && top >= 0 && width > 0 && height > 0)
							{
								if (x >= left && x <= (width + left) && y >= top && y <= (height + top))
								{
									lastActiveWriteableIndicator = wi;
									ret = i;
									break;
								}
							}
						}
					}//end for (writeableCanvasIndicators)
				}
				else
				{
					string message = "";
					if (writeableCanvasIndicators == null)
					{
						message += "_writeableCanvasIndicators was sent in null; - ";
					}
					else if (writeableCanvasIndicators.Count == 0)
					{
						message += "_writeableCanvasIndicators has ZERO count; - ";
					}

					throw new Exception(message);
				}
			}
			catch (Exception exc)
			{
				DesktopLogger.WriteLine("Get Focused Indicator", exc);
				lastActiveWriteableIndicator = null;
				ret = -1;
			}

			return ret;
		}

		/// <summary>
		/// Same search as GetActiveRectangleIndicator, using a probe point 11 units right of and
		/// below the focused element's top-left, passed through DPIValueConvert. A null
		/// focusedElement throws inside the try and is logged, giving -1.
		/// </summary>
		public static int GetActiveRectangleIndicatorBasedOnFocusedAutomationElement(
			AutomationElementWrapper focusedElement,
			List<WriteableIndicator> writeableCanvasIndicators,
			out WriteableIndicator lastActiveWriteableIndicator)
		{
			int ret = -1;
			lastActiveWriteableIndicator = null;

			try
			{
				if (writeableCanvasIndicators != null && writeableCanvasIndicators.Count > 0)
				{
					double faeLeft = focusedElement.BoundingRectangle.Left + 11;
					double faeTop = focusedElement.BoundingRectangle.Top + 11;

					faeLeft = ScalingHelper.getInstance().DPIValueConvert(faeLeft);
					faeTop = ScalingHelper.getInstance().DPIValueConvert(faeTop);

					if (faeLeft < 0 || faeTop < 0)
					{
						string message = String.Format("Point passed in has bad data: [{0},{1}]", faeLeft, faeTop);
						throw new Exception(message);
					}

					for (int i = 0; i < writeableCanvasIndicators.Count; ++i)
					{
						WriteableIndicator wi = writeableCanvasIndicators[i];
						if (wi != null)
						{
							Rect rect = wi.mFieldBounds;
							double left = rect.Left;
							double top = rect.Top;
							double width = rect.Width;
							double height = rect.Height;

							if (left >= 0 && top >= 0 && width > 0 && height > 0)
							{
								if (faeLeft >= left && faeLeft <= (width + left) && faeTop >= top && faeTop <= (height + top))
								{
									lastActiveWriteableIndicator = wi;
									ret = i;
									break;
								}
							}
						}
					}//end for (writeableCanvasIndicators)
				}
				else
				{
					string message = "";
					if (writeableCanvasIndicators == null)
					{
						message += "_writeableCanvasIndicators was sent in null; - ";
					}
					else if (writeableCanvasIndicators.Count == 0)
					{
						message += "_writeableCanvasIndicators has ZERO count; - ";
					}

					throw new Exception(message);
				}
			}
			catch (Exception exc)
			{
				DesktopLogger.WriteLine("Get Focused Indicator", exc);
				lastActiveWriteableIndicator = null;
				ret = -1;
			}

			return ret;
		}

		/// <summary>
		/// Converts each component through DPIValueConvert. Any result that is not strictly
		/// positive, including a left or top of exactly 0, gives an all-zero rect.
		/// </summary>
		public static Rect GetRectangleOfActiveElement(UIA.Rect hoveredAutomationElementRect)
		{
			var ret = new System.Windows.Rect(0, 0, 0, 0);

			double r1 = ScalingHelper.getInstance().DPIValueConvert(hoveredAutomationElementRect.Left);
			double r2 = ScalingHelper.getInstance().DPIValueConvert(hoveredAutomationElementRect.Top);
			double r3 = ScalingHelper.getInstance().DPIValueConvert(hoveredAutomationElementRect.Width);
			double r4 = ScalingHelper.getInstance().DPIValueConvert(hoveredAutomationElementRect.Height);

			if (r4 > 0 && r3 > 0 && r1 > 0 && r2 > 0)
			{
				ret = new System.Windows.Rect(r1, r2, r3, r4);
			}


			return ret;
		}

		/// <summary>
		/// Removes each indicator's shape from its canvas and then empties the list. A null or
		/// empty list is left as it is.
		/// </summary>
		public static void DestroyAll(List<WriteableIndicator> writeableCanvasIndicators)
		{
			if (writeableCanvasIndicators != null && writeableCanvasIndicators.Count > 0)
			{
				foreach (WriteableIndicator element in writeableCanvasIndicators)
				{
					element.Destroy();
				}
				writeableCanvasIndicators.Clear();
			}
		}

		/// <summary>
		/// Destroys every indicator except the active one. When the list is not empty, it ends with
		/// exactly one entry, the active indicator, which is added even if it was null or not in
		/// the list before.
		/// </summary>
		internal static void DestroyAllExceptActiveIndicator(List<WriteableIndicator> writeableCanvasIndicators, WriteableIndicator lastActiveWriteableIndicator)
		{
			if (writeableCanvasIndicators != null && writeableCanvasIndicators.Count > 0)
			{
				foreach (WriteableIndicator element in writeableCanvasIndicators)
				{
					if(element != lastActiveWriteableIndicator)
						element.Destroy();
				}
				writeableCanvasIndicators.Clear();
				writeableCanvasIndicators.Add(lastActiveWriteableIndicator);
			}
		}

		internal static bool IsPointInRectangle(double x, double y, System.Windows.Rect rect)
		{
			bool ret = false;
			double left = rect.Left;
			double top = rect.Top;
			double width = rect.Width;
			double height = rect.Height;

			if (left > 0 && top > 0 && width > 0 || height > 0)
			{
				if (x >= left && x <= (width + left) && y >= top && y <= (height + top))
				{
					ret = true;
				}
			}

			return ret;
		}

		/// <summary>
		/// Loads the colour and the two visible-state border thicknesses once. 0.4 and 2.0 are used
		/// only when reading a thickness setting throws.
		/// </summary>
		private static void ReadSettings()
		{
			double factorActive = 0.4;
			double factorInactive = 2.0;

			string colorAsString = SettingsManager.Instance.Get<string>(SettingsKey._WriteReady_IndicatorInskecapeColor_String, SettingsLocation.Anywhere);

			Color color;
			// A color string that cannot be parsed falls back to green.
			if (!string.IsNullOrEmpty(colorAsString))
			{
				try
				{
					color = (Color)(ColorConverter.ConvertFromString(colorAsString));
				}
				catch (Exception)
				{
					color = Colors.Green;
				}
			}
			else
				color = Colors.Green;
			
			// Two separate brushes of the same colour, so fill and stroke opacity can later be
			// changed apart from each other.
			sFieldBorderBrush = new SolidColorBrush(color);
			sFieldFillBrush = new SolidColorBrush(color);

			try
			{
				// Each setting is read in its own try, so a failure on one key falls back without
				// affecting the other.
				sFieldBorderThicknessInactive = SettingsManager.Instance.Get<double>(SettingsKey._WriteReady_IndicatorUnderscoreThickness_Double, SettingsLocation.Anywhere);
			}
			catch (Exception)
			{
				sFieldBorderThicknessInactive = factorInactive; 
			}

			try
			{
				sFieldBorderThicknessActive = SettingsManager.Instance.Get<double>(SettingsKey._WriteReady_IndicatorOutlineThickness_Double, SettingsLocation.Anywhere);
			}
			catch (Exception)
			{
				sFieldBorderThicknessActive = factorActive;
			}
		}

		/// <summary>
		/// Returns true, and sets the indicator to Aware, only when the bubble extends past the
		/// indicator both horizontally and vertically while overlapping it on both axes. A bubble
		/// fully inside, or extending past only one axis, gives false. A null indicator or an
		/// invalid rect also gives false. Disjoint spans throw, uncaught here. For example,
		/// indicator (100,100,200,50) and bubble (250,130,100,40) pass right and bottom, so the
		/// result is true.
		/// </summary>
		internal static bool AdjustWriteableIndicator(System.Windows.Rect editBubbleRect, WriteableIndicator _currentWriteableIndicator)
		{
			
			bool overlap = false;
			if (_currentWriteableIndicator != null)
			{
				if (IsAValidRect(editBubbleRect) && IsAValidRect(_currentWriteableIndicator.Rectangle))
				{

					double wileft = _currentWriteableIndicator.Rectangle.Left;
					double wtop = _currentWriteableIndicator.Rectangle.Top;
					double wiright = wileft + _currentWriteableIndicator.Rectangle.Width;
					double wibottom = wtop + _currentWriteableIndicator.Rectangle.Height;

					double left = editBubbleRect.Left;
					double top = editBubbleRect.Top;
					double right = left + editBubbleRect.Width;
					double bottom = top + editBubbleRect.Height;

					if (left >= wileft &&
						right <= wiright &&
						top >= wtop &&
						bottom <= wibottom)
					{
						//no-op
					}
					else
					{
						if (left < wileft || right > wiright)
						{
							if (right < wileft || left > wiright)
							{
								throw new Exception("How can the Edit Bubble horiztonal sitch have this compared to WriteableIndicator");
							}
							else
							{
								if (top < wtop || bottom > wibottom)
								{
									if (bottom < wtop || top > wibottom)
									{
										throw new Exception("How can the Edit Bubble vertical sitch compared to WriteableIndicator");
									}
									else
									{
										overlap = true;
									}
								}
							}
						}

					}
				}
			}

			if (overlap)
			{
				_currentWriteableIndicator.State = IndicatorState.Aware;
			}

			return overlap;
		}


		/// <summary>
		/// A rect is valid when its origin is non-negative and both its width and height are
		/// positive.
		/// </summary>
		private static bool IsAValidRect(System.Windows.Rect rectToBeChecked)
		{
			return rectToBeChecked.Left >= 0 && rectToBeChecked.Top >= 0 && rectToBeChecked.Width > 0 && rectToBeChecked.Height > 0;
		}

		private static bool IsAValidRect(UIA.Rect rectToBeChecked)
		{
			return (rectToBeChecked.Left >= 0 && rectToBeChecked.Top >= 0 && rectToBeChecked.Width > 0 && rectToBeChecked.Height > 0);
		}

		/// <summary>
		/// Moves the indicator to the focused element's converted bounds and redraws it, without
		/// minimum-size widening and without changing State. An invalid or unchanged rect leaves
		/// the indicator untouched.
		/// </summary>
		internal void UpdateOrientation(AutomationElementWrapper currentFocusedElement)
		{
			string errorMEssage = "";
			UIA.Rect currElementUIARect = currentFocusedElement.BoundingRectangle;

			System.Windows.Rect currElementRect = WriteableIndicator.GetRectangleOfActiveElement(currElementUIARect);
			if (!IsAValidRect(currElementRect))
			{
				errorMEssage += "currElementRect did not have a valid Rect: " + currElementRect.ToString();
			}
			else
			{
				if (AreTheseRectEqual(currElementRect, this.Rectangle))
				{
					errorMEssage += String.Format("currElementRect [{0}] has same dimensions as curr WI [{1}]", currElementRect.ToString(), Rectangle.ToString());
				}
				else
				{
					Rectangle = currElementRect;
					DrawIndicatorRectangle();
				}
			}
		}

		/// <summary>
		/// Both rects must be valid. Their components are compared by exact double equality, so two
		/// invalid rects never count as equal.
		/// </summary>
		private bool AreTheseRectEqual(System.Windows.Rect rect1, System.Windows.Rect rect2)
		{
			return ( IsAValidRect(rect1) && IsAValidRect(rect2) &&
					  rect1.Left == rect2.Left &&
					  rect1.Top == rect2.Top &&
					  rect1.Width == rect2.Width &&
					  rect1.Height == rect2.Height );
		}

	}
}
