/*
 * Tests the Modbus TCP clients against a local ModbusServer simulator: the factory service for
 * each data type and address form, register and string byte order, the Connection wrapper,
 * HuiChuan letter addresses, the ModbusTcpNetWork and PrirelinModbusTcpClient node clients, a raw
 * TCP service, async reads mixed with sync reads, and the failure paths. Numeric addresses use a
 * five-digit form with a leading area digit, and the rest is the index into the simulator's table:
 * 00003 is Coils[3], 10007 is DiscreteInputs[7] and 40050 is HoldingRegisters[50].
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using PlcComm;
using PlcStandIn;
using WellaVia.Cores;
using WellaVia.ModbusComs;
using WellaVia.ModbusTcpComs;
using WellaVia.TcpComs;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Results;
using Xunit;
using ProtocolType = WellaVia.Utilities.ComTypes.ProtocolType;

namespace Tests.Modbus;

public class ModbusTests : IDisposable
{
    private readonly ModbusServer _plc = new ModbusServer();

    public void Dispose() => _plc.Dispose();

    /// <summary>
    /// ABCD is the default; the byte-order test passes CDAB to swap the order of the two words.
    /// </summary>
    private ConnectionOptions Options(EndianType endian = EndianType.ABCD) =>
        new ConnectionOptions("127.0.0.1", _plc.Port, "ModbusTcp") { EndianType = endian, ConnectTimeout = 1000 };

    private ICommService Connect(ProtocolType protocol, ConnectionOptions options)
    {
        var created = CommServiceFactory.CreateService(protocol);
        Assert.True(created.IsSuccess, created.Message);
        var connected = created.Content.Connect(options);
        Assert.True(connected.IsSuccess, connected.Message);
        return created.Content;
    }

    [Fact]
    public void FactoryServiceWritesAndReadsBackEveryType()
    {
        using var service = Connect(ProtocolType.ModbusTcp, Options());
        Assert.True(service.Write("00003", true).IsSuccess);
        Assert.True(_plc.Coils[3]);
        Assert.True(service.ReadBool("00003").Content);
        Assert.True(service.Write("40001", (short)-1234).IsSuccess);
        Assert.Equal((short)-1234, service.ReadInt16("40001").Content);
        Assert.True(service.Write("40010", 123456789).IsSuccess);
        Assert.Equal(123456789, service.ReadInt32("40010").Content);
        Assert.True(service.Write("40020", 3.5f).IsSuccess);
        Assert.Equal(3.5f, service.ReadFloat("40020").Content);
        Assert.True(service.Write("40030", -2.25).IsSuccess);
        Assert.Equal(-2.25, service.ReadDouble("40030").Content);
        Assert.True(service.Write("40040", "SN-2024-7").IsSuccess);
        // ReadString takes a character count, 9 here, which matches the length of the written
        // text.
        Assert.Equal("SN-2024-7", service.ReadString("40040", 9).Content);

        _plc.HoldingRegisters[50] = 77;
        var byAddress = service.ReadByAddress("40050");
        Assert.True(byAddress.IsSuccess, byAddress.Message);
        // ReadByAddress types its value by area: a short for a 4xxxx register and a bool for a
        // 1xxxx input.
        Assert.Equal((short)77, byAddress.Result);
        _plc.DiscreteInputs[7] = true;
        Assert.Equal(true, service.ReadByAddress("10007").Result);
    }

    [Fact]
    public void EndianTypeAndStringReverseOrderTheRegisters()
    {
        var options = Options(EndianType.CDAB);
        options.StringReverse = true;
        using var service = Connect(ProtocolType.ModbusTcp, options);
        // With CDAB, 0x12345678 is stored low word first: 0x5678 in register 1 and 0x1234 in
        // register 2.
        Assert.True(service.Write("40001", 0x12345678).IsSuccess);
        Assert.Equal(new ushort[] { 0x5678, 0x1234 }, _plc.HoldingRegisters[1..3]);
        Assert.Equal(0x12345678, service.ReadInt32("40001").Content);
        // With StringReverse, "AB" (0x41, 0x42) is stored as 0x4241, with 'A' in the low byte of
        // the register.
        Assert.True(service.Write("40005", "AB").IsSuccess);
        Assert.Equal(0x4241, _plc.HoldingRegisters[5]);
        Assert.Equal("AB", service.ReadString("40005", 2).Content);
    }

    [Fact]
    public void ConnectionWritesWithValidationAndUseReads()
    {
        using (var connection = new Connection(ProtocolType.ModbusTcp, Options(EndianType.CDAB)))
        {
            connection.Write("40002", (short)42, validate: true);
            connection.Write("40060", 7, validate: true);
            Assert.Equal(42, connection.Int16("40002"));
            connection.Write("40003", 2.5f);
            Assert.Equal(2.5f, connection.Single("40003"));
            // Read without a type returns the value typed by its address, here a short.
            Assert.Equal((short)42, connection.Read("40002"));
        }
        // Use passes the connected service to the delegate and returns its result. The 42 written
        // under CDAB reads back unchanged under ABCD because word order does not affect a single
        // register.
        var value = Connection.Use(ProtocolType.ModbusTcp, Options(), cs => cs.ReadInt16("40002").Content);
        Assert.Equal(42, value);
    }

    [Fact]
    public void HuiChuanLetterAddresses()
    {
        using var service = Connect(ProtocolType.HuiChuanModbusTcp, Options());
        // D100 maps to holding register 100. M5 writes coil 5, while reading M6 returns discrete
        // input 6, so letter M writes coils and reads discrete inputs.
        Assert.True(service.Write("D100", (short)321).IsSuccess);
        Assert.Equal(321, _plc.HoldingRegisters[100]);
        Assert.Equal((short)321, service.ReadInt16("D100").Content);
        Assert.True(service.Write("M5", true).IsSuccess);
        Assert.True(_plc.Coils[5]);
        _plc.DiscreteInputs[6] = true;
        Assert.True(service.ReadBool("M6").Content);
        Assert.Equal((short)321, service.ReadByAddress("D100").Result);
    }

    [Fact]
    public void NodeClientReadsAndWritesRegistersAndCoils()
    {
        using var network = new ModbusTcpNetWork();
        // With AddressStartWithZero set, 40008 reaches HoldingRegisters[8].
        var settings = new JObject { ["SlaveAddress"] = 1, ["AddressStartWithZero"] = true, ["DataFormat"] = "CDAB" };
        Assert.True(network.Connect("127.0.0.1", _plc.Port.ToString(), settings).IsSuccess);
        Assert.True(network.Write("40008", (short)555).IsSuccess);
        Assert.Equal(555, _plc.HoldingRegisters[8]);
        Assert.Equal((short)555, network.ReadInt16("40008").Content);
        _plc.Coils[9] = true;
        Assert.True(network.ReadBool("00009").Content);

        var client = new PrirelinModbusTcpClient();
        Assert.True(client.Connect("127.0.0.1", _plc.Port.ToString()).IsSuccess);
        Assert.True(client.ForceCoil(12, true).IsSuccess);
        Assert.True(_plc.Coils[12]);
        Assert.True(client.PreSetMultiReg(20, 1.5f).Content);
        // 1.5f is 0x3FC00000 in IEEE 754, and the register read returns it high byte first.
        Assert.Equal(new byte[] { 0x3F, 0xC0, 0, 0 }, client.ReadKeepReg(20, 2).Content);
        client.DisConnect();
    }

    [Fact]
    public void RawTcpSendsAndReceives()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The peer reads exactly three bytes and sends them back reversed. As a background thread
        // it cannot keep the test process alive if no client ever connects.
        var echo = new Thread(() =>
        {
            using var peer = listener.AcceptTcpClient();
            var buffer = new byte[3];
            peer.GetStream().ReadExactly(buffer);
            peer.GetStream().Write(buffer.Reverse().ToArray());
        }) { IsBackground = true };
        echo.Start();
        using var service = new TcpCommService();
        Assert.True(service.Connect(new ConnectionOptions("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "")).IsSuccess);
        Assert.True(service.SendMsgc(new byte[] { 1, 2, 3 }).IsSuccess);
        // Joining first means the reply has already been sent when ReceiveMsg starts waiting.
        echo.Join(2000);
        Assert.Equal(new byte[] { 3, 2, 1 }, service.ReceiveMsg(2000, 3).Datas);
        listener.Stop();
    }

    [Fact]
    public async Task AsyncReadsKeepTheirOwnResponsesAndReportFailures()
    {
        var plc = new ModbusTcp();
        Assert.True(plc.Connect(Options()).IsSuccess);
        _plc.HoldingRegisters[1] = 11;
        _plc.HoldingRegisters[2] = 22;
        // Each round starts an async read of register 1 and then a sync read of register 2 on the
        // same connection, 20 times. The sync read must get 22 and the callback 11, so the two
        // replies are never swapped.
        for (int i = 0; i < 20; i++)
        {
            var done = new TaskCompletionSource<PrirelinResult<short>>();
            plc.ReadRegistersAsync<short>(1, 3, 1, 1, done.SetResult);
            var sync = plc.Read("40002", 1);
            Assert.True(sync.IsSuccess, sync.Message);
            Assert.Equal(new byte[] { 0, 22 }, sync.DataBytes);
            Assert.Equal((short)11, (await done.Task.WaitAsync(TimeSpan.FromSeconds(3))).Datas[0]);
        }
        var refused = new TaskCompletionSource<PrirelinResult<short>>();
        // Two registers from 65535 run past the register range, and the failure text reaches the
        // callback.
        plc.ReadRegistersAsync<short>(1, 3, 65535, 2, refused.SetResult);
        Assert.Contains("非法数据地址", (await refused.Task.WaitAsync(TimeSpan.FromSeconds(3))).Message);
        plc.Disconnect();

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The peer reads one 12-byte request, the size of a Modbus TCP read request, and closes
        // without replying, so the callback must receive a failure and not wait forever.
        _ = Task.Run(() => { using var c = listener.AcceptTcpClient(); c.GetStream().ReadExactly(new byte[12]); });
        var silent = new ModbusTcp();
        Assert.True(silent.Connect(new ConnectionOptions("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "")).IsSuccess);
        var closed = new TaskCompletionSource<PrirelinResult<short>>();
        silent.ReadRegistersAsync<short>(1, 3, 0, 1, closed.SetResult);
        Assert.False((await closed.Task.WaitAsync(TimeSpan.FromSeconds(3))).IsSuccess);
        listener.Stop();
    }

    [Fact]
    public void NodeClientReportsFailedRequestsAsFailures()
    {
        var client = new PrirelinModbusTcpClient();
        // Before any connect, the request fails through its result instead of throwing.
        Assert.False(client.PreSetMultiReg(20, 1.5f).IsSuccess);
        Assert.True(client.Connect("127.0.0.1", _plc.Port.ToString()).IsSuccess);
        // Connecting an already connected client succeeds again.
        var again = client.Connect("127.0.0.1", _plc.Port.ToString());
        Assert.True(again.IsSuccess, again.Message);
        Assert.False(client.ReadOutputStatus(65535, 2).IsSuccess);
        Assert.False(client.ReadInputStatus(65535, 2).IsSuccess);
        client.DisConnect();

        using var network = new ModbusTcpNetWork();
        Assert.True(network.Connect("127.0.0.1", _plc.Port.ToString(), null).IsSuccess);
        // Two registers starting at 65535 overflow the address range, so the write fails.
        Assert.False(network.Write("465535", new short[] { 1, 2 }).IsSuccess);
    }

    [Fact]
    public void ErrorPaths()
    {
        Assert.Throws<ArgumentException>(() => Connection.ParseProtocolType("Nothing"));

        using var service = Connect(ProtocolType.ModbusTcp, Options());
        var outside = service.ReadInt32("465535");
        Assert.False(outside.IsSuccess);
        Assert.Contains("非法数据地址", outside.Message);
        // "9x" is not a valid address, so the read fails.
        Assert.False(service.ReadInt16("9x").IsSuccess);

        // A short timeout keeps the refused connection attempt quick.
        var refused = new ConnectionOptions("127.0.0.1", Ports.Free(), "ModbusTcp") { ConnectTimeout = 300 };
        var down = CommServiceFactory.CreateService(ProtocolType.ModbusTcp).Content.Connect(refused);
        Assert.False(down.IsSuccess);
        Assert.False(string.IsNullOrEmpty(down.Message));
        // The Connection constructor turns the failed connect into an ArgumentException that
        // carries the connect-failure text.
        var thrown = Assert.Throws<ArgumentException>(() => new Connection(ProtocolType.ModbusTcp, refused));
        Assert.Contains("连接设备失败", thrown.Message);
    }
}
