/*
 * Builds Modbus request PDUs, parses address text, and converts response bytes to typed values,
 * while the exchange itself is left to a subclass's Read and Write. The public read methods work
 * out the expected response length and pass it to Read. The write methods assemble a complete PDU,
 * starting with the slave number, and hand it to Write. FirstAddress shifts addresses parsed from
 * text, and EndianType orders the bytes of multi-byte values.
 */
using WellaVia.Cores;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.DataLibs;
using WellaVia.Utilities.Enums;
using WellaVia.Utilities.Results;

namespace WellaVia.ModbusComs
{
    /// <summary>
    /// Modbus协议的报文组装与解析，报文的收发由子类完成
    /// </summary>
    public abstract class ModbusBase
    {
        protected ICommUnit _commUnit;

        /// <summary>
        /// 多字节数据的字节顺序
        /// </summary>
        public EndianType EndianType { get; set; }

        /// <summary>
        /// 首地址的偏移，地址减去它后为报文中的起始地址
        /// </summary>
        public int FirstAddress { get; set; }

        /// <summary>
        /// 解析地址：5位以上的数字按首位选择区域（0线圈，1离散输入，3输入寄存器，4保持寄存器），
        /// 其余的数字为保持寄存器
        /// </summary>
        protected bool AnalysisAddress(string address, out byte functionCode, out ushort startAddress)
        {
            functionCode = 0;
            startAddress = 0;
            // Null, empty, and any text with a non-digit character, such as a sign or a space,
            // return false; fewer than five digits keep the holding-register function.
            if (string.IsNullOrEmpty(address) || !address.All(char.IsDigit)) return false;
            string number = address;
            functionCode = (byte)PrirelinFunctionCode.OutputAnalog;
            if (address.Length >= 5)
            {
                functionCode = address[0] switch
                {
                    '0' => (byte)PrirelinFunctionCode.CoilDIScrete,
                    '1' => (byte)PrirelinFunctionCode.InputDIScrete,
                    '3' => (byte)PrirelinFunctionCode.InputAnalog,
                    '4' => (byte)PrirelinFunctionCode.OutputAnalog,
                    _ => 0
                };
                number = address.Substring(1);
            }
            // Example: with FirstAddress 1, "40010" picks holding registers, drops the leading 4,
            // and gives start 10 − 1 = 9; "100" with FirstAddress 0 gives start 100. Digit strings
            // beyond the int range make int.Parse throw instead of returning false.
            int start = int.Parse(number) - FirstAddress;
            // A leading digit other than 0, 1, 3, or 4 leaves function 0 and fails, and so does a
            // start below 0 or above 65535 after the offset.
            if (functionCode == 0 || start < 0 || start > ushort.MaxValue) return false;
            startAddress = (ushort)start;
            return true;
        }

        protected List<byte> CreateReadPDU(byte slaveNum, byte funcCode, ushort startAddr, ushort count)
        {
            // Start and count are each written high byte first; for example, start 300 and count
            // 10 give 0x01 0x2C 0x00 0x0A after slave and function.
            return new List<byte> { slaveNum, funcCode, (byte)(startAddr / 256), (byte)(startAddr % 256), (byte)(count / 256), (byte)(count % 256) };
        }

        /// <summary>
        /// respLen is the total response length expected, as worked out by the public read methods.
        /// </summary>
        protected abstract PrirelinResult<List<byte>> Read(byte slaveNum, byte funcCode, ushort startAddr, ushort count, ushort respLen);

        protected abstract PrirelinResult<bool> Write(List<byte> bytes);

        /// <summary>
        /// 读线圈或离散输入（功能码01/02），DataBytes为原始字节，每个字节的低位在前
        /// </summary>
        public PrirelinResult<byte> ReadCoilsBytes(byte slaveNum, byte funcCode, ushort startAddr, ushort count)
        {
            // The expected length is 9 plus one byte per 8 coils, rounded up, so 20 coils give 9 +
            // 3 = 12.
            var read = Read(slaveNum, funcCode, startAddr, count, (ushort)(9 + (count + 7) / 8));
            if (!read.IsSuccess) return PrirelinResult.CreateFailedResult<byte>(read.Message);
            var result = new PrirelinResult<byte>();
            result.DataBytes.AddRange(read.Content);
            // Content goes unchanged into both DataBytes and Datas; coils are not unpacked to
            // booleans here.
            result.Datas.AddRange(read.Content);
            return result;
        }

        /// <summary>
        /// 读保持寄存器或输入寄存器（功能码03/04），count为寄存器数量
        /// </summary>
        public PrirelinResult<T> ReadRegisters<T>(byte slaveNum, string address, ushort count)
        {
            if (!AnalysisAddress(address, out var funcCode, out var startAddr))
                return PrirelinResult.CreateFailedResult<T>("地址错误:" + address);
            // The expected length is 9 plus two bytes per register, so 10 registers give 29; the
            // function code comes from the address text.
            var read = Read(slaveNum, funcCode, startAddr, count, (ushort)(9 + count * 2));
            if (!read.IsSuccess) return PrirelinResult.CreateFailedResult<T>(read.Message);
            var result = new PrirelinResult<T>();
            result.DataBytes.AddRange(read.Content);
            result.Datas.AddRange(ReadValuesByBytes<T>(read.Content));
            return result;
        }

        /// <summary>
        /// 写线圈：一个值用功能码05，多个值用功能码15
        /// </summary>
        public PrirelinResult WriteCoils(byte slaveNum, ushort startAddr, List<bool> values)
        {
            var pdu = new List<byte> { slaveNum, 0x05, (byte)(startAddr / 256), (byte)(startAddr % 256) };
            // One value uses function 05, with 0xFF 0x00 for on and 0x00 0x00 for off. Any other
            // count, including an empty list, switches byte 1 to 0x0F and sends the coil count and
            // the packed byte count.
            if (values.Count == 1)
            {
                pdu.AddRange(new byte[] { (byte)(values[0] ? 0xFF : 0x00), 0x00 });
                return Write(pdu);
            }
            var bytes = values.ToArray().GetByteArrayFromBoolArray();
            pdu[1] = 0x0F;
            pdu.AddRange(new byte[] { (byte)(values.Count / 256), (byte)(values.Count % 256), (byte)bytes.Length });
            pdu.AddRange(bytes);
            return Write(pdu);
        }

        /// <summary>
        /// 写单个寄存器（功能码06），不足两个字节时高位补0
        /// </summary>
        public PrirelinResult WriteOneRegister<T>(byte slaveNum, ushort startAddr, List<T> values)
        {
            // values must already be bytes, because Cast<byte> does not convert and other element
            // types throw InvalidCastException here.
            var bytes = values.Cast<byte>().ToList();
            while (bytes.Count < 2) bytes.Insert(0, 0);
            var pdu = new List<byte> { slaveNum, 0x06, (byte)(startAddr / 256), (byte)(startAddr % 256) };
            pdu.AddRange(bytes);
            return Write(pdu);
        }

        /// <summary>
        /// 写多个寄存器（功能码16）
        /// </summary>
        public PrirelinResult WriteRegisters<T>(byte slaveNum, ushort startAddr, List<T> values)
        {
            var bytes = values.Cast<byte>().ToList();
            // An odd byte count gets a trailing zero, and the register count is half of the total:
            // 5 bytes become 6, which is 3 registers with a byte-count field of 6.
            if (bytes.Count % 2 == 1) bytes.Add(0);
            var count = bytes.Count / 2;
            var pdu = new List<byte> { slaveNum, 0x10, (byte)(startAddr / 256), (byte)(startAddr % 256), (byte)(count / 256), (byte)(count % 256), (byte)bytes.Count };
            pdu.AddRange(bytes);
            return Write(pdu);
        }

        /// <summary>
        /// 按字节序把字节转换为数据
        /// </summary>
        protected IEnumerable<T> ReadValuesByBytes<T>(List<byte> bytes)
        {
            var type = typeof(T);
            if (type == typeof(byte)) return bytes.Cast<T>();
            // bool takes one byte per value, and other types take their marshalled size per chunk.
            int size = type == typeof(bool) ? 1 : System.Runtime.InteropServices.Marshal.SizeOf(type);
            return bytes.Chunk(size).Select(m =>
            {
                // Each chunk is passed through Reorder with EndianType and then, on little-endian
                // hosts, reversed before BitConverter reads it. The Select is deferred, so errors
                // such as a final chunk shorter than the type size appear only when the caller
                // enumerates.
                var le = m.Reorder(EndianType);
                if (BitConverter.IsLittleEndian) Array.Reverse(le);
                object value = Type.GetTypeCode(type) switch
                {
                    TypeCode.Boolean => le[0] != 0,
                    TypeCode.Int16 => BitConverter.ToInt16(le),
                    TypeCode.UInt16 => BitConverter.ToUInt16(le),
                    TypeCode.Int32 => BitConverter.ToInt32(le),
                    TypeCode.UInt32 => BitConverter.ToUInt32(le),
                    TypeCode.Int64 => BitConverter.ToInt64(le),
                    TypeCode.UInt64 => BitConverter.ToUInt64(le),
                    TypeCode.Single => BitConverter.ToSingle(le),
                    TypeCode.Double => BitConverter.ToDouble(le),
                    _ => throw new NotSupportedException(type.Name)
                };
                return (T)value;
            });
        }
    }
}
