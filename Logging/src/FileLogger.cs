/*
 * Writes every queued log message to a daily text file through LoggFil. Init registers a channel
 * with Logger, which must already be initialised. The callback runs on Logger's background thread
 * and moves to a new file once the date changes. Shutdown unregisters the channel and closes the
 * open file.
 */
using System;
using Microsoft.Win32;

namespace Logging
{
    public static class FileLogger
    {
        static object lockObj = new object();

        static LoggFil currentLoggFil = null;
        static LogChannel loggChannel = null;
        /// <summary>
        /// Once any write fails this stays true, and every later message is skipped while the
        /// process runs.
        /// </summary>
        static bool errorInWrite = false;

        /// <summary>
        /// Callback funksjon for å lagre melding til fil
        /// </summary>
        /// <param name="msg"></param>
        private static void WriteLogMessage(LogMessage msg)
        {
            if (errorInWrite) return;

            try
            {
                // A file opened on an earlier day is closed, so the first message after midnight
                // goes into the new day's file.
                if (currentLoggFil != null
                    && currentLoggFil.IsTooOld())
                {
                    currentLoggFil.Close();
                    currentLoggFil = null;
                }
                // The file is opened on the first message, so a logger that never receives a
                // message creates no file.
                if (currentLoggFil == null)
                    currentLoggFil = new LoggFil();

                currentLoggFil.Write(msg);
            }
            catch (Exception e)
            {
                // Set before logging the failure, so the error message queued below is dropped by
                // this callback when it comes back through the queue.
                errorInWrite = true;
                Logger.Error(LogSource.logger, "Exception i FileLogger.WriteLogMessage: " + e.Message);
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
            if (IsActive()) return;

            lock (lockObj)
            {
                loggChannel = new LogChannel(WriteLogMessage);
                Logger.RegisterChannel(loggChannel);
            }
        }

        /// <summary>
        /// Må kalles før programmet termineres, for å unngå at meldinger blir forkastet
        /// </summary>
        public static void Shutdown()
        {
            if (!IsActive()) return;

            lock (lockObj)
            {
                Logger.UnregisterChannel(loggChannel);
                loggChannel = null;
                // Releases the file handle; after a new Init, the next message opens the file
                // again.
                if (currentLoggFil != null)
                {
                    currentLoggFil.Close();
                    currentLoggFil = null;
                }
            }
        }
    }
}
