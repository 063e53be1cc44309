/*
 * Helpers shared by the test projects. Invoice builds a minimal UBL invoice that Envelope can
 * wrap. Token makes an unsigned JWT holding only a pib claim. NewHome gives each test an empty
 * home folder, and because it sets HOME and XDG_DATA_HOME, the database path changes with it.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

// Shared by the test projects: sample invoices, tokens and a private data folder for each test.
public static class TestData
{
    public const string Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
    public const string Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";

    /// <summary>
    /// issueDate defaults to today and typeCode to 380; the party names are "Seller " and "Buyer "
    /// followed by the PIB, which the tests assert.
    /// </summary>
    public static string Invoice(string id, string sellerPib, string buyerPib, string issueDate = null, string typeCode = "380")
    {
        issueDate ??= DateTime.Now.ToString("yyyy-MM-dd");
        return $@"<?xml version=""1.0"" encoding=""UTF-8""?>
<Invoice xmlns=""urn:oasis:names:specification:ubl:schema:xsd:Invoice-2"" xmlns:cbc=""{Cbc}"" xmlns:cac=""{Cac}"">
  <cbc:ID>{id}</cbc:ID>
  <cbc:IssueDate>{issueDate}</cbc:IssueDate>
  <cbc:InvoiceTypeCode>{typeCode}</cbc:InvoiceTypeCode>
  <cac:AccountingSupplierParty><cac:Party><cbc:EndpointID schemeID=""9948"">{sellerPib}</cbc:EndpointID><cac:PartyName><cbc:Name>Seller {sellerPib}</cbc:Name></cac:PartyName></cac:Party></cac:AccountingSupplierParty>
  <cac:AccountingCustomerParty><cac:Party><cbc:EndpointID schemeID=""9948"">{buyerPib}</cbc:EndpointID><cac:PartyName><cbc:Name>Buyer {buyerPib}</cbc:Name></cac:PartyName></cac:Party></cac:AccountingCustomerParty>
</Invoice>";
    }

    /// <summary>
    /// Cuts the text from "&lt;Invoice", dropping the XML declaration, which cannot stand inside
    /// the envelope body.
    /// </summary>
    public static string Envelope(string invoice) =>
        "<env:DocumentEnvelope xmlns:env=\"urn:eFaktura:MinFinrs:envelop:schema\"><env:DocumentHeader/><env:DocumentBody>"
        + invoice.Substring(invoice.IndexOf("<Invoice")) + "</env:DocumentBody></env:DocumentEnvelope>";

    /// <summary>
    /// Without expires the token is valid for one hour. With expires, notBefore is two hours
    /// earlier, so a token that has already expired still has a valid-from time before its end.
    /// </summary>
    public static string Token(string pib, DateTime? expires = null) =>
        new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: new[] { new Claim("pib", pib) },
            notBefore: expires.HasValue ? expires.Value.AddHours(-2) : null, expires: expires ?? DateTime.UtcNow.AddHours(1)));

    /// <summary>A new empty folder; HOME and XDG_DATA_HOME point into it, so the database is new too.</summary>
    public static string NewHome()
    {
        // A new GUID name gives each call its own folder.
        var dir = Path.Combine(Path.GetTempPath(), "seftest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("HOME", dir);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "data"));
        // GetFolderPath answers "" for a folder that does not exist.
        foreach (var sub in new[] { "data", "Documents", "Desktop" })
            Directory.CreateDirectory(Path.Combine(dir, sub));
        return dir;
    }

    public static string Folder(string parent, string name)
    {
        // Ends with "/" so callers can append file names by plain concatenation.
        var dir = Path.Combine(parent, name) + "/";
        Directory.CreateDirectory(dir);
        return dir;
    }
}
