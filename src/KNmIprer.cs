/*
 * Exposes a sessionful WCF service to COM clients. Each public method turns COM variant arguments
 * into object arrays, forwards them over one shared channel and reports every failure as a
 * COMException. Set_Appserver must run first to build the channel, then ProgramLogin. Together
 * they store the host, port and login input that InicializaServer replays when some calls hit a
 * CommunicationException, and those calls then retry once. Other calls report lost connections and
 * timeouts with a fixed re-login message instead, except AS_GetRecords, which also retries on
 * timeout, and ProgramLogin, which returns 0. FaultException is caught ahead of
 * CommunicationException, which it derives from, so service faults pass through with their own
 * text.
 */
namespace KNmIprerBD
{
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using KactusDiscovery;
    using KNmIprerBD.ServiceReference;

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmIprerBD.KNmIprer")]
    [Guid("768831C8-2191-416E-8919-1114F694439A")]
    public class KNmIprer : IKNmIprer, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The single channel every forwarding call uses. It is null until Set_Appserver runs, so
        /// an earlier call fails with a NullReferenceException inside its try, which the catch-all
        /// handler reports as a COMException.
        /// </summary>
        IKNmIprerWCF com;
        /// <summary>
        /// Appended to an exception's full type name when a call times out or loses its connection.
        /// The AS_ methods and Generic join them directly, as in "System.TimeoutException" followed
        /// by this text; BuscarFechaServidor and the methods after it put two spaces between.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Login input saved by ProgramLogin, plus the output and error text of the replayed login;
        /// InicializaServer uses g_Txterror as the exception text when that login returns 1.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;

        /// <summary>
        /// Last target given to Set_Appserver, reused by InicializaServer to rebuild the channel.
        /// </summary>
        string g_host;
        string g_port;

        //Inicializar el servidor en caso de falla en servidor
        private void InicializaServer()
        {
            // A new WCF channel starts a new session, since the contract requires sessions, so the
            // stored login input has to be sent again before the failed call is repeated.
            Set_Appserver(g_host, g_port);
            // Only a result of 1 stops the retry here. If the replayed login loses its connection,
            // ProgramLogin returns 0 and the caller goes on to repeat its own call.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);



        }


        /// <summary>
        /// Must be called first. Each call aborts the previous channel, replaces it and resets the
        /// reconnect target.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            // Abort ends the old channel at once, without the close handshake, which also works
            // when that channel is already faulted.
            if (com != null)
                ((IClientChannel)com).Abort();

            // Every IClientChannel cast in this class depends on the object returned here
            // implementing that interface.
            com = new ServiceWrapper<IKNmIprerWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Reconnects and retries once on communication failure; a failure in the retry is not caught
        /// and leaves the method as a raw WCF exception. A timeout is reported with the re-login
        /// message. A fault is passed on as-is.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value so the COM caller receives a null
                // variant rather than an empty one.
                return result == null ? DBNull.Value : result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects, logs in again and repeats the call, so ErrorCount and OwnerData come
                // from this second attempt.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch (TimeoutException e)
            {
                // Not sent again: the server may have applied the delta before the time ran out.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut,
                                    int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service receives an empty command rather than null.
            if (CommandText == null)
                CommandText = "";

            // DBNull is turned into an empty string, so the next step wraps it as the array {""}.
            if (Params is DBNull)
                Params = "";

            object[] p;
            // An existing object array is sent unchanged; any other value, for example 5, is
            // wrapped as the one-element array {5}.
            if (Params is object[])
                p = (object[])Params;
            else
            {
                p = new object[1];
                p[0] = Params;
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                // The caller's Params always comes back as an empty string. Whatever the service
                // writes into p is not copied back to it.
                Params = "";
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // Unlike the other AS_ calls, a timeout here also leads to reconnecting and
                // repeating the call. A failure in this repeat is not caught by the handlers
                // below.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] p;
            // This cast sits before the try, so a Data value that is not an object array raises
            // InvalidCastException directly instead of a COMException. A null Data passes the cast
            // and is sent as null.
            if (!(Data is DBNull))
                p = (object[])Data;
            else
            {
                p = new object[1];
                p[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Retried once on a rebuilt, logged-in channel; a timeout, by contrast, is
                // reported without a retry.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // This call has no arguments, so the retry is identical to the first attempt.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Same reconnect-once rule as AS_DataRequest, with OwnerData passed by reference
                // to the repeated call.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Same reconnect-once rule; RequestType and Row are sent again unchanged.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // No reconnect here: a lost connection is reported with the WCF message itself
                // rather than the re-login text.
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast, and kept even if this login fails, so InicializaServer
                // later replays exactly this input.
                g_data_in = p_data_in;
                // A value that is not an object array fails this cast and reaches the last
                // handler, which reports only the cast message, without the type name.
                object[] p_obj_data_in = (object[])p_data_in;
                object[] p_obj_data_out;
                int result;
                result = com.ProgramLogin(p_obj_data_in, out p_obj_data_out, out p_txtError);
                p_data_out = p_obj_data_out;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Connection problems and timeouts do not throw here. The caller gets 0 as the
                // result, a boxed 0 as the output and the exception text as the error.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] aDataIN;
            // DBNull input becomes {""}. The cast for any other value sits outside the try, so a
            // non-array input raises InvalidCastException that the handlers below never see.
            if (pDataIN is DBNull)
            {
                aDataIN = new object[1];
                aDataIN[0] = "";
            }
            else
                aDataIN = (object[])pDataIN;

            try
            {
                object[] aDataOUT;
                int result = com.Generic(aDataIN, out aDataOUT);
                pDataOUT = aDataOUT;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // No reconnect: both a lost connection and a timeout are reported with the
                // re-login message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Not retried. Each failure becomes a COMException whose text is the exception
                // type name, two spaces, and then either the re-login message or the original
                // message.
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {


                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Same reporting as BuscarFechaServidor, with no retry and nothing returned on
                // success.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {


                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                 // The cast is inside the try, so a non-array pArrPrograma is reported as
                 // "System.InvalidCastException", two spaces and the cast message.
                 object[] pArregloProg = ( object[])pArrPrograma;
                 object[] pArregloOUT;
           
                com.BuscarPathProgramaArreglo(pArregloProg ,  pStParams ,  pStTipUsua  ,  pStCodUsua , out  pArregloOUT);
                // pDataOUT is set only when the service call returns; every failure path throws
                // instead.
                pDataOUT = pArregloOUT;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {


                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] aDataIN;
                // Only an object array or null passes this cast. The service's int result is
                // returned unchanged.
                aDataIN = ( object[]) pDataIN;
                return com.GenerarRMT(aDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {


                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] aDataIN;
                aDataIN = (object[])pDataIN;
                 // Nothing comes back, so success shows only as the absence of an exception.
                 com.AsignaEmpresa(aDataIN);

               
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {


                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

  

        public int EjecutarSQL ( object pDataIN ,  out  object pDataOUT , out  string pStError)
        {
            try
            {
                object[] aDataIN;
                aDataIN = (object[])pDataIN;
                 object[] aDataOUT;
                int result = com.EjecutarSQL(aDataIN,out aDataOUT ,out  pStError);
                 pDataOUT = aDataOUT;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The try block's locals are out of scope here, so the input is cast again before
                // the single retry on the rebuilt channel.
                InicializaServer();
                object[] aDataIN;
                aDataIN = (object[])pDataIN;
                object[] aDataOUT;
                // pDataOUT and pStError come from this retry; if it fails, that exception leaves
                // the method uncaught.
                int result = com.EjecutarSQL(aDataIN, out aDataOUT, out  pStError);
                pDataOUT = aDataOUT;
                return result;

            }
            catch (TimeoutException e)
            {
                // Not sent again: the server may have run the statement before the time ran out.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
       
        public int procesar(object pDataIn,out object pDataOut , out string pStError)
        {
            try
            {
                // Unlike EjecutarSQL, a lost connection is not retried here, and the out values
                // are set only on success.
                object[] aDataIN;
                aDataIN = (object[])pDataIn;
                object[] aDataOUT;
                int result = com.procesar(aDataIN, out aDataOUT, out  pStError);
                pDataOut = aDataOUT;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {


                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] aDataIN;
                // Same handling as procesar: cast inside the try, no retry, outputs copied only
                // after the service returns.
                aDataIN = (object[])pDataIn;
                object[] aDataOUT;
                int result = com.progreso(aDataIN, out aDataOUT, out  pStError);
                pDataOut = aDataOUT;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {


                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// A faulted channel must be aborted, because Close on it throws; any other state is closed
        /// normally.
        /// </summary>
        public void Dispose()
        {
            // com stays null when Set_Appserver was never called, so there is no channel to
            // release.
            if (com != null)
            {
                // Cleanup
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }


  
    }

    

}
