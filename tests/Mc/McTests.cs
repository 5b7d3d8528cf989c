/*
 * Exercises the MC protocol clients McQnA3E and McQnA1E against a local McServer simulator. The
 * simulator's Words and Bits tables are keyed by the device codes in the constants, so tests can
 * check exactly what reached the device. The tests cover batch, random and multi-block reads and
 * writes of words, double words and bits, hex numbering of X and Y, Keyence address forms, and the
 * failures for an error end code, an unknown area and a refused connection. Connect3E is the
 * shared setup: it connects with the chosen PLC type and fails the test at once if the connection
 * fails.
 */
using PlcStandIn;
using WellaVia.Cores;
using WellaVia.McComs;
using WellaVia.McComs.McComsUtil;
using Xunit;

namespace Tests.Mc;

public class McTests : IDisposable
{
    /// <summary>
    /// These are the keys the simulator uses for its Words and Bits tables.
    /// </summary>
    private const byte D = 0xA8, M = 0x90, X = 0x9C, Y = 0x9D;

    private readonly McServer _plc = new McServer();

    public void Dispose() => _plc.Dispose();

    /// <summary>
    /// The PLC type picks how addresses are translated; the Keyence test passes its own types here.
    /// </summary>
    private ConnectionOptions Options(McPLCType plcType = McPLCType.McPlc) =>
        new ConnectionOptions("127.0.0.1", _plc.Port, "Mc") { PlcType = plcType, ConnectTimeout = 1000 };

    private McQnA3E Connect3E(McPLCType plcType = McPLCType.McPlc)
    {
        var plc = new McQnA3E();
        var connected = plc.Connect(Options(plcType));
        Assert.True(connected.IsSuccess, connected.Message);
        return plc;
    }

    [Fact]
    public void A3EConnects()
    {
        var plc = new McQnA3E();
        Assert.True(plc.Connect(Options()).IsSuccess);
        Assert.True(plc.IsConnected);
        plc.Disconnect();
        Assert.False(plc.IsConnected);
    }

    [Fact]
    public void A3EWritesAndReadsBackDWords()
    {
        var plc = Connect3E();
        Assert.True(plc.BatchWrite(McAddressArea.D, "100", new List<short> { 1, -2, 300 }).IsSuccess);
        // The raw two-byte write fills D103, so the four-word read returns the three batch values
        // plus 7.
        Assert.True(plc.Write("D103", BitConverter.GetBytes((short)7)).IsSuccess);
        var read = plc.BatchRead<short>("D100", 4);
        Assert.True(read.IsSuccess, read.Message);
        Assert.Equal(new short[] { 1, -2, 300, 7 }, read.Datas);
        // DataBytes holds each word low byte first: -2 is FE FF and 300 (0x012C) is 44, 1.
        Assert.Equal(new byte[] { 1, 0, 0xFE, 0xFF, 44, 1, 7, 0 }, read.DataBytes);
        Assert.Equal(new byte[] { 7, 0 }, plc.ReadBytes("D103", 1).Content);
        // Four bytes cover two words, so D104 gets 8 and D105 gets 9 from one Write.
        Assert.True(plc.Write("D104", new byte[] { 8, 0, 9, 0 }).IsSuccess);
        Assert.Equal(9, _plc.Words[D][105]);
    }

    [Fact]
    public void A3EWritesAndReadsBackInt32()
    {
        var plc = Connect3E();
        // Each int takes two words, so the two values fill D200 to D203.
        Assert.True(plc.BatchWrite(McAddressArea.D, "200", new List<int> { 123456789, -5 }).IsSuccess);
        Assert.Equal(new[] { 123456789, -5 }, plc.BatchRead<int>("D200", 2).Datas);
    }

    [Fact]
    public void A3EWritesAndReadsBackMBits()
    {
        var plc = Connect3E();
        var bits = new List<bool> { true, true, false, true, false };
        Assert.True(plc.BatchWrite(McAddressArea.M, "10", bits).IsSuccess);
        Assert.Equal(bits, plc.BatchRead<bool>("M10", 5).Datas);
    }

    [Fact]
    public void A3ENumbersXAndYBitsInHex()
    {
        var plc = Connect3E();
        // "1E" is read as hex, so the three bits land at indices 0x1E to 0x20; the range end 0x21
        // is exclusive.
        Assert.True(plc.BatchWrite(McAddressArea.Y, "1E", new List<bool> { true, false, true }).IsSuccess);
        Assert.Equal(new[] { true, false, true }, _plc.Bits[Y][0x1E..0x21]);
        Assert.Equal(new[] { true, false, true }, plc.BatchRead<bool>("Y1E", 3).Datas);
        _plc.Bits[X][0x2A] = true;
        Assert.Equal(new[] { true }, plc.BatchRead<bool>("X2A", 1).Datas);
        // Reading a single bit as raw bytes returns {1, 0}.
        Assert.Equal(new byte[] { 1, 0 }, plc.ReadBytes("X2A", 1).Content);
    }

    [Fact]
    public void A3ERandomWritesAndReads()
    {
        var plc = Connect3E();
        // 70000 does not fit in a short, so its parameter is marked IsDoubleWord. A word and a
        // double word can go in one random write, but the bit goes in a separate call with
        // McSubCommands.Bit.
        var words = new List<McDataParameter>
        {
            new McDataParameter { Area = McAddressArea.D, Start = "302", IsDoubleWord = true, Datas = { 70000 } },
            new McDataParameter { Area = McAddressArea.D, Start = "300", Datas = { (short)11 } },
        };
        Assert.True(plc.RandomWrite(words).IsSuccess);
        var bit = new List<McDataParameter> { new McDataParameter { Area = McAddressArea.M, Start = "40", Datas = { true } } };
        Assert.True(plc.RandomWrite(bit, McSubCommands.Bit).IsSuccess);
        Assert.True(_plc.Bits[M][40]);

        var read = new List<McDataParameter>
        {
            new McDataParameter { Area = McAddressArea.D, Start = "300", DataType = typeof(short) },
            new McDataParameter { Area = McAddressArea.D, Start = "302", IsDoubleWord = true, DataType = typeof(int) },
        };
        // RandomRead fills each parameter's Datas in place, with values typed by its DataType.
        var result = plc.RandomRead(read);
        Assert.True(result.IsSuccess, result.Message);
        Assert.Equal((short)11, read[0].Datas[0]);
        Assert.Equal(70000, read[1].Datas[0]);
    }

    [Fact]
    public void A3EMultiBlockWritesAndReads()
    {
        var plc = Connect3E();
        var blocks = new List<McDataParameter>
        {
            new McDataParameter { Area = McAddressArea.D, Start = "400", Datas = { (short)1, (short)2, (short)3 } },
            new McDataParameter { Area = McAddressArea.D, Start = "410", Datas = { (short)9 } },
        };
        Assert.True(plc.MultiWrite(blocks).IsSuccess);

        var read = new List<McDataParameter>
        {
            new McDataParameter { Area = McAddressArea.D, Start = "400", DataType = typeof(short), Count = 3 },
            new McDataParameter { Area = McAddressArea.D, Start = "410", DataType = typeof(short), Count = 1 },
        };
        // MultiRead likewise fills Datas in place, with Count values for each block.
        var result = plc.MultiRead(read);
        Assert.True(result.IsSuccess, result.Message);
        Assert.Equal(new object[] { (short)1, (short)2, (short)3 }, read[0].Datas);
        Assert.Equal(new object[] { (short)9 }, read[1].Datas);
    }

    [Fact]
    public void A1EWritesAndReadsDAndM()
    {
        var plc = new McQnA1E();
        Assert.True(plc.Connect(Options()).IsSuccess);
        Assert.True(plc.Write("D100", BitConverter.GetBytes((short)1234)).IsSuccess);
        var bytes = plc.ReadBytes("D100", 1);    // the 1E frame
        Assert.True(bytes.IsSuccess, bytes.Message);
        Assert.Equal(BitConverter.GetBytes((short)1234), bytes.Content);
        Assert.Equal(new short[] { 1234 }, plc.BatchRead<short>("D100", 1).Datas);
        // BatchRead reports the same raw bytes as ReadBytes for the same word.
        Assert.Equal(bytes.Content, plc.BatchRead<short>("D100", 1).DataBytes);

        Assert.True(plc.BatchWrite(McAddressArea.M, "5", new List<bool> { true, false, true }).IsSuccess);
        Assert.Equal(new[] { true, false, true }, plc.BatchRead<bool>("M5", 3).Datas);
    }

    [Fact]
    public void A1EWritesAllWordsAndMultiBlocksAndReportsSuccess()
    {
        var plc = new McQnA1E();
        Assert.True(plc.Connect(Options()).IsSuccess);
        // Write, MultiWrite and RandomWrite fill D500 to D504 between them, and one five-word
        // block read confirms all of them.
        Assert.True(plc.Write("D500", new byte[] { 1, 0, 2, 0 }).IsSuccess);
        var block = new List<McDataParameter> { new McDataParameter { Area = McAddressArea.D, Start = "502", Datas = { (short)3, (short)4 } } };
        Assert.True(plc.MultiWrite(block).IsSuccess);
        var word = new List<McDataParameter> { new McDataParameter { Area = McAddressArea.D, Start = "504", Datas = { (short)5 } } };
        Assert.True(plc.RandomWrite(word).IsSuccess);
        var read = new List<McDataParameter> { new McDataParameter { Area = McAddressArea.D, Start = "500", DataType = typeof(short), Count = 5 } };
        Assert.True(plc.MultiRead(read).IsSuccess);
        Assert.Equal(new object[] { (short)1, (short)2, (short)3, (short)4, (short)5 }, read[0].Datas);
        Assert.True(plc.RandomRead(new List<McDataParameter> { new McDataParameter { Area = McAddressArea.D, Start = "501", DataType = typeof(short) } }).IsSuccess);
    }

    [Theory]
    [InlineData(McPLCType.Keyence_KV7500)]
    [InlineData(McPLCType.Keyence_KV8000)]
    public void KeyenceAddressesBecomeMcAddresses(McPLCType plcType)
    {
        var plc = Connect3E(plcType);
        // DM10 lands in D10 and MR7 reads M7, as the assertions below check.
        Assert.True(plc.Write("DM10", BitConverter.GetBytes((short)321)).IsSuccess);
        Assert.Equal(321, _plc.Words[D][10]);
        _plc.Bits[M][7] = true;
        Assert.Equal(new[] { true }, plc.BatchRead<bool>("MR7", 1).Datas);
    }

    [Fact]
    public void ErrorEndCodeComesBackAsItsText()
    {
        // The simulator answers D70000 with an error end code, and the message comes from the
        // ResponseError text for "C056".
        var read = Connect3E().BatchRead<short>("D70000", 1);
        Assert.False(read.IsSuccess);
        Assert.Equal(Errors.ResponseError["C056"], read.Message);
    }

    [Fact]
    public void AddressNoTransferAcceptsFails()
    {
        // Q is not an area the client accepts, and its failure message names the rejected address.
        var read = Connect3E().BatchRead<short>("Q100", 1);
        Assert.False(read.IsSuccess);
        Assert.Contains("Q100", read.Message);
    }

    [Fact]
    public void RefusedConnectionFails()
    {
        var plc = new McQnA3E();
        // The test expects nothing to accept on the port from Ports.Free, so the connect fails
        // within the 1000 ms timeout.
        var connected = plc.Connect(new ConnectionOptions("127.0.0.1", Ports.Free(), "Mc") { ConnectTimeout = 1000 });
        Assert.False(connected.IsSuccess);
        Assert.False(plc.IsConnected);
    }
}
