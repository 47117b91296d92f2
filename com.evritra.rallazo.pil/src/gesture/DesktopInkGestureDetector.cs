/*
 * Classifies a freshly drawn ink stroke as an editing gesture or as plain ink.
 * DesktopInkGestureDetector.RecognizeStrokes first gets a text reading of the stroke from one of
 * two handwriting engines, chosen by the shared Settings instance. It then runs System.Windows.Ink
 * gesture recognition and tries a fixed chain of classifiers that combine the gesture results, the
 * recognized text and stroke geometry. The first classifier that matches decides the gesture. A
 * straight stroke can be paired with the caller's most recent stroke to detect a crossing
 * two-stroke X. VOtextRecognition and VOStroke adapt the app's strokes to the engine-based
 * recognizer, which builds and releases its engine on every text request.
 */
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Input.Inking;
using System.Windows.Ink;
using System.Windows.Input;
using com.gardetix.text;
using com.gardetix.engine;
using com.evritra.rallazo.pil.recognition_controller;

namespace com.evritra.rallazo.pil.gesture
{

    /// <summary>
    /// Holds reusable state between calls, namely the working stroke list and the annotation flag,
    /// so one instance should not run two recognitions at once.
    /// </summary>
    public class DesktopInkGestureDetector
    {
        /// <summary>
        /// Upper limit on the ratio of endpoint distance to arc length for isLasso; a closed loop
        /// has endpoints close together, e.g. arc 100 with endpoints 10 apart gives 0.1, under
        /// 0.30.
        /// </summary>
        private readonly double LASSO_RATIO_FACTOR = 0.30;
        /// <summary>
        /// Lower limit on the same ratio for isLine: an arc of 100 with endpoints 80 apart gives
        /// 0.8, above 0.75, so the stroke counts as straight.
        /// </summary>
        private readonly double LINE_RATIO_FACTOR = 0.75;
        private const int multiStrokeGestureDetectionTimeout = 2500; // milliseconds

        /// <summary>
        /// Working list that RecognizeStrokes clears and refills on each call; the classifiers read
        /// it, and the BigX check may temporarily prepend the previous stroke to it.
        /// </summary>
        List<StrokeNode> m_strokenodes = new List<StrokeNode>();

        internal event GestureCancelledDelegate OnGestureCancelled;
        /// <summary>
        /// When set, only Left and Right are enabled for recognition, and most of the classifier
        /// chain is skipped, leaving line-to-left, line-to-right and the two-stroke X.
        /// </summary>
        public bool IsAnnotationEnabled;

        System.Threading.SynchronizationContext m_context;
        public DesktopInkGestureDetector(System.Threading.SynchronizationContext context)
        {
            m_context = context;
        }

        /// <summary>
        /// Returns a packet holding the chosen gesture and a copy of the strokes it was based on.
        /// mostRecentInkStrokeNodes may be null; only its first element is used, and only as the
        /// possible first half of a big X.
        /// </summary>
        internal async Task<InkGesturePacket> RecognizeStrokes(StrokeNode node, List<Node> mostRecentInkStrokeNodes)
        {


            // A null stroke is rejected before any state changes, so the working list keeps its
            // previous contents.
            if (node == null)
            {
                throw new ArgumentNullException();
            }

            GestureType gesture = GestureType.Unknown;

            // Each call starts from just the new stroke, so the gesture judgement only ever covers
            // one stroke unless the big-X branch adds the previous one.
            m_strokenodes.Clear();

            m_strokenodes.Add(node);

            // More than two strokes are not recognized as a gesture
            if (m_strokenodes.Count > 2)
            {
                m_strokenodes.Clear();
                return new InkGesturePacket(GestureType.Unknown, null, false, false);
            }

            try
            {
                // Text is read from the new stroke alone, and that same string is handed to every
                // classifier, including the two-stroke X check.
                string recognizedText = await determineText(m_strokenodes);

                if (m_strokenodes.Count == 1)
                {
                    // A new recognizer is built on every call, so the enabled-gesture set below
                    // applies only to this one recognition.
                    GestureRecognizer recognizer = new System.Windows.Ink.GestureRecognizer();

                    List<ApplicationGesture> EnabledGestures = null;
                    if (this.IsAnnotationEnabled)
                    {
                        EnabledGestures = new List<ApplicationGesture>( 
                            new ApplicationGesture[] { ApplicationGesture.Left, ApplicationGesture.Right }
                        );

                    }
                    else
                    {                       
                        EnabledGestures = new List<ApplicationGesture>(
                           new ApplicationGesture[] { ApplicationGesture.Circle, ApplicationGesture.Left, ApplicationGesture.Right, ApplicationGesture.Down, ApplicationGesture.Up, ApplicationGesture.DownLeft, ApplicationGesture.RightUp, ApplicationGesture.ChevronDown, ApplicationGesture.ChevronUp, ApplicationGesture.RightDown, ApplicationGesture.UpLeft }
                       );

                        // ChevronLeft is enabled only when the backspace setting is on; the
                        // Backspace classifier further down checks the same setting again.
                        if (model.Settings.GetInstance().BackspaceGestureEnabled)
                        {
                            EnabledGestures.Add(ApplicationGesture.ChevronLeft);
                        }
                    }

                    recognizer.SetEnabledGestures(EnabledGestures);
                    StrokeCollection strokeCol = GetStrokeCollectionFromNode(m_strokenodes);

                    // The result collection can hold several ranked candidates; most classifiers
                    // look only at the first, while the Return and Tab checks scan all of them.
                    ReadOnlyCollection<GestureRecognitionResult> gestureResult = recognizer.Recognize(strokeCol);

                    // If the collection is empty, the classifiers below read results[0] and throw;
                    // the catch at the end then leaves gesture as Unknown.
                    if (gestureResult.Count == 0)
                    {
                        gesture = GestureType.Unknown;
                    }

                    // The order of this chain sets priority. For example, a stroke that the
                    // recognizer reads as Left becomes LineToLeft even if it would also pass the
                    // vertical-line or lasso tests.
                    if (LineToLeftClassifier(m_strokenodes, gestureResult, recognizedText))
                    {
                        gesture = GestureType.LineToLeft;

                    }
                    else if (LineToRightClassifier(m_strokenodes, gestureResult, recognizedText))
                    {
                        gesture = GestureType.LineToRight;
                    }
                    // No need to check the remaining gestures if in annotation mode
                    else if (!IsAnnotationEnabled && VerticalLineClassifier(m_strokenodes, gestureResult, recognizedText))
                    {
                        gesture = GestureType.VerticalLine;
                    }
                    else if ((!IsAnnotationEnabled) && (ReturnClassifier(gestureResult)))
                    {
                        gesture = GestureType.Return;
                    }
                    else if ((!IsAnnotationEnabled) && (ChevronUpClassifier(m_strokenodes, gestureResult, recognizedText)))
                    {
                        gesture = GestureType.ChevronUp;
                    }
                    else if ((!IsAnnotationEnabled) && (ChevronDownClassifier(m_strokenodes, gestureResult, recognizedText)))
                    {
                        gesture = GestureType.ChevronDown;
                    }
                    else if ((!IsAnnotationEnabled) && (TabClassifier(gestureResult)))
                    {
                        gesture = GestureType.Tab;
                    }
                    else if ((!IsAnnotationEnabled) && model.Settings.GetInstance().BackspaceGestureEnabled && BackspaceClassifier(m_strokenodes, gestureResult, recognizedText))
                    {
                        gesture = GestureType.Backspace;
                    }
                    else if (isLine(m_strokenodes))
                    {
                        StrokeNode previousStroke = null;
                        if (mostRecentInkStrokeNodes != null)
                        {

                            // The first entry of the recent-strokes list is taken as the previous
                            // stroke; the as-cast yields null for any node that is not a
                            // StrokeNode, which skips the X check.
                            previousStroke = mostRecentInkStrokeNodes.FirstOrDefault() as StrokeNode;
                        }
                        if (previousStroke != null)
                        {
                            // The previous stroke goes first, so BigXClassifier sees two strokes,
                            // and a successful match returns both in the packet.
                            m_strokenodes.Insert(0, previousStroke);

                            if (BigXClassifier(recognizedText, m_strokenodes))
                            {
                                gesture = GestureType.BigX;
                            }
                            else
                            {
                                // On no match the previous stroke is taken out again, so the
                                // packet holds only the new stroke.
                                m_strokenodes.Remove(previousStroke);
                            }
                        }

                        if (gesture != GestureType.BigX)
                        {
                            gesture = GestureType.Unknown;
                        }
                    }
                    else if ((!IsAnnotationEnabled) && (LassoClassifier(m_strokenodes, gestureResult, recognizedText)))
                    {
                        gesture = GestureType.Lasso;
                    }
                    else
                    {
                        gesture = GestureType.Unknown;
                    }
                }
            }
            catch (Exception)
            {
            }

            // The packet gets its own copy of the list, because m_strokenodes is cleared and
            // refilled on the next call.
            InkGesturePacket packet = new InkGesturePacket(gesture, new List<StrokeNode>(m_strokenodes), false, false);
            return packet;

        }

        /// <summary>
        /// Returns the text reading of the strokes, or an empty string when recognition is
        /// unavailable or fails. The settings value picks between the engine-based
        /// VOtextRecognition and the Windows InkManager path.
        /// </summary>
        private async Task<string> determineText(List<StrokeNode> nodes)
        {
            string text = "";
            if (Settings.GetInstance().RecoEngine == RecoEngine.GardeTix)
            {
                // A full recognizer, with its engine and resources, is built and disposed for
                // every call here; nothing is cached between gestures.
                VOtextRecognition textRecognition = new VOtextRecognition();
                text = textRecognition.Recognize(nodes);
                textRecognition.Dispose();
            }
            else
            {
                InkManager m_ink = null;
                try
                {

                    // Creating an InkManager is where an unavailable recognition feature shows up,
                    // hence the early return of an empty string.
                    m_ink = new InkManager();


                }
                catch
                {
                    // This exception can occur if the Windows Handwriting Recognition feature is disabled on the current system
                    return text;
                }
                if (m_ink == null)
                {
                    return text;
                }

                // If the named recognizer is not installed, the InkManager keeps its own default
                // recognizer.
                Windows.UI.Input.Inking.InkRecognizer recEn = GetEnglishRecognizer(m_ink);
                if (recEn != null)
                {
                    m_ink.SetDefaultRecognizer(recEn);

                }

                strokesToInkStrokeContainer(nodes, m_ink);
                try
                {
                    IReadOnlyList<InkRecognitionResult> results;
                    // Every stroke added above is recognized together; each result contributes its
                    // first text candidate followed by a space.
                    results = await m_ink.RecognizeAsync(InkRecognitionTarget.All);
                    m_ink.UpdateRecognitionResults(results);
                    foreach (InkRecognitionResult result in results)
                    {
                        // For example, two results "a" and "b" build "a b " here, and the trailing
                        // space is trimmed below to give "a b".
                        text += result.GetTextCandidates()[0] + " ";
                    }
                    // Should be an empty space left on the end of the string, clear it
                    text = text.Remove(text.Length - 1);
                }
                catch (Exception) { }
            }
            // Any exception during recognition is swallowed, so the text returned is whatever had
            // been built before the failure, possibly empty.
            return text;
        }

        /// <summary>
        /// Returns the first installed recognizer whose name matches exactly, or null when there is
        /// none.
        /// </summary>
        private Windows.UI.Input.Inking.InkRecognizer GetEnglishRecognizer(InkManager inkmanager)
        {
            foreach (Windows.UI.Input.Inking.InkRecognizer recognizer in inkmanager.GetRecognizers())
            {
                if (recognizer.Name == "Microsoft English (US) Handwriting Recognizer") return recognizer;

            }
            return null;
        }

        /// <summary>
        /// Adds one InkStroke to the manager for each stroke that has at least one point; strokes
        /// with no points are skipped. The points list is reused and cleared for each stroke.
        /// </summary>
        private void strokesToInkStrokeContainer(List<StrokeNode> strokenodes, InkManager inkmanager)
        {
            List<Point> points = new List<Point>();
            InkStrokeBuilder builder = new InkStrokeBuilder();
            foreach (StrokeNode node in strokenodes)
            {
                model.Stroke stroke = node.GetStroke();
                points.Clear();
                List<model.StrokePoint> sps = stroke.StrokePoints;
                if (sps.Count > 0)
                {
                    foreach (model.StrokePoint sp in sps)
                    {
                        Point point = new Point();
                        point.X = sp.X;
                        point.Y = sp.Y;
                        points.Add(point);
                    }
                    var inkstroke = builder.CreateStroke(points);
                    inkmanager.AddStroke(inkstroke);
                }
            }
        }

        /// <summary>
        /// Converts the strokes into a WPF StrokeCollection for gesture recognition, using X and Y
        /// only. Any exception is swallowed, and the strokes converted so far are returned.
        /// </summary>
        private System.Windows.Ink.StrokeCollection GetStrokeCollectionFromNode(List<StrokeNode> nodes)
        {
            System.Windows.Ink.StrokeCollection strokes = new System.Windows.Ink.StrokeCollection();

            try
            {
                foreach (StrokeNode node in nodes)
                {
                    StylusPointCollection stylusPointCollection = new StylusPointCollection();
                    foreach (model.StrokePoint sp in node.GetStroke().StrokePoints)
                    {
                        stylusPointCollection.Add(new StylusPoint(sp.X, sp.Y));
                    }

                    // A WPF Stroke cannot be built from an empty point collection, so strokes with
                    // no points are left out.
                    if (stylusPointCollection.Count > 0)
                    {
                        System.Windows.Ink.Stroke newStroke = new System.Windows.Ink.Stroke(stylusPointCollection);
                        strokes.Add(newStroke);
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return strokes;
        }

        /// <summary>
        /// Matches when the top gesture result is Left, or when the text reads as an underscore or
        /// a dash and the single stroke is straight and was drawn right to left.
        /// </summary>
        private bool LineToLeftClassifier(List<StrokeNode> strokes, ReadOnlyCollection<GestureRecognitionResult> results, string recognizedText)
        {

            GestureRecognitionResult first = results[0];

            if (first.ApplicationGesture == ApplicationGesture.Left || ((recognizedText.Equals("_") || recognizedText.Equals("-") || recognizedText.Equals("—")) && (isLine(strokes) && isToLeft(strokes[0]))))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirror of the left test: Right as the top result, or dash-like text on a straight stroke
        /// that did not end left of where it started.
        /// </summary>
        private bool LineToRightClassifier(List<StrokeNode> strokes, ReadOnlyCollection<GestureRecognitionResult> results, string recognizedText)
        {

            GestureRecognitionResult first = results[0];


            // Because isToLeft uses a strict comparison, a straight stroke with equal start and
            // end X counts as rightward here.
            if (first.ApplicationGesture == ApplicationGesture.Right || ((recognizedText.Equals("_") || recognizedText.Equals("-") || recognizedText.Equals("—")) && (isLine(strokes) && !isToLeft(strokes[0]))))
            {
                return true;
            }
            return false;
        }



        /// <summary>
        /// Matches on a top Circle result or on text that reads as a round glyph. Stroke geometry
        /// is not checked, so isLasso plays no part in this decision.
        /// </summary>
        private bool LassoClassifier(List<StrokeNode> strokelist, ReadOnlyCollection<GestureRecognitionResult> results, string recognizedText)
        {

            GestureRecognitionResult first = results[0];

            if (first.ApplicationGesture == ApplicationGesture.Circle || recognizedText.Equals("o") || recognizedText.Equals("O") || recognizedText.Equals("0") || recognizedText.Equals("°") || recognizedText.Equals("。"))
            {

                return true;
            }

            return false;
        }

        /// <summary>
        /// Requires both a vertical reading, either an Up or Down top result or bar-like text, and
        /// a straight stroke; either one alone is not enough.
        /// </summary>
        private bool VerticalLineClassifier(List<StrokeNode> strokelist, ReadOnlyCollection<GestureRecognitionResult> results, string recognizedText)
        {

            GestureRecognitionResult first = results[0];

            if ((first.ApplicationGesture == ApplicationGesture.Up || first.ApplicationGesture == ApplicationGesture.Down || recognizedText.Equals("|") || recognizedText.Equals("l") || recognizedText.Equals("丨")))
            {
                if (isLine(strokelist))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Takes the previous stroke at index 0 and the new stroke at index 1. Both must each be
        /// straight, and each must have at least two points. The match is then accepted on text
        /// reading x or X, or when the segments joining each stroke's endpoints intersect.
        /// </summary>
        private bool BigXClassifier(string recognizedText, List<StrokeNode> strokelist)
        {
            //only 2 strokes allowed
            if (strokelist.Count != 2)
            {
                return false;
            }

            //Check if both strokes are lines
            foreach (StrokeNode node in strokelist)
            {
                List<StrokeNode> list = new List<StrokeNode>();
                list.Add(node);
                if (!isLine(list))
                {
                    return false;
                }
            }

            //Check if lines intersect
            List<model.StrokePoint> firstStroke = strokelist[0].GetStroke().StrokePoints;
            int pointCount = firstStroke.Count;
            if (pointCount < 2)
            {
                return false;
            }

            Point end1first = new Point(firstStroke[0].X, firstStroke[0].Y);
            Point end2first = new Point(firstStroke[pointCount - 1].X, firstStroke[pointCount - 1].Y);
            // Only the endpoints are used, so a curved stroke that passed isLine is treated as its
            // straight chord for the intersection test.
            ArtificialLine line1 = new ArtificialLine(end1first, end2first);

            List<model.StrokePoint> secondStroke = strokelist[1].GetStroke().StrokePoints;
            pointCount = secondStroke.Count;
            if (pointCount < 2)
            {
                return false;
            }

            Point end1second = new Point(secondStroke[0].X, secondStroke[0].Y);
            Point end2second = new Point(secondStroke[pointCount - 1].X, secondStroke[pointCount - 1].Y);
            ArtificialLine line2 = new ArtificialLine(end1second, end2second);

            if (recognizedText.Equals("x") || recognizedText.Equals("X") || ArtificialPolygon.intersect(line1, line2))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts DownLeft or RightUp anywhere in the results, not only as the top candidate, as
        /// long as that entry's confidence is not Poor.
        /// </summary>
        private bool ReturnClassifier(ReadOnlyCollection<GestureRecognitionResult> results)
        {

            GestureRecognitionResult first = results[0];

            // The second condition is to recognize 'mirrored' வ as a return gesture. We can entertain this. Focus more on precision and let go of recall.
            if (gestureRecognized(ApplicationGesture.DownLeft, results) || gestureRecognized(ApplicationGesture.RightUp, results))
            {
                return true;
            }
            return false;
        }

        private bool ChevronUpClassifier(List<StrokeNode> strokelist, ReadOnlyCollection<GestureRecognitionResult> results, string recognizedText)
        {

            GestureRecognitionResult first = results[0];

            // Matches on a top ChevronUp result or on text reading exactly a caret.
            if (first.ApplicationGesture == ApplicationGesture.ChevronUp || recognizedText.Equals("^"))
            {
                return true;
            }
            return false;
        }

        private bool ChevronDownClassifier(List<StrokeNode> strokelist, ReadOnlyCollection<GestureRecognitionResult> results, string recognizedText)
        {

            GestureRecognitionResult first = results[0];

            // Text is lower-cased first, so both v and V count as a downward chevron.
            if (first.ApplicationGesture == ApplicationGesture.ChevronDown || recognizedText.ToLower().Equals("v"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same scan as ReturnClassifier, but for RightDown or UpLeft.
        /// </summary>
        private bool TabClassifier(ReadOnlyCollection<GestureRecognitionResult> results)
        {

            GestureRecognitionResult first = results[0];

            if (gestureRecognized(ApplicationGesture.RightDown, results) || gestureRecognized(ApplicationGesture.UpLeft, results))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only a top ChevronLeft result counts; the recognized text is not consulted.
        /// </summary>
        private bool BackspaceClassifier(List<StrokeNode> strokelist, ReadOnlyCollection<GestureRecognitionResult> results, string recognizedText)
        {

            GestureRecognitionResult first = results[0];

            if (first.ApplicationGesture == ApplicationGesture.ChevronLeft)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true as soon as any result has the requested gesture with confidence better than
        /// Poor; an empty collection yields false.
        /// </summary>
        private bool gestureRecognized(ApplicationGesture gesture, ReadOnlyCollection<GestureRecognitionResult> results)
        {
            bool success = false;

            if (results.Count > 0)
            {
                foreach (GestureRecognitionResult res in results)
                {
                    if (res.ApplicationGesture == gesture)
                    {
                        if ((res.RecognitionConfidence != RecognitionConfidence.Poor))
                        {
                            success = true;
                            break;
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// True only for exactly one stroke with at least two points whose endpoint distance
        /// divided by arc length exceeds LINE_RATIO_FACTOR. The Count &gt; 0 test is implied by
        /// Count == 1.
        /// </summary>
        private bool isLine(List<StrokeNode> nodes)
        {
            if (nodes.Count > 0 && nodes.Count == 1)
            {
                model.Stroke stroke = nodes[0].GetStroke();
                double stroke_length = stroke.getArcLength();
                List<model.StrokePoint> points = stroke.StrokePoints;
                if (points.Count < 2)
                {
                    return false;
                }

                model.StrokePoint first = points[0];
                model.StrokePoint last = points[points.Count - 1];

                double euc_dist = Math.Sqrt((Math.Pow(first.X - last.X, 2) + Math.Pow(first.Y - last.Y, 2)));

                // A zero arc length gives a ratio of NaN, or infinity if the endpoints differ; NaN
                // fails this test, while infinity passes it.
                if (euc_dist / stroke_length > LINE_RATIO_FACTOR)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares only the first and last X: a stroke from X 200 to X 50 returns true. The stroke
        /// must have at least one point.
        /// </summary>
        private bool isToLeft(StrokeNode strokenode)
        {
            List<model.StrokePoint> strokes = strokenode.GetStroke().StrokePoints;
            return (strokes[0].X > strokes[strokes.Count - 1].X);
        }


        /// <summary>
        /// Uses the same ratio as isLine but from the other side: a single stroke whose endpoints
        /// are near each other relative to its length counts as a closed loop.
        /// </summary>
        private bool isLasso(List<StrokeNode> nodes)
        {


            if (nodes.Count > 0 && nodes.Count == 1)
            {
                model.Stroke stroke = nodes[0].GetStroke();

                List<model.StrokePoint> points = stroke.StrokePoints;
                if (points.Count < 2)
                {
                    return false;
                }

                double stroke_length = stroke.getArcLength();

                model.StrokePoint first = points[0];
                model.StrokePoint last = points[points.Count - 1];

                double euc_dist = Math.Sqrt(Math.Pow(first.X - last.X, 2) + Math.Pow(first.Y - last.Y, 2));

                if (euc_dist / stroke_length < LASSO_RATIO_FACTOR)
                {

                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Wraps the engine-based recognizer. Each instance owns its engine and recognizer and must be
    /// disposed to release them; determineText creates one per call.
    /// </summary>
    class VOtextRecognition: IDisposable
    {
    
        static readonly string AK_CUR_FLAG = "ak-cur";
        static readonly string LK_TEXT_FLAG = "lk-text";

        Engine m_engine;
        StructuredInputRecognizer m_recognizer;

        public VOtextRecognition()
        {
            // The engine is created from VOCertificate.Bytes before anything else, because the
            // recognizer and all resources are created against this engine.
            m_engine = Engine.Create(VOCertificate.Bytes);
            m_recognizer = StructuredInputRecognizer.Create(m_engine);
            // The recognizer keeps up to five word candidates.
            m_recognizer.WordCandidateListSize = 5;

            // The same resource folders as the text recognizer's (VOTextRecognitionController).
            String verticalResource = VOTextRecognitionController.GetResourcePath("en_US");

            //add resource
            var files = Directory.EnumerateFiles(verticalResource, "*.res*", SearchOption.AllDirectories);
            // Files are matched by case-insensitive substring on the full path. A file whose path
            // contains both flags is attached twice, and a file containing neither is ignored.
            foreach (var file in files)
            {
                if (file.ToLower().Contains(AK_CUR_FLAG))
                {
                    // Load and attach AK file
                    Resource res = EngineObject.Load(m_engine, file) as Resource;
                    if (m_recognizer != null)
                        m_recognizer.Attach(res);

                    // The local resource handle is disposed right after it is attached.
                    res.Dispose();
                }

                if (file.ToLower().Contains(LK_TEXT_FLAG))
                {
                    // Load and attach LK file
                    Resource res = EngineObject.Load(m_engine, file) as Resource;
                    if (m_recognizer != null)
                        m_recognizer.Attach(res);

                    res.Dispose();
                }
            }

        }

        /// <summary>
        /// Releases the recognizer before the engine that created it.
        /// </summary>
        public void Dispose()
        {
            if (m_recognizer != null)
                m_recognizer.Dispose();

            if (m_engine != null)
                m_engine.Dispose();
        }

        /// <summary>
        /// Recognizes the list of strokes
        /// </summary>
        public string Recognize(List<StrokeNode> strokenodelist)
        {
            //create structure input
            FloatStructuredInput input = FloatStructuredInput.Create(m_engine);

            //attach input
            m_recognizer.Source = input;

            // Accumulates labels from every segment of every candidate with no separator. With
            // more than one candidate, their readings are joined end to end.
            string str = "";

            //add stroke
            foreach (var node in strokenodelist)
            {
                model.Stroke stroke = node.GetStroke();
                // VOStroke wraps the stroke without copying its points; the recognizer reads
                // coordinates through it while Run executes.
                VOStroke vostroke = new VOStroke(stroke);
                input.AddStroke(vostroke);
            }

            //recognize
            m_recognizer.Run();
            RecognitionResult result = m_recognizer.GetResult();

            CandidateIterator iter = result.Candidates;
            while (!iter.AtEnd)
            {
                SegmentIterator seg = iter.Segments;
                while (!seg.AtEnd)
                {
                    str = str + seg.Candidates.GetLabel();
                    seg.Next();
                }
                // Each segment iterator is disposed before moving to the next candidate; the
                // candidate iterator, result and input are released after the loop.
                seg.Dispose();
                iter.Next();
            }
            iter.Dispose();

            result.Dispose();
            input.Dispose();

            return str;
        }
    }

    /// <summary>
    /// Adapts model.Stroke to the engine's float stroke interface by forwarding point count and
    /// coordinates, cast to float, on demand.
    /// </summary>
    class VOStroke : IFloatStroke
    {
        model.Stroke m_stroke;

        public VOStroke(model.Stroke stroke)
        {
            m_stroke = stroke;
        }
        public float GetX(int i)
        {
            return (float)m_stroke.getX(i);
        }

        public float GetY( int i)
        {
            return (float)m_stroke.getY(i);
        }

        public int PointCount
        {
            get { return m_stroke.getPointCount(); }
        }

    }


}
