using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Logging;
using Xunit;

namespace PosHardware.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// Level names in the order LogEachLevel logs them, so line i of its output has level
        /// s_Levels[i % 4].
        /// </summary>
        private static readonly string[] s_Levels = { "error", "warning", "info", "debug" };

        private static void LogEachLevel(string id)
        {
            Logger.Error(LogSource.core, id + " error");
            Logger.Warning(LogSource.tcp, id + " warning");
            Logger.Info(LogSource.OMS, id + " info");
            Logger.Debug(LogSource.POS_Devices, id + " debug");
        }

        [Fact]
        public void LoggingBeforeInitThrows()
        {
            // Static fields belong to an AppDomain, so a new domain gives a Logger that no test
            // has initialised yet, whatever ran before in this one.
            AppDomain domain = AppDomain.CreateDomain("BeforeInit", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(() =>
                {
                    Assert.Throws<InvalidOperationException>(() => Logger.Error(LogSource.core, "før Init"));
                    // FileLogger depends on Logger, so Logger.Init must come first, as MainForm
                    // does.
                    Assert.Throws<InvalidOperationException>(() => FileLogger.Init());
                });
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void FileLoggerWritesDailyFileAndAppendsAfterRestart()
        {
            int logLength = LogFile.Read().Length;
            string id = Guid.NewGuid().ToString();
            // Two Init and Shutdown rounds stand for a restart on the same day: the second round
            // has to append to the day's file, so together they give 8 lines rather than 4.
            for (int start = 0; start < 2; start++)
            {
                Logger.Init();
                FileLogger.Init();
                LogEachLevel(id);
                Logger.Shutdown();
                FileLogger.Shutdown();
            }

            string[] lines = LogFile.Read().Substring(logLength).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] sources = { "core", "tcp", "OMS", "POS_Devices" };
            Assert.Equal(8, lines.Length);
            for (int i = 0; i < lines.Length; i++)
            {
                // Each line is a timestamp followed by ":level:source:message". For example, i = 5
                // gives i % 4 = 1, so the line must end in ":warning:tcp:<id> warning", which also
                // checks that lines keep the order of the calls.
                string rest = ":" + s_Levels[i % 4] + ":" + sources[i % 4] + ":" + id + " " + s_Levels[i % 4];
                Assert.EndsWith(rest, lines[i]);
                // Whatever precedes the expected ending must parse as a date and time;
                // DateTime.Parse throws otherwise, which fails the test.
                DateTime.Parse(lines[i].Substring(0, lines[i].Length - rest.Length));
            }
        }

        [Fact]
        public void EventLoggerWritesErrorsAndWarningsOnly()
        {
            string id = Guid.NewGuid().ToString();
            Logger.Init();
            EventLogger.Init();
            Assert.True(EventLogger.IsActive());
            LogEachLevel(id);
            Logger.Shutdown();
            EventLogger.Shutdown();

            IEnumerable<string> entries = new EventLog("Application").Entries.Cast<EventLogEntry>()
                .Where(entry => entry.Source == "PosHardware" && entry.Message.StartsWith(id))
                .Select(entry => entry.EntryType + " " + entry.Message);
            // Only the error and the warning reach the event log, each with its matching entry
            // type; the info and debug messages must not appear.
            Assert.Equal(new[] { "Error " + id + " error", "Warning " + id + " warning" }, entries);
        }

        [Fact]
        public void JsonRoundTripsReportAndReadsFirstLevelValues()
        {
            var report = new StackTraceInfo
            {
                ErrorMessage = "feil",
                Type = new Logging.Type { Name = "System.Exception" },
                CustomProperties = new Dictionary<string, string> { { "InnerException-Message1", "indre" } }
            };
            string json = Json.SerializeObject(report);
            StackTraceInfo back = Json.DeserializeObject<StackTraceInfo>(json);

            Assert.Equal("System.Exception", back.Type.Name);
            Assert.Equal("indre", back.CustomProperties["InnerException-Message1"]);
            // JObjectParse reads a value at the first level of the JSON by name and gives null for
            // a name that is not there.
            Assert.Equal("feil", Json.JObjectParse(json, "ErrorMessage"));
            Assert.Null(Json.JObjectParse(json, "Kunde"));
        }
    }

    public class CrashReportTests
    {
        private static readonly string s_Address = ConfigurationManager.AppSettings["ErrorLogAddress"];

        private static HttpListener StartServer(string prefix, out string folder)
        {
            // A fresh temporary folder per server means that only reports from this test are
            // counted.
            folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            return ErrorReportServer.Program.Start(prefix, folder);
        }

        [Fact]
        public void SendStackTracePostsReport()
        {
            string folder;
            // HttpListener needs prefixes that end in "/", so one is added to the configured
            // address.
            HttpListener server = StartServer(s_Address + "/", out folder);
            try
            {
                Exception error;
                // The error is thrown and caught so that StackTrace is filled in; its two nested
                // inner exceptions should become InnerException-Message1 and
                // InnerException-Message2.
                try { throw new InvalidOperationException("ytre", new ArgumentException("indre", new FormatException("innerst"))); }
                catch (Exception e) { error = e; }
                Assert.True(StackTraceLogging.SendStackTrace(error));
                var properties = new Dictionary<string, string> { { "Kasse", "1" } };
                Assert.True(StackTraceLogging.SendStackTrace("Feiltype", "melding", "stakk", properties));
                var logger = new StackTraceLogging(new StackTraceLoggingData(), new StackTraceSendLog());
                Assert.True(StackTraceLogging.SendStackTrace(error, logger));
                Assert.True(StackTraceLogging.SendStackTrace(error, logger));
                Assert.True(StackTraceLogging.SendStackTrace(new Exception("uten indre"), logger));

                StackTraceInfo[] reports = Directory.GetFiles(folder).OrderBy(f => f)
                    .Select(f => Json.DeserializeObject<StackTraceInfo>(File.ReadAllText(f))).ToArray();
                Assert.Equal(5, reports.Length);
                Assert.Equal("System.InvalidOperationException", reports[0].Type.Name);
                Assert.Equal("ytre", reports[0].ErrorMessage);
                Assert.Equal(error.StackTrace, reports[0].Stacktrace);
                Assert.Equal("indre", reports[0].CustomProperties["InnerException-Message1"]);
                Assert.Equal("innerst", reports[0].CustomProperties["InnerException-Message2"]);
                Assert.Equal("PosHardware", reports[0].ProductBuild.Name);
                Assert.Equal("Feiltype", reports[1].Type.Name);
                Assert.Equal(new Dictionary<string, string> { { "Kasse", "1" } }, reports[1].CustomProperties);
                // Sending the same error a second time through one StackTraceLogging instance must
                // give the same inner-exception properties as the first static send, with nothing
                // added from the earlier send.
                Assert.Equal(reports[0].CustomProperties, reports[3].CustomProperties);
                // An exception without an inner exception gives no properties, even through a
                // logger that has already sent errors with inner exceptions.
                Assert.Empty(reports[4].CustomProperties);
            }
            finally
            {
                server.Close();
            }
        }

        [Fact]
        public void SendStackTraceFailsWhenServerIsDownOrRefuses()
        {
            var error = new Exception("feil");
            // With no server listening, the send reports failure by returning false instead of
            // throwing.
            Assert.False(StackTraceLogging.SendStackTrace(error));

            string folder;
            HttpListener server = StartServer(new Uri(new Uri(s_Address), "/annet/").ToString(), out folder);
            try
            {
                Assert.False(StackTraceLogging.SendStackTrace(error));
                // The refused post must not have stored anything in the folder.
                Assert.Empty(Directory.GetFiles(folder));
            }
            finally
            {
                server.Close();
            }
        }
    }
}
