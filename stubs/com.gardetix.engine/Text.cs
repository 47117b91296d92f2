// STAND-IN for the GardeTix recognition engine's text recognizer (com.gardetix.text); see
// Engine.cs. Objects are made only from an Engine, which the stand-in never starts.
using System;
using com.gardetix.engine;
using com.gardetix.impl.engine;

namespace com.gardetix.text
{
    /// <summary>A stroke handed to the engine as float coordinates (nothing here reads it).</summary>
    public interface IFloatStroke
    {
    }

    public unsafe class FloatStructuredInput : EngineObject
    {
        private FloatStructuredInput(Engine engine, void* reference) : base(engine, reference) { }

        public static FloatStructuredInput Create(Engine engine)
        {
            if (engine == null) throw new NullReferenceException("invalid parent engine: null is not allowed");
            return new FloatStructuredInput(engine, Library.CreateObject(engine.NativeReference, 0));
        }

        public void AddStroke(IFloatStroke stroke) { throw IAttachTargetInvoker.NoEngine(this); }
    }

    public unsafe class StructuredInputRecognizer : EngineObject, IAttachTarget, IRunnable
    {
        private readonly IAttachTargetInvoker attach = new IAttachTargetInvoker();
        private readonly IRunnableInvoker runnable = new IRunnableInvoker();

        private StructuredInputRecognizer(Engine engine, void* reference) : base(engine, reference) { }

        public static StructuredInputRecognizer Create(Engine engine)
        {
            if (engine == null) throw new NullReferenceException("invalid parent engine: null is not allowed");
            return new StructuredInputRecognizer(engine, Library.CreateObject(engine.NativeReference, 0));
        }

        public uint WordCandidateListSize { get; set; }

        public FloatStructuredInput Source { get; set; }

        public void Attach(EngineObject obj) { attach.Attach(this, obj); }

        public void Run() { Run(null); }
        public void Run(Progress progress) { runnable.Run(this, progress); }

        public RecognitionResult GetResult() { throw IAttachTargetInvoker.NoEngine(this); }
    }

    public unsafe class RecognitionResult : EngineObject
    {
        private RecognitionResult(Engine engine, void* reference) : base(engine, reference) { }

        public CandidateIterator Candidates { get { throw IAttachTargetInvoker.NoEngine(this); } }
    }

    public abstract class CandidateIterator : IDisposable
    {
        public abstract bool AtEnd { get; }
        public abstract void Next();
        public abstract string GetLabel();
        public abstract float ResemblanceScore { get; }
        public abstract float NormalizedRecognitionScore { get; }
        public abstract string SourceLinguisticKnowledgeName { get; }
        public abstract SegmentIterator Segments { get; }
        public abstract void Dispose();
    }

    public abstract class SegmentIterator : IDisposable
    {
        public abstract bool AtEnd { get; }
        public abstract void Next();
        public abstract CandidateIterator Candidates { get; }
        public abstract int SelectedCandidateIndex { get; }
        public abstract InputRange InputRange { get; }
        public abstract void Dispose();
    }

    /// <summary>The strokes a segment covers, as ranges of input items.</summary>
    public sealed class InputRange
    {
        private InputRange() { }
        public InputRangeElement[] Elements { get; private set; }
        public int Count { get { return Elements.Length; } }
    }

    public sealed class InputRangeElement
    {
        private InputRangeElement() { }
        public InputItemLocator First { get; private set; }
        public InputItemLocator Last { get; private set; }
    }

    public sealed class InputItemLocator
    {
        private InputItemLocator() { }
        public int ComponentIndex { get; private set; }
    }
}
