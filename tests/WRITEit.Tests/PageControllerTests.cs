using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using com.evritra.rallazo.pil.command_controller;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.recognition_controller;
using com.evritra.rallazo.pil.results;
using Xunit;

namespace WRITEit.Tests
{
    /// <summary>
    /// The page controller side of com.evritra.rallazo.pil: undo/redo, the eraser, strike-through, lasso and rectangle
    /// hit tests, the gesture rules of the detector and the recognizers' language queries. The
    /// page controller itself, the commands that change the page, the recognition controllers'
    /// instances and the ink-analysis controller use Settings or WPF ink and cannot run here.
    /// </summary>
    public class PageControllerTests
    {
        static Stroke StrokeOf(params double[] xy)
        {
            var stroke = new Stroke();
            for (int i = 0; i < xy.Length; i += 2)
                stroke.AddStrokePoint(new StrokePoint(xy[i], xy[i + 1]));
            return stroke;
        }

        /// <summary>A straight stroke of n + 1 evenly spaced points.</summary>
        static Stroke Line(double x0, double y0, double x1, double y1, int n = 20)
        {
            var xy = new List<double>();
            for (int i = 0; i <= n; i++)
            {
                xy.Add(x0 + (x1 - x0) * i / n);
                xy.Add(y0 + (y1 - y0) * i / n);
            }
            return StrokeOf(xy.ToArray());
        }

        /// <summary>Records the calls CommandInvoker makes on an undoable command.</summary>
        class RecordingCommand : IUndoableCommand
        {
            public readonly List<string> Log;
            readonly string m_name;
            public RecordingCommand(string name, List<string> log) { m_name = name; Log = log; }
            public override Task Execute(PageAccess p) { Log.Add("do " + m_name); return Task.CompletedTask; }
            public override Task Undo(PageAccess p) { Log.Add("undo " + m_name); return Task.CompletedTask; }
        }

        [Fact]
        public async Task UndoRedo_UndoesTheLastCommandAndRedoesItAgain()
        {
            var log = new List<string>();
            var invoker = new CommandInvoker(null);
            await invoker.Invoke(new RecordingCommand("a", log));
            await invoker.Invoke(new RecordingCommand("b", log));

            await invoker.Undo();
            await invoker.Undo();
            await invoker.Redo();
            await invoker.Undo();
            await invoker.Undo();   // nothing left to undo

            Assert.Equal(new[] { "do a", "do b", "undo b", "undo a", "do a", "undo a" }, log);
        }

        [Fact]
        public async Task UndoRedo_NewCommandOrClearEndsTheHistory_AndAnEmptyEraseIsNoUndoStep()
        {
            var log = new List<string>();
            var invoker = new CommandInvoker(null);
            await invoker.Invoke(new RecordingCommand("a", log));
            await invoker.Undo();
            await invoker.Invoke(new RecordingCommand("b", log));
            await invoker.Redo();   // "a" can no longer be redone

            // An eraser drag that erased nothing runs but is left off the undo stack.
            var noErase = new List<object> { InputMode.StrokeEraser, new List<Node>(), true };
            await invoker.Invoke(new EraserStrokesCommand(noErase, null));
            await invoker.Undo();   // undoes "b", not the empty erase
            Assert.Equal(new[] { "do a", "undo a", "do b", "undo b" }, log);

            await invoker.Redo();
            invoker.Clear();        // set page / clear page: neither undo nor redo is left
            await invoker.Undo();
            await invoker.Redo();
            Assert.Equal(new[] { "do a", "undo a", "do b", "undo b", "do b" }, log);
        }

        [Fact]
        public void EraserAndStrikethrough_HitStrokesTheyCrossOrTouch()
        {
            Stroke ink = Line(0, 50, 100, 50);
            Assert.True(CommandHelper.IsStrokeIntersect(Line(50, 0, 50, 100), ink));      // crosses
            Assert.True(CommandHelper.IsStrokeIntersect(Line(100, 50, 150, 80), ink));    // touches its end
            Assert.False(CommandHelper.IsStrokeIntersect(Line(0, 60, 100, 60), ink));     // parallel
            Assert.False(CommandHelper.IsStrokeIntersect(Line(120, 0, 120, 100), ink));   // beside it

            // A small ink stroke (a dot, a comma) is hit when it lies within 10 of the eraser's tip.
            Stroke dot = StrokeOf(200, 200, 202, 201);
            Assert.True(CommandHelper.IsStrokeIntersect(Line(150, 150, 195, 195), dot));
            Assert.False(CommandHelper.IsStrokeIntersect(Line(150, 150, 185, 185), dot));
        }

        [Fact]
        public void Lasso_SelectsTheStrokesMostlyInsideIt()
        {
            // A closed loop of radius 100 around (200, 200), as the lasso stroke.
            var loop = new List<double>();
            for (int i = 0; i <= 72; i++)
            {
                loop.Add(200 + 100 * Math.Cos(i * Math.PI / 36));
                loop.Add(200 + 100 * Math.Sin(i * Math.PI / 36));
            }
            ArtificialPolygon lasso = ArtificialPolygon.buildPolygon(new List<Stroke> { StrokeOf(loop.ToArray()) });

            Assert.True(GestureHelper.IsNodeIncluded(lasso, new StrokeNode(Line(170, 200, 230, 200))));
            Assert.False(GestureHelper.IsNodeIncluded(lasso, new StrokeNode(Line(400, 200, 460, 200))));
            // Two thirds of the points inside.
            Assert.True(GestureHelper.IsNodeIncluded(lasso, new StrokeNode(Line(200, 200, 350, 200, 30))));
            // A short tail reaching in.
            Assert.False(GestureHelper.IsNodeIncluded(lasso, new StrokeNode(Line(290, 200, 450, 200, 30))));
        }

        [Fact]
        public void RectSelectAndDelete_TakeStrokesWhosePartInsideOutweighsTheRest()
        {
            var rect = new RectF(0, 0, 100, 100);
            Assert.True(GestureHelper.IsNodeIncluded(rect, new StrokeNode(Line(10, 50, 90, 50))));
            Assert.False(GestureHelper.IsNodeIncluded(rect, new StrokeNode(Line(110, 50, 190, 50))));

            // Half the points inside is not more than half: the part inside (its start) is then
            // weighed against the rest by box area and length.
            Assert.True(GestureHelper.IsNodeIncluded(rect, new StrokeNode(StrokeOf(10, 10, 90, 90, 101, 90, 102, 90))));
            Assert.False(GestureHelper.IsNodeIncluded(rect, new StrokeNode(StrokeOf(98, 50, 99, 50, 150, 10, 200, 90))));

            // A word node counts over all its strokes' points.
            var word = new InkWord(new RWord(new List<string> { "it" }, new List<StrokeNode>
            {
                new StrokeNode(Line(10, 10, 10, 90)),
                new StrokeNode(Line(150, 10, 150, 90, 5)),
            }, RecoLanguage.en_US, 0.9, 0.9));
            Assert.True(GestureHelper.IsNodeIncluded(rect, word));
        }

        static bool Rule(string name, params object[] args)
        {
            MethodInfo m = typeof(DesktopInkGestureDetector).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
            return (bool)m.Invoke(new DesktopInkGestureDetector(null), args);
        }

        static List<StrokeNode> Nodes(params Stroke[] strokes)
        {
            return strokes.Select(s => new StrokeNode(s)).ToList();
        }

        [Fact]
        public void GestureRules_LinesDirectionsAndTheBigX()
        {
            Assert.True(Rule("isLine", Nodes(Line(0, 0, 100, 10))));
            Assert.False(Rule("isLine", Nodes(StrokeOf(0, 0, 100, 0, 100, 100, 0, 100, 0, 10))));   // a box
            Assert.False(Rule("isLine", Nodes(Line(0, 0, 100, 0), Line(0, 10, 100, 10))));           // two strokes

            Assert.True(Rule("isToLeft", new StrokeNode(Line(100, 0, 0, 0))));                      // strike-through to the left
            Assert.False(Rule("isToLeft", new StrokeNode(Line(0, 0, 100, 0))));

            // BigX: the previous stroke and the gesture, both straight and crossing (or read as "x").
            Assert.True(Rule("BigXClassifier", "", Nodes(Line(0, 0, 100, 100), Line(0, 100, 100, 0))));
            Assert.False(Rule("BigXClassifier", "", Nodes(Line(0, 0, 100, 100), Line(200, 100, 300, 0))));
            Assert.True(Rule("BigXClassifier", "x", Nodes(Line(0, 0, 100, 100), Line(200, 100, 300, 0))));
            Assert.False(Rule("BigXClassifier", "x", Nodes(Line(0, 0, 100, 100), StrokeOf(0, 100, 100, 0, 0, 0, 100, 100, 0, 100))));
        }

        [Fact]
        public void LanguageQueries_WinRtInkAbsent_DefaultEngineReportsEnglishAndNoInstalledLanguage()
        {
            // WinRT ink cannot be activated here, as on a system without handwriting recognition:
            // the default (Microsoft) engine's queries answer instead of failing to load.
            Assert.Equal(new[] { new CultureInfo("en-US") }, MSTextRecognitionController.GetSupportedLanguages());
            Assert.False(MSTextRecognitionController.iSupportedLanguage(RecoLanguage.en_US));
        }
    }
}
