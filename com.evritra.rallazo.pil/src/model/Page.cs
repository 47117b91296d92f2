using System;
using System.Collections.Generic;
using System.Linq;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.results;
using Windows.Foundation;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.gesture;



namespace com.evritra.rallazo.pil.model
{
    /// <summary>
    /// This class encapsulates <code>Layout</code> and holds information of
    /// the properties of a page, including Layout. This class could be used
    /// to store information of a page in database and retrieve that page back
    /// to UI. 
    /// </summary>
    public class Page
    {
        /// <summary>
        /// The layout is required and is never replaced after construction, so every delegating
        /// call below can dereference it without a null check.
        /// </summary>
        private BaseLayout m_Layout;
        private WriteableBitmap mBackgroundBitmap;
        private String mBackgroundFilePath;

        private Boolean mBackgroundChanged;

        private String m_createTime;
        private Guid m_ID;

        /// <summary>
        /// A new page stamps its own creation time and a fresh ID; the background starts unset and
        /// unchanged.
        /// </summary>
        public Page(BaseLayout layout)
        {
            if (layout == null)
            {
                throw new ArgumentNullException();
            }

            mBackgroundChanged = false;
            // The time separators are full-width colons, not ASCII ':', so any code parsing this
            // string must expect the same characters.
            String currentTime = DateTime.Now.ToString("yyyy-MM-dd HH：mm：ss：ffff");
            m_createTime = currentTime;
            m_Layout = layout;
            m_ID = Guid.NewGuid();
        }

        /// <summary>
        /// Used when the creation time comes from elsewhere, such as a stored page; the ID is still
        /// newly generated, so callers restoring a page must set ID afterwards.
        /// </summary>
        public Page(String createtime, BaseLayout layout)
        {
            if (layout == null)
            {
                throw new ArgumentNullException();
            }

            mBackgroundChanged = false;
            m_createTime = createtime;
            m_Layout = layout;
            m_ID = Guid.NewGuid();
        }

        /// <summary>
        /// Get the currently node-list from current layout.
        /// </summary>
        /// <returns></returns>
        public List<Node> GetNodeList()
        {
            return m_Layout.GetNodeList();
        }

        /// <summary>
        /// Get the currently InkWord list from current layout.
        /// </summary>
        /// <returns></returns>
        public List<InkWord> GetAllWords()
        {
            return m_Layout.GetAllWords();
        }

        /// <summary>
        /// Removes every node from the page's layout.
        /// </summary>
        public void ClearAndReset()
        {
            m_Layout.Clear();
        }

        /// <summary>
        /// The text lines of all paragraphs on the page.
        /// </summary>
        public List<TextLine> GetTextLineNodes()
        {
            return m_Layout.GetAllLines();
        }

        /// <summary>
        /// The bitmap and the file path are alternative backgrounds: marking the page dirty clears
        /// the path so only the new bitmap is saved.
        /// </summary>
        public void SetBackground(WriteableBitmap bitmap, Boolean markPageDirty)
        {
            mBackgroundBitmap = bitmap;

            // With markPageDirty false the bitmap is attached without touching the changed flag or
            // the path, as when the background is loaded rather than edited.
            if (markPageDirty)
            {
                this.mBackgroundChanged = true;
                this.mBackgroundFilePath = null;
            }
        }

        public WriteableBitmap GetBackground()
        {
            return this.mBackgroundBitmap;
        }
        /// <summary>
        /// Mirror of SetBackground: a dirty change drops the bitmap so the path becomes the only
        /// background source.
        /// </summary>
        public void SetBackgroundFilePath(String path, Boolean markPageDirty)
        {
            mBackgroundFilePath = path;

            if (markPageDirty)
            {
                this.mBackgroundChanged = true;
                this.mBackgroundBitmap = null;
            }
        }

        public String GetBackgroundFilePath()
        {
            return mBackgroundFilePath;
        }

        /// <summary>
        /// PageCreateTime
        /// </summary>
        public String PageCreateTime
        {
            get { return m_createTime; }
            // Assigning the same value is a no-op.
            set
            {
                if (m_createTime == value)
                {
                    return;
                }
                m_createTime = value;
            }
        }

        public Guid ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        /// <summary>
        /// Returns the Layout of current Page.
        /// </summary>
        /// <returns></returns>
        internal BaseLayout GetLayout()
        {
            return m_Layout;
        }

        internal void LoadNode(Node node)
        {
            m_Layout.LoadNode(node);
        }

        /// <summary>
	    /// This method checks whether background is changed. This method is used
	    /// to know whether background is changed or not during file saving.
	    /// </summary>
	    /// <returns></returns>
	    internal Boolean isBackgroundChanged()
        {
            return this.mBackgroundChanged;
        }
    }

    /// <summary>
    /// Inner class Page Access of PIL
    /// Extends IPageAccess
    /// </summary>
    internal class PageAccess : IPageAccess
    {
        /// <summary>
        /// The page being accessed
        /// </summary>
        private Page m_Page;

        /// <summary>
        /// Page observer - Stroke observer
        /// </summary>
        private MsgToViewThread m_PageUpdateObserver = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public PageAccess()
        {
            // The default page uses a WALayout, so GetPage never returns null even before a page
            // is supplied.
            this.m_Page = new Page(new WALayout());
        }


        /// <summary>
        /// A null page leaves the default page from the parameterless constructor in place.
        /// </summary>
        public PageAccess(Page page)
            : this()
        {
            if (page != null)
            {
                this.m_Page = page;
            }
        }

        /// <summary>
        /// Removes the given root node from the layout model
        /// </summary>
        /// <param name="newNode"></param>
        public void RemoveRootNode(Node newNode)
        {
            this.m_Page.GetLayout().RemoveRootNode(newNode);
        }

        public void AddNode(Node newNode)
        {
            this.m_Page.GetLayout().AddNode(newNode);
        }

        /// <summary>
        /// Insert a list of nodes to the current layout.
        /// </summary>
        /// <param name="newNodes"></param>
        public void AddNodes(List<Node> newNodes)
        {
            this.m_Page.GetLayout().AddNodes(newNodes);
        }

        /// <summary>
        /// Register view's stroke observer
        /// </summary>
        /// <param name="l"></param>
        public void RegisterObserver(MsgToViewThread l)
        {
            // The observer is kept so SetPage can re-register it on a replacement page's layout.
            this.m_PageUpdateObserver = l;
            this.m_Page.GetLayout().RegisterObserver(this.m_PageUpdateObserver);
        }

        /// <summary>
        /// UnRegister the stroke observer 
        /// </summary>
        /// <param name="l"></param>
        public void UnRegisterObserver(MsgToViewThread l)
        {
        }

        /// <summary>
        /// Get the current page from the page access
        /// </summary>
        /// <returns></returns>
        public Page GetPage()
        {
            return this.m_Page;
        }

        /// <summary>
        /// Set the givne page to the page access
        /// </summary>
        /// <param name="p"> the given page.</param>
        public void SetPage(Page p)
        {
            if (p != null)
            {
                this.m_Page = p;

                // The observer is told the page was cleared, so a paragraph delete and undo leave no stale ink.
                if (this.m_PageUpdateObserver != null)
                {
                    this.m_PageUpdateObserver.PageCleared();
                    this.RegisterObserver(this.m_PageUpdateObserver);
                }

                this.DeselectAllNodes();
            }
        }

        public void RemoveLastStrokeNode()
        {
            this.m_Page.GetLayout().RemoveLastStrokeNode();
        }

        public List<Stroke> GetAllStrokesList()
        {
            return this.m_Page.GetLayout().GetAllStrokesList();
        }

        /// <summary>
        /// Gets the all nodes list
        /// </summary>
        /// <returns>the list of all nodes</returns>
        public List<Node> GetNodeList()
        {
            return this.m_Page.GetLayout().GetNodeList();
        }

        /// <summary>
        /// Gets the all selected nodes list
        /// </summary>
        /// <returns>the list of all selected nodes</returns>
        public List<Node> GetSelectedNodes()
        {
            return this.m_Page.GetLayout().GetSelectedNodes();
        }

        /// <summary>
        /// Selects the given node
        /// </summary>
        /// <param name="n">the node which to be selected</param>
        public void SelectNode(Node n)
        {
            this.m_Page.GetLayout().SelectNode(n);
        }

        /// <summary>
        /// Selects the list of nodes
        /// </summary>
        /// <param name="nodes">the nodes which to be selected</param>
        public void SelectNodes(List<Node> nodes)
        {
            this.m_Page.GetLayout().SelectNodes(nodes);
        }

        /// <summary>
        /// Deselects the give node, if it was selected.
        /// </summary>
        /// <param name="n">the node which to be deselected</param>
        public void DeselectNode(Node n)
        {
            this.m_Page.GetLayout().DeselectNode(n);
        }

        /// <summary>
        /// Deselects all selected nodes
        /// </summary>
        public void DeselectAllNodes()
        {
            this.m_Page.GetLayout().DeselectAllNodes();
        }

        /// <summary>
        /// Copy the given node specified for calling copy()
        /// </summary>
        /// <param name="n">The node which may have been copied by calling copy()</param>
        public void CopyNode(Node n)
        {
            this.m_Page.GetLayout().CopyNode(n);
        }

        /// <summary>
        /// decopy all copied nodes
        /// </summary>
        public void DecopyAllNodes()
        {
            this.m_Page.GetLayout().DecopyAllNodes();
        }

        /// <summary>
        /// Gets the list of all nodes in copy stack
        /// </summary>
        /// <returns>the list of all nodes in copy stack</returns>
        public List<Node> GetCopiedNodes()
        {
            return this.m_Page.GetLayout().GetCopiedNodes();
        }

        /// <summary>
        /// Gets the insert paragraph of the current layout
        /// </summary>
        public Paragraph GetInsertParagraph()
        {
            return this.m_Page.GetLayout().GetInsertParagraph();
        }

        public void SetInsertParagraph(Paragraph p)
        {
            this.m_Page.GetLayout().SetInsertParagraph(p);
        }

        /// <summary>
        /// Clears all contents from the layout model
        /// </summary>
        public void Clear()
        {
            this.m_Page.GetLayout().Clear();
        }

        /// <summary>
        /// Removes the given node from the current layout
        /// </summary>
        /// <param name="s">the given node to be removed</param>
        public void RemoveStrokeNode(StrokeNode s)
        {
            this.m_Page.GetLayout().RemoveStrokeNode(s);
        }

        public void RemoveStrokeNodeList(List<Node> StrokeNodes)
        {
            this.m_Page.GetLayout().RemoveStrokeNodeList(StrokeNodes);

        }

        /// <summary>
        /// Returns all the lines in the current page
        /// </summary>
        /// <returns>the list of all lines in the page</returns>
        public List<TextLine> GetAllLines()
        {
            return this.m_Page.GetLayout().GetAllLines();
        }

        /// <summary>
        /// Returns all the words in the current page
        /// </summary>
        /// <returns>the list of all words in the page</returns>
        public List<InkWord> GetAllWords()
        {
            return this.m_Page.GetLayout().GetAllWords();
        }

        public void RemoveNodes(List<Node> nodes)
        {
            this.m_Page.GetLayout().RemoveNodes(nodes);
        }

        public List<Node> GetRootNodesInRectRegion(RectF rect)
        {
            return this.m_Page.GetLayout().GetRootNodesInRectRegion(rect);
        }

        public List<Node> GetAllNodesInRectRegion(RectF rect)
        {
            return this.m_Page.GetLayout().GetAllNodesInRectRegion(rect);
        }

        public List<Node> GetMostRecentStrokeNodes(int count)
        {
            return this.m_Page.GetLayout().GetMostRecentStrokeNodes(count);
        }

        public List<Node> GetAllEraserChildrenStrokeNodes(RectF rect)
        {
            return this.m_Page.GetLayout().GetAllEraserChildrenStrokeNodes(rect);
        }

        public List<Node> GetAllChildrenStrokeNodesInRectRegion(Node root, RectF rect)
        {
            return this.m_Page.GetLayout().GetAllChildrenStrokeNodesInRectRegion(root, rect);
        }

        public List<Node> GetRootNodesInPolygonRegion(ArtificialPolygon polygon)
        {
            return this.m_Page.GetLayout().GetRootNodesInPolygonRegion(polygon);
        }

        public List<Node> GetAllNodesInPolygonRegion(ArtificialPolygon polygon)
        {
            return this.m_Page.GetLayout().GetAllNodesInPolygonRegion(polygon);
        }

        public List<InkWord> GetWordsInPolygonRegion(ArtificialPolygon polygon)
        {
            return this.m_Page.GetLayout().GetWordsInPolygonRegion(polygon);
        }

        public List<InkShape> GetShapeNodesInRectRegion(RectF rect)
        {
            return this.m_Page.GetLayout().GetShapeNodesInRectRegion(rect);
        }

        public List<InkWord> GetWordsInRectRegion(RectF rect)
        {
            return this.m_Page.GetLayout().GetWordsInRectRegion(rect);
        }

        /// <summary>
        /// Always marks the page dirty, so the bitmap replaces any file-path background at save
        /// time.
        /// </summary>
        public void SetPageBackground(WriteableBitmap b)
        {
            this.m_Page.SetBackground(b, true);
        }

        /// <summary>
        /// Always marks the page dirty, so the path replaces any bitmap background at save time.
        /// </summary>
        public void SetPageBackgroundFilePath(String filePath)
        {
            this.m_Page.SetBackgroundFilePath(filePath, true);
        }

        /// <summary>
        /// Returns the layout as a pretty-printed string
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            return this.m_Page.GetLayout().ToString();
        }

        public List<Node> GetAllChildrenNodes()
        {
            return this.m_Page.GetLayout().GetAllChildrenNodes();
        }

        public List<StrokeNode> GenerateRecognitionRequest()
        {
            return this.m_Page.GetLayout().GenerateRecognitionRequest();
        }

        public void BuildLayout(List<RResult> recoresult)
        {
            this.m_Page.GetLayout().BuildLayout(recoresult);
        }

        public Boolean IsEmpty()
        {
            return this.m_Page.GetLayout().IsEmpty();
        }

        public void InsertSpace(Point location)
        {
            this.m_Page.GetLayout().InsertSpace(location);
        }

        public void InsertParagraph(Point location)
        {
            this.m_Page.GetLayout().InsertParagraph(location);
        }

        public void UpdateNodes(List<Node> nodelist)
        {
            this.m_Page.GetLayout().UpdateNodes(nodelist);
        }

    }

    /// <summary>
    /// Constants
    /// </summary>
    public class PageConstants
    {
        public static string TAG = typeof(PageConstants).Name;
        /// <summary>
        /// Instance field, unlike most constants here, so it is only reachable through a
        /// PageConstants object.
        /// </summary>
        public string[] GESTURES = { "x", "X", "[", "]", "[]", "][" };

        public static int CURSOR_RADIUS_PX = 200;

        // constraints for input stroke
        public static double W_DX_MAX = 150.0;
        public static double W_DX_MIN = 20.0;
        public static double W_DY_MAX = 50.0;

        public static double TL_DX_MIN = -100.0;
        public static double TL_DX_MAX = 100.0;
        public static double TL_DY_MAX = 150.0;

        // constants for cursor context
        public static double CONTEXT_X_DEFAULT = 60.0;
        public static double CONTEXT_X_MIN = 40.0;
        public static double CONTEXT_Y_DEFAULT = 60.0;
        public static double CONTEXT_Y_MIN = 30.0;

        public static double CONTEXT_MIN_STROKE_COUNT = 1.0;

        public static double DEFAULT_W_HEIGHT = 40.0;
        /// <summary>
        /// Derived once from the unscaled height: 40 * 1.25 = 50; it is not updated when
        /// DEFAULT_W_HEIGHT is scaled.
        /// </summary>
        public static double DEFAULT_LINE_SPACING = DEFAULT_W_HEIGHT * 1.25;
        /// <summary>
        /// Derived at type initialisation from the unscaled values: (150 - 20) / 4 = 32.5;
        /// scaleConstants does not recompute it.
        /// </summary>
        public static double DEFAULT_WORD_SPACING = (W_DX_MAX - W_DX_MIN) / 4.0;

        public static double DEFAULT_ARC = 50.0;
        public static double PARACHECK_Y_MIN = 70.0;
        public static double AVE_LETTER_WIDTH_MIN = 40.0;
        public static double INTERSECT_OVERLAP_THRESHOLD = 0.1;

        public static readonly double MULTILINE_OVERLAP_THRESHOLD = 0.5;
        public static readonly double LINE_FORMAT_THREAHOLD = 0.5;
        public double SEL_WIDTH = 8.0;
        public uint SEL_COLOR = 0x808c8c8c;

        public long SESSION_TIMEOUT = 5000;

        // UI constants
        public const String BULLET_PATTERN = @"^[\*\-\~\^_\=]";
        public const String BULLET_START_STRING = " *-~^_=";
        public const String OPEN_BRACKET_PATTERN = @"[\[\{\(]";
        public const String CLOSE_BRACKET_PATTERN = @"[\]\}\)]";

        public static double PX_TO_DP = 1.0f;
        public static Boolean ENABLE_HW_GUIDES = true;


        public int RESULT_IMAGE_SEARCH;

        /// <summary>
        /// Multiplies in place, so calling it twice compounds the scale (k = 2 twice turns W_DX_MAX
        /// 150 into 600). The spacing, context and threshold values are left unscaled.
        /// </summary>
        public static void scaleConstants(float k_dpi)
        {
            W_DX_MAX *= k_dpi;
            W_DX_MIN *= k_dpi;
            W_DY_MAX *= k_dpi;

            TL_DX_MIN *= k_dpi;
            TL_DX_MAX *= k_dpi;
            TL_DY_MAX *= k_dpi;

            DEFAULT_W_HEIGHT *= k_dpi;

            DEFAULT_ARC *= k_dpi;

            // Rounded back to int: 200 * 1.5 = 300.
            CURSOR_RADIUS_PX = (int)Math.Round(CURSOR_RADIUS_PX * k_dpi);
            // PX_TO_DP is overwritten, not multiplied, so it always holds the latest factor.
            PX_TO_DP = k_dpi;
        }
    }
}
