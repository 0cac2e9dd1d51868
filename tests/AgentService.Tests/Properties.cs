// The tests run platforms whose agents run on threads of their own: one test at a time
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
