/*
 * Word recognition result that holds text candidates, strokes, a language and two scores, all set
 * once by the constructor and exposed read-only.
 */
using System.Collections.Generic;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.results
{
    public class RWord : RResult
    {
        private readonly RecoLanguage m_Lang;
        /// <summary>
        /// readonly fixes only the list reference; TextCandidates and GetStrokeNodes return these
        /// same lists, so callers can still change their contents.
        /// </summary>
        private readonly List<string> m_textCandidates;
        private readonly List<StrokeNode> m_Strokes;
        private readonly double m_normalizedRecognitionScore;
        private readonly double m_resemblanceScore;

        /// <summary>
        /// The resemblance score comes before the normalized score, the reverse of the field order,
        /// so callers must not swap the two arguments.
        /// </summary>
        public RWord(List<string> t, List<StrokeNode> s, RecoLanguage l, double resemblancescore, double normalizedscore)
        {
            m_textCandidates = t;
            m_Strokes = s;
            m_Lang = l;
            m_normalizedRecognitionScore = normalizedscore;
            m_resemblanceScore = resemblancescore;
        }

        public List<StrokeNode> GetStrokeNodes()
        {
            return m_Strokes;
        }

        public double GetResemblanceScore()
        {
            return m_resemblanceScore;
        }

        public double GetNormalizedScore()
        {
            return m_normalizedRecognitionScore;
        }

        public RecoLanguage GetLang()
        {
            return m_Lang;
        }

        public List<string> TextCandidates
        {
            get { return m_textCandidates; }
        }
    }
}
