using Xunit;

// Windows Forms under Mono runs one form loop at a time: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
