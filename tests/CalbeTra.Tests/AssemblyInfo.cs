// The program keeps one static DataManager and the engine static settings; the database path comes from the environment.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
