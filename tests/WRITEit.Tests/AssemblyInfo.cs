using Xunit;

// The parts keep process-wide state (the settings store's singletons and its user folder, the
// statistics manager), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WRITEit.Tests
{
    /// <summary>
    /// WinRT's module object takes a COM apartment count in its constructor and gives it back in
    /// its finalizer. Off Windows the constructor fails, and the finalizer of each failed instance
    /// then throws on the finalizer thread, which ends the test host at a random point. The module
    /// is set once to an instance that is never finalized, so a WinRT activation still fails where
    /// the code asks for it, as on a system without the class.
    /// </summary>
    internal static class WinRtModuleOffWindows
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Set()
        {
            System.Type module = typeof(WinRT.IObjectReference).Assembly.GetType("WinRT.WinRTModule");
            object instance = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(module);
            System.GC.SuppressFinalize(instance);
            module.GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, instance);
        }
    }
}
