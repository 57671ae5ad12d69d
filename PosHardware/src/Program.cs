/*
 * Starts the WinForms application after routing three unhandled-exception sources (WinForms thread
 * exceptions, the AppDomain and the WPF dispatcher of the startup thread) to one handler. That
 * handler logs the error, sends the stack trace, shows a message box and exits. Main calls
 * ExceptionHandling before Application.Run so that exceptions raised while building or running
 * MainForm reach the handler.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using Logging;

namespace PosHardware
{
    static class Program
    {
        private static void HandleException(Exception e)
        {
            // If logging, stack-trace sending or the message box throws, the catch ends the
            // process with exit code -1 rather than letting a second exception escape the handler.
            try
            {
                Logger.Error(LogSource.PosHardware, "Fatal Exception");
                Logger.Error(LogSource.PosHardware, e.Message);

                if (e.StackTrace != null)
                    Logger.Error(LogSource.PosHardware, e.StackTrace);

                if (e.InnerException != null)
                {
                    Logger.Error(LogSource.PosHardware, "InnerException");
                    Logger.Error(LogSource.PosHardware, e.InnerException.Message);

                    if (e.InnerException.StackTrace != null)
                        Logger.Error(LogSource.PosHardware, e.InnerException.StackTrace);
                }

                StackTraceLogging.SendStackTrace(e);

                // Shows the outer message, then the inner message on a second line when there is
                // one.
                MessageBox.Show(e.Message + (e.InnerException == null ? "" : "\r\n" + e.InnerException.Message),
                    "Fatal Exception",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                Application.Exit();
            }
            catch (Exception)
            {
                Environment.Exit(-1);
            }
        }

        private static void ApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            HandleException(e.Exception);
        }

        private static void AppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object and can be a non-Exception, which is then
            // ignored.
            if (e.ExceptionObject is Exception)
            {
                HandleException(e.ExceptionObject as Exception);
            }
        }

        private static void DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            HandleException(e.Exception);
        }

        private static void ExceptionHandling()
        {
            try
            {
                Application.ThreadException += ApplicationThreadException;
                // CatchException sends UI-thread exceptions to ThreadException instead of the
                // default dialog; WinForms only accepts this before any window exists.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                AppDomain.CurrentDomain.UnhandledException += AppDomainUnhandledException;
                // CurrentDispatcher gives the dispatcher of the calling thread, here the STA main
                // thread.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.UnhandledException += DispatcherUnhandledException;
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            ExceptionHandling();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
