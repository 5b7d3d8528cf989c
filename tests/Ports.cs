using System.Net;
using System.Net.Sockets;

namespace Tests;

public static class Ports
{
    /// <summary>A loopback port that nothing listens on when it is returned.</summary>
    public static int Free()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
