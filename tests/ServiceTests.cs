/*
 * Tests the running program through a duplex WCF client. The simulated drawer reports Open and
 * then shuts itself about three seconds later, so most cases expect an Open notification followed
 * by a Closed one. ServiceTests share one running program as a class fixture and put back any
 * drawer setting they change; StartTests and ServiceFaultTests start a program of their own for
 * each case. Log text is awaited with LogFile.WaitFor from a length read beforehand, so only
 * output from the current case counts.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using PosHardwareOperations;
using PosHardwareServices;
using Xunit;

namespace PosHardware.Tests
{
    public class StartTests
    {
        [Fact]
        public void ProgramHostsServiceUntilWindowCloses()
        {
            int logLength = LogFile.Read().Length;
            // The client is disposed before the program, so its session ends while the service is
            // still up.
            using (new RunningProgram())
            using (var client = new PosClient())
                Assert.Equal(CashDrawerState.Closed, client.Service.FetchCashDrawerSate());

            // Logging was shut down after the service closed, so its last message is in the file.
            Assert.Contains("lytter på " + PosClient.Address, LogFile.Read().Substring(logLength));
            // Once the window has closed, nothing listens at the address, so a new client's call
            // must fail.
            Assert.ThrowsAny<Exception>(() => new PosClient().Service.FetchCashDrawerSate());
        }
    }

    public class ServiceTests : IClassFixture<RunningProgram>
    {
        [Fact]
        public void OpenCashDrawerOpensConfiguredDrawer()
        {
            int logLength = LogFile.Read().Length;
            using (var client = new PosClient())
            {
                client.Service.OpenCashDrawer();
                // The Open notification comes from the drawer's status event; the Closed one below
                // arrives only when the simulated drawer shuts itself.
                Assert.Equal(CashDrawerState.Open, client.NextNotification());
                // GetInstance with the configured name is expected to return the drawer that the
                // service has just opened.
                CashDrawer drawer = CashDrawer.GetInstance(RunningProgram.DrawerName);
                Assert.Equal(RunningProgram.DrawerName, drawer.LogicalName);
                Assert.True(drawer.IsOpen);
                LogFile.WaitFor(":info:OMS:Åpner kasseskuff", logLength);
                Assert.Equal(CashDrawerState.Closed, client.NextNotification());
            }
        }

        [Fact]
        public void FetchCashDrawerSateFollowsDrawer()
        {
            using (var client = new PosClient())
            {
                client.Service.OpenCashDrawer();
                Assert.Equal(CashDrawerState.Open, client.NextNotification());
                // Between the two notifications the drawer is still out, so the state fetched from
                // the service must be Open.
                Assert.Equal(CashDrawerState.Open, client.Service.FetchCashDrawerSate());
                Assert.Equal(CashDrawerState.Closed, client.NextNotification());
                Assert.Equal(CashDrawerState.Closed, client.Service.FetchCashDrawerSate());
            }
        }

        [Fact]
        public void ClientIsToldOfDrawerChangesUntilItIsGone()
        {
            // Not in a using block, because the client is disposed partway through and its queue
            // is checked afterwards.
            PosClient client = new PosClient();
            client.Service.OpenCashDrawer();
            Assert.Equal(CashDrawerState.Open, client.NextNotification());
            Assert.Equal(CashDrawerState.Closed, client.NextNotification());

            // Dispose waits until the service has logged the loss of the client.
            client.Dispose();
            using (var other = new PosClient())
            {
                other.Service.OpenCashDrawer();
                Assert.Equal(CashDrawerState.Open, other.NextNotification());
                Assert.Equal(CashDrawerState.Closed, other.NextNotification());
            }
            // NextNotification has already taken the first client's two states, so an empty queue
            // means it got nothing from the second client's drawer: the service no longer tells a
            // client that is gone.
            Assert.Empty(client.Notifications);
        }

        [Fact]
        public void PrintReportPrintsDocumentAndEnablesDrawer()
        {
            string folder = RunningProgram.PrinterFolder();
            string[] printed = Directory.GetFiles(folder);
            byte[] document = { 0x50, 0x4b, 0x03, 0x04, 0x00, 0xff, 0x10 };
            using (var client = new PosClient())
            {
                client.Service.PrintReport(new Report { Data = Convert.ToBase64String(document) });
                string file = Assert.Single(Directory.GetFiles(folder).Except(printed));
                Assert.Equal(document, File.ReadAllBytes(file));
                Assert.True(CashDrawer.GetInstance(RunningProgram.DrawerName).Enabled);
            }
        }

        [Fact]
        public void CashDrawerHelperWorksDirectly()
        {
            int logLength = LogFile.Read().Length;
            CashDrawer drawer = CashDrawer.GetInstance(RunningProgram.DrawerName);
            CashDrawerStatus? last = null;
            CashDrawerStatusUpdateEventHandler handler = (sender, args) => last = args.Status;
            drawer.CashDrawerStatusUpdate += handler;
            try
            {
                // The simulated explorer finds a device for any non-empty logical name, so the
                // drawer must still come up enabled under another name.
                drawer.LogicalName = "OtherDrawer";
                Assert.True(drawer.Enabled);
                drawer.Open();
                Assert.True(drawer.IsOpen);
                Assert.Equal(CashDrawerStatus.Open, last);
                // Blocks until the simulated drawer's timer shuts it, about three seconds.
                drawer.WaitForCashDrawerClosed();
                Assert.False(drawer.IsOpen);
                Assert.Equal(CashDrawerStatus.Closed, last);

                // With an empty name no device is found: the helper logs the failure, and a later
                // Open throws instead of opening.
                drawer.LogicalName = "";
                LogFile.WaitFor(":error:POS_Devices:Exception i CashDrawer.OpenDevice - Abort. Feilmelding: Klarte ikke å finne logisk navn på kasseskuff", logLength);
                Assert.Equal("Kommunikasjon med kasseskuff er ikke opprettet", Assert.Throws<InvalidOperationException>(() => drawer.Open()).Message);
            }
            finally
            {
                drawer.CashDrawerStatusUpdate -= handler;
                // The configured name is put back, because the other cases in the shared fixture
                // use the same drawer.
                drawer.LogicalName = RunningProgram.DrawerName;
            }
        }
    }

    /// <summary>
    /// Each case runs against its own start of the program: under Mono's WCF a session that
    /// faulted can keep its listener from taking later clients.
    /// </summary>
    public class ServiceFaultTests
    {
        [Fact]
        public void FetchCashDrawerSateFaultsWithoutDrawer()
        {
            int logLength = LogFile.Read().Length;
            using (new RunningProgram())
            {
                CashDrawer drawer = CashDrawer.GetInstance(RunningProgram.DrawerName);
                // The empty name makes the drawer unusable, so the service call faults; the
                // finally block restores the name for the program's next start.
                drawer.LogicalName = "";
                try
                {
                    using (var client = new PosClient())
                        Assert.Throws<FaultException>(() => client.Service.FetchCashDrawerSate());
                }
                finally
                {
                    drawer.LogicalName = RunningProgram.DrawerName;
                }
            }
            // The log is read after the program has closed, since logging shuts down with the
            // window and its messages have reached the file by then.
            LogFile.WaitFor("Klarte ikke å finne logisk navn på kasseskuff", logLength);
            LogFile.WaitFor(":error:OMS:Exception i PosHardwareService.FetchCashDrawerSate", logLength);
        }

        [Fact]
        public void PrintReportFaultsOnDataThatIsNotBase64()
        {
            string folder = RunningProgram.PrinterFolder();
            int printed = Directory.GetFiles(folder).Length;
            int logLength = LogFile.Read().Length;
            using (new RunningProgram())
            using (var client = new PosClient())
                Assert.Throws<FaultException>(() => client.Service.PrintReport(new Report { Data = "not base64!" }));
            LogFile.WaitFor(":error:OMS:Exception ved utskrift av rapport.", logLength);
            Assert.Equal(printed, Directory.GetFiles(folder).Length);
        }

        [Fact]
        public void PrintReportThatFailsLeavesDrawerEnabled()
        {
            // The printer stand-in cannot print while a file stands where its folder should be.
            string folder = RunningProgram.PrinterFolder();
            Directory.Move(folder, folder + ".moved");
            File.WriteAllText(folder, "");
            try
            {
                using (new RunningProgram())
                {
                    using (var client = new PosClient())
                        Assert.Throws<FaultException>(() => client.Service.PrintReport(new Report { Data = Convert.ToBase64String(new byte[] { 1 }) }));
                    // The drawer must be enabled even though printing failed.
                    Assert.True(CashDrawer.GetInstance(RunningProgram.DrawerName).Enabled);
                }
            }
            finally
            {
                File.Delete(folder);
                Directory.Move(folder + ".moved", folder);
            }
        }
    }
}
