// Stands in for a CIP (EtherNet/IP) controller of the Logix kind, the PLC that Cip and CipCommService
// talk to: RegisterSession and UnRegisterSession, and SendRRData whose message (sent direct or inside
// an Unconnected Send) is Read Tag, Read Tag Fragmented or Multiple Service Packet, over a table of
// named tags with their CIP types. Every field is little-endian.
using System.Buffers.Binary;
using System.Text;

namespace PlcStandIn
{
    public class CipServer : StandInServer
    {
        /// <summary>Tag name (dotted parts joined by '.') → CIP type code and the bytes of all its elements.</summary>
        public readonly Dictionary<string, (ushort Type, byte[] Data)> Tags = new Dictionary<string, (ushort Type, byte[] Data)>();

        /// <summary>A RegisterSession beyond this many open sessions is refused with status 0x02.</summary>
        public int MaxSessions { get; set; } = 16;

        /// <summary>The most tag data one reply carries; the rest is left for a later fragment (status 0x06).</summary>
        private const int MaxReplyData = 480;

        private readonly HashSet<uint> _sessions = new HashSet<uint>();
        private uint _lastSession = 0x100;

        public CipServer(int port = 0) : base(port) { }

        // Encapsulation header: command(2) length(2) session(4) status(4) context(8) options(4), then length bytes
        protected override byte[] ReadFrame(Stream stream)
        {
            byte[] head = new byte[24];
            stream.ReadExactly(head);
            byte[] frame = new byte[24 + BinaryPrimitives.ReadUInt16LittleEndian(head.AsSpan(2))];
            head.CopyTo(frame, 0);
            stream.ReadExactly(frame, 24, frame.Length - 24);
            return frame;
        }

        protected override byte[] Answer(byte[] req)
        {
            ushort command = BinaryPrimitives.ReadUInt16LittleEndian(req);
            uint session = BinaryPrimitives.ReadUInt32LittleEndian(req.AsSpan(4));
            byte[] body = req[24..];
            switch (command)
            {
                case 0x65: // RegisterSession: protocol version 1, options 0; the reply echoes them
                    if (body.Length != 4) return Reply(req, 0, 0x65, body);
                    if (BinaryPrimitives.ReadUInt16LittleEndian(body) != 1) return Reply(req, 0, 0x69, body);
                    if (_sessions.Count >= MaxSessions) return Reply(req, 0, 0x02, body);
                    _sessions.Add(++_lastSession);
                    return Reply(req, _lastSession, 0, body);
                case 0x66: // UnRegisterSession: no reply, the receiver closes the connection
                    _sessions.Remove(session);
                    throw new EndOfStreamException("session unregistered");
                case 0x6F: // SendRRData
                    if (!_sessions.Contains(session)) return Reply(req, session, 0x64, body);
                    return Reply(req, session, 0, SendRRData(body));
                default:
                    return Reply(req, session, 0x01, body);
            }
        }

        private static byte[] Reply(byte[] req, uint session, uint status, byte[] body)
        {
            byte[] reply = new byte[24 + body.Length];
            req.AsSpan(0, 2).CopyTo(reply);
            BinaryPrimitives.WriteUInt16LittleEndian(reply.AsSpan(2), (ushort)body.Length);
            BinaryPrimitives.WriteUInt32LittleEndian(reply.AsSpan(4), session);
            BinaryPrimitives.WriteUInt32LittleEndian(reply.AsSpan(8), status);
            req.AsSpan(12, 8).CopyTo(reply.AsSpan(12));  // sender context
            body.CopyTo(reply, 24);
            return reply;
        }

        // interface handle(4) timeout(2) item count(2), items type(2) length(2) data; the answer is
        // a null address item and an unconnected data item (0xB2) holding the reply message
        private byte[] SendRRData(byte[] body)
        {
            byte[] data = Array.Empty<byte>();
            int count = BinaryPrimitives.ReadUInt16LittleEndian(body.AsSpan(6));
            for (int i = 0, pos = 8; i < count; i++, pos += 4 + BinaryPrimitives.ReadUInt16LittleEndian(body.AsSpan(pos + 2)))
            {
                if (BinaryPrimitives.ReadUInt16LittleEndian(body.AsSpan(pos)) == 0xB2)
                    data = body.AsSpan(pos + 4, BinaryPrimitives.ReadUInt16LittleEndian(body.AsSpan(pos + 2))).ToArray();
            }
            // Unconnected Send (0x52) to the connection manager: path, priority, ticks(1), message length(2), message, route
            if (data.Length > 0 && data[0] == 0x52)
            {
                int at = 2 + data[1] * 2 + 2;
                data = data.AsSpan(at + 2, BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(at))).ToArray();
            }
            byte[] message = data.Length < 2 ? Status(0, 0x13) : Execute(data);
            byte[] answer = new byte[16 + message.Length];
            BinaryPrimitives.WriteUInt16LittleEndian(answer.AsSpan(6), 2);
            BinaryPrimitives.WriteUInt16LittleEndian(answer.AsSpan(12), 0xB2);
            BinaryPrimitives.WriteUInt16LittleEndian(answer.AsSpan(14), (ushort)message.Length);
            message.CopyTo(answer, 16);
            return answer;
        }

        // service(1) path size in words(1) path, then the service data
        private byte[] Execute(byte[] msg)
        {
            byte service = msg[0];
            int pathEnd = 2 + msg[1] * 2;
            if (pathEnd > msg.Length) return Status(service, 0x13);
            byte[] path = msg[2..pathEnd];
            byte[] data = msg[pathEnd..];
            switch (service)
            {
                case 0x4C: // Read Tag: element count(2)
                    return data.Length < 2 ? Status(service, 0x13) : ReadTag(service, path, BinaryPrimitives.ReadUInt16LittleEndian(data), 0);
                case 0x52: // Read Tag Fragmented: element count(2) byte offset(4)
                    return data.Length < 6 ? Status(service, 0x13)
                        : ReadTag(service, path, BinaryPrimitives.ReadUInt16LittleEndian(data), (int)BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(2)));
                case 0x0A: // Multiple Service Packet: count(2) offsets(2 each, from count) requests
                    return MultipleService(data);
                default:
                    return Status(service, 0x08);
            }
        }

        private byte[] MultipleService(byte[] data)
        {
            int count = BinaryPrimitives.ReadUInt16LittleEndian(data);
            List<byte[]> replies = new List<byte[]>();
            for (int i = 0; i < count; i++)
            {
                int start = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(2 + i * 2));
                int end = i == count - 1 ? data.Length : BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(4 + i * 2));
                replies.Add(Execute(data[start..end]));
            }
            // A failing request makes the general status 0x1E (embedded service error)
            List<byte> reply = new List<byte> { 0x8A, 0, (byte)(replies.Any(r => r[2] != 0) ? 0x1E : 0), 0, (byte)count, (byte)(count >> 8) };
            int offset = 2 + count * 2;
            foreach (byte[] r in replies)
            {
                reply.Add((byte)offset);
                reply.Add((byte)(offset >> 8));
                offset += r.Length;
            }
            foreach (byte[] r in replies) reply.AddRange(r);
            return reply.ToArray();
        }

        // Reply: service|0x80, 0, status, 0, type(2), the data from byte offset on
        private byte[] ReadTag(byte service, byte[] path, int count, int offset)
        {
            if (!TryResolve(path, out var tag, out int index)) return Status(service, 0x04);
            int size = ElementSize(tag.Type, tag.Data.Length);
            int bytes = count * size;
            // beyond the end of the tag: general error with extended status 0x2105
            if (count < 1 || (index + count) * size > tag.Data.Length || offset > bytes) return Status(service, 0xFF, 0x2105);
            int take = Math.Min(bytes - offset, MaxReplyData);
            byte[] reply = new byte[6 + take];
            reply[0] = (byte)(service | 0x80);
            reply[2] = (byte)(take < bytes - offset ? 0x06 : 0);
            BinaryPrimitives.WriteUInt16LittleEndian(reply.AsSpan(4), tag.Type);
            tag.Data.AsSpan(index * size + offset, take).CopyTo(reply.AsSpan(6));
            return reply;
        }

        // Symbolic segments 0x91 len name[pad] name the tag; 0x28 n or 0x29 00 n(2) give the element
        private bool TryResolve(byte[] path, out (ushort Type, byte[] Data) tag, out int index)
        {
            tag = default;
            index = 0;
            StringBuilder name = new StringBuilder();
            for (int i = 0; i < path.Length;)
            {
                switch (path[i])
                {
                    case 0x91:
                        if (name.Length > 0) name.Append('.');
                        name.Append(Encoding.ASCII.GetString(path, i + 2, path[i + 1]));
                        i += 2 + path[i + 1] + path[i + 1] % 2;
                        break;
                    case 0x28:
                        index = path[i + 1];
                        i += 2;
                        break;
                    case 0x29:
                        index = BinaryPrimitives.ReadUInt16LittleEndian(path.AsSpan(i + 2));
                        i += 4;
                        break;
                    default:
                        return false;
                }
            }
            return Tags.TryGetValue(name.ToString(), out tag);
        }

        // BOOL, SINT: 1; INT: 2; DINT, REAL, DWORD: 4; LINT, LREAL: 8; any other type
        // (STRING 0xD0: charcount(2) chars) is one element of all its bytes
        private static int ElementSize(ushort type, int length) => type switch
        {
            0xC1 or 0xC2 => 1,
            0xC3 => 2,
            0xC4 or 0xCA or 0xD3 => 4,
            0xC5 or 0xCB => 8,
            _ => Math.Max(length, 1)
        };

        private static byte[] Status(byte service, byte status, params ushort[] extended)
        {
            byte[] reply = new byte[4 + extended.Length * 2];
            reply[0] = (byte)(service | 0x80);
            reply[2] = status;
            reply[3] = (byte)extended.Length;
            for (int i = 0; i < extended.Length; i++) BinaryPrimitives.WriteUInt16LittleEndian(reply.AsSpan(4 + i * 2), extended[i]);
            return reply;
        }
    }
}
