/*
 * Wraps three kinds of native engine objects (a collector, a profile and a trainer) as managed
 * classes. Each class's Create asks the native library to make an object of its type code and
 * wraps the returned pointer. Instance calls go through invoker objects, which fetch a native
 * function by interface id and function index and call it with the engine and object pointers.
 * Before any class is used, its static constructor runs ServiceInitializer, which registers the
 * three type codes with EngineObjectFactory.
 */
using System;
using System.Runtime.InteropServices;
using com.gardetix.engine;
using com.gardetix.impl.engine;

namespace com.gardetix.impl.writeradaptation {
  /// <summary>
  /// Interface id that IWriterAdaptationCollectorInvoker passes when looking up native functions.
  /// </summary>
  public enum VO_WRITERADAPTATION_I {
    VO_IWriterAdaptationCollector = 7005
  };
  /// <summary>
  /// Type codes passed to Library.CreateObject; ServiceInitializer repeats 7000–7002 as literals,
  /// so a change here must be made there too.
  /// </summary>
  public enum VO_WRITERADAPTATION_T {
    VO_WriterAdaptationCollector = 7000,
    VO_WriterAdaptationProfile = 7001,
    VO_WriterAdaptationTrainer = 7002
  };







  public sealed class IWriterAdaptationCollectorInvoker {
    private const int IFACE = (int)VO_WRITERADAPTATION_I.VO_IWriterAdaptationCollector;

    /// <summary>
    /// The native function returns a one-byte boolean; without U1 the marshaller would read a
    /// four-byte BOOL.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private unsafe delegate bool CommitD(void *engine, void *target);
    /// <summary>
    /// Index of Commit within interface 7005, used with IFACE to locate the native function.
    /// </summary>
    private const int COMMIT = 0;
    public IWriterAdaptationCollectorInvoker() {
    }

    /// <summary>
    /// Rejects null before reading any pointer, then resolves the delegate on every call from the
    /// target's engine and native reference. A false native result is passed to Library.GetError
    /// with the engine pointer.
    /// </summary>
    public unsafe void Commit(EngineObject target) { if (target == null) { throw new NullReferenceException("invalid target: null is not allowed"); } void* engine = target.Engine.NativeReference; void* me = target.NativeReference; CommitD invoke = com.gardetix.impl.engine.Library.GetDelegateForInterfaceFunction<CommitD>(engine, me, (int)IFACE, (int)COMMIT); bool result = invoke(engine, me); if (!result) { com.gardetix.impl.engine.Library.GetError(engine); } }
  }

}

namespace com.gardetix.impl.writeradaptation { 
  public sealed class ServiceInitializer {
    /// <summary>
    /// Has no body; calling it makes the runtime run the static constructor, once only, before this
    /// first access.
    /// </summary>
    public static void Initialize() {
    }

    static ServiceInitializer() {
      // Ties each native type code to its managed class; the codes match VO_WRITERADAPTATION_T.
      com.gardetix.impl.engine.EngineObjectFactory.Register(7000, typeof(com.gardetix.writeradaptation.WriterAdaptationCollector));
      com.gardetix.impl.engine.EngineObjectFactory.Register(7001, typeof(com.gardetix.writeradaptation.WriterAdaptationProfile));
      com.gardetix.impl.engine.EngineObjectFactory.Register(7002, typeof(com.gardetix.writeradaptation.WriterAdaptationTrainer));
    }
    /// <summary>
    /// Private, so the class is only used through its static members.
    /// </summary>
    private ServiceInitializer() {
    }
  }

}

namespace com.gardetix.writeradaptation {
  using com.gardetix.impl.writeradaptation;

  public class WriterAdaptationCollector : EngineObject, IAttachTarget {

    /// <summary>
    /// A null engine throws before any native call. The new object is created under the engine's
    /// native reference with the collector type code.
    /// </summary>
    public static unsafe WriterAdaptationCollector Create(com.gardetix.engine.Engine engine) {
      if (engine == null) {
        throw new NullReferenceException("invalid parent engine: null is not allowed");
      }
      return new WriterAdaptationCollector(engine, com.gardetix.impl.engine.Library.CreateObject(engine.NativeReference, (int) VO_WRITERADAPTATION_T.VO_WriterAdaptationCollector));
    }

    /// <summary>
    /// The cast holds because base.Acquire is called on this same instance, whose runtime type is
    /// this class.
    /// </summary>
    public new WriterAdaptationCollector Acquire() {
      return (WriterAdaptationCollector) base.Acquire();
    }

    /// <summary>
    /// Each instance holds its own invokers, and each call passes the instance in as the target.
    /// </summary>
    readonly IAttachTargetInvoker iAttachTargetInvoker = new IAttachTargetInvoker();
    readonly IWriterAdaptationCollectorInvoker iWriterAdaptationCollectorInvoker = new IWriterAdaptationCollectorInvoker();

    public uint AttachedCount { get { return iAttachTargetInvoker.GetAttachedCount(this); } }

    public void Attach(EngineObject obj) {
      iAttachTargetInvoker.Attach(this, obj);
    }

    public void Detach(EngineObject obj) {
      iAttachTargetInvoker.Detach(this, obj);
    }

    public EngineObject GetAttachedAt(uint index) {
      return iAttachTargetInvoker.GetAttachedAt(this, index);
    }

    public void Commit() {
      iWriterAdaptationCollectorInvoker.Commit(this);
    }


    /// <summary>
    /// Internal, so callers outside the assembly create instances through Create.
    /// </summary>
    internal unsafe WriterAdaptationCollector(com.gardetix.engine.Engine engine, void *reference) : base(engine, reference) {
    }
    /// <summary>
    /// Makes sure the factory registrations exist before the first instance is made or any static
    /// member is used.
    /// </summary>
    static WriterAdaptationCollector() {
      com.gardetix.impl.writeradaptation.ServiceInitializer.Initialize();
    }
  }

}

namespace com.gardetix.writeradaptation {
  using com.gardetix.impl.writeradaptation;

  public class WriterAdaptationProfile : EngineObject {

    public static unsafe WriterAdaptationProfile Create(com.gardetix.engine.Engine engine) {
      if (engine == null) {
        throw new NullReferenceException("invalid parent engine: null is not allowed");
      }
      return new WriterAdaptationProfile(engine, com.gardetix.impl.engine.Library.CreateObject(engine.NativeReference, (int) VO_WRITERADAPTATION_T.VO_WriterAdaptationProfile));
    }

    public new WriterAdaptationProfile Acquire() {
      return (WriterAdaptationProfile) base.Acquire();
    }


    internal unsafe WriterAdaptationProfile(com.gardetix.engine.Engine engine, void *reference) : base(engine, reference) {
    }
    static WriterAdaptationProfile() {
      com.gardetix.impl.writeradaptation.ServiceInitializer.Initialize();
    }
  }

}

namespace com.gardetix.writeradaptation {
  using com.gardetix.impl.writeradaptation;

  public class WriterAdaptationTrainer : EngineObject, IAttachTarget, IRunnable {

    public static unsafe WriterAdaptationTrainer Create(com.gardetix.engine.Engine engine) {
      if (engine == null) {
        throw new NullReferenceException("invalid parent engine: null is not allowed");
      }
      return new WriterAdaptationTrainer(engine, com.gardetix.impl.engine.Library.CreateObject(engine.NativeReference, (int) VO_WRITERADAPTATION_T.VO_WriterAdaptationTrainer));
    }

    public new WriterAdaptationTrainer Acquire() {
      return (WriterAdaptationTrainer) base.Acquire();
    }

    readonly IAttachTargetInvoker iAttachTargetInvoker = new IAttachTargetInvoker();
    readonly IRunnableInvoker iRunnableInvoker = new IRunnableInvoker();

    /// <summary>
    /// Read from the native object on each access; nothing is cached.
    /// </summary>
    public uint AttachedCount { get { return iAttachTargetInvoker.GetAttachedCount(this); } }

    public void Attach(EngineObject obj) {
      iAttachTargetInvoker.Attach(this, obj);
    }

    public void Detach(EngineObject obj) {
      iAttachTargetInvoker.Detach(this, obj);
    }

    public EngineObject GetAttachedAt(uint index) {
      return iAttachTargetInvoker.GetAttachedAt(this, index);
    }

    /// <summary>
    /// Same as Run with a null progress.
    /// </summary>
    public void Run() {
      Run(null);
    }

    public void Run(Progress progress) {
      iRunnableInvoker.Run(this, progress);
    }


    internal unsafe WriterAdaptationTrainer(com.gardetix.engine.Engine engine, void *reference) : base(engine, reference) {
    }
    static WriterAdaptationTrainer() {
      com.gardetix.impl.writeradaptation.ServiceInitializer.Initialize();
    }
  }

}
