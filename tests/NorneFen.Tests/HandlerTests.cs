/*
 * Calls each method of DpSEFHandler, DpEdoksHandler and APIHandler against StandInServer. The SEF
 * test uploads invoices as Prva and reads them from both the sales and the purchase side. It then
 * takes accept, reject and cancel decisions, whose outcomes depend on what was decided before. The
 * Edoks test logs in first, because the static token and appId that Login and GetAppId set are
 * used by the later calls.
 */
using System.Text;
using NorneFen;
using NorneFen.BusinessObjects;
using NorneFen.Exceptions;
using NorneFen.Utils;
using Xunit;

/// <summary>Every call of the SEF and Edoks clients once, against the stand-in.</summary>
public class HandlerTests
{
    /// <summary>
    /// The changes calls take the date in yyyy-MM-dd form, and Upload dates its invoices today as
    /// well.
    /// </summary>
    private static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");

    /// <summary>
    /// Uploads an invoice from Prva to Druga under the given request id. On failure result becomes
    /// the assertion message; on success it is JSON from which SalesInvoiceId is read.
    /// </summary>
    private static int Upload(DpSEFHandler seller, string id)
    {
        Assert.True(seller.SalesInvoiceUploadUBL("1", Encoding.UTF8.GetBytes(TestData.Invoice(id, StandInServer.Prva.Pib, StandInServer.Druga.Pib)), out var result), result);
        return int.Parse(JsonProcessor.GetObjectFromJSON(result).GetString("SalesInvoiceId"));
    }

    [Fact]
    public async Task SefHandlerCallsReachTheSalesAndPurchaseSides()
    {
        var seller = new DpSEFHandler(StandInServer.Url, StandInServer.Prva.SefKey);
        var buyer = new DpSEFHandler(StandInServer.Url, StandInServer.Druga.SefKey);
        Assert.Equal(200, seller.CheckApiKey());
        // A wrong API key gives 401.
        Assert.Equal(401, new DpSEFHandler(StandInServer.Url, "wrong").CheckApiKey());
        // Prva's key cannot upload an invoice that names Druga as the seller.
        Assert.False(seller.SalesInvoiceUploadUBL("2", Encoding.UTF8.GetBytes(TestData.Invoice("H-0", StandInServer.Druga.Pib, StandInServer.Prva.Pib)), out _));

        var id = Upload(seller, "H-1");
        Assert.Contains(seller.SalesInvoiceChanges(Today, out _).Cast<DpObject>(), c => c.GetString("SalesInvoiceId") == id.ToString());
        Assert.Contains((await seller.SalesInvoiceChangesAsync(Today)).Cast<DpObject>(), c => c.GetString("SalesInvoiceId") == id.ToString());
        Assert.Contains("<cbc:ID>H-1</cbc:ID>", Encoding.UTF8.GetString(await seller.SalesInvoiceDownloadAsync(id.ToString())));
        Assert.Equal("Sent", (await seller.SalesInvoiceInfo(id.ToString())).GetString("Status"));

        // The buyer sees the same invoice under PurchaseInvoiceId, with the id the seller got.
        Assert.Contains(buyer.PurchaseInvoiceChanges(Today).Cast<DpObject>(), c => c.GetString("PurchaseInvoiceId") == id.ToString());
        Assert.Contains((await buyer.PurchaseInvoiceChangesAsync(Today)).Cast<DpObject>(), c => c.GetString("PurchaseInvoiceId") == id.ToString());
        Assert.Equal("H-1", (await buyer.PurchaseInvoiceInfo(id.ToString())).GetString("InvoiceNumber"));
        var doc = new DpDokument();
        // PurchaseInvoice returns the enveloped text and fills doc from it, so docNo and senderTID
        // come from the invoice.
        Assert.Contains("DocumentBody", buyer.PurchaseInvoice(id.ToString(), doc));
        Assert.Equal(("H-1", StandInServer.Prva.Pib), (doc.docNo, doc.senderTID));
        Assert.Contains("H-1", await buyer.PurchaseInvoiceAsync(id.ToString()));
        // A refused key gives an empty list rather than an exception.
        Assert.Empty(new DpSEFHandler(StandInServer.Url, "wrong").PurchaseInvoiceChanges(Today));

        Assert.Equal("Approved", buyer.AcceptRejectPurchaseInvoice(id, "", true).GetString("Status"));
        // A second decision on an invoice that is already approved returns an ErrorCode.
        Assert.NotNull(buyer.AcceptRejectPurchaseInvoice(id, "again", false).GetString("ErrorCode"));
        // Cancelling an approved invoice gives Storno, while an undecided one below gives
        // Cancelled.
        Assert.Equal("Storno", seller.CancelSalesInvoice(id, "decided: storno").GetString("Status"));

        var undecided = Upload(seller, "H-2");
        Assert.Equal("Cancelled", seller.CancelSalesInvoice(undecided, "cancel").GetString("Status"));
        Assert.Equal("Rejected", buyer.AcceptRejectPurchaseInvoice(Upload(seller, "H-3"), "no", false).GetString("Status"));
    }

    [Fact]
    public void EdoksHandlerCallsLoginConvertAndMail()
    {
        var edoks = new DpEdoksHandler(StandInServer.Url + "api/");
        // A wrong password throws ServerErrorException.
        Assert.Throws<ServerErrorException>(() => edoks.Login(StandInServer.Prva.User, "wrong", "a", "pc", "os"));
        edoks.Login(StandInServer.Prva.User, StandInServer.Prva.Password, "a", "pc", "os");
        // The token is a JWT whose pib claim is the company's PIB.
        Assert.Equal(StandInServer.Prva.Pib, new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(DpEdoksHandler.token).Payload["pib"]);
        edoks.GetAppId("os", "pc");
        Assert.True(Guid.TryParse(DpEdoksHandler.appId, out _));
        Assert.Equal(StandInServer.Prva.Name, edoks.GetCompanyName(StandInServer.Prva.Pib));
        // A PIB the registry does not know gives null.
        Assert.Null(edoks.GetCompanyName("1"));

        // Semicolon text converted to UBL must read back through SubmitUBL: IssueDate 2026-01-02
        // becomes 20260102, and BuyerPib becomes receiverTID.
        edoks.ConvertToUbl(Encoding.UTF8.GetBytes("ID;C-1\nIssueDate;2026-01-02\nSellerPib;1\nBuyerPib;2\n"), out var ubl, "c.txt", out _, out var status);
        Assert.Equal(200, status);
        var doc = new DpDokument();
        Assert.Equal(string.Empty, doc.SubmitUBL(ubl, null, true));
        Assert.Equal(("C-1", 20260102, "2"), (doc.docNo, doc.date, doc.receiverTID));
        // Text with no fields converts to an empty array.
        edoks.ConvertToUbl(Encoding.UTF8.GetBytes("no fields"), out var empty, "c.txt", out _, out status);
        Assert.Empty(empty);

        // ConvertFromUbl takes the enveloped invoice and returns semicolon text, starting with the
        // ID line.
        edoks.ConvertFromUbl(Encoding.UTF8.GetBytes(TestData.Envelope(TestData.Invoice("C-2", "1", "2"))), out var plain, 1, "c.xml", out status);
        Assert.Equal(200, status);
        Assert.StartsWith("ID;C-2\nIssueDate;", Encoding.UTF8.GetString(plain));
        Assert.True(edoks.ChangeSubscription());

        // An empty string means the mail was sent. StandInServer writes each mail into a folder
        // under Outbox, with mail.txt and the attachment under its own name.
        Assert.Equal(string.Empty, edoks.SendToAccountant(Encoding.UTF8.GetBytes("<x/>"), "inv.xml", new DpDokument { sefId = 5, senderTID = "1" }));
        var mail = Directory.GetDirectories(StandInServer.Outbox).Select(d => Path.Combine(d, "mail.txt")).Last();
        Assert.Contains("documentID: 5", File.ReadAllText(mail));
        Assert.Equal("<x/>", File.ReadAllText(Path.Combine(Path.GetDirectoryName(mail)!, "inv.xml")));
        // With a token that cannot be read, SendToAccountant returns a failure message instead of
        // throwing.
        DpEdoksHandler.token = "not a token";
        Assert.Equal("Neuspešno slanje", edoks.SendToAccountant(new byte[1], "inv.xml", new DpDokument()));
    }

    [Fact]
    public void ApiHandlerCallAnswersErrorStatusesWithTheirBody()
    {
        // APIHandler.Call is static and returns the status, the raw body bytes and the response
        // headers.
        APIHandler.Call("GET", StandInServer.Url + "api/nbs/companyInfo/" + StandInServer.Druga.Pib, new Dictionary<string, string>(), null, out var status, out var body, out var headers);
        Assert.Equal(200, status);
        Assert.Contains(StandInServer.Druga.Name, Encoding.UTF8.GetString(body));
        Assert.StartsWith("application/json", headers["Content-Type"]);

        // A 2500-byte body sent with a wrong key comes back as status 401, not as an exception.
        APIHandler.Call("POST", StandInServer.Url + "api/publicApi/sales-invoice/changes?date=" + Today,
            new Dictionary<string, string> { ["ApiKey"] = "wrong" }, Encoding.UTF8.GetBytes(new string('x', 2500)), out status, out body, out _);
        Assert.Equal(401, status);
    }
}
