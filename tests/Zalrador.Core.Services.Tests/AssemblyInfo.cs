using Xunit;

// The services share one SQLite database and static caches: the test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
