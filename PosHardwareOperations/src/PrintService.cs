/*
 * Prints a saved report document to the Windows printer named in app settings, then blocks until
 * the UPOS printer named by the PrinterLogicalName setting reports idle. Each wait claims and
 * enables that device, polls it from a timer, and releases it once it is idle. If the paper ran
 * out or the cover was open during a wait, the whole wait runs again after a one-second pause.
 * LogicalName and the timer are static and shared by all calls.
 */
using DevExpress.XtraReports.UI;
using Logging;
using Microsoft.PointOfService;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PosHardwareOperations
{
    /// <summary>
    /// Prints a xtraReport
    /// </summary>
    public class PrintService
    {
        #region Variables
        /// <summary>
        /// Counts enable attempts across all calls; it is only ever incremented.
        /// </summary>
        private static int m_EnableRetryCount = 0;
        #endregion

        #region Public properties
        public static string LogicalName = string.Empty;
        #endregion

        #region Timers
        private static Timer m_WaitCallbackTimer;
        #endregion

        #region Public Functions
        /// <summary>
        /// Prints the report.
        /// </summary>
        /// <param name="data">Data.</param>
        public static void PrintReport(Stream data)
        {
            XtraReport report = new XtraReport();
            // The stream must hold a document saved by a DevExpress printing system, not a report
            // layout.
            report.PrintingSystem.LoadDocument(data);
            using (ReportPrintTool tool = new ReportPrintTool(report))
            {
                tool.PrinterSettings.PrinterName = ConfigurationManager.AppSettings["PrinterName"];
                tool.PrintingSystem.ShowPrintStatusDialog = false;
                tool.PrintingSystem.ShowMarginsWarning = false;
                tool.Print();

                // Read again on each call, after the job has been sent; WaitInternal uses it to
                // find the device.
                LogicalName = ConfigurationManager.AppSettings["PrinterLogicalName"];

                WaitForPrinterFinnished();
            }
        }
        #endregion

        #region Private functions

        /// <summary>
        /// Enables the printer.
        /// </summary>
        /// <param name="printer">Printer.</param>
        private static void Enable(PosPrinter printer)
        {
            // Retries every 50 ms with no limit until enabling succeeds, so a device that never
            // enables blocks the caller.
            while (!printer.DeviceEnabled)
            {
                try
                {
                    m_EnableRetryCount++;
                    printer.DeviceEnabled = true;
                }
                catch (Microsoft.PointOfService.PosControlException)
                {
                    System.Threading.Thread.Sleep(50);
                    continue;
                }
                break;

            }

        }
        /// <summary>
        /// Waits for printer finnished.
        /// Will poll every 50 ms until status turns to idle
        /// </summary>
        /// <returns>A task telling whether the printer was in an error state.</returns>
        private static Task<bool> WaitInternal()
        {
            var tcs = new TaskCompletionSource<bool>();
            
            var fLogicalName = LogicalName;
            PosExplorer posExplorer = new PosExplorer();
            DeviceInfo deviceInfo = posExplorer.GetDevice(DeviceType.PosPrinter, fLogicalName);
            PosPrinter printer = (PosPrinter)posExplorer.CreateInstance(deviceInfo);
            printer.Open();
            try
            {
                // If the claim fails within 1000 ms, the device is closed and the exception
                // propagates out through PrintReport, because nothing retries it.
                printer.Claim(1000);
            }
            catch (PosControlException)
            {
                // Not claimed, so only closed.
                printer.Close();
                throw;
            }

            Enable(printer);
            printer.FlagWhenIdle = true;

            bool wasInErrorStateDuringTask = false;
            // The first tick comes after 1000 ms and later ticks every 50 ms on thread-pool
            // threads; the TaskCompletionSource is passed as state and also serves as the lock.
            m_WaitCallbackTimer = new Timer((state) =>
            {
                // While paper is out or the cover is open, a tick only records the error and skips
                // the idle check; the flag is never cleared, so this wait reports true.
                if ((printer.CapRecEmptySensor && printer.RecEmpty) || (printer.CapCoverSensor && printer.CoverOpen))
                {
                    wasInErrorStateDuringTask = true;
                    return;
                }
      
                // Waits while the printer is still busy. The device is disabled right below, and
                // overlapping ticks take turns, so this block runs at most once per wait.
                lock (state)
                {
                    if (printer.DeviceEnabled && printer.State == ControlState.Idle)
                    {
                        printer.DeviceEnabled = false;
                        printer.Release();
                        printer.Close();

                        ((TaskCompletionSource<bool>)state).SetResult(wasInErrorStateDuringTask);
                        m_WaitCallbackTimer.Dispose();
                        m_WaitCallbackTimer = null;
                    }
                }
            }, tcs, 1000, 50);

            return tcs.Task;
        }

        private static void WaitForPrinterFinnished()
        {
            // Starts as true so that at least one wait runs.
            var wasInErrorStateInLoop = true;
            while (wasInErrorStateInLoop)
            {
                // Blocks the caller on the task. Example: paper runs out during the first wait and
                // is refilled, so the first wait returns true; after the one-second pause a fresh
                // wait claims the device again, returns false, and the loop ends.
                wasInErrorStateInLoop = WaitInternal().Result;
                if (wasInErrorStateInLoop)
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }
        }
        #endregion
    }
}
