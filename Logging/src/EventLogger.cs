/*
 * Forwards error and warning messages from the shared Logger queue to the Windows Application
 * event log under the source "PosHardware". Init opens the event log and then registers a channel
 * with Logger, so Logger.Init must already have run. Shutdown unregisters the channel. Messages of
 * every level reach the callback, and only errors and warnings are written.
 */
using Microsoft.Win32;
using System.Diagnostics;

namespace Logging
{
    public static class EventLogger
    {
        /// <summary>
        /// Set by InitEventLog; while it is null, WriteLogMessage writes nothing.
        /// </summary>
        static EventLog _eventLog = null;
        static object lockObj = new object();

        /// <summary>
        /// Non-null exactly while this output's channel is registered, which is what IsActive
        /// reports.
        /// </summary>
        static LogChannel loggChannel = null;

        /// <summary>
        /// Runs on Logger's background thread once for every queued message, whatever its level.
        /// </summary>
        private static void WriteLogMessage(LogMessage msg)
        {
            if (_eventLog != null)
            {
                EventLogEntryType t;
                switch (msg.level)
                {
                    case LogLevel.error:
                        t = EventLogEntryType.Error;
                        break;
                    case LogLevel.warning:
                        t = EventLogEntryType.Warning;
                        break;
                    // Info and debug messages, e.g. LogLevel.info, leave here without an entry.
                    default:
                        return;     //Ingen logging av denne meldingen
                }
                _eventLog.WriteEntry(msg.message, t);
            }
        }

        public static bool IsActive()
        {
            return loggChannel != null;
        }

        /// <summary>
        /// Må installeres før generelt logging kan startes
        /// </summary>
        public static void Init()
        {
            // A second call after a successful Init returns here, so the channel is registered
            // only once.
            if (IsActive()) return;

            lock (lockObj)
            {
                try
                {
                    // If this throws SecurityException, the channel is never registered and
                    // IsActive stays false, so a later Init can try again.
                    InitEventLog();
                    loggChannel = new LogChannel(WriteLogMessage);
                    Logger.RegisterChannel(loggChannel);
                }
                catch (System.Security.SecurityException)
                {
                    //Kan ikke logge til EventLog hvis applikasjonen ikke har nok rettigheter! (må være kjørt som admin første gang programmet startes)
                }
            }
        }

        public static void InitEventLog()
        {
            string sSource = "PosHardware";
            string sLog = "Application";

            _eventLog = new EventLog(sLog, ".", sSource);
            // Create source on first run
            if (!EventLog.SourceExists(sSource)) EventLog.CreateEventSource(sSource, sLog);

            _eventLog.Log = sLog;
            _eventLog.Source = sSource;
        }

        /// <summary>
        /// Må kalles før programmet termineres, for å unngå at meldinger blir forkastet
        /// </summary>
        public static void Shutdown()
        {
            if (!IsActive()) return;

            lock (lockObj)
            {
                // Once removed, messages still waiting in the queue are no longer passed to the
                // event log.
                Logger.UnregisterChannel(loggChannel);
                loggChannel = null;
            }
        }

    }
}
