/*
 * Tests three parts of the shared communication core: mapping bytes onto a model's PlcMap
 * properties, rejecting an unknown FINS error code, and reading a reply whose body arrives in two
 * TCP segments, for both the CIP and the FINS unit.
 */
using System.Net;
using System.Net.Sockets;
using WellaVia.Cores;
using WellaVia.FinsComs;
using WellaVia.FinsComs.FinsUtils;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Results;
using Xunit;

namespace Tests.Cores;

public class CoresTests
{
    public class Sample
    {
        /// <summary>
        /// Offset 2 takes the short from bytes 2 and 3. With the buffer {9, 9, 1, 2} the value is
        /// 0x0102, so the conversion puts the high byte first.
        /// </summary>
        [PlcMap(DataType = typeof(short), Offset = 2)]
        public short Count { get; set; }
    }

    [Fact]
    public void TransDataModelFillsAndReturnsTheModel()
    {
        var result = new ByteTransformBase().TransDataModel<Sample>(new byte[] { 9, 9, 1, 2 }, typeof(Sample));
        Assert.True(result.IsSuccess, result.Message);
        Assert.Equal(0x0102, result.Content.Count);
    }

    [Fact]
    public void AnUnknownFinsErrorCodeIsAFailure()
    {
        Assert.False(FinsErrors.GetCommandError(0x7F, 0x7F).Success);
    }

    /// <summary>The server sends the reply's body in two segments, 200 ms apart.</summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AReplyBodyInTwoSegmentsIsReadWhole(bool cip)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // CIP: 24-byte header, body length in bytes 2-3 (low first); FINS: 8-byte header, length in bytes 4-7 (high first)
        var header = new byte[cip ? 24 : 8];
        // The body length is 4, but only 2 body bytes are sent at first, so a reader that stopped
        // after the first receive would return an incomplete reply.
        header[cip ? 2 : 7] = 4;
        var server = Task.Run(() =>
        {
            using var client = listener.AcceptSocket();
            // The server waits for the client's request before it replies.
            client.Receive(new byte[64]);
            client.Send(header.Concat(new byte[] { 1, 2 }).ToArray());
            Thread.Sleep(200);
            client.Send(new byte[] { 3, 4 });
            // This last Receive keeps the socket open until the client closes it, so the close
            // does not cut off the reply.
            client.Receive(new byte[1]);
        });
        PrirelinResult<byte> reply;
        if (cip)
        {
            var unit = new CommUnitCip("127.0.0.1", port);
            Assert.True(unit.Open(3000).IsSuccess);
            reply = unit.SendAndReceive(new List<byte> { 0 }, 1024, 0);
            unit.Close();
        }
        else
        {
            var unit = new CommUnitFins("127.0.0.1", port);
            Assert.True(unit.Open(3000).IsSuccess);
            reply = unit.SendAndReceive(new List<byte> { 0 }, 1024, 0);
            unit.Close();
        }
        Assert.True(reply.IsSuccess, reply.Message);
        // Datas includes the header, so the header's length is skipped before the body is
        // compared.
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, reply.Datas.Skip(header.Length));
        server.Wait(2000);
        listener.Stop();
    }
}
