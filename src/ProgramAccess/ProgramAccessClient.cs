/*
 * Exposes a remote service to COM clients by forwarding every call through a WCF channel to
 * IProgramWcfService. It converts COM variants such as DBNull into the object arrays the contract
 * expects, and turns failures into COMException. Callers must call Set_Appserver, which stores
 * host and port and opens the channel, and then ProgramLogin, which stores the login data.
 * InicializaServer reuses that stored state to rebuild the channel and log in again before
 * retrying some calls. Dispose closes the current channel, or aborts it if it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Net.Sockets;
using KactusDiscovery;
using ProgramAccess.ServiceReference;

namespace ProgramAccess
{
    /// <summary>
    /// The fixed Guid and ProgId let COM clients create this class by name, and AutoDual exposes
    /// its public members for both early- and late-bound callers.
    /// </summary>
    [Guid("95C9DCA0-D016-434D-930F-2E9D4411CAE2"),
    ProgId("KNmPMUpcBD.KNmPMUpc"),
    ClassInterface(ClassInterfaceType.AutoDual),
    ComVisible(true)]
    public class ProgramAccessClient : IProgramAccess, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs; any call before that throws NullReferenceException,
        /// which the final catch turns into a COMException whose message starts with that type
        /// name.
        /// </summary>
        private IProgramWcfService service = null;

        /// <summary>
        /// Holds the last login input so that InicializaServer can replay ProgramLogin after a
        /// reconnect.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        /// <summary>
        /// InicializaServer uses this field and g_data_out only as out targets of the replayed
        /// login; the text becomes its exception message when the login returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Saved by Set_Appserver so that InicializaServer can open a new channel to the same
        /// endpoint.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Fixed re-login text used in place of the real exception message for timeouts and, in
        /// some methods, communication failures.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        #region IAppServer Members

        /// <summary>
        /// Forwards the call, and on a communication failure or timeout it reconnects once and
        /// repeats it; an exception from the repeated call is not caught here and reaches the
        /// caller as thrown.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = service.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value, which COM interop hands to the caller as a
                // null variant rather than an empty one.
                if (result == null) return System.DBNull.Value;
                return result;
            }
            catch (FaultException Ex)
            {
                // This catch must stay first because FaultException derives from
                // CommunicationException; moved lower, service-side faults would trigger a
                // reconnect and a repeated call instead of reaching the caller.
                throw new System.Runtime.InteropServices.COMException(Ex.Message);

            }
            catch (CommunicationException Ex)
            {
                // Rebuilds the channel and logs in again with the stored data; a failed login
                // throws a COMException from InicializaServer before the repeated call is made.
                InicializaServer();
                result = service.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return System.DBNull.Value;
                return result;
            }
            catch (TimeoutException Ex)
            {
                InicializaServer();
                result = service.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return System.DBNull.Value;
                return result;
            }
            catch (Exception Ex)
            {
                // The type name and the message are joined with no separator, for example
                // "System.InvalidCastException" followed directly by the message text.
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }


        /// <summary>
        /// Normalises the COM arguments into the object array the contract needs, then forwards
        /// them with the same reconnect-and-retry handling as AS_ApplyUpdates.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            // DBNull becomes "", and every non-array value is wrapped in a one-element array:
            // DBNull gives {""} and 5 gives {5}, while an object[] is passed through unchanged.
            if (Params is System.DBNull) Params = "";

            object[] Parametros;

            if (Params is object[] && !(Params is System.DBNull))
            {
                Parametros = (object[])Params;
            }
            else
            {
                Parametros = new object[1];
                Parametros[0] = Params;
            }

            try
            {
                object result = service.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
                // After a call succeeds, the caller's Params is always set to an empty string;
                // anything the service writes back into Parametros is not returned.
                Params = "";
                return result;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

            catch (CommunicationException Ex)
            {
                InicializaServer();
                object result = service.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
                Params = "";
                return result;
            }

            catch (TimeoutException Ex)
            {
                InicializaServer();
                object result = service.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }


        /// <summary>
        /// DBNull becomes the one-element array {""}; any other value must already be an object[].
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            //Todos los métodos com, reciben un arreglo de objetos
            object[] objData;

            if (Data is System.DBNull)
            {
                objData = new object[1];
                objData[0] = "";
            }
            else
            {
                // This cast runs outside the try, so a non-array Data leaves as a plain
                // InvalidCastException instead of a COMException.
                objData = (object[])Data;
            }
            // Tiene que haber un try cach en cada metodo del componente
            try
            {
                return service.AS_DataRequest(ProviderName, objData);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                InicializaServer();
                return service.AS_DataRequest(ProviderName, objData);
            }
            catch (TimeoutException Ex)
            {
                // Unlike a communication failure, a timeout is not retried; the caller gets the
                // type name followed by the re-login text.
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }


        /// <summary>
        /// Only a communication failure triggers a reconnect and a second call; timeouts are
        /// reported with the re-login text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            //Todos los métodos com, envian y reciben un arreglo de objetos
            //Tiene que haber un try cach en cada metodo del componente
            try
            {
                return service.AS_GetProviderNames();
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

            catch (CommunicationException Ex)
            {
                InicializaServer();
                return service.AS_GetProviderNames();
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }


        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            //Todos los métodos com, reciben un arreglo de objetos
            // Tiene que haber un try cach en cada metodo del componente
            try
            {
                return service.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }


            catch (CommunicationException Ex)
            {
                InicializaServer();
                return service.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }


        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            // Tiene que haber un try cach en cada metodo del componente
            try
            {
                return service.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

            catch (CommunicationException Ex)
            {
                InicializaServer();
                return service.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }


        /// <summary>
        /// Not retried on any failure; a communication failure is reported with its own message and
        /// a timeout with the re-login text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            // Tiene que haber un try cach en cada metodo del componente
            try
            {
                service.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }
        #endregion IAppServer Members


        #region IProgramAccess Members

        /// <summary>
        /// Logs in on the service and, unlike the other methods, reports communication failures and
        /// timeouts through its result instead of throwing.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            // Tiene que haber un try cach en cada metodo del componente
            try
            {
                // Stored before the cast and the call, so even a failed login attempt replaces the
                // data that later reconnects will replay.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException here, which the last catch turns
                // into a COMException carrying only its message.
                object[] P_data_in = (Object[])p_data_in;
                object[] data_out;
                int result = service.ProgramLogin(P_data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return result;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

            catch (CommunicationException Ex)
            {
                // Returns 1 with a boxed 0 as output and the exception text as the error;
                // InicializaServer treats 1 as a failed login.
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 1;
            }
            catch (TimeoutException Ex)
            {
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 1;
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
        }


        /// <summary>
        /// DBNull input becomes {""}, and any other value must be an object[]; that cast sits
        /// outside the try, so a wrong type is not wrapped.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            //Todos los métodos COM reciben un arreglo de objetos 
            object[] objParams;
            if (pDataIN is System.DBNull)
            {
                objParams = new object[1];
                objParams[0] = "";
            }
            else objParams = (object[])pDataIN;
            // Tiene que haber un try cach en cada metodo del componente
            try
            {
                object[] data_out;
                int result = service.Generic(objParams, out data_out);
                pDataOUT = data_out;
                return result;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

            catch (CommunicationException Ex)
            {
                // No reconnect here: a dropped channel surfaces as the type name plus the re-login
                // text.
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }


        /// <summary>
        /// From here on, type name and message are separated by two spaces, and no failure triggers
        /// a reconnect.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            //Todos los métodos COM reciben un arreglo de objetos 
            //Tiene que haber un try cach en cada metodo del componente
            try
            {
                return service.BuscarFechaServidor();
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }


        public void ActualizarSalidas(string pStCodProg)
        {
            //Todos los métodos COM reciben un arreglo de objetos 
            //Tiene que haber un try cach en cada metodo del componente
            try
            {
                service.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }


        /// <summary>
        /// The program array must be an object[]; this cast is inside the try, so a wrong type
        /// becomes a COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            //Todos los métodos COM reciben un arreglo de objetos 
            // Tiene que haber un try cach en cada metodo del componente
            try
            {
                object[] objArrPrograma = (object[])pArrPrograma;
                object[] objData_out;
                service.BuscarPathProgramaArreglo(objArrPrograma, pStParams, pStTipUsua, pStCodUsua, out objData_out);
                pDataOUT = objData_out;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }


        /// <summary>
        /// Casts the input to object[] inside the try and forwards it, returning the service's
        /// integer result as is.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            //Todos los métodos COM reciben un arreglo de objetos 
            // Tiene que haber un try cach en cada metodo del componente
            try
            {
                object[] objData_in = (object[])pDataIN;
                return service.GenerarRMT(objData_in);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }


        /// <summary>
        /// Forwards the object[] input with no result; every failure becomes a COMException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            //Todos los métodos COM reciben un arreglo de objetos 
            // Tiene que haber un try cach en cada metodo del componente
            try
            {
                object[] objData_in = (object[])pDataIN;
                service.AsignaEmpresa(objData_in);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }


        /// <summary>
        /// Reconnects and repeats the call once on a communication failure or timeout, casting the
        /// input again in the catch because the try's locals are out of scope there.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] objData_in = (object[])pDataIN;
                object[] objData_out;
                int result = service.EjecutarSQL(objData_in, out objData_out, out pStError);
                pDataOUT = objData_out;
                return result;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

            catch (CommunicationException Ex)
            {
                InicializaServer();
                object[] objData_in = (object[])pDataIN;
                object[] objData_out;
                int result = service.EjecutarSQL(objData_in, out objData_out, out pStError);
                pDataOUT = objData_out;
                return result;
            }
            catch (TimeoutException Ex)
            {
                InicializaServer();
                object[] objData_in = (object[])pDataIN;
                object[] objData_out;
                int result = service.EjecutarSQL(objData_in, out objData_out, out pStError);
                pDataOUT = objData_out;
                return result;
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }
        #endregion IProgramAccess Members

        #region Codigo Agregado
        /// <summary>
        /// COM activation needs a public parameterless constructor; the channel is only created
        /// later, by Set_Appserver.
        /// </summary>
        public ProgramAccessClient()
        {
        }

        /// <summary>
        /// Reconnect sequence used by the retrying methods; it depends on Set_Appserver and
        /// ProgramLogin having stored host, port and login data first.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(this.g_host, this.g_port);
            // ProgramLogin turns communication failures and timeouts into a result of 1, so this
            // check is where a failed reconnect becomes an exception.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores the endpoint for later reconnects and replaces the current channel reference with
        /// a new one.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            // The service proxy is the channel itself, which is why Dispose can cast it to
            // IClientChannel.
            service = new ServiceWrapper<IProgramWcfService>(host, port).Channel;
        }

        /// <summary>
        /// Only the channel held at the moment is closed; a null service means nothing was opened.
        /// </summary>
        public void Dispose()
        {
            if (service != null)
            {
                IClientChannel channel = (IClientChannel)service;
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
        #endregion Codigo Agregado
    }
}
