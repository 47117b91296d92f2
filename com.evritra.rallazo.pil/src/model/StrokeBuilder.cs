using System;
using System.Collections.Generic;

using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.controller_engine;
using System.Timers;

namespace com.evritra.rallazo.pil.model
{
    /// <summary>
    /// Turns a start/add/end sequence of points into one stroke, tells the page observer about the
    /// live node, and on end raises the event matching the input mode.
    /// </summary>
    public class StrokeBuilder
    {
        /// <summary>
        /// Occurs when [ink stroke collected].
        /// </summary>
        public event StrokeCollectedDelegate InkStrokeCollected;

        /// <summary>
        /// Occurs when [command stroke collected].
        /// </summary>
        public event StrokeCollectedDelegate CommandStrokeCollected;

        public event StrokeCollectedDelegate OnErase;
        public event StrokeCollectedDelegate EndErase;

        /// <summary>
        /// A flag for whether or not the stroke builder 
        /// is currently building a stroke.
        /// </summary>
        private bool m_isBuilding;
        
        /// <summary>
        /// the real stroke data
        /// </summary>
        private Stroke m_stroke;

        /// <summary>
        /// The stroke node is really the storage device for what will appear on the screen
        /// The NPath is the path that actually gets rendered
        /// </summary>
        private StrokeNode m_strokeNode;

        // member variable for inking and erasing
        private InputMode m_inputMode = InputMode.Ink;

        // member variable for cache the value of customizedProperty
        private string m_customizedProperty;

        private PageUpdateObserver m_PageUpdateObserver;

        // the list of StrokeNode that will be passed to m_PageupdateObserver
        private List<Node> m_nodelist;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public StrokeBuilder()
        {
            m_isBuilding = false;
        }

        public void RegisterPageUpdateObserver(PageUpdateObserver observer)
        {
            m_PageUpdateObserver = observer;
        }

        public void UnRegisterPageUpdateObserver()
        {
            m_PageUpdateObserver = null;
        }

        /// <summary>
        /// Begins building a stroke.
        /// </summary>
        /// <param name="source">The input source of the stroke.</param>
        /// <param name="mode">The input mode of the stroke.</param>
        /// <param name="strokePoint">The first point of the stroke.</param>
        public void StartStroke(MotionEvent.SourceType source, InputMode mode, StrokePoint strokePoint)
        {

            // A second StartStroke while building is ignored, keeping the current stroke.
            if (m_isBuilding == false)
            {
                // Flag that a stroke is being built.
                this.m_isBuilding = true;

                // Instantiate a new stroke.
                m_stroke = new Stroke();

                // Add the start point.
                m_stroke.AddStrokePoint(strokePoint);

                // Set the source of the stroke.
                m_stroke.InputSource = source;

                m_stroke.InputMode = mode;
                // Cached so the builder can dispatch by mode at EndStroke.
                m_inputMode = m_stroke.InputMode;

                // Set up the pen.
                if (mode == InputMode.Ink)
                {
                    m_stroke.pen = Settings.GetInstance().GetCurrentPen();
                }
                else if (mode == InputMode.Command)
                {
                    m_stroke.pen = Settings.GetInstance().CommandPen;
                }
                else if (mode == InputMode.PixelEraser)
                {
                    m_stroke.pen = Settings.GetInstance().EraserPen;
                }

                // Instantiate a stroke node with the incomplete stroke.
                m_strokeNode = new StrokeNode(m_stroke, false);

                // Flag the StrokeNode as building.`
                m_strokeNode.SetBuildingState(true);

                m_nodelist = new List<Node>();
                // The same list instance is passed to NodeAdded, NodeUpdated and NodeRemoved, so
                // the observer sees one node for the whole stroke.
                m_nodelist.Add(m_strokeNode);
                if (m_PageUpdateObserver != null)
                {
                    m_PageUpdateObserver.NodeAdded(m_nodelist);
                }
            }
        }

        /// <summary>
        /// Continue building a stroke.
        /// </summary>
        /// <param name="strokePoint">The next point of the stroke.</param>
        public bool AddStrokePoint(StrokePoint strokePoint)
        {
            bool updated = false;
            // Points given while not building are dropped, and the method returns false.
            if (m_isBuilding == true)
            {
                // intermediate stroke data will be used to call nativeSketcher to process, which may not the complete stroke data. 
                // for example finger may be not release the mobile surface even though the erase completes. we need the intermediate
                // stroke to clear the erased objects during the erasing process.
                m_stroke.AddStrokePoint(strokePoint);
                m_strokeNode.updateGeometry();
                updated = true;

                // call render engine to update canvas
                if (m_PageUpdateObserver != null)
                {
                    m_PageUpdateObserver.NodeUpdated(m_nodelist);
                }

                // if it is a height eraser, it just only sketch the intermediate stroke before release the mobile surface
                // in free ink and command mode, we don't need the intermediate stroke to be sketched.
                if (m_inputMode == InputMode.StrokeEraser || m_inputMode == InputMode.PixelEraser)
                {
                    // Reads the event into a local first, so a handler removed on another thread
                    // between the null check and the call does not cause a null dereference.
                    StrokeCollectedDelegate oOnErase = OnErase;
                    if (oOnErase != null)
                    {
                        oOnErase(m_strokeNode);
                    }
                }
            }

            return updated;
        }

        public void EndStroke(StrokePoint sp)
        {
            {
                // The end point goes through AddStrokePoint, so it is ignored if no stroke is
                // being built. m_stroke stays set from the previous stroke, so the end events
                // also wait for m_isBuilding.
                AddStrokePoint(sp);

                if (m_isBuilding && m_stroke != null)
                {
                    // apply gausian filter after the stroke complete if needed
                    if (Settings.GetInstance().StrokeApplyFilterFlag == true)
                    {
                        // Smoothing runs before the completed node is created, so listeners get
                        // the filtered stroke.
                        m_stroke.applyFilter(Filter.GAUSSIAN_5);
                    }

                    // Create a stroke from the points.
                    StrokeNode tmp = new StrokeNode(m_stroke, true);

                    // Let the builder finish.
                    StrokeCollectedDelegate oInkStrokeCollected = this.InkStrokeCollected;
                    StrokeCollectedDelegate oCommandStrokeCollected = this.CommandStrokeCollected;
                    StrokeCollectedDelegate oEndErase = this.EndErase;

                    if (m_inputMode == InputMode.Ink)
                    {
                        if (oInkStrokeCollected != null)
                        {
                            oInkStrokeCollected(tmp);
                        }
                    }
                    else if (m_inputMode == InputMode.Command)
                    {
                        if (oCommandStrokeCollected != null)
                        {
                            oCommandStrokeCollected(tmp);
                        }
                    }
                    else if (m_inputMode == InputMode.StrokeEraser || m_inputMode == InputMode.PixelEraser)
                    {
                        if (m_PageUpdateObserver != null && Settings.GetInstance().DoesNotHaveLeadingQuote)
                        {
                            m_PageUpdateObserver.NodeRemoved(m_nodelist);
                        }
                        if (oEndErase != null)
                        {
                            oEndErase(m_strokeNode);
                        }
                    }
                    else
                    {
                        //do nothing.
                    }

                    // Building ends only when m_stroke is not null. Before the first StartStroke,
                    // EndStroke does nothing.
                    this.m_isBuilding = false;

                    // Flag the StrokeNode building state to false
                    m_strokeNode.SetBuildingState(false);
                }
            }
        }

        /// <summary>
        /// Gets the stroke node that the StrokeBuilder has been adding points
        /// to so that a renderer can pull the stroke before it is completed.
        /// </summary>
        /// <returns>The original stroke node with m_stroke replaced with the new one.</returns>
        public StrokeNode GetCurrentPointsAsStroke(bool asFakeCompleteStroke = true)
        {
            // The default returns a fresh node marked complete and throws if nothing is being
            // built. The other path switches the mode to Ink as a side effect.
            if (asFakeCompleteStroke)
            {
                if (m_isBuilding == false)
                {
                    throw new InvalidOperationException("Cannot GetCurrentPointsAsStroke if the stroke is not building");
                }

                return new StrokeNode(this.m_stroke, true);
            }
            else
            {
                this.InputMode = InputMode.Ink;
                return m_strokeNode;
            }
        }

        /// <summary>
        /// Determines whether the StrokeBuilder is currently 
        /// building a stroke.
        /// </summary>
        public bool IsBuilding
        {
            get
            {
                return this.m_isBuilding;
            }
        }

        /// <summary>
        /// Set weather the stroke is a command stroke or a ink stroke.
        /// </summary>
        public InputMode InputMode
        {
            get
            {
                return m_inputMode;
            }

            set
            {
                m_inputMode = value;
                // Passes the mode to the current stroke, if one has been started.
                if (m_stroke != null)
                    m_stroke.InputMode = m_inputMode;
            }
        }


        /// <summary>
        /// Set the customized property of the stroke.
        /// </summary>
        public string CustomizedProperty
        {
            get
            {
                return m_customizedProperty;
            }

            set
            {
                m_customizedProperty = value;
                // Passed to the current stroke, if one has been started, as with InputMode.
                if (m_stroke != null)
                    m_stroke.CustomizedProperty = m_customizedProperty;
            }
        }
    }
}
