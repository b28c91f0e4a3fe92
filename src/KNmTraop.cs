/*
 * Exposes a remote WCF service to COM clients. Each public method casts COM variants to the
 * service's object[] shapes, forwards the call over the session channel held in com, and turns WCF
 * exceptions into COMException. Set_Appserver must run before the forwarding methods, since they
 * dereference com without a null check. ProgramLogin caches its input in g_data_in, and
 * InicializaServer combines that cache with g_server and g_serviceName to open a fresh channel and
 * log in again. Several methods call InicializaServer after a CommunicationException, some also
 * after a TimeoutException, and then repeat the call once; Dispose releases the last channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KNmTraopBD.ServiceReference;
using Midas;


namespace KNmTraopBD
{
    /// <summary>
    /// AutoDual exposes the public members, including the IAppServer methods and Dispose, through a
    /// dual class interface as well as through IAppServerBridge.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmTraopBD.KNmTraop")]
    [Guid("0FFDC0C9-E4D8-4A7F-95B7-4E9572EE07FF")]
    public class KNmTraop : IAppServerBridge, IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy for the current session, replaced by each Set_Appserver call. It is cast to
        /// IClientChannel for Abort, Close and State, so whatever Channel returns must implement
        /// that interface.
        /// </summary>
        IKNmTraopWCF com;
        /// <summary>
        /// Fixed user-facing text in Spanish. It takes the place of the exception's own message
        /// when a method reports a lost connection or timeout instead of reconnecting.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        
        /// <summary>
        /// Last login input, replayed by InicializaServer; it stays null until ProgramLogin has
        /// run.
        /// </summary>
        Object g_data_in;
        /// <summary>
        /// Receive the outputs of a replayed login; g_Txterror becomes the COMException text when
        /// that login returns 1.
        /// </summary>
        Object g_data_out;
        String g_Txterror;

        /// <summary>
        /// Endpoint arguments kept so that InicializaServer can rebuild the channel with the same
        /// values.
        /// </summary>
        String g_server;
        String g_serviceName;

        /// <summary>
        /// Rebuilds the channel and replays the stored login. A return of 1 is treated as a failed
        /// login and surfaces as a COMException carrying the server's or the connection's error
        /// text; any other value counts as success.
        /// </summary>
        private void InicializaServer()
        {
            // The channel is rebuilt before the login because ProgramLogin sends over com, and a
            // faulted channel would make the replayed login fail as well.
            Set_Appserver(g_server, g_serviceName);
            if(ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        public KNmTraop()
        {

        }
        public void Set_Appserver(string server, string serviceName)
        {
            this.g_server = server;
            this.g_serviceName = serviceName;
            // Aborts the old channel, which may be faulted, so that only the newest one stays open.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<IKNmTraopWCF>(server,serviceName).Channel;
        }

        /// <summary>
        /// A null reply becomes DBNull.Value, which COM interop marshals as a Null variant rather
        /// than Empty. This holds for the first attempt and for both retries.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object retorno;
            // FaultException derives from CommunicationException, so its clause must stay first;
            // otherwise a fault returned by the service would trigger a reconnect and a second
            // submit of Delta.
            try
            {
                retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (retorno == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return retorno;
                }
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Rebuild, log in again and send the same Delta once more. An exception from this
                // second attempt leaves the method unwrapped, because sibling catch clauses do not
                // cover code inside a handler.
                InicializaServer();
                retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (retorno == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return retorno;
                }
            }
            catch (TimeoutException)
            {
                InicializaServer();
                retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (retorno == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return retorno;
                }
            }
            catch (Exception ex)
            {
                // Type name and message are joined with no separator, so System.ArgumentException
                // with message "x" gives "System.ArgumentExceptionx".
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is DBNull)
            {
                Params = "";
            }

            // The service takes an array. An object[] passes through and anything else is wrapped:
            // Params 5 becomes {5}, DBNull becomes {""} after the step above, and null becomes
            // {null}.
            object[] obj;
            if (Params is object[])
            {
                obj = (object[])Params;

            }
            else
            {
               obj = new object[1];
               obj[0] = Params;
            }

            object salida;
            try
            {
                salida = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                // On every successful path Params goes back to the caller as an empty string, and
                // whatever the service wrote into obj is not copied back.
                Params = "";
                return salida;
                
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Same reconnect-and-repeat as AS_ApplyUpdates, reusing obj and CommandText in
                // their normalized form.
                InicializaServer();
                salida = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                Params = "";
                return salida;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                salida = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                Params = "";
                return salida;

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] obj;
            // Only DBNull is replaced. Any other non-array Data fails the cast here, before the
            // try, so it reaches the caller as InvalidCastException rather than COMException. Null
            // passes the check and is sent as a null array.
            if (!(Data is DBNull))
            {
               obj = (object[]) Data;
            }
            else
            {                
                obj = new object[1];
                obj[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, obj);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and repeat once; the catch clauses below do not cover a failure here.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (TimeoutException ex)
            {
                // A timeout is not retried: the caller gets the exception type name followed
                // directly by Message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Retries after a connection failure as AS_DataRequest does, and reports a timeout with
        /// Message.
        /// </summary>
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
        /// Same retry rule as AS_GetProviderNames; OwnerData is passed by reference to the service
        /// on both attempts.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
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
        /// <summary>
        /// Same retry rule as AS_GetProviderNames, with Row passed through uncast.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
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
        /// <summary>
        /// Never reconnects. A CommunicationException is reported with its own message, unlike the
        /// methods that use Message.
        /// </summary>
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

        /// <summary>
        /// Stores the input before the call so a later reconnect can replay it. A connection
        /// failure or timeout does not throw: it returns 1, a failed login, with the exception text
        /// in p_txtError and 0 in p_data_out.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so even a login that fails is the one InicializaServer
                // later replays.
                g_data_in = p_data_in;
                object[] data_out;
                // The cast sits inside the try, so a non-array input surfaces through the last
                // clause as a COMException carrying only the cast's message; null is passed on as
                // a null array.
                int returnValue = com.ProgramLogin((object[])p_data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return returnValue;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // p_data_out gets a boxed 0 here rather than an array, so callers must check the
                // return value before reading it.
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
            object[] pDataObject;
            // As in AS_DataRequest, a non-array, non-DBNull input fails this cast outside the try
            // and escapes as InvalidCastException.
            if (!(pDataIN is DBNull))
            {
                pDataObject = (object[])pDataIN;


            }
            else
            {
                pDataObject = new object[1];
                pDataObject[0] = "";
            }
            try
            {
                object[] pDataObjectOut;
                int retorno = com.Generic(pDataObject, out pDataObjectOut);
                pDataOUT = pDataObjectOut;
                return retorno;

             }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Neither connection failures nor timeouts are retried; both are reported with
                // Message.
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
                // From here on the type name and message are separated by two spaces.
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
                // No reconnect on any failure; the call returns nothing, so success shows only as
                // the absence of an exception.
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
                object[] pDataOUTObject;

                // The cast is inside the try. The out value is set only after the call succeeds,
                // and every failure path throws instead.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTObject);
                pDataOUT = pDataOUTObject;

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
                // A non-array argument fails the cast inside the try and becomes a COMException
                // starting with System.InvalidCastException.
                return com.GenerarRMT((object[])pDataIN);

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
                // Same handling as GenerarRMT, with no result returned.
                com.AsignaEmpresa((object[])pDataIN);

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
            object[] pDataObjectOut;
            int retorno;

            try
            {
                // A non-array input fails the cast inside the try and falls to the last clause.
                // pStError is filled by the service.
                retorno = com.EjecutarSQL((object[])pDataIN, out pDataObjectOut, out pStError);
                pDataOUT = pDataObjectOut;
                return retorno;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and resend the same input once; pStError and pDataOUT take the values
                // from the repeated call.
                InicializaServer();
                retorno = com.EjecutarSQL((object[])pDataIN, out pDataObjectOut, out pStError);
                pDataOUT = pDataObjectOut;
                return retorno;
            }
            catch (TimeoutException)
            {
                // Unlike most methods without a retry, a timeout here also leads to a reconnect
                // and a second run of the same input.
                InicializaServer();
                retorno = com.EjecutarSQL((object[])pDataIN, out pDataObjectOut, out pStError);
                pDataOUT = pDataObjectOut;
                return retorno;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted instead.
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
