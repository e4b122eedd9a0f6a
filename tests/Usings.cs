global using Xunit;

// Supply.CumulativeScore is static: games that win or start from it must not run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
