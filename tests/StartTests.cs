using System;
using System.ServiceModel;
using System.Windows.Forms;
using PosHardware;
using PosHardwareServices;
using Xunit;

namespace PosHardware.Tests
{
    public class StartTests
    {
        class Callback : IPosHardwareServiceCallback
        {
            public void NotifyCashDrawerStateChanged(CashDrawerState state) { }
        }

        [Fact]
        public void ServiceAnswersAtConfiguredAddress()
        {
            var form = new MainForm();
            var factory = new DuplexChannelFactory<IPosHardwareService>(new InstanceContext(new Callback()),
                new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:8733/PosHardwareService");
            var client = factory.CreateChannel();
            Assert.Equal(CashDrawerState.Closed, client.FetchCashDrawerSate());
            ((ICommunicationObject)client).Abort();
            form.Close();
        }
    }
}
