/*
 * Exposes to COM a proxy that passes each call to a session-based WCF channel of IKAcAcupoWCF. It
 * turns COM values such as DBNull or a boxed array into object arrays, and it turns failures into
 * COMException. Set_Appserver must run before any other call, since it creates the channel held in
 * com. ProgramLogin then stores its input in g_data_in. When a call fails on the channel,
 * InicializaServer uses the stored host, service and login data to open a new channel and log in
 * again; some methods then resend the call, others report InactivityMessage. Dispose closes the
 * current channel, or aborts it when it has faulted.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KAcAcupoBD.ServiceReference;
using KactusDiscovery;

namespace KAcAcupoBD
{
    /// <summary>
    /// AutoDual makes COM clients see a dual interface built from the public members in their
    /// declared order. Adding, removing or reordering public members therefore changes the layout
    /// that early-bound clients were built against. The fixed Guid and ProgId are how COM locates
    /// the class.
    /// </summary>
    [Guid("ECB05998-83A0-4D3E-BDBD-3D012FB64B88")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KAcAcupoBD.KAcAcupo")]
    public class KAcAcupo : IKAcAcupo, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended to the exception type name in COMException text for lost connections and
        /// timeouts. The AS_ methods and Generic join the two with no separator, while
        /// BuscarFechaServidor and the methods after it put two spaces between them.
        /// </summary>
        private string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs; after that it is only ever replaced, never cleared. A
        /// call made before Set_Appserver hits a NullReferenceException inside the try, which the
        /// last catch turns into a COMException.
        /// </summary>
        IKAcAcupoWCF com = null;
        /// <summary>
        /// Kept from the last ProgramLogin call so that InicializaServer can repeat the login on a
        /// new channel. It is stored before the service call, so it is kept even when that login
        /// fails.
        /// </summary>
        Object g_data_in;
        /// <summary>
        /// Together with g_Txterror, receives the output and error text of the login that
        /// InicializaServer repeats. The error text becomes the COMException message when that
        /// login returns 1.
        /// </summary>
        Object g_data_out;
        String g_Txterror;
        /// <summary>
        /// Stored by Set_Appserver so that InicializaServer can build the replacement channel with
        /// the same endpoint values.
        /// </summary>
        String g_hostPort;
        String g_service;

        /// <summary>
        /// On a communication error or timeout this reconnects and logs in again. The updates are
        /// sent again only when the channel had already failed before the call, since otherwise
        /// the server may have applied them; a failure during the retry reaches the caller unwrapped.
        /// </summary>
        public Object AS_ApplyUpdates(String ProviderName, Object Delta, Int32 MaxErrors, out Int32 ErrorCount, ref Object OwnerData)
        {
            Object returnValue;

            try
            {
                returnValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop passes to the
                // caller as a null variant rather than an empty one.
                if (returnValue == null) { return DBNull.Value; }
                return returnValue;

            }
            catch (FaultException fx)
            {
                // FaultException is caught first because it derives from CommunicationException. A
                // fault raised by the service therefore keeps its own message and triggers no
                // reconnect.
                throw new System.Runtime.InteropServices.COMException(fx.Message);
            }
            catch (CommunicationObjectFaultedException)
            {
                // This catch must stay before its base, CommunicationException. After the new
                // channel and login, the second call runs outside any try.
                InicializaServer();

                returnValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (returnValue == null) { return DBNull.Value; }
                return returnValue;
            }
            catch (CommunicationException cx)
            {
                InicializaServer();

                // The rebuilt channel serves the next call. The text is the type name followed
                // directly by InactivityMessage, with no space between them.
                throw new System.Runtime.InteropServices.COMException(cx.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// On any communication error or timeout this rebuilds the channel, logs in again and
        /// repeats the same request once. The repeated call is outside the try, so its exceptions
        /// reach the caller without conversion.
        /// </summary>
        public Object AS_GetRecords(String ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options,
                                     String CommandText, ref Object Params, ref Object OwnerData)
        {
            if (CommandText == null) { CommandText = ""; }
            // A DBNull Params becomes an empty string and, not being an array, is wrapped below,
            // so the service receives an array holding one empty string.
            if (Params is DBNull) { Params = ""; }
            Object[] acParams;
            // Arrays pass through unchanged, and any single value is wrapped: Params = 7 gives
            // acParams = { 7 }.
            if (Params is Object[])
            {
                acParams = (Object[])Params;
            }
            else
            {
                acParams = new object[1];
                acParams[0] = Params;
            }
            Object rValue;

            try
            {
                rValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref acParams, ref OwnerData);
                // On every success path the caller gets an empty string back in Params; whatever
                // the service writes into acParams is not copied back.
                Params = "";
                return rValue;
            }
            catch (FaultException fx)
            {
                throw new System.Runtime.InteropServices.COMException(fx.Message);
            }
            catch (CommunicationException)
            {
                // Unlike AS_ApplyUpdates, every CommunicationException here leads to a reconnect
                // and a repeated read, not only one from a channel that had already faulted.
                InicializaServer();

                rValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref acParams, ref OwnerData);
                Params = "";
                return rValue;
            }
            catch (TimeoutException)
            {
                // A timeout is handled the same way: new channel, new login, and one more request
                // with the same arguments.
                InicializaServer();

                rValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref acParams, ref OwnerData);
                Params = "";
                return rValue;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// DBNull is sent as a one-element array holding an empty string. Any other value must
        /// already be an object array: the cast runs before the try, so an InvalidCastException
        /// reaches the caller unconverted.
        /// </summary>
        public Object AS_DataRequest(String ProviderName, Object Data)
        {
            Object[] acData;
            if (Data is DBNull)
            {
                acData = new object[1];
                acData[0] = "";
            }
            else { acData = (Object[])Data; }
            try
            {
                return com.AS_DataRequest(ProviderName, acData);
            }
            catch (FaultException fx)
            {
                throw new System.Runtime.InteropServices.COMException(fx.Message);
            }
            catch (CommunicationException)
            {
                // A communication error leads to one repeat on a new channel. The timeout branch
                // below throws without calling InicializaServer, so the current channel stays in
                // use.
                InicializaServer();

                return com.AS_DataRequest(ProviderName, acData);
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

        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fx)
            {
                throw new System.Runtime.InteropServices.COMException(fx.Message);
            }
            catch (CommunicationException)
            {
                // Same pattern as AS_DataRequest: reconnect and one repeat outside the try, with
                // no reconnect on timeout.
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

        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fx)
            {
                throw new System.Runtime.InteropServices.COMException(fx.Message);
            }
            catch (CommunicationException)
            {
                // One repeat after reconnecting. This repeat is outside the try, so a second
                // failure surfaces as the raw WCF exception.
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

        public Object AS_RowRequest(String ProviderName, Object Row, Int32 RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fx)
            {
                throw new System.Runtime.InteropServices.COMException(fx.Message);
            }
            catch (CommunicationException)
            {
                // Same single repeat as the other read methods. Row and RequestType are sent
                // unchanged both times.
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

        /// <summary>
        /// The only AS_ method that never reconnects. A communication error is passed on with its
        /// own message and the channel is left as it is, until another method's handler rebuilds
        /// it.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fx)
            {
                throw new System.Runtime.InteropServices.COMException(fx.Message);
            }
            catch (CommunicationException cx)
            {
                throw new System.Runtime.InteropServices.COMException(cx.Message);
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


        public int ProgramLogin(object p_data_in, out Object p_data_out, out String p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so InicializaServer replays this input even
                // when this login throws.
                g_data_in = p_data_in;
                // A value that is not an object array throws InvalidCastException here. The last
                // catch then turns it into a COMException carrying only the message.
                Object[] pData = (Object[])p_data_in;
                Object[] dataOut;
                int iReturn = com.ProgramLogin(pData, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return iReturn;
            }
            catch (FaultException fx)
            {
                throw new System.Runtime.InteropServices.COMException(fx.Message);
            }
            catch (CommunicationException cx)
            {
                // Connection problems are reported through the outputs rather than thrown:
                // p_data_out becomes the boxed integer 0, p_txtError gets the exception message,
                // and the result is 0.
                p_data_out = 0;
                p_txtError = cx.Message;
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] pData;
            // DBNull becomes a one-element array holding an empty string. Any other value is cast
            // before the try, so a wrong type throws InvalidCastException straight to the caller.
            if (pDataIN is DBNull) { pData = new object[1]; pData[0] = ""; }
            else { pData = (Object[])pDataIN; }

            try
            {

                Object[] pDataOutArray;
                int rValue = com.Generic(pData, out pDataOutArray);
                pDataOUT = pDataOutArray;
                return rValue;
            }
            catch (FaultException fx)
            {
                throw new System.Runtime.InteropServices.COMException(fx.Message);
            }
            catch (CommunicationException cx)
            {
                // No branch here reconnects, so after a communication error or timeout the channel
                // stays as it was.
                throw new System.Runtime.InteropServices.COMException(cx.GetType().FullName + InactivityMessage);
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

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the DateTime reported by the service. Every failure, including a lost
                // connection, becomes a COMException without a reconnect.
                return com.BuscarFechaServidor();
            }
            catch (FaultException fx)
            {
                throw new System.Runtime.InteropServices.COMException(fx.Message);
            }
            catch (CommunicationException cx)
            {
                // The text has two spaces between the parts, for example the full type name of a
                // TimeoutException, two spaces, then InactivityMessage.
                throw new System.Runtime.InteropServices.COMException(cx.GetType().FullName + "  " + InactivityMessage);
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


        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // The string is forwarded unchanged. Like BuscarPathProgramaArreglo, GenerarRMT
                // and AsignaEmpresa, this method has no reconnect path.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException fx)
            {
                throw new System.Runtime.InteropServices.COMException(fx.Message);
            }
            catch (System.ServiceModel.CommunicationException cx)
            {
                throw new System.Runtime.InteropServices.COMException(cx.GetType().FullName + "  " + InactivityMessage);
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


        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast is inside the try here, so a value that is not an array surfaces as a
                // COMException naming InvalidCastException.
                Object[] pData = (Object[])pArrPrograma;
                Object[] pDataOutArray;
                com.BuscarPathProgramaArreglo(pData, pStParams, pStTipUsua, pStCodUsua, out pDataOutArray);
                // The array from the service is handed back boxed as an Object for the COM caller.
                pDataOUT = pDataOutArray;

            }
            catch (FaultException fx)
            {
                throw new System.Runtime.InteropServices.COMException(fx.Message);
            }
            catch (CommunicationException cx)
            {
                throw new System.Runtime.InteropServices.COMException(cx.GetType().FullName + "  " + InactivityMessage);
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


        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                // The cast sits inside the try, as in BuscarPathProgramaArreglo, and the service's
                // integer is returned as it is.
                Object[] pData = (Object[])pDataIN;
                return com.GenerarRMT(pData);
            }
            catch (FaultException fx)
            {
                throw new System.Runtime.InteropServices.COMException(fx.Message);
            }
            catch (CommunicationException cx)
            {
                throw new System.Runtime.InteropServices.COMException(cx.GetType().FullName + "  " + InactivityMessage);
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


        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                // A value that is not an array ends in the last catch and becomes a COMException.
                Object[] pData = (Object[])pDataIN;
                com.AsignaEmpresa(pData);
            }
            catch (FaultException fx)
            {
                throw new System.Runtime.InteropServices.COMException(fx.Message);
            }
            catch (CommunicationException cx)
            {
                throw new System.Runtime.InteropServices.COMException(cx.GetType().FullName + "  " + InactivityMessage);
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
        /// Reconnects on either a lost connection or a timeout. The statement is sent again only
        /// when the channel had already failed before the call, as otherwise the server may have
        /// run it.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {

            try
            {
                Object[] pData = (Object[])pDataIN;
                Object[] dataOut;
                int iReturn = com.EjecutarSQL(pData, out dataOut, out pStError);
                pDataOUT = dataOut;
                return iReturn;
            }
            catch (FaultException fx)
            {
                throw new System.Runtime.InteropServices.COMException(fx.Message);
            }
            catch (CommunicationObjectFaultedException)
            {
                InicializaServer();

                // The cast is repeated because pData from the try block is out of scope in this
                // catch.
                Object[] pData = (Object[])pDataIN;
                Object[] dataOut;
                int iReturn = com.EjecutarSQL(pData, out dataOut, out pStError);
                pDataOUT = dataOut;
                return iReturn;
            }
            catch (CommunicationException cx)
            {
                // The channel is rebuilt for the next call, and the failure is reported instead of
                // the statement being resent.
                InicializaServer();

                throw new COMException(cx.GetType().FullName + "  " + InactivityMessage);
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



        /// <summary>
        /// COM creates the class through this public parameterless constructor. No channel exists
        /// until Set_Appserver is called.
        /// </summary>
        public KAcAcupo()
        {
        }

        /// <summary>
        /// Rebuilds the session in two steps: a new channel for the stored host and service, then a
        /// fresh login with g_data_in. Only a login result of 1 throws; any other result lets the
        /// caller continue, for example with a retry.
        /// </summary>
        private void InicializaServer()
        {

            Set_Appserver(g_hostPort, g_service);

            // This calls the public ProgramLogin, so a communication error during this login
            // returns 0 with the text in g_Txterror instead of throwing.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) { throw new System.Runtime.InteropServices.COMException(g_Txterror); }
        }

        /// <summary>
        /// Can be called again at any time. The new channel is assigned before the old one is
        /// aborted, so once com is set it is never null.
        /// </summary>
        public void Set_Appserver(String hostPort, String service)
        {
            g_hostPort = hostPort;
            g_service = service;

            // Replaces the channel and releases the previous one, which may have faulted.
            IKAcAcupoWCF previous = com;
            com = new ServiceWrapper<IKAcAcupoWCF>(hostPort, service).Channel;
            if (previous != null) { ((IClientChannel)previous).Abort(); }
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // Close on a faulted WCF channel throws, so a faulted channel is aborted instead. A
            // channel that was never created, with com still null, is skipped.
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
