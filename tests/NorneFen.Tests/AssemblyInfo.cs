// The engine keeps static state (settings, token) and the database path comes from the environment.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
