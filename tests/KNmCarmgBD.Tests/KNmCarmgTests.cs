/*
 * Drives the KNmCarmg client against an in-process KactusService host on a free loopback port,
 * with a new host and client for each test, and checks what each call sends and returns. The
 * service keeps provider packets and its Received log in static fields, so data stored by one test
 * is still visible to later tests in the same run. The login flag belongs to a service session, so
 * it is lost when the host is restarted or closed. Server faults are expected to reach the caller
 * as COMException, and dropped connections as a renewed login or a failure code.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusServer;
using KNmCarmgBD;
using Xunit;

public class KNmCarmgTests : IDisposable
{
    readonly int port;
    ServiceHost host;
    readonly KNmCarmg server = new KNmCarmg();
    object dataOut, ownerData;
    string error;

    public KNmCarmgTests()
    {
        // Binding port 0 lets the system pick a free port; the listener is stopped at once so the
        // service host can take that port, which Restart reuses.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        host = KactusService.Open(port);
        server.Set_Appserver("localhost", port.ToString());
    }

    public void Dispose()
    {
        server.Dispose();
        // Abort rather than Close, because a test may already have closed the host, and Abort
        // works in any state.
        host.Abort();
    }

    void LogIn()
    {
        Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
    }

    /// <summary>
    /// The new host on the same port has no sessions, so the client's next call reaches a service
    /// that has not seen ProgramLogin; the static packet store survives the restart.
    /// </summary>
    void Restart()
    {
        host.Close();
        host = KactusService.Open(port);
    }

    byte[] Records(string provider, int count, object parameters, out int recsOut)
    {
        return (byte[])server.AS_GetRecords(provider, count, out recsOut, 0, null, ref parameters, ref ownerData);
    }

    object Apply(string provider, byte[] delta)
    {
        int errorCount;
        object result = server.AS_ApplyUpdates(provider, delta, -1, out errorCount, ref ownerData);
        Assert.Equal(0, errorCount);
        return result;
    }

    [Fact]
    public void ConnectsAndLogsIn()
    {
        LogIn();
        Assert.Equal(new object[] { "Bienvenido ana", 2 }, (object[])dataOut);
        Assert.Equal("", error);
    }

    [Fact]
    public void RefusedLoginReturnsServerCodeAndKeepsSessionOut()
    {
        Assert.Equal(1, server.ProgramLogin(new object[] { "" }, out dataOut, out error));
        Assert.Equal("Usuario no informado", error);
        // The refused login leaves the stub's loggedIn false, so CheckLogin faults with a message
        // that names ProgramLogin.
        COMException ex = Assert.Throws<COMException>(() => server.GenerarRMT(new object[] { "rmt" }));
        Assert.Contains("ProgramLogin", ex.Message);
    }

    [Fact]
    public void AppliedUpdatesComeBackAsRecords()
    {
        LogIn();
        // The stub returns null, and the test expects it to arrive as DBNull.Value.
        Assert.Equal(DBNull.Value, Apply("Empleados", new byte[] { 1, 2 }));
        Apply("Empleados", new byte[] { 3 });
        int recsOut;
        // Count -1 joins both packets, {1,2} and {3}, into {1,2,3} and reports 2 packets; Count 1
        // takes only the first packet, {1,2}.
        Assert.Equal(new byte[] { 1, 2, 3 }, Records("Empleados", -1, DBNull.Value, out recsOut));
        Assert.Equal(2, recsOut);
        Assert.Equal(new byte[] { 1, 2 }, Records("Empleados", 1, DBNull.Value, out recsOut));
        Assert.Equal(1, recsOut);
    }

    [Fact]
    public void GetRecordsSendsCommandTextAndParamsAsArrays()
    {
        LogIn();
        Apply("Conceptos", new byte[] { 7 });
        object parameters = DBNull.Value;
        int recsOut;
        server.AS_GetRecords("Conceptos", -1, out recsOut, 0, null, ref parameters, ref ownerData);
        // The stub leaves Params as it received them, and the test expects DBNull.Value to come
        // back as an empty string.
        Assert.Equal("", parameters);
        Records("Conceptos", -1, "uno", out recsOut);
        Records("Conceptos", -1, new object[] { "dos", 3 }, out recsOut);
        // The stub logs the joined Params last, so the entries show how DBNull.Value, a single
        // value and an array arrive; filtering by provider keeps out entries that other tests
        // added to the shared log.
        Assert.Equal(new[] { "AS_GetRecords:Conceptos::", "AS_GetRecords:Conceptos::uno", "AS_GetRecords:Conceptos::dos|3" },
            KactusService.Received.FindAll(r => r.StartsWith("AS_GetRecords:Conceptos:")));
    }

    [Fact]
    public void ProviderNamesAndParamsComeFromTheStore()
    {
        LogIn();
        Apply("Cargos", new byte[] { 1 });
        // Contains rather than Equal, because the static store also holds providers from other
        // tests; AS_GetParams returns the packet count, which is 1 because only this test applies
        // to Cargos.
        Assert.Contains("Cargos", ((string)server.AS_GetProviderNames()).Split(','));
        Assert.Equal(1, server.AS_GetParams("Cargos", ref ownerData));
    }

    [Fact]
    public void ProviderRequestsSendDataAndReturnRefValues()
    {
        LogIn();
        // The stub joins Data after the colon, so DBNull.Value must arrive as an array that joins
        // to nothing.
        Assert.Equal("Cargos:", server.AS_DataRequest("Cargos", DBNull.Value));
        Assert.Equal("Cargos:a|b", server.AS_DataRequest("Cargos", new object[] { "a", "b" }));
        Assert.Equal("fila", server.AS_RowRequest("Cargos", "fila", 4, ref ownerData));
        // The stub copies RequestType into OwnerData; below, AS_Execute moves the incoming Params
        // into OwnerData and then replaces Params with the provider and the command.
        Assert.Equal(4, ownerData);
        object parameters = "p1";
        server.AS_Execute("Cargos", "borrar", ref parameters, ref ownerData);
        Assert.Equal("Cargos:borrar", parameters);
        Assert.Equal("p1", ownerData);
    }

    [Fact]
    public void GenericSendsDataAndReturnsTheAnswer()
    {
        LogIn();
        // The stub echoes the array and returns its length, so 1 and {""} show that DBNull.Value
        // reaches it as a one-element array holding an empty string.
        Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "" }, (object[])dataOut);
        Assert.Equal(2, server.Generic(new object[] { "x", 5 }, out dataOut));
        Assert.Equal(new object[] { "x", 5 }, (object[])dataOut);
    }

    [Fact]
    public void BuscarFechaServidorReturnsTheServerClock()
    {
        // No login is needed, because the stub's BuscarFechaServidor skips CheckLogin; the
        // two-minute window allows for the time the call takes.
        Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidasReachesTheServer()
    {
        LogIn();
        server.ActualizarSalidas("NMCARMG");
        Assert.Contains("ActualizarSalidas:NMCARMG", KactusService.Received);
    }

    [Fact]
    public void BuscarPathProgramaArregloReturnsPaths()
    {
        LogIn();
        object paths;
        server.BuscarPathProgramaArreglo(new object[] { "nm1", "nm2" }, "p", "A", "ana", out paths);
        Assert.Equal(new object[] { "/A/ana/nm1?p", "/A/ana/nm2?p" }, (object[])paths);
    }

    [Fact]
    public void GenerarRMTReturnsTheServerCode()
    {
        LogIn();
        // The stub returns the element count, here 3.
        Assert.Equal(3, server.GenerarRMT(new object[] { "2026", "12", "rmt" }));
    }

    [Fact]
    public void AsignaEmpresaReachesTheServer()
    {
        LogIn();
        server.AsignaEmpresa(new object[] { "EMP01", 1 });
        Assert.Contains("AsignaEmpresa:EMP01|1", KactusService.Received);
    }

    [Fact]
    public void EjecutarSQLReturnsCodeDataAndError()
    {
        LogIn();
        Assert.Equal(1, server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        Assert.Equal(new object[] { "select 1" }, (object[])dataOut);
        Assert.Equal("", error);
    }

    [Fact]
    public void ProcesarReturnsCodeDataAndErrorOrZeroWhenTheConnectionFails()
    {
        LogIn();
        Assert.Equal(2, server.Procesar(new object[] { "nomina", 7 }, out dataOut, out error));
        Assert.Equal(new object[] { "nomina", 7 }, (object[])dataOut);
        Assert.Equal("", error);
        host.Close();
        // With the host closed, the test expects a code of zero and an error text rather than an
        // exception.
        Assert.Equal(0, server.Procesar(new object[] { "nomina" }, out dataOut, out error));
        Assert.NotEmpty(error);
    }

    [Fact]
    public void ServerFaultReachesCallerAsCOMException()
    {
        LogIn();
        int recsOut;
        COMException ex = Assert.Throws<COMException>(() => Records("NoExiste", -1, DBNull.Value, out recsOut));
        Assert.Contains("Proveedor desconocido: NoExiste", ex.Message);
    }

    [Fact]
    public void DroppedConnectionIsMendedByLoggingInAgain()
    {
        LogIn();
        Restart();
        // No LogIn after a Restart: these calls pass only if the client logs in again by itself,
        // since a new session would fail CheckLogin, and the packet {9} lives on in the static
        // store.
        Assert.Equal(DBNull.Value, Apply("Bancos", new byte[] { 9 }));
        Restart();
        int recsOut;
        Assert.Equal(new byte[] { 9 }, Records("Bancos", -1, DBNull.Value, out recsOut));
        Restart();
        Assert.Equal(1, server.EjecutarSQL(new object[] { "select 2" }, out dataOut, out error));
    }

    [Fact]
    public void ProgramLoginReturnsOneWhenTheConnectionFails()
    {
        LogIn();
        host.Close();
        Assert.Equal(1, server.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
        Assert.NotEmpty(error);
    }

    [Fact]
    public void ProviderRequestAfterADroppedConnectionThrowsTheInactivityMessage()
    {
        LogIn();
        host.Close();
        COMException ex = Assert.Throws<COMException>(() => server.AS_DataRequest("Cargos", DBNull.Value));
        // The stub never sends this text, so it comes from the client side.
        Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        LogIn();
        server.Dispose();
        // The host is still open, yet the call is expected to fail once the client is disposed.
        Assert.Throws<COMException>(() => server.GenerarRMT(new object[] { "rmt" }));
    }

    [Fact]
    public void DisposeAfterTheServerWentAway()
    {
        LogIn();
        host.Close();
        Assert.Throws<COMException>(() => server.GenerarRMT(new object[] { "rmt" }));
        // Dispose after a failed call must not throw; the fixture's Dispose then calls it a second
        // time.
        server.Dispose();
    }
}
