using Xunit;

// The runs share the machine's registry (HpToolsSize): one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]
