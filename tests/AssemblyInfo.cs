using Xunit;

// The GUI tests share one message loop: no two may run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
