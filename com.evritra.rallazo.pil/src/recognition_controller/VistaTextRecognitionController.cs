/*
 * Recognizes handwriting by copying each StrokeNode's points into WPF ink strokes, running a WPF
 * InkAnalyzer over them, and turning each ink word it finds into an RWord with its alternate
 * strings and a numeric confidence. A dictionary from the new strokes back to their StrokeNodes is
 * shared across the steps; each word removes the strokes it claims, so whatever is left is
 * returned as one RUnRecognizedStroke. SetLanuage picks the analyzer recognizer whose name matches
 * MSRecognizerHelper's table and stores its first language id, which Recognize passes when adding
 * strokes. Recognize does all its work under one lock, and Cancel only sets a flag that Recognize
 * checks once, right after Analyze returns.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.results;
using Stroke = System.Windows.Ink.Stroke;

namespace com.evritra.rallazo.pil.recognition_controller
{
    class VistaTextRecognitionController : TextRecognitionController
    {
        #region Analyze

        /// <summary>
        /// Turns the analyzer's coarse confidence into the score given to RWord; for example
        /// Intermediate becomes 0.65, while a confidence missing from this map gets 1.0 in
        /// MyInkWord.
        /// </summary>
        private static readonly Dictionary<InkRecognitionConfidence, double> ConfidenceScoreMap =
            new Dictionary<InkRecognitionConfidence, double>() {
                { InkRecognitionConfidence.Strong, 0.9 },
                { InkRecognitionConfidence.Intermediate, 0.65 },
                { InkRecognitionConfidence.Poor, 0.4 },
                { InkRecognitionConfidence.Unknown, 0.0 },
            };

        /// <summary>
        /// Holds one analyzer word node with the alternates fetched for its strokes and its mapped
        /// score, so the word loop in Recognize can read all three together.
        /// </summary>
        private class MyInkWord
        {
            public InkWordNode InkWordNode { get; set; }
            public AnalysisAlternateCollection Alternates { get; set; }
            public double ConfidenceScore { get; set; }
            public int AlternateIndex { get; set; }

            public MyInkWord(InkWordNode inkWord, AnalysisAlternateCollection alternates, InkRecognitionConfidence confidence)
            {
                this.InkWordNode = inkWord;
                this.Alternates = alternates;
                this.AlternateIndex = 0;
                double score;
                if (ConfidenceScoreMap.TryGetValue(confidence, out score))
                {
                    this.ConfidenceScore = score;
                }
                else
                {
                    this.ConfidenceScore = 1.0;
                }
            }
        }

        /// <summary>
        /// Filled anew on each Recognize call with the strokes built from the caller's nodes;
        /// entries are removed as words claim their strokes, so after the word loop only unclaimed
        /// strokes remain.
        /// </summary>
        private Dictionary<Stroke, StrokeNode> m_Dict = new Dictionary<Stroke, StrokeNode>();
        private InkAnalyzer mInkAnalyzer;
        /// <summary>
        /// Held for the whole of Recognize, so calls do not share the analyzer, mInkWords or m_Dict
        /// at the same time.
        /// </summary>
        private object mInkAnalyzerLock;
        private List<MyInkWord> mInkWords;
        /// <summary>
        /// Set by SetLanuage from the matched recognizer; if no recognizer matches, it keeps its
        /// earlier value, which is 0 before any match.
        /// </summary>
        private int mRecognizerID;
        /// <summary>
        /// The analyzer must exist before SetLanuage runs, because SetLanuage reads its recognizer
        /// list and raises one of them to highest priority.
        /// </summary>
        public VistaTextRecognitionController():base()
        {
            mInkAnalyzer = new InkAnalyzer();
            mInkAnalyzer.AnalysisModes = AnalysisModes.WritingRegionDetection;
            mInkAnalyzerLock = new object();
            mInkWords = new List<MyInkWord>();
            m_language = Settings.GetInstance().RecoLanguage;
            SetLanuage(m_language);
        }

        /// <summary>
        /// For each installed recognizer, finds every RecoLanguage key mapped to its name and turns
        /// the key's text into a culture name by changing underscores to hyphens, so a key written
        /// en_US becomes en-US. A name that CultureInfo rejects is skipped alone; if walking the
        /// recognizers throws, en-US is appended to what was gathered so far.
        /// </summary>
        public static List<CultureInfo> GetSupportedLanguages()
        {
            var retval = new List<CultureInfo>();
            InkAnalyzer ia = new InkAnalyzer();
            ia.AnalysisModes = AnalysisModes.WritingRegionDetection;
            InkRecognizerCollection irs = ia.GetInkRecognizersByPriority();
            try
            {
                foreach (var item in irs)
                {
                    var q = from v in MSRecognizerHelper.RecoLang_InkRecognizer_Dict where v.Value == item.Name select v.Key;
                    if (q != null)
                    {
                        foreach (var l in q)
                        {
                            try
                            {
                                string s = l.ToString().Replace("_", "-");
                                if (!string.IsNullOrEmpty(s))
                                {
                                    retval.Add(new CultureInfo(s));
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                retval.Add(new CultureInfo("en-US"));
            }
            ia.Dispose();
            return retval;
        }

        /// <summary>
        /// True only when the language has an entry in the name table and an installed recognizer
        /// has exactly that name; a temporary analyzer is created and disposed just for the check.
        /// </summary>
        public static bool iSupportedLanguage(RecoLanguage lang)
        {
            string recoName = null;
            bool rv = false;
            if (MSRecognizerHelper.RecoLang_InkRecognizer_Dict.TryGetValue(lang, out recoName))
            {
                InkAnalyzer ia = new InkAnalyzer();
                ia.AnalysisModes = AnalysisModes.WritingRegionDetection;
                var inkRecognizers = ia.GetInkRecognizersByPriority();
                foreach (var item in inkRecognizers)
                {
                    if (item.Name == recoName)
                    {
                        rv = true;
                        break;
                    }
                }
                ia.Dispose();
            }
            return rv;
        }

        public override void Reset()
        {
            m_Dict.Clear();
        }

        /// <summary>
        /// m_language is updated even when no recognizer matches; in that case neither the priority
        /// order nor mRecognizerID changes.
        /// </summary>
        public override void SetLanuage(RecoLanguage l)
        {
            this.m_language = l;
            InkRecognizer tIR = null;
            var irs = mInkAnalyzer.GetInkRecognizersByPriority();
            string tReconName = null;
            if (MSRecognizerHelper.RecoLang_InkRecognizer_Dict.TryGetValue(this.m_language, out tReconName))
            {
                foreach (var item in irs)
                {
                    if (item.Name == tReconName)
                    {
                        tIR = item;
                        // Only the first language id the recognizer reports is kept, and Recognize
                        // uses it for every stroke.
                        mRecognizerID = item.GetLanguages()[0];
                        break;
                    }
                }
            }
            if (tIR != null)
            {
                tIR.SetAsHighestPriorityInkRecognizer();
            }
        }

        /// <summary>
        /// Null or empty input returns an empty list at once. Otherwise the steps run in order:
        /// convert nodes, clear the analyzer of earlier strokes, add the new ones as writing,
        /// analyze, then build one RWord per ink word plus at most one RUnRecognizedStroke.
        /// </summary>
        public override async Task<List<RResult>> Recognize(List<StrokeNode> strokenodelist)
        {
            if ((strokenodelist == null) || (strokenodelist.Count == 0))
            {
                return new List<RResult>();
            }

            var retval = new List<RResult>();

            lock (mInkAnalyzerLock)
            {
                this.m_isBusy = true;
                this.m_isCanceled = false;
                mInkWords.Clear();
                m_Dict.Clear();
                List<InkWord> inkWordList = new List<InkWord>();

                // Add Strokes to Recognzier
                StrokesToInkStrokeContainer(strokenodelist);
                // Built from the dictionary keys, so nodes whose stroke had no points are never
                // analyzed or returned.
                StrokeCollection inkStrokes = new StrokeCollection(m_Dict.Keys);

                // Without this, strokes from the previous call would stay in the analyzer and be
                // grouped into words with the new ones.
                ClearAnalyzer();
                mInkAnalyzer.AddStrokes(inkStrokes, mRecognizerID);
                mInkAnalyzer.SetStrokesType(inkStrokes, StrokeType.Writing);
                mInkAnalyzer.Analyze();
                // A Cancel that arrives during Analyze makes the call return an empty list and
                // raise no event; both flags are reset so the next call starts clean.
                if (this.m_isCanceled)
                {
                    // Cancel (ClearPage) drops the results of the strokes being cleared.
                    this.m_isCanceled = false;
                    this.m_isBusy = false;
                    return retval;
                }
                var rg = mInkAnalyzer.FindNodesOfType(ContextNodeType.InkWord);

                foreach (var item in rg)
                {
                    InkWordNode inkWord = (InkWordNode)item;
                    MyInkWord myInkWord = new MyInkWord(inkWord, mInkAnalyzer.GetAlternates(inkWord.Strokes), inkWord.InkRecognitionConfidence);
                    mInkWords.Add(myInkWord);
                }

                // Each analyzer stroke of the word is mapped back to its StrokeNode and removed
                // from m_Dict, which is what later marks the leftover strokes as unrecognized.
                foreach (var item in mInkWords)
                {
                    var t = new List<StrokeNode>();
                    foreach (var ii in item.InkWordNode.Strokes)
                    {
                        StrokeNode sn = null;
                        m_Dict.TryGetValue((Stroke)ii, out sn);
                        if (sn != null)
                        {
                            t.Add(sn);
                            m_Dict.Remove(ii);
                        }
                    }
                    // Word Rectangle
                    double left = double.NaN, right = double.NaN, top = double.NaN, bottom = double.NaN;
                    var points = item.InkWordNode.GetRotatedBoundingBox();
                    foreach (var p in points)
                    {
                        if ((double.IsNaN(left)) || (p.X < left)) left = p.X;
                        if ((double.IsNaN(right)) || (p.X > right)) right = p.X;
                        if ((double.IsNaN(top)) || (p.Y < top)) top = p.Y;
                        if ((double.IsNaN(bottom)) || (p.Y > bottom)) bottom = p.Y;
                    }
                    var wordRect = new Windows.Foundation.Rect(left, top, right - left, bottom - top);
                    // Word Candidates
                    var candidates = new List<string>();
                    // Candidates keep the order of the analyzer's alternate collection.
                    foreach (var alt in item.Alternates)
                    {
                        candidates.Add(alt.RecognizedString);
                    }

                    // The mapped score is passed for both confidence arguments, so for a Strong
                    // word both are 0.9.
                    var w1 = new RWord(candidates, t, this.m_language, item.ConfidenceScore, item.ConfidenceScore);

                    retval.Add(w1);
                }

                // Strokes not recogniized in Ink Analysis
                if (m_Dict.Count > 0)
                {
                    // All strokes no word claimed are gathered into a single unrecognized result.
                    var t = new List<StrokeNode>(m_Dict.Values);
                    retval.Add(new RUnRecognizedStroke(t));
                }
                // Raised only on the path that was not canceled, and before m_isBusy is cleared.
                RaiseNewTextRecognizedEvent();
                this.m_isBusy = false;
            }

            return retval;
        }

        /// <summary>
        /// Does not interrupt Analyze; it only works if set while Recognize is running, because
        /// Recognize resets the flag at its start.
        /// </summary>
        public override void Cancel()
        {
            this.m_isCanceled = true;
        }

        /// <summary>
        /// Clears each stroke's stored analysis data first, then removes all strokes under the root
        /// node, leaving the analyzer empty for the next call.
        /// </summary>
        private void ClearAnalyzer()
        {
            var strokes = mInkAnalyzer.RootNode.Strokes;
            if (strokes != null)
            {
                foreach (var item in strokes)
                {
                    mInkAnalyzer.ClearStrokeData((Stroke)item);
                }
                mInkAnalyzer.RemoveStrokes(strokes);
            }
        }

        /// <summary>
        /// Only X and Y are copied into new stylus points, so the analyzer sees shape alone. If
        /// adding a stroke to the dictionary throws, the message is logged and the rest of the
        /// nodes are not converted, so they are neither analyzed nor reported.
        /// </summary>
        private void StrokesToInkStrokeContainer(List<StrokeNode> strokenodes)
        {
            List<StylusPoint> t = new List<StylusPoint>();
            foreach (StrokeNode sn in strokenodes)
            {
                var pglowstroke = sn.GetStroke();
                // The same point list is reused for every node and cleared here, so points from
                // the previous stroke are not carried over.
                t.Clear();

                var sps = pglowstroke.StrokePoints;
                if (sps.Count > 0)
                {
                    foreach (var sp in sps)
                    {
                        StylusPoint tPoint = new StylusPoint();
                        tPoint.X = sp.X;
                        tPoint.Y = sp.Y;
                        t.Add(tPoint);
                    }
                    Stroke tStroke = new Stroke(new StylusPointCollection(t));
                    try
                    {
                        m_Dict.Add(tStroke, sn);
                    }
                    catch (System.Exception e)
                    {
                        System.Diagnostics.Debug.WriteLine(e.Message);
                        return;
                    }
                }
            }
        }
        #endregion

    }

}
