/*
 * Exposes a COM-visible object that forwards each call to a remote WCF service channel, converting
 * between COM values (object, DBNull) and the service's object[] parameters. Set_Appserver builds
 * the channel from a host and port and must run before any call that uses it. ProgramLogin keeps
 * its input so that InicializaServer can later rebuild the channel and replay the same login. For
 * several calls, a CommunicationException or TimeoutException triggers that reconnect and one
 * retry, while other calls report an inactivity message instead. Most remaining failures reach the
 * COM caller as a COMException.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmCarmgBD.ServiceReference;
using System.ServiceModel;

namespace KNmCarmgBD
{
    //Interface
    [ComVisible(true)]
    [Guid("1284E388-BB8D-4847-AC30-6ABAF804B222")]
    public interface IKNmCarmg
    {
        /// <summary>
        /// Saves the host and port for later reconnects and creates the channel; every other member
        /// talks to the service through that channel.
        /// </summary>
        void Set_Appserver(string host, string port);

        //FUNCIONES BASE DE DATOS
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        /// <summary>
        /// Returns the service's status code, and the service's output array comes back through
        /// pDataOUT.
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        /// <summary>
        /// Returns the service's status code, with the result rows in pDataOUT and any error text
        /// in pStError.
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        int Procesar(object pDataIn, out object pDataOut, out string pStError);
    }

    //Clase
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("730BB036-FB44-4794-AE10-2C442BC53229")]
    [ProgId("KNmCarmgBD.KNmCarmg")]
    public class KNmCarmg : IKNmCarmg, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Text appended to the exception type name when a call fails by timeout or, in several
        /// members, by a lost connection; it tells the user the inactivity time was exceeded and
        /// asks them to log in again.
        /// </summary>
        String InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Channel created by Set_Appserver and replaced on every reconnect; it stays null until
        /// Set_Appserver runs, so earlier calls fail inside their try and surface as a
        /// COMException.
        /// </summary>
        IKNmCarmgWCF com;
        /// <summary>
        /// Login input saved by ProgramLogin so InicializaServer can replay exactly the same login
        /// after a reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Outputs of the replayed login; only the error text is read, to build the COMException
        /// when that login fails.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Connection target saved by Set_Appserver and reused by InicializaServer to build a fresh
        /// channel.
        /// </summary>
        string g_host;
        string g_port;
        public KNmCarmg()
        {
        }

        /// <summary>
        /// Reconnect step used by the retrying catch blocks: it rebuilds the channel from the saved
        /// host and port, then logs in again with the saved input. A login result of 1, which
        /// ProgramLogin also returns when the service cannot be reached, throws a COMException
        /// carrying the login's error text, so the caller never reaches its retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // The call rewrites g_data_in with the same value and refreshes g_data_out and
            // g_Txterror.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // A new channel is built on each call, which is what lets InicializaServer recover
            // after the old channel has failed.
            com = new ServiceWrapper<IKNmCarmgWCF>(host, port).Channel;
        }

        #region IAppServer Members

        /// <summary>
        /// A null result is returned as DBNull.Value, so the COM caller receives a Null variant
        /// rather than an empty one. On a lost connection or a timeout the method reconnects and
        /// retries once. The retry runs inside the catch block, so a second failure leaves the
        /// method as the raw exception, not as a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {

            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // ahead of the CommunicationException one; a fault raised by the service is passed
                // on with its message and triggers no reconnect.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Reconnects and logs in again before the single retry, with the same arguments as
                // the first attempt.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            } catch (TimeoutException ex) 
            {
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                // The exception's full type name is joined directly to its message, with no
                // separator between them.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before the call. A null CommandText becomes an empty
        /// string. Params is sent as an array: an object[] goes as is, DBNull becomes [""], and any
        /// other value is wrapped, so Params = 5 is sent as [5].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            if (CommandText == null) { CommandText = ""; }
            if (Params is DBNull) { Params = ""; }
            object[] parametros;
            if (Params is object[] && !(Params is DBNull))
            {
                parametros = (object[])Params;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }

            try
            {

                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // Whatever the service hands back through parametros is dropped, and the caller
                // always sees Params reset to an empty string.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Both a lost connection and a timeout get a reconnect and one retry here, and the
                // retry is outside any try.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return result;
            } catch (TimeoutException ex)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data that is not DBNull must already be an object[]. The cast runs before the try, so
        /// any other value throws InvalidCastException to the caller unwrapped. DBNull is sent as
        /// [""].
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] datos;
            if (!(Data is DBNull))
            {
                datos = (object[])Data;
            }
            else
            {
                datos = new object[1];
                datos[0] = "";
            }
            try
            {

                return com.AS_DataRequest(ProviderName, datos);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Only a lost connection gets a reconnect and one retry; a timeout is reported as
                // the inactivity message instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, datos);
            } catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same handling as AS_DataRequest: it reconnects and retries on a lost connection
        /// and reports a timeout as inactivity.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {

                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Handles errors in the same way as AS_GetProviderNames, and OwnerData travels by
        /// reference to the service and back.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is passed through untouched, and failures are handled as in AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Unlike the other provider calls, a lost connection here neither reconnects nor
                // retries; only its message is reported.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion
        #region IKNmCarmg Members
        /// <summary>
        /// g_data_in is saved before the call, so even a failed attempt sets what InicializaServer
        /// will replay. A lost connection or a timeout does not throw: it returns 1 with p_data_out
        /// set to a boxed 0 and the exception text, and that is the code InicializaServer treats as
        /// a failed login. A p_data_in that is not an object[] fails the cast inside the try and
        /// becomes a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {

                g_data_in = p_data_in;
                object[] p_data_out2;
                // The service contract returns object[], so the result goes through a typed local
                // before it is stored in the object out parameter COM expects.
                int res = com.ProgramLogin((object[])p_data_in, out p_data_out2, out p_txtError);
                p_data_out = p_data_out2;
                return res;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }


        }

        /// <summary>
        /// DBNull input is sent as [""], and any other value is cast before the try, so a non-array
        /// input escapes as an unwrapped InvalidCastException. A lost connection and a timeout are
        /// both reported as the inactivity message, with no retry.
        /// </summary>
        public Int32 Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] pTypData;
            if (pDataIN is System.DBNull)
            {
                pTypData = new Object[1];
                pTypData[0] = "";
            }
            else
            {
                pTypData = (Object[])pDataIN;
            }

            try
            {
                Object[] tipoData;
                int res = com.Generic(pTypData, out tipoData);
                pDataOUT = tipoData;
                return res;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This and the following members put two spaces between the exception type name and the
        /// text, and none of them reconnect.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast sits inside the try, so a non-array argument becomes a COMException through the
        /// last handler; GenerarRMT and AsignaEmpresa behave the same way.
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
        {
            try
            {
                Object[] pTypData = (Object[])pArrPrograma;
                Object[] tipoData;
                com.BuscarPathProgramaArreglo(pTypData, pStParams, pStTipUsua, pStCodUsua, out tipoData);
                pDataOUT = tipoData;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pTypData = (object[])pDataIN;
                return com.GenerarRMT(pTypData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pTypData = (object[])pDataIN;
                com.AsignaEmpresa(pTypData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// On a lost connection or a timeout it logs in again and retries once. The cast and locals
        /// are repeated in each catch because the try block's variables are out of scope there, and
        /// a failing retry escapes unwrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pTypData = (object[])pDataIN;
                object[] tipoData;
                int res = com.EjecutarSQL(pTypData, out tipoData, out pStError);
                pDataOUT = tipoData;
                return res;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object[] pTypData = (object[])pDataIN;
                object[] tipoData;
                int res = com.EjecutarSQL(pTypData, out tipoData, out pStError);
                pDataOUT = tipoData;
                return res;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object[] pTypData = (object[])pDataIN;
                object[] tipoData;
                int res = com.EjecutarSQL(pTypData, out tipoData, out pStError);
                pDataOUT = tipoData;
                return res;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// A lost connection or a timeout does not throw. It returns 0 with pDataOut set to a boxed
        /// 0 and the exception text in pStError, whereas ProgramLogin returns 1 in the same cases.
        /// </summary>
        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                Object[] pTypData = (Object[])pDataIn;
                Object[] tipoData;
                int res = com.Procesar(pTypData, out tipoData, out pStError);
                pDataOut = tipoData;
                return res;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Takes the sender and event arguments of an event handler and has an empty body.
        /// </summary>
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Does nothing if Set_Appserver never ran. A faulted channel is aborted rather than
        /// closed, because closing a faulted WCF channel throws. The casts rely on the channel
        /// object also implementing IClientChannel.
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
    }

}
