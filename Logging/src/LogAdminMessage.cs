/*
 * Control message put on Logger's queue. The worker thread acts on its code instead of passing it
 * to channels, and stop ends that thread.
 */
using System;

namespace Logging
{
    enum LogAdminMessageCode
    {
        stop
    }

    class LogAdminMessage : LogMessage
    {
        public LogAdminMessageCode adminCode { get; private set; }

        public LogAdminMessage(LogAdminMessageCode adminCode)
            : base(DateTime.Now, LogLevel.info, LogSource.logger, "admin")
        {
            this.adminCode = adminCode;
        }

    }
}
