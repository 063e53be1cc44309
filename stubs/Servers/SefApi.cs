// Stand-in for the SEF public API: an ApiKey header names the calling company; an uploaded sales
// invoice becomes the purchase invoice of the company that it names as buyer.
using System.Globalization;
using System.Text.Json;
using System.Xml.Linq;

namespace Stubs
{
    public class SefApi
    {
        public class Invoice
        {
            public int Id;
            public string Seller, Buyer, Status = "Sent", Comment;
            public XElement Xml;
        }

        private record Change(int EventId, string Date, Invoice Invoice, string Status);
        public record Decision(int InvoiceId, bool IsAccepted, string RejectionComment, string CancellationComment, string CommentToUpdate);

        private readonly List<Invoice> invoices = new();
        private readonly List<Change> changes = new();

        public static void Map(WebApplication app, SefApi sef)
        {
            var api = app.MapGroup("/api/publicApi");
            api.MapPost("/sales-invoice/ubl/upload", async (HttpRequest req) =>
            {
                var caller = Caller(req);
                if (caller == null) return Results.Unauthorized();
                var form = await req.ReadFormAsync();
                using var reader = new StreamReader(form.Files["ublFile"]?.OpenReadStream() ?? Stream.Null);
                return sef.Upload(caller, StandIn.ReadInvoice(await reader.ReadToEndAsync()));
            });
            api.MapPost("/sales-invoice/changes", (HttpRequest req, string date) => sef.Changes(req, date, true));
            api.MapPost("/purchase-invoice/changes", (HttpRequest req, string date) => sef.Changes(req, date, false));
            api.MapGet("/sales-invoice", (HttpRequest req, int invoiceId) => sef.Find(req, invoiceId, true, Info));
            api.MapGet("/purchase-invoice", (HttpRequest req, int invoiceId) => sef.Find(req, invoiceId, false, Info));
            api.MapGet("/sales-invoice/xml", (HttpRequest req, int invoiceId) => sef.Find(req, invoiceId, true, Envelope));
            api.MapGet("/purchase-invoice/xml", (HttpRequest req, int invoiceId) => sef.Find(req, invoiceId, false, Envelope));
            api.MapPost("/purchase-invoice/acceptRejectPurchaseInvoice", (HttpRequest req, Decision d) =>
                sef.Decide(req, d.InvoiceId, false, "Sent", d.IsAccepted ? "Approved" : "Rejected", d.RejectionComment));
            api.MapPost("/sales-invoice/cancel", (HttpRequest req, Decision d) =>
                sef.Decide(req, d.InvoiceId, true, "Sent", "Cancelled", d.CancellationComment));
            api.MapPost("/sales-invoice/storno", (HttpRequest req, Decision d) =>
                sef.Decide(req, d.InvoiceId, true, null, "Storno", d.CommentToUpdate));
        }

        private static Company Caller(HttpRequest req) =>
            StandIn.Companies.FirstOrDefault(c => c.SefKey == req.Headers["ApiKey"].ToString());

        private static IResult Error(string code) => Results.BadRequest(new { ErrorCode = code });

        private static IResult Info(Invoice i) => Results.Json(new
        {
            InvoiceId = i.Id,
            Status = i.Status,
            Comment = i.Comment,
            InvoiceNumber = i.Xml.Element(StandIn.Cbc + "ID")?.Value,
            SellerPib = i.Seller,
            BuyerPib = i.Buyer
        });

        private static IResult Envelope(Invoice i) => Results.Text(new XElement(StandIn.Env + "DocumentEnvelope",
            new XAttribute(XNamespace.Xmlns + "env", StandIn.Env.NamespaceName),
            new XElement(StandIn.Env + "DocumentHeader", new XElement(StandIn.Env + "InvoiceId", i.Id)),
            new XElement(StandIn.Env + "DocumentBody", i.Xml)).ToString(), "application/xml");

        private IResult Upload(Company caller, XElement invoice)
        {
            if (invoice == null) return Error("InvalidUblDocument");
            if (StandIn.Party(invoice, "AccountingSupplierParty", "EndpointID") != caller.Pib) return Error("SellerIsNotTheCaller");
            if (invoice.Element(StandIn.Cbc + "IssueDate")?.Value != DateTime.Now.ToString("yyyy-MM-dd"))
                return Error("IssueDateCannotBeDifferentFromTodays");
            lock (invoices)
            {
                var stored = new Invoice
                {
                    Id = invoices.Count + 1,
                    Seller = caller.Pib,
                    Buyer = StandIn.Party(invoice, "AccountingCustomerParty", "EndpointID"),
                    Xml = invoice
                };
                invoices.Add(stored);
                Record(stored);
                return Results.Json(new { InvoiceId = stored.Id, PurchaseInvoiceId = stored.Id, SalesInvoiceId = stored.Id });
            }
        }

        private void Record(Invoice invoice) =>
            changes.Add(new Change(changes.Count + 1, DateTime.Now.ToString("yyyy-MM-dd"), invoice, invoice.Status));

        private IResult Changes(HttpRequest req, string date, bool sales)
        {
            var caller = Caller(req);
            if (caller == null) return Results.Unauthorized();
            if (!DateTime.TryParseExact(date, new[] { "yyyy-MM-dd", "yyyy/MM/dd", "yyyy.MM.dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
                return Error("InvalidDate");
            lock (invoices)
            {
                return Results.Json(changes
                    .Where(c => c.Date == day.ToString("yyyy-MM-dd") && (sales ? c.Invoice.Seller : c.Invoice.Buyer) == caller.Pib)
                    .Select(c => sales
                        ? (object)new { c.EventId, c.Date, NewInvoiceStatus = c.Status, SalesInvoiceId = c.Invoice.Id }
                        : new { c.EventId, c.Date, NewInvoiceStatus = c.Status, PurchaseInvoiceId = c.Invoice.Id }).ToList());
            }
        }

        private IResult Find(HttpRequest req, int invoiceId, bool sales, Func<Invoice, IResult> answer)
        {
            var caller = Caller(req);
            if (caller == null) return Results.Unauthorized();
            lock (invoices)
            {
                var invoice = invoices.FirstOrDefault(i => i.Id == invoiceId && (sales ? i.Seller : i.Buyer) == caller.Pib);
                return invoice == null ? Results.NotFound(new { ErrorCode = "InvoiceNotFound" }) : answer(invoice);
            }
        }

        /// <summary>Moves an invoice of the caller's to a new status, if it stands at the one required (null: any but cancelled or storno).</summary>
        private IResult Decide(HttpRequest req, int invoiceId, bool sales, string required, string status, string comment) =>
            Find(req, invoiceId, sales, invoice =>
            {
                if (required != null ? invoice.Status != required : invoice.Status is "Cancelled" or "Storno")
                    return Error("InvoiceStatusDoesNotAllowThisAction");
                invoice.Status = status;
                invoice.Comment = comment;
                Record(invoice);
                return Info(invoice);
            });
    }
}
