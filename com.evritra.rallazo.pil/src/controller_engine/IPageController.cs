/*
 * Defines what a page controller offers its callers: adding strokes as ink or as gestures,
 * selecting, deleting, copying and pasting, erasing, undo and redo, locking, and reading the
 * page's nodes. It also defines the PageUpdateObserver callbacks through which changes are
 * reported, and delegates for selection, recognition completion and gesture detection.
 */
using System.Collections.Generic;
using com.evritra.rallazo.pil.gesture;
using Windows.Foundation;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using System.Threading;
using System.Threading.Tasks;

namespace com.evritra.rallazo.pil.controller_engine
{
    public interface IPageController
    {
        /// Observer management
        void RegisterObserver(PageUpdateObserver l, SynchronizationContext context);

        void UnRegisterObserver(PageUpdateObserver l);

        /// ADD APIS        
        void AddStrokeNode(StrokeNode s);
        
        void AddStrokeNodeAsGesture(StrokeNode stroke);  
      
        //// SELECT APIS
        void Select(double left, double bottom, double top, double right);
        
        //// DELETE APIS
        void Delete();

        /// <summary>
        /// The region overload of Delete takes its bounds in left, bottom, top, right order, the
        /// same order as Select, not the usual left, top, right, bottom.
        /// </summary>
        void Delete(double left, double bottom, double top, double right);

        //// CUT/COPY/PASTE APIS
        void Copy();

        void Paste( double x, double y);

        //// ERASER APIS
        void OnErase(StrokeNode strokenode);

        void EndErase(StrokeNode strokenode);

        /// ///// UNDO APIS
        void UndoCommand();

        /// ///// REDO APIS
        void RedoCommand();

        //// GESTURE APIS         
        void ProcessGesture(InkGesturePacket packet);

        void DeselectAll();

        void ClearPage();

        void SetPage(Page p);

        void LockPage();

        void UnLockPage();

        List<Node> GetAllNodes();

        Page GetCurrentPage();

        /// <summary>
        /// The only asynchronous member; callers await the list of selected words.
        /// </summary>
        Task<List<InkWord>> GetSelectedText();

        List<Node> GetSelectedNodes();

        bool IsPageEmpty();
    }

    /// Observer interface
    public interface PageUpdateObserver
    {
        /// <summary>
        /// Change callbacks receive a list of nodes per call rather than a single node.
        /// </summary>
        void NodeUpdated(List<Node> nodelist);

        void NodeAdded(List<Node> nodelist);

        void NodeRemoved(List<Node> nodelist);

        void PageCleared();

        void SetPageComplete();

        void PageLocked();
        void PageUnLocked();
    }

    /// Callback Delegates
    public delegate void NodeSelectedDelegate();
    public delegate void RecognitionPageCmdFinished();
    public delegate void InkGestureDetectedDelegate(InkGesturePacket packet);

}
