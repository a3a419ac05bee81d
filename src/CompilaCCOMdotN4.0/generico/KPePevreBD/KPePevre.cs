/*
 * Exposes a COM class that forwards Midas IAppServer calls and the IKPePevre operations to a
 * session-based WCF service channel held in com. Set_Appserver must run first, since every method
 * uses that channel, and ProgramLogin should follow, because its input is kept in g_data_in for
 * later replay. When a call hits a CommunicationException or TimeoutException, several methods
 * call InicializaServer, which rebuilds the channel from the stored host and port and logs in
 * again; some then retry the call once, others still throw. Service faults and other errors are
 * rethrown as COMException, while ProgramLogin reports connection failures through its return
 * code. Dispose closes the channel, or aborts it when faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KPePevreBD.ServiceReference;
using KactusDiscovery;

namespace KPePevreBD
{
    [Guid("B30543D8-2EF8-4729-92DD-70CE29AF16ED")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KPePevreBD.KPePevre")]
    public class KPePevre: IKPePevre, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// WCF channel proxy for the session; it is replaced on each Set_Appserver call, so a
        /// reconnect starts a new server session.
        /// </summary>
        private IKPePevreWCF com;
        /// <summary>
        /// Last payload passed to ProgramLogin, replayed by InicializaServer to log the new session
        /// in again.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// Receives the result array of the replayed login; only InicializaServer writes it.
        /// </summary>
        private Object g_data_out;
        /// <summary>
        /// Error text from the replayed login, thrown as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused by InicializaServer to rebuild
        /// the channel.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// User-facing text asking the user to log in again; most handlers append it straight after
        /// the exception type name with no separator, e.g. "System.TimeoutException" followed at
        /// once by this text.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region Unmanaged

        /// <summary>
        /// Forwards an update delta to the service and returns its result, mapping a null reply to
        /// DBNull.Value so the COM caller gets a database null rather than a null reference.
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors,
            out int ErrorCount, ref Object OwnerData)
        {
            object ReturnValue;

            try
            {
                ReturnValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (ReturnValue == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return ReturnValue;
                }
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Reconnects so later calls have a live, logged-in session, but this call is not
                // retried and still fails.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes COM inputs before the call: a null CommandText becomes "", a DBNull Params
        /// becomes "", and any non-array Params is wrapped in a one-element array, e.g. Params = 5
        /// gives {5} and DBNull gives {""}; an object[] is passed as is.
        /// </summary>
        public Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object Params, ref Object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            var Parametro = Params is Object[]
                ? (object[]) Params
                : new Object[] {Params};

            try
            {
                Object ReturnValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametro, ref OwnerData);
                // Params goes back to the caller as an empty string, so values the service writes
                // back into Parametro are not returned.
                Params = "";
                return ReturnValue;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and retries once with the same arguments; an exception from this
                // retry is not caught by the handlers below and reaches the caller unconverted.
                InicializaServer();
                Object ReturnValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametro, ref OwnerData);
                Params = "";
                return ReturnValue;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Object ReturnValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametro, ref OwnerData);
                Params = "";
                return ReturnValue;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Data must be DBNull, which becomes {""}, or an object[]; any other value fails the cast
        /// here, before the try, so that error is not turned into a COMException.
        /// </summary>
        public Object AS_DataRequest(string ProviderName, Object Data)
        {
            var Parametro = !(Data is DBNull)
                ? (object[]) Data
                : new Object[] {""};

            try
            {
                return com.AS_DataRequest(ProviderName, Parametro);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only communication errors get a reconnect and single retry; a timeout is
                // reported without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Parametro);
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

        /// <summary>
        /// Returns the service's provider names; a CommunicationException triggers one reconnect
        /// and retry, a timeout does not.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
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

        /// <summary>
        /// Passes OwnerData by reference so the service's value reaches the COM caller; a
        /// CommunicationException triggers one reconnect and retry.
        /// </summary>
        public Object AS_GetParams(string ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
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

        /// <summary>
        /// Row is forwarded as is, with no DBNull or array normalization as in AS_DataRequest; a
        /// CommunicationException triggers one reconnect and retry.
        /// </summary>
        public Object AS_RowRequest(string ProviderName, Object Row, int RequestType,
            ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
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

        /// <summary>
        /// Unlike the other AS_ methods, no failure here triggers a reconnect, and a
        /// CommunicationException is reported with its own message only.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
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

        /// <summary>
        /// Logs the session in with an object[] payload; a payload of any other type fails the cast
        /// and surfaces as a COMException through the last handler.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call so InicializaServer can replay the same login after a
                // reconnect, even if this attempt fails.
                g_data_in = p_data_in;
                var arrInicio = (object[]) p_data_in;
                object[] arrResultado;
                var respuesta = com.ProgramLogin(arrInicio, out arrResultado, out p_txtError);
                p_data_out = arrResultado;
                return respuesta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Connection failures come back as code 1 with the message instead of an
                // exception; InicializaServer treats 1 as a failed login.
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

        /// <summary>
        /// DBNull input becomes {""}, and any other non-array value throws on the cast before the
        /// try; connection failures are thrown without reconnecting.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            var arrParam = !(pDataIN is DBNull)
                ? (object[]) pDataIN
                : new Object[] {""};

            try
            {
                object[] arrTemporal;
                var retorno = com.Generic(arrParam, out arrTemporal);
                pDataOUT = arrTemporal;
                return retorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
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
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // From here on the handlers put two spaces between the exception type name and the
                // message.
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

        /// <summary>
        /// Sends the program code to the service; nothing is returned and a failure does not
        /// reconnect.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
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

        /// <summary>
        /// pArrPrograma must be an object[]; the service's result array is handed back through
        /// pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                var arrParam = (object[]) pArrPrograma;
                object[] arrResultado;
                com.BuscarPathProgramaArreglo(arrParam, pStParams, pStTipUsua, pStCodUsua, out arrResultado);
                pDataOUT = arrResultado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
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

        /// <summary>
        /// Returns the service's integer result for the object[] payload; any failure inside the
        /// try, including a bad cast, is thrown as COMException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                var arrParam = (object[]) pDataIN;
                return com.GenerarRMT(arrParam);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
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

        /// <summary>
        /// Passes the object[] payload to the service; nothing is returned and connection failures
        /// do not reconnect.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                var arrParam = (object[]) pDataIN;
                com.AsignaEmpresa(arrParam);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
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

        /// <summary>
        /// Runs the request on the service, returning its code with the results in pDataOUT and the
        /// error text in pStError.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                var arrParam = (object[]) pDataIN;
                object[] arrResultado;
                var respuesta = com.EjecutarSQL(arrParam, out arrResultado, out pStError);
                pDataOUT = arrResultado;
                return respuesta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Reconnects so the next call has a fresh logged-in session, but this call still
                // throws.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel from the stored host and port and replays the stored login, so it
        /// relies on Set_Appserver and ProgramLogin having run before. If the replayed login
        /// returns 1, including when the server is still unreachable, its error text is thrown as a
        /// COMException.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Remembers host and port for InicializaServer and replaces com with the channel of a
        /// ServiceWrapper built from them.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            com = new ServiceWrapper<IKPePevreWCF>(pStServidor, pStPuerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted WCF channel must be aborted, since Close on it throws; a healthy one is closed
        /// gracefully, and with no channel yet nothing happens.
        /// </summary>
        public void Dispose()
        {
            if (com != null && ((IClientChannel)com).State == CommunicationState.Faulted)
            {
                ((IClientChannel)com).Abort();
            }
            else if (com != null)
            {
                ((IClientChannel)com).Close();
            }
        }
    }
}
