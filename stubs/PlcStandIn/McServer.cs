// Stands in for a Mitsubishi PLC's MC protocol port (what McQnA3E and McQnA1E talk to): bit and word
// device areas in memory; 3E binary frames (batch, random and multi-block read and write) and the
// 1E word batch read, on one port. What it cannot do gets an error end code.
namespace PlcStandIn
{
    public class McServer : StandInServer
    {
        private const int Points = 0x10000;

        /// <summary>Bit devices by 3E device code: X Y M L S F B SM TS TC CS CC.</summary>
        public readonly Dictionary<byte, bool[]> Bits = new byte[] { 0x9C, 0x9D, 0x90, 0x92, 0x98, 0x93, 0xA0, 0x91, 0xC1, 0xC0, 0xC4, 0xC3 }
            .ToDictionary(code => code, _ => new bool[Points]);

        /// <summary>Word devices by 3E device code: D W R ZR SD TN CN and DD.</summary>
        public readonly Dictionary<byte, ushort[]> Words = new byte[] { 0xA8, 0xB4, 0xAF, 0xB0, 0xA9, 0xC2, 0xC5, 0xAA }
            .ToDictionary(code => code, _ => new ushort[Points]);

        // 1E device codes (the two ASCII bytes as a little-endian number) and their 3E code
        private static readonly Dictionary<int, byte> A1ECodes = new Dictionary<int, byte> { { 0x4420, 0xA8 }, { 0x4421, 0xAA } };

        public McServer(int port = 0) : base(port) { }

        // 3E: subheader 50 00, 9 header bytes with the length of the rest LE at [7..8].
        // 1E: the word batch read, 12 bytes.
        protected override byte[] ReadFrame(Stream stream)
        {
            byte[] head = new byte[9];
            stream.ReadExactly(head);
            int length = head[0] == 0x50 ? 9 + (head[7] | head[8] << 8) : 12;
            byte[] frame = new byte[length];
            head.CopyTo(frame, 0);
            stream.ReadExactly(frame, 9, length - 9);
            return frame;
        }

        protected override byte[] Answer(byte[] req)
        {
            return req[0] == 0x50 ? Answer3E(req) : Answer1E(req);
        }

        private byte[] Answer1E(byte[] req)
        {
            int start = BitConverter.ToInt32(req, 4);
            int points = req[10] | req[11] << 8;
            List<byte> data = new List<byte>();
            ushort end = req[0] != 0x01 ? (ushort)0xC059
                : !A1ECodes.TryGetValue(req[8] | req[9] << 8, out byte code) ? (ushort)0xC05B
                : ReadWords(code, start, points, data);
            if (end != 0)
                return new byte[] { (byte)(req[0] | 0x80), 0x5B, (byte)end, (byte)(end >> 8) };
            return new byte[] { 0x81, 0x00 }.Concat(data).ToArray();
        }

        private byte[] Answer3E(byte[] req)
        {
            List<byte> data = new List<byte>();
            ushort end;
            try
            {
                int command = req[11] | req[12] << 8;
                int sub = req[13] | req[14] << 8;
                end = Execute(command, sub, new Reader(req, 15), data);
            }
            catch (IndexOutOfRangeException)
            {
                end = 0xC061;    // the request is shorter than its fields say
            }
            if (end != 0) data.Clear();
            int length = 2 + data.Count;
            List<byte> reply = new List<byte> { 0xD0, 0x00, req[2], req[3], req[4], req[5], req[6], (byte)length, (byte)(length >> 8), (byte)end, (byte)(end >> 8) };
            reply.AddRange(data);
            return reply.ToArray();
        }

        // Returns the end code; data receives the reply's data part.
        private ushort Execute(int command, int sub, Reader r, List<byte> data)
        {
            ushort end;
            switch (command, sub)
            {
                case (0x0401, 0):    // batch read, words
                    {
                        var (start, code) = r.Device();
                        return ReadWords(code, start, r.UInt16(), data);
                    }
                case (0x0401, 1):    // batch read, bits, two per byte, high nibble first
                    {
                        var (start, code) = r.Device();
                        int points = r.UInt16();
                        if ((end = CheckBits(code, start, points)) != 0) return end;
                        for (int i = 0; i < points; i += 2)
                            data.Add((byte)((Bits[code][start + i] ? 0x10 : 0) | (i + 1 < points && Bits[code][start + i + 1] ? 0x01 : 0)));
                        return 0;
                    }
                case (0x1401, 0):    // batch write, words
                    {
                        var (start, code) = r.Device();
                        int points = r.UInt16();
                        if ((end = CheckWords(code, start, points)) != 0) return end;
                        if (r.Left != points * 2) return 0xC061;
                        for (int i = 0; i < points; i++) SetWord(code, start, i, r.UInt16());
                        return 0;
                    }
                case (0x1401, 1):    // batch write, bits
                    {
                        var (start, code) = r.Device();
                        int points = r.UInt16();
                        if ((end = CheckBits(code, start, points)) != 0) return end;
                        if (r.Left != (points + 1) / 2) return 0xC061;
                        for (int i = 0; i < points; i += 2)
                        {
                            byte b = r.Byte();
                            Bits[code][start + i] = (b & 0x10) != 0;
                            if (i + 1 < points) Bits[code][start + i + 1] = (b & 0x01) != 0;
                        }
                        return 0;
                    }
                case (0x0403, 0):    // random read: word points, then double-word points
                    {
                        int words = r.Byte(), dwords = r.Byte();
                        for (int i = 0; i < words + dwords; i++)
                        {
                            var (start, code) = r.Device();
                            if ((end = ReadWords(code, start, i < words ? 1 : 2, data)) != 0) return end;
                        }
                        return 0;
                    }
                case (0x1402, 0):    // random write: word points, then double-word points
                    {
                        int words = r.Byte(), dwords = r.Byte();
                        for (int i = 0; i < words + dwords; i++)
                        {
                            var (start, code) = r.Device();
                            int points = i < words ? 1 : 2;
                            if ((end = CheckWords(code, start, points)) != 0) return end;
                            for (int j = 0; j < points; j++) SetWord(code, start, j, r.UInt16());
                        }
                        return r.Left == 0 ? (ushort)0 : (ushort)0xC061;
                    }
                case (0x1402, 1):    // random write: bit points, 00 or 01 each
                    {
                        int count = r.Byte();
                        for (int i = 0; i < count; i++)
                        {
                            var (start, code) = r.Device();
                            if ((end = CheckBits(code, start, 1)) != 0) return end;
                            Bits[code][start] = r.Byte() == 1;
                        }
                        return r.Left == 0 ? (ushort)0 : (ushort)0xC061;
                    }
                case (0x0406, 0):    // multi-block read: word blocks, then bit blocks, both in words
                    {
                        int blocks = r.Byte() + r.Byte();
                        for (int i = 0; i < blocks; i++)
                        {
                            var (start, code) = r.Device();
                            if ((end = ReadWords(code, start, r.UInt16(), data)) != 0) return end;
                        }
                        return 0;
                    }
                case (0x1406, 0):    // multi-block write: blocks of device, two point-count bytes, words
                    {
                        int blocks = r.Byte() + r.Byte();
                        for (int i = 0; i < blocks; i++)
                        {
                            var (start, code) = r.Device();
                            int points = r.UInt16();
                            if ((end = CheckWords(code, start, points)) != 0) return end;
                            for (int j = 0; j < points; j++) SetWord(code, start, j, r.UInt16());
                        }
                        return r.Left == 0 ? (ushort)0 : (ushort)0xC061;
                    }
                default:
                    return 0xC059;
            }
        }

        private ushort CheckBits(byte code, int start, int points)
        {
            if (Words.ContainsKey(code)) return 0xC05C;    // bit access to a word device
            if (!Bits.ContainsKey(code)) return 0xC05B;
            if (points < 1) return 0xC051;
            return start + points > Points ? (ushort)0xC056 : (ushort)0;
        }

        private ushort CheckWords(byte code, int start, int points)
        {
            if (!Words.ContainsKey(code) && !Bits.ContainsKey(code)) return 0xC05B;
            if (points < 1) return 0xC051;
            return start + points * (Words.ContainsKey(code) ? 1 : 16) > Points ? (ushort)0xC056 : (ushort)0;
        }

        private ushort ReadWords(byte code, int start, int points, List<byte> data)
        {
            ushort end = CheckWords(code, start, points);
            if (end != 0) return end;
            for (int i = 0; i < points; i++)
            {
                ushort value = GetWord(code, start, i);
                data.Add((byte)value);
                data.Add((byte)(value >> 8));
            }
            return 0;
        }

        // The i-th word from start: a word device holds words; a bit device gives 16 bits per word, LSB first.
        private ushort GetWord(byte code, int start, int i)
        {
            if (Words.TryGetValue(code, out ushort[] words)) return words[start + i];
            int value = 0;
            for (int b = 0; b < 16; b++)
                if (Bits[code][start + 16 * i + b]) value |= 1 << b;
            return (ushort)value;
        }

        private void SetWord(byte code, int start, int i, ushort value)
        {
            if (Words.TryGetValue(code, out ushort[] words)) words[start + i] = value;
            else
                for (int b = 0; b < 16; b++) Bits[code][start + 16 * i + b] = (value >> b & 1) == 1;
        }

        // Reads the request's fields in order, little-endian.
        private class Reader
        {
            private readonly byte[] _req;
            private int _at;

            public Reader(byte[] req, int at)
            {
                _req = req;
                _at = at;
            }

            public int Left => _req.Length - _at;

            public byte Byte() => _req[_at++];

            public ushort UInt16() => (ushort)(Byte() | Byte() << 8);

            // device number (3 bytes), device code (1 byte)
            public (int Start, byte Code) Device() => (Byte() | Byte() << 8 | Byte() << 16, Byte());
        }
    }
}
