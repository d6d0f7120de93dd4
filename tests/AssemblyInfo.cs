using Xunit;

// The controls share one message loop, so GUI tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
