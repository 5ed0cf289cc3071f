/*
 * Exposes a remote application-server service to COM clients. Each call is forwarded over one
 * stored WCF channel, and COM variants are converted to and from the object arrays the contract
 * expects. A client must call Set_Appserver and then ProgramLogin before any other call, because
 * those two fill the fields that InicializaServer later uses to rebuild the channel and log in
 * again. Error handling differs by method: some retry on communication errors only, some also
 * retry on timeouts, and the rest turn every failure into a COMException, often replacing the
 * original text with the fixed inactivity message held in Message. Dispose closes or aborts the
 * channel depending on its state.
 */
using System;
using Midas;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;

namespace KNmVariaBD
{
    /// <summary>
    /// COM-visible bridge over a WCF channel. Every call is forwarded, and WCF exceptions are
    /// turned into COMException for the COM client. On CommunicationException or
    /// TimeoutException, some calls reconnect through InicializaServer and retry once. The retry is
    /// not wrapped, so a second failure reaches COM as a raw .NET exception.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("983C6277-18F1-4F6F-9532-5C0CEE528597")]
    [ProgId("KNmVariaBD.KNmVaria")]
    public class KNmVaria : IKNmVaria, IAppServer, IDisposable
    {
        /// <summary>
        /// The one live channel that every call uses. Set_Appserver replaces it, and each
        /// forwarding method reads the field at call time, so a retry after InicializaServer goes
        /// over the new channel.
        /// </summary>
        ServiceReference.IKNmVariaWCF channel;

        /// <summary>
        /// Fixed inactivity text that replaces the exception message for many communication and
        /// timeout failures. Where it is appended with no separator, the COM message is the
        /// exception type name run straight into this text.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";           
        /// <summary>
        /// Login input, output and error text from the latest ProgramLogin call. InicializaServer
        /// keeps them so it can replay that login on a rebuilt channel.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;

        /// <summary>
        /// Endpoint values from the latest Set_Appserver call. InicializaServer passes them back in
        /// when it rebuilds the channel.
        /// </summary>
        string g_host;
        string g_port;

        public KNmVaria()
        {
            
        }

        #region Inicializar Variables

        /// <summary>
        /// Rebuilds the channel from the saved endpoint values and replays the last login. A login
        /// result of 1, or a login that could not reach the server, is treated as failure and
        /// raised with the error text. This needs an earlier Set_Appserver and ProgramLogin;
        /// otherwise the saved values are null.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // ProgramLogin turns communication and timeout errors into a return of 0 with
            // p_data_out set to 0 in place of the server's array.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            {
                // InicializaServer runs inside the callers' catch clauses, so this exception
                // leaves the caller directly; the later catch clauses of that same try never see
                // it.
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Creates a new channel on every call. The previous channel is aborted first, as it may
        /// be the one that has just failed.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            // On the first call the field is still null, so there is nothing to abort. The cast
            // assumes the channel object also implements IClientChannel.
            if (channel != null)
            {
                ((IClientChannel)channel).Abort();
            }
            // The contract requires a session, so the new channel starts a new server session, and
            // InicializaServer replays the login on it.
            channel = new ServiceWrapper<KNmVariaBD.ServiceReference.IKNmVariaWCF>(host, port).Channel;            
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
            
        }

        #endregion

        #region IKNmVaria

        #region APPSERVER

        /// <summary>
        /// Retries once after reconnecting, on communication errors and on timeouts. FaultException
        /// is caught first because it derives from CommunicationException; if the order were
        /// reversed, a fault reported by the server would trigger a reconnect and a second call
        /// instead of reaching the client as an error.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object obj;
                obj = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop passes to the
                // client as a null variant rather than an empty one.
                if (obj == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return obj;
                }
            }
            catch (System.ServiceModel.FaultException e)
            {
                 throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                object obj;
                obj = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return obj;
                }
            }
            catch (System.TimeoutException e)
            {
                InicializaServer();
                object obj;
                obj = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return obj;
                }
            }
            catch (Exception e)
            {
                // Any other exception, such as an invalid cast inside the call, is reported as its
                // full type name followed directly by its message, with no separator.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Normalises the COM arguments before the call, then retries once after reconnecting on
        /// communication errors or timeouts, reusing the normalised arguments.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A COM client may pass a null string, but the remote call always receives a string,
            // with null replaced by an empty one.
            if (CommandText == null)
            {
                CommandText = "";
            }


            if (Params == System.DBNull.Value)
            {
                Params = "";
            }

            // Worked cases: a Params of DBNull was turned into "" above and, not being an array,
            // is wrapped as {""}; an array such as {5, "x"} goes through unchanged; a single value
            // 7 becomes {7}.
            object[] paramarr;
            if (Params is System.Object[] && !(Params == System.DBNull.Value))
                paramarr = (object[])Params;
            else
            {
                paramarr = new object[1];
                paramarr[0] = Params;
            }
            
            try
            {
                object obj;
                obj = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramarr, ref OwnerData);
                // The caller's Params is reset to "" after the call, so whatever the server wrote
                // back into paramarr is not handed back to the COM client.
                Params = "";
                return obj;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                object obj;
                obj = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramarr, ref OwnerData);
                Params ="";
                return obj;
            }
            catch (System.TimeoutException e)
            {
                InicializaServer();
                object obj;
                obj = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramarr, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data is cast to object[] before the try block, so a non-array value raises
        /// InvalidCastException directly instead of a COMException. DBNull becomes {""}. Only
        /// communication errors lead to a reconnect and retry; a timeout becomes a COMException
        /// carrying the type name and the inactivity text.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] paramarr;
            if (!(Data == System.DBNull.Value))
                paramarr = (object[])Data;
            else
            {
                paramarr = new object[1];
                paramarr[0] = "";
            }

            try
            {
                return channel.AS_DataRequest(ProviderName, paramarr);

            }
            catch (System.ServiceModel.FaultException e )
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return channel.AS_DataRequest(ProviderName, paramarr);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }
        /// <summary>
        /// Reconnects and retries once only on communication errors. A timeout is not retried and
        /// reports the type name with the inactivity text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return channel.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return channel.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as AS_GetProviderNames. A communication error leads to a
        /// reconnect and one retry that passes the same OwnerData reference; a timeout is not
        /// retried.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries once only on communication errors, sending the same Row and
        /// OwnerData again; a timeout is reported with the inactivity text.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never reconnects. A communication error becomes a COMException carrying only the
        /// original message, and a timeout becomes one with the type name and the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                channel.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        #region UNOEE

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so even a login that then fails becomes the
                // one InicializaServer replays later.
                g_data_in = p_data_in;
                object[] pDataOut;
                // The cast runs inside the try. A non-array input therefore ends in the final
                // catch, as a COMException with only the message and without the type name that
                // other methods prepend.
                int result = channel.ProgramLogin((object[])p_data_in, out pDataOut, out p_txtError);
                p_data_out = pDataOut;
                return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // p_txtError carries the exception's own message here, and InicializaServer uses
                // that text for the COMException it raises.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        /// <summary>
        /// Never retries. A DBNull input becomes {""} and an array input is passed as is. Any other
        /// value fails the cast, which sits before the try block, so that failure is not converted
        /// to a COMException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataIn;

            if (pDataIN == System.DBNull.Value)
            {
                pDataIn = new object[1];
                pDataIn[0] = "";
            }
            else
            {
                pDataIn = (object[])pDataIN;
            }

            try
            {
                object[] pDataOut;
                int result = channel.Generic(pDataIn, out pDataOut);

                pDataOUT = pDataOut;
                return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// No reconnect. Communication errors and timeouts both report the type name, two spaces
        /// and the inactivity text, and the original message is dropped.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return channel.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Maps failures the same way as BuscarFechaServidor: nothing is retried, and communication
        /// or timeout errors lose their original message.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                channel.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The cast of pArrPrograma is inside the try, so a non-array value ends as a COMException
        /// from the last catch. pDataOUT receives the server array only when the call succeeds.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOut;
                channel.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the server's integer unchanged. Failures are mapped as in BuscarFechaServidor,
        /// with no retry.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return channel.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }            
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// A non-array pDataIN fails the cast inside the try and is reported through the final
        /// catch with its type name.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                channel.AsignaEmpresa((object[])pDataIN);

            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries once on communication errors and on timeouts. The retry casts
        /// pDataIN again and returns the result, output array and error text of the second call.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOut;
                int result = channel.EjecutarSQL((object[])pDataIN, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                object[] pDataOut;
                int result = channel.EjecutarSQL((object[])pDataIN, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return result;
            }
            catch (System.TimeoutException e)
            {
                InicializaServer();
                object[] pDataOut;
                int result = channel.EjecutarSQL((object[])pDataIN, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return result;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

        #endregion

        #region IDisposable Members

        /// <summary>
        /// In WCF, Close throws on a faulted channel, so a faulted channel is aborted instead; an
        /// open channel is closed so its session can end normally. The field keeps its reference
        /// after disposal.
        /// </summary>
        public void Dispose()
        {
            if (channel != null)
            {
                if (((IClientChannel)channel).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)channel).Abort();
                }
                else
                {
                    ((IClientChannel)channel).Close();
                }
            }
        }

        #endregion
    }
}
