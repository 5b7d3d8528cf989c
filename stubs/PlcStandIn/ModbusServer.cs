// Stands in for a Modbus TCP slave (the PLC that ModbusTcp and PrirelinModbusTcpClient talk to):
// coils, discrete inputs, holding and input registers in memory, function codes 1-6, 15 and 16.
namespace PlcStandIn
{
    public class ModbusServer : StandInServer
    {
        public readonly bool[] Coils = new bool[65536];
        public readonly bool[] DiscreteInputs = new bool[65536];
        public readonly ushort[] HoldingRegisters = new ushort[65536];
        public readonly ushort[] InputRegisters = new ushort[65536];

        public ModbusServer(int port = 0) : base(port) { }

        // MBAP: TID(2) PID(2) LEN(2), then LEN bytes: unit fc data
        protected override byte[] ReadFrame(Stream stream)
        {
            byte[] head = new byte[6];
            stream.ReadExactly(head);
            byte[] frame = new byte[6 + (head[4] << 8 | head[5])];
            head.CopyTo(frame, 0);
            stream.ReadExactly(frame, 6, frame.Length - 6);
            return frame;
        }

        protected override byte[] Answer(byte[] req)
        {
            if (req.Length < 8) return null;
            byte fc = req[7];
            List<byte> body = new List<byte>();
            byte error = req.Length < 12 ? (byte)3 : Execute(fc, req, body);
            List<byte> reply = new List<byte> { req[0], req[1], req[2], req[3], 0, 0, req[6] };
            if (error != 0)
            {
                reply.Add((byte)(fc | 0x80));
                reply.Add(error);
            }
            else
            {
                reply.Add(fc);
                reply.AddRange(body);
            }
            reply[4] = (byte)((reply.Count - 6) >> 8);
            reply[5] = (byte)(reply.Count - 6);
            return reply.ToArray();
        }

        // Returns 0 and fills body (the bytes after fc), or returns the exception code.
        private byte Execute(byte fc, byte[] req, List<byte> body)
        {
            int start = req[8] << 8 | req[9];
            int count = req[10] << 8 | req[11];    // the value for FC 05/06
            switch (fc)
            {
                case 1:
                case 2:
                    {
                        if (!Fits(start, count, 2000)) return 2;
                        bool[] area = fc == 1 ? Coils : DiscreteInputs;
                        byte[] bits = new byte[(count + 7) / 8];
                        for (int i = 0; i < count; i++)
                            if (area[start + i]) bits[i / 8] |= (byte)(1 << (i % 8));
                        body.Add((byte)bits.Length);
                        body.AddRange(bits);
                        return 0;
                    }
                case 3:
                case 4:
                    {
                        if (!Fits(start, count, 125)) return 2;
                        ushort[] area = fc == 3 ? HoldingRegisters : InputRegisters;
                        body.Add((byte)(count * 2));
                        for (int i = 0; i < count; i++)
                        {
                            body.Add((byte)(area[start + i] >> 8));
                            body.Add((byte)area[start + i]);
                        }
                        return 0;
                    }
                case 5:
                    if (count != 0xFF00 && count != 0) return 3;
                    Coils[start] = count == 0xFF00;
                    break;
                case 6:
                    HoldingRegisters[start] = (ushort)count;
                    break;
                case 15:
                    if (!Fits(start, count, 1968)) return 2;
                    if (req.Length < 13 || req[12] != (count + 7) / 8 || req.Length < 13 + req[12]) return 3;
                    for (int i = 0; i < count; i++)
                        Coils[start + i] = (req[13 + i / 8] >> (i % 8) & 1) == 1;
                    break;
                case 16:
                    if (!Fits(start, count, 123)) return 2;
                    if (req.Length < 13 || req[12] != count * 2 || req.Length < 13 + req[12]) return 3;
                    for (int i = 0; i < count; i++)
                        HoldingRegisters[start + i] = (ushort)(req[13 + 2 * i] << 8 | req[14 + 2 * i]);
                    break;
                default:
                    return 1;
            }
            body.AddRange(req[8..12]);    // writes echo start and value/count
            return 0;
        }

        /// <summary>
        /// A count outside 1..max gives exception 2 here, the same as a range running past address
        /// 65535. The Modbus specification answers a bad quantity with exception 3 (illegal data
        /// value) and keeps 2 for a bad address range. For example, FC 03 with count 126 gets 2
        /// from this stub, not 3.
        /// </summary>
        private static bool Fits(int start, int count, int max) => count >= 1 && count <= max && start + count <= 65536;
    }
}
