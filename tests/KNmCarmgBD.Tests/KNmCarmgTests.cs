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
    object dataOut;
    string error;

    public KNmCarmgTests()
    {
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
        host.Abort();
    }

    void LogIn()
    {
        Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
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
        COMException ex = Assert.Throws<COMException>(() => server.GenerarRMT(new object[] { "rmt" }));
        Assert.Contains("ProgramLogin", ex.Message);
    }
}
