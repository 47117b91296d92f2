/*
 * Holds one ink trace with no child traces: its brush reference, its time offset and its sample
 * values. The samples are kept in source-format columns and also as a copy mapped into the canvas
 * trace format. Points arrive in one of two ways: BuildFromXMLNode counts commas to size storage
 * with PcbInit and then parses tokens with AddPoints, or a caller runs PcbInit and then AddPoints
 * with a Stroke. Both paths write rows through Set at the shared m_count cursor and end in
 * Transform, which fills m_points through the context's canvas transform. ExportToInkML goes the
 * other way and writes m_sourcePoints back as trace text, with one formatter per source channel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using com.evritra.rallazo.pil.model;

namespace com.evritra.rallazo.pil.inkml
{
    //A TraceLeaf is a Trace that encloses no child Trace.
    internal class InkTraceLeaf : InkTrace
    {
        /// <summary>
        /// Reading and writing both use these element and attribute names, so import and export
        /// stay in step.
        /// </summary>
        private static readonly String INKML_NAME = "trace";
        private static readonly String INKML_ATTR_BRUSHREF = "brushRef";
        private static readonly String INKML_ATTR_TIMEOFFSET = "timeOffset";

        /// <summary>
        /// Raw samples, with one row per point and one column per source-format channel at the
        /// positions given by m_cacheSourceIndex; after PcbInit, cells that were never set hold
        /// NaN.
        /// </summary>
        private double[,] m_sourcePoints;
        /// <summary>
        /// The same points mapped into the canvas trace format by Transform, allocated once with
        /// m_size rows.
        /// </summary>
        private double[,] m_points;
        /// <summary>
        /// Rows allocated by PcbInit; m_count is the row Set currently writes, and it carries over
        /// between AddPoints calls.
        /// </summary>
        private int m_size;
        private int m_count;
        private String m_brushRef;
        private double m_timeOffset;
        /// <summary>
        /// When true, export first back-transforms m_points into m_sourcePoints, so the written
        /// values follow the canvas-side data.
        /// </summary>
        private bool m_tainted;
        private InkTraceFormat m_targetFormat;

        /// <summary>
        /// Maps a channel name to its column in m_sourcePoints; only the two-argument constructor
        /// fills it, and while it is null PcbInit creates no source array.
        /// </summary>
        private Dictionary<InkChannel.ChannelName, int> m_cacheSourceIndex;
        /// <summary>
        /// Snapshot of m_points as point objects, built on first need.
        /// </summary>
        private InkTracePoint m_inkTracePoint;

        public InkTraceLeaf()
        {

        }

        public InkTraceLeaf(InkInk ink, InkTraceGroup parent) : base(ink, parent)
        {
            // Set looks up every column through this index, so it is captured once here.
            m_cacheSourceIndex = GetSourceFormat().GetIndex();
        }

        internal bool HasBrush()
        {
            return m_brushRef != null;
        }

        /// <summary>
        /// Resolves the brush in this order: the own brushRef looked up among the ink's
        /// definitions, then a brush on the local context, then the parent trace's brush, and at
        /// the root the context's brush; a leaf without brushRef therefore inherits one.
        /// </summary>
        internal InkBrush GetBrush()
        {
            if (m_brushRef != null)
            {
                return (InkBrush)GetInk().GetDefinitions().get(m_brushRef);
            }
            else if (HasLocalContext() && GetLocalContext().GetBrush() != null)
            {
                return GetLocalContext().GetBrush();
            }
            else if (!IsRoot())
            {
                return GetParent().GetBrush();
            }
            else
            {
                return GetContext().GetBrush();
            }
        }

        internal void SetBrush(InkBrush b)
        {
            // Only the id returned by GetIdNow is kept; GetBrush looks the brush up again by that
            // id in the ink's definitions.
            m_brushRef = b.GetIdNow(InkBrush.GetInkmlBrushIdPrefiX());
        }

        internal double GetTimeOffset()
        {
            return m_timeOffset;
        }

        internal void SetTimeOffset(double timeOffset)
        {
            m_timeOffset = timeOffset;
        }

        internal List<InkTracePoint> GetPoints()
        {
            // Built once from m_points; InkTracePoint copies the values, so later changes to
            // m_points do not show in a list already returned, and m_points must have at least
            // four columns, read as X, Y, F and T.
            if (m_inkTracePoint == null)
            {
                m_inkTracePoint = new InkTracePoint(m_points);
            }
            return m_inkTracePoint.GetPoints();
        }

        internal override bool IsLeaf()
        {
            return true;
        }

        internal override bool TestFormat(InkTraceFormat canvasTraceFormat)
        {
            return true;
        }

        internal override void BuildFromXMLNode(XElement node)
        {
            // Reads the brush reference and the time offset (default 0, parsed with the invariant
            // culture), then builds one formatter per source channel in channel order.
            base.BuildFromXMLNode(node);
            m_brushRef = LoadAttribute(node, INKML_ATTR_BRUSHREF, null);
            m_timeOffset = Double.Parse(LoadAttribute(node, INKML_ATTR_TIMEOFFSET, "0"),
                System.Globalization.CultureInfo.InvariantCulture);
            List<Formatter> list = new List<Formatter>();
            foreach (InkChannel channel in GetSourceFormat())
            {
                list.Add(channel.FormatterFactory());
            }
            String value = node.Value.Trim();

            // Deduce the count of points
            int count = 0;
            // Only commas count; whitespace just skips. For "10 20, 11 21, 12 22" there are two
            // commas, so count becomes 3, and text without a comma, even empty text, still gives
            // one point.
            foreach (char c in value.ToCharArray())
            {
                switch (c)
                {
                    case ' ':
                    case '\t':
                    case '\n':
                    case '\r':
                    case '\f':
                    case '\v':
                        continue;
                    case ',':
                        count++;
                        break;

                    default:
                        break;
                }
            }
            count = count + 1;

            // Rows must exist before AddPoints writes through Set.
            PcbInit(count);

            AddPoints(list, value);
            if (m_inkTracePoint == null)
            {
                m_inkTracePoint = new InkTracePoint(m_points);
            }
        }

        internal override void ExportToInkML(XElement parent)
        {
            // When this leaf sits directly under the ink element and its context is not the ink's
            // current one, the context is written ahead of the trace element.
            if (IsRoot() && parent.Name.LocalName.Equals(InkInk.GetInkmlName())
            && GetCurrentContext() != GetInk().GetCurrentContext())
            {
                GetCurrentContext().ExportToInkML(parent);
            }
            if (m_tainted)
            {
                BackTransformPoints();
            }
            XNamespace ns = parent.Name.Namespace;

            XElement element = new XElement(ns + INKML_NAME);
            // The element joins the parent before the base class writes its attributes into it.
            parent.Add(element);
            base.ExportToInkML(element);

            WriteAttribute(element, INKML_ATTR_BRUSHREF, m_brushRef, null);
            WriteAttribute(element, INKML_ATTR_TIMEOFFSET, m_timeOffset+"", "0");
            StringBuilder strBuilder = new StringBuilder();
            List<Formatter> list = new List<Formatter>();

            // The j-th formatter encodes column j, so the source format's iteration order must
            // match the column indices from GetIndex.
            foreach (InkChannel channel in GetSourceFormat())
            {
                list.Add(channel.FormatterFactory());
            }

            // Every allocated row (m_size) is written, not only the rows input reached; each row
            // is the formatter outputs followed by a comma.
            for (int i = 0; i < GetPointCount(); i++)
            {
                for (int j = 0; j < list.Count; j++)
                {
                    strBuilder.Append(list[j].GetNext(m_sourcePoints[i, j]));
                }
                strBuilder.Append(",");
            }

            // Drops the trailing comma; with zero points the builder is empty and nothing is
            // removed.
            if (strBuilder.Length > 0)
            {
                strBuilder.Remove(strBuilder.Length - 1, 1);
            }

            element.Value = strBuilder.ToString();
        }

        internal static String GetInkmlName()
        {
            return INKML_NAME;
        }

        //  Publics methods for pcb creation

        internal void PcbInit(int length)
        {
            // Without the index cache no source array is created, but m_size is still set; NaN
            // marks any channel the input never supplies.
            if (m_cacheSourceIndex != null)
            {
                m_sourcePoints = new double[length, m_cacheSourceIndex.Count];
                for (int i = 0; i < m_sourcePoints.GetLength(0); i++)
                {
                    for (int j = 0; j < m_sourcePoints.GetLength(1); j++)
                    {
                        m_sourcePoints[i, j] = Double.NaN;
                    }
                }
            }
            m_size = length;
        }

        internal void AddPoints(Stroke stroke, double density)
        {
            // Each stroke point fills row m_count with X and Y divided by density and with F and T
            // unchanged; for example, x = 300 with density 2.0 stores 150. All four channels must
            // exist in the source format, or the dictionary lookup in Set throws
            // KeyNotFoundException.
            for (int i = 0; i < stroke.getPointCount(); i++)
            {
                Set(InkChannel.ChannelName.X, stroke.getX(i) / density);
                Set(InkChannel.ChannelName.Y, stroke.getY(i) / density);
                Set(InkChannel.ChannelName.F, stroke.getPressue(i));
                Set(InkChannel.ChannelName.T, stroke.getPointEventTime(i));
                if (m_count >= m_size)
                {
                    break;
                }
                m_count++;
            }
            // Maps the whole source array into m_points, including rows not yet written.
            Transform();
        }

        internal void AddPoints(List<Formatter> formatter, String input)
        {
            StringReader reader = new StringReader(input);
            // Tokens are a comma, the letters F or T in any case, * or ?, or a number with an
            // optional leading ", ' or ! and an optional minus sign.
            String strRgx = @",|F|T|\*|\?|[\""'!]?-?(\.[0-9]+|[0-9]+\.[0-9]+|[0-9]+)";
            Regex rgx = new Regex(strRgx, RegexOptions.IgnoreCase);
            // Index of the formatter that takes the next value token; it returns to 0 at each new
            // point.
            int charInSeq = 0;
            while (reader.Peek() > 0)
            {
                String line = reader.ReadLine();
                if (line == null)
                {
                    break;
                }
                MatchCollection matchColl = rgx.Matches(line);
                if (matchColl.Count > 0)
                {
                    foreach (Match match in matchColl)
                    {
                        string found = match.Value;
                        // A comma, or a value arriving after every channel of the point is filled,
                        // starts the next point, and in the second case that value is not stored.
                        // With three allocated points, the third separator finds m_count + 1 equal
                        // to m_size and stops matching that line, so the row index never passes
                        // m_size - 1.
                        if (found.Equals(",") || charInSeq >= formatter.Count)
                        {
                            if (m_count + 1 >= m_size)
                            {
                                break;
                            }
                            m_count++;
                            charInSeq = 0; // In order to re-search the first formatter, the counter information needs to be reinitialized.
                        }
                        else
                        {
                            // The current formatter's Consume turns the token into the value
                            // stored for that formatter's channel in the current row.
                            Set(formatter[charInSeq].GetChannel().GetName(), formatter[charInSeq].Consume(found));
                            charInSeq++;
                        }
                    }
                }
            }
            Transform();
        }

        internal void Set(InkChannel.ChannelName name, double value)
        {
            // The row is the shared m_count cursor; a channel missing from the source format makes
            // the indexer throw KeyNotFoundException.
            m_sourcePoints[m_count, m_cacheSourceIndex[name]] = value;
        }
        private int GetPointCount()
        {
            // Allocated rows, not filled rows; export iterates this many.
            return m_size;
        }

        private InkTraceFormat GetSourceFormat()
        {
          return GetContext().GetSourceFormat();
        }

        private void BackTransformPoints()
        {
            GetCanvasTransform().BackTransform(m_points, m_sourcePoints, GetTargetFormat(), GetSourceFormat());
        }

        private InkCanvasTransform GetCanvasTransform()
        {
            return GetContext().GetCanvasTransform();
        }

        private InkTraceFormat GetTargetFormat()
        {
            // The canvas format is read once and then reused, so m_points keeps the column layout
            // it was allocated with.
            if (m_targetFormat == null)
            {
            m_targetFormat = GetCanvasFormat();
            }
            return m_targetFormat;
        }

        private InkTraceFormat GetCanvasFormat()
        {
            return GetContext().GetCanvasTraceFormat();
        }

        private void Transform()
        {
            // Allocated only on the first call, sized from m_size and the target channel count;
            // later calls overwrite the same array.
            if (m_points == null)
            {
                m_points = new double[m_size, GetTargetFormat().GetChannelCount()];
            }
            GetCanvasTransform().Transform(m_sourcePoints, m_points, GetSourceFormat(), GetTargetFormat());
        }

    }
}
