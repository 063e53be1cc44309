// Stand-in for the Edoks document server: login with signed JWTs, app ids, the company registry,
// conversion between UBL and its own plain "Name;Value" form, and mail to the accountant written
// into an outbox folder.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.IdentityModel.Tokens;

namespace Stubs
{
    public class EdoksApi
    {
        /// <summary>The plain form's names, in the order that fromUbl writes them.</summary>
        private static readonly string[] Fields = { "ID", "IssueDate", "InvoiceTypeCode", "SellerPib", "SellerName", "BuyerPib", "BuyerName" };

        private readonly SymmetricSecurityKey key = new(RandomNumberGenerator.GetBytes(32));
        private readonly string outbox;

        public EdoksApi(string outbox)
        {
            this.outbox = outbox;
        }

        public static void Map(WebApplication app, EdoksApi edoks)
        {
            var api = app.MapGroup("/api");
            api.MapPost("/auth/login", async (HttpRequest req) =>
            {
                var login = await JsonSerializer.DeserializeAsync<JsonElement>(req.Body);
                var company = StandIn.Companies.FirstOrDefault(c =>
                    c.User == login.GetProperty("username").GetString() && c.Password == login.GetProperty("password").GetString());
                return company == null
                    ? Results.Problem("Wrong user name or password", statusCode: 500)
                    : Results.Json(new { token = edoks.Token(company) });
            });
            api.MapGet("/auth/appID", () => Guid.NewGuid().ToString());
            api.MapGet("/nbs/companyInfo/{pib}", (string pib) =>
                StandIn.Companies.FirstOrDefault(c => c.Pib == pib) is { } c
                    ? Results.Json(new { companyName = c.Name })
                    : Results.NotFound(new { message = "No company with that pib" }));
            api.MapPost("/files/convert/toUbl", (HttpRequest req) => edoks.WithFile(req, ToUbl));
            api.MapPost("/files/convert/fromUbl", (HttpRequest req, int format) => edoks.WithFile(req, FromUbl));
            api.MapPost("/accountants/sendEmail", (HttpRequest req) => edoks.WithFile(req, (text, form) =>
            {
                var folder = Path.Combine(edoks.outbox, DateTime.Now.ToString("yyyyMMdd-HHmmss-fffffff"));
                Directory.CreateDirectory(folder);
                var file = form.Files["file"];
                File.WriteAllText(Path.Combine(folder, "mail.txt"), string.Join("\n",
                    form.Where(f => f.Key != "file").Select(f => f.Key + ": " + f.Value)) + "\nattachment: " + file.FileName + "\n");
                File.WriteAllText(Path.Combine(folder, Path.GetFileName(file.FileName)), text);
                return Results.Ok();
            }));
        }

        private string Token(Company company) => new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
            claims: new[] { new Claim("pib", company.Pib), new Claim("email", company.User) },
            expires: DateTime.UtcNow.AddHours(1),
            signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256)));

        /// <summary>Checks the bearer token, then hands the uploaded file's text and the form on.</summary>
        private async Task<IResult> WithFile(HttpRequest req, Func<string, IFormCollection, IResult> answer)
        {
            try
            {
                new JwtSecurityTokenHandler().ValidateToken(req.Headers.Authorization.ToString().Replace("Bearer ", ""),
                    new TokenValidationParameters { IssuerSigningKey = key, ValidateIssuer = false, ValidateAudience = false }, out _);
            }
            catch (Exception)
            {
                return Results.Unauthorized();
            }
            var form = await req.ReadFormAsync();
            if (form.Files["file"] == null) return Results.BadRequest();
            using var reader = new StreamReader(form.Files["file"].OpenReadStream());
            return answer(await reader.ReadToEndAsync(), form);
        }

        private static IResult ToUbl(string text, IFormCollection form)
        {
            var values = text.Split('\n').Select(l => l.Trim().Split(';', 2)).Where(p => p.Length == 2)
                .GroupBy(p => p[0].Trim()).ToDictionary(g => g.Key, g => g.First()[1].Trim());
            if (!new[] { "ID", "IssueDate", "SellerPib", "BuyerPib" }.All(values.ContainsKey))
                return Results.BadRequest();
            XElement party(string role, string who) => new(StandIn.Cac + role, new XElement(StandIn.Cac + "Party",
                new XElement(StandIn.Cbc + "EndpointID", new XAttribute("schemeID", "9948"), values[who + "Pib"]),
                new XElement(StandIn.Cac + "PartyName", new XElement(StandIn.Cbc + "Name", values.GetValueOrDefault(who + "Name", "")))));
            XNamespace ubl = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
            var invoice = new XElement(ubl + "Invoice",
                new XAttribute(XNamespace.Xmlns + "cbc", StandIn.Cbc.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "cac", StandIn.Cac.NamespaceName),
                new XElement(StandIn.Cbc + "ID", values["ID"]),
                new XElement(StandIn.Cbc + "IssueDate", values["IssueDate"]),
                new XElement(StandIn.Cbc + "InvoiceTypeCode", values.GetValueOrDefault("InvoiceTypeCode", "380")),
                party("AccountingSupplierParty", "Seller"),
                party("AccountingCustomerParty", "Buyer"));
            return Results.Text(invoice.ToString(), "application/xml");
        }

        private static IResult FromUbl(string text, IFormCollection form)
        {
            var invoice = StandIn.ReadInvoice(text);
            if (invoice == null) return Results.BadRequest();
            string[] values =
            {
                invoice.Element(StandIn.Cbc + "ID")?.Value,
                invoice.Element(StandIn.Cbc + "IssueDate")?.Value,
                invoice.Element(StandIn.Cbc + "InvoiceTypeCode")?.Value,
                StandIn.Party(invoice, "AccountingSupplierParty", "EndpointID"),
                StandIn.Party(invoice, "AccountingSupplierParty", "Name"),
                StandIn.Party(invoice, "AccountingCustomerParty", "EndpointID"),
                StandIn.Party(invoice, "AccountingCustomerParty", "Name")
            };
            return Results.Text(string.Concat(Fields.Zip(values, (n, v) => n + ";" + v + "\n")), "text/plain");
        }
    }
}
