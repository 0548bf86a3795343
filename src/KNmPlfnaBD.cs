/*
 * Exposes a COM component that passes each remote call to a session-based WCF service over a
 * single channel, turning service errors into COMException for COM callers. A client calls
 * Set_Appserver first to build the channel, then ProgramLogin, whose input is kept so the login
 * can be replayed. When the connection is lost, and for some methods also on a timeout, a method
 * rebuilds the channel from the stored server and port, logs in again with the stored input and
 * repeats its call once; the other methods only rethrow. Inputs arriving as COM variants are cast
 * to object arrays, and in some methods DBNull is first turned into a one-element array.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmPlfnaBD.ServiceReference;
using System.ServiceModel;


namespace KNmPlfnaBD
{
    /// <summary>
    /// COM contract for the members beyond IAppServer; the fixed GUID gives the interface the
    /// identity that COM clients bind to.
    /// </summary>
    [Guid("9C75BD14-A9FD-43ED-BBEE-636D8DBFD477")]
    [ComVisible(true)]
    public interface IAppServerFacade
    {
        /// <summary>
        /// Must run before any other member: until it does the channel is null, and remote calls
        /// fail with a COMException built from a NullReferenceException.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStPuerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);   

    }

    /// <summary>
    /// COM-creatable class registered under the ProgId; AutoDual exposes a class interface to both
    /// early- and late-bound COM clients. It holds the single WCF channel, plus the server, port
    /// and login input needed to rebuild it.
    /// </summary>
    [Guid("D6842F7E-AEFE-4B88-9662-890D7D826D47")]
    [ProgId("KNmPlfnaBD.KNmPlfna")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KNmPlfna : Midas.IAppServer, IAppServerFacade, IDisposable
    {
        /// <summary>
        /// Text appended after the exception type name when a timeout or lost connection is
        /// reported to the caller instead of retried.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// The one channel every remote call uses; null until Set_Appserver runs, and replaced on
        /// each reconnect.
        /// </summary>
        private IKNmPlfnaWCF com;
        /// <summary>
        /// Last input given to ProgramLogin, replayed by InicializaServer after a reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the replayed login's output and error text; only the error text is read, to
        /// build the exception on failure.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Set by Set_Appserver so InicializaServer can rebuild the channel to the same endpoint.
        /// </summary>
        private string g_stServidor;
        private string g_stPuerto;

        #region Conexiones Internas

        /// <summary>
        /// Rebuilds the channel from the stored server and port, then repeats the last login,
        /// because the old session ended with the old channel. A login result of 1 stops the retry
        /// with a COMException carrying the service's error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_stServidor, g_stPuerto);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {

                throw new COMException(g_Txterror);
            }
        }

        #endregion

        #region Constructor
        public KNmPlfna() { }
        #endregion

        #region Métodos IAppServer
        /// <summary>
        /// A null result becomes DBNull.Value so the COM caller gets a Null variant. On a lost
        /// connection or a timeout it reconnects and repeats the call once; the retry runs inside
        /// the handler, so an exception it throws reaches the caller unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (Result == null)
                    return System.DBNull.Value;
                else
                    return Result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so it is caught first: a
                // fault sent by the service is passed on with its message and does not start a
                // reconnect.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (Result == null)
                    return System.DBNull.Value;
                else
                    return Result;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();

                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (Result == null)
                    return System.DBNull.Value;
                else
                    return Result;
            }
            catch (Exception ex)
            {
                // Keeps the exception's type name in front of its message with no separator, e.g.
                // "System.InvalidCastException" followed directly by the text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Normalises the COM arguments for the service, which takes parameters as an object array:
        /// a null command becomes empty, and Params that is DBNull or a single value is wrapped in
        /// a one-element array. For example Params = DBNull gives Datos = [""], Params = 5 gives
        /// Datos = [5], and an array passes through as is.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            if (Params is System.DBNull)
                Params = "";

            object[] Datos;

            if (Params is System.Object[] && !(Params is System.DBNull))
                Datos = (object[])Params;
            else
            {
                Datos = new object[1];

                Datos[0] = Params;
            }

            try
            {
                object qry = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Datos, ref OwnerData);

                // Params is overwritten on return, so values the service writes back into Datos
                // never reach the caller.
                Params = "";
                return qry;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same reconnect-and-retry as AS_ApplyUpdates, for both lost connections and
                // timeouts, with Datos reused as already normalised.
                InicializaServer();

                object qry = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Datos, ref OwnerData);

                Params = "";
                return qry;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();

                object qry = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Datos, ref OwnerData);

                Params = "";
                return qry;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data that is not DBNull must already be an object array; the cast runs before the try,
        /// so any other type throws InvalidCastException straight to the caller. DBNull becomes
        /// [""]. Only a lost connection is retried here; a timeout is reported with Message.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Datos;

            if (!(Data is System.DBNull))
                Datos = (object[])Data;
            else
            {
                Datos = new object[1];

                Datos[0] = "";
            }

            try { return com.AS_DataRequest(ProviderName, Datos); }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return com.AS_DataRequest(ProviderName, Datos);
            }
            catch (System.TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Retries once after reconnecting when the connection is lost; a timeout is not retried.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try { return com.AS_GetProviderNames(); }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Same reconnect rule as AS_GetProviderNames; OwnerData is passed by reference into the
        /// service call.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try { return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Same reconnect rule as AS_GetProviderNames; Row goes to the service unchanged, with no
        /// DBNull handling.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try { return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        /// <summary>
        /// Never reconnects: even a lost connection is only rethrown with its message, leaving
        /// recovery to the caller.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try { com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData); }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex) { throw new COMException(ex.Message); }
            catch (System.TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        #endregion

        #region Métodos Componente

        /// <summary>
        /// Stores the raw input before the cast so InicializaServer can replay the login later.
        /// Unlike the other methods, a lost connection or timeout does not throw: it returns 0 with
        /// p_data_out set to the boxed integer 0 and the error text in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;

                object[] Input = (object[])p_data_in;

                object[] Output;

                int miRet = com.ProgramLogin(Input, out Output, out p_txtError);

                p_data_out = Output;

                return miRet;

            }
            catch (System.ServiceModel.FaultException ex)
            { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Any other error, including a failed cast of p_data_in, is rethrown with its
                // message only, without the type name.
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input becomes [""]; any other value must be an object array, cast before the try.
        /// No retry: lost connections and timeouts are reported with Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] datosIN;

            if (pDataIN is System.DBNull)
            {
                datosIN = new object[1];
                datosIN[0] = "";
            }
            else
                datosIN = (object[])pDataIN;

            try
            {
                object[] laRetorno;
                int liRet = com.Generic(datosIN, out laRetorno);
                pDataOUT = laRetorno;
                return liRet;
            }
            catch (System.ServiceModel.FaultException ex)
            { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (System.TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// No retry; every error after a fault carries the type name, two spaces and a message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// No retry; errors are wrapped like in BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// The program array is cast inside the try, so a non-array argument comes back as a
        /// COMException naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] Arreglo = (object[])pArrPrograma;

                object[] DatosOUT;

                com.BuscarPathProgramaArreglo(Arreglo, pStParams, pStTipUsua, pStCodUsua, out DatosOUT);

                pDataOUT = DatosOUT;
            }
            catch (System.ServiceModel.FaultException ex)
            { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Cast inside the try and no reconnect, like BuscarPathProgramaArreglo; the service's
        /// integer result is returned as is.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] Datos = (object[])pDataIN;

                return com.GenerarRMT(Datos);
            }
            catch (System.ServiceModel.FaultException ex)
            { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Changes state held in the server session; a reconnect made by another method replays
        /// only the login, not this call.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] Datos = (object[])pDataIN;

                com.AsignaEmpresa(Datos);
            }
            catch (System.ServiceModel.FaultException ex)
            { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Reconnects and retries once on both lost connections and timeouts. The retry repeats the
        /// cast because the try block's locals are out of scope in the handler, and an exception
        /// from it reaches the caller unwrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] Datos = (object[])pDataIN;

                object[] DatosOUT;

                int iRetorno = com.EjecutarSQL(Datos, out DatosOUT, out pStError);

                pDataOUT = DatosOUT;

                return iRetorno;
            }
            catch (System.ServiceModel.FaultException ex)
            { 
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object[] Datos = (object[])pDataIN;

                object[] DatosOUT;

                int iRetorno = com.EjecutarSQL(Datos, out DatosOUT, out pStError);

                pDataOUT = DatosOUT;

                return iRetorno;
            }
            catch (System.TimeoutException)
            { 
                InicializaServer();
                object[] Datos = (object[])pDataIN;

                object[] DatosOUT;

                int iRetorno = com.EjecutarSQL(Datos, out DatosOUT, out pStError);

                pDataOUT = DatosOUT;

                return iRetorno;
            }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }


        #endregion

        #region Métodos Propios
        /// <summary>
        /// Stores both values for later reconnects and aborts the old channel before replacing it,
        /// as it may already be broken. Session state on the server, such as the login or the
        /// selected company, belongs to the old channel and ends with it.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            // Kept for InicializaServer, which calls back into this method to reconnect to the
            // same endpoint.
            g_stServidor = pStServidor;
            g_stPuerto = pStPuerto;
            if (com != null)
                ((IClientChannel)com).Abort();
            // The channel is typed as the service contract; the casts to IClientChannel here and
            // in Dispose rely on it also being a WCF client channel.
            com = new ServiceWrapper<IKNmPlfnaWCF>(pStServidor, pStPuerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e) { }
        #endregion


        #region IDisposable Members

        /// <summary>
        /// Closes the channel, but aborts it when faulted, because Close on a faulted WCF channel
        /// throws. With no channel nothing happens.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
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

        #endregion
    }
}
