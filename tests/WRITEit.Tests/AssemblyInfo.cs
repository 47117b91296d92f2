using Xunit;

// The parts keep process-wide state (the settings store's singletons and its user folder, the
// statistics manager), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
