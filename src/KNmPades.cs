/*
 * Exposes a COM object whose IAppServer calls and extra operations are each forwarded one to one
 * over a WCF channel to a remote service. On the way in, DBNull and other loosely typed COM
 * variants are turned into object arrays. Set_Appserver must be called first to build the channel
 * and record server and port. ProgramLogin records its input so that InicializaServer can later
 * rebuild the channel and log in again, which lets several calls reconnect and retry once after a
 * CommunicationException. FaultExceptions and many other failures reach the COM caller as
 * COMException, often prefixed with the exception type's full name, and Dispose closes or aborts
 * the channel.
 */
using Microsoft.Win32;
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;
using System.Security;
using KactusDiscovery;

namespace KNmPadesBD
{
    /// <summary>
    /// COM clients create this class by the ProgId and GUID below; AutoDual publishes a class
    /// interface covering its public methods, Dispose included.
    /// </summary>
    [ComVisible(true),
    ClassInterface(ClassInterfaceType.AutoDual), Guid("432C8E8B-73D5-4B30-819B-23CA3E569208"), ProgIdAttribute("KNmPadesBD.KNmPades")]
    public class KNmPades : IKNmPades, IAppServer, IDisposable
    {
        #region Variables Globales

        /// <summary>
        /// Channel proxy built by Set_Appserver; it is null until then, so a call made earlier
        /// fails inside its try and is reported as a COMException.
        /// </summary>
        ServiceReference.IKNmPadesWCF com;
        /// <summary>
        /// Input of the last ProgramLogin, kept so InicializaServer can log in again on a new
        /// channel; it is stored before the server call, so even a failed login replaces it.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// g_data_out and g_Txterror only receive the output of the login replayed by
        /// InicializaServer; g_Txterror becomes the COMException text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver, reused when the channel is rebuilt.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Text appended to the exception type name when a call times out or, in several
        /// non-IAppServer methods, cannot communicate.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #endregion Variables Globales

        #region IAppServer
        /// <summary>
        /// A null reply is handed back as DBNull.Value, which COM receives as a Null variant. The
        /// FaultException catch must stay ahead of CommunicationException because it derives from
        /// it, so server-side faults are reported and not retried.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retorno == null) return DBNull.Value;
                return retorno;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                // On a dropped connection the update is sent once more after reconnecting; a
                // failure in the retry is not caught here and escapes as the raw exception. After a
                // timeout the server may already have applied it, so it is not sent again.
                InicializaServer();
                var retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retorno == null) return DBNull.Value;
                return retorno;
            }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Normalizes COM input before the call: a null CommandText becomes "", and Params becomes
        /// an object array, so an array passes through, 5 becomes {5} and DBNull becomes {""}. Both
        /// a dropped connection and a timeout lead to one reconnect and retry, and an exception
        /// from the retry leaves the method unwrapped.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] parametros;
            if (Params is object[] && !(Params is DBNull))
                parametros = (object[])Params;
            else
            { parametros = new object[1]; parametros[0] = Params; }
            try
            {
                var retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // The caller's Params is set to "" after every successful call, so whatever the
                // server put in parametros is not passed back.
                Params = "";
                return retorno;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                InicializaServer();
                var retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                var retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// The cast runs before the try, so a Data that is neither DBNull nor an object array
        /// raises InvalidCastException straight to the caller; DBNull is sent as {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arreglo;
            if (!(Data is DBNull))
                arreglo = (object[])Data;
            else
            { arreglo = new object[1]; arreglo[0] = ""; }
            try
            { return com.AS_DataRequest(ProviderName, arreglo); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arreglo);
            }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Reconnects and retries once on a dropped connection; a timeout is reported, not retried.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            { return com.AS_GetProviderNames(); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Same reconnect-once pattern as AS_GetProviderNames, with OwnerData passed by ref to both
        /// attempts.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            { return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Row is passed through as received; only a dropped connection triggers the single
        /// reconnect and retry.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            { return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Unlike the other IAppServer calls, a dropped connection is not retried here; it becomes
        /// a COMException carrying only the message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            { com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        #endregion IAppServer

        /// <summary>
        /// Communication and timeout failures are returned, not thrown: result 1, p_data_out set to
        /// 0 and the message in p_txtError, which is the result InicializaServer tests for. Since
        /// InicializaServer calls this method, reconnecting from here would recurse, so it never
        /// does.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                var pDataIn = (object[])p_data_in;
                object[] pDataOut;
                var retorno = this.com.ProgramLogin(pDataIn, out pDataOut, out p_txtError);
                p_data_out = pDataOut;
                return retorno;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { p_data_out = 0; p_txtError = ex.Message; return 1; }
            catch (TimeoutException ex) { p_data_out = 0; p_txtError = ex.Message; return 1; }
            catch (Exception ex) { throw new COMException(ex.Message); }
        }

        /// <summary>
        /// DBNull is sent as {""}; any other value must be an object array, and because the cast
        /// sits before the try a wrong type escapes as InvalidCastException. No failure is retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataIn;
            if (pDataIN is DBNull) { pDataIn = new object[1]; pDataIn[0] = ""; }
            else
                pDataIn = (object[])pDataIN;
            try
            {
                object[] pDataOut;

                int retorno = com.Generic(pDataIn, out pDataOut);
                pDataOUT = pDataOut;
                return retorno;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Here and in the methods down to AsignaEmpresa, every failure becomes a COMException
        /// whose type name and text are joined by two spaces, and nothing is retried.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            { return com.BuscarFechaServidor(); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            { com.ActualizarSalidas(pStCodProg); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// pArrPrograma must be an object array; the cast is inside the try, so a wrong type is
        /// reported as a COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                var pDataIN = (object[])pArrPrograma;
                object[] pDataOut;
                com.BuscarPathProgramaArreglo(pDataIN, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                var parametros = (object[])pDataIN;
                return com.GenerarRMT(parametros);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                var parametros = (object[])pDataIN;
                com.AsignaEmpresa(parametros);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// After a dropped connection it reconnects, casts the original pDataIN again and retries
        /// once, so the out values then come from the retry.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                var pDataIn = (object[])pDataIN;
                object[] pDataOut;
                var retorno = com.EjecutarSQL(pDataIn, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return retorno;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { InicializaServer(); var pDataIn = (object[])pDataIN; object[] pDataOut; var retorno = com.EjecutarSQL(pDataIn, out pDataOut, out pStError); pDataOUT = pDataOut; return retorno; }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        private void InicializaServer()
        {
            // Set_Appserver must have been called before, since it is the only place g_servidor and
            // g_puerto are set; a new channel replaces the old one, which is aborted here.
            ((IClientChannel)this.com).Abort();
            Set_Appserver(g_servidor, g_puerto);

            // The contract requires a session, so the new channel is a new session and the stored
            // login is replayed on it; a result of 1 ends the reconnect with its error text, and
            // the caller's retry never runs.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Stores server and port for later reconnects and builds the channel; it must precede
        /// every other call.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_servidor = valueA;
            g_puerto = valueB;
            this.com = new ServiceWrapper<ServiceReference.IKNmPadesWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// A faulted channel cannot be closed gracefully, so it is aborted, and a Close that fails
        /// with a communication error or timeout is also followed by Abort. Before Set_Appserver,
        /// com is null and nothing happens.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                    ((IClientChannel)this.com).Abort();
                else
                {
                    try
                    { ((IClientChannel)this.com).Close(); }
                    catch (CommunicationException) { ((IClientChannel)this.com).Abort(); }
                    catch (TimeoutException) { ((IClientChannel)this.com).Abort(); }
                }
            }
        }
    }

    /// <summary>
    /// Declares the operations beyond IAppServer that COM clients call; they mirror the WCF
    /// contract but take loosely typed object parameters, which KNmPades casts to object arrays.
    /// </summary>
    [ComVisible(true),
    Guid("0130C76D-57C9-4DED-ACEE-DFCFD3238EC5")]
    public interface IKNmPades
    {
        void Set_Appserver(string valueA, string valueB);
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
