using System;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace KNmVariaBD.Tests
{
    public class KNmVariaTests : IDisposable
    {
        static int nextPort = 18700;
        readonly int port = System.Threading.Interlocked.Increment(ref nextPort);
        ServiceHost host;
        readonly KNmVaria bridge = new KNmVaria();

        public KNmVariaTests()
        {
            host = KNmVariaService.Open(port);
            bridge.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            host.Abort();
        }

        [Fact]
        public void ProgramLogin_SendsTheUserAndReturnsTheServerAnswer()
        {
            object dataOut;
            string error;
            int result = bridge.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error);

            Assert.Equal(0, result);
            Assert.Equal("", error);
            Assert.Equal(new object[] { "ProgramLogin({\"ana\",\"secret\"})" }, (object[])dataOut);
        }
    }
}
