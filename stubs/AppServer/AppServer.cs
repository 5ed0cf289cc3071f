// Stand-in for the application server that KNmVaria calls. It is not the business server: it has
// no database and no business rules. Each answer is computed from what the call sent, mostly the
// call written back as text, so that a caller sees that its input came through.
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using KNmVariaBD.ServiceReference;

namespace AppServer
{
    public class KNmVariaService : IKNmVariaWCF
    {
        /// <summary>
        /// Hosts this service at net.tcp://localhost:port/IKNmVariaWCF, with fault texts sent to
        /// the caller.
        /// </summary>
        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(KNmVariaService));
            host.AddServiceEndpoint(typeof(IKNmVariaWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/" + nameof(IKNmVariaWCF));
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Open(int.Parse(args[0]));
            Console.WriteLine("listening on " + host.Description.Endpoints[0].Address);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        /// <summary>Prints the call and returns it as text, such as AS_GetParams("p","o").</summary>
        static string Received(string operation, params object[] args)
        {
            string call = operation + "(" + string.Join(",", args.Select(Text)) + ")";
            Console.WriteLine("received " + call);
            return call;
        }

        static string Text(object value)
        {
            if (value is object[] items) return "{" + string.Join(",", items.Select(Text)) + "}";
            if (value is byte[] bytes) return "byte[" + bytes.Length + "]";
            if (value is string text) return "\"" + text + "\"";
            return value == null ? "null" : value.ToString();
        }

        static void Require(string value, string what)
        {
            if (string.IsNullOrEmpty(value)) throw new FaultException(what + " is empty");
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Received(nameof(AS_ApplyUpdates), ProviderName, Delta, MaxErrors, OwnerData);
            Require(ProviderName, "ProviderName");
            ErrorCount = MaxErrors;
            return Delta;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string call = Received(nameof(AS_GetRecords), ProviderName, Count, Options, CommandText, Params, OwnerData);
            Require(ProviderName, "ProviderName");
            RecsOut = Count;
            return call;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            string call = Received(nameof(AS_DataRequest), ProviderName, Data);
            Require(ProviderName, "ProviderName");
            return call;
        }

        public object AS_GetProviderNames()
        {
            return Received(nameof(AS_GetProviderNames));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            string call = Received(nameof(AS_GetParams), ProviderName, OwnerData);
            Require(ProviderName, "ProviderName");
            return call;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string call = Received(nameof(AS_RowRequest), ProviderName, Row, RequestType, OwnerData);
            Require(ProviderName, "ProviderName");
            return call;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            string call = Received(nameof(AS_Execute), ProviderName, CommandText, Params, OwnerData);
            Require(ProviderName, "ProviderName");
            Require(CommandText, "CommandText");
            Params = call;
        }

        /// <summary>Refuses (1) a login whose user, the first element, is empty.</summary>
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[] { Received(nameof(ProgramLogin), (object)pDataIN) };
            bool noUser = string.IsNullOrEmpty(Convert.ToString(pDataIN.FirstOrDefault()));
            pStError = noUser ? "ProgramLogin: the user is empty" : "";
            return noUser ? 1 : 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Received(nameof(Generic), (object)pDataIN) };
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Received(nameof(BuscarFechaServidor));
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Received(nameof(ActualizarSalidas), pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Received(nameof(BuscarPathProgramaArreglo), pArrPrograma, pStParams, pStTipUsua, pStCodUsua) };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Received(nameof(GenerarRMT), (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Received(nameof(AsignaEmpresa), (object)pDataIN);
        }

        /// <summary>The SQL text is the first element; the result counts the elements sent.</summary>
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[] { Received(nameof(EjecutarSQL), (object)pDataIN) };
            Require(Convert.ToString(pDataIN.FirstOrDefault()), "SQL text");
            pStError = "";
            return pDataIN.Length;
        }
    }
}
