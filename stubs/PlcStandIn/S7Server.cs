// Stands in for a Siemens S7 PLC on ISO-on-TCP (the PLC that S7Plc talks to): it answers the COTP
// connection request for its slot, the setup communication and read/write var of bytes and single
// bits from in-memory DB, M, I and Q areas; an area or DB it does not have gets the S7 return code.
namespace PlcStandIn
{
    public class S7Server : StandInServer
    {
        public readonly Dictionary<int, byte[]> DataBlocks = new Dictionary<int, byte[]> { [1] = new byte[1024] };
        public readonly byte[] M = new byte[1024];
        public readonly byte[] I = new byte[1024];
        public readonly byte[] Q = new byte[1024];

        private readonly int? _slot;

        /// <param name="slot">the CPU's slot in rack 0; null accepts a connection request for any rack and slot</param>
        public S7Server(int port = 0, int? slot = null) : base(port)
        {
            _slot = slot;
        }

        // TPKT: 03 00 LEN(2, big-endian, the whole frame), then COTP and S7
        protected override byte[] ReadFrame(Stream stream)
        {
            byte[] head = new byte[4];
            stream.ReadExactly(head);
            byte[] frame = new byte[head[2] << 8 | head[3]];
            head.CopyTo(frame, 0);
            stream.ReadExactly(frame, 4, frame.Length - 4);
            return frame;
        }

        protected override byte[] Answer(byte[] req)
        {
            if (req.Length > 5 && req[5] == 0xE0) return ConnectionConfirm(req);
            if (req.Length < 19 || req[5] != 0xF0 || req[7] != 0x32 || req[8] != 0x01) return null;
            int paramLength = req[13] << 8 | req[14];
            byte function = req[17];
            List<byte> param = new List<byte>();
            List<byte> data = new List<byte>();
            switch (function)
            {
                case 0xF0:    // setup communication: the same parameters back
                    param.AddRange(req[17..(17 + paramLength)]);
                    break;
                case 0x04:    // read var
                    param.AddRange(new byte[] { 0x04, 0x01 });
                    data.AddRange(ReadVar(req));
                    break;
                case 0x05:    // write var
                    param.AddRange(new byte[] { 0x05, 0x01 });
                    data.Add(WriteVar(req, 17 + paramLength));
                    break;
                default:
                    return null;
            }
            // ack data: 32 03 00 00 ref(2) paramLen(2) dataLen(2) errorClass errorCode
            List<byte> reply = new List<byte> { 0x03, 0x00, 0, 0, 0x02, 0xF0, 0x80, 0x32, 0x03, 0x00, 0x00, req[11], req[12],
                (byte)(param.Count >> 8), (byte)param.Count, (byte)(data.Count >> 8), (byte)data.Count, 0x00, 0x00 };
            reply.AddRange(param);
            reply.AddRange(data);
            reply[2] = (byte)(reply.Count >> 8);
            reply[3] = (byte)reply.Count;
            return reply.ToArray();
        }

        // CR → CC, or DR when the called TSAP (C2) names another slot
        private byte[] ConnectionConfirm(byte[] req)
        {
            int rackSlot = -1;
            for (int i = 11; i + 3 < req.Length; i += 2 + req[i + 1])
                if (req[i] == 0xC2) rackSlot = req[i + 3];
            if (_slot != null && rackSlot != _slot)
                return new byte[] { 0x03, 0x00, 0x00, 0x0B, 0x06, 0x80, req[8], req[9], 0x00, 0x01, 0x00 };
            byte[] reply = (byte[])req.Clone();
            reply[5] = 0xD0;
            reply[6] = req[8];
            reply[7] = req[9];
            reply[8] = 0x00;
            reply[9] = 0x01;
            return reply;
        }

        // item at [19]: 12 0A 10 size(01 bit, 02 byte) count(2) db(2) area start(3, byte*8+bit)
        private byte[] Area(byte[] req, out int start, out int count, out bool isBit)
        {
            isBit = req[22] == 0x01;
            count = isBit ? 1 : req[23] << 8 | req[24];
            start = req[28] << 16 | req[29] << 8 | req[30];
            int db = req[25] << 8 | req[26];
            switch (req[27])
            {
                case 0x84: return DataBlocks.GetValueOrDefault(db);
                case 0x83: return M;
                case 0x81: return I;
                case 0x82: return Q;
                default: return null;
            }
        }

        // return code FF, then 04 with the length in bits, or 03 with one bit
        private byte[] ReadVar(byte[] req)
        {
            byte[] area = Area(req, out int start, out int count, out bool isBit);
            byte code = Check(area, start, count);
            if (code != 0xFF) return new byte[] { code, 0x00, 0x00, 0x00 };
            if (isBit)
                return new byte[] { 0xFF, 0x03, 0x00, 0x01, (byte)(area[start / 8] >> (start % 8) & 1) };
            List<byte> item = new List<byte> { 0xFF, 0x04, (byte)(count * 8 >> 8), (byte)(count * 8) };
            item.AddRange(area[(start / 8)..(start / 8 + count)]);
            return item.ToArray();
        }

        // data at dataIndex: 00 size(04 bytes, 03 bit) length(2) data
        private byte WriteVar(byte[] req, int dataIndex)
        {
            byte[] area = Area(req, out int start, out int count, out bool isBit);
            byte code = Check(area, start, count);
            if (code != 0xFF) return code;
            if (req.Length < dataIndex + 4 + count) return 0x07;
            if (isBit)
            {
                if (req[dataIndex + 4] != 0) area[start / 8] |= (byte)(1 << (start % 8));
                else area[start / 8] &= (byte)~(1 << (start % 8));
            }
            else
            {
                Array.Copy(req, dataIndex + 4, area, start / 8, count);
            }
            return 0xFF;
        }

        // 0A object does not exist, 05 address out of range, FF success
        private static byte Check(byte[] area, int start, int count)
        {
            if (area == null) return 0x0A;
            if (count < 1 || start / 8 + count > area.Length) return 0x05;
            return 0xFF;
        }
    }
}
