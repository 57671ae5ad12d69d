/*
 * Stand-in for the error-report server that crash reports are posted to, not the real server. It
 * listens on loopback (default http://localhost:3001/v1/error/, or the prefix given as the first
 * argument), takes a POST of a JSON object with basic authentication, stores each report as a file
 * in the folder reports under the working folder and prints a line for it. A request without
 * credentials gets 401, a body that is not a JSON object 400.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ErrorReportServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:3001/v1/error/";
            Start(prefix, "reports");
            Console.WriteLine("Error-report server listening at " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string prefix, string folder)
        {
            Directory.CreateDirectory(folder);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; } // the listener was closed
                    try { Handle(context, folder); }
                    catch (Exception e) { Console.WriteLine("Request failed: " + e.Message); }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Handle(HttpListenerContext context, string folder)
        {
            HttpListenerRequest request = context.Request;
            string authorization = request.Headers["Authorization"];
            if (authorization == null || !authorization.StartsWith("Basic "))
                context.Response.StatusCode = 401;
            else
            {
                string body = new StreamReader(request.InputStream, request.ContentEncoding).ReadToEnd();
                try
                {
                    JObject.Parse(body);
                    string file = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd_HHmmss_fff_") + Guid.NewGuid() + ".json");
                    File.WriteAllText(file, body);
                    Console.WriteLine("Report stored in " + file);
                }
                catch (JsonReaderException)
                {
                    context.Response.StatusCode = 400;
                }
            }
            context.Response.Close();
        }
    }
}
