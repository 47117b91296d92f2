using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.results;
using System.Collections.Generic;
using Windows.Foundation;
using RectF = com.evritra.rallazo.pil.nodes.RectF;

namespace com.evritra.rallazo.pil.model
{
    /// <summary>
    /// IPageAccess is an object oriented structure of a page. 
    /// The outstanding premise of this model is to encapsulate all complexities of Node based architecture.
    /// In order to have these primitive API work, the model needs to possess the following characteristics:
    ///    
    /// 1. The structure could create sequences and graph use the finest elements.
    /// 2. The structure could arrange those objects into proper layouts.
    /// 3. The structure could quickly query the objects and layouts by coordinate parameters, or even by their inter-connection.
    /// 4. The structure could be used efficiently to determine the changes to refresh.
    /// 5. The structure could be modified by external module under a locked mode.
    /// </summary>
    internal interface IPageAccess
    {
        /// Observer Management
        void RegisterObserver(MsgToViewThread l);

        /// <summary>
        /// Removes an observer added with RegisterObserver.
        /// </summary>
        void UnRegisterObserver(MsgToViewThread I);

        /// <summary>
        /// Removes the node from the root level of the page.
        /// </summary>
        void RemoveRootNode(Node newNode);

        void AddNode(Node newNode);

        void AddNodes(List<Node> newNodes);

        /// Returns a list of all the strokes in the current page
        List<Stroke> GetAllStrokesList();

        /// Returns a list of all the strokes in the current hierarchy that are part of paragraphs
        List<Node> GetNodeList();
        
        /// <summary>
        /// All descendant nodes, not only the root level.
        /// </summary>
        List<Node> GetAllChildrenNodes();

        //// Selected Nodes

        /// SELECT APIS
        List<Node> GetSelectedNodes();

        /// <summary>
        /// Selection calls change only the selected set, not the nodes.
        /// </summary>
        void SelectNode(Node n);

        void SelectNodes(List<Node> nodes);

        void DeselectNode(Node n);

        void DeselectAllNodes();

        /// COPY APIS
        void CopyNode(Node n);

        /// <summary>
        /// Empties the copied set that GetCopiedNodes returns.
        /// </summary>
        void DecopyAllNodes();

        List<Node> GetCopiedNodes();

        ///// PASTE APIS
        Paragraph GetInsertParagraph();

        /// <summary>
        /// Sets the paragraph that paste inserts into.
        /// </summary>
        void SetInsertParagraph(Paragraph p);

        ///// Clear out the list 
        void Clear();

        ///// DELETE APIS
        void RemoveStrokeNode(StrokeNode s);

        /// <summary>
        /// Takes general Node items, though it removes stroke nodes.
        /// </summary>
        void RemoveStrokeNodeList(List<Node> s);

        /// Returns all Words at lower level of tree from the root
        List<InkWord> GetAllWords();

        void RemoveNodes(List<Node> nodes);

        /// Returns all the Nodes from root of the page in a specified region
        List<Node> GetRootNodesInRectRegion(RectF rect);
        
        /// Returns all Node types from bottom layer of tree from node n
        List<Node> GetAllNodesInRectRegion(RectF rect);

        /// Returns all the Nodes from root of the page in a specified region
        List<Node> GetRootNodesInPolygonRegion(ArtificialPolygon polygon);

        /// Returns all the Nodes from root of the page in a specified region
        List<Node> GetAllNodesInPolygonRegion(ArtificialPolygon polygon);
        
        /// Region Search

        /// Search Word Nodes In Polygon Region
        List<InkWord> GetWordsInPolygonRegion(ArtificialPolygon polygon);

        /// Search InkShape Nodes In Region
        List<InkShape> GetShapeNodesInRectRegion(RectF rect);

        /// Search Word Nodes In Region
        List<InkWord> GetWordsInRectRegion(RectF rect);

        /// Eraser Region Search

        ///GetAllEraserChildrenStrokeNodes()
        ///Gather all the StrokeNode which present those corresponding to Eraser Stroke of StrokePath Children Node.
        List<Node> GetAllEraserChildrenStrokeNodes(RectF r);
       
        /// Recognition APIS
        /// Get all the strokes from the Node data structure, to be used for Recognition
        List<StrokeNode> GenerateRecognitionRequest();
        
        //// Layout APIS
        
        /// Builds layout from the recognition results
        void BuildLayout(List<RResult> recoresult);
        
        /// Checks if the data structure is empty.
        bool IsEmpty();

        /// <summary>
        /// Inserts a space at the page point given.
        /// </summary>
        void InsertSpace(Point location);

        /// <summary>
        /// Starts a new paragraph at the page point given.
        /// </summary>
        void InsertParagraph(Point location);

        /// <summary>
        /// Updates the nodes listed.
        /// </summary>
        void UpdateNodes(List<Node> nodelist);
    }
    
}
