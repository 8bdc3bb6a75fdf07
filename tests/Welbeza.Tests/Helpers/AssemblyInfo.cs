using Xunit;

// The parts share one tenant (install/DemoTenant): its in-memory store, its files and the registry. Tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
