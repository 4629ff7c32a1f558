using Xunit;

// The program keeps statics (singletons, the engine stand-in), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
