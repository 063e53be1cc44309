// Stand-in for the SEF e-invoicing API and the Edoks document server (see SefApi.cs, EdoksApi.cs):
// one ASP.NET Core minimal-API program on a loopback address, with the companies of companies.json.
using System.Text.Json;
using System.Xml.Linq;

namespace Stubs
{
    public record Company(string Pib, string Name, string SefKey, string User, string Password);

    public static class StandIn
    {
        public static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        public static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        public static readonly XNamespace Env = "urn:eFaktura:MinFinrs:envelop:schema";

        public static List<Company> Companies { get; } = JsonSerializer.Deserialize<List<Company>>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "companies.json")),
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

        public static WebApplication Build(string[] args, string outbox)
        {
            var builder = WebApplication.CreateBuilder(args);
            // Names are written as the code spells them: SalesInvoiceId for SEF, token for Edoks.
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();
            SefApi.Map(app, new SefApi());
            EdoksApi.Map(app, new EdoksApi(outbox));
            return app;
        }

        /// <summary>Starts the stand-in on a free loopback port; answers it and its base address.</summary>
        public static (WebApplication App, string Url) Start(string outbox)
        {
            var app = Build(new[] { "--urls", "http://127.0.0.1:0" }, outbox);
            app.StartAsync().Wait();
            return (app, app.Urls.First().TrimEnd('/') + "/");
        }

        /// <summary>The invoice of a bare or enveloped UBL document, or null.</summary>
        public static XElement ReadInvoice(string xml)
        {
            try
            {
                var root = XDocument.Parse(xml).Root;
                var body = root.Element(Env + "DocumentBody");
                var invoice = body != null ? body.Elements().FirstOrDefault() : root;
                return invoice?.Name.LocalName == "Invoice" ? invoice : null;
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }

        public static string Party(XElement invoice, string party, string field) => field == "EndpointID"
            ? invoice.Element(Cac + party)?.Element(Cac + "Party")?.Element(Cbc + "EndpointID")?.Value
            : invoice.Element(Cac + party)?.Element(Cac + "Party")?.Element(Cac + "PartyName")?.Element(Cbc + "Name")?.Value;
    }
}
