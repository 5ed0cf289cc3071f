using System;
using System.Runtime.InteropServices;

namespace KNmVariaBD
{
    /// <summary>
    /// COM interface for the calls specific to this bridge. The data-provider calls come from
    /// IAppServer.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    [System.Runtime.InteropServices.GuidAttribute("21F4CA71-5E60-4E37-9587-8B7F9FB008F8")]
    public interface IKNmVaria
    {
        /// <summary>
        /// Must be called before any other member so that the channel exists. The arguments are
        /// passed unchanged to ServiceWrapper.
        /// </summary>
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Returns 0 rather than throwing when the server cannot be reached, with p_data_out set to
        /// 0. The reconnect logic treats that, and a return of 1, as failure.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
