// STAND-IN for the GardeTix recognition engine (com.gardetix.*), which cannot be had here.
// It is a plain stand-in that lets the project's code run, not a recogniser: the engine's native
// library is not part of it, and Engine.Create refuses every certificate, because this stand-in
// holds nothing to verify one with. Every caller therefore takes the path its code has for an
// engine that failed to start. Only the members the repository calls are here.
using System;

namespace com.gardetix.engine
{
    /// <summary>The engine's licence certificate. No key is made: the product ships none here.</summary>
    public static class VOCertificate
    {
        public static readonly byte[] Bytes = new byte[0];
    }

    /// <summary>Progress callback of a run; returning false stops the run.</summary>
    public delegate bool Progress(uint amountDone, uint amountToDo);

    public unsafe sealed class Engine : IDisposable
    {
        private Engine() { }

        public void* NativeReference { get { return null; } }

        /// <summary>
        /// Starts an engine licensed by the given certificate. The certificate must be verified
        /// against the vendor's key, which this stand-in does not hold, so it is always refused.
        /// </summary>
        public static Engine Create(byte[] certificate)
        {
            if (certificate == null || certificate.Length == 0)
                throw new InvalidOperationException("engine refused: no certificate");
            throw new InvalidOperationException("engine refused: the certificate cannot be verified");
        }

        public void Dispose() { }
    }

    public unsafe class EngineObject : IDisposable
    {
        private Engine engine;
        private void* reference;

        protected EngineObject(Engine engine, void* reference)
        {
            this.engine = engine;
            this.reference = reference;
        }

        public Engine Engine { get { return engine; } }

        public void* NativeReference { get { return reference; } }

        public EngineObject Acquire()
        {
            return this;
        }

        /// <summary>Loads an engine object (resource, profile) that was stored to a file.</summary>
        public static EngineObject Load(Engine engine, string fileName)
        {
            if (engine == null)
                throw new NullReferenceException("invalid engine: null is not allowed");
            return impl.engine.Library.Load(engine.NativeReference, fileName);
        }

        /// <summary>Stores this object to a file.</summary>
        public void Store(string fileName)
        {
            impl.engine.Library.Store(engine.NativeReference, reference, fileName);
        }

        public void Dispose()
        {
            reference = null;
        }
    }

    /// <summary>A recognition resource (alphabet or linguistic knowledge) loaded from a file.</summary>
    public unsafe class Resource : EngineObject
    {
        internal Resource(Engine engine, void* reference) : base(engine, reference) { }
    }

    /// <summary>An object other engine objects can be attached to (nothing calls it through the interface).</summary>
    public interface IAttachTarget
    {
    }

    /// <summary>An object that can be run (nothing calls it through the interface).</summary>
    public interface IRunnable
    {
    }
}

namespace com.gardetix.impl.engine
{
    using System.Collections.Generic;
    using com.gardetix.engine;

    /// <summary>The native entry points. The native library is not part of the stand-in.</summary>
    public static unsafe class Library
    {
        private static Exception NoEngine()
        {
            return new InvalidOperationException("the recognition engine's native library is not available");
        }

        public static void* CreateObject(void* engine, int type) { throw NoEngine(); }

        public static T GetDelegateForInterfaceFunction<T>(void* engine, void* target, int iface, int slot) { throw NoEngine(); }

        public static void GetError(void* engine) { throw NoEngine(); }

        internal static EngineObject Load(void* engine, string fileName) { throw NoEngine(); }

        internal static void Store(void* engine, void* target, string fileName) { throw NoEngine(); }
    }

    /// <summary>Maps native type ids to the managed classes that wrap them.</summary>
    public static class EngineObjectFactory
    {
        private static readonly Dictionary<int, Type> types = new Dictionary<int, Type>();

        public static void Register(int type, Type wrapper)
        {
            lock (types) types[type] = wrapper;
        }
    }

    public sealed class IAttachTargetInvoker
    {
        public uint GetAttachedCount(EngineObject target) { throw NoEngine(target); }
        public void Attach(EngineObject target, EngineObject obj) { throw NoEngine(target); }
        public void Detach(EngineObject target, EngineObject obj) { throw NoEngine(target); }
        public EngineObject GetAttachedAt(EngineObject target, uint index) { throw NoEngine(target); }

        internal static Exception NoEngine(EngineObject target)
        {
            if (target == null) return new NullReferenceException("invalid target: null is not allowed");
            return new InvalidOperationException("the recognition engine's native library is not available");
        }
    }

    public sealed class IRunnableInvoker
    {
        public void Run(EngineObject target, Progress progress) { throw IAttachTargetInvoker.NoEngine(target); }
    }
}
