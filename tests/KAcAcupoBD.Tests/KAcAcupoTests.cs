using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using KAcAcupoBD;
using KAcAcupoBD.ServiceReference;
using Xunit;

/// <summary>
/// Uses the bridge as the COM client does, against the stand-in application server opened in
/// this process on a free loopback port.
/// </summary>
public class KAcAcupoTests : IDisposable
{
    /// <summary>
    /// Static initializers run in textual order, so Address must stay above Server, which reads it.
    /// </summary>
    static readonly string Address = FreeAddress();
    static readonly ServiceHost Server = Open(Address, new DropAfterRun());
    /// <summary>
    /// On a fresh session the company and last exit are empty, so answers show "[ana  ]": ana, a
    /// space, an empty company, a space and an empty last exit.
    /// </summary>
    readonly KAcAcupo bridge = Connect(Address);

    /// <summary>
    /// Opens the stand-in server for one session at a time. Mono's listener may otherwise take a
    /// new connection before it has let go of a closed one, and then it stops accepting.
    /// </summary>
    static ServiceHost Open(string address, DropAfterRun drop)
    {
        // Throttling and DropAfterRun are added before server.Open(), because WCF builds the
        // dispatch runtime from the description when the host opens.
        var server = new ServiceHost(typeof(AppServer.AppServer));
        server.AddServiceEndpoint(typeof(IKAcAcupoWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + address + "/KAcAcupo").EndpointBehaviors.Add(drop);
        server.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 1 });
        server.Open();
        return server;
    }

    static string FreeAddress()
    {
        // Port 0 makes the OS choose a free port; the listener is stopped at once so the service
        // host can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return "127.0.0.1:" + port;
    }

    static KAcAcupo Connect(string address)
    {
        var bridge = new KAcAcupo();
        bridge.Set_Appserver(address, "KAcAcupo");
        object dataOut;
        string error;
        bridge.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error);
        return bridge;
    }

    public void Dispose()
    {
        bridge.Dispose();
    }

    [Fact]
    public void MembersCalledBeforeSetAppserverAreCOMExceptions()
    {
        // Set_Appserver is never called on this bridge, and calls through either interface are
        // expected to throw COMException.
        var unset = new KAcAcupo();
        Assert.Throws<COMException>(() => ((IKAcAcupo)unset).BuscarFechaServidor());
        Assert.Throws<COMException>(() => ((Midas.IAppServer)unset).AS_GetProviderNames());
    }

    [Fact]
    public void ProgramLoginReturnsTheServersResultAndReason()
    {
        object dataOut;
        string error;
        Assert.Equal(0, bridge.ProgramLogin(new object[] { "luis", "secreto" }, out dataOut, out error));
        Assert.Equal(new object[] { "luis" }, dataOut);
        Assert.Equal(1, bridge.ProgramLogin(new object[] { "", "secreto" }, out dataOut, out error));
        Assert.Equal("ProgramLogin: no user was given", error);
    }

    [Fact]
    public void AS_GetRecords()
    {
        int recsOut;
        object parameters = new object[] { "a", 2 };
        object ownerData = "o";
        object result = bridge.AS_GetRecords("P", 10, out recsOut, 3, "SELECT", ref parameters, ref ownerData);
        // The expected line traced: the provider P comes first, then Count 10, Options 3,
        // CommandText, Params {a, 2} and OwnerData o, in the order ReceivedFor is given them.
        Assert.Equal("AS_GetRecords [ana  ] {P, 10, 3, SELECT, {a, 2}, o}", result);
        Assert.Equal(10, recsOut);
        Assert.Equal(result, ownerData);
        Assert.Equal("", parameters);
    }

    [Fact]
    public void AS_ApplyUpdatesTurnsANullResultIntoDBNull()
    {
        int errorCount;
        object ownerData = "o";
        Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("P", new byte[] { 1, 2 }, 5, out errorCount, ref ownerData));
        Assert.Equal(0, errorCount);
        Assert.Equal("AS_ApplyUpdates [ana  ] {P, byte[01-02], 5, o}", ownerData);
    }

    [Fact]
    public void AS_GetProviderNames()
    {
        Assert.Equal("AS_GetProviderNames [ana  ] {}", bridge.AS_GetProviderNames());
    }

    [Fact]
    public void AS_GetParams()
    {
        object ownerData = "o";
        Assert.Equal("AS_GetParams [ana  ] {P, o}", bridge.AS_GetParams("P", ref ownerData));
        Assert.Equal("AS_GetParams [ana  ] {P, o}", ownerData);
    }

    [Fact]
    public void AS_RowRequest()
    {
        object ownerData = "o";
        Assert.Equal("AS_RowRequest [ana  ] {P, row, 2, o}", bridge.AS_RowRequest("P", "row", 2, ref ownerData));
        Assert.Equal("AS_RowRequest [ana  ] {P, row, 2, o}", ownerData);
    }

    [Fact]
    public void AS_DataRequest()
    {
        Assert.Equal("AS_DataRequest [ana  ] {P, {a}}", bridge.AS_DataRequest("P", new object[] { "a" }));
    }

    [Fact]
    public void AS_Execute()
    {
        object parameters = "x";
        object ownerData = "o";
        bridge.AS_Execute("P", "UPDATE", ref parameters, ref ownerData);
        Assert.Equal("AS_Execute [ana  ] {P, UPDATE, x, o}", ownerData);
    }

    [Fact]
    public void Generic()
    {
        object dataOut;
        Assert.Equal(2, bridge.Generic(new object[] { "a", "b" }, out dataOut));
        Assert.Equal(new object[] { "Generic [ana  ] {a, b}" }, dataOut);
    }

    [Fact]
    public void BuscarFechaServidor()
    {
        Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas()
    {
        bridge.ActualizarSalidas("NOMINA");
        // The last exit set here shows as the third field in the brackets, after ana and the empty
        // company.
        Assert.Equal("AS_GetProviderNames [ana  NOMINA] {}", bridge.AS_GetProviderNames());
    }

    [Fact]
    public void BuscarPathProgramaArreglo()
    {
        object dataOut;
        bridge.BuscarPathProgramaArreglo(new object[] { "NOM" }, "p", "T", "U", out dataOut);
        Assert.Equal(new object[] { "BuscarPathProgramaArreglo [ana  ] {{NOM}, p, T, U}" }, dataOut);
    }

    [Fact]
    public void GenerarRMT()
    {
        Assert.Equal(3, bridge.GenerarRMT(new object[] { "a", "b", "c" }));
    }

    [Fact]
    public void AsignaEmpresa()
    {
        bridge.AsignaEmpresa(new object[] { "01" });
        Assert.Equal("AS_GetProviderNames [ana 01 ] {}", bridge.AS_GetProviderNames());
    }

    [Fact]
    public void EjecutarSQL()
    {
        object dataOut;
        string error;
        Assert.Equal(1, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
        Assert.Equal(new object[] { "EjecutarSQL [ana  ] {SELECT 1}" }, dataOut);
        Assert.Equal("", error);
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        // The class's Dispose runs again after this test, so a second Dispose on the bridge must
        // not throw.
        bridge.Dispose();
        Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
    }

    [Fact]
    public void ArgumentsAreAdaptedToTheContract()
    {
        int recsOut;
        object parameters = DBNull.Value;
        object ownerData = "o";
        // A null CommandText is expected to arrive as an empty string, shown by the empty field
        // between commas, and DBNull Params as an empty array.
        Assert.Equal("AS_GetRecords [ana  ] {P, 1, 0, , {}, o}", bridge.AS_GetRecords("P", 1, out recsOut, 0, null, ref parameters, ref ownerData));
        parameters = "x";
        ownerData = "o";
        // A Params value that is not an array is expected to arrive wrapped in a one-element
        // array.
        Assert.Equal("AS_GetRecords [ana  ] {P, 1, 0, q, {x}, o}", bridge.AS_GetRecords("P", 1, out recsOut, 0, "q", ref parameters, ref ownerData));
        Assert.Equal("AS_DataRequest [ana  ] {P, {}}", bridge.AS_DataRequest("P", DBNull.Value));
        object dataOut;
        Assert.Equal(1, bridge.Generic(DBNull.Value, out dataOut));
    }

    [Fact]
    public void ServerFaultsReachTheCallerAsCOMExceptionsWithTheirText()
    {
        object ownerData = "o";
        var fault = Assert.Throws<COMException>(() => bridge.AS_GetParams("", ref ownerData));
        Assert.Equal("AS_GetParams: the provider name is empty", fault.Message);
    }

    /// <summary>When armed, drops the link after the server ran a call, before its answer is sent.</summary>
    class DropAfterRun : IEndpointBehavior, IDispatchMessageInspector
    {
        /// <summary>
        /// Disarmed after each use, so arming it cuts only the next reply.
        /// </summary>
        public bool Armed;

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext) { return null; }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            // Runs after the operation has executed on the server, so aborting here leaves its
            // effects in place while the caller receives no reply.
            if (Armed) { Armed = false; OperationContext.Current.Channel.Abort(); }
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // Registered as the endpoint's message inspector when the host opens, which is why
            // Open adds it before server.Open().
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }

    [Fact]
    public void AfterALostLinkWritesAreNotSentAgainAndOnlyRetryingMembersLogInAgain()
    {
        // A separate host and port keep the dropped links away from the shared Server and the
        // other tests' bridge.
        string address = FreeAddress();
        var drop = new DropAfterRun();
        ServiceHost server = Open(address, drop);
        try
        {
            KAcAcupo writer = Connect(address);
            object dataOut;
            string error;
            drop.Armed = true;
            // The EjecutarSQL call has run on the server before the drop; the caller is expected
            // to get the bridge's lost-session message instead of a result.
            var lost = Assert.Throws<COMException>(() => writer.EjecutarSQL(new object[] { "UPDATE" }, out dataOut, out error));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", lost.Message);
            int errorCount;
            object ownerData = "o";
            drop.Armed = true;
            // AS_ApplyUpdates is also cut after it has run and is expected to throw as well.
            Assert.Throws<COMException>(() => writer.AS_ApplyUpdates("P", new byte[] { 1 }, 0, out errorCount, ref ownerData));
            // The next EjecutarSQL is expected to succeed, and its answer shows ana, so the
            // session in use after the drops has a logged-in user.
            Assert.Equal(1, writer.EjecutarSQL(new object[] { "UPDATE" }, out dataOut, out error));
            Assert.Equal(new object[] { "EjecutarSQL [ana  ] {UPDATE}" }, dataOut);
            drop.Armed = true;
            lost = Assert.Throws<COMException>(() => writer.Generic(new object[] { "a" }, out dataOut));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", lost.Message);
            // After Generic loses its link, a second Generic call is still expected to throw,
            // unlike EjecutarSQL above.
            Assert.Throws<COMException>(() => writer.Generic(new object[] { "a" }, out dataOut));
        }
        finally
        {
            // Closing in finally releases the host and its port even when an assertion fails.
            server.Close();
        }
    }
}
