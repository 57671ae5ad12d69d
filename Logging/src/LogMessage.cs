/*
 * Immutable record of one log entry; its ToString gives the line format used in the log files.
 */
using System;

namespace Logging
{
    public class LogMessage
    {
        public DateTime time { get; private set; }
        public LogLevel level { get; private set; }
        public LogSource source { get; private set; }
        public string message { get; private set; }

        public LogMessage(DateTime time, LogLevel level, LogSource source, string message)
        {
            this.time = time;
            this.level = level;
            this.source = source;
            this.message = message;
        }

        public override string ToString()
        {
            // Fields are joined with colons and the time uses the current culture's format.
            // Because that time text can contain colons itself, splitting a line on ':' does not
            // reliably give four fields.
            return time.ToString() + ":" + level.ToString() + ":" + source.ToString() + ":" + message;
        }
    }
}
