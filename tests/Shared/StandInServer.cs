using Stubs;

/// <summary>Starts the stand-in once on a free loopback port and points the server settings at it.</summary>
public static class StandInServer
{
    public static readonly string Outbox = Path.Combine(Path.GetTempPath(), "seftest-outbox-" + Guid.NewGuid().ToString("N"));
    public static readonly string Url = Start();

    public static Company Prva => StandIn.Companies[0];
    public static Company Druga => StandIn.Companies[1];

    private static string Start()
    {
        var url = StandIn.Start(Outbox).Url;
        Environment.SetEnvironmentVariable("SEF_BASE_URL", url);
        Environment.SetEnvironmentVariable("EDOKS_SERVER", url + "api/");
        Environment.SetEnvironmentVariable("COMPANY_INFO_URL", url + "api/nbs/companyInfo/");
        return url;
    }
}
