/*
 * Serialises a StackTraceInfo to JSON and posts it over HTTP with basic authentication to the
 * error-reporting address (ErrorLogAddress in appSettings, else a fixed one). Any failure while
 * building or sending returns false instead of throwing, so reporting a crash cannot raise a
 * second exception in the caller.
 */
using System;
using System.Configuration;
using System.Net;
using System.Text;

namespace Logging
{
    public class StackTraceSendLog : IStackTraceSendLog
    {
        private string user = "crashreporter";
        private string password = "<PASSWORD>";
        private string address = ConfigurationManager.AppSettings["ErrorLogAddress"] ?? "http://errorlog.example:3001/v1/error";


        public StackTraceSendLog() {}

        public bool PostStackTrace(StackTraceInfo stacktraceInfo) {
            try
            {
                string stacktraceJSON = CreateJSON(stacktraceInfo);
                var webClient = CreateWebClient();
                // UploadString blocks until the server replies. An error status throws
                // WebException, which ends up as false below.
                webClient.UploadString(new Uri(address), "POST", stacktraceJSON);
            }
            catch(Exception)
            {
                return false;
            }
            return true;
        }

        private string CreateJSON(StackTraceInfo stacktraceInfo)
        {
            return Json.SerializeObject(stacktraceInfo);
        }

        private WebClient CreateWebClient()
        {
            WebClient client = new WebClient
            {
                Headers = { { HttpRequestHeader.ContentType, "application/json; charset=utf-8" } }
            };
            // The basic-authentication value is the base64 of the ASCII bytes of "user:password".
            string credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + password));
            client.Headers[HttpRequestHeader.Authorization] = string.Format("Basic {0}", credentials);
            client.Encoding = Encoding.UTF8;
            // A null proxy sends the request directly, bypassing the system proxy settings.
            client.Proxy = null;
            return client;
        }
    }
}
