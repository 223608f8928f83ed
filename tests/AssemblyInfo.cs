using Xunit;

// The engine stand-in keeps one world of objects per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
