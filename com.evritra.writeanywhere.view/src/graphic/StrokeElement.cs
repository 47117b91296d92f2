/*
 * Renders one ink stroke as WPF visuals, either piece by piece while the stroke is still being
 * drawn or in one pass once it is finished. A stroke still being built goes through
 * EnterLiveRender once and then UpdateLiveRender for each new point; both draw pressure-scaled
 * straight lines and put them on the canvas at once. A finished stroke is redrawn by
 * StrokeReRender, which picks either those same lines or a Bezier path fitted by the Windows ink
 * stroke builder; the base class then puts the collected visuals on the canvas. The point and
 * pressure fields carry state between segment calls, and two static fields cache the rendering
 * methods chosen in settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.utilities;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using Colors = System.Windows.Media.Colors;
using DashStyle = System.Windows.Media.DashStyle;
using DashStyles = System.Windows.Media.DashStyles;
using PenLineCap = System.Windows.Media.PenLineCap;
using PenLineJoin = System.Windows.Media.PenLineJoin;
using Point = System.Windows.Point;
using Point1 = Windows.Foundation.Point;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using WPFPoint = System.Windows.Point;
using WPFColor = System.Windows.Media.Color;
using Pen = System.Windows.Media.Pen;

namespace com.evritra.writeanywhere.view.graphic
{
    class StrokeElement : GraphicElement
    {
        /// <summary>
        /// One builder shared by every stroke; its default attributes are set once in the static
        /// constructor.
        /// </summary>
        private static Windows.UI.Input.Inking.InkStrokeBuilder s_inkStrokeBuilder;

        static StrokeElement()
        {
            s_inkStrokeBuilder = new Windows.UI.Input.Inking.InkStrokeBuilder();

            // The subscription is made once for the type. The handler refreshes the two cached
            // methods, so the rendering-method property reads static fields instead of querying
            // settings for each stroke.
            WASettings settings = WASettings.getInstance();
            settings.PropertyChanged += settings_PropertyChanged;
            s_strokeRenderingMethodPen = settings.StrokeRenderingMethodPen;
            s_strokeRenderingMethodFinger = settings.StrokeRenderingMethodFinger;

            // Pressure is kept and FitToCurve is on, so the builder smooths the points into
            // curves.
            s_inkStrokeBuilder.SetDefaultDrawingAttributes(new Windows.UI.Input.Inking.InkDrawingAttributes
            {
                IgnorePressure = false,
                PenTip = Windows.UI.Input.Inking.PenTipShape.Circle,
                FitToCurve = true
            }
            );
        }

        /// <summary>
        /// Only the two rendering-method keys are handled. A new value affects strokes rendered
        /// afterwards, not those already drawn.
        /// </summary>
        private static void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == SettingsKey.STROKE_RENDERING_METHOD_PEN.ToString())
            {
                s_strokeRenderingMethodPen = WASettings.getInstance().StrokeRenderingMethodPen;
            }
            else if (e.PropertyName == SettingsKey.STROKE_RENDERING_METHOD_FINGER.ToString())
            {
                s_strokeRenderingMethodFinger = WASettings.getInstance().StrokeRenderingMethodFinger;                
            }
        }
        
        public StrokeElement(StrokeNode node) : base(node)
        {
            IsInterpretedAsCommand = false;
        }

        /// <summary>
        /// A stroke marked this way is drawn in red and dashed in the re-render paths, and the
        /// pressure method falls back to the Bezier path. The flag is read at render time, so a
        /// change shows only on the next render.
        /// </summary>
        public bool IsInterpretedAsCommand { get; set; }
        /// <summary>
        /// With no stroke captured yet (only EnterLiveRender sets it), the pen setting is returned.
        /// A pen stroke whose color alpha is below 0xF0 uses the finger setting: 0xEF does, 0xF0
        /// does not. Finger and every other source use the finger setting.
        /// </summary>
        public StrokeRenderingMethod StrokeRenderingMethod
        {
            get
            {
                if (m_stroke == null)
                {
                    return s_strokeRenderingMethodPen;
                }

                StrokeRenderingMethod strokeRenderingMethod = s_strokeRenderingMethodPen;
                switch (m_stroke.InputSource)
                {
                    case MotionEvent.SourceType.PEN:
                        if (m_stroke.pen != null && ( m_stroke.pen.RGBcolor.A < 0xF0 ))
                        {
                            strokeRenderingMethod = s_strokeRenderingMethodFinger;
                        }
                        else
                        {
                            strokeRenderingMethod = s_strokeRenderingMethodPen;
                        }
                        break;
                    case MotionEvent.SourceType.FINGER:
                    default:
                        strokeRenderingMethod = s_strokeRenderingMethodFinger;
                        break;
                }

                return strokeRenderingMethod;
            }
        }

        public override void Add(WAInkCanvas canvas, Node node)
        {
            StrokeNode strokeNode = node as StrokeNode;
            if (strokeNode != null) // should always be true
            {
                if (strokeNode.IsBuilding) // isBuilding is true if this is the stroke being drawn, false if it is a stroke loaded back from a file
                {
                    // The live path adds each segment to the canvas itself, so base.Add is not
                    // called here; calling it would add the same visuals a second time.
                    EnterLiveRender(strokeNode, canvas);
                }
                else
                {
                    
                    // Clears visuals from any earlier render off the canvas and out of the list,
                    // so the re-render does not stack a second copy.
                    Remove(canvas);
                    try
                    {
                        StrokeReRender(strokeNode, canvas);
                    }
                    catch (Exception ex)
                    {
                        DesktopLogger.WriteLine("Exception calling StrokeReRender", ex);

                        // A message containing "Initialization failure", in any letter case, is
                        // rethrown. Every other exception is logged, and the visuals built so far
                        // are still added below.
                        if (ex.Message.IndexOf("Initialization failure", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
							// It may not make sense to silently swallow initialization exceptions when rendering.
							// There is no way to recover from this case, so bail out on the add.
                            DesktopLogger.WriteLine("Initialization Exception - rethrow!");
                            throw; 
                        }
                        // Catch exception here so rendering isn't completely broken.
                    }
                    base.Add(canvas, node);// add the element to the inkCanvas.
                }
            }
        }

        public override void Update(WAInkCanvas canvas, Node node, bool drawAll = false)
        {
            StrokeNode strokeNode = node as StrokeNode;
            if (strokeNode != null) // should always be true
            {
                if (((Node)strokeNode).IsBuilding) // isBuilding is true if this is the stroke being drawn, false if it is a stroke loaded back from a file.
                {
                    UpdateLiveRender(strokeNode, canvas, drawAll);
                }
                else
                {
                    Remove(canvas);
                    // Any exception here is logged and not rethrown, whatever its message, and the
                    // element is re-added with whatever visuals were produced.
                    try
                    {
                        StrokeReRender(strokeNode, canvas);
                    }
                    catch (Exception ex)
                    {
                        DesktopLogger.WriteLine("Exception calling StrokeReRender", ex);
                    }
                    base.Add(canvas, strokeNode);// add the element to the inkCanvas.
                }
            }
        }
       
        /// <summary>
        /// Segment cursor shared by the live and pressure renderers. Each segment runs from the
        /// previous point and pressure to the current ones, and the current values then become the
        /// previous ones.
        /// </summary>
        private WPFPoint m_previousPoint = new WPFPoint();
        private WPFPoint m_currentPoint = new WPFPoint();
        private double m_previousPressure;
        private double m_currentPressure;
        /// <summary>
        /// Template pen for segments; each segment draws with a clone whose thickness is scaled by
        /// pressure.
        /// </summary>
        private Pen m_currentPen;
        private static StrokeRenderingMethod s_strokeRenderingMethodPen;
        private static StrokeRenderingMethod s_strokeRenderingMethodFinger;
        /// <summary>
        /// Set only by EnterLiveRender. UpdateLiveRender checks its node against this one, and
        /// StrokeRenderingMethod reads the stroke's source and pen.
        /// </summary>
        private StrokeNode m_strokeNode;
        private Stroke m_stroke;

        /// <summary>
        /// Starts live rendering for a stroke that may already hold points. It captures the node,
        /// builds the pen and replays each consecutive pair of points as a segment placed on the
        /// canvas at once, so n points give n - 1 segments. No dash style is set here, so a command
        /// stroke is drawn red but solid.
        /// </summary>
        public void EnterLiveRender(StrokeNode node, WAInkCanvas canvas)
        {
            m_strokeNode = node;
            m_stroke = m_strokeNode.GetStroke();
            m_currentPen = new Pen();
            WPFColor color = IsInterpretedAsCommand ? Colors.Red : StructConvertLayer.ColorMetroConvert(m_stroke.pen.RGBcolor);
            m_currentPen.Brush = new SolidColorBrush(color);
            m_currentPen.LineJoin = PenLineJoin.Round;
            m_currentPen.StartLineCap = PenLineCap.Round;
            m_currentPen.EndLineCap = PenLineCap.Round;
            m_currentPen.Thickness = m_stroke.pen.LineWidth;
            // Resets the cursor so that the last point of a previous render is not joined to this
            // stroke's first point.
            m_previousPoint = new Point();
            m_currentPoint = new Point();            

            
            List<StrokePoint> points = m_stroke.StrokePoints;

            for (int i = 0; i < points.Count; i++)
            {
                StrokePoint current = points[i];
                m_currentPoint.X = ConvertXToRelative(points[i].X, canvas);
                m_currentPoint.Y = ConvertYToRelative(points[i].Y, canvas);
                m_currentPressure = points[i].Pressure;

                // The first point only seeds the cursor; segments start at the second point.
                if (i > 0)
                {
                    //draw the immediate stroke.
                    DrawingVisual visual = RenderStrokeSegment_EvritraPressure();
                    // The segment is also in the element's list, so a later Remove takes it off
                    // the canvas.
                    canvas.WAVisualHost.Children.Add(visual);
                }
                m_previousPoint.X = m_currentPoint.X;
                m_previousPoint.Y = m_currentPoint.Y;
                m_previousPressure = m_currentPressure;
                

            }

        }

        /// <summary>
        /// Adds the segment that ends at the stroke's newest point. Only the last point is read, so
        /// if several points arrived between calls, one straight segment spans them.
        /// </summary>
        public void UpdateLiveRender(StrokeNode node, WAInkCanvas canvas, bool drawAll =false)
        {
            // After the full rebuild, base.Update calls Remove, which empties the list just built.
            // It then calls this class's Add, which, for a stroke still marked as building,
            // rebuilds the segments onto the canvas through EnterLiveRender.
            if (drawAll)
            {
                //the stroke is removed and readded.
                base.Remove(canvas);
                StrokeReRender_EvritraPressure(node, canvas);
                base.Update(canvas, node);
                return;
            }

            // Refuses any node other than the one given to EnterLiveRender, since the cursor and
            // pen belong to that stroke.
            if (node != m_strokeNode)
            {
                throw new ArgumentException("UpdateLiveRender called for StrokeNode " + node.GetID() + ", expecting StrokeNode " + m_strokeNode.GetID() + "!", "node");
            }

            StrokePoint point = m_stroke.GetLastPoint();
            m_currentPoint.X = ConvertXToRelative(point.X, canvas);
            m_currentPoint.Y = ConvertYToRelative(point.Y, canvas);
            m_currentPressure = point.Pressure;

            DrawingVisual visual = RenderStrokeSegment_EvritraPressure();
            canvas.WAVisualHost.Children.Add(visual);

            // WPF Point is a struct, so this copies the values; the next call's writes to the
            // current point leave the previous one unchanged.
            m_previousPoint = m_currentPoint;
            m_previousPressure = m_currentPressure;
            
        }

        /// <summary>
        /// Picks the renderer for a finished stroke from StrokeRenderingMethod; unknown values fall
        /// to the pressure case. Each renderer only fills the element's list, and the caller adds
        /// that list to the canvas.
        /// </summary>
        private void StrokeReRender(StrokeNode node, WAInkCanvas canvas)
        {

            // The pressure method falls back to the Bezier path for command strokes. The speed
            // method draws as the pressure method.
            switch (StrokeRenderingMethod)
            {
                case StrokeRenderingMethod.EVRITRA_BEZIER:
                    StrokeReRender_WindowsBezier(node, canvas);
                    break;
                case StrokeRenderingMethod.EVRITRA_SPEED:
                    StrokeReRender_EvritraSpeed(node, canvas);
                    break;
                case StrokeRenderingMethod.EVRITRA_PRESSURE:
                default:
                    if (!this.IsInterpretedAsCommand)
                    {
                        StrokeReRender_EvritraPressure(node, canvas);
                    }
                    else
                    {
                        StrokeReRender_WindowsBezier(node, canvas);
                    }
                    break;

            }

        }

        /// <summary>
        /// Fits the stroke through the shared ink builder and draws the returned Bezier segments as
        /// one cached geometry. The trace collected in wpfbezierlog is logged only when building
        /// the stroke fails or is skipped.
        /// </summary>
        private void StrokeReRender_WindowsBezier(StrokeNode node, WAInkCanvas canvas)
        {
            string wpfbezierlog="";
            Stroke stroke = node.GetStroke();
            wpfbezierlog += "is stroke null? " + (null == stroke) + "; ";

            System.Windows.Media.Color strokeColor = System.Windows.Media.Colors.Black;
            DashStyle strokeStyle = DashStyles.Solid;
            // Command strokes are red and dashed. The 4, 4 pattern gives dashes and gaps each four
            // pen thicknesses long, since WPF measures dash lengths in units of the thickness.
            if (IsInterpretedAsCommand)
            {
                strokeColor = System.Windows.Media.Colors.Red;
                double[] dashArray =
                    {
                    4, 4, 
                        };
                strokeStyle = new DashStyle(dashArray, 0);
            }
            else
            {

                strokeColor = StructConvertLayer.ColorMetroConvert(stroke.pen.RGBcolor);
            }

            Pen pen = new Pen();
            pen.Brush = new SolidColorBrush(strokeColor);
            pen.LineJoin = PenLineJoin.Round;
            pen.StartLineCap = PenLineCap.Round;
            pen.EndLineCap = PenLineCap.Round;
            pen.Thickness = stroke.pen.LineWidth;
            pen.DashStyle = strokeStyle;

            List<Point1> points = new List<Point1>();
			
			wpfbezierlog += "stroke.StrokePoints count: " + stroke.StrokePoints.Count + "; ";
            // The builder works in absolute coordinates; the shift into canvas coordinates is
            // applied to the returned segments.
            foreach (StrokePoint sp in stroke.StrokePoints)
            {
                points.Add(new Point1(sp.X, sp.Y));
            }

            wpfbezierlog += "points.Count: " + points.Count + "; ";
            Windows.UI.Input.Inking.InkStroke inkStroke = null;

            bool sostatus = false;
            try
            {
                // With fewer than two points no stroke is built. The return leaves no visual, and
                // the finally block logs the trace.
                if (points.Count <= 1)
                {
                    DesktopLogger.WriteLine("Error!: This stroke node (" + node + ") has not enough points (" + points.Count + ")! Not rendering this stroke!",new Exception("This is a dummy exception, but the Message is an issue.  Points will not generate a Stroke! "));
                    sostatus = true;
                    return;
                }
                
                inkStroke = s_inkStrokeBuilder.CreateStroke(points);
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Exception calling s_inkStrokeBuilder.CreateStroke", ex);
                sostatus = true;
                // Initialization failures are rethrown after the trace is logged; any other
                // failure ends the render with no visual.
                if (ex.Message.IndexOf("Initialization failure", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Don't mask Initialization Exceptions.
                    DesktopLogger.WriteLine("Initialization Exception - rethrow!");
                    throw;
                }
                return;
            }
            finally
            {
                if (sostatus == true)
                {
                    DesktopLogger.WriteLine("Create Stroke Log: " + wpfbezierlog, new Exception("dummy exception.  Needed to log out the results of the path of Create Stroke Logging"));
                }
            }

            

            IReadOnlyList<Windows.UI.Input.Inking.InkStrokeRenderingSegment> renderingSegments;
            try
            {
                renderingSegments = inkStroke.GetRenderingSegments();
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Exception calling inkStroke.GetRenderingSegments", ex);
                return;
            }

            // An empty segment list is logged at verbose level and draws nothing.
            if (renderingSegments.Count <= 0)
            {
                DesktopLogger.WriteLine("Error!: renderingSegments count is " + renderingSegments.Count + ". Not rendering this stroke!", DesktopLogger.DEBUG_LEVEL.VERBOSE);
                return;
            }

			List<WPFPoint> BezierPoints = new List<WPFPoint>();
            // The first segment gives only the start point. Each later one adds its two control
            // points and its end point, which PolyBezierTo reads in threes: four segments give a
            // start point plus nine points, forming three curves.
            Point1 startPosition = renderingSegments.First().Position;

			for (int i = 1; i < renderingSegments.Count; i++) // start the loop at 1 because the first point is captured in startPosition.
			{
				BezierPoints.Add(new WPFPoint(ConvertXToRelative(renderingSegments[i].BezierControlPoint1.X, canvas), ConvertYToRelative(renderingSegments[i].BezierControlPoint1.Y, canvas)));
				BezierPoints.Add(new WPFPoint(ConvertXToRelative(renderingSegments[i].BezierControlPoint2.X, canvas), ConvertYToRelative(renderingSegments[i].BezierControlPoint2.Y, canvas)));
				BezierPoints.Add(new WPFPoint(ConvertXToRelative(renderingSegments[i].Position.X, canvas), ConvertYToRelative(renderingSegments[i].Position.Y, canvas)));
			}

            DrawingVisual visual = new DrawingVisual();
            DrawingContext dc = visual.RenderOpen();
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext sgc = geometry.Open())
            {
                sgc.BeginFigure(new WPFPoint(ConvertXToRelative(startPosition.X, canvas), ConvertYToRelative(startPosition.Y, canvas)), // start point
                                false, // is filled
                                false); // is closed

                sgc.PolyBezierTo(
                        BezierPoints,
                        true, // is stroked
                        true); // is smooth join
            }
            // Freezing makes the geometry read-only, and BitmapCache has WPF render the visual to
            // a bitmap and reuse it.
            geometry.Freeze();
            dc.DrawGeometry(null, pen, geometry);
            // Closing the context commits the drawing to the visual.
            dc.Close();
            visual.CacheMode = new BitmapCache();
            m_DrawingElementList.Add(visual);
        }

        private void StrokeReRender_EvritraSpeed(StrokeNode node, WAInkCanvas canvas)
        {
            // The speed method is no longer used: such strokes are drawn with the pressure
            // method (the canvas records no point times to take a speed from).
            StrokeReRender_EvritraPressure(node, canvas);
        }

        /// <summary>
        /// Redraws a whole stroke as pressure-scaled straight segments into the element's list
        /// only, without touching the canvas. It resets the shared cursor and replaces the template
        /// pen. A stroke with no points returns at once, and a single point draws nothing.
        /// </summary>
        private void StrokeReRender_EvritraPressure(StrokeNode node, WAInkCanvas canvas)
        {
            Stroke stroke = node.GetStroke();
            if (stroke.getPointCount() < 1)
            {
                return;
            }
            m_previousPoint = new Point();
            m_currentPoint = new Point();


            System.Windows.Media.Color strokeColor = Colors.Black; // shoud never actually be black...
            DashStyle strokeStyle = DashStyles.Solid;
            // Same command styling as the Bezier path: red with a 4, 4 dash.
            if (IsInterpretedAsCommand)
            {
                strokeColor = Colors.Red;
                double[] dashArray =
                    {
                    4, 4, 
                        };
                strokeStyle = new DashStyle(dashArray, 0);
            }
            else
            {
				strokeColor = StructConvertLayer.ColorMetroConvert(stroke.pen.RGBcolor);
            }

            m_currentPen = new Pen();
            m_currentPen.Brush = new SolidColorBrush(strokeColor);
            m_currentPen.LineJoin = PenLineJoin.Round;
            m_currentPen.StartLineCap = PenLineCap.Round;
            m_currentPen.EndLineCap = PenLineCap.Round;
            m_currentPen.Thickness = stroke.pen.LineWidth;
            m_currentPen.DashStyle = strokeStyle;
            List<StrokePoint> points = stroke.StrokePoints;

            for (int i = 0; i < points.Count; i++)
            {
                StrokePoint current = points[i];
                m_currentPoint.X = ConvertXToRelative(current.X, canvas);
                m_currentPoint.Y = ConvertYToRelative(current.Y, canvas);
                m_currentPressure = current.Pressure;

                if (i > 0)
                {
                    RenderStrokeSegment_EvritraPressure();
                }
                m_previousPoint.X = m_currentPoint.X;
                m_previousPoint.Y = m_currentPoint.Y;
                m_previousPressure = m_currentPressure;
            }
        }


        /// <summary>
        /// Draws one straight line from the previous point to the current one, with the thickness
        /// scaled by the mean of their two pressures: width 2 with pressures 0.4 and 0.8 gives 2 ×
        /// 1.2 / 2 = 1.2. The pen is cloned so the template keeps its base width. The visual is
        /// returned so live callers can add it to the canvas.
        /// </summary>
        private DrawingVisual RenderStrokeSegment_EvritraPressure()
        {
            DrawingVisual visual = new DrawingVisual();
            Pen pen = m_currentPen.Clone();
            pen.Thickness = pen.Thickness * (m_currentPressure + m_previousPressure) / 2;

            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawLine(
                    pen,
                    m_previousPoint,
                    m_currentPoint
                    );
            }
            m_DrawingElementList.Add(visual);
            return visual;
        }
    }

}
