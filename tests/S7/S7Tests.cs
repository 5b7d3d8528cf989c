using PlcComm;
using PlcStandIn;
using WellaVia.Cores;
using Xunit;
using ProtocolType = WellaVia.Utilities.ComTypes.ProtocolType;

namespace Tests.S7;

public class S7Tests : IDisposable
{
    private readonly S7Server _plc = new S7Server();

    public void Dispose() => _plc.Dispose();

    /// <summary>
    /// A 1000 ms connect timeout keeps a refused connection from stalling a test.
    /// </summary>
    private static ConnectionOptions Options(int port, string plcName) =>
        new ConnectionOptions("127.0.0.1", port, plcName) { ConnectTimeout = 1000 };

    private static ICommService Connect(ConnectionOptions options)
    {
        var created = CommServiceFactory.CreateService(ProtocolType.S7);
        Assert.True(created.IsSuccess, created.Message);
        var connected = created.Content.Connect(options);
        Assert.True(connected.IsSuccess, connected.Message);
        return created.Content;
    }

    [Fact]
    public void FactoryServiceWritesAndReadsBackEveryType()
    {
        using var service = Connect(Options(_plc.Port, "S7300"));
        var s7 = (CommReadWrite)service;
        Assert.True(s7.Write("DB1.DBB0", new byte[] { 1, 2, 3 }).IsSuccess);
        Assert.Equal(new byte[] { 1, 2, 3 }, s7.Read("DB1.DBB0", 3).Content);
        Assert.True(service.Write("DB1.DBW4", (short)-1234).IsSuccess);
        Assert.Equal((short)-1234, service.ReadInt16("DB1.DBW4").Content);
        Assert.True(service.Write("DB1.DBD6", 123456789).IsSuccess);
        Assert.Equal(123456789, service.ReadInt32("DB1.DBD6").Content);
        Assert.True(service.Write("DB1.DBR10", 3.5f).IsSuccess);
        Assert.Equal(3.5f, service.ReadFloat("DB1.DBR10").Content);
        Assert.True(service.Write("DB1.DBX14.3", true).IsSuccess);
        // DBX14.3 is bit 3 of byte 14, so writing true sets that byte to 1 << 3 = 0x08.
        Assert.Equal(0x08, _plc.DataBlocks[1][14]);
        Assert.True(service.ReadBool("DB1.DBX14.3").Content);
        Assert.False(service.ReadBool("DB1.DBX14.2").Content);
        Assert.True(service.Write("DB1.DBB20", "hello").IsSuccess);
        Assert.Equal("hello", service.ReadString("DB1.DBB20", 5).Content);
        // ReadByAddress takes its type from the DBW part of the address and returns the same short
        // that ReadInt16 read.
        Assert.Equal((short)-1234, service.ReadByAddress("DB1.DBW4").Result);

        Assert.True(service.Write("MW10", (short)77).IsSuccess);
        // MW10 spans M bytes 10 and 11; 77 is stored high byte first as {0, 77}.
        Assert.Equal(new byte[] { 0, 77 }, _plc.M[10..12]);
        Assert.Equal((short)77, service.ReadInt16("MW10").Content);
        Assert.True(service.Write("M12.1", true).IsSuccess);
        // M12.1 is bit 1 of M byte 12, giving 0x02.
        Assert.Equal(0x02, _plc.M[12]);
        Assert.True(service.ReadBool("M12.1").Content);
    }

    [Fact]
    public void EdgesAreSeenOncePerChangeAndPerConnection()
    {
        using var otherPlc = new S7Server();
        using var service = Connect(Options(_plc.Port, "S7300"));
        using var other = Connect(Options(otherPlc.Port, "S7300"));
        var s7 = (CommReadWrite)service;
        Assert.True(s7.Write("DB1.DBX0.0", true).IsSuccess);
        // The first rise read after setting the bit is expected to be false; the later rise and
        // fall reads report true once per change.
        Assert.False((bool)s7.ReadBoolRiseEdge("DB1.DBX0.0").Result);
        Assert.True(s7.Write("DB1.DBX0.0", false).IsSuccess);
        Assert.True((bool)s7.ReadBoolFallEdge("DB1.DBX0.0").Result);
        Assert.True(s7.Write("DB1.DBX0.0", true).IsSuccess);
        Assert.True((bool)s7.ReadBoolRiseEdge("DB1.DBX0.0").Result);
        // Edges are tracked per connection: the other connection's PLC never had the bit set, so
        // it sees no rise.
        Assert.False((bool)((CommReadWrite)other).ReadBoolRiseEdge("DB1.DBX0.0").Result);   // the other PLC's bit stays off
        // A second rise read with no change in between returns false.
        Assert.False((bool)s7.ReadBoolRiseEdge("DB1.DBX0.0").Result);
    }

    [Fact]
    public void ConnectionWithPlcNameWritesAndReadsBack()
    {
        using var connection = new Connection(ProtocolType.S7, Connection.CreateOption("127.0.0.1", _plc.Port, "S71500"));
        connection.Write("DB1.DBX12.0", true, validate: true);
        connection.Write("DB1.DBB30", "line7");
        Assert.Equal("line7", connection.String("DB1.DBB30", 5));
    }

    [Theory]
    [InlineData(false, new byte[] { 0x12, 0x34, 0x56, 0x78 })]
    [InlineData(true, new byte[] { 0x78, 0x56, 0x34, 0x12 })]
    public void S71200IsOptimizedChoosesTheByteOrder(bool optimized, byte[] stored)
    {
        var options = Options(_plc.Port, "S71200");
        options.IsOptimized = optimized;
        using var service = Connect(options);
        Assert.True(service.Write("DB1.DBD0", 0x12345678).IsSuccess);
        Assert.Equal(stored, _plc.DataBlocks[1][0..4]);
        Assert.Equal(0x12345678, service.ReadInt32("DB1.DBD0").Content);
    }

    [Fact]
    public void S7200SmartConnectsToRack0Slot1()
    {
        // This server accepts connections only on slot 1; the S7200Smart name must reach it.
        using var smart = new S7Server(slot: 1);
        using var service = Connect(Options(smart.Port, "S7200Smart"));
        Assert.True(service.Write("DB1.DBW0", (short)9).IsSuccess);
        Assert.Equal((short)9, service.ReadInt16("DB1.DBW0").Content);

        // The same server refuses a connection made with the S71500 name, and the message carries
        // the expected refusal text.
        var slot0 = CommServiceFactory.CreateService(ProtocolType.S7).Content.Connect(Options(smart.Port, "S71500"));
        Assert.False(slot0.IsSuccess);
        Assert.Contains("拒绝", slot0.Message);
    }

    [Fact]
    public void ErrorPaths()
    {
        using var service = Connect(Options(_plc.Port, "S71500"));
        // Z10 cannot be parsed as an address, so the read fails before any request is sent.
        var unparsable = service.ReadInt16("Z10");
        Assert.False(unparsable.IsSuccess);
        Assert.Contains("地址错误", unparsable.Message);

        // The server has no DB9, so both the read and the write fail with the not-found message.
        var missingRead = service.ReadInt16("DB9.DBW0");
        Assert.False(missingRead.IsSuccess);
        Assert.Contains("对象不存在", missingRead.Message);
        var missingWrite = service.Write("DB9.DBW0", (short)1);
        Assert.False(missingWrite.IsSuccess);
        Assert.Contains("对象不存在", missingWrite.Message);

        var refused = Options(Ports.Free(), "S71500");
        // A shorter timeout keeps the connect to a port with no listener quick; the Connection
        // constructor then throws.
        refused.ConnectTimeout = 300;
        var thrown = Assert.Throws<ArgumentException>(() => new Connection(ProtocolType.S7, refused));
        Assert.Contains("连接设备失败", thrown.Message);
    }
}
