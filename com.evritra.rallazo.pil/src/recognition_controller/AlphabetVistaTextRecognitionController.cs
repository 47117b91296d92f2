/*
 * Converts the app's StrokeNode strokes into WPF ink strokes and runs them through an InkAnalyzer
 * that uses the recognizer chosen for the configured language. It returns one recognized string
 * per ink word found. Recognize is the entry point: under a lock it rereads the language setting,
 * rebuilds the stroke map, removes earlier strokes from the analyzer, then adds, types and
 * analyzes the new ones. MSRecognizerHelper supplies the table from language setting to recognizer
 * name, which SetLanuage matches against each installed recognizer's Name. The analyzer, the
 * stroke map and the recognizer id are instance state reused on every call.
 */
using com.evritra.rallazo.pil.nodes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Ink;
using System.Windows.Input;
namespace com.evritra.rallazo.pil.recognition_controller
{
    public class AlphabetVistaTextRecognitionController
    {
        static AlphabetVistaTextRecognitionController instance;

        /// <summary>
        /// Maps each newly built ink stroke to the StrokeNode it came from. Its keys are exactly
        /// the strokes sent for analysis, and it is cleared at the start of every Recognize.
        /// </summary>
        Dictionary<Stroke, StrokeNode> m_Dict;
        InkAnalyzer mInkAnalyzer;
        /// <summary>
        /// Language id of the matched recognizer, passed to AddStrokes. It keeps its previous
        /// value, 0 at first, when no installed recognizer matches the language.
        /// </summary>
        int mRecognizerID;
        model.RecoLanguage m_language;

        /// <summary>
        /// Guards mInkAnalyzer and m_Dict, so only one Recognize call at a time changes them.
        /// </summary>
        Object mInkAnalyzerLock;

        public AlphabetVistaTextRecognitionController()
        {
            m_Dict = new Dictionary<Stroke, StrokeNode>();
            mInkAnalyzer = new InkAnalyzer();
            // The hint covers all ink because its location is made infinite, and its Factoid is
            // set to "None".
            AnalysisHintNode analysisHint = mInkAnalyzer.CreateAnalysisHint();
            analysisHint.Factoid = "None";
            analysisHint.Location.MakeInfinite();

            mInkAnalyzerLock = new Object();

            // Sets the starting language from the Settings singleton; Recognize reads the setting
            // again on each call.
            m_language = model.Settings.GetInstance().RecoLanguage;
            SetLanuage(m_language);
        }

        /// <summary>
        /// Looks up the recognizer name for l, then scans the analyzer's recognizers in priority
        /// order for the first one whose Name equals that name. If l has no table entry or no
        /// recognizer has that name, mRecognizerID is left unchanged, although m_language still
        /// takes the new value.
        /// </summary>
        public void SetLanuage(model.RecoLanguage l)
        {
            m_language = l;

            InkRecognizerCollection irCol = mInkAnalyzer.GetInkRecognizersByPriority();

            string recogName = null;
            if (MSRecognizerHelper.RecoLang_InkRecognizer_Dict.TryGetValue(m_language, out recogName))
            {
                foreach (var ir in irCol)
                {
                    if (ir.Name == recogName)
                    {
                        // The first language id the matching recognizer reports becomes the
                        // language used when strokes are added.
                        mRecognizerID = ir.GetLanguages()[0];
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns one string per ink-word node, in the order FindNodesOfType yields them, so the
        /// count follows words and not strokes. Null or empty input returns an empty list without
        /// touching the analyzer or the lock.
        /// </summary>
        public async Task<List<string>> Recognize(List<StrokeNode> strokenodelist)
        {
            if (strokenodelist == null || strokenodelist.Count == 0)
            {
                return new List<string>();
            }

            List<string> recoTextResults = new List<string>();

            lock (mInkAnalyzerLock)
            {
                m_Dict.Clear();

                // Rereading the setting here means a language change takes effect on the next
                // call, even without a notification.
                SetLanuage(model.Settings.GetInstance().RecoLanguage);

                StrokesToInkStrokeContainer(strokenodelist);

                // Only strokes that reached m_Dict are analyzed. StrokeNodes with no points, and
                // any nodes after a failed Add, are not included.
                StrokeCollection strokes = new StrokeCollection(m_Dict.Keys);

                // Strokes from the previous call are still held by the analyzer; removing them
                // first keeps old ink out of this result.
                ClearAnalyzer();

                mInkAnalyzer.AddStrokes(strokes, mRecognizerID);

                // Marks every stroke as writing, so all of them are analyzed as handwriting.
                mInkAnalyzer.SetStrokesType(strokes, StrokeType.Writing);

                // Runs synchronously on the calling thread while the lock is held.
                mInkAnalyzer.Analyze();

                ContextNodeCollection inkWordNodes = mInkAnalyzer.FindNodesOfType(ContextNodeType.InkWord);

                foreach (InkWordNode inkWord in inkWordNodes)
                {
                    recoTextResults.Add(inkWord.GetRecognizedString());
                }
            }

            return recoTextResults;
        }

        /// <summary>
        /// Builds one ink Stroke for each StrokeNode from its points' X and Y, and adds it to
        /// m_Dict keyed by the new stroke. Nodes whose stroke has zero points are skipped. If Add
        /// throws, conversion stops at that node: earlier strokes stay in the map and the remaining
        /// nodes are dropped.
        /// </summary>
        private void StrokesToInkStrokeContainer(List<StrokeNode> strokenodes)
        {
            List<StylusPoint> smallSp = new List<StylusPoint>();

            foreach (StrokeNode n in strokenodes)
            {
                model.Stroke s = n.GetStroke();

                // One list is reused for every node, so it is emptied before that node's points
                // are added.
                smallSp.Clear();

                List<model.StrokePoint> stroke_pts = s.StrokePoints;
                if (stroke_pts.Count > 0)
                {
                    foreach (var point in stroke_pts)
                    {
                        // Only X and Y are copied; every other StylusPoint value keeps its
                        // default.
                        StylusPoint stylusPoint = new StylusPoint();
                        stylusPoint.X = point.X;
                        stylusPoint.Y = point.Y;
                        smallSp.Add(stylusPoint);
                    }

                    Stroke newStroke = new Stroke(new StylusPointCollection(smallSp));

                    try
                    {
                        m_Dict.Add(newStroke, n);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Removes every stroke under the analyzer's root node, after first clearing each stroke's
        /// stored data, so the next AddStrokes starts from an empty analyzer. A null stroke
        /// collection means there is nothing to remove.
        /// </summary>
        private void ClearAnalyzer()
        {
            StrokeCollection abandonedStrokes = mInkAnalyzer.RootNode.Strokes;
            if (abandonedStrokes != null)
            {
                foreach (Stroke stk in abandonedStrokes)
                {
                    mInkAnalyzer.ClearStrokeData(stk);
                }

                mInkAnalyzer.RemoveStrokes(abandonedStrokes);
            }
        }
    }

    /// <summary>
    /// Static lookup tables between language settings, installed recognizer display names and
    /// cultures. Matching is an exact string comparison with InkRecognizer.Name, so each entry must
    /// equal the recognizer's localized name character for character.
    /// </summary>
    class MSRecognizerHelper
    {
        private readonly static string EN_US = "Microsoft English (US) Handwriting Recognizer";
        private readonly static string EN_GB = "Microsoft English (UK) Handwriting Recognizer";
        private readonly static string EN_CA = "Microsoft English (Canada) Handwriting Recognizer";
        private readonly static string EN_AU = "Microsoft English (Australia) Handwriting Recognizer";
        private readonly static string DE_DE = "Microsoft-Handschrifterkennung - Deutsch";
        private readonly static string DE_CH = "Microsoft-Handschrifterkennung - Deutsch (Schweiz)";
        private readonly static string ES_ES = "Reconocimiento de escritura a mano en español de Microsoft";
        private readonly static string ES_MX = "Reconocedor de escritura en Español (México) de Microsoft";
        private readonly static string ES_AR = "Reconocedor de escritura en Español (Argentina) de Microsoft";
        private readonly static string FR = "Reconnaissance d'écriture Microsoft - Français";
        private readonly static string JA = "Microsoft 日本語手書き認識エンジン";
        private readonly static string IT = "Riconoscimento grafia italiana Microsoft";
        private readonly static string NL_NL = "Microsoft Nederlandstalige handschriftherkenning";
        private readonly static string NL_BE = "Microsoft-Handschrifterkennung - Deutsch";
        private readonly static string ZH = "Microsoft 中文(简体)手写识别器";
        private readonly static string ZH_HANT = "Microsoft 中文(繁體)手寫辨識器";
        private readonly static string RU = "Microsoft система распознавания русского рукописного ввода";
        private readonly static string PT_BR = "Reconhecedor de Manuscrito da Microsoft para Português (Brasil)";
        private readonly static string PT_PT = "Reconhecedor de escrita manual da Microsoft para português";
        private readonly static string KO = "Microsoft 한글 필기 인식기";
        private readonly static string PO = "System rozpoznawania polskiego pisma odręcznego firmy Microsoft";
        private readonly static string SV = "Microsoft Handskriftstolk för svenska";
        private readonly static string CS = "Microsoft rozpoznávač rukopisu pro český jazyk";
        private readonly static string DA = "Microsoft Genkendelse af dansk håndskrift";
        private readonly static string NB = "Microsoft Håndskriftsgjenkjenner for norsk";
        private readonly static string NN = "Microsoft Håndskriftsgjenkjenner for nynorsk";
        private readonly static string FI = "Microsoftin suomenkielinen käsinkirjoituksen tunnistu";
        private readonly static string RO = "Microsoft recunoaştere grafie - Română";
        private readonly static string HR = "Microsoftov hrvatski rukopisni prepoznavač";
        private readonly static string SR_LATN = "Microsoft prepoznavač rukopisa za srpski (latinica)";
        private readonly static string SR = "Microsoft препознавач рукописа за српски (ћирилица)";
        private readonly static string CA = "Reconeixedor d'escriptura manual en català de Microsoft";

        /// <summary>
        /// Languages without an entry here do not change the recognizer selection. zh_HK and zh_TW
        /// share one recognizer name.
        /// </summary>
        public readonly static Dictionary<model.RecoLanguage, string> RecoLang_InkRecognizer_Dict = new Dictionary<model.RecoLanguage, string>
        {
            {model.RecoLanguage.da_DK, DA},
            {model.RecoLanguage.de_DE, DE_DE },
            {model.RecoLanguage.en_CA, EN_CA },
            {model.RecoLanguage.en_GB, EN_GB },
            {model.RecoLanguage.en_US, EN_US },
            {model.RecoLanguage.es_ES, ES_ES },
            {model.RecoLanguage.fi_FI, FI },
            {model.RecoLanguage.fr_FR, FR },
            {model.RecoLanguage.it_IT, IT },
            {model.RecoLanguage.ja_JP, JA },
            {model.RecoLanguage.ko_KR, KO },
            {model.RecoLanguage.nb_NO, NB },
            {model.RecoLanguage.nl_NL, NL_NL },
            {model.RecoLanguage.pl_PL, PO },
            {model.RecoLanguage.pt_BR, PT_BR },
            {model.RecoLanguage.pt_PT, PT_PT },
            {model.RecoLanguage.ru_RU, RU },
            {model.RecoLanguage.sv_SE, SV },
            {model.RecoLanguage.zh_CN, ZH },
            {model.RecoLanguage.zh_HK, ZH_HANT },
            {model.RecoLanguage.zh_TW, ZH_HANT }
        };

        /// <summary>
        /// Maps a recognizer name back to a culture. Because zh_HK and zh_TW share one name, that
        /// name maps only to zh-HK.
        /// </summary>
        public readonly static Dictionary<string, System.Globalization.CultureInfo> InkRecognizer_LangCulture_Dict = new Dictionary<string, System.Globalization.CultureInfo>
        {
            {DA, new System.Globalization.CultureInfo("da-DK")},
            {DE_DE, new System.Globalization.CultureInfo("de-DE")},
            {EN_CA, new System.Globalization.CultureInfo("en-CA")},
            {EN_GB, new System.Globalization.CultureInfo("en-GB")},
            {EN_US, new System.Globalization.CultureInfo("en-US")},
            {ES_ES, new System.Globalization.CultureInfo("es-ES")},
            {FI, new System.Globalization.CultureInfo("fi-FI")},
            {FR, new System.Globalization.CultureInfo("fr-FR")},
            {IT, new System.Globalization.CultureInfo("it-IT")},
            {JA, new System.Globalization.CultureInfo("ja-JP")},
            {KO, new System.Globalization.CultureInfo("ko-KR")},
            {NB, new System.Globalization.CultureInfo("nb-NO")},
            {NL_NL, new System.Globalization.CultureInfo("nl-NL")},
            {PO, new System.Globalization.CultureInfo("pl-PL")},
            {PT_BR, new System.Globalization.CultureInfo("pt-BR")},
            {PT_PT, new System.Globalization.CultureInfo("pt-PT")},
            {RU, new System.Globalization.CultureInfo("ru-RU")},
            {SV, new System.Globalization.CultureInfo("sv-SE")},
            {ZH, new System.Globalization.CultureInfo("zh-CN")},
            {ZH_HANT, new System.Globalization.CultureInfo("zh-HK")}
        };
    }
}
