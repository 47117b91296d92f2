// Stand-in for the Windows Ink Analysis library (IAWinFX: InkAnalyzer, ContextNode, InkWordNode,
// AnalysisAlternate, InkRecognizer, ...), which is not served and not part of .NET's WPF. Only
// the members com.evritra.rallazo.pil's Vista and per-word recognition controllers call. It is a plain stand-in: it
// holds the strokes it is given, but no handwriting recognizer is installed here, so
// GetInkRecognizersByPriority lists none and Analyze finds no InkWord nodes; the controllers
// then report every stroke as unrecognised.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace System.Windows.Ink
{
    public enum AnalysisModes
    {
        WritingRegionDetection = 1
    }

    public enum StrokeType
    {
        Writing = 1
    }

    public enum ContextNodeType
    {
        Root,
        InkWord,
        Unclassified
    }

    public enum InkRecognitionConfidence
    {
        Strong = 0,
        Intermediate = 1,
        Poor = 2,
        Unknown = 3
    }

    /// <summary>An installed handwriting recognizer.</summary>
    public class InkRecognizer
    {
        private readonly InkAnalyzer m_owner;
        private readonly int[] m_languages;

        internal InkRecognizer(InkAnalyzer owner, string name, int[] languages)
        {
            m_owner = owner;
            Name = name;
            m_languages = languages;
        }

        public string Name { get; private set; }

        public int[] GetLanguages()
        {
            return (int[])m_languages.Clone();
        }

        /// <summary>Moves this recognizer to the front of its analyzer's priority list.</summary>
        public void SetAsHighestPriorityInkRecognizer()
        {
            m_owner.Recognizers.Remove(this);
            m_owner.Recognizers.Insert(0, this);
        }
    }

    public class InkRecognizerCollection : ReadOnlyCollection<InkRecognizer>
    {
        internal InkRecognizerCollection(IList<InkRecognizer> list) : base(new List<InkRecognizer>(list)) { }
    }

    public class AnalysisAlternate
    {
        internal AnalysisAlternate(string recognizedString)
        {
            RecognizedString = recognizedString;
        }

        public string RecognizedString { get; private set; }
    }

    public class AnalysisAlternateCollection : ReadOnlyCollection<AnalysisAlternate>
    {
        internal AnalysisAlternateCollection(IList<AnalysisAlternate> list) : base(list) { }
    }

    /// <summary>The area a hint applies to.</summary>
    public class AnalysisRegion
    {
        /// <summary>Makes the hint cover all the ink; no recognizer here reads hints.</summary>
        public void MakeInfinite()
        {
        }
    }

    /// <summary>A node of the analysis tree; it owns a set of strokes.</summary>
    public class ContextNode
    {
        internal ContextNode(ContextNodeType type)
        {
            Type = type;
            Strokes = new StrokeCollection();
        }

        public ContextNodeType Type { get; private set; }

        public StrokeCollection Strokes { get; private set; }
    }

    public class ContextNodeCollection : ReadOnlyCollection<ContextNode>
    {
        internal ContextNodeCollection(IList<ContextNode> list) : base(list) { }
    }

    /// <summary>A recognised word: its strokes, its best string and its confidence.</summary>
    public class InkWordNode : ContextNode
    {
        private readonly string m_recognizedString;

        internal InkWordNode(string recognizedString, InkRecognitionConfidence confidence)
            : base(ContextNodeType.InkWord)
        {
            m_recognizedString = recognizedString;
            InkRecognitionConfidence = confidence;
        }

        public InkRecognitionConfidence InkRecognitionConfidence { get; private set; }

        public string GetRecognizedString()
        {
            return m_recognizedString;
        }

        /// <summary>The corners of the word's bounds (unrotated here).</summary>
        public PointCollection GetRotatedBoundingBox()
        {
            Rect r = Strokes.GetBounds();
            PointCollection points = new PointCollection();
            if (!r.IsEmpty)
            {
                points.Add(r.TopLeft);
                points.Add(r.TopRight);
                points.Add(r.BottomRight);
                points.Add(r.BottomLeft);
            }
            return points;
        }
    }

    /// <summary>A hint to the recognizer, e.g. a factoid, for a region of the ink.</summary>
    public class AnalysisHintNode : ContextNode
    {
        internal AnalysisHintNode() : base(ContextNodeType.Unclassified)
        {
            Location = new AnalysisRegion();
        }

        public string Factoid { get; set; }

        public AnalysisRegion Location { get; private set; }
    }

    /// <summary>
    /// Holds strokes and analyses them into words with the installed recognizers. None is
    /// installed in this stand-in, so the language and type given for strokes are not kept.
    /// </summary>
    public class InkAnalyzer : IDisposable
    {
        internal readonly List<InkRecognizer> Recognizers = new List<InkRecognizer>();
        private readonly List<ContextNode> m_nodes = new List<ContextNode>();
        private readonly ContextNode m_root = new ContextNode(ContextNodeType.Root);

        public AnalysisModes AnalysisModes { get; set; }

        public ContextNode RootNode
        {
            get { return m_root; }
        }

        public InkRecognizerCollection GetInkRecognizersByPriority()
        {
            return new InkRecognizerCollection(Recognizers);
        }

        public void AddStrokes(StrokeCollection strokes, int languageId)
        {
            foreach (Stroke s in strokes)
            {
                if (!m_root.Strokes.Contains(s))
                {
                    m_root.Strokes.Add(s);
                }
            }
        }

        public void SetStrokesType(StrokeCollection strokes, StrokeType type)
        {
        }

        /// <summary>
        /// Groups the writing strokes into words with the recognizers. With no recognizer
        /// installed, no word results and the strokes stay unclassified.
        /// </summary>
        public void Analyze()
        {
            m_nodes.Clear();
        }

        public ContextNodeCollection FindNodesOfType(ContextNodeType type)
        {
            return new ContextNodeCollection(m_nodes.FindAll(n => n.Type == type));
        }

        /// <summary>The alternates of the word holding exactly these strokes (none here).</summary>
        public AnalysisAlternateCollection GetAlternates(StrokeCollection strokes)
        {
            List<AnalysisAlternate> alternates = new List<AnalysisAlternate>();
            foreach (ContextNode n in m_nodes)
            {
                InkWordNode word = n as InkWordNode;
                if (word != null && word.Strokes.Count == strokes.Count && strokes.All(word.Strokes.Contains))
                {
                    alternates.Add(new AnalysisAlternate(word.GetRecognizedString()));
                }
            }
            return new AnalysisAlternateCollection(alternates);
        }

        public void ClearStrokeData(Stroke stroke)
        {
        }

        public void RemoveStrokes(StrokeCollection strokes)
        {
            foreach (Stroke s in new List<Stroke>(strokes))
            {
                m_root.Strokes.Remove(s);
                foreach (ContextNode n in m_nodes)
                {
                    n.Strokes.Remove(s);
                }
            }
            m_nodes.RemoveAll(n => n.Strokes.Count == 0);
        }

        public AnalysisHintNode CreateAnalysisHint()
        {
            return new AnalysisHintNode();
        }

        public void Dispose()
        {
            m_nodes.Clear();
            m_root.Strokes.Clear();
        }
    }
}
