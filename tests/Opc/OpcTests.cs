/*
 * Starts one OPC UA server for the whole test class and drives it through three client layers: the
 * raw OpcUaService, the factory-made service and the Connection wrapper. OpcServerFixture picks a
 * free loopback port, starts the server and polls until the background Monitor loop has finished
 * its first pass, so each test sees channel-filled values. The tests check the browse tree built
 * from the XML, values read from channels, and writes read back despite the one-second refresh.
 * They also cover user-name login, the account file PlcComm.json, which one test rewrites and
 * restores, and several failure paths.
 */
using Opc.Ua;
using PlcComm;
using PlcComm.OpcServers;
using WellaVia.Cores;
using WellaVia.Nodes;
using WellaVia.OpcComs;
using Xunit;
using ProtocolType = WellaVia.Utilities.ComTypes.ProtocolType;

namespace Tests.Opc;

/// <summary>
/// The PlcComm server, started once by OpcServerBase.Execute on a free loopback port, with tests/Opc/NodeDatas.xml
/// and the login account of PlcComm's PlcComm.json.
/// </summary>
public class OpcServerFixture
{
    /// <summary>
    /// xUnit builds this fixture once and shares it across every test in OpcTests, so the server
    /// start and the wait below happen only once for the class.
    /// </summary>
    public OpcServerFixture()
    {
        Port = Ports.Free();
        // The port is put into the environment before Execute runs; in this fixture that is the
        // only place the chosen port is handed to the server.
        Environment.SetEnvironmentVariable("OPCUA_STANDIN_PORT", Port.ToString());
        new OpcServerBase().Execute();

        // The Monitor loop fills the variables in the background; wait (bounded) until its first pass has
        // reached the last variable, which it marks Bad, so it reads without a value.
        var opc = new OpcUaService();
        Assert.True(opc.AnonymousConnect(Url, "fixture").IsSuccess);
        var last = new List<RequestNode> { new RequestNode { NodeAddress = "ns=2;s=S7.Device3.Speed" } };
        // The loop keeps polling every 50 ms while the read succeeds and Speed still has a value,
        // and gives up after 5000 ms. A failed read also ends it early.
        for (var waited = 0; waited < 5000 && opc.UARead(last, null).IsSuccess && last[0].ReadVarValue != null; waited += 50)
            Thread.Sleep(50);
        opc.DisConnect();
    }

    public int Port { get; }

    public string Url => $"opc.tcp://127.0.0.1:{Port}";
}

public class OpcTests : IClassFixture<OpcServerFixture>
{
    private const string Temperature = "ns=2;s=ModbusTCP.Device1.Temperature";
    private const string Humidity = "ns=2;s=ModbusTCP.Device1.Humidity";
    private const string Pressure = "ns=2;s=ModbusRTU.Device2.Pressure";
    private const string Speed = "ns=2;s=S7.Device3.Speed";

    private readonly OpcServerFixture _server;

    public OpcTests(OpcServerFixture server) => _server = server;

    private OpcUaService ConnectAnonymously()
    {
        var opc = new OpcUaService();
        var connected = opc.AnonymousConnect(_server.Url, "tests");
        Assert.True(connected.IsSuccess, connected.Message);
        return opc;
    }

    /// <summary>
    /// Display names come back in browse order, so the assertions below also check the order in
    /// which the XML declares the nodes.
    /// </summary>
    private static string[] Names(OpcUaService opc, string nodeId) =>
        opc.BrowseNodes(nodeId).Content.Select(r => r.DisplayName.Text).ToArray();

    [Fact]
    public void ServerBuildsNodesFromXmlAndMonitorFillsThemFromChannels()
    {
        var opc = ConnectAnonymously();
        // i=85 is the standard OPC UA Objects folder; the three protocol folders sit directly
        // under it.
        Assert.Equal(new[] { "ModbusTCP", "ModbusRTU", "S7" }, Names(opc, "i=85"));
        Assert.Equal(new[] { "Device1" }, Names(opc, "ns=2;s=ModbusTCP"));
        Assert.Equal(new[] { "Temperature", "Humidity" }, Names(opc, "ns=2;s=ModbusTCP.Device1"));
        Assert.Equal(new[] { "Pressure" }, Names(opc, "ns=2;s=ModbusRTU.Device2"));

        var nodes = new List<RequestNode> { new RequestNode { NodeAddress = Temperature }, new RequestNode { NodeAddress = Pressure } };
        var read = opc.UARead(nodes, null);
        Assert.True(read.IsSuccess, read.Message);
        Assert.Equal(456, nodes[0].ReadVarValue);
        Assert.Equal(123, nodes[1].ReadVarValue);
        opc.DisConnect();
    }

    [Fact]
    public void FactoryServiceReadsChannelValueAndReadsBackAWrite()
    {
        var created = CommServiceFactory.CreateService(ProtocolType.OpcUa);
        Assert.True(created.IsSuccess, created.Message);
        using var service = created.Content;
        // The third argument is the PLC name, which OPC UA does not use, so it is null here.
        var connected = service.Connect(new ConnectionOptions("127.0.0.1", _server.Port, null));
        Assert.True(connected.IsSuccess, connected.Message);
        Assert.Equal(456, service.ReadInt16(Temperature).Content);

        // The Monitor loop refreshes every variable from its channel each second, so it may overwrite the
        // written value before the read; a later try then falls between two refreshes.
        var readBack = false;
        // Up to three write-then-read tries; the loop stops at the first one that reads 789 back,
        // and the test fails only if all three are overwritten.
        for (var i = 0; i < 3 && !readBack; i++)
        {
            var written = ((OpcUaCommService)service).Write(Humidity, (short)789);
            Assert.True(written.IsSuccess, written.Message);
            readBack = service.ReadInt16(Humidity).Content == 789;
        }
        Assert.True(readBack);
    }

    [Fact]
    public void ConnectionReadsChannelValueAndReadsBackAWrite()
    {
        using var connection = new Connection(ProtocolType.OpcUa, Connection.CreateOption("127.0.0.1", _server.Port, null));
        Assert.Equal(123, connection.Int16(Pressure));
        var readBack = false;
        for (var i = 0; i < 3 && !readBack; i++)
        {
            connection.Write(Humidity, (short)321);
            readBack = connection.Int16(Humidity) == 321;
        }
        Assert.True(readBack);
    }

    [Fact]
    public async Task UserNameLoginAcceptsItsUserAndRefusesAWrongPassword()
    {
        var opc = new OpcUaService();
        // The session is disposed once the read inside the using has succeeded, before the
        // wrong-password attempt.
        using (var session = await opc.UserNameConnectAsync("abc", "123", _server.Url, "user", 3000))
            Assert.True(opc.UARead(new List<RequestNode> { new RequestNode { NodeAddress = Temperature } }, null).IsSuccess);
        // A wrong password surfaces as a thrown ServiceResultException, not a failed result, and
        // its code must be BadUserAccessDenied.
        var refused = await Assert.ThrowsAsync<ServiceResultException>(() => opc.UserNameConnectAsync("abc", "456", _server.Url, "user", 3000));
        Assert.Equal(StatusCodes.BadUserAccessDenied, refused.StatusCode.Code);
    }

    [Fact]
    public async Task UserNameLoginTakesItsAccountFromTheSetting()
    {
        // PlcComm.json is read from the working directory; its content is saved first and restored
        // in finally, so later tests log in with the original account.
        var account = File.ReadAllText("PlcComm.json");
        File.WriteAllText("PlcComm.json", """{ "UserName": "operator", "Password": "456" }""");
        try
        {
            using var session = await new OpcUaService().UserNameConnectAsync("operator", "456", _server.Url, "user", 3000);
            Assert.True(session.Connected);
        }
        finally { File.WriteAllText("PlcComm.json", account); }
    }

    [Fact]
    public void ReadsSkipANodeWithoutAddressAndAsyncReadReturnsWithValuesSet()
    {
        var opc = ConnectAnonymously();
        // The first node has an empty address; the read must still succeed and fill the second
        // node's value.
        var nodes = new List<RequestNode> { new RequestNode { NodeAddress = "" }, new RequestNode { NodeAddress = Temperature } };
        var read = opc.UARead(nodes, null);
        Assert.True(read.IsSuccess, read.Message);
        Assert.Equal(456, nodes[1].ReadVarValue);

        var called = false;
        nodes = new List<RequestNode> { new RequestNode { NodeAddress = Pressure } };
        // The callback sleeps 100 ms before setting called, so the assertion after it shows that
        // UAReadAsync returns only once the callback has run.
        Assert.True(opc.UAReadAsync(nodes, () => { Thread.Sleep(100); called = true; }).IsSuccess);
        Assert.True(called);
        Assert.Equal(123, nodes[0].ReadVarValue);
        opc.DisConnect();
    }

    [Fact]
    public void VariableWhoseProtocolHasNoChannelReadsBad()
    {
        var created = CommServiceFactory.CreateService(ProtocolType.OpcUa);
        using var service = created.Content;
        Assert.True(service.Connect(new ConnectionOptions("127.0.0.1", _server.Port, null)).IsSuccess);
        // Speed is the variable the Monitor loop marks Bad, so the read yields no value and fails
        // with the expected message.
        var read = service.ReadInt16(Speed);
        Assert.False(read.IsSuccess);
        Assert.Contains("读取节点数据为空", read.Message);
    }

    [Fact]
    public void ConnectingWhereNothingListensFailsWithMessage()
    {
        // Ports.Free returns a port with no listener, so the Connection constructor throws an
        // ArgumentException and does not return a failed result.
        var failed = Assert.Throws<ArgumentException>(() => new Connection(ProtocolType.OpcUa, Connection.CreateOption("127.0.0.1", Ports.Free(), null)));
        Assert.StartsWith("连接设备失败：", failed.Message);
    }
}
