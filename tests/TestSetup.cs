using Xunit;

// The engine stand-in is static: every test runs in one collection, one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
