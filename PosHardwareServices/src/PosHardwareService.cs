/*
 * Serves the hardware contract over WCF. The constructor captures the calling client's operation
 * context and subscribes to the drawer's status events, which are forwarded as Open or Closed
 * through that client's callback channel. If the client's instance context faults or closes, the
 * stored context is cleared and later events are dropped. Each operation looks the drawer up by
 * the configured logical name, logs any failure and rethrows it. Dispose unsubscribes from the
 * drawer's events.
 */
using Logging;
using PosHardwareOperations;
using System;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.Threading;

namespace PosHardwareServices
{
    public class PosHardwareService : IPosHardwareService, IDisposable
    {
        private CashDrawer m_CashDrawer;
        /// <summary>
        /// Read from app settings for each instance, and passed to CashDrawer.GetInstance by every
        /// operation to reach the drawer.
        /// </summary>
        private string m_LogicalName = ConfigurationManager.AppSettings["CashDrawerLogicalName"];
        /// <summary>
        /// Set only in the constructor and cleared when the client is lost. It is never set again,
        /// so after a disconnect this instance forwards no more drawer events.
        /// </summary>
        private OperationContext m_Context;

        public PosHardwareService()
        {
            // Runs before subscribing, so the event handler already has a context to send
            // callbacks through.
            CaptureState();
            m_CashDrawer = CashDrawer.GetInstance(m_LogicalName);
            if (m_CashDrawer != null)
            {
                m_CashDrawer.CashDrawerStatusUpdate += CashDrawer_CashDrawerStatusUpdate;
                Thread.Sleep(1000);
            }
        }

        private void CaptureState()
        {
            if (m_Context == null)
            {
                m_Context = OperationContext.Current;
                // Faulting and closing both count as losing the client, and either one clears the
                // stored context.
                m_Context.InstanceContext.Faulted += OnClientConnectionLost;
                m_Context.InstanceContext.Closed += OnClientConnectionLost;
            }
        }

        private void OnClientConnectionLost(object sender, EventArgs e)
        {
            Logger.Error(LogSource.OMS, "Mistet tilkobling med klient.");
            m_Context = null;
        }

        private void CashDrawer_CashDrawerStatusUpdate(object sender, CashDrawerStatusUpdateEventArgs args)
        {
            // Events after the client is gone are dropped, not queued. Read once, as the loss of the
            // client clears it on another thread.
            var context = m_Context;
            if (context != null)
            {
                var callback = context.GetCallbackChannel<IPosHardwareServiceCallback>();
                // Any status other than Closed is reported as Open.
                var state = args.Status == PosHardwareOperations.CashDrawerStatus.Closed ? CashDrawerState.Closed : CashDrawerState.Open;
                callback.NotifyCashDrawerStateChanged(state);
            }
        }

        public CashDrawerState FetchCashDrawerSate()
        {
            try
            {
                // Looks the drawer up by name on every call instead of using the instance
                // subscribed to in the constructor. IsOpen being true maps to Open.
                return PosHardwareOperations.CashDrawer.GetInstance(m_LogicalName).IsOpen ? CashDrawerState.Open : CashDrawerState.Closed;
            }
            catch (Exception ex)
            {
                Logger.Error(LogSource.OMS, "Exception i PosHardwareService.FetchCashDrawerSate - Abort. Feilmelding: ", ex);
                throw;
            }
        }

        public void OpenCashDrawer()
        {
            try
            {
                Logger.Info(LogSource.OMS, "Åpner kasseskuff");
                PosHardwareOperations.CashDrawer.GetInstance(m_LogicalName).Open();
            }
            catch (Exception ex)
            {
                Logger.Error(LogSource.OMS, "Exception ved åpning av kasseskuff. - Feilmelding: ", ex);
                throw;
            }
        }

        public void PrintReport(Report report)
        {
            try
            {
                Logger.Info(LogSource.OMS, "Skriver rapport");
                // Report.Data is decoded from base64 before the drawer is disabled. Bad base64
                // throws here and is logged and rethrown below.
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(report.Data)))
                {
                    // The drawer is disabled only while printing, and enabled again even if printing
                    // throws.
                    PosHardwareOperations.CashDrawer.GetInstance(m_LogicalName).Enabled = false;
                    try
                    {
                        PrintService.PrintReport(stream);
                    }
                    finally
                    {
                        PosHardwareOperations.CashDrawer.GetInstance(m_LogicalName).Enabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogSource.OMS, "Exception ved utskrift av rapport. - Feilmelding: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Detaches the handler so the drawer no longer calls into this instance.
        /// </summary>
        public void Dispose()
        {
            if (m_CashDrawer != null)
            {
                m_CashDrawer.CashDrawerStatusUpdate -= CashDrawer_CashDrawerStatusUpdate;
            }
        }
    }
}
