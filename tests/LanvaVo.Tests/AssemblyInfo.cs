// The program's services are reached through the global ServiceLocator and static state, so test classes run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
