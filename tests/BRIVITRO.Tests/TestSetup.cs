using Xunit;

// The program's singletons and its UI thread are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
