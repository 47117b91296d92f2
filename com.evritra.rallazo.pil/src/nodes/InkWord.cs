/*
 * Represents one recognized handwritten word: the stroke nodes it was recognized from, the chosen
 * text, all text candidates, recognition scores, language and the recognizer's result object. A
 * word is built from a recognition result or copied from another word, optionally onto a different
 * stroke list, and each of these paths ends by recomputing geometry from the strokes. The baseline
 * is estimated from the bounding box and the letters in the text, and TextLine weights it by
 * stroke length.
 */
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.results;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace com.evritra.rallazo.pil.nodes
{
    public class InkWord : InkNode
    {
        private static readonly string TAG = typeof(InkWord).Name;

        /// <summary>
        /// Text candidates; SetText adds the current text here when it is missing.
        /// </summary>
        private List<string> m_textlist = new List<string>();


        private double m_normalizedRecognitionScore;
        private double m_resemblanceScore;
        private double m_spellingDistortionRatio;

        private string m_text;
        private RecoLanguage m_lang;
        private RWord m_recResult;
        private bool m_rRemove;
        private bool m_marked;

        public InkWord() : base(new List<StrokeNode>())
        {
        }
        /// <summary>
        /// The first candidate becomes the text, so TextCandidates must hold at least one entry.
        /// The spelling distortion ratio is not supplied by the result and stays 0.
        /// </summary>
        public InkWord(RWord recognizedWord) : base(recognizedWord.GetStrokeNodes())
        {
            m_textlist = new List<string>(recognizedWord.TextCandidates);
            m_text = recognizedWord.TextCandidates[0];
            m_normalizedRecognitionScore = recognizedWord.GetNormalizedScore();
            m_resemblanceScore = recognizedWord.GetResemblanceScore();
            m_recResult = recognizedWord;
            m_lang = recognizedWord.GetLang();
            updateGeometry();
        }

        /// <summary>
        /// Copies the candidate list into a new list but shares the same recognition result object
        /// with copyMe.
        /// </summary>
        public InkWord(InkWord copyMe) : base(copyMe.GetStrokeNodeList())
        {
            m_text = copyMe.GetText();
            m_textlist = new List<string>(copyMe.GetTextCandidates());
            m_normalizedRecognitionScore = copyMe.GetNormalizedRecognitionScore();
            m_resemblanceScore = copyMe.GetResemblanceScore();
            m_spellingDistortionRatio = copyMe.GetSpellingDistortionRatio();
            m_lang = copyMe.GetLanguage();
            m_recResult = copyMe.getRecResult();

            updateGeometry();
        }

        /// <summary>
        /// With a null copyMe only the strokes are taken: the text stays null, the scores stay 0
        /// and updateGeometry is not called here.
        /// </summary>
        public InkWord(InkWord copyMe, List<StrokeNode> strokelist) : base(strokelist)
        {
            if (copyMe != null)
            {
                m_text = copyMe.GetText();
                m_textlist = new List<string>(copyMe.GetTextCandidates());
                m_normalizedRecognitionScore = copyMe.GetNormalizedRecognitionScore();
                m_resemblanceScore = copyMe.GetResemblanceScore();
                m_spellingDistortionRatio = copyMe.GetSpellingDistortionRatio();
                m_lang = copyMe.GetLanguage();
                m_recResult = copyMe.getRecResult();

                updateGeometry();
            }
        }

        /// <summary>
        /// Compares the text, the resemblance score, the identity of the recognition result and the
        /// strokes; the normalized score, candidates and language are ignored. word must not be
        /// null.
        /// </summary>
        public bool Equals(InkWord word)
        {
            return
                    m_text == word.m_text &&
                    m_resemblanceScore == word.m_resemblanceScore &&
                    (object)m_recResult == (object)word.m_recResult &&
                    SameStrokes(word);
        }

        public override string GetText()
        {
            return m_text;
        }

        /// <summary>
        /// Adds the new text to the candidates when missing, so the text set here also appears
        /// among the candidates.
        /// </summary>
        public void SetText(string text)
        {
            m_text = text;
            if (!m_textlist.Contains(m_text))
            {
                m_textlist.Add(m_text);
            }
        }
        /// <summary>
        /// Returns the internal list, so changes made by the caller alter this word's candidates.
        /// </summary>
        public List<string> GetTextCandidates()
        {
            return m_textlist;
        }



        public double GetNormalizedRecognitionScore()
        {
            return m_normalizedRecognitionScore;
        }

        public double GetResemblanceScore()
        {
            return m_resemblanceScore;
        }

        public double GetSpellingDistortionRatio()
        {
            return m_spellingDistortionRatio;
        }

        public RecoLanguage GetLanguage()
        {
            return m_lang;
        }

        public void SetLanguage(RecoLanguage lang)
        {
            m_lang = lang;
        }

        public bool Marked
        {
            get
            {
                return m_marked;
            }
            set
            {
                m_marked = value;
            }
        }

        internal override void Offset(double dx, double dy)
        {
            base.Offset(dx, dy);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(indent(0) + "IW " + m_ID + ": \"" + GetText() + "\"");

            return sb.ToString();
        }

        public RWord getRecResult()
        {
            return m_recResult;
        }
        public bool RecognizedRemove
        {
            get
            {
                return m_rRemove;
            }
            set
            {
                m_rRemove = value;
            }
        }
        protected override void registerElements()
        {
            base.registerElements();
        }
        protected override string printContents(int level)
        {
            return indent(level) + "IW" + m_ID + ": \"" + GetText() + "\", lang=" + m_lang.ToString();
        }

        /// <summary>
        /// Estimates the baseline from the bottom of the bounding box. A word with a descender
        /// letter (y, p, g, j, q) is raised by 1.1 times the box height, divided by 3 if it also
        /// has an ascender or capital and by 2 otherwise. Example: height 30, bottom 100, "gap" has
        /// no ascender, so the offset is 33 / 2 = 16.5 and the baseline 83.5; "big" gives 11 and a
        /// baseline of 89. Empty text or text without descenders uses the bottom unchanged.
        /// </summary>
        internal override double CalculateBaseline()
        {
            if (m_text == null || m_text.Length == 0)
            {
                m_baseline = m_boundingRegion.getBottom();
                return (m_baseline);
            }
            else
            {
                if (hasDescender(m_text))
                {
                    double offsetUp = 1.1 * m_boundingRegion.getHeight();
                    if (hasAscender(m_text))
                    {
                        offsetUp /= 3;
                    }
                    else
                    {
                        offsetUp /= 2;
                    }
                    m_baseline = m_boundingRegion.getBottom();
                    m_baseline -= offsetUp;
                    return m_baseline;
                }
            }
            m_baseline = m_boundingRegion.getBottom();
            return m_baseline;
        }

        static private bool hasDescender(string text)
        {
            // The leading and trailing .* add nothing to IsMatch; the result is true when any of
            // the letters occurs anywhere in the text.
            return Regex.IsMatch(text, ".*[ypgjq].*");
        }

        static private bool hasAscender(string text)
        {
            return Regex.IsMatch(text, ".*[A-Ztdfhklb].*");
        }

        static private bool isHanger(string text)
        {
            return Regex.IsMatch(text, ".*[\"\'].*");
        }
    }
}
