using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;

namespace NorneFen.Utils
{
   public class APIHandler
   {
      /// <summary>
      /// Error statuses do not throw: the WebException's response is used so callers still get
      /// status, headers and body.
      /// </summary>
      internal static void Call(string method, string url, Dictionary<string, string> requestHeaders, byte[] binaryBody, out int statusCode, out byte[] binaryResponse, out Dictionary<string, string> responseHeaders)
      {
         WebRequest req = HttpWebRequest.Create(url);
         req.Method = method;

         //Populate request headers to the request
         foreach (KeyValuePair<string, string> keyValuePair in requestHeaders)
         {
            req.Headers.Add(keyValuePair.Key, keyValuePair.Value);
         }

         //POST data
         if (binaryBody != null)
         {
            using Stream requestStream = req.GetRequestStream();

            byte[] buffer = new byte[1000];

            MemoryStream data = new MemoryStream(binaryBody);
            while (data.Position != data.Length)
            {
               // Sent in 1000-byte chunks with a flush after each one; the last read can be
               // shorter and only count bytes are written.
               int count = data.Read(buffer, 0, buffer.Length);   // read bytestream in chunks and forward immediately
               requestStream.Write(buffer, 0, count);
               requestStream.Flush();
            }

            requestStream.Close();
         }

         WebResponse response;
         try
         {
            //fetch the server response
            response = req.GetResponse();
         }
         catch (WebException ex)
         {
            // A failure with no response, such as a timeout or DNS error, is thrown as it is.
            if (ex.Response == null)
            {
               throw;
            }
            response = ex.Response;
         }
         // Disposing the response closes its stream too.
         using WebResponse disposedResponse = response;

         //get the status code
         statusCode = (int)((HttpWebResponse)response).StatusCode;

         //populate response headers
         responseHeaders = new Dictionary<string, string>();
         foreach (string key in response.Headers.AllKeys)
         {
            // Add throws on a repeated key, but AllKeys lists each header name once with its
            // values combined.
            responseHeaders.Add(key, response.Headers[key]);
         }

         //copy response body
         MemoryStream responseStream = new MemoryStream();
         response.GetResponseStream().CopyTo(responseStream);
         binaryResponse = responseStream.ToArray();
      }
   }
}
