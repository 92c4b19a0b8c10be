/*
 * Exposes a WCF session client to COM callers: each public method forwards to the channel held in
 * com, adapting COM values to the object[] shapes of IKPeConfiWCF where needed, and reports most
 * failures as COMException. Set_Appserver must run first to build the channel. ProgramLogin's
 * input is kept so InicializaServer can rebuild the channel and log in again after a communication
 * or timeout error. Only some methods retry this way, and each retries once; the rest report such
 * errors with the inactivity text in Message, while ProgramLogin returns 0 with the error text.
 * Dispose closes or aborts the current channel.
 */
using System;
using KPeConfiBD.ServiceReference;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;

namespace KPeConfiBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KPeConfiBD.KPeConfi")]
    [Guid("11A2F5C5-4353-42CF-81C5-2CA541E156C4")]
    public class KPeConfi : IKPeConfi, IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy channel for the remote service; it is null until Set_Appserver runs, and every
        /// Set_Appserver call, including reconnects, replaces it.
        /// </summary>
        private IKPeConfiWCF com;
        /// <summary>
        /// Login input from the last ProgramLogin call, replayed by InicializaServer to open a new
        /// session after a reconnect; it is null if ProgramLogin has not run.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// This field and g_Txterror receive only the output and error text of the login replayed
        /// by InicializaServer; that error text becomes the COMException message when the replayed
        /// login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values remembered by Set_Appserver so InicializaServer can rebuild the channel
        /// with the same arguments.
        /// </summary>
        private string g_serverAddress;
        private string g_serviceName;
        /// <summary>
        /// Text appended to the exception type name when a communication or timeout failure is
        /// reported as a COMException instead of being retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        
        // Metodos y funciones que se desaran exponer al cliente
        #region "Otros"

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its handler must stay first;
            // otherwise server faults would trigger a reconnect and retry instead of surfacing as
            // COMException.
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller receives a database
                // null rather than an empty reference.
                return result == null ? DBNull.Value : result;
            }
            catch (FaultException  ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect, log in again, then repeat the call once; the retry runs outside any
                // handler, so a second failure reaches the caller as the raw exception, not as a
                // COMException.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;

            }
            catch (TimeoutException)
            {
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch (Exception ex)
            {
                // Any other exception becomes a COMException whose message is the exception type's
                // full name followed directly by its message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The server receives an empty string rather than null for CommandText.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // Params is normalized to the object[] the contract requires: DBNull becomes "" and is
            // then wrapped, an existing object[] is passed as is, and any other value is wrapped
            // in a one-element array. For example, Params = 5 gives { 5 } and DBNull gives { "" }.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] paramsProcedure;
            if (Params is object[])
            {
                paramsProcedure = (object[])Params;
            }
            else
            {
                paramsProcedure = new object[1];
                paramsProcedure[0] = Params;
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsProcedure, ref OwnerData);
                // Params is reset to "" after the call, so values the server writes back into
                // paramsProcedure are not returned to the caller, while OwnerData does flow back
                // by reference.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Same single reconnect and retry as in AS_ApplyUpdates, reusing the already
                // normalized paramsProcedure.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsProcedure, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsProcedure, ref OwnerData);
                Params = "";

                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] proceso;
            // Data must be DBNull or an object[]. The cast runs before the try block, so any other
            // value throws InvalidCastException straight to the caller. DBNull is sent as { "" }.
            if (!(Data is DBNull))
            {
                proceso = (object[])Data;
            }
            else
            {
                proceso = new object[1];
                proceso[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, proceso);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only communication failures are retried here; a timeout is reported with the
                // inactivity Message instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, proceso);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Same single reconnect and retry on communication failure as AS_DataRequest.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference to the service, so a value the server sets is
                // handed back to the caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is forwarded unchanged as an object; unlike Data in AS_DataRequest, it gets
                // no object[] conversion.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // AS_Execute never reconnects: a communication failure becomes a COMException with
                // only the exception message, and a timeout uses the inactivity Message.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so a later InicializaServer replays exactly
                // this input even if this attempt fails.
                g_data_in = p_data_in;
                // p_data_in must be an object[]; any other value throws InvalidCastException,
                // which the final handler wraps in a COMException.
                object[] dataIN = (object[])p_data_in;
                int iResul = com.ProgramLogin(dataIN, out object[] dataOUT, out p_txtError);
                p_data_out = dataOUT;
                return iResul;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication and timeout failures are not thrown. The method returns 0, sets
                // p_data_out to the integer 0 and hands back the exception message in p_txtError,
                // so callers must check the result and the error text.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] nDataIN;
            // DBNull input is sent as the one-element array { "" }. Any other non-array value
            // fails the cast before the try and throws InvalidCastException, which the handlers
            // below do not catch.
            if (pDataIN is DBNull)
            {
                nDataIN = new object[1];
                nDataIN[0] = "";
            }
            else
            {
                nDataIN = (object[])pDataIN;
            }
            try
            {
                int iResul = com.Generic(nDataIN, out object[] dataOUT);
                pDataOUT = dataOUT;
                return iResul;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic does not reconnect; both communication and timeout failures report the
                // type name plus the inactivity Message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // From this method on, wrapped messages separate the type name from the text with
                // two spaces.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array pArrPrograma surfaces as a
                // COMException through the general handler, as in GenerarRMT, AsignaEmpresa and
                // EjecutarSQL.
                object[] nArrPrograma = (object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(nArrPrograma, pStParams, pStTipUsua, pStCodUsua, out object[] nDataOUT);
                // pDataOUT is assigned only on success; every failure path throws.
                pDataOUT = nDataOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] nDataIN = (object[])pDataIN;
                return com.GenerarRMT(nDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] nDataIN = (object[])pDataIN;
                com.AsignaEmpresa(nDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] nDataIN = (object[])pDataIN;
                int iResult = com.EjecutarSQL(nDataIN, out object[] nDataOUT, out pStError);
                pDataOUT = nDataOUT;
                return iResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // EjecutarSQL reconnects on both communication and timeout failures and repeats
                // the cast and the call once; a second failure propagates unwrapped.
                InicializaServer();
                object[] nDataIN = (object[])pDataIN;
                int iResult = com.EjecutarSQL(nDataIN, out object[] nDataOUT, out pStError);
                pDataOUT = nDataOUT;
                return iResult;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] nDataIN = (object[])pDataIN;
                int iResult = com.EjecutarSQL(nDataIN, out object[] nDataOUT, out pStError);
                pDataOUT = nDataOUT;
                return iResult;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel with the stored endpoint and replays the stored login; a login
        /// result of 1 throws COMException with the returned error text. If the replayed login
        /// itself hits a communication or timeout error, ProgramLogin returns 0, so nothing is
        /// thrown here and the caller's retry goes ahead on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_serverAddress, g_serviceName);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        public void Set_Appserver(string serverAddress, string serviceName)
        {
            g_serverAddress = serverAddress;
            g_serviceName = serviceName;
            // The channel being replaced is aborted, not closed: after a lost connection Close throws.
            if (this.com != null)
            {
                ((IClientChannel)this.com).Abort();
            }
            // The channel comes from KactusDiscovery.ServiceWrapper, built from the address and
            // service name. Because the contract uses SessionMode.Required, each new channel is a
            // new session, which is why InicializaServer logs in right after calling this method.
            this.com = new KactusDiscovery.ServiceWrapper<IKPeConfiWCF>(serverAddress, serviceName).Channel;

        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (this.com != null)
            {
                // A faulted channel is aborted; otherwise Close ends the session gracefully.
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.com).Abort();
                }
                else
                {
                    ((IClientChannel)this.com).Close();
                }
            }
        }
    }
}
