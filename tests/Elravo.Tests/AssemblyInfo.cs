using Xunit;

// The switches, the manifest, the manager registry and the type registry are process-wide, as in
// the program: the tests run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
