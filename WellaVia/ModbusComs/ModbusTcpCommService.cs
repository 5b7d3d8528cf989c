/*
 * Exposes a ModbusTcp instance through the CommReadWrite interface. Connect creates the instance
 * and copies the byte-order and first-address settings into both it and the byte transform. Raw
 * Read and Write normalise the address through that transform before delegating, and other typed
 * reads and writes fall to the base class. Addresses carrying a bit index are handled here by
 * reading the whole 16-bit register, then either extracting one bit or rewriting it. Reads and
 * writes return a failure while Plc is null, which is the case until Connect runs.
 */
using WellaVia.Cores;
using WellaVia.ModbusComs.ModbusUtil;
using WellaVia.Utilities.Attributes;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Results;

namespace WellaVia.ModbusComs
{
    [ProtocolType(ProtocolType.ModbusTcp)]
    public class ModbusTcpCommService : CommReadWrite, IModbusTcpCommService
    {
        /// <summary>
        /// 传输配置
        /// </summary>
        public ConnectionOptions Options { get; private set; }
        /// <summary>
        ///  PLC对象
        /// </summary>
        public ModbusTcp Plc { get; private set; }
        /// <summary>
        /// 是否已经联机
        /// </summary>
        public bool IsConnected => Plc != null && Plc.IsConnected;
       
        /// <summary>
        /// Set by Dispose(bool) so that the disconnect runs only once.
        /// </summary>
        private bool _disposed;


        /// <summary>
        /// Sets the default transform; derived services replace _byteTransform in their own
        /// constructors.
        /// </summary>
        public ModbusTcpCommService()
        {
            _byteTransform = new ModbusByteTransformBase();
        }
        /// <summary>
        /// When already connected, only the string-reverse, endian and first-address settings are
        /// refreshed and the link is kept. Otherwise a new ModbusTcp replaces Plc, receives the
        /// same settings and connects.
        /// </summary>
        public PrirelinResult Connect(ConnectionOptions connectionOptions)
        {
            Options = connectionOptions;
            if (IsConnected)
            {
                _byteTransform.IsStringReverseByteWord = connectionOptions.StringReverse;
                _byteTransform.EndianType = connectionOptions.EndianType;
                if (Plc != null)
                {
                    Plc.EndianType = connectionOptions.EndianType;
                    Plc.FirstAddress = connectionOptions.FirstAddress;
                }

                return new PrirelinResult { IsSuccess = true, Message=  $"ModbusTcp【{Options.Ip}:{Options.Port}】的连接已经在线，不需要重复连接" };
            }
            Plc = new ModbusTcp();
            Plc.EndianType = connectionOptions.EndianType;
            Plc.FirstAddress = connectionOptions.FirstAddress;
            _byteTransform.IsStringReverseByteWord = connectionOptions.StringReverse;
            _byteTransform.EndianType = connectionOptions.EndianType;
            this.WordLength = 0;
            return Plc.Connect(connectionOptions);
        }
        public override PrirelinResult<byte[]> Read(string address, ushort length)
        {
            PrirelinResult<byte[]> result = new PrirelinResult<byte[]>();
            if (this.Plc == null)
            {
                result.IsSuccess = false;
                result.Message = "PLC实例为空";
                return result;
            }
            // The transform may rewrite the address in place. Its type output is discarded, and
            // the rewritten address is what Plc.Read parses.
            _byteTransform.AnalysyseAddresType(ref address, out _);
            PrirelinResult<byte>  rel = Plc.Read(address, length);

            if (rel.IsSuccess)
            {
                // Only DataBytes is copied, so callers get the reply payload as a byte array.
                result.Content = rel.DataBytes.ToArray();
            }
            else
            {
                result.IsSuccess = false;
                result.Message = rel.Message;
            }
            return result;
        }
        public override PrirelinResult<short> ReadInt16(string address)
        {
            if (Plc == null) { return new PrirelinResult<short>(false, "PLC 实例为空"); }
            // An address with a bit index reads the whole register at the base address and returns
            // just that bit, as 0 or 1.
            if (ModbusExtensions.TryParseBitIndex(address, out int startaddress, out int bitIndex))
            {
                address = startaddress.ToString();
               
                PrirelinResult<short> prirelinResult = base.ReadInt16(startaddress.ToString());
                if (!prirelinResult.IsSuccess)
                {
                    return prirelinResult;
                }
                else
                {
                    // Shifting left by 31 - bitIndex moves the wanted bit to bit 31 of the int,
                    // and the unsigned shift right by 31 keeps only that bit. For content 0x0004
                    // and bit 2: 4 << 29 = 0x80000000, which shifts down to 1.
                    short value = (short)(prirelinResult.Content << (31 - bitIndex) >>> 31);
                    return new PrirelinResult<short> { IsSuccess = true, Content = value };
                }
            }
            else
            {
                return base.ReadInt16(address);
            }

        }

        public override PrirelinResult<bool> ReadBool(string address)
        {
            if (Plc == null) { return new PrirelinResult<bool>(false, "PLC 实例为空"); }
           
            if (ModbusExtensions.TryParseBitIndex(address, out int startaddress, out int bitIndex))
            {
                address = startaddress.ToString();
                PrirelinResult<short> prirelinResult = base.ReadInt16(address);
                if (!prirelinResult.IsSuccess)
                {
                    return new PrirelinResult<bool>(false, prirelinResult.Message);
                }
                else
                {
                    // Same extraction as ReadInt16; the result is true when the bit is 1.
                    bool value = (prirelinResult.Content << (31 - bitIndex) >>> 31) == 1;
                    return new PrirelinResult<bool> { IsSuccess = true, Content = value };
                }
            }
            else
            {
                return  base.ReadBool(address);
            }
            
        }
        public override PrirelinResult Write(string address, byte[] value)
        {
            // Raw bytes skip the bit-index handling and go to ModbusTcp.Write once the transform
            // has normalised the address.
            if (Plc == null) { return new PrirelinResult<short>(false, "PLC 实例为空"); }
            _byteTransform.AnalysyseAddresType(ref address, out _);
            return Plc.Write(address, value);
        }
        public override PrirelinResult Write(string address, short value)
        {
           
            if (Plc == null) { return new PrirelinResult<short>(false, "PLC 实例为空"); }
            // A bit-index address with value 0 or 1 becomes a read-modify-write of one bit. Any
            // other value, or an address without a bit index, is written as a whole word to the
            // address as given.
            if (ModbusExtensions.TryParseBitIndex(address, out int startaddress, out int bitIndex))
            {
                // 数字的第几位为1,
                if (value == 0 || value == 1)
                {
                    address = startaddress.ToString();
                    // 利用按位或/按位与设置对应位置的状态
                    PrirelinResult<short> prirelinResult = base.ReadInt16(address);
                    if (!prirelinResult.IsSuccess)
                    {
                        return prirelinResult;
                    }
                    else
                    {
                        // Mask example: bit 3 gives 8. A register holding 0x0005 becomes 0x000D
                        // when the bit is set, and stays 0x0005 when it is cleared.
                        uint  mask = 1;
                        if (bitIndex > 0)
                        {
                            mask = mask << bitIndex;
                        }
                        short writeValue = value == 1 ? (short)(prirelinResult.Content | (int)mask) : (short)(prirelinResult.Content & ~(int)mask);
                        // The other bits are written back with the value just read, so a change
                        // made to them between the read and this write is overwritten.
                        return base.Write(address, writeValue);
                    }
                }
            }
            return base.Write(address, value);
        }
        public override PrirelinResult Write(string address, bool value)
        {
            if (Plc == null) { return new PrirelinResult<short>(false, "PLC 实例为空"); }

            // Same read-modify-write as the short overload: true sets the bit and false clears it.
            if (ModbusExtensions.TryParseBitIndex(address, out int startaddress, out int bitIndex))
            {
                address = startaddress.ToString();
                // 利用按位或/按位与设置对应位置的状态
                PrirelinResult<short> prirelinResult = base.ReadInt16(address);
                if (!prirelinResult.IsSuccess)
                {
                    return prirelinResult;
                }
                else
                {
                    uint mask = 1;
                    if (bitIndex > 0)
                    {
                        mask = mask << bitIndex;
                    }
                    short writeValue = value ? (short)(prirelinResult.Content | (int)mask) : (short)(prirelinResult.Content & ~(int)mask);
                    return base.Write(address, writeValue);

                }
            }
            return base.Write(address, value);
        }
        public void Disconnect()
        {
            Plc?.Disconnect();
        }

        #region IO

        /// <summary>
        /// Raw message input and output are not supported; both methods return a failed result.
        /// </summary>
        public PrirelinResult<byte> ReceiveMsg(int timeout = 2000, int bytesLen = 1024)
        {
            return new PrirelinResult<byte> { IsSuccess = false, Message = "不支持该操作" };
        }

        public PrirelinResult SendMsgc(byte[] bytes, int timeout = 1500)
        {
            return new PrirelinResult { IsSuccess = false, Message = "不支持该操作" };
        }

        #endregion


        #region Dispose
        /// <summary>
        /// Only the explicit Dispose path disconnects, and _disposed makes any later call do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Disconnect();
                }
                _disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
