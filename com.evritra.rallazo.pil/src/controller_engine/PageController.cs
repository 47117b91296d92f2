/*
 * Serializes every page edit through one queue. Public methods wrap a request in a CommandMessage
 * and post it to an unbounded Dataflow BufferBlock. A single async loop, ConsumeAsync, takes one
 * message at a time, runs its handler on the thread pool and awaits it before taking the next.
 * Undoable edits go through the CommandInvoker, plain page commands execute directly, and a few
 * methods (OnErase, GetSelectedText, the Get and Is queries, the selection checks) read the
 * PageAccess model straight from the caller's thread. Consecutive stroke additions are read one
 * message ahead so only the last stroke of a burst is flagged for recognition, and results reach
 * the UI through MsgToViewThread and four events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Windows.Foundation;

using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.command_controller;
using com.evritra.rallazo.pil.recognition_controller;
using com.evritra.rallazo.pil.results;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.gesture;
using com.evritra.utilities;
using System.Globalization;

namespace com.evritra.rallazo.pil.controller_engine
{
    /// <summary>
    /// Controller the provides RALLAZO application functionality such as:
    /// <ul>
    ///     <li>Receiving ink strokes and applying gesture recognition on them</li>
    ///     <li>Instigates requests to the Recognition component to process text recognition on ink strokes </li>
    ///     <li>Receives recognition results from the Recognition component </li>
    ///     <li>Dispatches commands</li>
    ///     <li>Send page update notifications to the UI</li>
    ///     <li>Undo - Redo support</li>
    /// </ul>
    /// 
    /// PageController implements the IPageController interface which
    /// specifies the functionality provided by this controller. This lets clients (e.g. UI) reference
    /// the controller using an interface without knowning and being tied to the actual class.
    /// </summary>
    public class PageController : IPageController
    {
        /// <summary>
        /// Backing delegate for NodeSelected. SelectImpl and SelectStrokesInPolygon invoke it
        /// directly on the consumer's pool thread, without posting to m_context.
        /// </summary>
        private NodeSelectedDelegate _onNodeSelectedEvent;
        /// <summary>
        /// The custom add and remove accessors change the backing field without taking a lock.
        /// </summary>
        public event NodeSelectedDelegate NodeSelected
        {
            add
            {
                // Lock-free update: read the current delegate, build the combined one, and store
                // it only if the field still holds what was read. If another thread changed it in
                // between, CompareExchange returns that other value and the loop retries, so no
                // concurrent subscription is lost.
                NodeSelectedDelegate newDelegate, oldDelegate;
                do
                {
                    oldDelegate = this._onNodeSelectedEvent;
                    newDelegate = (NodeSelectedDelegate)Delegate.Combine(oldDelegate, value);
                } while (Interlocked.CompareExchange(ref this._onNodeSelectedEvent, newDelegate, oldDelegate) != oldDelegate);
            }
            // Same retry loop with Delegate.Remove. Removing a handler that was never added leaves
            // the delegate unchanged, and the loop then ends after one pass when no other thread
            // interferes.
            remove
            {
                NodeSelectedDelegate newDelegate, oldDelegate;
                do
                {
                    oldDelegate = this._onNodeSelectedEvent;
                    newDelegate = (NodeSelectedDelegate)Delegate.Remove(oldDelegate, value);
                } while (Interlocked.CompareExchange(ref this._onNodeSelectedEvent, newDelegate, oldDelegate) != oldDelegate);
            }
        }

        /// <summary>
        /// Raised by RecoController_NewTextRecognized inline, on whatever thread the recognizer
        /// reports on. The accessors use the same CompareExchange loop as NodeSelected.
        /// </summary>
        private TextRecognizedDelegate _onNewTextRecognizedEvent;
        public event TextRecognizedDelegate OnNewTextRecognized
        {
            add
            {
                TextRecognizedDelegate newDelegate, oldDelegate;
                do
                {
                    oldDelegate = this._onNewTextRecognizedEvent;
                    newDelegate = (TextRecognizedDelegate)Delegate.Combine(oldDelegate, value);
                } while (Interlocked.CompareExchange(ref this._onNewTextRecognizedEvent, newDelegate, oldDelegate) != oldDelegate);
            }
            remove
            {
                TextRecognizedDelegate newDelegate, oldDelegate;
                do
                {
                    oldDelegate = this._onNewTextRecognizedEvent;
                    newDelegate = (TextRecognizedDelegate)Delegate.Remove(oldDelegate, value);
                } while (Interlocked.CompareExchange(ref this._onNewTextRecognizedEvent, newDelegate, oldDelegate) != oldDelegate);
            }
        }

        /// <summary>
        /// Raised with a completed InkGesturePacket by addGestureStrokeImpl and by the
        /// gesture-cancelled handler, posted to m_context when one is held.
        /// </summary>
        private InkGestureDetectedDelegate _onNewCommandRecognizedEvent;
        public event InkGestureDetectedDelegate OnNewCommandRecognized
        {
            add
            {
                InkGestureDetectedDelegate newDelegate, oldDelegate;
                do
                {
                    oldDelegate = this._onNewCommandRecognizedEvent;
                    newDelegate = (InkGestureDetectedDelegate)Delegate.Combine(oldDelegate, value);
                } while (Interlocked.CompareExchange(ref this._onNewCommandRecognizedEvent, newDelegate, oldDelegate) != oldDelegate);
            }
            remove
            {
                InkGestureDetectedDelegate newDelegate, oldDelegate;
                do
                {
                    oldDelegate = this._onNewCommandRecognizedEvent;
                    newDelegate = (InkGestureDetectedDelegate)Delegate.Remove(oldDelegate, value);
                } while (Interlocked.CompareExchange(ref this._onNewCommandRecognizedEvent, newDelegate, oldDelegate) != oldDelegate);
            }
        }

        /// <summary>
        /// Raised by the consumer at the end of each RECOGNITION message; see that case in
        /// ConsumeAsync.
        /// </summary>
        private RecognitionPageCmdFinished _onRecognitionPageCmdFinishedEvent;
        public event RecognitionPageCmdFinished OnRecognitionPageCmdFinished
        {
            add
            {
                RecognitionPageCmdFinished newDelegate, oldDelegate;
                do
                {
                    oldDelegate = this._onRecognitionPageCmdFinishedEvent;
                    newDelegate = (RecognitionPageCmdFinished)Delegate.Combine(oldDelegate, value);
                } while (Interlocked.CompareExchange(ref this._onRecognitionPageCmdFinishedEvent, newDelegate, oldDelegate) != oldDelegate);
            }
            remove
            {
                RecognitionPageCmdFinished newDelegate, oldDelegate;
                do
                {
                    oldDelegate = this._onRecognitionPageCmdFinishedEvent;
                    newDelegate = (RecognitionPageCmdFinished)Delegate.Remove(oldDelegate, value);
                } while (Interlocked.CompareExchange(ref this._onRecognitionPageCmdFinishedEvent, newDelegate, oldDelegate) != oldDelegate);
            }
        }

        /// <summary>
        /// One queued request. what selects the handler in ConsumeAsync and obj carries its
        /// payload, whose type must match what that handler casts to. For example: StrokeNode for
        /// ADD_STROKE and GEST_STROKE, RectF for SELECT_STROKE and DELETE_STROKE_RECT, Point for
        /// PASTE_STROKE and the drag messages, List&lt;object&gt; for ERASER_STROKE, null where no
        /// payload is needed. A mismatched payload fails inside the handler and is logged by the
        /// consumer.
        /// </summary>
        private struct CommandMessage
        {
            /// <summary>
            /// -1 is reserved to mean an empty lookahead slot in m_savedMsg, so no message constant
            /// may use it. The default value 0 equals ADD_STROKE.
            /// </summary>
            public int what;
            public object obj;
        }

        // Message types
        private const int ADD_STROKE = 0;
        /// <summary>
        /// The values only need to be distinct from each other and from -1. ConsumeAsync switches
        /// on them, and a value with no case is received and dropped without effect.
        /// </summary>
        private const int END_INSERT = 1;
        private const int CLEAR_PAGE = 2;
        private const int UPDATE_INSERT = 3;
        private const int START_DRAG = 5;
        private const int UPDATE_DRAG = 6;
        private const int END_DRAG = 7;
        private const int UNDO = 12;
        private const int REDO = 13;
        private const int INVOKE_REV = 14;
        private const int INVOKE = 19;
        private const int GEST_STROKE = 20;
        private const int CLEAR_GEST_STROKE = 21;
        private const int SAVE_PAGE = 30;
        private const int SET_PAGE = 32;
        private const int LOCK_PAGE = 33;
        private const int DELETE_STROKE = 40;
        private const int DELETE_STROKE_RECT = 44;

        private const int SELECT_STROKE = 41;
        private const int COPY_STROKE = 42;
        private const int PASTE_STROKE = 43;

        /// <summary>
        /// Carries the three-item list built by EndErase.
        /// </summary>
        private const int ERASER_STROKE = 50;

        // Runs text recognition on the page
        private const int RECOGNITION = 51;

        private const int PROCESS_GESTURE = 52;

        /// <summary>
        /// Replaced at run time by PageController_OnSettingChanged and after GardeTix failures, so
        /// code reads this field at the moment of use, and every replacement re-attaches
        /// NewTextRecognized. Commands are given the instance that is current when they are
        /// created.
        /// </summary>
        private TextRecognitionController m_recongnitionController;
        /// <summary>
        /// Page model shared by the consumer and by the direct-read methods. The CommandInvoker is
        /// built over this same instance.
        /// </summary>
        private PageAccess m_pageAccess;
        /// <summary>
        /// Holds the undo and redo history. SetPageImpl and ClearPageImpl clear it.
        /// </summary>
        private CommandInvoker m_commandInvoker;
        /// <summary>
        /// When true, AddStrokeImpl drops strokes and ClearPageImpl does nothing. This class only
        /// reads it.
        /// </summary>
        private bool m_inserting;
        /// <summary>
        /// Unbounded, so Produce never waits. ClearPage drains it and the finalizer completes it.
        /// </summary>
        private BufferBlock<CommandMessage> m_msgBuffer;
        /// <summary>
        /// One-message lookahead that ConsumeAsync uses to tell whether another stroke follows;
        /// what == -1 means the slot is empty. Only the consumer loop and the constructor touch it.
        /// </summary>
        private CommandMessage m_savedMsg;
        private DesktopInkGestureDetector m_inkGestureDetector;
        /// <summary>
        /// Context on which gesture and recognition-finished events are posted. It is null when the
        /// controller was built on a thread without one, and those handlers then run inline on a
        /// pool thread.
        /// </summary>
        private SynchronizationContext m_context;

        /// <summary>
        /// Strokes hit during the current eraser drag. OnErase gathers them on the caller's thread
        /// and EndErase hands them off; Contains checks keep each stroke once.
        /// </summary>
        private List<Node> m_eraserNodes = new List<Node>();
        private List<Node> m_remainderNodes = new List<Node>();
        /// <summary>
        /// Receives page notifications from PageAccess and is passed to commands as their observer.
        /// UI observers register with it.
        /// </summary>
        private MsgToViewThread m_msgToView = new MsgToViewThread();
        /// <summary>
        /// LOCK_PAGE waits on this token and UnLockPage cancels it. The consumer swaps in a fresh
        /// source after each unlock.
        /// </summary>
        private CancellationTokenSource m_cts = new CancellationTokenSource();

        /// <summary>
        /// CONSTRUCTOR.
        /// 
        /// </summary>
        public PageController()
        {
            // The loop condition in ConsumeAsync treats any value other than -1 as a pending
            // message. A zeroed struct would read as an ADD_STROKE with a null stroke, so the slot
            // must be marked empty before the consumer starts.
            m_savedMsg.what = -1;
            // Created before the CommandInvoker, which is built over it.
            this.m_pageAccess = new PageAccess();

            // An engine with no controller of its own (Hanvon, SvrV3) gets the default one.
            if (Settings.GetInstance().RecoEngine == RecoEngine.Microsoft)
            {
                this.m_recongnitionController = new MSTextRecognitionController();
            }
            else if (Settings.GetInstance().RecoEngine == RecoEngine.GardeTix)
            {
                this.m_recongnitionController = new VOTextRecognitionController();
            }
            else if (Settings.GetInstance().RecoEngine == RecoEngine.Microsoft_XP_Tablet)
            {
                this.m_recongnitionController = new VistaTextRecognitionController();
            }
            else
            {
                this.m_recongnitionController = new MSTextRecognitionController();
            }

            this.m_commandInvoker = new CommandInvoker(this.m_pageAccess);

            // ConsumeAsync is async void: it runs synchronously until its first await on the empty
            // buffer, then returns, and later messages resume it. No message can arrive before the
            // constructor returns, so the fields set below are in place by then.
            m_msgBuffer = new BufferBlock<CommandMessage>();
            ConsumeAsync(m_msgBuffer);

            // The detector gets the constructing thread's context; the context given to the second
            // constructor does not reach it.
            this.m_inkGestureDetector = new DesktopInkGestureDetector(SynchronizationContext.Current);
            // A cancelled gesture is reported through OnNewCommandRecognized just like a
            // recognized one.
            this.m_inkGestureDetector.OnGestureCancelled += new GestureCancelledDelegate(m_inkGestureDetector_OnGestureCancelled);

            this.m_context = SynchronizationContext.Current;

            // Only the initial recognizer is attached here; each replacement attaches its own
            // handler again.
            this.m_recongnitionController.NewTextRecognized += new TextRecognizedDelegate(RecoController_NewTextRecognized);
            // Engine and language changes reach PageController_OnSettingChanged on the thread that
            // raises them.
            Settings.GetInstance().OnSettingChanged += new OnSettingChangedDelegate(PageController_OnSettingChanged);
            
        }

        /// <summary>
        /// Asks the current engine's recognizer class for its languages. GardeTix and any engine
        /// not listed here return null, so callers must handle null.
        /// </summary>
        public static List<CultureInfo> GetSupportedLanguages()
        {
            if (Settings.GetInstance().RecoEngine == RecoEngine.Microsoft)
            {
                return MSTextRecognitionController.GetSupportedLanguages();
            }
            else if (Settings.GetInstance().RecoEngine == RecoEngine.Microsoft_XP_Tablet)
            {
                return VistaTextRecognitionController.GetSupportedLanguages();
            }

            return null;
        }

        /// <summary>
        /// Returns false for engines with no branch here, without asking any recognizer.
        /// </summary>
        public static bool iSupportedLanguage(RecoLanguage lang)
        {
            if (Settings.GetInstance().RecoEngine == RecoEngine.Microsoft)
            {
                return MSTextRecognitionController.iSupportedLanguage(lang);
            }
            else if (Settings.GetInstance().RecoEngine == RecoEngine.GardeTix)
            {
                return VOTextRecognitionController.iSupportedLanguage(lang);
            }
            else if (Settings.GetInstance().RecoEngine == RecoEngine.Microsoft_XP_Tablet)
            {
               return VistaTextRecognitionController.iSupportedLanguage(lang);
            }

            return false;
        }

        /// <summary>
        /// CONSTRUCTOR.
        /// Use this version when you want to assign and existing 
        /// SynchronizationContext to the controller instead of its own.
        /// </summary>
        /// <param name="context">the SynchronizationContext to assign to this controller.
        /// </param>
        public PageController(SynchronizationContext context)
            : this()
        {
            // Runs after the default constructor body, so it overrides the context captured there
            // for event posting. The gesture detector keeps the captured one.
            this.m_context = context;
        }

        // acts as a finilzer
        ~PageController()
        {
            // Completing the buffer makes OutputAvailableAsync return false once the buffer is
            // drained. That ends the ConsumeAsync loop, which logs its exit.
            this.m_msgBuffer.Complete();
        }

        /// <summary>
        /// Passes straight through to the gesture detector and is not queued.
        /// </summary>
        public bool IsAnnotationEnabled
        {
            get { return this.m_inkGestureDetector.IsAnnotationEnabled; }
            set { this.m_inkGestureDetector.IsAnnotationEnabled = value; }
        }

        /// <summary>
        /// Registers an observer with the MessageToView message handler
        /// </summary>
        /// <param name="l">The observer to register.</param>
        public void RegisterObserver(PageUpdateObserver l,SynchronizationContext context)
        {
            if (l != null)
            {
                m_msgToView.RegUpdateObserver(l,context);
                // PageAccess is given m_msgToView rather than the observer itself, and this
                // happens on every registration call.
                m_pageAccess.RegisterObserver(m_msgToView);
            }
        }

        /// <summary>
        /// UnRegisters an observer with the MessageToView message handler
        /// </summary>
        /// <param name="l">The observer to unregister.</param>
        public void UnRegisterObserver(PageUpdateObserver l)
        {
            // Only the observer is removed; m_msgToView stays registered with PageAccess.
            if (l != null)
            {
                m_msgToView.UnRegisterObserver(l);
            }
        }
        // external interface

        /// <summary>
        /// Adds a StrokeNode to the current Page
        /// </summary>
        /// <param name="s">The stroke</param>
        public void AddStrokeNode(StrokeNode s)
        {
            // Returns at once; the stroke reaches the page later, when the consumer runs
            // AddStrokeImpl. It is flagged for recognition only if no other stroke is queued right
            // behind it.
            CommandMessage msg;
            msg.what = ADD_STROKE;
            msg.obj = s;
            Produce(m_msgBuffer, msg);
        }
        /// <summary>
        /// Adds an Ink Gesture as a Command.
        /// Note: Currently, gesture and command
        /// are one-to-one. So the controller doesn't check
        /// the availibility of the command. In the future,
        /// we would need to check if the command
        /// exists in the current app.
        /// </summary>
        /// <param name="s">The stroke to process as gesture/command.</param>

        public void AddStrokeNodeAsGesture(StrokeNode s)
        {
            // Gesture strokes skip the stroke-coalescing lookahead; the consumer hands them to
            // addGestureStrokeImpl.
            CommandMessage msg;
            msg.what = GEST_STROKE;
            msg.obj = s;
            Produce(m_msgBuffer, msg);
        }

        //Eraser
        /// <summary>
        /// When use eraser,check node which intersect with current eraser stroke,then select them
        /// </summary>
        /// <param name="s">eraser StrokeNode</param>
        public void OnErase(StrokeNode strokenode)
        {
            // Unlike most public methods this is not queued. It queries the page on the caller's
            // thread and changes only m_eraserNodes and the view, leaving the page itself
            // untouched until EndErase queues the erase.
            if (strokenode == null)
            {
                throw new System.ArgumentNullException("the argument StrokeNode cannot be null");
            }
            //判断Node里面对应的stroke的InputMode是否为橡皮
            InputMode mode = strokenode.GetStroke().InputMode;//获取橡皮笔迹
            // Strokes of any other input mode are ignored without error.
            if (mode == InputMode.StrokeEraser)
            {
                Stroke erasorStroke = strokenode.GetStroke();
                int strokenodecount = erasorStroke.getPointCount();
                // A single-point stroke, such as a tap, has no segment to test for intersection,
                // so it selects nothing.
                if (strokenodecount < 2)
                {
                    return;
                }
                //获取橡皮笔迹所在的区域(Rect)
                RectF rect = CommandHelper.GetStrokeNodeRectF(strokenode);
                //获取和橡皮笔迹区域相交的逻辑对象
                List<Node> nodes = this.m_pageAccess.GetAllNodesInRectRegion(rect);
                // Candidates come from the eraser's bounding rectangle; only StrokeNode results
                // are then tested against the eraser path.
                foreach (Node n in nodes)
                {
                    if (n is StrokeNode)
                    {
                        List<StrokeNode> strokenodelist = n.GetStrokeNodeList();
                        foreach (StrokeNode sn in strokenodelist)
                        {
                            //判断橡皮笔迹和Node里面的笔迹是否相交，如果相交，则将该Node添加到被擦除的Node List中
                            Stroke stroke = sn.GetStroke();
                            bool isIntersect = CommandHelper.IsStrokeIntersect(erasorStroke, stroke);
                            // Each hit stroke is recorded once and hidden from the view at once.
                            // The user sees it vanish during the drag even though the page still
                            // holds it.
                            if (isIntersect && !m_eraserNodes.Contains(sn))
                            {
                                m_eraserNodes.Add(sn);
                                this.m_msgToView.RemoveGraphic(sn);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Eraser pan,select erasored nodes,and then delete it or them
        /// </summary>
        /// <param name="strokenode">eraser node</param>
        public void EndErase(StrokeNode strokenode)
        {
            // For a non-eraser stroke this does nothing, and m_eraserNodes is kept as it is.
            if (strokenode == null)
            {
                throw new System.ArgumentNullException("the argument StrokeNode cannot be null");
            }
            //判断Node里面对应的stroke的InputMode是否为橡皮
            InputMode mode = strokenode.GetStroke().InputMode;//获取橡皮笔迹
            if (mode == InputMode.StrokeEraser)
            {
                // The list is copied and cleared before queuing, so the list carried by the
                // message is not changed by OnErase calls of the next drag.
                List<Node> eraserlist = new List<Node>(m_eraserNodes);
                m_eraserNodes.Clear();
                // A drag that hit nothing queues no message.
                if (eraserlist.Count > 0)
                {
                    List<object> eraserObj = new List<object>();
                    // EraserStrokesCommand receives this list as is, in the order: input mode, the
                    // hit nodes, then the flag.
                    eraserObj.Add(mode);
                    eraserObj.Add(eraserlist);
                    eraserObj.Add(true);
                    this.EraserNodeCmd(eraserObj);
                }
            }
        }

        /// <summary>
        /// When use lasso,check node which intersect with current lasso stroke,then select them
        /// </summary>
        /// <param name="left">lasso stroke left</param>
        /// <param name="bottom">lasso stroke bottom</param>
        /// <param name="top">lasso stroke top</param>
        /// <param name="right">lasso stroke right</param>
        public void Select(double left, double bottom, double top, double right)
        {
            // RectF takes left, top, right, bottom, while this method takes left, bottom, top,
            // right, hence the reordering. Select(10, 50, 20, 80) becomes RectF(10, 20, 80, 50).
            RectF rectf = new RectF(left, top, right, bottom);

            CommandMessage msg;
            msg.what = SELECT_STROKE;
            msg.obj = rectf;

            Produce(m_msgBuffer, msg);
        }

        /// <summary>
        /// Copy selected nodes into clipboard,current supporting inkword or stroke
        /// </summary>
        public void Copy()
        {
            // Queued, so the copy sees the selection as it stands after all earlier messages.
            // CopyImpl then queues the actual copy command behind anything produced meanwhile.
            CommandMessage msg;
            msg.what = COPY_STROKE;
            msg.obj = null;

            Produce(m_msgBuffer, msg);
        }

        /// <summary>
        /// Paste nodes which have been copyed in the page,current surpport
        /// only inkword
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void Paste(double x, double y)
        {
            // PasteImpl does nothing if the page holds no copied nodes when the message runs.
            Point p = new Point(x, y);
            CommandMessage msg;
            msg.what = PASTE_STROKE;
            msg.obj = p;

            Produce(m_msgBuffer, msg);
        }

        /// <summary>
        /// Clear all existing contents from  current page.
        /// </summary>
        public void ClearPage()
        {
            // Pending messages are discarded first, so strokes, drags or commands queued before
            // the clear never run after it. A message the consumer has already taken, including
            // one held in the m_savedMsg lookahead slot, is not affected.
            CommandMessage msg;
            while (this.m_msgBuffer.TryReceive( out msg))
            {
                continue;
            }

            // A running recognition is cancelled so it does not continue over content that is
            // about to go.
            if (this.m_recongnitionController.IsBusy)
            {
                this.m_recongnitionController.Cancel();
            }

            // The msg variable from the drain loop is reused; both of its fields are overwritten.
            msg.what = CLEAR_PAGE;
            msg.obj = null;
            Produce(m_msgBuffer, msg);
        }

        /// <summary>
        /// Undo last command.
        /// </summary>
        public void UndoCommand()
        {
            // Undo runs in queue order. It acts on the command history as it stands when the
            // consumer reaches this message, not when this call was made.
            CommandMessage msg;
            msg.what = UNDO;
            msg.obj = null;

            Produce(m_msgBuffer, msg);
        }

        /// <summary>
        /// Redo previously undone last command.
        /// </summary>
        public void RedoCommand()
        {
            CommandMessage msg;
            msg.what = REDO;
            msg.obj = null;

            Produce(m_msgBuffer, msg);
        }

        /// <summary>
        /// Run ChangeSelectionColorCommand with the passed-in pen color
        /// An undoable command
        /// </summary>
        /// <param name="color">the pen's color</param>
        public void ChangeSelectionColor(int color)
        {
            // The selection is checked on the caller's thread at call time. If it changes before
            // the queued command runs, the command works on the later selection.
            if (this.m_pageAccess.GetSelectedNodes().Count > 0)
            {
                ChangeSelectionColorCommand changeSelectionColorCommand =
                    new ChangeSelectionColorCommand(color);
                // INVOKE_REV routes the command through CommandInvoker, so it enters the undo
                // history. INVOKE messages, by contrast, execute a PageCommand directly.
                changeSelectionColorCommand.pageUpdateObserver = m_msgToView;

                CommandMessage msg;
                msg.what = INVOKE_REV;
                msg.obj = changeSelectionColorCommand;

                Produce(m_msgBuffer, msg);
            }
        }

        /// <summary>
        /// Run ChangeSelectionWidthCommand with the passed-in pen width
        /// An undoable command
        /// </summary>
        /// <param name="width">the pen's width in float</param>
        public void ChangeSelectionWidth(double width)
        {
            // Same flow as ChangeSelectionColor, with a width instead of a color.
            if (this.m_pageAccess.GetSelectedNodes().Count > 0)
            {
                ChangeSelectionWidthCommand changeSelectionWidthCommand =
                    new ChangeSelectionWidthCommand(width);
                changeSelectionWidthCommand.pageUpdateObserver = m_msgToView;

                CommandMessage msg;
                msg.what = INVOKE_REV;
                msg.obj = changeSelectionWidthCommand;

                Produce(m_msgBuffer, msg);
            }
        }

        /// <summary>
        /// Simulates a gesture packet. Only intended for usage in SDK.
        /// </summary>
        /// <param name="packet"></param>
        public void ProcessGesture(InkGesturePacket packet)
        {
            // Rejected here so a null packet never reaches ProcessGestureImpl on the consumer.
            if (packet == null)
            {
                throw new System.NullReferenceException("GesturePacket cannot be null");
            }

            CommandMessage msg;
            msg.what = PROCESS_GESTURE;
            msg.obj = packet;

            Produce(m_msgBuffer, msg);
        }

        /// <summary>
        /// A PageCommand whose Execute ignores its argument and acts on the PageAccess stored in
        /// its field, so both fields must be set before it is queued.
        /// </summary>
        class SetPagePageCommand : PageCommand
        {
            //p and pageAccess init in SetPage func
            public PageAccess pageAccess;
            public Page p;

            public void Execute(PageAccess page)
            {
                pageAccess.SetPage(p);
            }
        }

        /// <summary>
        /// Set a page
        /// </summary>
        /// <param name="page">the page to restore</param>
        public  void SetPage(Page p)
        {
            // A null page is ignored without error.
            if (p == null)
            {
                return;
            }
            // Queued as SET_PAGE, which runs SetPageImpl. Besides installing the page, that clears
            // the undo history and resets recognition.
            SetPagePageCommand c = new SetPagePageCommand();
            c.pageAccess = this.m_pageAccess;
            c.p = p;
            this.SetPageCmd(c);
        }

        /// <summary>
        /// Lock the page/screen until it is unlocked by calling
        /// UnLockPage()
        /// </summary>
        public void LockPage()
        { 
            // When the consumer reaches this message it tells the view the page is locked and then
            // waits, so every later message stays queued until UnLockPage. Calls that do not
            // queue, such as OnErase or the Get queries, still run.
            CommandMessage msg;
            msg.what = LOCK_PAGE;
            msg.obj = null;

            Produce(m_msgBuffer, msg);
        }
        /// <summary>
        /// Unlocks the page. It's used to unblock LockPage()
        /// </summary>
        public void UnLockPage()
        {
            // Ends the lock that is waiting, or the next one if none waits yet.
            m_cts.Cancel(); 
        }

        /// <summary>
        /// Return all Nodes in the page
        /// </summary>
        /// <returns>All nodes in the page</returns>
        public List<Node> GetAllNodes()
        {
            // Reads the page directly on the caller's thread, so queued edits that have not yet
            // run are not reflected.
            return this.m_pageAccess.GetAllChildrenNodes();
        }

        /// <summary>
        /// Returns all StrokeNodes in a rectangular region
        /// </summary>
        /// <param name="left">left of the rect. </param>
        /// <param name="right">the rect </param>
        /// <param name="bottom">the rect</param>
        /// <param name="top">the rect</param>
        /// <returns>Return all Strokes  in the page</returns>
        public List<StrokeNode> GetStrokeNodesInRegion(double left, double bottom, double top, double right)
        {
            // Same argument reordering as Select.
            RectF rect = new RectF(left, top, right, bottom);
            List<Node> nodes = this.m_pageAccess.GetAllNodesInRectRegion(rect);
            List<StrokeNode> strokenodes = new List<StrokeNode>();
            foreach (Node n in nodes)
            {
                // The rectangle query gives candidates; only StrokeNodes that also pass
                // GestureHelper.IsNodeIncluded for the rectangle are returned.
                if (n is StrokeNode && GestureHelper.IsNodeIncluded(rect, n))
                {
                    strokenodes.Add((StrokeNode)n);
                }
            }
            return strokenodes;
        }

        /// <summary>
        /// Return all selected BaseNodes in the page
        /// </summary>
        /// <returns>all selected BaseNodes in the page</returns>
        public List<Node> GetSelectedNodes()
        {
            return this.m_pageAccess.GetSelectedNodes();
        }

        /// <summary>
        /// the command will inform page controller that node/nodes were selected then will record start point.
        /// </summary>
        /// <param name="p">current omponent point</param>
        public void MoveSelectedNodesBegin(Point p)
        {
            // The three drag messages run in order. START_DRAG and UPDATE_DRAG execute directly;
            // END_DRAG's command is queued again through Invoke.
            CommandMessage msg;
            msg.what = START_DRAG;
            msg.obj = p;

            Produce(m_msgBuffer, msg);
        }

        /// <summary>
        /// ,the comman will record each component point until moving end.
        /// </summary>
        /// <param name="p">current omponent point</param>
        public void MoveSelectedNodes(Point p)
        {
            CommandMessage msg;
            msg.what = UPDATE_DRAG;
            msg.obj = p;

            Produce(m_msgBuffer, msg);
        }

        /// <summary>
        /// the command will record final current omponent and adjust node coordinate by offset.
        /// </summary>
        /// <param name="p">final point</param>
        public void MoveSelectedNodesEnd(Point p)
        {
            CommandMessage msg;
            msg.what = END_DRAG;
            msg.obj = p;

            Produce(m_msgBuffer, msg);
        }

        /// <summary>
        ///  delete node then remove it from page
        /// </summary>
        public void Delete()
        {
            // Only selected StrokeNodes are deleted; other selected nodes remain.
            CommandMessage msg;
            msg.what = DELETE_STROKE;
            msg.obj = null;

            Produce(m_msgBuffer, msg);
        }

        /// <summary>
        /// Delete the inkWord select from rect
        /// </summary>
        /// <param name="left">left of the rect. </param>
        /// <param name="right">the rect </param>
        /// <param name="bottom">the rect</param>
        /// <param name="top">the rect</param>
        public void Delete(double left, double bottom, double top, double right)
        {
            // Same argument reordering and inclusion test as GetStrokeNodesInRegion, applied later
            // on the consumer.
            RectF rect = new RectF(left, top, right, bottom);
            CommandMessage msg;
            msg.what = DELETE_STROKE_RECT;
            msg.obj = rect;

            Produce(m_msgBuffer, msg);
        }

        /// <summary>
        /// Deselect all selected nodes
        /// </summary>
        public void DeselectAll()
        {
            // Checked on the caller's thread. The deselection itself is queued as INVOKE, so it
            // executes directly on the consumer instead of through the CommandInvoker.
            if (this.m_pageAccess.GetSelectedNodes().Count > 0)
            {
                DeselectAllNodesPageCommand cmd = new DeselectAllNodesPageCommand();
                cmd.pageAccess = this.m_pageAccess;
                Invoke(cmd);
            }
        }

        public Page GetCurrentPage()
        {
            Page page = this.m_pageAccess.GetPage();
            return page;
        }

        /// <summary>
        /// Returns a list of recognized words corresponding to selected strokes
        /// Currently, we only handle text, not shapes every selected stroke
        /// </summary>
        /// <returns>A list of recognized words string.</returns>
        public async Task<List<InkWord>> GetSelectedText()
        {
            // Not queued: it reads the selection and awaits recognition on the caller's context,
            // using the recognizer current at the call.
            List<InkWord> textList = new List<InkWord>();
            
            //Handle if it is a selection block

            List<StrokeNode> nodes = new List<StrokeNode>();

            // Selected StrokeNodes are used as they are; any other selected node contributes its
            // own stroke list, so a selected word is recognized from its strokes.
            foreach (Node n in this.m_pageAccess.GetSelectedNodes())
            {
                if (n is StrokeNode)
                {
                    nodes.Add((StrokeNode)n);
                }
                else
                {
                    nodes.AddRange(n.GetStrokeNodeList());
                }
            }

            List<RResult> resultWords = await this.m_recongnitionController.Recognize(nodes);

            // Only RWord results become InkWords; any other RResult kind is dropped.
            foreach(RResult result in resultWords)
            {
                if (result is RWord)
                {
                    InkWord inkWord = new InkWord((RWord)result);

                    textList.Add(inkWord);
                }
            }
            return textList;
        }

        /// <summary>
        /// Indicates if current page is empty
        /// </summary>
        /// <returns>true if page is empty</returns>
        public bool IsPageEmpty()
        {
            return this.m_pageAccess.IsEmpty();
        }

        /// <summary>
        /// Indicates if the page holds more words than the word buffer of the preview
        /// (TextRecognition/MaxWordsViewedInPreview, 100 when unset)
        /// </summary>
        /// <returns>true if the page is past its buffer size</returns>
        public bool IsWAReachOutOfBufferSize()
        {
            // Reads the write-anywhere SettingsManager rather than the Settings singleton used
            // elsewhere in this class.
            int bufferSize;
            if (!com.evritra.writeanywhere.Settings.SettingsManager.Instance.TryGet<int>(
                    com.evritra.writeanywhere.Settings.Enumerations.SettingsKey.AUTO_CONVERT_BUFFER_SIZE, out bufferSize))
            {
                bufferSize = 100;
            }
            // The comparison is strictly greater: with the default of 100, a page of 100 words
            // returns false and one of 101 returns true.
            return this.m_pageAccess.GetAllWords().Count > bufferSize;
        }

        /// <summary>
        /// True only while ProcessGestureImpl runs a strikethrough delete.
        /// </summary>
        private bool m_strikingThrough = false;
        /// <summary>
        /// This accessor sets to true when we need to know that we are striking
        /// through a series of ink comments.
        /// </summary>
        public bool IsStrikingThrough
        {
            set { this.m_strikingThrough = value; }
            get { return this.m_strikingThrough; }
        }

        /// <summary>
        /// called when a setting changes
        /// </summary>
        private void PageController_OnSettingChanged(String settingname)
        {
            // A language change replaces the engine only for GardeTix. The other engines keep
            // their recognizer.
            if (settingname.Equals("RecoEngine") ||
                        (settingname.Equals("RecoLanguage") && Settings.GetInstance().RecoEngine == RecoEngine.GardeTix))
            {
                // settingname must not be null, since Equals is called on it in the condition
                // above.
                if (this.m_recongnitionController != null)
                {
                    // The old recognizer is disposed only once it is idle. The wait polls every
                    // 100 ms on the thread that raised the setting change and blocks that thread
                    // meanwhile.
                    while(this.m_recongnitionController.IsBusy)
                    {
                        Thread.Sleep(100);
                    }
                    this.m_recongnitionController.Dispose();
                }
 
                // Each branch creates a recognizer and attaches RecoController_NewTextRecognized
                // again. The last branch matches the constructor's fallback to the Microsoft
                // recognizer.
                if (Settings.GetInstance().RecoEngine == RecoEngine.Microsoft)
                {
                    this.m_recongnitionController = new MSTextRecognitionController();
                    this.m_recongnitionController.NewTextRecognized += new TextRecognizedDelegate(RecoController_NewTextRecognized);
                }
                else if (Settings.GetInstance().RecoEngine == RecoEngine.GardeTix)
                {
                    this.m_recongnitionController = new VOTextRecognitionController();
                    this.m_recongnitionController.NewTextRecognized += new TextRecognizedDelegate(RecoController_NewTextRecognized);
                }
                else if (Settings.GetInstance().RecoEngine == RecoEngine.Microsoft_XP_Tablet)
                {
                    this.m_recongnitionController = new VistaTextRecognitionController();
                    this.m_recongnitionController.NewTextRecognized += new TextRecognizedDelegate(RecoController_NewTextRecognized);
                }
                else
                {
                    this.m_recongnitionController = new MSTextRecognitionController();
                    this.m_recongnitionController.NewTextRecognized += new TextRecognizedDelegate(RecoController_NewTextRecognized);
                }
            }

        }

        // Return immediately if the buffer is still empty.  
        private void Produce(ITargetBlock<CommandMessage> target, CommandMessage message)
        {
            // On an unbounded BufferBlock, SendAsync accepts at once, and the returned task is not
            // awaited, so callers never wait for the consumer.
            target.SendAsync(message);
        }

        /// <summary>
        /// The single consumer for m_msgBuffer, started once by the constructor. The loop ends only
        /// when the buffer is completed and empty, or when something outside the per-message
        /// handler throws.
        /// </summary>
        private async void ConsumeAsync(IReceivableSourceBlock<CommandMessage> source)
        {
            try
            {
                // A message in the lookahead slot is handled before waiting, because it has
                // already been taken out of the buffer and OutputAvailableAsync would not see it.
                while (m_savedMsg.what != -1 || await source.OutputAvailableAsync())
                {
                    try
                    {
                        CommandMessage msg;
                        bool isRecognized = false;

                        // The lookahead slot is emptied as its message is taken, so that message
                        // is processed exactly once.
                        if (m_savedMsg.what != -1)
                        {
                            msg = m_savedMsg;
                            m_savedMsg.what = -1;
                        }
                        else if (!source.TryReceive(out msg))
                        {
                            // ClearPage drained the buffer meanwhile.
                            continue;
                        }

                        // Peeks one message ahead: isRecognized stays false when another
                        // ADD_STROKE is queued right behind this one, and becomes true otherwise.
                        // With S1, S2, S3, UNDO queued, S1 and S2 get false and S3 gets true,
                        // after which UNDO is taken from the slot.
                        if (msg.what == ADD_STROKE)
                        {
                            if (source.TryReceive(out m_savedMsg))
                            {
                                // The peeked message stays in m_savedMsg and is handled on the
                                // next pass, whatever its type.
                                if (m_savedMsg.what != ADD_STROKE)
                                {
                                    isRecognized = true;
                                }
                            }
                            else
                            {
                                // A failed TryReceive leaves a default message whose what is 0,
                                // the ADD_STROKE value, so the slot has to be marked empty again.
                                m_savedMsg.what = -1;
                                isRecognized = true;
                            }
                        }

                        // The handler runs on the thread pool, and awaiting it keeps messages from
                        // overlapping. An exception thrown inside surfaces here and is caught
                        // below, so one bad message does not stop the loop.
                        await Task.Run(async () =>
                        {
                            switch (msg.what)
                            {
                                // After an AddStrokeImpl failure with the GardeTix engine, the
                                // recognizer is disposed and rebuilt, and the text event is
                                // re-attached. Without the re-attach, NewTextRecognized would stop
                                // reaching this controller.
                                case ADD_STROKE:
                                    try
                                    {
                                        await this.AddStrokeImpl((StrokeNode)msg.obj, isRecognized);
                                    }
                                    catch (Exception e)
                                    {
                                        DesktopLogger.WriteLine("AddStrokeImpl Exception in PIL: ", e);
                                        if (Settings.GetInstance().RecoEngine == RecoEngine.GardeTix)
                                        {
                                            this.m_recongnitionController.Dispose();
                                            this.m_recongnitionController = new VOTextRecognitionController();
                                            this.m_recongnitionController.NewTextRecognized += new TextRecognizedDelegate(RecoController_NewTextRecognized);
                                        }
                                    }
                                    break;
                                case UNDO:
                                    // Undo and redo run through the invoker in queue order.
                                    await this.m_commandInvoker.Undo();
                                    break;
                                case REDO:
                                    await this.m_commandInvoker.Redo();
                                    break;
                                case INVOKE_REV:
                                    await this.m_commandInvoker.Invoke((IUndoableCommand)msg.obj);
                                    break;
                                // INVOKE executes the PageCommand directly, without passing
                                // through the CommandInvoker.
                                case INVOKE:
                                    ((PageCommand)msg.obj).Execute(this.m_pageAccess);
                                    break;
                                case CLEAR_PAGE:
                                    // ClearPageImpl queues a ClearPageCommand through Invoke, so
                                    // the page content is cleared on a later pass, after any
                                    // messages produced meanwhile.
                                    this.ClearPageImpl();
                                    break;
                                case GEST_STROKE:
                                    try
                                    {
                                        await this.addGestureStrokeImpl((StrokeNode)msg.obj);
                                    }
                                    catch (Exception e)
                                    {
                                        DesktopLogger.WriteLine("Unhandled Exception in PIL: ", e);
                                    }
                                    break;
                                case LOCK_PAGE:
                                    {
                                        // The view is told before the wait starts.
                                        this.m_msgToView.PageLocked();
                                        try
                                        {
                                            // A delay of -1 never elapses on its own; the only way
                                            // out is cancellation of m_cts, which throws and lands
                                            // in the catch below. If UnLockPage ran before this
                                            // point, the token is already cancelled and the wait
                                            // ends at once.
                                            await Task.Delay(-1, m_cts.Token);
                                        }
                                        catch
                                        {
                                            // A new token for the next lock.
                                            m_cts = new CancellationTokenSource();
                                            // The view is told only after the new token is in
                                            // place.
                                            this.m_msgToView.PageUnLocked();
                                        }
                                    }
                                    break;
                                case SET_PAGE:
                                    this.SetPageImpl((PageCommand)msg.obj);
                                    break;
                                case DELETE_STROKE:
                                    await this.DeleteStrokeImpl();
                                    break;
                                case DELETE_STROKE_RECT:
                                    await this.DeleteInRectImpl((RectF)msg.obj);
                                    break;
                                case SELECT_STROKE:
                                    this.SelectImpl((RectF)msg.obj);
                                    break;
                                case COPY_STROKE:
                                    this.CopyImpl();
                                    break;
                                case PASTE_STROKE:
                                    await this.PasteImpl((Point)msg.obj);
                                    break;          
                                case ERASER_STROKE:
                                    await this.EraserImpl((List<object>)msg.obj);
                                    break;
                                // RunRecognition failures are logged and the GardeTix recognizer
                                // is rebuilt the same way as for ADD_STROKE. The finished event
                                // fires in either case, so listeners always hear back once per
                                // RECOGNITION request.
                                case RECOGNITION:
                                    try
                                    {
                                        await RecognitionRequest.RunRecognition(this.m_pageAccess, this.m_recongnitionController);
                                    }
                                    catch (Exception e)
                                    {
                                        DesktopLogger.WriteLine("RunRecognition Exception in PIL: ", e);
                                        if (Settings.GetInstance().RecoEngine == RecoEngine.GardeTix)
                                        {
                                            this.m_recongnitionController.Dispose();
                                            this.m_recongnitionController = new VOTextRecognitionController();
                                            this.m_recongnitionController.NewTextRecognized += new TextRecognizedDelegate(RecoController_NewTextRecognized);
                                        }
                                    }

                                    //Fire the recognitation page cmd event
                                    RecognitionPageCmdFinished eventPageCmdCopy = this._onRecognitionPageCmdFinishedEvent;
                                    // The handler list is read once into a local, so a subscriber
                                    // removed after the check cannot turn the call into a call on
                                    // null.
                                    if (eventPageCmdCopy != null)
                                    {
                                        if (this.m_context != null)
                                        {
                                            // Posting returns at once; the handlers run later on
                                            // the context's thread while the consumer moves on.
                                            this.m_context.Post(new SendOrPostCallback(o =>
                                            {
                                                eventPageCmdCopy();
                                            }), null);
                                        }
                                        else
                                        {
                                            // Without a context, the handlers run on this pool
                                            // thread and hold up the queue until they return.
                                            eventPageCmdCopy();
                                        }
                                    }

                                    break;
                                case PROCESS_GESTURE:
                                    await this.ProcessGestureImpl((InkGesturePacket)msg.obj);
                                    break;
                                case START_DRAG:
                                    // START_DRAG and UPDATE_DRAG execute directly on the page
                                    // without going through the CommandInvoker.
                                    MoveSelectedNodesBegin mSBegin = new MoveSelectedNodesBegin((Point)msg.obj);
                                    mSBegin.Execute(this.m_pageAccess);
                                    break;
                                case UPDATE_DRAG:
                                    MoveSelectedNodes mS = new MoveSelectedNodes((Point)msg.obj);
                                    mS.Execute(this.m_pageAccess);
                                    break;
                                case END_DRAG:
                                    // Queued again through Invoke instead of run here, so the
                                    // final move executes as a later message. It is given the
                                    // recognizer current at this point.
                                    MoveSelectedNodesEnd mSEnd = new MoveSelectedNodesEnd((Point)msg.obj, this.m_recongnitionController);
                                    this.Invoke(mSEnd);
                                    break;
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        // Per-message failures, including casts of a mismatched payload, are
                        // logged and the loop continues with the next message.
                        DesktopLogger.WriteLine("Failed to process the message.", e);
                    }
                }
            }
            catch (Exception e)
            {
                // Reached only by failures outside the per-message try, such as one from
                // OutputAvailableAsync. After it, nothing in this class starts the consumer again.
                DesktopLogger.WriteLine("Exception in ConsumeAsync loop", e);
            }
            DesktopLogger.WriteLine("PIL = Exiting ConsumeAsync loop", DesktopLogger.DEBUG_LEVEL.High);
        }

        /// <summary>
        /// Like SetPagePageCommand, Execute ignores its argument and uses the pageAccess field,
        /// which DeselectAll sets.
        /// </summary>
        class DeselectAllNodesPageCommand : PageCommand
        {
            //pageAccess init in DeselectAll() func
            public PageAccess pageAccess;
            public void Execute(PageAccess page)
            {
                pageAccess.DeselectAllNodes();
            }
        }

        /// <summary>
        /// Both Invoke overloads only queue, and the argument's static type picks the path.
        /// INVOKE_REV goes through CommandInvoker; INVOKE executes the PageCommand directly. Code
        /// already running on the consumer uses them to schedule work after the current message.
        /// </summary>
        internal void Invoke(IUndoableCommand op)
        {
            CommandMessage msg;
            msg.what = INVOKE_REV;
            msg.obj = op;

            Produce(m_msgBuffer, msg);
        }

        internal void Invoke(PageCommand com)
        {
            CommandMessage msg;
            msg.what = INVOKE;
            msg.obj = com;

            Produce(m_msgBuffer, msg);
        }

        /// <summary>
        /// Registers directly with the invoker on the caller's thread; not queued.
        /// </summary>
        internal void MapGesture(GestureType gesture, Command command)
        {
            this.m_commandInvoker.AddCommand(gesture, command);
        }

        internal void MapCommand(Command command, InkCommandFactory factory)
        {
            this.m_commandInvoker.AddHandler(command, factory);
        }

        /// <summary>
        /// Forwards the recognizer's event inline, on whatever thread raised it. Unlike the gesture
        /// and recognition-finished events, it is not posted to m_context.
        /// </summary>
        private void RecoController_NewTextRecognized()
        {
            TextRecognizedDelegate eventCopy = this._onNewTextRecognizedEvent;

            // Call any handlers on the event
            if (eventCopy != null)
            {
                eventCopy();
            }
        }

        /// <summary>
        /// Will tell the recognition thread,will go on recognition operation
        /// </summary>
        public void RecognitionPageCmd()
        {
            // Queued like any edit, so recognition sees the page as left by every message before
            // it.
            CommandMessage msg;
            msg.what = RECOGNITION;
            msg.obj = null;

            Produce(m_msgBuffer, msg);
        }

        /// <summary>
        /// Tells Command thread to set current page to parameter page
        /// </summary>
        /// <param name="page">the page to restore</param>
        private void SetPageCmd(PageCommand com)
        {
            // The wrapped command runs through SetPageImpl rather than directly, so the page swap
            // also resets history and recognition.
            CommandMessage msg;
            msg.what = SET_PAGE;
            msg.obj = com;

            Produce(m_msgBuffer, msg);
        }

        /// <summary>
        /// Called from EndErase; the payload is the three-item list described there.
        /// </summary>
        private void EraserNodeCmd(List<object> eraserObj)
        {
            CommandMessage msg;
            msg.what = ERASER_STROKE;
            msg.obj = eraserObj;

            Produce(m_msgBuffer, msg);
        }

        /// <summary>
        /// The stroke is added through the undoable AddStrokeCommand, which also receives the
        /// recognizer and the isRecognized flag decided by the lookahead in ConsumeAsync.
        /// </summary>
        async private Task AddStrokeImpl(StrokeNode s,bool isRecognized)
        {
            if (!m_inserting)
            {
                await this.m_commandInvoker.Invoke(new AddStrokeCommand(s,this.m_recongnitionController,isRecognized));
            }
        }

        /// <summary>
        /// Runs the gesture detector on a gesture stroke and applies the one edit a BigX triggers
        /// here. It then reports a completed InkGesturePacket with overInk and isStroke filled in.
        /// Other gesture types cause no page edit in this method.
        /// </summary>
        async private Task addGestureStrokeImpl(StrokeNode s)
        {
            // Pass the gesture stroke, together with the most recent
            // stroke on the page, to the gesture detector.
            List<Node> deletedStrokeNodes = this.m_pageAccess.GetMostRecentStrokeNodes(1);

            // The detector gets the stroke together with the most recent stroke node, which is the
            // one a BigX deletes.
            var packet = await this.m_inkGestureDetector.RecognizeStrokes(s, deletedStrokeNodes);

            InkGesturePacket inkGesturePacket = packet;

            // The delete runs only for BigX and only when the page had a recent stroke; it goes
            // through the invoker like other undoable edits.
            if (inkGesturePacket.GestureType == GestureType.BigX && deletedStrokeNodes != null && deletedStrokeNodes.Count > 0)
            {
                await this.m_commandInvoker.Invoke(new DeleteStrokesCommand(
                    deletedStrokeNodes, this.m_recongnitionController));

                // Mark the deleted stroke as converted to a command
                // and update the page view.
                foreach (var s_ in deletedStrokeNodes[0].GetStrokes())
                {
                    // The deleted stroke's input mode is changed and the node is handed back to
                    // the view with AddGraphic, so it is redrawn in that mode.
                    s_.InputMode = InputMode.InkConvertedToCommand;
                }

                this.m_msgToView.AddGraphic(deletedStrokeNodes[0]);
            }

            GestureType gestureType = inkGesturePacket.GestureType;

            bool overInk;

            //Evaluate if the ink gesture is valid

            switch(gestureType)
            {
                // For these gestures overInk means the page is not empty, checked after any BigX
                // delete above.
                case GestureType.BigX:
                case GestureType.ChevronDown:
                case GestureType.ChevronUp:
                    overInk = !IsPageEmpty();
                    break;
                // A lasso counts as over ink when its polygon encloses at least one other stroke.
                case GestureType.Lasso:
                    overInk = this.GetScopeNodesFromPolygon(s).Count > 0;
                    break;
                // A strikethrough counts when the line crosses at least one stroke.
                case GestureType.LineToLeft:
                case GestureType.LineToRight:
                    overInk = this.GetScopeNodesForStrikethrough(s).Count > 0;
                    break;
                default:
                    overInk = false;
                    break;
            }

            bool isStroke = false;

            // isStroke tells listeners whether the gesture stroke is itself a node on the page,
            // found by comparing it against every node GetAllNodes returns.
            foreach (var node in GetAllNodes())
            {
                var strokeNode = node as StrokeNode;

                if (strokeNode != null && strokeNode == s)
                {
                    isStroke = true;
                    break;
                }
             }

            // The new packet carries the detector's type and strokes plus the two values computed
            // here.
            InkGesturePacket fullPacket =
                    new InkGesturePacket(inkGesturePacket.GestureType,
                                         inkGesturePacket.StrokeCollection,
                                         overInk,
                                         isStroke);

            InkGestureDetectedDelegate eventCopy = this._onNewCommandRecognizedEvent;
            if (eventCopy != null)
            {
                if (this.m_context != null)
                {
                    this.m_context.Post(new SendOrPostCallback(o =>
                    {
                        eventCopy(fullPacket);
                    }), null);
                }
                else
                {
                    eventCopy(fullPacket);
                }
            }
        }

        /// <summary>
        /// Completes a cancelled gesture's packet the same way as addGestureStrokeImpl, with two
        /// differences. OverInk is taken from the detector unchanged, and isStroke is true when any
        /// stroke of the packet is on the page.
        /// </summary>
        private void m_inkGestureDetector_OnGestureCancelled(InkGesturePacket partialPacket)
        {
            bool isStroke = false;

            foreach (Node node in GetAllNodes())
            {
                StrokeNode strokeNode = node as StrokeNode;
                if (strokeNode != null)
                {
                    // Breaking out here and in the check below stops both loops at the first
                    // match.
                    foreach (StrokeNode gestureStroke in partialPacket.StrokeCollection)
                    {
                        if (strokeNode == gestureStroke)
                        {
                            isStroke = true;
                            break;
                        }
                    }
                    if (isStroke)
                    {
                        break;
                    }
                }
            }

            InkGesturePacket fullPacket =
                    new InkGesturePacket(partialPacket.GestureType,
                                         partialPacket.StrokeCollection,
                                         partialPacket.OverInk,
                                         isStroke);

            InkGestureDetectedDelegate eventCopy = this._onNewCommandRecognizedEvent;
            if (eventCopy != null)
            {
                if (this.m_context != null)
                {
                    this.m_context.Post(new SendOrPostCallback(o =>
                    {
                        eventCopy(fullPacket);
                    }), null);
                }
                else
                {
                    eventCopy(fullPacket);
                }
            }
        }

        /// <summary>
        /// Does nothing while m_inserting is set. Called on the consumer for CLEAR_PAGE and for a
        /// BigX packet in ProcessGestureImpl.
        /// </summary>
        async private void ClearPageImpl()
        {
            if (!m_inserting)
            {
                // The clear itself is queued through Invoke and runs on a later pass. The history
                // is cleared and the recognizer reset right now, before the page changes.
                this.Invoke(new ClearPageCommand());
                this.m_commandInvoker.Clear();
                this.m_recongnitionController.Reset();
            }
        }

        /// <summary>
        /// Deletes only the selected StrokeNodes, as one undoable command. With none selected,
        /// nothing is invoked.
        /// </summary>
        async private Task DeleteStrokeImpl()
        {
            List<Node> nodes = this.m_pageAccess.GetSelectedNodes();
            List<Node> snodes = new List<Node>();
            foreach (Node node in nodes)
            {
                if (node is StrokeNode)
                {
                    snodes.Add(node);
                }
            }
            if (snodes.Count > 0)
            {
                await this.m_commandInvoker.Invoke(new DeleteStrokesCommand(snodes, this.m_recongnitionController));
            }
        }

        /// <summary>
        /// Only StrokeNodes that pass the inclusion test for the rectangle are deleted, together as
        /// one undoable command.
        /// </summary>
        async private Task DeleteInRectImpl(RectF rectf)
        {
            List<Node> nodes = this.m_pageAccess.GetAllNodesInRectRegion(rectf);
            List<Node> snodes = new List<Node>();
            foreach (Node node in nodes)
            {
                if (node is StrokeNode && GestureHelper.IsNodeIncluded(rectf, node))
                {
                    snodes.Add(node);
                }
            }
            if (snodes.Count > 0)
            {
                await this.m_commandInvoker.Invoke(new DeleteStrokesCommand(snodes, this.m_recongnitionController));
            }
        }

        /// <summary>
        /// Wraps the eraser list from EndErase in a single command, so one drag becomes one entry
        /// for the invoker.
        /// </summary>
        async private Task EraserImpl(List<object> obj)
        {
            EraserStrokesCommand cmd = new EraserStrokesCommand(obj, this.m_recongnitionController);
            await this.m_commandInvoker.Invoke(cmd);
        }

        /// <summary>
        /// The order matters. The new page is installed, the undo history dropped so undo and redo
        /// start empty on it, and the recognizer reset. Then the view is told the set is complete
        /// and, for a non-empty page, given every node as added.
        /// </summary>
        private void SetPageImpl(PageCommand c)
        {
            c.Execute(this.m_pageAccess);
            this.m_commandInvoker.Clear();
            this.m_recongnitionController.Reset();
            this.m_msgToView.SetPageComplete();
            if (!this.m_pageAccess.IsEmpty())
            {
                this.m_msgToView.NodeAdded(this.m_pageAccess.GetAllChildrenNodes());
            }
        }

        //select node by polygon
        private List<Node> GetScopeNodesFromPolygon(StrokeNode s)
        {
            // The lasso's strokes are turned into a polygon. The lasso node itself and non-stroke
            // nodes are left out, and only nodes that pass IsNodeIncluded for the polygon are
            // kept.
            List<Stroke> strokes = new List<Stroke>(s.GetStrokes());
            ArtificialPolygon polygon = ArtificialPolygon.buildPolygon(strokes);
            List<Node> nodesInArea = this.m_pageAccess.GetAllNodesInPolygonRegion(polygon);
            List<Node> scopeNodes = new List<Node>();

            foreach (Node n in nodesInArea)
            {
                if (n != s && n is StrokeNode)
                {
                    if (GestureHelper.IsNodeIncluded(polygon, n))
                    {
                        scopeNodes.Add(n);
                    }
                }
            }
            return scopeNodes;
        }
        /// <summary>
        /// Use closed ink stroke and select nodes in region
        /// </summary>
        private bool SelectStrokesInPolygon(StrokeNode s)
        {
            // Selects what the lasso encloses and reports it. The result is true when at least one
            // stroke was selected.
            List<Node> scopeNodes = GetScopeNodesFromPolygon(s);
            if (scopeNodes.Count > 0)
            {
                // The selection runs here, on the consumer, so NodeSelected sees it.
                new SelectStrokesCommand(scopeNodes).Execute(this.m_pageAccess);
                // NodeSelected is raised inline on the consumer's thread, not posted to m_context.
                if (this._onNodeSelectedEvent != null)
                {
                    this._onNodeSelectedEvent();
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// Runs on the consumer for SELECT_STROKE. An empty result leaves the selection as it was
        /// and raises no event.
        /// </summary>
        private void SelectImpl(RectF rectf)
        {
            List<Node> nodes = this.m_pageAccess.GetAllNodesInRectRegion(rectf);

            List<Node> snodes = new List<Node>();
            foreach (Node node in nodes)
            {
                if (node is StrokeNode && GestureHelper.IsNodeIncluded(rectf, node))
                {
                    snodes.Add(node);
                }
            }

            if (snodes.Count > 0)
            {
                SelectStrokesCommand cmd = new SelectStrokesCommand(snodes);
                // The selection runs here, on the consumer, so NodeSelected sees it.
                cmd.Execute(this.m_pageAccess);
                if (this._onNodeSelectedEvent != null)
                {
                    this._onNodeSelectedEvent();
                }
            }
        }

        /// <summary>
        /// Queues the copy as a further message; the Invoke overload is picked by the command's
        /// type.
        /// </summary>
        private void CopyImpl()
        {
            CopySelectedCommand cmd = new CopySelectedCommand();
            this.Invoke(cmd);
        }

        /// <summary>
        /// The copied list is checked when this message runs, so a copy queued earlier is already
        /// in place.
        /// </summary>
        async private Task PasteImpl(Point p)
        {
            List<Node> copyList = this.m_pageAccess.GetCopiedNodes();
            if (copyList.Count > 0)
            {
                await this.m_commandInvoker.Invoke(new PasteCommand(p,this.m_recongnitionController));
            }
        }

        /// <summary>
        /// Carries out a gesture packet's action on the consumer. Lasso, strikethrough, vertical
        /// line and return act only on a packet with exactly one stroke, BigX clears the whole page
        /// regardless, and other types do nothing.
        /// </summary>
        async private Task ProcessGestureImpl(InkGesturePacket packet)
        {
            var sList = packet.StrokeCollection;

            switch (packet.GestureType)
            {
                case GestureType.Lasso:
                    if (sList.Count == 1)
                    {
                       this.SelectStrokesInPolygon(sList[0]);
                    }
                    break;
                case GestureType.BigX:
                    this.ClearPageImpl();
                    break;

                case GestureType.LineToLeft:
                case GestureType.LineToRight:

                    if (sList.Count == 1)
                    {
                        // For the duration of the delete, DoesNotHaveLeadingQuote is forced true
                        // and m_strikingThrough is set. Both are then restored to their previous
                        // values.
                        bool bOriginalDoesNotHaveLeadingQuote = Settings.GetInstance().DoesNotHaveLeadingQuote;
                        m_strikingThrough = true;
                        Settings.GetInstance().DoesNotHaveLeadingQuote = true;

                        await DeleteStrokesStrikethrough2(packet.StrokeCollection[0]);

                        m_strikingThrough = false;
                        Settings.GetInstance().DoesNotHaveLeadingQuote = bOriginalDoesNotHaveLeadingQuote;
                    }

                    break;

                case GestureType.VerticalLine:
                    //Split a paragraph
                    if (sList.Count == 1 && Settings.GetInstance().InsertAutoReflow)
                    {
                        // Space insertion also requires the InsertAutoReflow setting.
                        await InsertSpace(packet.StrokeCollection[0]);
                    }

                    break;

                case GestureType.Return:
                    // Return gesture separates the current paragraph into
                    // a new paragraph and moves the rest of the doc down
                    if (sList.Count == 1)
                    {
                        // InsertParagraph is synchronous and only queues its command, so the
                        // paragraph split runs on a later pass.
                        InsertParagraph(packet.StrokeCollection[0]);
                    }

                    break;

            }
        }

        /// <summary>
        /// Returns the StrokeNodes in the strike line's bounding box whose strokes the line
        /// crosses. A one-point line returns an empty list.
        /// </summary>
        private List<Node> GetScopeNodesForStrikethrough(StrokeNode s)
        {
            RectF rectf = CommandHelper.GetStrokeNodeRectF(s);
            List<Node> nodesInArea = this.m_pageAccess.GetAllNodesInRectRegion(rectf);
            List<Node> scopeNodes = new List<Node>();

            Stroke strikeStroke = s.GetStroke();
            if (strikeStroke.getPointCount() < 2)
            {
                return scopeNodes;
            }
            
            foreach (Node n in nodesInArea)
            {
                if (n is StrokeNode)
                {
                    Stroke stroke = ((StrokeNode)n).GetStroke();
                    bool isIntersect = CommandHelper.IsStrokeIntersect(strikeStroke, stroke);
                    if (isIntersect)
                    {
                        scopeNodes.Add(n);
                    }
                }
            }
            return scopeNodes;
        }

        /// <summary>
        /// Simpler form that deletes every crossed stroke as one undoable command and returns
        /// whether any was found. Words are not treated as wholes here.
        /// </summary>
        async private Task<bool> DeleteStrokesStrikethrough(StrokeNode s)
        {
            List<Node> nodes = GetScopeNodesForStrikethrough(s);
            if (nodes.Count > 0)
            {
                await this.m_commandInvoker.Invoke(new DeleteStrokesCommand(nodes, this.m_recongnitionController));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes what a strikethrough crosses. Loose strokes with no parent are deleted when the
        /// line crosses them. Strokes inside an InkWord are judged per word, and either the whole
        /// word or only its crossed strokes go. Everything chosen is deleted as one undoable
        /// command, and the result tells whether anything was deleted.
        /// </summary>
        async private Task<bool> DeleteStrokesStrikethrough2(StrokeNode strokenode)
        {
            Stroke s = strokenode.GetStroke();

            //An invisilbe line
            if (s.getPointCount() < 2)
            {
                return false;
            }

            RectF rectf = CommandHelper.GetStrokeNodeRectF(strokenode);
            //获取所有和strokenode相交的node
            List<Node> nodes = this.m_pageAccess.GetAllNodesInRectRegion(rectf);

            // Nothing lies in the line's bounding box, so no command is invoked.
            if (nodes.Count == 0)
            {
                return false;
            }

            //相交的Node中包含多个strokenode
            List<Node> strokeNodeList = new List<Node>();

            //相交的Node中包含多个文字块
            List<InkWord> inkWordList = new List<InkWord>();

            // A stroke inside a word only registers its word here, whether or not the line crosses
            // that stroke. The crossing test for word strokes happens per word below.
            foreach (Node n in nodes)
            {
                if (n is StrokeNode)
                {
                    Node parent = n.GetParent();
                    if (parent == null)
                    {
                        Stroke stroke = ((StrokeNode)n).GetStroke();
                        bool isIntersect = CommandHelper.IsStrokeIntersect(s, stroke);
                        if (isIntersect && !strokeNodeList.Contains(n))
                        {
                            strokeNodeList.Add(n);
                        }
                    }
                    else if (parent is InkWord && !inkWordList.Contains((InkWord)parent))
                    {
                        inkWordList.Add((InkWord)parent);
                    }
                }
            }

            if (inkWordList.Count > 0)
            {
                foreach (InkWord word in inkWordList)
                {
                    List<Node> wordNodes = word.GetChildren();
                    // count0 counts every child of the word, stroke or not, and is the denominator
                    // of the ratio below.
                    int count0 = wordNodes.Count;
                    List<StrokeNode> allNodes = new List<StrokeNode>();
                    int count = 0;
                    foreach (Node n in wordNodes)
                    {
                        if (n is StrokeNode)
                        {
                            Stroke stroke = ((StrokeNode)n).GetStroke();
                            bool isIntersect = CommandHelper.IsStrokeIntersect(s, stroke);
                            if (isIntersect)
                            {
                                count++;
                                if (!allNodes.Contains((StrokeNode)n))
                                {
                                    allNodes.Add((StrokeNode)n);
                                }
                            }
                        }
                    }
                    //if the intersection is more 50% of the chars of one ink word
                    //delete all strokes in the word
                    //else calculate the size of the intersect strokes
                    float i = ((float)count / count0);
                    // More than half the children crossed deletes the word. With 5 children, 3
                    // crossed gives 0.6 and the whole word goes, while 2 crossed gives 0.4 and the
                    // area test below decides.
                    if (i > 0.5)
                    {
                        strokeNodeList.AddRange(word.GetStrokeNodeList());
                    } 
                    else if(count > 0)
                    {                    
                        RectF rect = new RectF();
                        foreach (StrokeNode n in allNodes)
                        {
                            rect.union(n.GetBoundingRegion());
                        }
                        RectF wordrect = new RectF(word.GetBoundingRegion());
                       
                        // Compares the area covered by the crossed strokes with the word's area. A
                        // word 100 by 40 has 4000, so crossed strokes covering 60 by 40, or 2400,
                        // exceed half and delete the whole word, while 30 by 40, or 1200, do not.
                        double d1 =  wordrect.getHeight() * wordrect.getWidth();
                        double d2 = rect.getHeight() * rect.getWidth();
                        //if the intersection is greater than 50% of total bound size,
                        //delete all strokes in the word
                        if (d2 > d1 / 2)
                        {
                            strokeNodeList.AddRange(word.GetStrokeNodeList());

                        } //both end points of the strikethrough are outside the ink word bounding box
                        else if(!wordrect.contains(new Point(s.getX(0),s.getY(0))) && !wordrect.contains(new Point(s.getX(s.getPointCount()-1),s.getY(s.getPointCount()-1))))
                        {
                            // When neither end point of the line is inside the word's box, the
                            // line passes through the word, so the whole word is deleted.
                            strokeNodeList.AddRange(word.GetStrokeNodeList());
                        }
                        else
                        {
                            // Otherwise the line starts or ends inside the word, and only the
                            // crossed strokes are deleted.
                            foreach (StrokeNode n in allNodes)
                            {
                                if (!strokeNodeList.Contains(n))
                                {
                                    strokeNodeList.Add(n);
                                }
                            }
                        }
                    }               
                }
            }

            // Loose strokes and word strokes are deleted together as one command.
            if (strokeNodeList.Count > 0)
            {
                await this.m_commandInvoker.Invoke(new DeleteStrokesCommand(strokeNodeList, this.m_recongnitionController));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Insert a horizontal space in the current line.
        /// When a vertical line is drawn, this method is called
        /// to detect the stroke's location and insert a space
        /// in the line it intersects with
        /// </summary>
        /// <param name="strokenode"></param>
        /// <returns></returns>
        private async Task<bool> InsertSpace(StrokeNode strokenode)
        {
            // Finds where a vertical line falls in the text and inserts a space through the
            // undoable InsertSpaceCommand, at the stroke's center x and the chosen line's center
            // y. Only the first node the stroke's box hits is examined. When it is not a layout,
            // the page's node list is searched for a paragraph or bullet just to the right. The
            // result is true only when a space was inserted.
            RectF strokebound = new RectF(strokenode.GetBoundingRegion());
            List<Node> nodes = m_pageAccess.GetAllNodesInRectRegion(strokebound);

            if (nodes.Count > 0 && nodes[0] is NodeLayout)
            {
                Node parentnode = nodes[0];
                // For a bulleted list, each bullet is sorted first, since GetScopeNodeForInsert
                // takes the first matching child in order.
                if (parentnode is BulletedList)
                {
                    List<Node> children = parentnode.GetChildren();
                    //when there are multilines,check if the line intersect with strokenode
                    foreach (Node bullet in children)
                    {
                        bullet.Sort();
                        //if the center position of the stroke is inside the bullet
                        BoundingRegion bulletbounds = bullet.GetBoundingRegion();
                        // The stroke falls inside this bullet when its box touches the bullet and
                        // its center x lies between the bullet's left and right.
                        if (bulletbounds.intersect(strokebound) && bulletbounds.getLeft() < strokebound.getCenterX() && strokebound.getCenterX() < bulletbounds.getRight())
                        {
                            Node scopenode = GetScopeNodeForInsert(bullet, strokebound);
                            if (scopenode != null)
                            {
                                bool isLast = true;
                                BoundingRegion scopenodebound = scopenode.GetBoundingRegion();
                                // isLast turns false when the chosen line does not touch the
                                // stroke and ends left of the stroke's right edge; then no space
                                // is inserted.
                                if (scopenodebound.intersect(strokebound) == false && scopenodebound.getRight() < strokebound.getRight())
                                {
                                    isLast = false;
                                }

                                if (isLast)
                                {
                                    double x = strokebound.getCenterX();
                                    double y = scopenodebound.getCenterY();

                                    await this.m_commandInvoker.Invoke(new InsertSpaceCommand(new Point(x, y)));
                                    return true;
                                }
                                // A bullet that matches decides the outcome; later bullets are not
                                // tried.
                                return false;
                            }
                            return false;
                        }

                        //if the stroke intersects the row of a certain bullet,
                        //insert a space before the line it hits
                        BoundingRegion nodelayoutbound = parentnode.GetBoundingRegion();
                        // The bullet's row is widened to the list's full width, so a stroke in the
                        // margin beside the bullet still counts as being in that row.
                        RectF bulletrect = new RectF(nodelayoutbound.getLeft(), bulletbounds.getTop(), nodelayoutbound.getRight(), bulletbounds.getBottom());
                        if (bulletrect.intersect(strokebound))
                        {
                            Node scopenode = null;
                            // GetScopeNodeForVerticalLine2 claims the bullet only when the stroke
                            // lies less than 80 units to its left. A space follows only when a
                            // crossed row starts right of the stroke.
                            bool isinsert = GetScopeNodeForVerticalLine2(bullet, strokebound, ref scopenode);
                            if (isinsert)
                            {
                                if (scopenode != null)
                                {
                                    double x = strokebound.getCenterX();
                                    double y = scopenode.GetBoundingRegion().getCenterY();

                                    await this.m_commandInvoker.Invoke(new InsertSpaceCommand(new Point(x, y)));
                                    return true;
                                }
                                return false;
                            }
                            return false;
                        }
                    }
                }
                else if (parentnode is Paragraph)
                {
                    //when there is a single line
                    parentnode.Sort();
                    // A paragraph is handled like a single bullet, with the same scope and isLast
                    // tests.
                    Node scopenode = GetScopeNodeForInsert(parentnode, strokebound);
                    if (scopenode != null)
                    {
                        bool isLast = true;
                        BoundingRegion scopenodebound = scopenode.GetBoundingRegion();
                        if (scopenodebound.intersect(strokebound) == false && scopenodebound.getRight() < strokebound.getRight())
                        {
                            isLast = false;
                        }

                        if (isLast)
                        {
                            double x = strokebound.getCenterX();
                            double y = scopenodebound.getCenterY();

                            await this.m_commandInvoker.Invoke(new InsertSpaceCommand(new Point(x, y)));
                            return true;
                        }
                        return false;
                    }
                }
            }
            else
            {
                //the stroke does not hit a layout directly: look for a
                //paragraph or bullet just to the right of the stroke
                List<Node> nodelist = this.m_pageAccess.GetNodeList();
                // Top-level nodes are tried in list order, and the first paragraph or bullet that
                // claims the stroke decides, even when it then yields no line.
                foreach (Node node in nodelist)
                {
                    if (node is BulletedList)
                    {
                        List<Node> children = node.GetChildren();
                        foreach (Node bullet in children)
                        {
                            Node scopenode = null;
                            bool isinsert = GetScopeNodeForVerticalLine2(bullet, strokebound, ref scopenode);
                            if (isinsert)
                            {
                                if (scopenode != null)
                                {
                                    double x = strokebound.getCenterX();
                                    double y = scopenode.GetBoundingRegion().getCenterY();

                                    await this.m_commandInvoker.Invoke(new InsertSpaceCommand(new Point(x, y)));
                                    return true;
                                }
                                return false;
                            }
                        }
                    }
                    else if (node is Paragraph)
                    {
                        Node scopenode = null;
                        bool isinsert = GetScopeNodeForVerticalLine2(node, strokebound, ref scopenode);
                        if (isinsert)
                        {
                            if (scopenode != null)
                            {
                                double x = strokebound.getCenterX();
                                double y = scopenode.GetBoundingRegion().getCenterY();

                                await this.m_commandInvoker.Invoke(new InsertSpaceCommand(new Point(x, y)));
                                return true;
                            }
                            return false;
                        }
                    }
                }
            }
            return false;
        }

        private bool InsertParagraph(StrokeNode strokenode)
        {
            // Splits a paragraph or bullet at a Return stroke by queuing an
            // InsertParagraphCommand. Unlike InsertSpace, it uses the stroke's right edge as x,
            // and the command runs on a later pass. Returns true when a command was queued.
            RectF strokebound = new RectF(strokenode.GetBoundingRegion());
            List<Node> nodes = this.m_pageAccess.GetAllNodesInRectRegion(strokebound);

            if (nodes.Count > 0 && nodes[0] is NodeLayout)
            {
                Node node = nodes[0];

                if (node is BulletedList)
                {
                    //when a up to down line intersect with two nodes
                    //or a down up line intersect with two nodes
                    //the first check point is when a down-up line start from left and end in middle
                    List<Node> children = node.GetChildren();
                    foreach (Node bullet in children)
                    {
                        bullet.Sort();

                        BoundingRegion bulletbounds = bullet.GetBoundingRegion();
                        // The stroke's right edge, not its center, must lie within the bullet's
                        // span.
                        if (bulletbounds.intersect(strokebound) && bulletbounds.getLeft() < strokebound.getRight() && strokebound.getRight() < bulletbounds.getRight())
                        {
                            Node scopenode = GetScopeNodeForInsert(bullet, strokebound);
                            if (scopenode != null)
                            {
                                bool isLast = true;
                                BoundingRegion scopenodebound = scopenode.GetBoundingRegion();
                                // When the chosen line does not contain the stroke's right edge
                                // and ends left of it, IsInsertLineLast decides whether to insert.
                                if (!(scopenodebound.intersect(strokebound) && scopenodebound.getLeft() < strokebound.getRight() && strokebound.getRight() < scopenodebound.getRight())
                                    && scopenodebound.getRight() < strokebound.getRight())
                                {
                                    isLast = IsInsertLineLast(bullet, scopenode, strokebound, 1);
                                }

                                if (isLast)
                                {
                                    double x = strokebound.getRight();
                                    double y = scopenodebound.getCenterY();

                                    this.Invoke(new InsertParagraphCommand(new Point(x, y)));
                                    return true;
                                }
                                return false;
                            }
                            return false;
                        }

                        //the second check point:when there is a single line paragraph follow after the down-up line,
                        //the down-up line only intersect with second line
                        ////The bound of bullets
                        BoundingRegion itembounds = node.GetBoundingRegion();
                        // Second check: the stroke meets the bullet's row widened to the list's
                        // width, with its right edge outside the bullet's own span.
                        RectF tmpshowbounds = new RectF(itembounds.getLeft(), bulletbounds.getTop(), itembounds.getRight(), bulletbounds.getBottom());
                        if (tmpshowbounds.intersect(strokebound))
                        {
                            //if the stroke's x is outside the bullet
                            if (bulletbounds.getLeft() > strokebound.getRight() || bulletbounds.getRight() < strokebound.getRight())
                            {
                                double x = strokebound.getRight();
                                double y = strokebound.getCenterY();

                                this.Invoke(new InsertParagraphCommand(new Point(x, y)));
                                return true;
                            }
                        }
                        //if there is a vertical line above certain bullet in the bulletedlist and stroke intersected above the bullet
                        if (bulletbounds.getTop() > strokebound.getTop()
                            && bulletbounds.getBottom() > strokebound.getBottom())
                        {
                            // Third check: a bullet whose top and bottom both exceed the stroke's,
                            // reached without an earlier match, gets the split at the stroke's
                            // position.
                            double x = strokebound.getRight();
                            double y = strokebound.getCenterY();

                            this.Invoke(new InsertParagraphCommand(new Point(x, y)));
                            return true;
                        }
                    }
                }
                else if (node is Paragraph)
                {
                    // Sorted first because GetScopeNodeForInsert takes the first matching child in
                    // order.
                    node.Sort();

                    Node scopenode = GetScopeNodeForInsert(node, strokebound);
                    if (scopenode != null)
                    {
                        bool isLast = true;
                        BoundingRegion scopenodebound = scopenode.GetBoundingRegion();
                        if (!(scopenodebound.intersect(strokebound) && scopenodebound.getLeft() < strokebound.getRight() && strokebound.getRight() < scopenodebound.getRight())
                            && scopenodebound.getRight() < strokebound.getRight())
                        {
                            isLast = IsInsertLineLast(node, scopenode, strokebound, 1);
                        }

                        if (isLast)
                        {
                            double x = strokebound.getRight();
                            double y = scopenodebound.getCenterY();
                            this.Invoke(new InsertParagraphCommand(new Point(x, y)));
                            return true;
                        }
                        return false;
                    }
                }
            }
            else
            {
                //the stroke does not hit a layout directly: check each layout
                //on the page for one beside or below the stroke
                double x1 = strokebound.getLeft();
                // With no layout hit directly, each layout on the page is tested in order, and the
                // first match wins.
                double x2 = strokebound.getRight();

                List<Node> nodelist = this.m_pageAccess.GetNodeList();
                foreach (Node node in nodelist)
                {
                    if (node is NodeLayout)
                    {
                        BoundingRegion nodelayoutbound = node.GetBoundingRegion();
                        double left = nodelayoutbound.getLeft();
                        double right = nodelayoutbound.getRight();
                        if (x2 < left || right < x2)
                        {
                            // The layout's row is widened to reach the stroke. A layout spanning x
                            // 100 to 300 and a stroke spanning 40 to 60 give a test rectangle from
                            // 40 to 300 over the layout's height, which the stroke then has to
                            // intersect.
                            double l1 = (x1 < left) ? x1 : left;
                            double r1 = (x2 > right) ? x2 : right;
                            RectF tmp = new RectF(l1, nodelayoutbound.getTop(), r1, nodelayoutbound.getBottom());
                            if (tmp.intersect(strokebound))
                            {
                                double x = strokebound.getRight();
                                double y = strokebound.getCenterY();
                                this.Invoke(new InsertParagraphCommand(new Point(x, y)));
                                return true;
                            }
                        }
                        else if (nodelayoutbound.getTop() > strokebound.getTop() && nodelayoutbound.getBottom() > strokebound.getBottom()
                            || nodelayoutbound.getTop() > strokebound.getTop() && nodelayoutbound.getBottom() < strokebound.getBottom())
                        {
                            //if the stroke is above one bullet or paragraph
                            double x = strokebound.getRight();
                            // The condition above holds when the layout's top exceeds the stroke's
                            // top and the two bottoms differ.
                            double y = strokebound.getCenterY();
                            this.Invoke(new InsertParagraphCommand(new Point(x, y)));
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the child line of para that the stroke points at, checking children in order. A
        /// child that touches the stroke and contains the stroke's right edge horizontally is
        /// returned at once. Otherwise the first child whose row, widened to the paragraph's width,
        /// meets the stroke ends the search. That child is returned when the stroke's right edge is
        /// outside its span, and null when the edge is inside. If no row is met, the result is
        /// null.
        /// </summary>
        private Node GetScopeNodeForInsert(Node para, RectF recoStrokeNodeBound)
        {
            Node scopenode = null;
            BoundingRegion parabound = para.GetBoundingRegion();
            List<Node> children = para.GetChildren();
            foreach (Node n in children)
            {
                BoundingRegion bound = n.GetBoundingRegion();
                if (bound.intersect(recoStrokeNodeBound) && bound.getLeft() < recoStrokeNodeBound.getRight() && recoStrokeNodeBound.getRight() < bound.getRight())
                {
                    scopenode = n;
                    return scopenode;
                }

                RectF scopenodebound = new RectF(parabound.getLeft(), bound.getTop(), parabound.getRight(), bound.getBottom());
                if (scopenodebound.intersect(recoStrokeNodeBound))
                {
                    if (bound.getLeft() > recoStrokeNodeBound.getRight() || bound.getRight() < recoStrokeNodeBound.getRight())
                    {
                        scopenode = n;
                    }
                    return scopenode;
                }
            }
            return null;
        }

        /// <summary>
        /// Decides whether a stroke just left of para claims it. The stroke's right edge must be
        /// left of para's left by less than 80 units: with para at x 200, a stroke ending at 130 is
        /// 70 away and qualifies, one ending at 110 is 90 away and does not. The stroke must then
        /// meet para's box stretched left to the stroke.
        /// </summary>
        private bool GetScopeNodeForVerticalLine2(Node para, RectF recoStrokeNodeBound, ref Node intersectLine)
        {
                BoundingRegion bound = para.GetBoundingRegion();

                double x1 = recoStrokeNodeBound.getLeft();
                double x2 = recoStrokeNodeBound.getRight();
                double para_left = bound.getLeft();
                if (x2 < para_left)
                {
                    double range = para_left - x2;
                    if (range < 80 && x2 < para_left)
                    {
                        // The test rectangles start at the smaller of the stroke's left and para's
                        // left, so a stroke in the margin can meet them.
                        double new_x = (x1 < para_left) ? x1 : para_left;
                        RectF scopenodebound = new RectF(new_x, bound.getTop(), bound.getRight(), bound.getBottom());
                        if (scopenodebound.intersect(recoStrokeNodeBound))
                        {
                            List<Node> nodes = para.GetChildren();
                            foreach (Node child in nodes)
                            {
                                BoundingRegion nodecontent = child.GetBoundingRegion();
                                RectF selectNodeBounds = new RectF(new_x, nodecontent.getTop(), nodecontent.getRight(), nodecontent.getBottom());
                                //if the child node intersect the vertical line
                                if (selectNodeBounds.intersect(recoStrokeNodeBound))
                                {
                                    // The first crossed row ends the search with true, but
                                    // intersectLine is set only when that row starts right of the
                                    // stroke, so callers can get true with a null node.
                                    if (nodecontent.getLeft() > x2)
                                    {
                                        intersectLine = child;
                                    }
                                    return true;
                                }
                            }
                            // para is claimed but no child row was crossed, so the result is true
                            // with intersectLine left unchanged.
                            return true;
                        }
                    }
                }
            return false;
        }

        /// <summary>
        /// Returns true when insertLine is not the last child of para. For the last child, itype 0
        /// gives false. itype 1 gives true when something follows: another bullet in the same list,
        /// or another layout whose top and bottom both exceed those of the list or paragraph. Every
        /// call in this class passes 1.
        /// </summary>
        private bool IsInsertLineLast(Node para, Node insertLine, RectF recoStrokeNodeBound, int itype)
        {
            bool islast = false;

            List<Node> paragraphchildren = para.GetChildren();
            // IndexOf returns -1 when insertLine is not a child, and -1 + 1 = 0 differs from any
            // non-zero count, so such a line counts as not last and the result is true.
            int index = paragraphchildren.IndexOf(insertLine);
            if (index + 1 != paragraphchildren.Count)
            {
                islast = true;
            }
            else
            {
                if (itype == 0)
                {
                    islast = false;
                }
                else if (itype == 1)
                {
                    // For a bullet, later bullets in the same list are checked first, then layouts
                    // below the whole list.
                    if (para is BulletItem)
                    {
                        Node blist = para.GetParent();
                        List<Node> bchildren = blist.GetChildren();
                        int bindex = bchildren.IndexOf(para);
                        if (bindex + 1 != bchildren.Count)
                        {
                            islast = true;
                        }
                        else
                        {
                            // Only one qualifying layout is needed, hence the break after the
                            // first.
                            BoundingRegion blistbound = blist.GetBoundingRegion();
                            List<Node> nodes = new List<Node>();
                            List<Node> lists = this.m_pageAccess.GetNodeList();
                            foreach (Node list in lists)
                            {
                                if (list is NodeLayout && !list.Equals(blist))
                                {
                                    BoundingRegion lbound = list.GetBoundingRegion();
                                    if ((lbound.getTop() > blistbound.getTop()
                                        && lbound.getBottom() > blistbound.getBottom()))
                                    {
                                        nodes.Add(list);
                                        break;
                                    }
                                }
                            }
                            if (nodes.Count > 0)
                            {
                                islast = true;
                            }
                            else
                            {
                                islast = false;
                            }
                        }
                    }
                    else if (para is Paragraph)
                    {
                        // A plain paragraph looks only for another layout whose top and bottom
                        // both exceed its own.
                        BoundingRegion bound = para.GetBoundingRegion();
                        List<Node> nodes = new List<Node>();
                        List<Node> lists = this.m_pageAccess.GetNodeList();
                        foreach (Node list in lists)
                        {
                            if (list is NodeLayout && !list.Equals(para))
                            {
                                BoundingRegion lbound = list.GetBoundingRegion();
                                if ((lbound.getTop() > bound.getTop()
                                    && lbound.getBottom() > bound.getBottom()))
                                {
                                    nodes.Add(list);
                                    break;
                                }
                            }
                        }
                        if (nodes.Count > 0)
                        {
                            islast = true;
                        }
                        else
                        {
                            islast = false;
                        }
                    }
                }
            }
            // Any para type other than BulletItem and Paragraph leaves islast false at the last
            // child.
            return islast;
        }

    }
}
