/*
 * Stand-in for Microsoft.PointOfService (POS for .NET and its devices), not the real library: a
 * plain simulated cash drawer and receipt printer with only the members PosHardwareOperations
 * calls. Any non-empty logical name finds a device. The simulated drawer shuts itself a few
 * seconds after it opened, as a cashier would; the printer is always idle, with paper and a closed
 * cover.
 */
using System;
using System.Threading;

namespace Microsoft.PointOfService
{
    public enum DeviceType
    {
        CashDrawer,
        PosPrinter
    }

    public class DeviceInfo
    {
        public DeviceInfo(DeviceType type)
        {
            Type = type;
        }

        public DeviceType Type { get; private set; }
    }

    public class PosExplorer
    {
        public DeviceInfo GetDevice(DeviceType type, string logicalName)
        {
            return String.IsNullOrEmpty(logicalName) ? null : new DeviceInfo(type);
        }

        public PosCommon CreateInstance(DeviceInfo device)
        {
            if (device == null) throw new ArgumentNullException("device");
            if (device.Type == DeviceType.CashDrawer) return new CashDrawer();
            return new PosPrinter();
        }
    }

    public enum ControlState
    {
        Closed,
        Idle
    }

    public class PosControlException : Exception
    {
        public PosControlException(string message) : base(message) { }
    }

    public class StatusUpdateEventArgs : EventArgs
    {
        public StatusUpdateEventArgs(int status)
        {
            Status = status;
        }

        public int Status { get; private set; }
    }

    public delegate void StatusUpdateEventHandler(object sender, StatusUpdateEventArgs e);

    public abstract class PosCommon
    {
        private bool m_Opened;
        private bool m_Enabled;

        public bool Claimed { get; private set; }

        public ControlState State
        {
            get { return m_Opened ? ControlState.Idle : ControlState.Closed; }
        }

        public void Open()
        {
            m_Opened = true;
        }

        /// <summary>
        /// The timeout is ignored and the claim succeeds at once on any open device, whereas the
        /// real Claim can wait up to that many milliseconds for another holder and then fail.
        /// </summary>
        public void Claim(int timeout)
        {
            if (!m_Opened) throw new PosControlException("Device is not open");
            Claimed = true;
        }

        public void Release()
        {
            m_Enabled = false;
            Claimed = false;
        }

        public void Close()
        {
            Release();
            m_Opened = false;
        }

        public bool DeviceEnabled
        {
            get { return m_Enabled; }
            set
            {
                if (!Claimed) throw new PosControlException("Device is not open and claimed");
                m_Enabled = value;
            }
        }
    }

    public class CashDrawer : PosCommon
    {
        private const int SHUTS_AFTER_MILLISECONDS = 3000;
        private readonly object m_Lock = new object();
        private Timer m_ShutTimer;

        public bool DrawerOpened { get; private set; }

        public event StatusUpdateEventHandler StatusUpdateEvent;

        public void OpenDrawer()
        {
            if (!DeviceEnabled) throw new PosControlException("Device is not enabled");
            SetDrawerOpened(true);
            m_ShutTimer = new Timer(state => SetDrawerOpened(false), null, SHUTS_AFTER_MILLISECONDS, Timeout.Infinite);
        }

        /// <summary>
        /// The beep arguments are ignored: this stub only blocks until its timer shuts the drawer,
        /// while the real method sounds a tone once the drawer has stayed open past beepTimeout.
        /// </summary>
        public void WaitForDrawerClose(int beepTimeout, int beepFrequency, int beepDuration, int beepDelay)
        {
            lock (m_Lock)
            {
                while (DrawerOpened) Monitor.Wait(m_Lock);
            }
        }

        private void SetDrawerOpened(bool opened)
        {
            // The status is reported before a waiter in WaitForDrawerClose is let go.
            lock (m_Lock)
            {
                DrawerOpened = opened;
                StatusUpdateEvent?.Invoke(this, new StatusUpdateEventArgs(opened ? 1 : 0));
                Monitor.PulseAll(m_Lock);
            }
        }
    }

    public class PosPrinter : PosCommon
    {
        public bool FlagWhenIdle { get; set; }
        public bool CapRecEmptySensor { get { return true; } }
        public bool RecEmpty { get { return false; } }
        public bool CapCoverSensor { get { return true; } }
        public bool CoverOpen { get { return false; } }
    }
}
