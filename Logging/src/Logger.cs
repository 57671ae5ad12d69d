/*
 * Central queue of log messages, with one background thread that hands each message to every
 * registered channel in registration order. Callers post through the static Error, Warning, Info
 * and Debug methods, which only enqueue and return. Init must run before any of these and before
 * channels register, otherwise they throw InvalidOperationException. Shutdown enqueues a stop
 * message and waits, so everything queued before it is still delivered.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Collections.Generic;

namespace Logging
{

    public enum LogLevel
    {
        /// <summary>
        /// Lower numbers mark more severe levels.
        /// </summary>
        error = 1,
        warning = 10,
        info = 20,
        debug = 100,
    }

    public enum LogSource {
        core = 0,
        tcp,
        raima,
        externalServices,
        logger,
        PosHardware,
        POS_Devices,
        OMS,
    }

    public class Logger
    {
        static Logger _loggerInstance = null;

        BlockingCollection<LogMessage> _messageQueue;
        List<LogChannel> _channels;
        object _channelLock;
        Thread _loggerThread;

        private Logger()
        {
            // A ConcurrentQueue backing makes Take return messages in the order they were added.
            ConcurrentQueue<LogMessage> queue = new ConcurrentQueue<LogMessage>();
            _messageQueue = new BlockingCollection<LogMessage>(queue);
            _channels = new List<LogChannel>();
            _channelLock = new object();

            // A background thread lets the process exit even if Shutdown is never called, but
            // messages still queued at that point are lost.
            _loggerThread = new Thread(PushMessages);
            _loggerThread.IsBackground = true;
            _loggerThread.Start();
        }

        private void PushMessage(LogMessage message)
        {
            // Holding the lock while calling channels makes Register and Unregister wait until the
            // current message has been delivered everywhere. A channel callback that blocks stalls
            // the whole logger.
            lock (_channelLock)
            {
                foreach (var c in _channels)
                {
                    c.PushMessage(message);
                }
            }
        }

        private void PushMessages()
        {
            bool exitThread = false;
            while (!exitThread)
            {
                // Blocks until a message is available.
                LogMessage msg = _messageQueue.Take();
                if (msg is LogAdminMessage) {
                    switch ((msg as LogAdminMessage).adminCode) {
                        case LogAdminMessageCode.stop:
                            exitThread = true;
                            break;
                    }
                    // Admin messages are consumed here and never reach channels.
                    continue;
                }
                PushMessage(msg);
            }
        }

        private void _addMessage(LogMessage msg)
        {
            _messageQueue.Add(msg);
        }

        private static void AddMessage(LogLevel level, LogSource source, string message)
        {
            if (_loggerInstance == null)
                throw new InvalidOperationException("Loggen er ikke initialisert enda!");
            LogMessage msg = new LogMessage(DateTime.Now, level, source, message);
            _loggerInstance._addMessage(msg);
        }

        public static void Init()
        {
            // Each call replaces the instance and starts a new thread; channels registered on the
            // previous instance are not carried over.
            _loggerInstance = new Logger();
        }

        public static void Shutdown()
        {
            if (_loggerInstance != null
                && _loggerInstance._loggerThread != null
                && _loggerInstance._loggerThread.IsAlive)
            {
                // The stop message is queued behind earlier messages, so the thread ends only
                // after all of them have been pushed.
                _loggerInstance._addMessage(new LogAdminMessage(LogAdminMessageCode.stop));
                // This waits for the logger thread, so calling Shutdown from inside a channel
                // callback would never return.
                _loggerInstance._loggerThread.Join();
            }
        }

        public static void RegisterChannel(LogChannel channel)
        {
            if (_loggerInstance == null)
                throw new InvalidOperationException("Loggen er ikke initialisert enda!");
            lock (_loggerInstance._channelLock)
            {
                _loggerInstance._channels.Add(channel);
            }
        }

        public static void UnregisterChannel(LogChannel channel)
        {
            if (_loggerInstance == null)
                throw new InvalidOperationException("Loggen er ikke initialisert enda!");
            lock (_loggerInstance._channelLock)
            {
                _loggerInstance._channels.Remove(channel);
            }
        }

        public static void Error(LogSource source, string message)
        {
            AddMessage(LogLevel.error, source, message);
        }

        public static void Error(LogSource source, string message, Exception e)
        {
            // The two texts are joined without a separator, e.g. "Read failed: " and "Timeout"
            // give "Read failed: Timeout", followed by a blank line and the stack trace.
            string msg = message + e.Message + "\n\n" + e.StackTrace + "\n";
            AddMessage(LogLevel.error, source, msg);
        }

        public static void Warning(LogSource source, string message)
        {
            AddMessage(LogLevel.warning, source, message);
        }

        public static void Info(LogSource source, string message)
        {
            AddMessage(LogLevel.info, source, message);
        }

        public static void Debug(LogSource source, string message)
        {
            AddMessage(LogLevel.debug, source, message);
        }
    }
}
