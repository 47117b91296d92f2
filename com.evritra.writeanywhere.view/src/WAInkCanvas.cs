/*
 * Turns pen, finger and mouse events into strokes for a stroke builder and draws the resulting
 * stroke nodes, or draws a dashed crop rectangle instead while crop mode is on. The constructor
 * registers the canvas with both the page controller and the stroke builder, and Dispose
 * unregisters it. processDown, processMove and processUp either track the crop rectangle or call
 * StartStroke, AddStrokePoint and EndStroke. The observer callbacks pass each StrokeNode, and
 * sometimes its InkWord parent, to the renderers of the WAVisualHost child. Background and border
 * colours, border thickness and background opacity are read from settings once in the static
 * constructor and shared by every instance.
 */
using System;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.gesture;
using com.evritra.utilities;
using System.Collections.Generic;
using com.evritra.rallazo.pil.model;
using System.Threading;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows.Threading;
using System.IO;

#pragma warning disable CS1587 // XML comment is not placed on a valid language element
namespace com.evritra.writeanywhere.view
#pragma warning restore CS1587 // XML comment is not placed on a valid language element
{
    public class WAInkCanvas : Canvas, PageUpdateObserver, IDisposable
    {
        /// <summary>
        /// Set by WirePenSDK and set back to null by Dispose, which is what makes a second Dispose
        /// do nothing.
        /// </summary>
        private PageController m_controller;
        private StrokeBuilder m_strokeBuilder;
        /// <summary>
        /// PageCleared replaces this with a new host, so references to the old host or its
        /// renderers go stale after a clear.
        /// </summary>
        private WAVisualHost m_visualHost;

        //Border to the edge of the canvas
        private Border mCanvasBorder;
        
        //Textblock to display message if the canvas is blank
        public TextBlock CanvasblankMessage;

        public Border BorderGraphic
        {
            get
            {
                return mCanvasBorder;
            }
        }
        /// <summary>
        /// ReadSettings fills these once, when the type is first used, and every canvas shares the
        /// same brush objects. Settings changed after that do not reach any canvas.
        /// </summary>
        static private Brush sSettingBackgroundBrush;
        static private double sCanvasBackgroundOpacity;
        static private Brush sSettingBorderBrush;
        static private Thickness sCanvasBorderThickness;
        /// <summary>
        /// This is the only static that is fixed here rather than read from settings.
        /// </summary>
        static private double sCanvasBorderOpacity = 0.1;

        /// <summary>
        /// static constructor to initialize resorces for static members
        /// </summary>
        static WAInkCanvas()
        {
            ReadSettings();
        }
        
        public WAInkCanvas(PageController controller, StrokeBuilder strokebuilder)
        {
            if (controller == null || strokebuilder == null)
            {
                throw new ArgumentNullException();
            }
            WirePenSDK(controller, strokebuilder);

            m_visualHost = new WAVisualHost();

            Children.Add(m_visualHost);

            Background = sSettingBackgroundBrush;
            // Background is the shared static brush, so this sets the opacity on the brush that
            // every canvas uses. Each constructor writes the same value.
            Background.Opacity = sCanvasBackgroundOpacity;
            
            mCanvasBorder = new Border();
            mCanvasBorder.BorderBrush = sSettingBorderBrush;
            mCanvasBorder.BorderThickness = sCanvasBorderThickness;
            mCanvasBorder.Opacity = sCanvasBorderOpacity;
            // A Canvas does not stretch its children, so the border's Width and Height are bound
            // one-way to the canvas's actual size and follow it through every layout pass.
            Binding binding = new Binding();
            binding.Path = new PropertyPath("ActualWidth");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            mCanvasBorder.SetBinding(WidthProperty, binding);
            Binding height_binding = new Binding();
            height_binding.Path = new PropertyPath("ActualHeight");
            height_binding.Source = this;
            height_binding.Mode = BindingMode.OneWay;
            mCanvasBorder.SetBinding(HeightProperty, height_binding);
            Children.Add(mCanvasBorder);


            //Crop Rectangle
            var dashes = new System.Windows.Media.DoubleCollection();
            // WPF reads StrokeDashArray in multiples of StrokeThickness, so this draws 4 units on
            // and 6 units off.
            dashes.Add(4);
            dashes.Add(6);

            // The rectangle is only built here. processDown adds it to Children on the first crop
            // press, and processUp removes it again.
            m_CropRectangle = new Rectangle();
            m_CropRectangle.StrokeDashArray = dashes;
            m_CropRectangle.Stroke = new SolidColorBrush(Color.FromRgb(255, 0, 0));
            Canvas.SetLeft(m_CropRectangle, 0);
            Canvas.SetTop(m_CropRectangle, 0);
            
            m_CropStartPoint = new Point();

        }

        ~WAInkCanvas()
        {
            Dispose();
        }

        /// <summary>
        /// Registers with SynchronizationContext.Current of the calling thread, which is null on a
        /// thread that has none. Calling this again overwrites the stored pair without
        /// unregistering the earlier ones.
        /// </summary>
        public void WirePenSDK(PageController controller, StrokeBuilder strokebuilder)
        {
            m_controller = controller;
            m_strokeBuilder = strokebuilder;
            m_controller.RegisterObserver(this, SynchronizationContext.Current);
            m_strokeBuilder.RegisterPageUpdateObserver(this);
        }
        /// <summary>
        /// Acts on the arguments rather than the stored fields. The stroke builder's unregister
        /// call takes no observer.
        /// </summary>
        public void UnWirePenSDK(PageController controller, StrokeBuilder strokebuilder)
        {
            controller.UnRegisterObserver(this);
            strokebuilder.UnRegisterPageUpdateObserver();
        }

        private bool m_gesturesEnabled = true;
#region Interface

        /// <summary>
        /// Read only in processDown, so changing it mid-stroke affects the next stroke, not the
        /// current one.
        /// </summary>
        private bool m_eraserMode;
        public bool EraserMode
        {
            get
            {
                return m_eraserMode;
            }

            set
            {
                m_eraserMode = value;
            }
        }

        /// <summary>
        /// Only matters when the pen button is pressed at pen-down.
        /// </summary>
        public bool GesturesEnabled
        {
            get
            {
                return m_gesturesEnabled;
            }

            set
            {
                m_gesturesEnabled = value;
            }
        }

        private Rectangle m_CropRectangle;
        private Point m_CropStartPoint;
        private bool m_CropMode;
        /// <summary>
        /// processUp clears this after one drag, so it has to be set again for each crop.
        /// </summary>
        public bool CropMode
        {
            get
            {
                return m_CropMode;
            }

            set
            {
                m_CropMode = value;
            }
        }
        /// <summary>
        /// Built from the rectangle's canvas position and size. Before the first crop press, Width
        /// and Height are still the Rectangle default of NaN. After processUp they keep the last
        /// drag's values.
        /// </summary>
        public Rect CropRect
        {
            get
            {
                double x = Canvas.GetLeft(m_CropRectangle);
                double y = Canvas.GetTop(m_CropRectangle);
                return new Rect(x, y, m_CropRectangle.Width, m_CropRectangle.Height);
            }
        }


        public WAVisualHost WAVisualHost
        {
            get
            {
                return m_visualHost;
            }
        }

        /// <summary>
        /// Show a blank canvas message
        /// </summary>
        public void ShowBlankCanvasMessage()
        {
            //Lazy Initialization
            if(CanvasblankMessage == null)
            {
                // Created only when the field is null and then reused. HideBlankCanvasMessage sets
                // the field to null, so the next Show builds a new TextBlock.
                CanvasblankMessage = new TextBlock();
                CanvasblankMessage.FontSize = 35;
                CanvasblankMessage.FontWeight = FontWeights.Bold;
                CanvasblankMessage.Foreground = new SolidColorBrush(Colors.Black);
                CanvasblankMessage.HorizontalAlignment = HorizontalAlignment.Center;
                CanvasblankMessage.VerticalAlignment = VerticalAlignment.Center;
                CanvasblankMessage.TextAlignment = TextAlignment.Center;
                CanvasblankMessage.Opacity = 1;
                CanvasblankMessage.Inlines.Add(com.evritra.utilities.Resources.Strings.Resource.CanvasBlankMessage1);
                CanvasblankMessage.Inlines.Add("\n");
                CanvasblankMessage.Inlines.Add(com.evritra.utilities.Resources.Strings.Resource.CanvasBlankMessage2);
                CanvasblankMessage.Visibility = Visibility.Visible;
            }

            // As the border's child, the text is centred in an area bound to the canvas size.
            mCanvasBorder.Child = CanvasblankMessage;
        }

        /// <summary>
        /// Hide the message
        /// </summary>
        public void HideBlankCanvasMessage()
        {
            // The hidden TextBlock stays as the border's child until a later Show replaces it.
            if(CanvasblankMessage != null)
            {
                CanvasblankMessage.Visibility = Visibility.Hidden;
                CanvasblankMessage = null;
            }
        }


        public async void processDown(MotionEvent e)
        {
            // Pen, finger (the host passes finger input only in finger mode) and mouse are
            // handled here. Any other SourceType is ignored, and processMove and processUp do the
            // same.
            if((e.InputSource != MotionEvent.SourceType.pen) && (e.InputSource != MotionEvent.SourceType.FINGER) && (e.InputSource != MotionEvent.SourceType.mouse ))
            {
                return;
            }

            // On press in crop mode, the rectangle is anchored at the event point with zero size.
            // It is added to Children only if it is not already there.
            if (m_CropMode)
            {
                  m_CropStartPoint.X = e.X;
                  m_CropStartPoint.Y = e.Y;
                  Canvas.SetLeft(m_CropRectangle, m_CropStartPoint.X);
                  Canvas.SetTop(m_CropRectangle, m_CropStartPoint.Y);
                  m_CropRectangle.Width = 0;
                  m_CropRectangle.Height = 0;
                  if (!Children.Contains(m_CropRectangle))
                  {
                      Children.Add(m_CropRectangle);
                  }
            }
            else
            {
                InputMode inputMode = com.evritra.rallazo.pil.model.Settings.GetInstance().InputPenMode;

                // Mode is chosen in this order. With the pen button pressed and gestures enabled,
                // the stroke is a gesture. Otherwise eraser mode off gives ink and hides the blank
                // message, and eraser mode on gives eraser. For example, a button press with
                // gestures disabled and eraser mode off gives ink.
                if (e.PenButtonPressed && m_gesturesEnabled)
                {
                    inputMode = (InputMode)InputMode.isGestureInput;
                }
                else if(!m_eraserMode)
                {
                    inputMode = (InputMode)InputMode.isInkInput;

                    //Hide the canvas blank message
                    HideBlankCanvasMessage(); 
                }
                else
                {
                    inputMode = (InputMode)InputMode.isEraserInput;
                }

                StrokePoint point = new StrokePoint(e.X, e.Y, e.Pressure);
                if (this.m_strokeBuilder != null)
                {
                    // A press while a stroke is already being built is ignored, so the first
                    // stroke keeps its mode.
                    if (this.m_strokeBuilder.IsBuilding == false)
                        this.m_strokeBuilder.StartStroke(e.InputSource, inputMode, point);
                }
            }
        }

        public async void processMove(MotionEvent e)
        {
            if ((e.InputSource != MotionEvent.SourceType.pen) && (e.InputSource != MotionEvent.SourceType.FINGER) && (e.InputSource != MotionEvent.SourceType.mouse))
            {
                return;
            }           

            if (m_CropMode)
            {
                // Keeps the size non-negative by moving the anchor to the smaller coordinate.
                // Start (100,50) and move to (60,80) gives left 60, width 40, top 50, height 30.
                if (e.X >= m_CropStartPoint.X)
                {
                    m_CropRectangle.Width = (e.X - m_CropStartPoint.X);
                    Canvas.SetLeft(m_CropRectangle, m_CropStartPoint.X);
                }
                else
                {
                      m_CropRectangle.Width = (m_CropStartPoint.X - e.X);
                      Canvas.SetLeft(m_CropRectangle, e.X);
                }
                if (e.Y >= m_CropStartPoint.Y)
                {
                    m_CropRectangle.Height = (e.Y - m_CropStartPoint.Y);
                    Canvas.SetTop(m_CropRectangle, m_CropStartPoint.Y);
                }
                else
                {
                    m_CropRectangle.Height = (m_CropStartPoint.Y - e.Y);
                    Canvas.SetTop(m_CropRectangle, e.Y);
                }
            }
            else
            {
                StrokePoint point = new StrokePoint(e.X, e.Y, e.Pressure);
                // Moves with no stroke in progress, for example a hover or a move after a skipped
                // press, only write a debug log line.
                if (this.m_strokeBuilder != null && this.m_strokeBuilder.IsBuilding == true)
                    this.m_strokeBuilder.AddStrokePoint(point);
                else
                {
                    string strDebug = "";
                    if (m_strokeBuilder == null)
                        strDebug += "mStrokeBuilder is Null";
                    else
                        strDebug += "mStrokeBuilder is not Building";
                    DesktopLogger.WriteLine(strDebug, DesktopLogger.DEBUG_LEVEL.DEBUG);
                }
            }


        }

        public async void processUp(MotionEvent e)
        {
            if ((e.InputSource != MotionEvent.SourceType.pen) && (e.InputSource != MotionEvent.SourceType.FINGER) && (e.InputSource != MotionEvent.SourceType.mouse))
            {
                return;
            }

            // Ends crop mode and removes the rectangle. Its position and size stay, so CropRect
            // still reports the last drag.
            if (m_CropMode)
            {
                m_CropMode = false;
                Children.Remove(m_CropRectangle);
            }
            else
            {
                StrokePoint point = new StrokePoint(e.X, e.Y, e.Pressure);

                if (this.m_strokeBuilder != null)
                {
                    // EndStroke is called only while a stroke is being built, which matches the
                    // guard on StartStroke in processDown.
                    if (this.m_strokeBuilder.IsBuilding == true)
                        this.m_strokeBuilder.EndStroke(point);
                }
            }
        }

        public void NotifyStrokeIsBeingRecognizedForCommand(StrokeNode node)
        {
            m_visualHost.InkRenderer.NotifyStrokesAreInterpretedAsCommand(node, this);
        }

        public void NotifyStrokeIsInterpretedAsInk(StrokeNode node)
        {
            m_visualHost.InkRenderer.NotifyStrokesAreInterpretedAsInk(node, this);

        }

        /// <summary>
        /// Each node goes to the ink renderer. Only the parent of the first node is checked, and if
        /// it is an InkWord the word goes to the textbox renderer with the gesture. An empty list
        /// changes nothing.
        /// </summary>
        public void NotifyStrokesAreInterpretedAsCommand(List<StrokeNode> nodelist, GestureType gesture)
        {
            foreach (StrokeNode node in nodelist)
            {
                m_visualHost.InkRenderer.NotifyStrokesAreInterpretedAsCommand(node, this);
            }

            if(nodelist.Count > 0)
            {
                InkWord word = nodelist[0].GetParent() as InkWord;
                if(word != null)
                {
                    m_visualHost.TextboxRenderer.NotifyWordIsInterpretedAsCommand(word, this, gesture);
                }
            }           
        }

        public void NotifyStrokesAreInterpretedAsInk(List<StrokeNode> nodelist)
        {
            foreach (StrokeNode node in nodelist)
            {
                m_visualHost.InkRenderer.NotifyStrokesAreInterpretedAsInk(node, this);
            }

            // Mirrors the command case: only the first node's parent is checked, and it must be an
            // InkWord.
            if (nodelist.Count > 0)
            {
                InkWord word = nodelist[0].GetParent() as InkWord;
                if (word != null)
                {
                    m_visualHost.TextboxRenderer.NotifyWordIsInterpretedAsInk(word, this);
                }
            }
       
        }

        public async void NodeUpdated(List<Node> nodelist)
        {
            // Only StrokeNode entries are drawn, and nodes of any other type are skipped. The same
            // filter applies in NodeAdded and NodeRemoved.
            foreach (Node node in nodelist)
            {
                if (node is StrokeNode)
                {
                    m_visualHost.InkRenderer.UpdateGraphicElement(node, this);
                }
            }
        }

        public async void NodeAdded(List<Node> nodelist)
        {
            foreach (Node node in nodelist)
            {
                if (node is StrokeNode)
                {
                    m_visualHost.InkRenderer.AddGraphicElement(node, this);
                }
            }
        }

        public async void NodeRemoved(List<Node> nodelist)
        {
            foreach (Node node in nodelist)
            {
                if (node is StrokeNode)
                {
                    m_visualHost.InkRenderer.RemoveGraphicElement(node, this);
                }
            }
        }

        /// <summary>
        /// Clears every renderer against this canvas, then swaps in a new host, so the WAVisualHost
        /// property returns a different object afterwards.
        /// </summary>
        public async void PageCleared()
        {
            m_visualHost.Clear(this);
            this.Children.Remove(m_visualHost);

            // The interpretation of the ink is the recognizer's, which the page controller resets
            // when it clears or sets the page; the view keeps none beyond the renderers cleared above.
            m_visualHost = new WAVisualHost();
            // The new host is added after the border, so with equal ZIndex it is drawn above the
            // border and any message in it.
            Children.Add(m_visualHost);
        }

        /// <summary>
        /// These observer callbacks take no action in this canvas.
        /// </summary>
        public void SetPageComplete()
        {

        }
        public void PageLocked()
        {

        }
        public void PageUnLocked()
        {

        }

        /// <summary>
        /// Stops the page and stroke notifications to this canvas; the controller and the stroke
        /// builder hold it until then. A second call does nothing.
        /// </summary>
        public void Dispose()
        {
            // Unregisters using the stored controller and stroke builder. m_strokeBuilder is not
            // cleared.
            if (m_controller != null)
            {
                UnWirePenSDK(m_controller, m_strokeBuilder);
                m_controller = null;
            }
        }

        #endregion
        #region singleton

        /// <summary>
        /// Empty, missing or invalid colour strings fall back to White for the background and Green
        /// for the border. Any exception while reading thickness or opacity falls back to 1 and 0.2. The
        /// thickness is applied equally to all four sides.
        /// </summary>
        private static void ReadSettings()
        {
            Color canvasBackgroundColor = Colors.White;
            String backgroundColor = com.evritra.writeanywhere.Settings.SettingsManager.Instance.Get<string>(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.SettingsCanvasBackgroundColorString);
            if (!string.IsNullOrEmpty(backgroundColor))
            {
                try
                {
                    // ColorConverter accepts colour names and hex forms such as "#FF0000". It
                    // throws on other text, which lands in the catch.
                    canvasBackgroundColor = (Color)ColorConverter.ConvertFromString(backgroundColor);
                }
                catch (Exception)
                {
                    canvasBackgroundColor = Colors.White;
                }
            }
            else//set to typical white
            {
                canvasBackgroundColor = Colors.White;
            }
            sSettingBackgroundBrush = new SolidColorBrush(canvasBackgroundColor);

            Color canvas_border_color = Colors.Green;
            String border_color = com.evritra.writeanywhere.Settings.SettingsManager.Instance.Get<string>(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.SettingsCanvasBorderColorString);
            if (!string.IsNullOrEmpty(border_color))
            {
                try
                {
                    canvas_border_color = (Color)ColorConverter.ConvertFromString(border_color);
                }
                catch (Exception)
                {
                    canvas_border_color = Colors.Green;
                }
            }
            else//set to Green
            {
                canvas_border_color = Colors.Green;
            }
            sSettingBorderBrush = new SolidColorBrush(canvas_border_color);

            try
            {
                double border_thickness = com.evritra.writeanywhere.Settings.SettingsManager.Instance.Get<double>(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.SettingsCanvasBorderThickness);
                // A single value gives all four sides the same thickness. For example, 2 becomes
                // 2,2,2,2.
                sCanvasBorderThickness = new Thickness(border_thickness);
            }
            catch (Exception e)
            {
                sCanvasBorderThickness = new Thickness(1);
            }

            try
            {
                // No range check is made, and the constructor assigns this value directly to the
                // background brush's Opacity.
                sCanvasBackgroundOpacity = com.evritra.writeanywhere.Settings.SettingsManager.Instance.Get<double>(com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.SettingsCanvasBackgroundOpacity);
            }
            catch (Exception e)
            {
                //set to default opacity;
                sCanvasBackgroundOpacity = 0.2;
            }
        }
        #endregion
    }
}
