/*
 * Talks to the Edoks HTTP service: login, application id, company-name lookup, file conversion to
 * and from UBL, and sending a document to an accountant. Every call makes its own HttpClient and
 * blocks on the returned task with Wait. Login stores the bearer token in a static field, so it
 * must succeed before the conversion and sending calls, which read that shared token; token and
 * appId are shared by all instances.
 */
using NorneFen.BusinessObjects;
using NorneFen.Exceptions;
using NorneFen.Utils;
using System;
using System.Globalization;
using System.IO;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace NorneFen
{
    public class DpEdoksHandler
    {
        string edoksUrl;
        string edoksUser;
        string edoksPass;
        /// <summary>
        /// Login overwrites it, and each authorized request reads it when the request is built.
        /// </summary>
        public static string token;
        public static string appId;
        public DpEdoksHandler(string edoksUrl)
        {
            this.edoksUrl = edoksUrl;
        }
        public void Login(string username, string password, string appId, string computerName, string osVersion)
        {

            string url = edoksUrl + "auth/login";

            var login = new DpObject();
            login.SetValue("username", username);
            login.SetValue("password", password);
            login.SetValue("computerName", computerName);
            login.SetValue("osVersion", osVersion);
            login.SetValue("appId", appId);
            HttpClient httpClient = new HttpClient();
            HttpContent content = new StringContent(login.ToString());
            content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
            var task = httpClient.PostAsync(url, content);
            task.Wait();
            var task2 = task.Result.Content.ReadAsStringAsync();
            task2.Wait();
            // The body is read before the status check; a 4xx or 5xx status throws here, so token
            // keeps its old value on failure.
            StatusCheck(task.Result.StatusCode);
            token = JsonProcessor.GetObjectFromJSON(task2.Result).GetString("token");

        }
        public void GetAppId(string osVersion, string computerName)
        {

            // The whole response body, as text, becomes the static appId.
            string url = edoksUrl + "auth/appID?osVersion=" + osVersion + "&computerName=" + computerName;
            HttpClient httpClient = new HttpClient();
            var task = httpClient.GetAsync(url);
            task.Wait();
            var task2 = task.Result.Content.ReadAsStringAsync();
            task2.Wait();
            StatusCheck(task.Result.StatusCode);
            appId = task2.Result;
        }

        public string GetCompanyName(string pib)
        {

            // The environment variable can replace the lookup base address; the pib is appended as
            // the last path segment, and no status check is made before the body is parsed for
            // companyName.
            string url = (Environment.GetEnvironmentVariable("COMPANY_INFO_URL") ?? "http://203.0.113.10:5001/api/nbs/companyInfo/")+pib;
            HttpClient httpClient = new HttpClient();
            var task = httpClient.GetAsync(url);
            task.Wait();
            var task2 = task.Result.Content.ReadAsStringAsync();
            task2.Wait();
            return JsonProcessor.GetObjectFromJSON(task2.Result).GetString("companyName");
        }
        /// <summary>
        /// Maps 500 and above to ServerErrorException and 400 to 499 to ClientErrorException, with
        /// the numeric code as message, so 404 throws ClientErrorException("404"); anything below
        /// 400 returns normally.
        /// </summary>
        private void StatusCheck(System.Net.HttpStatusCode statusCode)
        {
            if ((int)statusCode>=500)
            {
                throw new ServerErrorException($"{(int)statusCode}");
            }
            else
            if ((int)statusCode >= 400 && (int)statusCode < 500)
            {
                throw new ClientErrorException($"{(int)statusCode}");
            }
        }

        /// <summary>
        /// Uploads UBL data for conversion to the given format number; a request that fails to
        /// complete yields statusCode -1 and null output, otherwise the raw body and the HTTP
        /// status come back without any status check.
        /// </summary>
        public void ConvertFromUbl(byte[] data, out byte[] output, int format, string filename,out int? statusCode)
        {
            string url = edoksUrl + "files/convert/fromUbl?format=" + format;
            HttpClient httpClient = new HttpClient();
            MultipartFormDataContent requestContent = new MultipartFormDataContent("Upload----" + DateTime.Now.ToString(CultureInfo.InvariantCulture));
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var fileContent = new StreamContent(new MemoryStream(data));
            fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/octet-stream");
            requestContent.Add(fileContent, "file", filename);
            var task = httpClient.PostAsync(url, requestContent);
            HttpResponseMessage message;
            try
            {
                task.Wait();

            }
            catch (Exception ex)
            {
                DpObject result = new DpObject();
                result.SetValue("Greška", ex.Message);
                result.SetValue("Detalji", ex.ToString());
                statusCode = -1;
                output = null;
                return;
            }
            message = task.Result;
            var task2 = message.Content.ReadAsByteArrayAsync();
            task2.Wait();
            output = task2.Result;
            statusCode = (int)message.StatusCode;



        }
        /// <summary>
        /// Same request shape as ConvertFromUbl but sent as XML to the toUbl endpoint; Result
        /// carries either a serialized error object, when the request fails, or the response body
        /// decoded as UTF-8.
        /// </summary>
        public void ConvertToUbl(byte[] data, out byte[] output, string filename, out string Result, out int? statusCode)
        {
            string url = edoksUrl + "files/convert/toUbl";
            HttpClient httpClient = new HttpClient();
            MultipartFormDataContent requestContent = new MultipartFormDataContent("Upload----" + DateTime.Now.ToString(CultureInfo.InvariantCulture));
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var fileContent = new StreamContent(new MemoryStream(data));
            fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/xml");
            requestContent.Add(fileContent, "file", filename);
            var task = httpClient.PostAsync(url, requestContent);
            HttpResponseMessage message;
            Task<byte[]> task2;
            try
            {
                // Wait wraps a failed request in an AggregateException; the catch turns any such
                // failure into the -1 marker that SlanjeNaEdoks checks.
                task.Wait();

            }
            catch(Exception ex)
            {
                DpObject result = new DpObject();
                result.SetValue("Greška", ex.Message);
                result.SetValue("Detalji", ex.ToString());
                Result= result.ToString();
                statusCode = -1;
                output = null;
                return;
            }
            message = task.Result;
            task2 = message.Content.ReadAsByteArrayAsync();
            task2.Wait();
            output = task2.Result;
            // Result is filled from the same bytes as output, so an error body can be shown as
            // text while output still holds it.
            Result = Encoding.UTF8.GetString(output);
            statusCode = (int)message.StatusCode;
        }
        public bool ChangeSubscription()
        {
            return true;
        }

        /// <summary>
        /// Posts the document identifiers and names as form fields alongside the file; an empty
        /// string means HTTP 200, and any other status or an exception returns the same failure
        /// text.
        /// </summary>
        public string SendToAccountant(byte[] data, string fileName,DpDokument doc)
        {
            string url = edoksUrl + "accountants/sendEmail";
            HttpClient httpClient = new HttpClient();
            MultipartFormDataContent requestContent = new MultipartFormDataContent("Upload----" + DateTime.Now.ToString(CultureInfo.InvariantCulture));
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var fileContent = new StreamContent(new MemoryStream(data));
            fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data");
            // sefId is sent in its text form, and null names or TIDs become empty fields, so every
            // part is always present.
            requestContent.Add(new StringContent(doc.sefId.ToString()), "documentID" );
            requestContent.Add(new StringContent(doc.senderTID??string.Empty), "senderTID");
            requestContent.Add(new StringContent(doc.senderName??string.Empty), "senderName");
            requestContent.Add(new StringContent(doc.receiverTID??string.Empty), "receiverTID");
            requestContent.Add(new StringContent(doc.receiverName??string.Empty), "receiverName");
            requestContent.Add(fileContent, "file", fileName);
            var task = httpClient.PostAsync(url, requestContent);
            try
            {
                task.Wait();
                if (task.Result.StatusCode == System.Net.HttpStatusCode.OK)
                    return string.Empty;
                else
                    return "Neuspešno slanje";

            }
            catch (Exception)
            {
                return "Neuspešno slanje";
            }

        }
    }
}
