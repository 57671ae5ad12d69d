/*
 * Holds the callback one output registers with Logger to receive each dequeued message.
 */
using System;

namespace Logging
{
    public class LogChannel
    {
        public Action<LogMessage> PushMessage { get; private set; }

        public LogChannel(Action<LogMessage> pushAction)
        {
            PushMessage = pushAction;
        }
    }
}
