/*
 * Checks how DpDokument reads a UBL invoice: SubmitUBL returns an empty string when it fills the
 * fields, the PIB mismatch message when the token's PIB is on the wrong side, and "Error" for
 * anything it cannot read. SubmitUblIncoming accepts only an invoice inside a DocumentEnvelope.
 * Bare is one invoice of type 381 dated 2026-03-05, seller 100000001 and buyer 100000002.
 */
using System.Text;
using NorneFen.BusinessObjects;
using Xunit;

public class DokumentTests
{
    private static readonly string Bare = TestData.Invoice("INV-7", "100000001", "100000002", "2026-03-05", "381");

    [Fact]
    public void SubmitUblReadsBareAndEnvelopedInvoices()
    {
        // the last one as a file saved with a byte order mark
        foreach (var bytes in new[] { Encoding.UTF8.GetBytes(Bare), Encoding.UTF8.GetBytes(TestData.Envelope(Bare)), Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(Bare)).ToArray() })
        {
            var d = new DpDokument();
            Assert.Equal(string.Empty, d.SubmitUBL(bytes, null, true));
            Assert.Equal("INV-7", d.docNo);
            Assert.Equal(381, d.docType);
            // The date becomes yyyyMMdd as an int: 2026-03-05 gives 20260305.
            Assert.Equal(20260305, d.date);
            Assert.Equal("100000001", d.senderTID);
            Assert.Equal("Seller 100000001", d.senderName);
            Assert.Equal("100000002", d.receiverTID);
            Assert.Equal("Buyer 100000002", d.receiverName);
        }
    }

    [Fact]
    public void SubmitUblChecksThePibOfTheToken()
    {
        var bytes = Encoding.UTF8.GetBytes(Bare);
        const string mismatch = "PIB na fakturi ne odgovara Vašem PIB-u.";
        // The last argument picks the side the token's PIB must match: true means the seller,
        // false the buyer. A null token skips the check.
        Assert.Equal(string.Empty, new DpDokument().SubmitUBL(bytes, TestData.Token("100000001"), true));
        Assert.Equal(mismatch, new DpDokument().SubmitUBL(bytes, TestData.Token("100000002"), true));
        Assert.Equal(string.Empty, new DpDokument().SubmitUBL(bytes, TestData.Token("100000002"), false));
        Assert.Equal(mismatch, new DpDokument().SubmitUBL(bytes, TestData.Token("100000001"), false));
    }

    [Fact]
    public void SubmitUblAnswersErrorForWhatIsNotAnInvoice()
    {
        // Semicolon text and an Invoice with no fields both return "Error".
        Assert.Equal("Error", new DpDokument().SubmitUBL(Encoding.UTF8.GetBytes("ID;INV-1"), null, true));
        Assert.Equal("Error", new DpDokument().SubmitUBL(Encoding.UTF8.GetBytes("<Invoice/>"), null, true));
    }

    [Fact]
    public void SubmitUblIncomingReadsAnEnvelopedInvoiceOnly()
    {
        var d = new DpDokument();
        Assert.True(d.SubmitUblIncoming(TestData.Envelope(Bare)));
        Assert.Equal("INV-7", d.docNo);
        Assert.Equal("100000001", d.senderTID);
        Assert.Equal("Buyer 100000002", d.receiverName);
        // SubmitUblIncoming returns false for an invoice without its envelope.
        Assert.False(new DpDokument().SubmitUblIncoming(Bare));
    }
}
