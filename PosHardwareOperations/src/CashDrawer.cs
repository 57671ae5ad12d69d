/*
 * Wraps one UPOS cash drawer as a process-wide singleton. The constructor assigns LogicalName, and
 * that setter finds the device through PosExplorer, then opens, claims and enables it, and keeps
 * it in _drawer. Public members reach the device through GetDrawerInstance, which throws while no
 * device is held. Raw device status updates are converted to CashDrawerStatus and raised again as
 * CashDrawerStatusUpdate.
 */
using Logging;
using Microsoft.PointOfService;
using System;

namespace PosHardwareOperations
{
    /// <summary>
    /// Helper class for using the cash drawer
    /// </summary>
    public class CashDrawer
    {
        #region Constants
        private const string DEVICE_DISABLED_ERROR = "Kommunikasjon med kasseskuff er ikke opprettet";
        private const Int32 CASHDRAWER_STATUS_CLOSED = 0;
        /// <summary>
        /// Raw status code that means an opened drawer; Drawer_StatusUpdateEvent treats every other
        /// code as closed.
        /// </summary>
        private const Int32 CASHDRAWER_STATUS_OPENED = 1;
        #endregion

        #region Variables
        /// <summary>
        /// Holds the device once it is opened, claimed and enabled, or null when no device is held;
        /// it is set only after every setup step has succeeded.
        /// </summary>
        private Microsoft.PointOfService.CashDrawer _drawer;
        #endregion

        #region Singleton & instance variables
        /// <summary>
        /// Assigning the property rather than the field is what opens the device; _LogicalName is
        /// already String.Empty here, so any non-empty name opens it, while an empty name leaves
        /// _drawer null.
        /// </summary>
        private CashDrawer(String logicalName)
        {
            LogicalName = logicalName;
        }

        /// <summary>
        /// The logicalName argument is used only on the first call; later calls return the existing
        /// instance whatever name they pass, so switch devices by setting LogicalName instead.
        /// </summary>
        public static CashDrawer GetInstance(String logicalName)
        {
            if (m_Instance == null)
            {
                m_Instance = new CashDrawer(logicalName);
            }
            return m_Instance;
        }
        private static CashDrawer m_Instance = null;
        #endregion

        #region Member variables
        private String _LogicalName = String.Empty;
        #endregion


        #region Private Methods
        /// <summary>
        /// Returns the last used drawer
        /// </summary>
        /// <returns>An instance of used cash drawer</returns>
        /// <exception cref="InvalidOperationException">No drawer could be opened.</exception>
        private Microsoft.PointOfService.CashDrawer GetDrawerInstance()
        {
            if (_drawer == null)
            {
                throw new InvalidOperationException(DEVICE_DISABLED_ERROR);
            }
            return _drawer;
        }

        /// <summary>
        /// Opens a connection to a cash drawer using the given logicalName
        /// </summary>
        /// <param name="logicalName">logicalName for corresponding cash drawer</param>
        private void OpenConnectionToDevice(String logicalName)
        {
            try
            {
                PosExplorer posExplorer = new PosExplorer();
                DeviceInfo deviceInfo = posExplorer.GetDevice(DeviceType.CashDrawer, logicalName);
                Microsoft.PointOfService.CashDrawer drawer = (Microsoft.PointOfService.CashDrawer)posExplorer.CreateInstance(deviceInfo);
                OpenConnectionToDevice(drawer);
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so callers only see them later as
                // InvalidOperationException from GetDrawerInstance; an ArgumentNullException is
                // logged with a fixed message instead of the exception.
                if (e is ArgumentNullException)
                {
                    Logger.Error(LogSource.POS_Devices, "Exception i CashDrawer.OpenDevice - Abort. Feilmelding: Klarte ikke å finne logisk navn på kasseskuff");
                }
                else
                {
                    Logger.Error(LogSource.POS_Devices, "Exception i CashDrawer.OpenDevice - Abort. Feilmelding: ", e);
                }
            }

        }

        /// <summary>
        /// Opens the connection to device.
        /// </summary>
        /// <param name="drawer">Drawer.</param>
        private void OpenConnectionToDevice(Microsoft.PointOfService.CashDrawer drawer)
        {
            if (drawer != null)
            {
                try
                {
                    // Steps follow the UPOS order: Open, then Claim with a 1000 ms timeout for
                    // exclusive access, then enable.
                    drawer.Open();
                    drawer.Claim(1000);
                    drawer.DeviceEnabled = true;
                    drawer.StatusUpdateEvent += Drawer_StatusUpdateEvent;
                    _drawer = drawer;
                }
                catch (PosControlException ex)
                {
                    // Undoes whatever was acquired: it releases only if the claim succeeded, then
                    // closes, and leaves _drawer null.
                    Logger.Error(LogSource.POS_Devices, "PosControlException i CashDrawer.OpenDevice - Abort. Feilmelding: ", ex);
                    _drawer = null;
                    if (drawer.Claimed)
                    {
                        drawer.Release();
                    }
                    drawer.Close();
                }
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the logical name and opens the appropriate drawer.
        /// </summary>
        /// <value>The logical name of the cash drawer.</value>
        public String LogicalName
        {
            get { return _LogicalName; }
            set
            {
                // Assigning the current name does nothing; otherwise the held device is disabled,
                // released and closed, in reverse setup order, before the new one is opened.
                if (_LogicalName != value)
                {
                    if (_drawer != null)
                    {
                        _drawer.DeviceEnabled = false;
                        _drawer.Release();
                        _drawer.Close();
                        _drawer = null;
                    }

                    OpenConnectionToDevice(value);
                    // The name is stored even if opening failed, so assigning the same name again
                    // will not retry the open.
                    _LogicalName = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is open.
        /// </summary>
        /// <value><c>true</c> if this instance is open; otherwise, <c>false</c>.</value>
        public Boolean IsOpen
        {
            // Throws InvalidOperationException rather than returning false when no device is held.
            get { return GetDrawerInstance().DrawerOpened; }
        }

        public event CashDrawerStatusUpdateEventHandler CashDrawerStatusUpdate;
        #endregion

        /// <summary>
        /// Opens this instance.
        /// </summary>
        public void Open()
        {
            GetDrawerInstance().OpenDrawer();
        }

        /// <summary>
        /// Waits for cash drawer closed.
        /// </summary>
        public void WaitForCashDrawerClosed()
        {
            // Blocks the calling thread until the device reports the drawer closed; the four zeros
            // are the beep timeout, frequency, duration and delay of the standard call.
            GetDrawerInstance().WaitForDrawerClose(0, 0, 0, 0);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="CashDrawer"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public Boolean Enabled
        {
            get { return GetDrawerInstance().DeviceEnabled; }
            set
            {
                // Makes at most 11 attempts. Each of the first 10 PosControlException failures
                // sleeps 500 ms, about 5 seconds in all. The 11th failure is logged and the setter
                // returns without throwing. InvalidOperationException is not caught.
                for (int i = 0; i <= 10; i++)
                {
                    try
                    {
                        GetDrawerInstance().DeviceEnabled = value;
                    }
                    catch (PosControlException ex)
                    {
                        if (i < 10)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                        else
                        {
                            Logger.Error(LogSource.POS_Devices, "PosControlException i CashDrawer.Enabled - Abort. Feilmelding: ", ex);
                        }
                        continue;
                    }
                    break;
                }
            }
        }

        void Drawer_StatusUpdateEvent(object sender, StatusUpdateEventArgs e)
        {
            // Raw status 1 becomes Open; any other code, including 0, becomes Closed.
            CashDrawerStatus status = e.Status == CASHDRAWER_STATUS_OPENED ? CashDrawerStatus.Open : CashDrawerStatus.Closed;
            CashDrawerStatusUpdate?.Invoke(this, new CashDrawerStatusUpdateEventArgs() { Status = status });
        }
    }

    public class CashDrawerStatusUpdateEventArgs
    {
        public CashDrawerStatus Status { get; set; }
    }

    /// <summary>
    /// These values are the reverse of the raw device codes (0 closed, 1 opened), so raw statuses
    /// must be converted through Drawer_StatusUpdateEvent and not cast.
    /// </summary>
    public enum CashDrawerStatus
    {
        Open = 0,
        Closed = 1
    }

    public delegate void CashDrawerStatusUpdateEventHandler(object sender, CashDrawerStatusUpdateEventArgs args);
}
