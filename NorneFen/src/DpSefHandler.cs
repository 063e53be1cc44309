/*
 * Wraps calls to the SEF public API. Each method appends a fixed path and query to sefBaseUrl and
 * sends the ApiKey header on a new HttpClient. Most then decode the reply as UTF-8 and either
 * parse it with JsonProcessor or return the text. Blocking methods wait on their tasks, so network
 * failures surface as AggregateException, while the async variants await and let the plain
 * exception through. Only CheckApiKey, SalesInvoiceUploadUBL and CancelSalesInvoice look at the
 * HTTP status; the others parse whatever body comes back.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;
using NorneFen.BusinessObjects;
using NorneFen.Utils;

namespace NorneFen
{
    public class DpSEFHandler
   {
      /// <summary>
      /// Joined to each endpoint path by plain concatenation, so it has to end with a slash.
      /// </summary>
      private string sefBaseUrl;
      private string sefApiKey;

      public DpSEFHandler (string sefBaseUrl, string sefApiKey)
      {
         this.sefBaseUrl = sefBaseUrl;
         this.sefApiKey = sefApiKey;
      }

      /// <summary>
      /// Posts to the sales-invoice changes endpoint for today and returns only the HTTP status
      /// code, ignoring the body.
      /// </summary>
      public int CheckApiKey()
      {
         // The invariant culture keeps the slashes on every machine.
         string sDate = DateTime.Now.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
         string fullSefPath = sefBaseUrl + "api/publicApi/sales-invoice/changes?date=" + sDate;

         // The header is added through a collection initializer, so it goes on every request this
         // client sends.
         HttpClient client = new HttpClient { DefaultRequestHeaders = { { "ApiKey", sefApiKey } } };
         Task<HttpResponseMessage> task = client.PostAsync(fullSefPath, null);
         task.Wait();

         return (int)task.Result.StatusCode;
      }

      /// <summary>
      /// Same request as CheckApiKey but for a given date. Result receives the raw text, and its
      /// parse is returned unchanged, with no empty-array substitute as in PurchaseInvoiceChanges.
      /// </summary>
      public DpArray SalesInvoiceChanges(string date, out string Result)
      {
         // date goes into the query string unescaped, so the caller must pass it already in the
         // form the endpoint takes.
         string fullSefPath = sefBaseUrl + "api/publicApi/sales-invoice/changes?date=" + date;

         HttpClient client = new HttpClient { DefaultRequestHeaders = { { "ApiKey", sefApiKey } } };
         Task<HttpResponseMessage> task = client.PostAsync(fullSefPath, null);
         task.Wait();

         var task2 = task.Result.Content.ReadAsByteArrayAsync();
         task2.Wait();

         byte[] binaryResponse = task2.Result;

         Result = System.Text.Encoding.UTF8.GetString(binaryResponse);
         return JsonProcessor.GetArrayFromJSON(Result);
      }

      /// <summary>
      /// Awaited counterpart of SalesInvoiceChanges, without the raw text.
      /// </summary>
      public async Task<DpArray> SalesInvoiceChangesAsync(string date)
      {
         string fullSefPath = sefBaseUrl + "api/publicApi/sales-invoice/changes?date=" + date;

         HttpClient client = new HttpClient { DefaultRequestHeaders = { { "ApiKey", sefApiKey } } };
         HttpResponseMessage response = await client.PostAsync(fullSefPath, null);
         byte[] binaryResponse = await response.Content.ReadAsByteArrayAsync();

         return JsonProcessor.GetArrayFromJSON(System.Text.Encoding.UTF8.GetString(binaryResponse));
      }

      /// <summary>
      /// Returns the reply bytes whatever the HTTP status, and null when any exception is thrown,
      /// such as a network failure.
      /// </summary>
      public async Task<byte[]> SalesInvoiceDownloadAsync(string InvoiceId)
      {
         try
         {
            string fullSefPath = sefBaseUrl + "api/publicApi/sales-invoice/xml?invoiceId=" + InvoiceId;
            HttpClient client = new HttpClient { DefaultRequestHeaders = { { "ApiKey", sefApiKey } } };
            HttpResponseMessage response = await client.GetAsync(fullSefPath);

            byte[] binaryResponse = await response.Content.ReadAsByteArrayAsync();

            return binaryResponse;
         }
         catch(Exception)
         {
            return null;
         }
      }

      /// <summary>
      /// Posts the UBL bytes as a multipart part named "ublFile" with content type application/xml
      /// and a fixed file name. Result always receives the reply text, even on failure, so callers
      /// can read SEF's error code from it. Returns true only for 200 OK; any other status,
      /// including another 2xx such as 201, gives false.
      /// </summary>
      public bool SalesInvoiceUploadUBL(string requestId, byte[] ublFileContent, out string Result)
      {
         string fullSefPath = sefBaseUrl + "api/publicApi/sales-invoice/ubl/upload?requestId=" + requestId;

         HttpClient client = new HttpClient();
         client.DefaultRequestHeaders.Add("ApiKey", sefApiKey);

         // The multipart boundary is built from the current time in the invariant culture.
         var httpContent = new MultipartFormDataContent("Upload----" + DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));

         StreamContent sc = new StreamContent(new System.IO.MemoryStream(ublFileContent));
         sc.Headers.ContentType = MediaTypeHeaderValue.Parse("application/xml");
         httpContent.Add(sc, "ublFile", "Belmerex sample.xml");

         Task<HttpResponseMessage> task = client.PostAsync(fullSefPath, httpContent);
         // wait
         task.Wait();

         HttpResponseMessage tResult = task.Result;
         var task2 = tResult.Content.ReadAsByteArrayAsync();
         task2.Wait();

         Result = System.Text.Encoding.UTF8.GetString(task2.Result);

         if(tResult.StatusCode != System.Net.HttpStatusCode.OK)
         {
            // something went wrong so we have to return error

            return false;
         }
         return true;
      }

      /// <summary>
      /// GET of one sales invoice's details, parsed as a JSON object whatever the status.
      /// </summary>
      public async Task<DpObject> SalesInvoiceInfo(string invoiceId)
      {
         string fullSefPath = sefBaseUrl + "api/publicApi/sales-invoice?invoiceId=" + invoiceId;

         HttpClient client = new HttpClient { DefaultRequestHeaders = { { "ApiKey", sefApiKey } } };
         HttpResponseMessage response = await client.GetAsync(fullSefPath);
         byte[] binaryResponse = await response.Content.ReadAsByteArrayAsync();

         return JsonProcessor.GetObjectFromJSON(System.Text.Encoding.UTF8.GetString(binaryResponse));
      }

      /// <summary>
      /// GET of one purchase invoice's details, parsed as a JSON object whatever the status.
      /// </summary>
      public async Task<DpObject> PurchaseInvoiceInfo(string invoiceId)
      {
         string fullSefPath = sefBaseUrl + "api/publicApi/purchase-invoice?invoiceId=" + invoiceId;

         HttpClient client = new HttpClient { DefaultRequestHeaders = { { "ApiKey", sefApiKey } } };
         HttpResponseMessage response = await client.GetAsync(fullSefPath);
         byte[] binaryResponse = await response.Content.ReadAsByteArrayAsync();

         return JsonProcessor.GetObjectFromJSON(System.Text.Encoding.UTF8.GetString(binaryResponse));
      }

      /// <summary>
      /// Blocking download of a purchase invoice's XML. The text is passed to doc.SubmitUblIncoming
      /// before it is returned, so doc is filled as a side effect.
      /// </summary>
      public string PurchaseInvoice(string invoiceId, DpDokument doc)
      {
         string fullSefPath = sefBaseUrl + "api/publicApi/purchase-invoice/xml?invoiceId="+ invoiceId;

         HttpClient client = new HttpClient { DefaultRequestHeaders = { { "ApiKey", sefApiKey } } };
         Task<HttpResponseMessage> task = client.GetAsync(fullSefPath);
         
         task.Wait();

         var task2 = task.Result.Content.ReadAsByteArrayAsync();
         task2.Wait();

         byte[] binaryResponse = task2.Result;
         string ublContent = System.Text.Encoding.UTF8.GetString(binaryResponse);

         doc.SubmitUblIncoming(ublContent);

         return ublContent;

      }
      /// <summary>
      /// The same download as PurchaseInvoice, but it leaves every document untouched.
      /// </summary>
      public async Task<string> PurchaseInvoiceAsync(string invoiceId)
      {
         string fullSefPath = sefBaseUrl + "api/publicApi/purchase-invoice/xml?invoiceId=" + invoiceId;

         HttpClient client = new HttpClient { DefaultRequestHeaders = { { "ApiKey", sefApiKey } } };
         HttpResponseMessage response = await client.GetAsync(fullSefPath);

         byte[] binaryResponse = await response.Content.ReadAsByteArrayAsync();
         return System.Text.Encoding.UTF8.GetString(binaryResponse);
      }

      public DpArray PurchaseInvoiceChanges(string date)
      {
         string fullSefPath = sefBaseUrl + "api/publicApi/purchase-invoice/changes?date=" + date;

         HttpClient client = new HttpClient { DefaultRequestHeaders = { { "ApiKey", sefApiKey } } };
         Task<HttpResponseMessage> task = client.PostAsync(fullSefPath, null);
         task.Wait();

         var task2 = task.Result.Content.ReadAsByteArrayAsync();
         task2.Wait();

         byte[] binaryResponse = task2.Result;

         DpArray changes = JsonProcessor.GetArrayFromJSON(System.Text.Encoding.UTF8.GetString(binaryResponse));

         // A null parse is replaced by an empty DpArray, so callers can iterate without a null
         // check.
         if(changes != null)
         {
            return changes;
         }
         else
         {
            return new DpArray();
         }
      }

      /// <summary>
      /// Awaited form of PurchaseInvoiceChanges, with the same empty-array substitute.
      /// </summary>
      public async Task<DpArray> PurchaseInvoiceChangesAsync(string date)
      {
         string fullSefPath = sefBaseUrl + "api/publicApi/purchase-invoice/changes?date=" + date;

         HttpClient client = new HttpClient { DefaultRequestHeaders = { { "ApiKey", sefApiKey } } };
         HttpResponseMessage response = await client.PostAsync(fullSefPath, null);
         byte[] binaryResponse = await response.Content.ReadAsByteArrayAsync();

         DpArray changes = JsonProcessor.GetArrayFromJSON(System.Text.Encoding.UTF8.GetString(binaryResponse));

         return (changes == null) ? new DpArray() : changes;
      }

      /// <summary>
      /// Sends a JSON body with invoiceId, isAccepted and rejectionComment. On acceptance the
      /// comment is sent empty, so rejectionReason is used only when rejecting. The reply is parsed
      /// whatever its status.
      /// </summary>
      public DpObject AcceptRejectPurchaseInvoice(int invoiceId, string rejectionReason, bool isAccepted)
      {
         string fullSefPath = sefBaseUrl + "api/publicApi/purchase-invoice/acceptRejectPurchaseInvoice";

         HttpClient client = new HttpClient();
         JsonContent content = JsonContent.Create(new { invoiceId = invoiceId, isAccepted = isAccepted, rejectionComment = isAccepted ? string.Empty : rejectionReason });

         client.DefaultRequestHeaders.Add("ApiKey", sefApiKey);

         HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, fullSefPath)
         {
            Content = content
         };

         Task<HttpResponseMessage> task = client.SendAsync(request);
         task.Wait();

         Task<byte[]> task2 = task.Result.Content.ReadAsByteArrayAsync();
         task2.Wait();

         byte[] binaryResponse = task2.Result;

         return JsonProcessor.GetObjectFromJSON(System.Text.Encoding.UTF8.GetString(binaryResponse));
      }

      // Odbijanje faktura
      // first try to cancel the invoice, if bad request happens try to "storno" the invoice
      public DpObject CancelSalesInvoice(int invoiceId, string rejectionReason)
      {
         string fullSefPath = sefBaseUrl + "api/publicApi/sales-invoice/cancel";

         HttpClient client = new HttpClient();
         // The reason travels as cancellationComment, and the same text becomes commentToUpdate if
         // the storno fallback runs.
         JsonContent content = JsonContent.Create(new { invoiceId = invoiceId, cancellationComment = rejectionReason });

         client.DefaultRequestHeaders.Add("ApiKey", sefApiKey);

         HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, fullSefPath)
         {
            Content = content
         };

         Task<HttpResponseMessage> task = client.SendAsync(request);
         task.Wait();

         // The whole response is kept, not just its body, because its status decides the fallback
         // below.
         HttpResponseMessage response = task.Result;

         Task<byte[]> task2 = response.Content.ReadAsByteArrayAsync();
         task2.Wait();

         byte[] binaryResponse = task2.Result;
         string jsonResponse = System.Text.Encoding.UTF8.GetString(binaryResponse);

         // Only a bad request (the buyer has decided) leads to a storno attempt; any other error
         // reply is returned as it is.
         if (response.StatusCode == HttpStatusCode.BadRequest)
         {
            return SalesInvoiceStorno(invoiceId, rejectionReason);
         }

         return JsonProcessor.GetObjectFromJSON(jsonResponse);
      }

      // Storno Izlazne Fakture
      public DpObject SalesInvoiceStorno(int invoiceId, string rejectionReason)
      {
         string fullSefPath = sefBaseUrl + "api/publicApi/sales-invoice/storno";

         HttpClient client = new HttpClient();
         JsonContent content = JsonContent.Create(new { invoiceId = invoiceId, cTransactionTypeType = string.Empty, commentToUpdate = rejectionReason });

         client.DefaultRequestHeaders.Add("ApiKey", sefApiKey);

         HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, fullSefPath)
         {
            Content = content
         };

         Task<HttpResponseMessage> task = client.SendAsync(request);
         task.Wait();

         Task<byte[]> task2 = task.Result.Content.ReadAsByteArrayAsync();
         task2.Wait();

         byte[] binaryResponse = task2.Result;
         
         return JsonProcessor.GetObjectFromJSON(System.Text.Encoding.UTF8.GetString(binaryResponse));
      }
   }
}
