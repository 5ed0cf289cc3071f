/*
 * Hosts KNmVariaService over net.tcp for each test and points a new KNmVaria at it through
 * Set_Appserver. Since the service mostly answers with the text of the call it received, each
 * assertion checks how the bridge turned its arguments into WCF values and turned the answer back.
 * ErrorPathTests cover server faults, calls the bridge cannot make, and a restarted server, where
 * the bridge is expected to replay the last login before retrying. Printed swaps the process-wide
 * Console.Out, so tests running in parallel would capture each other's output; the assembly
 * attribute runs them one at a time.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNmVariaBD.Tests
{
    /// <summary>
    /// Each test hosts the server stand-in on its own port and connects a new KNmVaria to it, as a
    /// COM client does.
    /// </summary>
    public abstract class ServerTests : IDisposable
    {
        /// <summary>
        /// Shared by every test class instance. Interlocked.Increment returns the new value, so the
        /// first test listens on 18701, the next on 18702, and so on. xUnit creates one instance
        /// per test, so each test gets a port that no earlier host, aborted or not, is still
        /// holding.
        /// </summary>
        static int nextPort = 18700;
        protected readonly int port = System.Threading.Interlocked.Increment(ref nextPort);
        /// <summary>
        /// Not readonly because LoginThenRestartServer replaces it with a new host on the same
        /// port, and Dispose must abort that newer host.
        /// </summary>
        protected ServiceHost host;
        /// <summary>
        /// Field initializers run before the constructor body, so the bridge already exists when
        /// the constructor opens the host and calls Set_Appserver.
        /// </summary>
        protected readonly KNmVaria bridge = new KNmVaria();

        protected ServerTests()
        {
            host = KNmVariaService.Open(port);
            bridge.Set_Appserver("localhost", port.ToString());
        }

        /// <summary>
        /// Only the host is aborted here; a test that needs the bridge closed calls bridge.Dispose
        /// itself.
        /// </summary>
        public void Dispose()
        {
            host.Abort();
        }

        /// <summary>Runs the action and returns the lines that the stand-in printed meanwhile.</summary>
        protected static string Printed(Action action)
        {
            // The service runs in this process and prints through Console.WriteLine, so its
            // "received" lines land in the StringWriter. The finally block restores the real
            // writer even when the action throws.
            TextWriter console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return printed.ToString();
        }
    }

    public class CallTests : ServerTests
    {
        [Fact]
        public void ProgramLogin_SendsTheUserAndReturnsTheServerAnswer()
        {
            object dataOut;
            string error;
            int result = bridge.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error);

            // The server returns 0 and an empty error for a non-empty user, and dataOut carries
            // its echo of the two-element array.
            Assert.Equal(0, result);
            Assert.Equal("", error);
            Assert.Equal(new object[] { "ProgramLogin({\"ana\",\"secret\"})" }, (object[])dataOut);
        }

        [Fact]
        public void ReadsThroughAProvider()
        {
            // parameters is DBNull.Value and CommandText is null. The expected echo shows them
            // arriving as {""} and "", and the test expects parameters to come back as an empty
            // string.
            object parameters = DBNull.Value, owner = "o";
            int recsOut;
            object records = bridge.AS_GetRecords("dsp", 5, out recsOut, 1, null, ref parameters, ref owner);
            Assert.Equal("AS_GetRecords(\"dsp\",5,1,\"\",{\"\"},\"o\")", records);
            Assert.Equal(5, recsOut);
            Assert.Equal("", parameters);

            // A real array passes through unchanged as {7,"x"}, yet parameters still comes back as
            // "".
            parameters = new object[] { 7, "x" };
            records = bridge.AS_GetRecords("dsp", -1, out recsOut, 0, "SELECT", ref parameters, ref owner);
            Assert.Equal("AS_GetRecords(\"dsp\",-1,0,\"SELECT\",{7,\"x\"},\"o\")", records);
            Assert.Equal("", parameters);

            Assert.Equal("AS_GetParams(\"dsp\",\"o\")", bridge.AS_GetParams("dsp", ref owner));
            Assert.Equal("AS_GetProviderNames()", bridge.AS_GetProviderNames());
            Assert.Equal("AS_DataRequest(\"dsp\",{\"\"})", bridge.AS_DataRequest("dsp", DBNull.Value));
            Assert.Equal("AS_RowRequest(\"dsp\",\"row\",2,\"o\")", bridge.AS_RowRequest("dsp", "row", 2, ref owner));
        }

        [Fact]
        public void WritesThroughAProvider()
        {
            object owner = "o";
            int errorCount;
            // The server returns Delta and copies MaxErrors into ErrorCount, so bytes {1,2} come
            // back equal and 3 in gives 3 out. A null Delta comes back as DBNull.Value.
            Assert.Equal(new byte[] { 1, 2 }, bridge.AS_ApplyUpdates("dsp", new byte[] { 1, 2 }, 3, out errorCount, ref owner));
            Assert.Equal(3, errorCount);
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("dsp", null, 0, out errorCount, ref owner));

            // The server writes its echo of the call into Params, so after the call parameters
            // holds that text, with 7 shown as it was sent.
            object parameters = 7;
            bridge.AS_Execute("dsp", "DELETE", ref parameters, ref owner);
            Assert.Equal("AS_Execute(\"dsp\",\"DELETE\",7,\"o\")", parameters);
        }

        [Fact]
        public void EjecutarSQL_ReturnsResultRowsAndErrorText()
        {
            object dataOut;
            string error;
            // The server returns the number of elements sent, which is 2 here.
            Assert.Equal(2, bridge.EjecutarSQL(new object[] { "SELECT 1", 9 }, out dataOut, out error));
            Assert.Equal(new object[] { "EjecutarSQL({\"SELECT 1\",9})" }, (object[])dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void Generic_SendsDBNullAsOneEmptyString()
        {
            object dataOut;
            // Generic returns pDataIN.Length, so 1 shows that DBNull became a one-element array,
            // and the echo shows that this element is "".
            Assert.Equal(1, bridge.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "Generic({\"\"})" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServerTime()
        {
            // One second of slack on each side of the call's own window.
            DateTime before = DateTime.Now;
            DateTime date = bridge.BuscarFechaServidor();
            Assert.InRange(date, before.AddSeconds(-1), DateTime.Now.AddSeconds(1));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsTheServerAnswer()
        {
            object dataOut;
            bridge.BuscarPathProgramaArreglo(new object[] { "P1" }, "p", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "BuscarPathProgramaArreglo({\"P1\"},\"p\",\"A\",\"ana\")" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServerResult()
        {
            // The server returns the array length: three elements give 3.
            Assert.Equal(3, bridge.GenerarRMT(new object[] { "2026", 12, "x" }));
        }

        [Fact]
        public void AsignaEmpresaAndActualizarSalidas_ReachTheServer()
        {
            // Both members return nothing, so the server's printed lines are the only sign that
            // the calls arrived.
            string printed = Printed(() =>
            {
                bridge.AsignaEmpresa(new object[] { 1, "E" });
                bridge.ActualizarSalidas("P1");
            });
            Assert.Contains("received AsignaEmpresa({1,\"E\"})", printed);
            Assert.Contains("received ActualizarSalidas(\"P1\")", printed);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            // After Dispose, any further call is expected to fail as a COMException.
            bridge.Dispose();
            Assert.Throws<COMException>(() => bridge.GenerarRMT(new object[] { 1 }));
        }
    }

    public class ErrorPathTests : ServerTests
    {
        [Fact]
        public void ServerFault_ReachesTheCallerWithTheServerText()
        {
            object dataOut;
            string error;
            // Require throws a FaultException, and the host sends fault texts to the caller. The
            // bridge is expected to pass that text on unchanged as the COMException message.
            var e = Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("SQL text is empty", e.Message);
        }

        [Fact]
        public void CallBeforeSetAppserverOrWithoutAnArray_NamesTheException()
        {
            // A KNmVaria without Set_Appserver, and a string where an array is expected, both fail
            // with the .NET exception type named in the message.
            var e = Assert.Throws<COMException>(() => new KNmVaria().GenerarRMT(new object[] { 1 }));
            Assert.Contains("System.NullReferenceException", e.Message);

            e = Assert.Throws<COMException>(() => bridge.GenerarRMT("x"));
            Assert.Contains("System.InvalidCastException", e.Message);
        }

        /// <summary>
        /// The login gives the bridge something to replay. Aborting the host then leaves the
        /// bridge's channel dead, and the new host on the same port is stored in the field so
        /// Dispose aborts it.
        /// </summary>
        void LoginThenRestartServer(string user)
        {
            object dataOut;
            string error;
            bridge.ProgramLogin(new object[] { user }, out dataOut, out error);
            host.Abort();
            host = KNmVariaService.Open(port);
        }

        [Fact]
        public void AfterTheServerDrops_TheLoginIsReplayedAndTheCallRetried()
        {
            LoginThenRestartServer("ana");
            object dataOut = null;
            string error = null;
            int result = 0;
            // The captured "received ProgramLogin" line shows the login was replayed against the
            // new host before EjecutarSQL was retried. The result 1 is the length of the
            // one-element array.
            string printed = Printed(() => result = bridge.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));

            Assert.Equal(1, result);
            Assert.Equal(new object[] { "EjecutarSQL({\"SELECT 1\"})" }, (object[])dataOut);
            Assert.Contains("received ProgramLogin({\"ana\"})", printed);
        }

        [Fact]
        public void AfterTheServerDrops_ARefusedLoginGivesTheServerText()
        {
            // With an empty user the replayed login is refused with code 1. The test expects the
            // refusal text, not a result from EjecutarSQL.
            LoginThenRestartServer("");
            object dataOut;
            string error;
            var e = Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal("ProgramLogin: the user is empty", e.Message);
        }

        [Fact]
        public void ProgramLogin_WhenTheServerHasGone_ReturnsZeroWithTheError()
        {
            object dataOut;
            string error;
            // Unlike the other members, ProgramLogin on a dead server does not throw: it returns
            // 0, sets dataOut to 0 and puts a non-empty text in error.
            bridge.ProgramLogin(new object[] { "ana" }, out dataOut, out error);
            host.Abort();
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.False(string.IsNullOrEmpty(error));
        }
    }
}
