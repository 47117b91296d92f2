/*
 * Converts a page's node tree to and from an InkML document. Saving builds an InkInk in memory in
 * three steps: first one context with X, Y, force and time channels, then one brush per available
 * pen keyed by pen ID, then one annotated trace group per supported top-level node. Children and
 * strokes are added to those groups recursively as nested groups and leaves, and the tree is
 * exported to an XDocument and written to the file. Loading parses the file back and reads each
 * group's nodeType annotation to rebuild words, paragraphs and text lines, attaching stroke leaves
 * to their enclosing node or to the page. The background-image helper writes or moves a JPEG
 * beside the ink file and records its path as an annotation on the ink root.
 */
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Media.Imaging;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices.WindowsRuntime;
using System.IO;

using com.evritra.rallazo.pil.inkml;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.model 
{
    /// <summary>
    /// Holds state shared across calls: the pen-to-brush map that leaf building reads during a
    /// save, and a text buffer that top-level paragraph loading appends to. Each save replaces the
    /// map, so one instance can serve several saves.
    /// </summary>
    public class StorageInkMLWrapper
    {
        private static readonly string TAG = "StorageInkMLWrapper";
        /// <summary>
        /// Annotation key on each trace group naming the node's class; loading compares its value,
        /// ignoring case, against type names to choose how to rebuild the group.
        /// </summary>
        private static readonly string NODE_TYPE = "nodeType";
        /// <summary>
        /// Annotation key for a node's recognized text or, for shapes, its label.
        /// </summary>
        private static readonly string RECOGNIZED = "recognized";
        /// <summary>
        /// Annotation key for an InkWord's language, stored as the string form of GetLanguage().
        /// </summary>
        private static readonly string LANGUAGE = "language";
        /// <summary>
        /// Annotation key set on the ink root to the page's background image path.
        /// </summary>
        private static readonly string BACKGROUND_IMAGE = "background_image";

        /// <summary>
        /// Maps a pen's ID to the InkBrush defined for it. buildBrushDictionary fills it at the
        /// start of each save, and every stroke is looked up here so its leaf references the brush
        /// of the pen that drew it.
        /// </summary>
        private Dictionary<Guid, InkBrush> m_brushDictionary;
        /// <summary>
        /// Collects the recognized text of each top-level paragraph read by LoadPageFromFile,
        /// appended with no separator; it keeps growing across loads on the same instance.
        /// </summary>
        private StringBuilder m_paragraphText;

        public StorageInkMLWrapper()
        {
            m_brushDictionary = new Dictionary<Guid, InkBrush>();
            m_paragraphText = new StringBuilder();
        }

        /// <summary>
        /// Builds the whole InkML tree in memory, then writes it to the file. Returns false when
        /// the export or the write fails; a failed export leaves the existing file as it was.
        /// </summary>
        public bool SavePageToFile(System.IO.FileInfo file, Page page, Guid documentID)
        {
            InkInk ink = new InkInk();
            // The document GUID is stored in its default string form.
            ink.SetDocumentId("" + documentID);
            // Definitions are attached before the context and brushes are built, because both
            // register elements through ink.GetDefinitions().
            InkDefinitions definitions = new InkDefinitions(ink);
            ink.SetDefinitions(definitions);

            InkContext context = buildInkContext(ink);
            ink.SetCurrentContext(context);

            // Must run before any trace is built: buildInkTraceLeaf looks up each stroke's pen in
            // the map this fills.
            this.buildBrushDictionary(ink);

            // Only top-level nodes are dispatched here. Each supported one becomes a trace group
            // with no parent group, added straight to the ink, and its descendants are handled by
            // the builders below.
            foreach (Node node in page.GetNodeList())
            {
                if (node is Arrow || node is Ellipse || node is ImageNode)
                {
                    //ignore the 3 types for inkml saving
                }
                else if (node is TextLine)
                {
                    // TextLine and Paragraph groups are filled from their child nodes through
                    // buildInkTraceGroup, not from strokes held directly by the node.
                    InkTraceGroup traceGroup = new InkTraceGroup(ink, null);
                    traceGroup.Annotate(NODE_TYPE, typeof(TextLine).Name);
                    traceGroup.Annotate(RECOGNIZED, ((TextLine)node).GetText());
                    this.buildInkTraceGroup(node, traceGroup);
                    ink.AddTrace(traceGroup);
                }
                else if (node is Paragraph)
                {
                    InkTraceGroup traceGroup = new InkTraceGroup(ink, null);
                    traceGroup.Annotate(NODE_TYPE, typeof(Paragraph).Name);
                    traceGroup.Annotate(RECOGNIZED, ((Paragraph)node).GetText());
                    this.buildInkTraceGroup(node, traceGroup);
                    ink.AddTrace(traceGroup);
                }
                else if (node is BulletedList)
                {
                    // A list is saved as its items' paragraphs, which load back as paragraphs.
                    foreach (Node item in node.GetChildren())
                    {
                        InkTraceGroup traceGroup = new InkTraceGroup(ink, null);
                        traceGroup.Annotate(NODE_TYPE, typeof(Paragraph).Name);
                        // The cast requires every item of the list to be a Paragraph.
                        traceGroup.Annotate(RECOGNIZED, ((Paragraph)item).GetText());
                        this.buildInkTraceGroup(item, traceGroup);
                        ink.AddTrace(traceGroup);
                    }
                }
                else if (node is Rectangle || node is Triangle)
                {
                    //ignore the 2 types for inkml saving
                }
                else if (node is InkWord)
                {
                    InkTraceGroup traceGroup = new InkTraceGroup(ink, null);
                    traceGroup.Annotate(NODE_TYPE, typeof(InkWord).Name);
                    traceGroup.Annotate(RECOGNIZED, ((InkWord)node).GetText());
                    // The language is kept as a string; the top-level load path turns it back with
                    // Enum.TryParse.
                    traceGroup.Annotate(LANGUAGE, ((InkWord)node).GetLanguage() + "");
                    this.buildInkTraceLeaf(node, traceGroup);   //save InkWord node together with its strokes
                    ink.AddTrace(traceGroup);
                }
                else if (node is StrokeNode)
                {
                    // A bare stroke node still gets its own group holding one leaf per stroke, so
                    // loading can recognise it by nodeType.
                    InkTraceGroup traceGroup = new InkTraceGroup(ink, null);
                    traceGroup.Annotate(NODE_TYPE, typeof(StrokeNode).Name);
                    this.buildInkTraceLeaf(node, traceGroup);
                    ink.AddTrace(traceGroup);
                }
            }

            // A fresh XML document receives the export. If the handler yields none, nothing is
            // written and the method still returns true.
            XmlHandler handler = new XmlHandler();

            System.Xml.Linq.XDocument xdoc = null;
            handler.CreateNewXMLDocument();
            xdoc = handler.GetDocument();
            if (xdoc != null)
            {
                try
                {
                    ink.ExportToInkML(xdoc);
                }
                catch (Exception e)
                {
                    return false;
                }

                try
                {
                    // XDocument.Save creates or overwrites the file at this full path in one call.
                    xdoc.Save(file.FullName);
                }
                catch (Exception e)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Rebuilds a page from an InkML file. It returns null when the file is absent or cannot be
        /// loaded as XML. If the ink cannot be read from the XML, it returns a page with no nodes.
        /// The page is named after the file name and uses the given layout, or a new BaseLayout
        /// when none is passed.
        /// </summary>
        public async Task<Page> LoadPageFromFile(System.IO.FileInfo file, BaseLayout layout=null)
        {
            // Refresh re-reads the file's attributes, so Exists reflects the disk now rather than
            // when the FileInfo was created.
            file.Refresh();
            if (!file.Exists) { return null; }
            string name = file.Name;

            Page page = new Page(name, layout==null? new BaseLayout() : layout);



            {
                XmlHandler handler = new XmlHandler();

                try
                {
                    // Any load or parse exception sets page to null, which skips the rest and
                    // becomes the return value.
                    System.Xml.Linq.XDocument xdoc = System.Xml.Linq.XDocument.Load(file.FullName);
                    handler.LoadFromFile(xdoc);
                }
                catch (Exception e)
                {
                    page = null;
                }

                if (page != null)
                {
                    System.Xml.Linq.XDocument document = handler.GetDocument();
                    InkInk ink = null;

                    //InkInk.LoadFromXMLDocument may return a null object if the InkML file is not saved in EvritraPenInputLib!
                    //In the case, the user need to dump the Ink data himself
                    try
                    {
                        // If this throws, ink stays null and the page is returned with no nodes.
                        ink = InkInk.LoadFromXMLDocument(document);
                    }
                    catch (Exception e)
                    {
                        // To trace, should never happen unless developer frame the various classes like the InkCanvasTransform etc. wrongly!!!
                    }

                    if (ink != null)
                    {
                        List<InkTrace> traces = ink.GetTraces();

                        // Top-level traces are dispatched by kind: a bare leaf becomes a
                        // StrokeNode loaded onto the page, and a group is handled according to its
                        // nodeType annotation.
                        foreach (InkTrace inkTrace in ink.GetTraces())
                        {
                            if (inkTrace.IsLeaf())
                            {
                                this.processInkTraceLeaf((InkTraceLeaf)inkTrace, null, page);
                            }
                            else
                            {
                                string nodeType = inkTrace.GetAnnotation(NODE_TYPE);
                                // Names are compared in the current culture ignoring case. A
                                // missing annotation is null, matches none of these names and
                                // falls through to the final else branch.
                                if (typeof(Arrow).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase)
                                        || typeof(Circle).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase)
                                        || typeof(Ellipse).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase)
                                        || typeof(ImageNode).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase) //image node is not saved to the file, so won't handle this type
                                        ) 
                                {
                                    //ignore the 3 node types when loading

                                }
                                else if (typeof(InkWord).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase))
                                {
                                    string recognized = inkTrace.GetAnnotation(RECOGNIZED);
                                    InkWord word = new InkWord();
                                    word.SetText(recognized);
                                    RecoLanguage language;
                                    // Parsed by enum name: for example a stored "en_US" yields
                                    // RecoLanguage.en_US. An unknown or missing value leaves the
                                    // word's default language.
                                    if (Enum.TryParse(inkTrace.GetAnnotation(LANGUAGE), out language))
                                    {
                                        word.SetLanguage(language);
                                    }

                                    // With the word as parent and a null page, every leaf in this
                                    // group adds its stroke to the word. processInkTraceLeaf casts
                                    // the parent to InkNode. The word is loaded onto the page only
                                    // after its strokes are in place.
                                    this.processInkTraceGroup((InkTraceGroup)inkTrace, word, null);
                                    page.LoadNode(word);
                                }
                                else if (typeof(InkNode).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // InkNode groups create no node of their own; with a null
                                    // parent, each leaf inside becomes a separate StrokeNode on
                                    // the page.
                                    this.processInkTraceGroup((InkTraceGroup)inkTrace, null, page);
                                }
                                else if (typeof(StrokeNode).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase))
                                {
                                    this.processInkTraceGroup((InkTraceGroup)inkTrace, null, page);
                                }
                                else if (typeof(Paragraph).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase))
                                {
                                    string recognized = inkTrace.GetAnnotation(RECOGNIZED);
                                    // The buffer is recreated only if it is null, so text from
                                    // earlier loads on this instance is kept.
                                    if (this.m_paragraphText == null)
                                    {
                                        this.m_paragraphText = new StringBuilder();
                                    }
                                    // A null annotation is skipped for the buffer but still passed
                                    // to setText.
                                    if (recognized != null)
                                    {
                                        this.m_paragraphText.Append(recognized);
                                    }
                                    Paragraph paragraph = new Paragraph();
                                    paragraph.setText(recognized);
                                    // The paragraph is the parent for this group's leaves and for
                                    // any word or text line built from its nested groups.
                                    this.processInkTraceGroup((InkTraceGroup)inkTrace, paragraph, null);
                                    page.LoadNode(paragraph);
                                }
                                else if (typeof(Rectangle).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase)
                                        || typeof(Triangle).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase)
                                        ) 
                                {
                                    //ignore the 2 types when loading

                                }
                                else if (typeof(TextLine).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase))
                                {
                                    string recognized = inkTrace.GetAnnotation(RECOGNIZED);
                                    TextLine textLine = new TextLine();
                                    textLine.setText(recognized);

                                    // Same pattern as the word branch: strokes and nested nodes
                                    // are attached to the text line before it is loaded onto the
                                    // page.
                                    this.processInkTraceGroup((InkTraceGroup)inkTrace, textLine, null);
                                    page.LoadNode(textLine);
                                }
                                else
                                {
                                    // Groups with an unknown or missing nodeType are still
                                    // unwrapped, so their leaves become page-level stroke nodes
                                    // rather than being dropped.
                                    this.processInkTraceGroup((InkTraceGroup)inkTrace, null, page);
                                }
                            }
                        }
                    }
                }

            }

            return page;
        }

        /// <summary>
        /// Walks one group's children depth-first. When parentNode is non-null, the strokes of
        /// direct leaves go to it, and it becomes the parent of any word, paragraph or text line
        /// built from nested groups. When parentNode is null, leaves go onto the page as
        /// StrokeNodes, and a node built from a nested group is attached to nothing. InkNode,
        /// StrokeNode and unknown groups pass parentNode through unchanged.
        /// </summary>
        private void processInkTraceGroup(InkTraceGroup trace, Node parentNode, Page page)
        {
            foreach (InkTrace inkTrace in trace.GetTraces())
            {
                if (inkTrace.IsLeaf())
                {
                    processInkTraceLeaf((InkTraceLeaf)inkTrace, parentNode, page);
                }
                else
                {
                    string nodeType = inkTrace.GetAnnotation(NODE_TYPE);
                    if (typeof(Arrow).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase)
                            || typeof(Circle).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase)
                            || typeof(Ellipse).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase)
                            || typeof(ImageNode).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase)   //image node is not saved to the file, so won't handle this type
                            )
                    {
                        //ignore the 3 node types when loading

                    }
                    else if (typeof(InkWord).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Unlike the top-level path, the language here is matched against three
                        // literal names only; any other value keeps the word's default language.
                        string recognized = inkTrace.GetAnnotation(RECOGNIZED);
                        string language = inkTrace.GetAnnotation(LANGUAGE);
                        InkWord word = new InkWord();
                        word.SetText(recognized);
                        if ("zh_CN".Equals(language))
                        {
                            word.SetLanguage(RecoLanguage.zh_CN);
                        }
                        else if ("en_GB".Equals(language))
                        {
                            word.SetLanguage(RecoLanguage.en_GB);
                        }
                        else if ("en_US".Equals(language))
                        {
                            word.SetLanguage(RecoLanguage.en_US);
                        }

                        // The new word becomes the parent of everything below it, so its leaves
                        // never reach the page passed along here.
                        this.processInkTraceGroup((InkTraceGroup)inkTrace, word, page);
                        if(word != null && parentNode != null)
                        {
                            parentNode.AddChild(word, -1);
                        }
                    }
                    else if (typeof(InkNode).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Treated as a plain wrapper: its contents are read as if they sat
                        // directly in the current group.
                        this.processInkTraceGroup((InkTraceGroup)inkTrace, parentNode, page);
                    }
                    else if (typeof(StrokeNode).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        this.processInkTraceGroup((InkTraceGroup)inkTrace, parentNode, page);
                    }
                    else if (typeof(Paragraph).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        string recognized = inkTrace.GetAnnotation(RECOGNIZED);
                        Paragraph paragraph = new Paragraph();
                        paragraph.setText(recognized);
                        // The paragraph is filled before it is added to parentNode; AddChild is
                        // called with -1 for every node attached this way.
                        this.processInkTraceGroup((InkTraceGroup)inkTrace, paragraph, page);
                        if (parentNode != null)
                        {
                            parentNode.AddChild(paragraph, -1);
                        }
                    }
                    else if (typeof(Rectangle).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase)
                            || typeof(Triangle).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase)
                            ) 
                    {
                        //ignore the 2 node types when loading

                    }
                    else if (typeof(TextLine).Name.Equals(nodeType, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        string recognized = inkTrace.GetAnnotation(RECOGNIZED);
                        TextLine textLine = new TextLine();
                        textLine.setText(recognized);
                        this.processInkTraceGroup((InkTraceGroup)inkTrace, textLine, page);
                        if (parentNode != null)
                        {
                            parentNode.AddChild(textLine, -1);
                        }
                    }
                    else
                    {
                        this.processInkTraceGroup((InkTraceGroup)inkTrace, parentNode, page);
                    }
                }
            }
        }

        /// <summary>
        /// Turns one trace leaf into a Stroke. The pen comes from the leaf's brush when there is
        /// one, and the points come from the X and Y values plus optional F and T channels of the
        /// leaf's context source format. The stroke is then added to parentNode, which must be an
        /// InkNode, or else loaded onto the page as a StrokeNode.
        /// </summary>
        private void processInkTraceLeaf(InkTraceLeaf traceLeaf, Node parentNode, Page page)
        {
            Pen pen = null;
            Settings settings = Settings.GetInstance();

            if (traceLeaf.HasBrush())   //get the pen settings from the inkml file if it exists
            {
                // Each brush attribute falls back to the current pen on its own, so a brush
                // missing only its width keeps its stored colour and takes the current pen's
                // width.
                int color = settings.GetCurrentPen().IntColor;
                double line_width = settings.GetCurrentPen().LineWidth;
                string inkLeafColor = traceLeaf.GetBrush().GetColor();
                // The colour was written as the pen's decimal integer, so int.Parse turns it back
                // into the same int.
                if (inkLeafColor != null) { color = int.Parse(inkLeafColor); }
                string inkLeafWidth = traceLeaf.GetBrush().GetWidth();
                if (inkLeafWidth != null) { line_width = double.Parse(inkLeafWidth, System.Globalization.CultureInfo.InvariantCulture); } //the width is written with InvariantCulture, so parse it back the same way
                string customized = traceLeaf.GetBrush().GetProperty();
                
                pen = settings.GetPen(color, line_width, customized);
            }
            else //if no pen settings in inkml file, then just use current pen settings in the app
            {
                pen = settings.GetCurrentPen();
            }
            Stroke stroke = new Stroke(pen);
            stroke.setSmoothApplied(true);

            // The channel set comes from the leaf's context source format. For files saved here,
            // that is the X, Y, F, T format built in buildInkContext; other files may lack F or T.
            InkTraceFormat format = traceLeaf.GetContext().GetSourceFormat();

            long timeStamp = 0;
            // When the format lacks F or T, every point gets force 1.0 or time 0 respectively.
            double force = 1.0f;

            List<InkTracePoint> points = traceLeaf.GetPoints();
            if (points != null && points.Count > 0)
            {
                foreach (InkTracePoint point in traceLeaf.GetPoints())
                {
                    double x = point.GetX();
                    double y = point.GetY();
                    if (format.ContainsChannel(InkChannel.ChannelName.F))
                    {
                        force = point.Get(InkChannel.ChannelName.F);
                    }
                    if (format.ContainsChannel(InkChannel.ChannelName.T))
                    {
                        // The time channel value is cut down to a whole long.
                        timeStamp = (long)point.Get(InkChannel.ChannelName.T);
                    }

                    StrokePoint strokePoint = new StrokePoint(x, y, timeStamp, force);
                    stroke.AddStrokePoint(strokePoint);
                }
            }
            // Convert.ToInt64 rounds to the nearest integer with ties to even, so an offset of 2.5
            // gives 2 and 3.5 gives 4.
            double offset = traceLeaf.GetTimeOffset();
            stroke.setTimeStamp(Convert.ToInt64(offset));

            if (parentNode != null)
            {
                ((InkNode)parentNode).AddStrokeNode(new StrokeNode(stroke, true));
            }
            else
            {
                //Create a stroke node
                StrokeNode strokeNode = new StrokeNode(stroke, true);
                page.LoadNode(strokeNode);
            }
        }

        /// <summary>
        /// Adds one annotated child trace group to parent for each recognised child of node.
        /// Arrows, ellipses, rectangles, triangles, words and stroke nodes read their own strokes
        /// as leaves, while text lines and paragraphs recurse into their own children. Children of
        /// any other type are skipped. Both load paths skip groups whose nodeType names a shape, so
        /// the shape strokes written here are not rebuilt on load.
        /// </summary>
        private void buildInkTraceGroup(Node node, InkTraceGroup parent)
        {
            foreach (Node childNode in node.GetChildren())
            {
                if (childNode is Arrow)
                {
                    // Nested groups get the parent's ink and the parent group itself, unlike
                    // top-level groups, which are created with a null parent.
                    InkTraceGroup traceGroup = new InkTraceGroup(parent.GetInk(), parent);
                    traceGroup.Annotate(NODE_TYPE, typeof(Arrow).Name);
                    traceGroup.Annotate(RECOGNIZED, ((Arrow)childNode).getLabel());
                    buildInkTraceLeaf(childNode, traceGroup);
                    parent.AddTrace(traceGroup);
                }
                else if (childNode is Ellipse)
                {
                    InkTraceGroup traceGroup = new InkTraceGroup(parent.GetInk(), parent);
                    traceGroup.Annotate(NODE_TYPE, typeof(Ellipse).Name);
                    traceGroup.Annotate(RECOGNIZED, ((Ellipse)childNode).getLabel());
                    buildInkTraceLeaf(childNode, traceGroup);
                    parent.AddTrace(traceGroup);
                }
                else if (childNode is ImageNode)
                {
                    continue;   //we no longer export ImageNode
                }
                else if (childNode is TextLine)
                {
                    InkTraceGroup traceGroup = new InkTraceGroup(parent.GetInk(), parent);
                    traceGroup.Annotate(NODE_TYPE, typeof(TextLine).Name);
                    traceGroup.Annotate(RECOGNIZED, ((TextLine)childNode).GetText());
                    buildInkTraceGroup(childNode, traceGroup);
                    parent.AddTrace(traceGroup);
                }
                else if (childNode is Paragraph)
                {
                    InkTraceGroup traceGroup = new InkTraceGroup(parent.GetInk(), parent);
                    traceGroup.Annotate(NODE_TYPE, typeof(Paragraph).Name);
                    traceGroup.Annotate(RECOGNIZED, ((Paragraph)childNode).GetText());
                    buildInkTraceGroup(childNode, traceGroup);
                    parent.AddTrace(traceGroup);
                }
                else if (childNode is Rectangle)
                {
                    InkTraceGroup traceGroup = new InkTraceGroup(parent.GetInk(), parent);
                    traceGroup.Annotate(NODE_TYPE, typeof(Rectangle).Name);
                    traceGroup.Annotate(RECOGNIZED, ((Rectangle)childNode).getLabel());
                    buildInkTraceLeaf(childNode, traceGroup);
                    parent.AddTrace(traceGroup);
                }
                else if (childNode is Triangle)
                {
                    InkTraceGroup traceGroup = new InkTraceGroup(parent.GetInk(), parent);
                    traceGroup.Annotate(NODE_TYPE, typeof(Triangle).Name);
                    traceGroup.Annotate(RECOGNIZED, ((Triangle)childNode).getLabel());
                    buildInkTraceLeaf(childNode, traceGroup);
                    parent.AddTrace(traceGroup);
                }
                else if (childNode is InkWord)
                {
                    InkTraceGroup traceGroup = new InkTraceGroup(parent.GetInk(), parent);
                    traceGroup.Annotate(NODE_TYPE, typeof(InkWord).Name);
                    traceGroup.Annotate(RECOGNIZED, ((InkWord)childNode).GetText());
                    // Stored as a string, the same way as at the top level; the nested load path
                    // matches it against "zh_CN", "en_GB" and "en_US" only.
                    traceGroup.Annotate(LANGUAGE, ((InkWord)childNode).GetLanguage() + "");
                    buildInkTraceLeaf(childNode, traceGroup);
                    parent.AddTrace(traceGroup);
                }
                else if (childNode is StrokeNode)
                {
                    InkTraceGroup traceGroup = new InkTraceGroup(parent.GetInk(), parent);
                    traceGroup.Annotate(NODE_TYPE, typeof(StrokeNode).Name);
                    buildInkTraceLeaf(childNode, traceGroup);
                    parent.AddTrace(traceGroup);
                }
            }
        }

        /// <summary>
        /// Writes one leaf per stroke of node into parent, in GetStrokes order. A stroke whose pen
        /// ID is in the brush map gets that brush, so loading can rebuild the pen. Otherwise the
        /// leaf has no brush and loading uses the current pen.
        /// </summary>
        private void buildInkTraceLeaf(Node node, InkTraceGroup parent)
        {
            foreach (Stroke stroke in node.GetStrokes())
            {
                InkTraceLeaf traceLeaf = new InkTraceLeaf(parent.GetInk(), parent);

                //save specific pen settings to the inkml file, so re-import can restore the pen settings
                if (m_brushDictionary != null && m_brushDictionary.Count > 0 && (stroke.pen != null) && m_brushDictionary.ContainsKey(stroke.pen.GetID()))
                {
                    InkBrush brush = m_brushDictionary[stroke.pen.GetID()];
                    traceLeaf.SetBrush(brush);
                }

                // A zero timestamp is left unset on the leaf.
                long time = stroke.getTimeStamp();
                if (time != 0L)
                {
                    traceLeaf.SetTimeOffset(time);
                }

                int pointCount = stroke.getPointCount();
                // The same force of 1 is passed with every stroke.
                double force = 1;
                // If initialising or copying points throws, the exception is swallowed and the
                // leaf is still added to parent below.
                try
                {
                    traceLeaf.PcbInit(pointCount);
                    traceLeaf.AddPoints(stroke, force);
                }
                catch (Exception e)
                {

                }
                parent.AddTrace(traceLeaf);
            }
        }

        /// <summary>
        /// Builds the single context used by all traces. It has a source format with double X, Y
        /// and F channels and an integer T channel in milliseconds, finalised, plus a finalised
        /// clone of that format as the context's trace format. The canvas and its transform are
        /// entered into the definitions so the exported header carries them.
        /// </summary>
        private InkContext buildInkContext(InkInk ink)
        {
            InkContext inkContext = new InkContext(ink);

            InkChannel xChannel = new InkChannelDouble(ink);
            try
            {
                xChannel.SetName(InkChannel.ChannelName.X);
            }
            catch (Exception e)
            {
            }
            InkChannel yChannel = new InkChannelDouble(ink);
            try
            {
                yChannel.SetName(InkChannel.ChannelName.Y);
            }
            catch (Exception e)
            {
            }
            InkChannel fChannel = new InkChannelDouble(ink);
            try
            {
                fChannel.SetName(InkChannel.ChannelName.F);
            }
            catch (Exception e)
            {
            }
            // Time is an integer channel, matching the long timestamps read back on load.
            InkChannel tChannel = new InkChannelInteger(ink);
            tChannel.SetUnits("ms");
            try
            {
                tChannel.SetName(InkChannel.ChannelName.T);
            }
            catch (Exception e)
            {
            }

            //Create ink channels
            InkTraceFormat sourceF = new InkTraceFormat(ink);
            try
            {
                // Channels are added in X, Y, F, T order. An exception from any AddChannel call
                // skips the remaining ones.
                sourceF.AddChannel(xChannel);
                sourceF.AddChannel(yChannel);
                sourceF.AddChannel(fChannel);
                sourceF.AddChannel(tChannel);
            }
            catch (Exception e)
            {
            }
            try
            {
                sourceF.SetFinal();
            }
            catch (Exception e)
            {
            }
            // The context gets its own cloned format object, separate from the one held by the
            // canvas.
            InkTraceFormat traceF = sourceF.Clone(ink);
            try
            {
                traceF.SetFinal();
            }
            catch (Exception e)
            {
            }

            //Canvas transform
            InkCanvas canvas = new InkCanvas(ink);
            canvas.SetInkTraceFormat(sourceF);

            //Set the trace format of this context
            inkContext.SetCanvas(canvas);
            inkContext.SetInkTraceFormat(traceF);

            //Update header definition manually
            ink.GetDefinitions().EnterElement(canvas);
            ink.GetDefinitions().EnterElement(inkContext.GetCanvasTransform());

            return inkContext;
        }

        /// <summary>
        /// Replaces the map with one InkBrush per available pen, keyed and named by the pen's GUID.
        /// Each brush is annotated with the colour as a decimal int, the width as invariant-culture
        /// text and the pen's customised property, then entered into the definitions so the export
        /// contains it. A second pen whose ID is already in the map makes Add throw, so its brush
        /// is neither stored nor entered.
        /// </summary>
        private void buildBrushDictionary(InkInk ink)
        {
            double scale_factor = 1;            //must be 1 as ink scale will scale the width with this number

            this.m_brushDictionary = new Dictionary<Guid, InkBrush>();
            Settings settings = Settings.GetInstance();
            List<Pen> availablePens = settings.getAvailablePens();
            foreach (Pen pen in availablePens)
            {
                try
                {
                    InkBrush inkBrush = new InkBrush(ink, pen.GetID().ToString());
                    inkBrush.Annotate(InkBrush.GetInkmlBrushColor(), "" + pen.IntColor);
                    // Invariant culture keeps a dot as the decimal mark, so a width of 2.5 is
                    // written as "2.5" and never "2,5". This matches the invariant parse on load.
                    inkBrush.Annotate(InkBrush.GetInkmlBrushWidth(), (pen.LineWidth / scale_factor).ToString(System.Globalization.CultureInfo.InvariantCulture));
                    inkBrush.Annotate(InkBrush.GetInkmlBrushProperty(), pen.CustomizedProperty);
                    this.m_brushDictionary.Add(pen.GetID(), inkBrush);

                    ink.GetDefinitions().EnterElement(inkBrush);
                }
                catch (Exception e)
                {
                }
            }
        }

        //save background image
        private async void saveBackgroundImage(InkInk ink, Page page, StorageFile inkFile)
        {
            // Files change only when the page reports a changed background. The annotation at the
            // end is added either way when a path exists.
            if (page.isBackgroundChanged())
            {
                WriteableBitmap bmp = page.GetBackground();
                string currentPath = page.GetBackgroundFilePath();

                // An in-memory bitmap takes precedence over an existing file path: it is encoded
                // as JPEG next to the ink file.
                if (bmp != null)
                {
                    string inkPath = inkFile.Path;
                    // The image path is the ink path with ".inkml" replaced by ".jpg", so
                    // notes.inkml becomes notes.jpg. String.Replace changes every occurrence,
                    // including one inside a folder name.
                    string newImagePath = inkPath.Replace(".inkml", ".jpg");
                    // The JPEG is created beside the ink file, or replaced if it is already there.
                    StorageFolder imageFolder = await StorageFolder.GetFolderFromPathAsync(Path.GetDirectoryName(newImagePath));
                    StorageFile storageFile = await imageFolder.CreateFileAsync(Path.GetFileName(newImagePath), CreationCollisionOption.ReplaceExisting);
                    IRandomAccessStream stream = await storageFile.OpenAsync(FileAccessMode.ReadWrite);
                    BitmapEncoder encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.JpegEncoderId, stream);

                    // The bitmap's pixel buffer is copied into a byte array for SetPixelData.
                    Stream pixelStream = bmp.PixelBuffer.AsStream();
                    byte[] pixels = new byte[pixelStream.Length];
                    await pixelStream.ReadAsync(pixels, 0, (int)pixels.Length);

                    // Pixels are passed as BGRA8 with straight alpha, at the bitmap's pixel size
                    // and 100 DPI in both directions.
                    encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Straight,
                                    (uint)bmp.PixelWidth,
                                    (uint)bmp.PixelHeight,
                                    100,
                                    100,
                                    pixels);
                    // FlushAsync writes the encoded image; only after that is the page pointed at
                    // the new path.
                    await encoder.FlushAsync();
                    page.SetBackgroundFilePath(newImagePath, false);
                }
                else if (currentPath != null)
                {
                    Dictionary<string, string> nameMap = new Dictionary<string, string>();
                    string inkPath1 = inkFile.Path;
                    // The move target follows the same ".inkml" to ".jpg" rule as the bitmap
                    // branch.
                    string toNewPath = inkPath1.Replace(".inkml", ".jpg");
                    try
                    {
                        StorageFile currentFile = await StorageFile.GetFileFromPathAsync(currentPath);
                        StorageFolder newImageFolder = await StorageFolder.GetFolderFromPathAsync(Path.GetDirectoryName(toNewPath));
                        // OpenIfExists returns the existing target or creates an empty one, giving
                        // a StorageFile whose folder and name the move uses.
                        StorageFile newImageFile = await newImageFolder.CreateFileAsync(Path.GetFileName(toNewPath), CreationCollisionOption.OpenIfExists);

                        try
                        {
                            // The target is deleted first because the move to the same name
                            // would otherwise collide.
                            await newImageFile.DeleteAsync();
                        }
                        catch (Exception e)
                        {
                        }

                        try
                        {
                            string inkName = newImageFile.Name;

                            // The file moves into the ink file's folder under the target's name.
                            await currentFile.MoveAsync(newImageFolder, inkName);
                            // The page takes the target's path only after the move succeeds.
                            page.SetBackgroundFilePath(newImageFile.Path, false);

                            nameMap.Add(currentPath, toNewPath);
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    catch (Exception e)
                    {
                        // nameMap only holds an entry after a successful move; otherwise the
                        // current path is kept.
                        if (nameMap.ContainsKey(currentPath))
                            page.SetBackgroundFilePath(nameMap[currentPath], false);
                    }
                }
            }
            // The annotation uses whatever path the page holds after the steps above, so an
            // unchanged background keeps its earlier path.
            string backgroundName = page.GetBackgroundFilePath();
            if (backgroundName != null)
            {
                ink.Annotate(StorageInkMLWrapper.BACKGROUND_IMAGE, backgroundName);
            }
        }
    }
}
