/*
 * Wraps a handwriting engine to turn stroke nodes into word results. On each call, Recognize first
 * builds the engine and its objects if they do not exist yet; initEngine then calls SetLanuage to
 * load the language's resources. It wraps each StrokeNode in a VOStroke, feeds the strokes to a
 * float structured input and runs the recognizer. GetWordsFromIterator then turns the segments of
 * the first result candidate into RWord objects. m_Dict maps each VOStroke back to its StrokeNode,
 * and vostrokelist keeps the strokes in input order so that the engine's component indices can
 * pick them out again. With auto release on, the idle timer is stopped while a recognition runs
 * and restarted after it; its tick frees every engine object so the next Recognize rebuilds them.
 * When writing adaptation is enabled for a Latin language, each recognition also commits the
 * collector and trains the profile, which is then stored to disk.
 */
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.results;
using com.evritra.utilities;
using com.gardetix.engine;
using com.gardetix.text;
using com.gardetix.writeradaptation;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace com.evritra.rallazo.pil.recognition_controller
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using com.evritra.rallazo.pil.model;
    using com.evritra.rallazo.pil.nodes;
    using com.evritra.rallazo.pil.results;
    using com.gardetix.engine;
    using com.gardetix.text;
    using com.gardetix.writeradaptation;

    #endregion

    internal class VOTextRecognitionController : TextRecognitionController
    {
        #region Private Fields

        /// <summary>
        /// Created from the certificate bytes in initEngine; the recognizer, collector, trainer,
        /// input and profiles are all created from it, which is why ReleaseEngine disposes it last.
        /// </summary>
        private Engine m_engine;
        private StructuredInputRecognizer m_recognizer;
        /// <summary>
        /// Path.Combine with a single argument returns that string unchanged, so these paths are
        /// plain concatenations and the resource directories end with a backslash.
        /// </summary>
        private static readonly string MSB_DIR = Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "\\Myscripts");
        private static readonly string MSPROGDATA_DIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Evritra\\WRITEit\\Myscripts");
        private static readonly string RESOURCE_DIR = Path.Combine(MSB_DIR + "\\resources\\");
        private static readonly string PROGDATARES_DIR = Path.Combine(MSPROGDATA_DIR + "\\resources\\");
        /// <summary>
        /// SetLanuage loads a resource file when its lower-cased path contains one of these flags:
        /// "ak-cur" files go to the recognizer and, for Latin languages, to the trainer, while
        /// "lk-text" files go only to the recognizer.
        /// </summary>
        private static readonly string AK_CUR_FLAG = "ak-cur";
        private static readonly string LK_TEXT_FLAG = "lk-text";
        private static readonly string TAG = "VORecoController";
        /// <summary>
        /// Keys are fresh VOStroke objects that compare by reference, so Add never meets a
        /// duplicate key; GetWordsFromIterator removes each entry once its stroke is placed in a
        /// word, so a stroke joins at most one word.
        /// </summary>
        private Dictionary<VOStroke, StrokeNode> m_Dict = new Dictionary<VOStroke, StrokeNode>();
        /// <summary>
        /// Index i here is the i-th stroke added to the input, and the ComponentIndex values read
        /// back from the recognizer are used as indexes into this list.
        /// </summary>
        private List<VOStroke> vostrokelist = new List<VOStroke>();
        private static readonly string DEFAULTLANGUAGE = "en_US";
        private WriterAdaptationCollector m_collector;
        private WriterAdaptationProfile m_profile;
        private WriterAdaptationTrainer m_trainer;
        private static readonly string PROFILE_FILE_NAME = "Adaptation-profile.res";
        private string m_resourcePath;
        private string m_langPath;
        private string m_profilePath;
        /// <summary>
        /// Set after initEngine succeeds and cleared by the idle tick; both are read and written
        /// under lock(this).
        /// </summary>
        private bool VOEngineInitFlag;
        #endregion

        public VOTextRecognitionController()
        {
            // When the interval passes without a restart, the tick releases the engine.
            idleTimer.Interval = TimeSpan.FromMilliseconds(IdleThresholdMilliseconds);
            idleTimer.Tick += (sender, args) => this.idleTimer_Tick(sender, args);
        }
        //Call dispose after finished using this object
        #region
        public override void Dispose()
        {
            // Engine objects are freed before the base object is disposed.
            ReleaseEngine();
            base.Dispose();
        }

        /// <summary>
        /// Frees the engine and its objects; the idle timer does this too, and Recognize builds
        /// them again on its next call.
        /// </summary>
        private void ReleaseEngine()
        {
            // Objects created from the engine are disposed before the engine itself, and each
            // reference is set to null so that a second call does nothing.
            if (m_trainer != null)
            {
                m_trainer.Dispose();
                m_trainer = null;
            }
            if (m_collector != null)
            {
                m_collector.Dispose();
                m_collector = null;
            }
            if (m_recognizer != null)
            {
                m_recognizer.Dispose();
                m_recognizer = null;
            }
            if (m_profile != null)
            {
                m_profile.Dispose();
                m_profile = null;
            }
            if (m_engine != null)
            {
                m_engine.Dispose();
                m_engine = null;
            }
        }
        #endregion
        /// <summary>
        /// Returns true only when the language has a resource folder name in the helper dictionary
        /// and GetResourcePath finds that folder under the program-data or application resources.
        /// </summary>
        public static Boolean iSupportedLanguage(RecoLanguage lang)
        {
            string resPath = null;
            if (VORecognizerHelper.RecoLang_Dict.TryGetValue(lang, out resPath))
            {
                string lang_dir = GetResourcePath(resPath);
                if (!String.IsNullOrEmpty(lang_dir))
                    if (Directory.Exists(lang_dir))
                        return true;
            }
            return false;
        }

        /// <summary>
        /// Stores the language and looks up its folder name into m_langPath; SetupAdaptionModel
        /// later uses that name for the profile path. If the dictionary has no entry, TryGetValue
        /// sets m_langPath to null and nothing is loaded. If the language's folder is missing, the
        /// default en_US folder is used instead.
        /// </summary>
        public override void SetLanuage(RecoLanguage l)
        {
            m_language = l;
            
            if (VORecognizerHelper.RecoLang_Dict.TryGetValue(m_language, out m_langPath))
            {
                string filePath = GetResourcePath(m_langPath);
                if (String.IsNullOrEmpty(filePath))
                {
                    filePath = GetResourcePathForDefaultLanguage();
                }
                m_resourcePath = filePath;
                // The search is recursive and matches any file name containing ".res" followed by
                // anything, for example "x.res" or "x.res2".
                var files = Directory.EnumerateFiles(m_resourcePath, "*.res*", SearchOption.AllDirectories);
                Resource res;
                foreach (String file in files)
                {
                    if (file.ToLower().Contains(AK_CUR_FLAG))
                    {
                        // Each resource is loaded from the engine, attached, and then its local
                        // handle is disposed; the recognizer and trainer are checked for null
                        // first.
                        res = EngineObject.Load(m_engine, file) as Resource;
                        if (m_recognizer != null)
                            m_recognizer.Attach(res);
                        if (m_trainer != null && PILUtil.IsLatin(l))
                        {
                            m_trainer.Attach(res);
                        }
                        res.Dispose();
                    }
                    if (file.ToLower().Contains(LK_TEXT_FLAG))
                    {
                        res = EngineObject.Load(m_engine, file) as Resource;
                        if (m_recognizer != null)
                            m_recognizer.Attach(res);
                        res.Dispose();
                    }
                }
                // Writing adaptation is only wired up for Latin languages, the same check used in
                // SetWritingAdaptation and Recognize.
                if (Settings.GetInstance().WritingAdaptationEnabled && PILUtil.IsLatin(l))
                {
                    SetupAdaptionModel();
                }
            }
        }

        public override void SetWritingAdaptation(Boolean enabled)
        {
            // support latin languages in current version. A released engine gets the setting
            // when Recognize builds it again (initEngine -> SetLanuage).
            if (enabled && m_engine != null && PILUtil.IsLatin(Settings.GetInstance().RecoLanguage))
            {
                // Passing false does nothing here; any profile that is already attached stays
                // attached.
                SetupAdaptionModel();
            }
        }
        
        /// <summary>
        /// The engine has to come first because every other object is created from it. SetLanuage
        /// comes last because it attaches resources to the recognizer and trainer. The recognizer
        /// keeps five word candidates per segment, and the language is read again from Settings on
        /// every rebuild.
        /// </summary>
        private void initEngine()
        {
            m_engine = Engine.Create(VOCertificate.Bytes);
            m_recognizer = StructuredInputRecognizer.Create(m_engine);
            m_recognizer.WordCandidateListSize = 5;
            m_collector = WriterAdaptationCollector.Create(m_engine);
            m_trainer = WriterAdaptationTrainer.Create(m_engine);
            m_language = Settings.GetInstance().RecoLanguage;    
            this.SetLanuage(m_language);
        }

        private void idleTimer_Tick(object sender, EventArgs args)
        {
            // The lock keeps a release from interleaving with Recognize's check-and-init. Stopping
            // the timer means one idle period releases the engine only once.
            lock (this)
            {
                idleTimer.Stop();
                this.ReleaseEngine();
                VOEngineInitFlag = false;
            }
        }

        /// <summary>
        /// Chooses the profile path. With a configured profile folder "C:/p" and m_langPath
        /// "en_US", the path becomes "C:/p/en_US/Adaptation-profile.res", and the folder is created
        /// if needed; otherwise the profile sits in the language's resource folder. An existing
        /// file is loaded, or else a new profile is created. The profile is then attached to the
        /// collector, and the collector and profile are attached to the recognizer.
        /// </summary>
        private void SetupAdaptionModel()
        {
            if (Settings.GetInstance().WritingAdaptationProfilePath != null && m_langPath != null)
            {
                var dirName = Settings.GetInstance().WritingAdaptationProfilePath + "/" + m_langPath;
                m_profilePath = dirName + "/" + PROFILE_FILE_NAME;
                if (!Directory.Exists(dirName))
                    Directory.CreateDirectory(dirName);
            }
            else
            {
                m_profilePath = m_resourcePath + "/" + PROFILE_FILE_NAME;
            }


            if (File.Exists(m_profilePath))
            {
                m_profile = (WriterAdaptationProfile)EngineObject.Load(m_engine, m_profilePath);
            }
            else
            {
                m_profile = WriterAdaptationProfile.Create(m_engine);
            }
            

            if (m_collector != null && m_recognizer != null)
            {
                m_collector.Attach(m_profile);
                m_recognizer.Attach(m_collector);
                m_recognizer.Attach(m_profile);
            }
        }

        /// <summary>
        /// Checks the program-data resources first and then the application resources; returns an
        /// empty string when neither folder exists.
        /// </summary>
        internal static string GetResourcePath(string language)
        {
            string lang_dir = string.Empty;
            if (!Directory.Exists(lang_dir = Path.Combine(PROGDATARES_DIR, language)))
            {
                lang_dir = Path.Combine(RESOURCE_DIR + language);
                if (!Directory.Exists(lang_dir))
                    lang_dir = string.Empty;
            }
            return lang_dir;
        }

        /// <summary>
        /// The application-side fallback path is returned without checking that it exists.
        /// </summary>
        private static string GetResourcePathForDefaultLanguage()
        {
            string lang_dir = string.Empty;
            if (!Directory.Exists(lang_dir = Path.Combine(PROGDATARES_DIR + DEFAULTLANGUAGE)))
            {
                lang_dir = Path.Combine(RESOURCE_DIR + DEFAULTLANGUAGE);
            }
            return lang_dir;
        }

        /// <summary>
        /// Loads the profile from m_profilePath if it is not in memory, trains it with the trainer
        /// and stores it back to the same path. Nothing happens without both a trainer and a
        /// profile. The body has no await, so it runs to the end before the call returns.
        /// </summary>
        public override async void Train()
        {
            if (m_profile == null && File.Exists(m_profilePath))
                m_profile = (WriterAdaptationProfile)EngineObject.Load(m_engine, m_profilePath);

            if (m_profile != null && m_trainer != null)
            {
                m_trainer.Attach(m_profile);
                m_trainer.Run();
                m_profile.Store(m_profilePath);
            }
        }

        // Public methods

        public override async Task<List<RResult>> Recognize(List<StrokeNode> strokenodelist)
        {
            // Stopping the timer first prevents an idle release while this recognition is using
            // the engine.
            if (IsAutoRelease) idleTimer.Stop();
            // Only the lazy initialization is locked; the rest of the method runs outside the
            // lock.
            lock (this)
            {
                if (!VOEngineInitFlag)
                {
                    this.initEngine();
                    VOEngineInitFlag = true;
                }
            }
            
            // The engine is initialized even for an empty or null list, which returns an empty
            // result.
            if (strokenodelist == null || strokenodelist.Count == 0) return new List<RResult>();
            m_isBusy = true;
            // Clears the stroke mappings from the previous recognition before new strokes are
            // added.
            m_Dict.Clear();
            vostrokelist.Clear();
            List<RResult> result = new List<RResult>();
            FloatStructuredInput input = FloatStructuredInput.Create(m_engine);
            m_recognizer.Source = input;

            foreach (StrokeNode snode in strokenodelist)
            {
                var stroke = snode.GetStroke();
                var vostroke = new VOStroke(stroke);

                m_Dict.Add(vostroke, snode);
                vostrokelist.Add(vostroke);
                // The strokes are added in the same order as vostrokelist, so component index i in
                // the result refers to vostrokelist[i].
                input.AddStroke((IFloatStroke)vostroke);
            }

            try
            {
                // The progress callback returns false once Cancel has been called. Any exception
                // from Run is logged, the cancel and busy flags are cleared, and an empty list is
                // returned.
                m_recognizer.Run((uint amountDone, uint amountToDo) => this.RecognitionProgress(amountDone, amountToDo));
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Recognition canceled!!!!!!!!!!!!!!!!!!!!  (This has been handled as best possible.  This is an exception thrown by GardeTix) , ", ex);
                m_isCanceled = false;
                m_isBusy = false;
                return new List<RResult>();
            }


            // The if only runs when a candidate exists, so only the first top-level candidate's
            // segmentation becomes results.
            using (var writingResult = m_recognizer.GetResult())

            //iterate between the candidates returned by the recognition engine
            using (CandidateIterator candidatesIt = writingResult.Candidates)
                if (!candidatesIt.AtEnd)
                {
                    //get the splitting possibility for the selected candidate
                    using (SegmentIterator wordIt = candidatesIt.Segments)
                    {
                        result.AddRange(GetWordsFromIterator(wordIt, vostrokelist));
                    }
                    candidatesIt.Next();
                }

            input.Dispose();

            // Adaptation data collected during this run is committed and the profile retrained
            // after every recognition.
            if (Settings.GetInstance().WritingAdaptationEnabled && PILUtil.IsLatin(Settings.GetInstance().RecoLanguage))
            {
                m_collector.Commit();
                this.Train();
            }

            RaiseNewTextRecognizedEvent();
            m_isBusy = false;
            if (IsAutoRelease) { idleTimer.Start(); }
            return result;
        }

        private bool RecognitionProgress(uint amountDone, uint amountToDo)
        {
            // The result goes back to the engine through the callback given to Run; m_isCanceled
            // is set by Cancel.
            if (m_isCanceled) return false;
            return true;
        }

        public override void Cancel()
        {
            m_isCanceled = true;
        }
        /// <summary>
        /// Reset the recognizer's stroke mapping so that no data from an earlier recognition
        /// leaks into the next one.
        /// </summary>
        public override void Reset()
        {
            m_Dict.Clear();
        }
        #region private methods

        /// <summary>
        /// Walks the segments in order. For each one it records all candidate labels and
        /// resemblance scores, then reads the selected candidate. Segments whose selected label is
        /// a space, an empty string or a newline are skipped. A non-letter label is merged either
        /// with the following segment (opening bracket) or with the previous word (other marks),
        /// using combined candidate lists.
        /// </summary>
        private List<RWord> GetWordsFromIterator(SegmentIterator wordIter, List<VOStroke> sl)
        {
            List<RWord> wordList = new List<RWord>();
            // Scores of the most recently added word, paired by index with the candidate list that
            // word was built from; used when the next punctuation is merged into it.
            List<float> preResScoreList = new List<float>();
            while (!wordIter.AtEnd)
            {
                List<VOStroke> tempsl = new List<VOStroke>();
                // Each input range element covers component indices from First to Last, inclusive.
                var strokeNum = wordIter.InputRange.Count;
                var curCandidatesIdx = wordIter.SelectedCandidateIndex;
                CandidateIterator candidatesIt = wordIter.Candidates;
                List<string> labelList = new List<string>();
                List<float> scoreList = new List<float>();
                while (!candidatesIt.AtEnd)
                {
                    labelList.Add(candidatesIt.GetLabel());
                    scoreList.Add(candidatesIt.ResemblanceScore);
                    candidatesIt.Next();
                }
                // The first iterator has been walked to its end, so a fresh one is taken to reach
                // the selected candidate.
                candidatesIt.Dispose();
                candidatesIt = wordIter.Candidates;

                uint idx = 0;

                // Advances to the selected candidate, stopping early if the iterator runs out.
                if (curCandidatesIdx > 0)
                {
                    while (idx != curCandidatesIdx && !candidatesIt.AtEnd)
                    {
                        candidatesIt.Next();
                        idx++;
                    }
                }
                var label = candidatesIt.GetLabel();
                if (!label.Equals(" ") && !label.Equals("") && !label.Equals("\n"))
                {
                    var normalizedRecoScore = candidatesIt.NormalizedRecognitionScore;
                    var resScore = candidatesIt.ResemblanceScore;
                    var linguistType = candidatesIt.SourceLinguisticKnowledgeName;
                    for (int i = 0; i < strokeNum; i++)
                    {
                        // For example, First 2 and Last 4 adds sl[2], sl[3] and sl[4]; strokes
                        // with no points are left out.
                        int min = wordIter.InputRange.Elements[i].First.ComponentIndex;
                        int max = wordIter.InputRange.Elements[i].Last.ComponentIndex;
                        for (int j = min; j <= max; j++)
                        {
                            if (sl[j].PointCount > 0)
                                tempsl.Add(sl[j]);
                        }
                    }
                    if (tempsl.Count > 0)
                    {
                        List<StrokeNode> arr = new List<StrokeNode>();
                        foreach (VOStroke vs in tempsl)
                        {
                            StrokeNode s = null;
                            m_Dict.TryGetValue(vs, out s);
                            if (s != null)
                                arr.Add(s);
                            // The entry is removed so that a later segment cannot claim the same
                            // stroke again.
                            m_Dict.Remove(vs);
                        }
                        if (!PILUtil.IsLetterString(label))
                        {
                            // An opening bracket is joined to the next non-blank segment and does
                            // not become a word on its own.
                            if (this.IsFrontPunctuation(label))
                            {
                                candidatesIt.Dispose();

                                while (true)
                                {
                                    // This advances the outer iterator, so the following segment
                                    // is consumed here; the Next at the bottom of the outer loop
                                    // then moves past it.
                                    wordIter.Next();
                                    if (wordIter.AtEnd)
                                        break;
                                    candidatesIt = wordIter.Candidates;
                                    label = candidatesIt.GetLabel();
                                    if (!label.Equals(" ") && !label.Equals("") && !label.Equals("\n"))
                                        break;
                                }

                                // If no non-blank segment follows, the bracket is added alone and
                                // the method returns immediately.
                                if (wordIter.AtEnd)
                                {
                                    wordList.Add(new RWord(labelList, arr, Settings.GetInstance().RecoLanguage, resScore, normalizedRecoScore));
                                    preResScoreList = scoreList;
                                    return wordList;
                                }

                                List<string> tList = new List<string>(); ;
                                List<float> tscoreList = new List<float>();
                                // Builds every pairing and multiplies the scores. Bracket
                                // candidates "(" 0.9 and "[" 0.1 with next candidates "a" 0.8 and
                                // "o" 0.2 give "(a" 0.72, "(o" 0.18, "[a" 0.08 and "[o" 0.02.
                                // After sorting, the top product becomes resScore.
                                for (int i = 0; i < labelList.Count; i++)
                                {
                                    candidatesIt = wordIter.Candidates;
                                    while (!candidatesIt.AtEnd)
                                    {
                                        tscoreList.Add(scoreList.ElementAt<float>(i) * candidatesIt.ResemblanceScore);
                                        tList.Add(labelList.ElementAt<string>(i) + candidatesIt.GetLabel());
                                        candidatesIt.Next();
                                    }
                                }
                                SortCandidates(tList, tscoreList);
                                labelList.Clear();
                                labelList = tList;
                                scoreList = tscoreList;
                                resScore = tscoreList.First();
                                strokeNum = wordIter.InputRange.Count;
                                tempsl.Clear();
                                // The following segment's strokes are appended to the bracket's
                                // strokes in arr.
                                for (int i = 0; i < strokeNum; i++)
                                {
                                    int min = wordIter.InputRange.Elements[i].First.ComponentIndex;
                                    int max = wordIter.InputRange.Elements[i].Last.ComponentIndex;
                                    for (int j = min; j <= max; j++)
                                    {
                                        if (sl[j].PointCount > 0)
                                            tempsl.Add(sl[j]);
                                    }
                                }
                                if (tempsl.Count > 0)
                                {
                                    foreach (VOStroke vs in tempsl)
                                    {
                                        StrokeNode s = null;

                                        m_Dict.TryGetValue(vs, out s);
                                        if (s != null)
                                            arr.Add(s);
                                        m_Dict.Remove(vs);
                                    }
                                }
                            }
                            else if (wordList.Count > 0)
                            {
                                // Other punctuation is attached to the previous word: the previous
                                // word's strokes are appended and the candidates are multiplied
                                // pairwise. For example, "hi" 0.7 and "he" 0.3 with "." 0.9 and
                                // "," 0.1 give "hi." 0.63, "he." 0.27, "hi," 0.07 and "he," 0.03.
                                // If there is no previous word, the mark stays as its own word.
                                arr.AddRange(wordList.Last().GetStrokeNodes());
                                var tt = new List<string>();
                                var tscoreList = new List<float>();
                                for (int i = 0; i < preResScoreList.Count; i++)
                                {
                                    for (int j = 0; j < scoreList.Count; j++)
                                    {
                                        tscoreList.Add(preResScoreList.ElementAt<float>(i) * scoreList.ElementAt<float>(j));
                                        tt.Add(wordList.Last().TextCandidates.ElementAt<string>(i) + labelList.ElementAt<string>(j));
                                    }
                                }
                                SortCandidates(tt, tscoreList);
                                labelList.Clear();
                                labelList = tt;
                                scoreList = tscoreList;
                                resScore = tscoreList.First();
                                // The previous word is replaced by the merged word added below.
                                wordList.RemoveAt(wordList.Count - 1);
                            }
                        }
                        // normalizedRecoScore is still that of this segment's own selected
                        // candidate, even after a merge.
                        RWord cword = new RWord(labelList, arr, Settings.GetInstance().RecoLanguage, resScore, normalizedRecoScore);
                        wordList.Add(cword);
                        // These scores (paired with labelList, merged ones included) are kept so
                        // that later punctuation can be combined with this word's candidates.
                        preResScoreList = scoreList;
                    }
                }
                // Disposes the iterator and moves to the next segment.
                candidatesIt.Dispose();
                wordIter.Next();
            }
            return wordList;
        }

        /// <summary>
        /// Works like GetWordsFromIterator, but does no punctuation merging. Each non-blank segment
        /// with strokes becomes its own RWord tagged zh_CN, carrying all of that segment's labels
        /// and the selected candidate's scores. A stroke is removed from m_Dict only when its node
        /// is found.
        /// </summary>
        private List<RWord> GetCharFromIterator(SegmentIterator charIter, List<VOStroke> sl, RecoLanguage lang)
        {
            List<RWord> wordList = new List<RWord>();

            while (!charIter.AtEnd)
            {
                var strokeNum = charIter.InputRange.Count;
                var curCandidatesIdx = charIter.SelectedCandidateIndex;
                CandidateIterator candidatesIt = charIter.Candidates;
                List<string> labelList = new List<string>();
                while (!candidatesIt.AtEnd)
                {
                    labelList.Add(candidatesIt.GetLabel());
                    candidatesIt.Next();
                }
                uint idx = 0;
                candidatesIt = charIter.Candidates;
                for (; idx != curCandidatesIdx; idx++)
                {
                    candidatesIt.Next();
                }
                string label = candidatesIt.GetLabel();
                if (!label.Equals(" ") && !label.Equals("") && !label.Equals("\n"))
                {
                    List<VOStroke> tempsl = new List<VOStroke>();
                    
                    for (int i = 0; i < strokeNum; i++)
                    {
                        int min = charIter.InputRange.Elements[i].First.ComponentIndex;
                        int max = charIter.InputRange.Elements[i].Last.ComponentIndex;
                        for (int j = min; j <= max; j++)
                        {
                            if (sl[j].PointCount > 0)
                                tempsl.Add(sl[j]);
                        }
                    }
                    if (tempsl.Count > 0)
                    {
                        List<StrokeNode> arr = new List<StrokeNode>();
                        foreach (VOStroke vs in tempsl)
                        {
                            StrokeNode s = null;
                            m_Dict.TryGetValue(vs, out s);
                            if (s != null)
                            {
                                arr.Add(s);
                                m_Dict.Remove(vs);
                            }
                        }
                        RWord word = new RWord(labelList, arr, RecoLanguage.zh_CN, candidatesIt.ResemblanceScore, candidatesIt.NormalizedRecognitionScore);
                        wordList.Add(word);
                    }
                }
                candidatesIt.Dispose();
                charIter.Next();
            }
            return wordList;
        }

        private Boolean IsFrontPunctuation(String s)
        {
            // Only these three exact single-character labels count as opening brackets.
            return s.Equals("(") || s.Equals("[") || s.Equals("{");
        }
        /// <summary>
        /// Sorts in place by descending score and swaps the labels alongside the scores, so index
        /// pairing is kept. It is a quadratic exchange sort, and scores must be at least as long as
        /// candidates.
        /// </summary>
        private void SortCandidates(List<string> candidates, List<float> scores)
        {
            for (int i = 0; i < candidates.Count; i++)
            {
                for (int j = i + 1; j < candidates.Count; j++)
                {
                    if (scores.ElementAt<float>(j) > scores.ElementAt<float>(i))
                    {
                        var srec = scores.ElementAt<float>(i);
                        scores[i] = scores[j];
                        scores[j] = srec;
                        var cand = candidates.ElementAt<string>(i);
                        candidates[i] = candidates[j];
                        candidates[j] = cand;
                    }
                }
            }
        }

        #endregion

    }

    /// <summary>
    /// Adapts a Stroke to the engine's IFloatStroke interface. Each call reads from the wrapped
    /// stroke and casts the coordinates to float, so no point data is copied.
    /// </summary>
    internal class VOStroke : IFloatStroke
    {
        private Stroke m_stroke;

        public VOStroke(Stroke stroke)
        {
            m_stroke = stroke;
        }

        public float GetX(int i)
        {
            return (float)m_stroke.getX(i);
        }

        public float GetY(int i)
        {
            return (float)m_stroke.getY(i);
        }

        public int PointCount
        {
            get
            { 
                return m_stroke.getPointCount(); 
            }
        }
    }
}
