/*
 * Exposes the same remote operations to COM clients by forwarding each call to a WCF session
 * channel typed as IKGnDiusuWCF. COM variants arrive as object and are cast or wrapped into
 * object[] as the contract needs, and WCF exceptions come back as COMException. Set_Appserver must
 * run first to create the channel. ProgramLogin records its input so that InicializaServer can
 * rebuild the channel and log in again from the stored endpoint values and login data. Some
 * methods reconnect and retry once after a communication or timeout failure, and Dispose closes or
 * aborts the channel.
 */
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KGnDiusuBD.ServiceReference;
using KactusDiscovery;

namespace KGnDiusuBD
{
    /// <summary>
    /// COM dual interface for the operations outside IAppServer. Each member maps to the operation
    /// of the same name on the WCF contract, but takes object where the contract takes object[],
    /// because COM clients pass variants.
    /// </summary>
    [Guid("B2E69A64-88CA-47FE-9AE0-87064DF21764")]
    [ComVisible(true)]
    public interface IKGnDiusu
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

    [Guid("34AB0193-0C5C-435C-A3BB-4BFA454BD51B")]
    [ProgId("KGnDiusuBD.KGnDiusu")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KGnDiusu : IKGnDiusu, IAppServer, IDisposable
    {
        /// <summary>
        /// Appended after the exception type name whenever a communication or timeout failure is
        /// reported instead of retried, telling the user to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs, and replaced by every later Set_Appserver call, including
        /// the ones InicializaServer makes to reconnect.
        /// </summary>
        private IKGnDiusuWCF com;       // referencia a la interface del objeto remoto
        /// <summary>
        /// Last login input, stored by ProgramLogin and replayed by InicializaServer after a
        /// reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the outputs of the replayed login; only g_Txterror is read afterwards, as the
        /// exception text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The two values last passed to Set_Appserver, kept so that a reconnect builds its channel
        /// from the same arguments.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// COM creation needs a public parameterless constructor. No channel exists yet, so calls
        /// made before Set_Appserver hit a null com inside their try and fall to the general catch.
        /// </summary>
        public KGnDiusu()
        {
           
        }

        /// <summary>
        /// Reconnects by calling Set_Appserver, which aborts a faulted channel, then logs in again
        /// with the stored input so the retried call runs in a logged-in session. A result of 1
        /// counts as a failed login and is raised with the server's error text. ProgramLogin
        /// returns 0 on communication and timeout failures, so those do not throw here; the
        /// caller's retry then meets the failure itself.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            int lintResultado = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            if (lintResultado == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// módulo de inicialización del servidor COM
        /// conectarse con el objeto distribuido WCF
        /// </summary>
        /// <param name="valueA"></param>
        /// <param name="valueB"></param>
        public void Set_Appserver(string valueA, string valueB) //metodos nuevos usando KactusDiscovery
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Aborts the previous channel when it is faulted, and replaces it. Every later call goes
            // through the new channel.
            if (com != null && ((IClientChannel)com).State == CommunicationState.Faulted)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKGnDiusuWCF>(valueA, valueB).Channel;
        }



        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        //IAppServer
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object Result;
            // Taken before the call so the timeout handler can tell how long the failed call ran.
            DateTime ldtInicio = DateTime.Now;

            try
            {
                Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is handed to COM as DBNull.Value, and both retry paths map it the
                // same way.
                if (Result == null)
                {
                    return System.DBNull.Value;
                }
                return Result;
            }
            catch (FaultException e)
            {
                // A FaultException is an error the server reported itself, so only its message is
                // passed on and nothing is retried.
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnect, log in again and retry once with the same arguments; ErrorCount and
                // OwnerData then come from the retry. An exception from the retry is outside the
                // try and reaches the caller as it was thrown.
                InicializaServer();
                Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Result == null) return System.DBNull.Value;
                return Result;
            }
            catch (System.TimeoutException e)
            {
                // Once the whole operation timeout has run, the server may already have applied the
                // updates, so they are not sent again. An earlier timeout is how Mono's WCF reports a
                // lost session, and is retried.
                bool lbVencido = DateTime.Now - ldtInicio >= ((IContextChannel)com).OperationTimeout;
                // The reconnect happens even when no retry follows, so the client's next call
                // finds a live, logged-in channel. For example, with a 60 s OperationTimeout, a
                // call that failed after 60 s is reported, and one that failed after 5 s is sent
                // again.
                InicializaServer();
                if (lbVencido)
                    throw new COMException(e.GetType().FullName + Message);
                Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Result == null) return System.DBNull.Value;
                return Result;
            }
            catch (Exception e)
            {
                // The type name and the message are joined with no separator here and in the other
                // AS_ methods.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The contract takes Params as ref object[], so the variant is normalised to an array
        /// first.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            // DBNull becomes "" so that it is wrapped below as the one-element array { "" }.
            if (Params is System.DBNull)
                Params = "";

            object[] objParams;
            // For example, an object[] { 1, 2 } is sent as it is, while a scalar 5 becomes { 5 }.
            if ((Params is object[]) && !(Params is System.DBNull))
            {
                objParams = (object[])Params;
            }
            else
            {
                objParams = new object[1];
                objParams[0] = Params;
            }

            object res;
            try
            {
                res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                // Params is reset to "" after every successful call, so whatever the server
                // returns through objParams is not handed back to the COM caller.
                Params = "";
                return res;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return res;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return res;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objParams;

            // Any value other than DBNull must be an object[]. The cast is outside the try, so
            // another type throws InvalidCastException unconverted. DBNull is sent as { "" }.
            if (!(Data is System.DBNull))
            {
                objParams = (object[])Data;
            }
            else
            {
                objParams = new object[1];
                objParams[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, objParams);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // One reconnect and retry on a communication failure; a timeout is reported with
                // Message and not retried.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objParams);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same handling as AS_DataRequest: one reconnect and retry on a communication failure, and
        /// timeouts reported with Message.
        /// </summary>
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
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same pattern; OwnerData is passed by ref to both the first call and the retry.
        /// </summary>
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
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same pattern as AS_GetParams, with Row sent as it is.
        /// </summary>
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
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never retried: a communication failure is reported with only its own message, and a
        /// timeout with Message.
        /// </summary>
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
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        //IKGnDiusu
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so the input is kept for InicializaServer even if the
                // cast or the call then fails.
                g_data_in = p_data_in;
                object[] data_in = (object[])p_data_in;
                object[] data_out;

                // The server's result code is returned unchanged. InicializaServer treats 1 as a
                // failed login.
                int lintResultado = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return lintResultado;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Communication and timeout failures do not throw. The method returns 0, with 0 as
                // the output data and the exception text as the error, so InicializaServer, which
                // throws only on 1, carries on.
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
                // Any other failure, including a bad cast of p_data_in, is raised with just its
                // message.
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data_in;
            // DBNull is sent as { "" }. Any other value is cast before the try, so a non-array
            // throws InvalidCastException unconverted.
            if (pDataIN is System.DBNull)
            {
                data_in = new object[1];
                data_in[0] = "";
            }
            else
            {
                data_in = (object[])pDataIN;
            }

            try
            {
                object[] data_out;

                int lintResultado = com.Generic(data_in, out data_out);
                pDataOUT = data_out;
                return lintResultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Never retried; communication failures and timeouts both report Message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never retried. From here on, the type name and the text are joined with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same handling as BuscarFechaServidor, with the code passed through as it is.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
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
                // The cast is inside the try, so a non-array input comes back as a COMException.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] data_out;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out data_out);
                pDataOUT = data_out;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {

                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same handling; the server's integer result is returned as it is.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;
                return com.GenerarRMT(data_in);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same handling as GenerarRMT, with no result returned.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] objParams = (object[])pDataIN;
                com.AsignaEmpresa(objParams);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {

                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {

                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            // Taken before the call so the timeout handler can compare the elapsed time with the
            // channel's OperationTimeout.
            DateTime ldtInicio = DateTime.Now;
            try
            {
                object[] data_in = (object[])pDataIN;
                object[] data_out;
                int lintResultado = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return lintResultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnect, log in again and retry once. The input is cast again because the
                // locals of the try block are out of scope here.
                InicializaServer();
                object[] data_in = (object[])pDataIN;
                object[] data_out;
                int lintResultado = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return lintResultado;
            }
            catch (System.TimeoutException e)
            {
                // As in AS_ApplyUpdates: not run again once the whole operation timeout has run.
                bool lbVencido = DateTime.Now - ldtInicio >= ((IContextChannel)com).OperationTimeout;
                InicializaServer();
                if (lbVencido)
                    throw new COMException(e.GetType().FullName + "  " + Message);
                // Reached only when the call failed before the whole operation timeout ran, so the
                // statement is sent once more.
                object[] data_in = (object[])pDataIN;
                object[] data_out;
                int lintResultado = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return lintResultado;
            }
            catch (Exception e)
            {                
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void Dispose()
        {
            // Closing a faulted WCF channel throws, so a faulted channel is aborted instead; a
            // channel in any other state is closed.
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                { ((IClientChannel)com).Abort(); }
                else ((IClientChannel)com).Close();
            }
        }

    }
}
