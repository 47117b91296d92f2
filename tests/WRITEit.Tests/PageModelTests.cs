/*
 * Exercises the ink page model through its public helpers and, where the save path is private, by
 * reflection on StorageInkMLWrapper. Strokes are built from flat groups of four numbers, and words
 * hold one stroke each, placed 60 apart. The InkML tests write a document, print it to text and
 * parse it again, so the number printing and reading both take part. The other tests build small
 * lines, paragraphs and layouts in memory and check text joining, drawing detection, geometry,
 * deleting, filtering, copying and wrapping.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;
using com.evritra.rallazo.pil.inkml;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.results;
using Xunit;

namespace WRITEit.Tests
{
    /// <summary>
    /// The ink page model (com.evritra.rallazo.pil): InkML save/load, the text typed from words, drawing detection,
    /// geometry and node editing. SavePageToFile and LoadPageFromFile cannot run here: both reach
    /// Settings (its initializer reads WPF's SystemParameters) and the page holds a UWP XAML bitmap.
    /// So the InkML save goes through StorageInkMLWrapper's own context and trace builders.
    /// </summary>
    public class PageModelTests
    {
        /// <summary>
        /// Each group of four is x, y, pressure, event time. The fourth value is passed to
        /// StrokePoint before the third, and the smoothing test below reads the fourth back as the
        /// event time.
        /// </summary>
        static Stroke StrokeOf(params double[] xytf)
        {
            var stroke = new Stroke();
            for (int i = 0; i < xytf.Length; i += 4)
                stroke.AddStrokePoint(new StrokePoint(xytf[i], xytf[i + 1], xytf[i + 3], xytf[i + 2]));
            return stroke;
        }

        /// <summary>
        /// One diagonal stroke from (left, 0) to (left + 40, 30), with pressure 1 and times 1 and
        /// 2. Resemblance and normalized go straight to RWord; the drawing test lowers them to 0.2
        /// and 0.1 to make a scribble.
        /// </summary>
        static InkWord Word(string text, double left = 0, double resemblance = 0.9, double normalized = 0.9)
        {
            var strokes = new List<StrokeNode> { new StrokeNode(StrokeOf(left, 0, 1, 1, left + 40, 30, 1, 2)) };
            return new InkWord(new RWord(new List<string> { text }, strokes, RecoLanguage.en_US, resemblance, normalized));
        }

        /// <summary>
        /// Word i starts at x = i * 60, so each 40-wide stroke leaves a gap of 20. For example,
        /// three words start at 0, 60 and 120.
        /// </summary>
        static List<InkWord> Words(params string[] texts)
        {
            var list = new List<InkWord>();
            for (int i = 0; i < texts.Length; i++) list.Add(Word(texts[i], i * 60));
            return list;
        }

        /// <summary>Saves the strokes as StorageInkMLWrapper does and loads the document back.</summary>
        static InkInk SaveAndLoad(params Stroke[] strokes)
        {
            // buildInkContext and buildInkTraceLeaf are non-public instance methods, so they are
            // invoked by reflection on one wrapper instance.
            var wrapper = new StorageInkMLWrapper();
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            var ink = new InkInk();
            ink.SetDocumentId(Guid.NewGuid().ToString());
            ink.SetDefinitions(new InkDefinitions(ink));
            ink.SetCurrentContext((InkContext)typeof(StorageInkMLWrapper).GetMethod("buildInkContext", flags).Invoke(wrapper, new object[] { ink }));
            var buildLeaves = typeof(StorageInkMLWrapper).GetMethod("buildInkTraceLeaf", flags);
            foreach (var stroke in strokes)
            {
                // Each stroke gets its own trace group tagged with the node type, matching the
                // first assertion of the round-trip test.
                var group = new InkTraceGroup(ink, null);
                group.Annotate("nodeType", typeof(StrokeNode).Name);
                buildLeaves.Invoke(wrapper, new object[] { new StrokeNode(stroke), group });
                ink.AddTrace(group);
            }
            // The document is printed and parsed again rather than loaded as it is, so the numbers
            // pass through their text form with its rounding.
            var document = new XDocument();
            ink.ExportToInkML(document);
            return InkInk.LoadFromXMLDocument(XDocument.Parse(document.ToString()));
        }

        /// <summary>
        /// The first leaf inside the i-th top-level trace group, which is where SaveAndLoad puts
        /// each stroke.
        /// </summary>
        static InkTraceLeaf Leaf(InkInk ink, int i) => (InkTraceLeaf)((InkTraceGroup)ink.GetTraces()[i]).GetTraces()[0];

        [Fact]
        public void InkmlSaveLoad_RoundTripsStrokesPointsAndTimes()
        {
            // The times sit near a large epoch value, and the last point has a negative x, so both
            // large values and the sign must survive.
            var first = StrokeOf(10.5, 20.25, 0.5, 1765000000100, 12, 23, 0.75, 1765000000116, 15.125, 19, 1, 1765000000133, -3, 40.5, 0.25, 1765000000150);
            first.setTimeStamp(1765000000000);
            var second = StrokeOf(100, 200, 1, 7, 101, 199, 1, 9);

            var ink = SaveAndLoad(first, second);

            Assert.Equal(2, ink.GetTraces().Count);
            Assert.Equal("StrokeNode", ink.GetTraces()[0].GetAnnotation("nodeType"));
            var format = Leaf(ink, 0).GetContext().GetSourceFormat();
            Assert.True(format.ContainsChannel(InkChannel.ChannelName.F) && format.ContainsChannel(InkChannel.ChannelName.T));
            // The trace's time offset comes from the timestamp set on the stroke, not from its
            // first point time.
            Assert.Equal(1765000000000, Leaf(ink, 0).GetTimeOffset());
            foreach (var (leaf, stroke) in new[] { (Leaf(ink, 0), first), (Leaf(ink, 1), second) })
            {
                var points = leaf.GetPoints();
                Assert.Equal(stroke.getPointCount(), points.Count);
                for (int i = 0; i < points.Count; i++)
                {
                    Assert.Equal(stroke.getX(i), points[i].GetX(), 6);
                    Assert.Equal(stroke.getY(i), points[i].GetY(), 6);
                    Assert.Equal(stroke.getPressue(i), points[i].Get(InkChannel.ChannelName.F), 6);
                    Assert.Equal(stroke.getPointEventTime(i), (long)points[i].Get(InkChannel.ChannelName.T));
                }
            }
            // The second stroke never had a timestamp set, so this compares whatever default it
            // carries.
            Assert.Equal(second.getTimeStamp(), Leaf(ink, 1).GetTimeOffset());
        }

        [Fact]
        public void InkmlSaveLoad_LongFractionalStrokeDoesNotDrift()
        {
            var xytf = new List<double>();
            // Four hundred points with irregular fractions. Since the values are written as
            // differences, a rounding error carried from point to point would grow along the
            // stroke. The bound of 0.0006 allows only the rounding of each point on its own.
            for (int i = 0; i < 400; i++) xytf.AddRange(new[] { 100 + i * 1.23456 + Math.Sin(i) * 3.3333, 50 + Math.Cos(i / 7.0) * 20.0007, 1, 1000 + i });
            var stroke = StrokeOf(xytf.ToArray());

            var points = Leaf(SaveAndLoad(stroke), 0).GetPoints();

            for (int i = 0; i < points.Count; i++)
            {
                Assert.True(Math.Abs(stroke.getX(i) - points[i].GetX()) <= 0.0006, "x of point " + i);
                Assert.True(Math.Abs(stroke.getY(i) - points[i].GetY()) <= 0.0006, "y of point " + i);
            }
        }

        /// <summary>
        /// Values are rounded to three decimals: -1.9996 gives -2 and 2.9996 gives 3. A
        /// non-negative value takes a leading space where the sign would be, and 0.25 loses its
        /// leading zero.
        /// </summary>
        [Theory]
        [InlineData(-1.9996, "-2")]
        [InlineData(-2.5, "-2.5")]
        [InlineData(0.25, " .25")]
        [InlineData(2.9996, " 3")]
        [InlineData(1765000000123, " 1765000000123")]
        public void InkmlNumbers_PrintWithAtMostThreeDecimals(double value, string printed)
        {
            Assert.Equal(printed, new NumberFormatter(new InkChannelDouble()).GetNext(value));
        }

        [Fact]
        public void InkmlNumbers_DifferencesDecodeToTheValues()
        {
            // Separate writer and reader, because each keeps its own running state of earlier
            // values.
            var writer = new NumberFormatter(new InkChannelDouble());
            var reader = new NumberFormatter(new InkChannelDouble());
            var values = new[] { 10.0, 12, 15, 14.5, -3 };
            var tokens = new List<string>();
            foreach (var v in values) tokens.Add(writer.GetNext(v).Trim());
            // In InkML, ' marks a first difference and " a second difference. 12 - 10 = 2 gives
            // '2. For 15, the first difference is 3 and the second is 3 - 2 = 1, giving "1. For
            // 14.5, the first difference is -0.5 and the second is -3.5. For -3, the first
            // difference is -17.5 and the second is -17.
            Assert.Equal(new[] { "10", "'2", "\"1", "-3.5", "-17" }, tokens);
            for (int i = 0; i < values.Length; i++) Assert.Equal(values[i], reader.Consume(tokens[i]), 9);
        }

        [Fact]
        public void GetText_JoinsWordsWithSpaces()
        {
            // Each word is followed by a space, so the text ends in one.
            Assert.Equal("hello world ", PILUtil.GetText(Words("hello", "world"), false, null));
        }

        [Fact]
        public void GetText_DoubleSingleQuoteReplacesTheMarkedWordsEnding()
        {
            // "now." holds an address marker, so the words go through address grouping.
            var text = PILUtil.GetText(Words("say", "hello''", "now."), false, new List<int> { 1 });
            // The list { 1 } marks word 1, so its doubled single quote ends up as a double quote.
            Assert.Contains("hello\"", text);
            Assert.StartsWith("say ", text);
            Assert.Contains("now.", text);
        }

        [Fact]
        public void GetText_EmailAmongWordsKeepsTheWordsApart()
        {
            Assert.Equal("bob@example.com", PILUtil.GetText(Words("bob@example.com"), false, null));
            // An address split over two recognized words is joined back without a space.
            Assert.Equal("bob@example.com", PILUtil.GetText(Words("bob@", "example.com"), false, null));
            var text = PILUtil.GetText(Words("mail", "me", "at", "bob@example.com"), false, null);
            Assert.StartsWith("mail me at ", text);
            Assert.Contains("bob@example.com", text);
        }

        [Fact]
        public void IsDrawing_OnlyForLinesJudgedDrawings()
        {
            // A single line of one well-scored word is writing. Adding one line of two low-scored
            // words makes the whole list a drawing.
            Assert.False(PILUtil.IsDrawing(new List<TextLine> { new TextLine(new List<InkWord> { Word("hello") }) }));
            var scribbles = new List<InkWord> { Word("xq", 0, 0.2, 0.1), Word("zk", 60, 0.2, 0.1) };
            Assert.True(PILUtil.IsDrawing(new List<TextLine> { new TextLine(new List<InkWord> { Word("hello") }), new TextLine(scribbles) }));
            // More than three words is writing, as for a node list.
            var longScribble = new List<InkWord> { Word("xq", 0, 0.2, 0.1), Word("zk", 60, 0.2, 0.1), Word("qj", 120, 0.2, 0.1), Word("vx", 180, 0.2, 0.1) };
            Assert.False(PILUtil.IsDrawing(new List<TextLine> { new TextLine(longScribble) }));
        }

        [Fact]
        public void Layout_LinesReadLeftToRightAndParagraphsLineByLine()
        {
            // The words are given out of order. Sort places hello (left 0) before world (left 60),
            // which the text assertion below checks.
            var first = new TextLine(new List<InkWord> { Word("world", 60), Word("hello", 0) });
            first.Sort();
            var paragraph = new Paragraph();
            paragraph.AddChild(first);
            paragraph.AddChild(new TextLine(Words("second", "line")));

            Assert.Equal("hello world ", first.GetText());
            Assert.Equal(2, paragraph.GetLines().Count);
            // Lines are joined with a newline. Only the start is pinned, so whatever the paragraph
            // adds after its lines is left open.
            Assert.StartsWith("hello world \nsecond line ", paragraph.GetText());
        }

        [Fact]
        public void RectF_InsetMovesEachSideByTheAmount()
        {
            var r = new RectF(0, 0, 100, 40);
            // Negative amounts grow the rectangle on every side. The width goes 100 + 2 * 40 =
            // 180, the height 40 + 2 * 80 = 200, and the corner moves to (-40, -80).
            r.inset(-40, -80);
            Assert.Equal(new[] { 180.0, 200.0 }, r.getDimensions());
            Assert.Equal(-40, r.getLeft());
            Assert.Equal(-80, r.getTop());
            r.inset(10, 20);
            // Positive amounts shrink it: 180 - 2 * 10 = 160 and 200 - 2 * 20 = 160.
            Assert.Equal(new[] { 160.0, 160.0 }, r.getDimensions());
        }

        [Fact]
        public void DeletingWords_TakesThemOutOfTheirLines()
        {
            var hello = Word("hello");
            var world = Word("world", 60);
            var paragraph = new Paragraph();
            paragraph.AddChild(new TextLine(new List<InkWord> { hello, world }));

            // removeWords takes the word out of the line it sits in, leaving the line with only
            // world.
            paragraph.removeWords(new List<InkWord> { hello });
            Assert.Equal(new List<InkWord> { world }, paragraph.GetLines()[0].getWords());

            var line = paragraph.GetLines()[0];
            // OnDelete detaches the word from its parent line, so that line is left with no
            // children.
            world.OnDelete();
            Assert.Null(world.GetParent());
            Assert.Empty(line.GetChildren());
        }

        [Fact]
        public void Stroke_MarkedSmoothIsNotFilteredAgain()
        {
            // The x values alternate between 0 and 10, so a Gaussian pass would pull point 1 off
            // 10. Because the stroke is marked as already smoothed, its points stay as they are.
            var stroke = StrokeOf(0, 0, 1, 1, 10, 0, 1, 2, 0, 0, 1, 3, 10, 0, 1, 4, 0, 0, 1, 5, 10, 0, 1, 6);
            stroke.setSmoothApplied(true);
            stroke.applyFilter(Filter.GAUSSIAN_5);
            Assert.Equal(10, stroke.getX(1));
            Assert.Equal(2, stroke.getPointEventTime(1));
        }

        [Fact]
        public void CopiedWordsAndParagraphsHaveTheirOwnStrokes()
        {
            var layout = new BaseLayout();
            var word = Word("hello");
            var paragraph = new Paragraph();
            paragraph.AddChild(new TextLine(new List<InkWord> { Word("world", 100) }));
            // The copies are moved by 500 each, while the originals' first points must stay at 0
            // and 100. This passes only if the copies hold their own strokes rather than sharing
            // them.
            layout.CopyNode(word);
            layout.CopyNode(paragraph);
            foreach (Node copy in layout.GetCopiedNodes()) copy.Offset(500, 500);
            Assert.Equal(0, word.GetStrokes()[0].getX(0));
            Assert.Equal(100, paragraph.GetWords()[0].GetStrokes()[0].getX(0));
        }

        [Fact]
        public void StrokeBuilder_ModeSetBeforeTheFirstStroke()
        {
            var builder = new StrokeBuilder();
            // The mode is set on a new builder that has no strokes yet.
            builder.InputMode = InputMode.Command;
            Assert.Equal(InputMode.Command, builder.InputMode);
        }

        [Fact]
        public void Stroke_AgeCountsFromItsFirstPoint()
        {
            Assert.InRange(StrokeOf(0, 0, 1, 1, 10, 0, 1, 2).getAge(), 0, 60000);
        }

        [Fact]
        public void InkmlLoad_RepeatedAnnotationTypeKeepsTheLastValue()
        {
            // Two annotations of the same type on one group; the loader keeps the one read last.
            var ink = InkInk.LoadFromXMLDocument(XDocument.Parse(
                "<ink xmlns='http://www.w3.org/2003/InkML'><traceGroup>" +
                "<annotation type='recognized'>a</annotation><annotation type='recognized'>b</annotation>" +
                "</traceGroup></ink>"));
            Assert.Equal("b", ink.GetTraces()[0].GetAnnotation("recognized"));
        }

        [Fact]
        public void InkmlLoad_LoadedFileExportsAgain()
        {
            var ink = SaveAndLoad(StrokeOf(10, 20, 0.5, 100, 12, 23, 0.75, 116));
            var document = new XDocument();
            ink.ExportToInkML(document);
            // A loaded document keeps its trace format, so exporting it again writes the format
            // out.
            Assert.Contains("traceFormat", document.ToString());
        }

        [Fact]
        public void GetText_AddressBeforeAFinalDottedWordIsStillGrouped()
        {
            // Grouping the address still works when an earlier dotted word and a final dotted word
            // surround it.
            Assert.Contains("bob@example.com", PILUtil.GetText(Words("see", "www.example.com", "and", "bob@", "example.com", "now."), false, null));
        }

        [Fact]
        public void Paragraph_RewrapPastAnObstacleEnds()
        {
            var paragraph = new Paragraph();
            // Same baselines, so the line spacing is 0 and every retried line meets the obstacle.
            paragraph.AddChild(new TextLine(new List<InkWord> { Word("hello") }));
            paragraph.AddChild(new TextLine(new List<InkWord> { Word("world") }));
            // The obstacle reaches far past both words, which lie within x 0 to 40 and y 0 to 30,
            // so no retried position gets clear of it.
            paragraph.addWrapRect(new RectF(-1000, -1000, 1000, 1000));
            // Run on its own task with a 10-second wait. If the rewrap loop never ends, the test
            // fails instead of hanging the run.
            var wrap = System.Threading.Tasks.Task.Run(() => paragraph.updateWrap());
            Assert.True(wrap.Wait(10000), "updateWrap did not return");
            // The rewrap keeps both words on the page.
            Assert.Equal(2, paragraph.GetWords().Count);
        }
    }
}
