// Does the part of a COM client: creates KNmVaria as CreateObject("KNmVariaBD.KNmVaria") would,
// and calls each member once. Usage: Example HOST PORT
using System;
using System.Runtime.InteropServices;
using KNmVariaBD;

namespace Example
{
    /// <summary>
    /// Runs each member of KNmVaria once against the server at HOST PORT and prints one line per
    /// member.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            // args[0] and args[1] must both be present; otherwise the program stops with
            // IndexOutOfRangeException before any call.
            var varia = new KNmVaria();
            varia.Set_Appserver(args[0], args[1]);

            Call("ProgramLogin", () =>
            {
                int result = varia.ProgramLogin(new object[] { "ADMIN", "clave" }, out object dataOut, out string error);
                return Show(result, dataOut, error);
            });
            // DBNull.Value stands where an array is expected; the tests expect the bridge to send
            // it as a one-element array holding "".
            Call("Generic", () => Show(varia.Generic(DBNull.Value, out object dataOut), dataOut));
            Call("BuscarFechaServidor", () => Show(varia.BuscarFechaServidor()));
            // ActualizarSalidas and AsignaEmpresa return nothing, so their lambdas return "done"
            // to fit Func<string>.
            Call("ActualizarSalidas", () => { varia.ActualizarSalidas("NMPROG01"); return "done"; });
            Call("BuscarPathProgramaArreglo", () =>
            {
                varia.BuscarPathProgramaArreglo(new object[] { "NMPROG01", "NMPROG02" }, "", "A", "ADMIN", out object dataOut);
                return Show(dataOut);
            });
            Call("GenerarRMT", () => Show(varia.GenerarRMT(new object[] { "2026", 12 })));
            Call("AsignaEmpresa", () => { varia.AsignaEmpresa(new object[] { 1, "EMPRESA UNO" }); return "done"; });
            Call("EjecutarSQL", () =>
            {
                int result = varia.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM NM_CONTR", 0 }, out object dataOut, out string error);
                return Show(result, dataOut, error);
            });

            // One owner variable is passed by ref to each AS_ call, so whatever a call writes back
            // into it is what the next call sends.
            object owner = null;
            Call("AS_GetProviderNames", () => Show(varia.AS_GetProviderNames()));
            Call("AS_GetParams", () => Show(varia.AS_GetParams("dspEmpleados", ref owner)));
            Call("AS_GetRecords", () =>
            {
                // parameters is passed by ref, so Show prints the value the call left in it, not
                // DBNull.
                object parameters = DBNull.Value;
                object records = varia.AS_GetRecords("dspEmpleados", -1, out int recsOut, 0, null, ref parameters, ref owner);
                return Show(records, recsOut, parameters);
            });
            Call("AS_DataRequest", () => Show(varia.AS_DataRequest("dspEmpleados", DBNull.Value)));
            Call("AS_RowRequest", () => Show(varia.AS_RowRequest("dspEmpleados", new byte[] { 1, 2, 3 }, 1, ref owner)));
            Call("AS_ApplyUpdates", () =>
            {
                object result = varia.AS_ApplyUpdates("dspEmpleados", new byte[] { 4, 5, 6, 7 }, 0, out int errorCount, ref owner);
                return Show(result, errorCount);
            });
            Call("AS_Execute", () =>
            {
                object parameters = "10";
                varia.AS_Execute("dspEmpleados", "DELETE FROM NM_TEMP WHERE COD_EMPL = :1", ref parameters, ref owner);
                return Show(parameters);
            });

            // Closes the bridge once every member has been tried. The tests expect any call after
            // this to throw COMException.
            varia.Dispose();
        }

        /// <summary>
        /// Only COMException is caught and printed, so one failing member does not stop the rest;
        /// any other exception ends the program.
        /// </summary>
        static void Call(string name, Func<string> call)
        {
            try
            {
                Console.WriteLine(name + ": " + call());
            }
            catch (COMException e)
            {
                Console.WriteLine(name + ": COMException: " + e.Message);
            }
        }

        /// <summary>
        /// Joins the values with " | ". A nested object[] is shown recursively in braces, a byte[]
        /// as hex pairs, and anything else through Convert.ToString, which turns null into "". For
        /// example, Show(1, new object[] { "a", new byte[] { 4, 5 } }) gives "1 | {a | 04-05}".
        /// </summary>
        static string Show(params object[] values)
        {
            return string.Join(" | ", Array.ConvertAll(values, value =>
                value is object[] items ? "{" + Show(items) + "}" :
                value is byte[] bytes ? BitConverter.ToString(bytes) :
                Convert.ToString(value)));
        }
    }
}
