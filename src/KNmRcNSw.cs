/*
 * Exposes a session-based WCF service to COM clients: KNmRcNSw implements Midas.IAppServer and
 * IAppServerFacade by forwarding each call over a channel obtained from
 * KactusDiscovery.ServiceWrapper. Set_Appserver must run first, because the channel stays null
 * until then, and ProgramLogin records its input so the session can be rebuilt later. Exceptions
 * caught around a service call are rethrown as COMException. On some calls, a
 * CommunicationException first makes InicializaServer rebuild the channel and replay the login,
 * and the call is then sent once more. For AS_GetRecords a timeout does the same. Dispose closes
 * or aborts whatever channel is current.
 */
using KactusDiscovery;
using System;
using KNmRcNSwBD.ServiceReference;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.InteropServices;


namespace KNmRcNSwBD
{
    /// <summary>
    /// COM clients create the class through this GUID and ProgId. AutoDual exposes its public
    /// members through a dual interface, so reordering or removing them changes what
    /// already-registered clients bind to.
    /// </summary>
    [Guid("4C436C31-5596-49AF-89FE-AFAEA90FB613")]
    [ProgId("KNmRcNSwBD.KNmRcNSw")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KNmRcNSw: IAppServerFacade, Midas.IAppServer, IDisposable
    {

        /// <summary>
        /// Stays null until Set_Appserver runs. Until then, any operation ends in a
        /// NullReferenceException that the general handler rethrows as COMException.
        /// </summary>
        private IKNmRcNSwWCF com = null;


        /// <summary>
        /// Appended to the exception's type name when a failure is reported as an expired session
        /// instead of with the exception's own message.
        /// </summary>
        string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Last login input and its results. InicializaServer replays g_data_in and overwrites the
        /// other two with the new login's output and error text.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;

        /// <summary>
        /// Endpoint names from the last Set_Appserver call, reused whenever the channel is rebuilt.
        /// </summary>
        string g_server; 
        string g_service;

        /// <summary>
        /// COM activation needs a parameterless constructor. The object can do nothing useful until
        /// Set_Appserver supplies an endpoint.
        /// </summary>
        public KNmRcNSw() { }

        /// <summary>
        /// Rebuilds the channel from the stored endpoint and replays the stored login. A login
        /// result of 1 becomes a COMException carrying the login's error text; otherwise callers
        /// resend their request on the new channel. Because the service requires sessions and the
        /// old channel is aborted, state tied to the old session survives only as far as the
        /// replayed login recreates it.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_service);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)            
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string server, string service)
        {
            g_server = server;
            g_service = service;
            // A new wrapper is built from the two names on every call. Its channel is created
            // before the previous one is aborted.
            KactusDiscovery.ServiceWrapper<IKNmRcNSwWCF> serviceWrapper = new KactusDiscovery.ServiceWrapper<IKNmRcNSwWCF>(server,service);
            // The channel being replaced is released, not left open.
            ((IClientChannel)com)?.Abort();
            com = serviceWrapper.Channel;
        }

        #region APPSERVER

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {                
                object _as_applyupdates = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a null variant
                // rather than an empty one.
                return (_as_applyupdates == null) ? System.DBNull.Value : _as_applyupdates;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // ahead of the reconnect handler, or server faults would trigger a reconnect. Only
                // the fault's text reaches the caller.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The update is sent once more after the reconnect. A failure in this retry,
                // including a COMException from a rejected login, leaves the method unwrapped,
                // because sibling catch clauses do not cover code inside a catch.
                InicializaServer();

                object _as_applyupdates = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (_as_applyupdates == null) ? System.DBNull.Value : _as_applyupdates;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();

                // The server may already have applied the delta, so it is not sent again.
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                // The exception's type name is kept at the front of the message so the caller can
                // tell the failure kind.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service receives an empty string, never null, as command text.
            if (CommandText == null)
                CommandText = "";
            // DBNull is turned into an empty string first, so that it is wrapped like any other
            // non-array value below.
            if (Params is DBNull)
                Params = "";

            // The service always receives an object[]. An existing array passes through as is; any
            // other value is wrapped. For example, DBNull yields [""] and an integer 5 yields [5].
            object[] paramsout = new object[1];
            if (Params is object[] && !(Params is DBNull))
                paramsout = (object[])Params;
            else
            {                
                paramsout[0] = Params;
            }

            try
            {
                object as_getrecords = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsout, ref OwnerData);
                // Params is reset to an empty string instead of carrying back the array the
                // service returned by reference.
                Params = "";
                return as_getrecords;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                object as_getrecords = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsout, ref OwnerData);
                Params = "";
                return as_getrecords;
            }
            catch (TimeoutException)
            {
                // Here a timeout is handled like a dropped channel: reconnect, log in again and
                // repeat the read.
                InicializaServer();

                object as_getrecords = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsout, ref OwnerData);
                Params = "";
                return as_getrecords;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] paramsin;
            // Data must be DBNull or an object[]. The cast runs outside the try, so any other type
            // raises InvalidCastException straight to the caller. DBNull is sent as a one-element
            // array holding an empty string.
            if (!(Data is DBNull))
                paramsin = (object[])Data;
            else
            {
                paramsin = new object[1];
                paramsin[0] = "";
            }

            


            try
            {
                return this.com.AS_DataRequest(ProviderName, paramsin);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and resends once. A failure of the resend is not wrapped.
                InicializaServer();

                return this.com.AS_DataRequest(ProviderName, paramsin);
            }
            catch (TimeoutException ex)
            {
                // Unlike GetRecords, a timeout here is not retried; the caller
                // gets the inactivity message and must log in again.
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try { 
            return this.com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                // Resent once on the rebuilt channel, as in the other read calls. A timeout gets
                // no retry and is reported as an expired session.
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try {
            return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try { 
            // Row is passed through untouched, and OwnerData carries back whatever the service
            // returns by reference.
            return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try { 
            this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Unlike the calls above, a dropped channel is not rebuilt here. The command is
                // not resent, and the caller gets only the communication error's message.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion APPSERVER


        /// <summary>
        /// Stores the login input so InicializaServer can replay it later. It returns 1, the
        /// failure code, with the failure's text on communication or timeout failure.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so a later InicializaServer replays this input even if
                // this attempt fails.
                g_data_in = p_data_in;
                object[] p_data_out_wcf;

                // The cast requires an object[] or null. Any other value ends in the general
                // handler below as a COMException.
                int r = com.ProgramLogin((object[])p_data_in, out p_data_out_wcf, out p_txtError); 
                p_data_out = p_data_out_wcf;
                return r;
            }
            catch (FaultException ex)
            {
                // Service faults still throw, while transport failures and timeouts are reported
                // through the return value.
                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {
                // The output is 0 rather than an array on these failures, so callers should check
                // for 1 before reading it.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }


        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataINarray;

            // DBNull becomes a one-element array holding an empty string. Any other value must be
            // an object[], and that cast runs before the try.
            if (pDataIN is System.DBNull)
            {
                pDataINarray = new object[1];
                pDataINarray[0] = "";
            }
            else
                pDataINarray = (object[])pDataIN;

            try
            {
                object[] pDataOUT_out;
                int r = com.Generic(pDataINarray, out pDataOUT_out);
                pDataOUT = pDataOUT_out;
                return r;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {
                // A dropped channel is not rebuilt here. It is reported with the same
                // expired-session text as a timeout.
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);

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
                // From here through AsignaEmpresa, nothing reconnects. Communication failures and
                // timeouts both become the expired-session COMException, with two spaces between
                // the type name and the text.
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);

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
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);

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
                object[] pDataOUT_out;
                // pArrPrograma must be an object[]. The typed array the service returns is handed
                // back as a plain object for COM.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT_out);
                pDataOUT = pDataOUT_out;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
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
                // The cast sits inside the try, so a non-array input surfaces as a COMException
                // naming InvalidCastException.
                return com.GenerarRMT((object[])pDataIN);
                



            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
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
                // Same cast rule as GenerarRMT. The call returns nothing, so success is simply the
                // absence of an exception.
                com.AsignaEmpresa((object[])pDataIN);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Communication and timeout failures trigger a reconnect. Only after a communication
        /// failure is the SQL re-sent: after a timeout the server may already have run it.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOUT_out;
                int r = com.EjecutarSQL((object[])pDataIN, out pDataOUT_out, out pStError);

              

                pDataOUT = pDataOUT_out;
                return r;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            
            catch (CommunicationException)
            {
                InicializaServer();

                object[] pDataOUT_out;
                // This resend reuses the original input. A failure here, including a COMException
                // from a rejected login, is not caught by the handlers below.
                int r = com.EjecutarSQL((object[])pDataIN, out pDataOUT_out, out pStError);
                pDataOUT = pDataOUT_out;
                return r;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();

                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        public void Dispose()
        {
            // Nothing is released if Set_Appserver never ran. Calling Close on a faulted WCF
            // channel would itself throw, so a faulted channel is aborted and a healthy one is
            // closed to end its session.
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }

    }
}
