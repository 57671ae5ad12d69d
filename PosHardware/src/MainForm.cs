/*
 * The program's main window. It starts logging to the file and the event log, then hosts
 * PosHardwareService as set up in the program's config. Closing it closes the service and shuts
 * logging down, so queued messages still reach their outputs.
 */
using System.ServiceModel;
using System.Windows.Forms;
using Logging;
using PosHardwareServices;

namespace PosHardware
{
    public class MainForm : Form
    {
        private readonly ServiceHost m_Host;

        public MainForm()
        {
            Logger.Init();
            FileLogger.Init();
            EventLogger.Init();

            // Opened here, so a failure reaches Program's unhandled-exception handlers.
            m_Host = new ServiceHost(typeof(PosHardwareService));
            m_Host.Open();
            EndpointAddress address = m_Host.Description.Endpoints[0].Address;
            Logger.Info(LogSource.PosHardware, "PosHardwareService lytter på " + address);

            Text = "PosHardware";
            Controls.Add(new Label { Dock = DockStyle.Fill, Text = "PosHardwareService: " + address });
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            m_Host.Close();
            Logger.Shutdown();
            FileLogger.Shutdown();
            EventLogger.Shutdown();
            base.OnFormClosed(e);
        }
    }
}
