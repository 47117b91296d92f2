/*
 * Connects the app's stroke model to Windows handwriting recognition. Recognize copies each
 * StrokeNode into an InkStroke in a fresh InkManager and runs RecognizeAsync over all strokes. It
 * then maps each recognition result back to the StrokeNodes it covers through m_Dict, giving RWord
 * entries plus one RUnRecognizedStroke for strokes no result claimed. The recognizer is chosen by
 * looking up the RecoLanguage in MSRecognizerHelper's name table and matching that name against
 * the installed recognizers. A static recognizer list, read once, answers the language queries,
 * and Cancel only raises a flag that Recognize checks after the async call returns.
 */
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.results;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Input.Inking;

namespace com.evritra.rallazo.pil.recognition_controller
{
    class MSTextRecognitionController : TextRecognitionController
    {
        /// <summary>
        /// Filled once per process and left null when the device has no recognizers, so the static
        /// queries below then fall back to en-US or answer false.
        /// </summary>
        static IList<InkRecognizer> s_inkRecognizers;

        private IList<InkRecognizer> m_inkRecognizers;
        /// <summary>
        /// Maps each InkStroke built in the current Recognize call to its source StrokeNode;
        /// entries are removed as results claim them, so whatever remains at the end is the
        /// unrecognized set.
        /// </summary>
        private Dictionary<InkStroke, StrokeNode> m_Dict;

        private InkManager m_InkManager;

        static MSTextRecognitionController()
        {
            try
            {
                InkManager temp =new InkManager();
                IReadOnlyList<InkRecognizer> tempInkRecognizers = temp.GetRecognizers();
                // An empty recognizer list is also stored as null, so the static queries only need
                // a null test.
                if (tempInkRecognizers.Count > 0) s_inkRecognizers = tempInkRecognizers.ToList();
            }
            catch (Exception)
            {
                // Windows handwriting recognition is absent or disabled: no recognizers.
            }
        }

        /// <summary>
        /// Reads the language from Settings and applies it at once, so the manager's default
        /// recognizer matches it before any Recognize call.
        /// </summary>
        public MSTextRecognitionController()
        {
            m_Dict = new Dictionary<InkStroke, StrokeNode>();
            m_InkManager = new InkManager();
            m_language = Settings.GetInstance().RecoLanguage;

            SetLanuage(m_language);
        }

        /// <summary>
        /// For each installed recognizer, every RecoLanguage whose mapped name equals the
        /// recognizer's Name becomes a CultureInfo, e.g. en_US becomes "en-US"; when
        /// s_inkRecognizers is null the foreach throws and the catch supplies the en-US fallback.
        /// </summary>
        public static List<CultureInfo> GetSupportedLanguages()
        {
            List<CultureInfo> result = new List<CultureInfo>();
            try
            {
                foreach (var item in s_inkRecognizers)
                {
                    IEnumerable<RecoLanguage> ls = from v in MSRecognizerHelper.RecoLang_InkRecognizer_Dict where v.Value == item.Name select v.Key;
                    if (ls != null)
                    {
                        foreach (var l in ls)
                        {
                            // A key that is not a valid culture name is skipped on its own without
                            // dropping the others.
                            try
                            {
                                string charCode = l.ToString().Replace("_", "-");
                                if (!string.IsNullOrEmpty(charCode)) result.Add(new CultureInfo(charCode));
                            }
                            catch { }
                        }
                    }

                }
            }
            catch (Exception)
            {
                // something wrong!
                result.Add(new CultureInfo("en-US"));//at least can do recognize
            }
            return result;
        }

        /// <summary>
        /// True only when the static list exists and some recognizer's Name equals the name mapped
        /// for lang; a lang missing from the table gives false.
        /// </summary>
        public static bool iSupportedLanguage(RecoLanguage lang)
        {
            string name = null;
            if (s_inkRecognizers != null && MSRecognizerHelper.RecoLang_InkRecognizer_Dict.TryGetValue(lang, out name))
            {
                foreach (var item in s_inkRecognizers)
                {
                    if (item.Name == name) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Drops the manager; SetLanuage recreates it when null and Recognize always builds a new
        /// one, so neither works on a null manager.
        /// </summary>
        public override void Reset()
        {
            m_InkManager = null;
            m_Dict.Clear();
        }

        /// <summary>
        /// The search uses a separate temporary InkManager; when lang has no mapped name or no
        /// installed recognizer matches it, m_language still changes but the manager keeps its
        /// current default recognizer.
        /// </summary>
        public override void SetLanuage(RecoLanguage l)
        {
            m_language = l;
            InkRecognizer recognizer = null;
            if (m_InkManager == null)
            {
                m_InkManager = new InkManager();
            }
            string name = null;
            if (MSRecognizerHelper.RecoLang_InkRecognizer_Dict.TryGetValue(m_language, out name))
            {
                InkManager im = new InkManager();
                foreach (InkRecognizer item in im.GetRecognizers())
                {
                    if (item.Name == name)
                    {
                        recognizer = item; break;
                    }
                }
            }
            if (recognizer != null)
            {
                m_InkManager.SetDefaultRecognizer(recognizer);
            }
        }

        /// <summary>
        /// Null or empty input returns an empty list without touching the busy flag; otherwise each
        /// call starts from a new manager and a cleared map, so strokes from earlier calls never
        /// reach these results.
        /// </summary>
        public override async Task<List<RResult>> Recognize(List<StrokeNode> strokenodelist)
        {
            if (strokenodelist == null || strokenodelist.Count == 0) return new List<RResult>();

            m_isBusy = true;
            m_isCanceled = false;

            m_InkManager = new InkManager();
            ResetLanuage();
            m_Dict.Clear();
            List<RResult> sr = new List<RResult>();
            StrokesToInkStrokeContainer(strokenodelist);
            InkRecognitionTarget target = InkRecognitionTarget.All;

            try
            {
                IReadOnlyList<InkRecognitionResult> recognitionResults = await m_InkManager.RecognizeAsync(target);
                // The flag is read only after RecognizeAsync has finished, so the recognition runs
                // to its end and its results are then thrown away.
                if (m_isCanceled)
                {
                    // Cancel (ClearPage) drops the results of the strokes being cleared.
                    m_isCanceled = false;
                    m_isBusy = false;
                    return sr;
                }
                m_InkManager.UpdateRecognitionResults(recognitionResults);
                foreach (var recognitionResult in recognitionResults)
                {
                    List<StrokeNode> strokenodeCandidates = new List<StrokeNode>();

                    // Removing each matched stroke from m_Dict gives every StrokeNode to at most
                    // one RWord; strokes the map does not hold are ignored.
                    foreach (var item in recognitionResult.GetStrokes())
                    {
                        StrokeNode r = null;
                        m_Dict.TryGetValue(item, out r);
                        if (r != null)
                        {
                            strokenodeCandidates.Add(r);
                            m_Dict.Remove(item);
                        }
                    }

                    Rect bounds = recognitionResult.BoundingRect;
                    List<string> strCandidates = new List<string>();

                    foreach (var item in recognitionResult.GetTextCandidates())
                    {
                        strCandidates.Add(item);
                    }
                    RWord result = new RWord(strCandidates, strokenodeCandidates, m_language, 1.0, 1.0);
                    sr.Add(result);
                }
                //remaining strokes
                if (m_Dict.Count > 0)
                {
                    // Strokes that no result claimed are gathered into a single
                    // RUnRecognizedStroke at the end of the list.
                    var sc = new List<StrokeNode>(m_Dict.Values);
                    RUnRecognizedStroke unRecognizedStroke = new RUnRecognizedStroke(sc);
                    sr.Add(unRecognizedStroke);
                }
                RaiseNewTextRecognizedEvent();
            }
            catch(Exception)
            {
                // A failure returns whatever was built so far, and the recognized event is not
                // raised.
                m_isBusy = false;
                return sr;
            }
            
            m_isBusy = false;
            return sr;
        }

        /// <summary>
        /// Only marks the flag; a RecognizeAsync already running is not interrupted.
        /// </summary>
        public override void Cancel()
        {
            m_isCanceled = true;
        }

        /// <summary>
        /// Only X and Y of each point are kept and nodes without points are skipped; any failure
        /// ends the whole conversion, leaving later nodes out, and a stroke mapped but not added to
        /// the manager ends up in the unrecognized group.
        /// </summary>
        void StrokesToInkStrokeContainer(List<StrokeNode> strokenodes)
        {
            List<Point> pointlist = new List<Point>();
            InkStrokeBuilder builder = new InkStrokeBuilder();

            foreach (var strokenode in strokenodes)
            {
                var stroke = strokenode.GetStroke();
                pointlist.Clear();
                var points = stroke.StrokePoints;
                if (points.Count > 0)
                {
                    foreach (var node in points)
                    {
                        Point point = new Point();
                        point.X = node.X;
                        point.Y = node.Y;
                        pointlist.Add(point);
                    }

                    InkStroke inkstroke = null;
                    try
                    {
                        inkstroke = builder.CreateStroke(pointlist);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    
                    try
                    {
                        m_Dict.Add(inkstroke, strokenode);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    
                    try
                    {
                        m_InkManager.AddStroke(inkstroke);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Selecting every stroke and then deleting the selection empties the given manager of
        /// strokes.
        /// </summary>
        void ClearInkManager(InkManager inkManager)
        {
            
            IReadOnlyList<InkStroke> strokes = inkManager.GetStrokes();
            foreach (InkStroke stroke in strokes)
            {
                stroke.Selected = true;
            }
            inkManager.DeleteSelected();
        }
    }
}
