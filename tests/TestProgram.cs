using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Threading;
using System.Windows.Forms;
using PosHardwareServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PosHardware.Tests
{
    /// <summary>
    /// The program as Program.Main runs it: MainForm in a message loop on an STA thread, closed
    /// through the window.
    /// </summary>
    public sealed class RunningProgram : IDisposable
    {
        public static readonly string DrawerName = ConfigurationManager.AppSettings["CashDrawerLogicalName"];

        /// <summary>
        /// The printer stand-in's folder for the configured PrinterName.
        /// </summary>
        public static string PrinterFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), ConfigurationManager.AppSettings["PrinterName"])).FullName;
        }

        private readonly Thread m_Thread;
        private MainForm m_Form;

        public RunningProgram()
        {
            var shown = new ManualResetEventSlim();
            m_Thread = new Thread(() =>
            {
                m_Form = new MainForm();
                m_Form.Shown += (sender, e) => shown.Set();
                Application.Run(m_Form);
            });
            m_Thread.SetApartmentState(ApartmentState.STA);
            m_Thread.Start();
            Assert.True(shown.Wait(TimeSpan.FromSeconds(30)), "MainForm was not shown");
        }

        public void Dispose()
        {
            m_Form.Invoke(new Action(m_Form.Close));
            m_Thread.Join();
        }
    }

    /// <summary>
    /// A point-of-sale client of the service at the address in the program's config.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public sealed class PosClient : IPosHardwareServiceCallback, IDisposable
    {
        public static readonly string Address =
            ((ServicesSection)ConfigurationManager.GetSection("system.serviceModel/services")).Services[0].Endpoints[0].Address.ToString();

        public readonly BlockingCollection<CashDrawerState> Notifications = new BlockingCollection<CashDrawerState>();
        public readonly IPosHardwareService Service;

        public PosClient()
        {
            Service = new DuplexChannelFactory<IPosHardwareService>(new InstanceContext(this),
                new NetTcpBinding(SecurityMode.None), new EndpointAddress(Address)).CreateChannel();
        }

        public void NotifyCashDrawerStateChanged(CashDrawerState state)
        {
            Notifications.Add(state);
        }

        public CashDrawerState NextNotification()
        {
            CashDrawerState state;
            Assert.True(Notifications.TryTake(out state, TimeSpan.FromSeconds(10)), "no notification");
            return state;
        }

        /// <summary>
        /// Ends the session and waits until the service has logged the loss, so that no later
        /// drawer event finds this client's callback channel half closed.
        /// </summary>
        public void Dispose()
        {
            int logLength = LogFile.Read().Length;
            ((ICommunicationObject)Service).Abort();
            LogFile.WaitFor(":error:OMS:Mistet tilkobling med klient.", logLength);
        }
    }

    public static class LogFile
    {
        public static string Path
        {
            get { return System.IO.Path.Combine(Directory.GetCurrentDirectory(), "Logg", DateTime.Today.ToString("yyyy_MM_dd") + ".txt"); }
        }

        public static string Read()
        {
            if (!File.Exists(Path)) return "";
            using (var stream = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(stream).ReadToEnd();
        }

        /// <summary>
        /// Waits until the log file holds text that was not in it at the given length.
        /// </summary>
        public static void WaitFor(string text, int fromLength)
        {
            for (int i = 0; i < 100 && Read().IndexOf(text, fromLength, StringComparison.Ordinal) < 0; i++)
                Thread.Sleep(100);
            Assert.Contains(text, Read().Substring(fromLength));
        }
    }
}
