// Stand-in for the SEF API and the Edoks server: dotnet run --project stubs/Servers -- --urls http://127.0.0.1:5080 [--outbox DIR]
var outbox = args.SkipWhile(a => a != "--outbox").Skip(1).FirstOrDefault()
    ?? Path.Combine(Path.GetTempPath(), "stand-in-outbox");
Stubs.StandIn.Build(args, outbox).Run();
