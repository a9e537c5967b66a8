using Xunit;

// Some tests change Environment.CurrentDirectory (the libraries use relative "G:/..." paths),
// so test classes must not run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
