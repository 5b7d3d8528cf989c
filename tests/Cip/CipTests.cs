/*
 * Checks the connected-CIP client against a local CipServer simulator. The tests read a tag of
 * each CIP type through the factory service, read an array bigger than one reply fragment, read
 * several tags in one request, and cover the failures for a missing tag and a refused session. The
 * constructor seeds tags as pairs of a type code and the bytes from BitConverter. Every connection
 * goes through Options, which points at the simulator's port with DCBA byte order.
 */
using System.Text;
using PlcComm;
using PlcStandIn;
using WellaVia.Cores;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Tools;
using Xunit;
using ProtocolType = WellaVia.Utilities.ComTypes.ProtocolType;

namespace Tests.Cip;

public class CipTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own server, and Dispose
    /// shuts it down.
    /// </summary>
    private readonly CipServer _plc = new CipServer();

    public CipTests()
    {
        _plc.Tags["Run"] = (0xC1, new byte[] { 1 });
        _plc.Tags["Step"] = (0xC2, new byte[] { 7 });
        _plc.Tags["Count"] = (0xC3, BitConverter.GetBytes((short)-1234));
        _plc.Tags["Total"] = (0xC4, BitConverter.GetBytes(123456789));
        _plc.Tags["Speed"] = (0xCA, BitConverter.GetBytes(3.5f));
        _plc.Tags["Angle"] = (0xCB, BitConverter.GetBytes(-2.25));
        _plc.Tags["Flags"] = (0xD3, BitConverter.GetBytes(0x80000001u));
        // The string tag holds a two-byte length of 5 followed by the ASCII text, so ReadString
        // with a limit of 20 returns just "AB123".
        _plc.Tags["Program:Main.Code"] = (0xD0, new byte[] { 5, 0 }.Concat(Encoding.ASCII.GetBytes("AB123")).ToArray());
    }

    public void Dispose() => _plc.Dispose();

    private ConnectionOptions Options() =>
        new ConnectionOptions("127.0.0.1", _plc.Port, "") { EndianType = EndianType.DCBA, ConnectTimeout = 1000 };

    private ICommService Connect()
    {
        // The factory returns a result wrapper whose Content is used only after IsSuccess is
        // asserted, with the message shown if it fails.
        var created = CommServiceFactory.CreateService(ProtocolType.ConnectedCIP);
        Assert.True(created.IsSuccess, created.Message);
        var connected = created.Content.Connect(Options());
        Assert.True(connected.IsSuccess, connected.Message);
        return created.Content;
    }

    [Fact]
    public void FactoryServiceReadsEveryType()
    {
        using var service = Connect();
        Assert.True(service.ReadBool("Run").Content);
        Assert.True(service.ReadBool("Flags").Content);
        Assert.Equal((byte)7, ((CommReadWrite)service).Read("Step", DataType.@byte).Result);
        Assert.Equal((short)-1234, service.ReadInt16("Count").Content);
        Assert.Equal(123456789, service.ReadInt32("Total").Content);
        Assert.Equal(3.5f, service.ReadFloat("Speed").Content);
        Assert.Equal(-2.25, service.ReadDouble("Angle").Content);
        Assert.Equal("AB123", service.ReadString("Program:Main.Code", 20).Content);
    }

    [Fact]
    public void ArrayLongerThanOneFragment()
    {
        // 250 Int32 values make 1000 bytes, for example -7, 993 and 1993 for the first three, so
        // the reply has to be assembled from more than one fragment.
        var values = Enumerable.Range(0, 250).Select(i => i * 1000 - 7).ToArray();
        _plc.Tags["Trend"] = (0xC4, values.SelectMany(BitConverter.GetBytes).ToArray());
        using var service = Connect();
        var read = ((CommReadWrite)service).ReadInt32("Trend", 250);
        Assert.True(read.IsSuccess, read.Message);
        Assert.Equal(values, read.Content);
    }

    [Fact]
    public void SeveralTagsInOneRequest()
    {
        var plc = new WellaVia.CIPComs.Cip();
        Assert.True(plc.Connect(Options()).IsSuccess);
        var read = plc.Read(new[] { "Count", "Total", "Run" }, new[] { 1, 1, 1 });
        Assert.True(read.IsSuccess, read.Message);
        // The combined reply is each tag's bytes concatenated in request order: 2 bytes for Count,
        // 4 for Total and 1 for Run, 7 in all.
        Assert.Equal(BitConverter.GetBytes((short)-1234).Concat(BitConverter.GetBytes(123456789)).Append((byte)1), read.Content);
        plc.Disconnect();
    }

    [Fact]
    public void ErrorPaths()
    {
        var language = StringResources.Language;
        using (var service = Connect())
        {
            var missing = service.ReadInt16("NoSuchTag");
            Assert.False(missing.IsSuccess);
            Assert.Contains(language.AllenBradley04, missing.Message);
            var plc = new WellaVia.CIPComs.Cip();
            Assert.True(plc.Connect(Options()).IsSuccess);
            var several = plc.Read(new[] { "Count", "NoSuchTag" }, new[] { 1, 1 });
            Assert.False(several.IsSuccess);
            Assert.Equal(language.AllenBradley1E, several.Message);
            plc.Disconnect();
        }

        // With one session allowed, the first connection takes it, so later registrations are
        // refused with the session-status text until that connection is disposed.
        _plc.MaxSessions = 1;
        var first = Connect();
        using (var second = CommServiceFactory.CreateService(ProtocolType.ConnectedCIP).Content)
        {
            var refused = second.Connect(Options());
            Assert.False(refused.IsSuccess);
            Assert.Equal(language.AllenBradleySessionStatus02, refused.Message);
            Assert.False(second.Connect(Options()).IsSuccess);   // a retry registers again
        }
        // The Connection constructor reports the same refusal as an ArgumentException instead of a
        // result.
        var thrown = Assert.Throws<ArgumentException>(() => new Connection(ProtocolType.ConnectedCIP, Options()));
        Assert.Contains(language.AllenBradleySessionStatus02, thrown.Message);
        first.Dispose();    // unregisters its session, so the next one is accepted
        Connect().Dispose();
    }
}
