/*
 * Implements a Modbus TCP client on top of ModbusBase. The public Read and Write turn a textual
 * address into a function code and start address, then hand off to inherited coil and register
 * helpers. The protected Read and Write overrides here do the framing: each wraps a PDU in a
 * six-byte header carrying a rolling transaction id, exchanges it through the CommUnitModbusTcp
 * that Connect creates, strips the header from the reply and turns exception replies into failed
 * results. ReadRegistersAsync frames requests the same way but reports through a callback.
 */
using WellaVia.Cores;
using WellaVia.ModbusComs.ModbusUtil;
using WellaVia.Utilities.Enums;
using WellaVia.Utilities.Results;
using System.Net.Sockets;
using System.Net;
using System.Runtime.InteropServices;

namespace WellaVia.ModbusComs
{
    public class ModbusTcp : ModbusBase, ICommDevice
    {
        /// <summary>
        /// Transaction identifier shared by every frame this instance sends; it is incremented
        /// before each request and wrapped so it always fits the two header bytes.
        /// </summary>
        private int _tid;

        /// <summary>
        /// 传输配置
        /// </summary>
        public ConnectionOptions Options { get; private set; }
        /// <summary>
        /// 是否已经联机
        /// </summary>
        public bool IsConnected => _commUnit != null && _commUnit.IsConnected;
        public ModbusTcp()
        {

        }

        /// <summary>
        /// Validates the IP and port before touching the link, and reports an already live
        /// connection as success without reopening it. Otherwise a new CommUnitModbusTcp replaces
        /// the previous one, and the result of its Open, bounded by ConnectTimeout, is returned.
        /// </summary>
        public PrirelinResult Connect(ConnectionOptions connectionOptions)
        {
           
            PrirelinResult result = new PrirelinResult();
            // Options is stored before validation, so even a rejected call replaces the previous
            // settings.
            Options = connectionOptions;
            // IPAddress.TryParse accepts only literal addresses, so a host name fails here.
            if (string.IsNullOrEmpty(this.Options.Ip) || !IPAddress.TryParse( this.Options.Ip, out _))
            {
                result.IsSuccess = false;
                result.Message = $"Ip[{Options.Ip}]为空或者格式不正确";
                return result;
            }
            if (this.Options.Port < 0 || this.Options.Port > 65535)
            {
                result.IsSuccess = false;
                result.Message = $"Port[{Options.Port}]不正确";
                return result;
            }
            if (IsConnected)
            {
                result.IsSuccess = true;
                result.Message = $"Modbus【{Options.Ip}:{Options.Port}】的连接已经在线，不需要重复连接";
                return result;
            }
           
            _commUnit = new CommUnitModbusTcp(Options);
            return _commUnit.Open(Options.ConnectTimeout);
        }

        public void Disconnect()
        {
            _commUnit?.Close();
        }

       
        /// <summary>
        /// Returns raw bytes. Coil and discrete-input codes go through the bit reader, and holding
        /// and input register codes go through the register reader with byte as the element type.
        /// Any other function code leaves the initial result, which is marked successful and holds
        /// no data.
        /// </summary>
        public PrirelinResult<byte> Read(string address,  ushort count)
        {
            PrirelinResult<byte> result = new PrirelinResult<byte> { IsSuccess = true };
            if (!AnalysisAddress(address, out var functionCode, out var startAddress))
            {
                result.IsSuccess = false;
                result.Message = "地址错误:"+address;
                return result;
            }
            switch (functionCode)
            {
                case (byte)PrirelinFunctionCode.CoilDIScrete:
                case (byte)PrirelinFunctionCode.InputDIScrete:
                    {
                        result = this.ReadCoilsBytes(Options.SlaveId, functionCode, startAddress, count);
                        break;
                    }
                case (byte)PrirelinFunctionCode.OutputAnalog:
                case (byte)PrirelinFunctionCode.InputAnalog:
                    {
                        result = this.ReadRegisters<byte>(Options.SlaveId, address, count);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return result;
        }
        /// <summary>
        /// 写入操作，支持功能码05/06/15/16
        /// </summary>
        /// <param name="address">地址080001</param>
        /// <param name="value">报文内容</param>
        /// <returns></returns>
        public PrirelinResult Write(string address, byte[] value)
        {
            PrirelinResult result = new PrirelinResult { IsSuccess = true };
             
            if (!AnalysisAddress(address, out var functionCode, out var startAddress))
            {
                result.IsSuccess = false;
                result.Message = "地址错误:"+address;
                return result;
            }
            switch (functionCode)
            {
                // Both bit function codes are written through WriteCoils.
                case (byte)PrirelinFunctionCode.CoilDIScrete:
                case (byte)PrirelinFunctionCode.InputDIScrete:
                    {
                        List<bool> coils = new List<bool>();
                        // Only the lowest bit of each byte is used, one coil per byte: {0x01,
                        // 0x02, 0x03} gives true, false, true.
                        coils.AddRange(value.Select((m) => { return (m & 0x01) == 0x01; }));
                        result = this.WriteCoils(Options.SlaveId, startAddress, coils);
                        break;
                    }
                case (byte)PrirelinFunctionCode.OutputAnalog:
                case (byte)PrirelinFunctionCode.InputAnalog:
                    {
                        // Two bytes or fewer fit a single register and use the single-register
                        // write; longer payloads use the multi-register write.
                        if (value.Count() <= 2)
                        {
                            result = this.WriteOneRegister<byte>(Options.SlaveId, startAddress, value.ToList());
                        }
                        else
                        {
                            result = this.WriteRegisters<byte>(Options.SlaveId, startAddress, value.ToList());
                        }
                        
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return result;
        }
        /// <summary>
        /// Frames a read request and returns only the data bytes of the reply. slaveNum, funcCode,
        /// startAddr and count go into the PDU; respLen is not used in this body.
        /// </summary>
        protected override PrirelinResult<List<byte>> Read(byte slaveNum, byte funcCode, ushort startAddr, ushort count, ushort respLen)
        {
            List<byte> pdu = CreateReadPDU(slaveNum, funcCode, startAddr, count);

            List<byte> data = new List<byte>();
            // The id 65535 becomes 65536 and wraps to 0; an id of 300 is sent as 0x01, 0x2C.
            _tid++;
            _tid %= 65536;
            data.Add((byte)(_tid / 256));
            data.Add((byte)(_tid % 256));
            // Protocol identifier, zero for Modbus.
            data.Add(0x00);
            data.Add(0x00);

            // Length field: the byte count of the PDU list that follows, high byte first.
            data.Add((byte)(pdu.Count / 256));
            data.Add((byte)(pdu.Count % 256));
            data.AddRange(pdu);

            PrirelinResult<byte> result = _commUnit.SendAndReceive(data, 0, 0);
            
            if (!result.IsSuccess) return PrirelinResult.CreateFailedResult<List<byte>>(result.Message);

            // Dropping the six header bytes leaves the unit id at index 0, the function code at 1,
            // and the byte count or exception code at 2.
            result.Datas.RemoveRange(0, 6);

            // A function byte above 0x80 marks an exception reply; the next byte is the exception
            // code and is used as the key into ModbusErrors.Errors.
            if (result.Datas[1] > 0x80)
            {
                byte errorCode = result.Datas[2];
                return PrirelinResult.CreateFailedResult<List<byte>>(ModbusErrors.Errors[errorCode] );
            }
            // Skips the unit id, function code and byte count so that only the data bytes remain.
            return PrirelinResult.CreateSuccessResult(result.Datas.GetRange(3, result.Datas.Count - 3));
        }

        /// <summary>
        /// Adds the same header to an already built write PDU, calls Open, sends the frame, and
        /// checks the reply only for an exception code; the body of a normal reply is not
        /// inspected.
        /// </summary>
        protected override PrirelinResult<bool> Write(List<byte> bytes)
        {
            PrirelinResult<bool> result = PrirelinResult.CreateSuccessResult(true);
            List<byte> data = new List<byte>();

            _tid++;
            _tid %= 65536;
            data.Add((byte)(_tid / 256));
            data.Add((byte)(_tid % 256));
            data.Add(0x00);
            data.Add(0x00);

            data.Add((byte)(bytes.Count / 256));
            data.Add((byte)(bytes.Count % 256));
            data.AddRange(bytes);

            // Open is called before each write. If it fails, its message is returned and nothing
            // is sent.
            PrirelinResult<bool> openRel = _commUnit.Open(100);

            if (!openRel.IsSuccess)
            {
                result.IsSuccess = false;
                result.Message = openRel.Message;
                return result;
            }
            PrirelinResult<byte> rel = _commUnit.SendAndReceive(data, 0, 0);


            if (!rel.IsSuccess)
            {
                result.IsSuccess = false;
                result.Message = rel.Message;
                return result;
            }

            rel.Datas.RemoveRange(0, 6);

            if (rel.Datas[1] > 0x80)
            {
                byte errorCode = rel.Datas[2];
                result.IsSuccess = false;
                result.Message = ModbusErrors.Errors[errorCode];
                
                return result;
            }

            return result;

        }

        /// <summary>
        /// 异步读取
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="slaveNum">从站编号</param>
        /// <param name="funcCode">功能码</param>
        /// <param name="startAddr">起始地址</param>
        /// <param name="count">读取数量</param>
        /// <param name="callback">回调</param>
        public void ReadRegistersAsync<T>(byte slaveNum, byte funcCode, ushort startAddr, ushort count, Action<PrirelinResult<T>> callback)
        {
            // This single result object is filled and handed to callback on each outcome in this
            // method, including a failed Open.
            PrirelinResult<T> result = new PrirelinResult<T>();
            // The register count comes from the element size: three 4-byte floats need 3 * 4 / 2 =
            // 6 registers.
            int len = Marshal.SizeOf(typeof(T));
            List<byte> pdu = CreateReadPDU(slaveNum, funcCode, startAddr, (ushort)(count * len / 2));
     
            List<byte> data = new List<byte>();
            _tid++;
            _tid %= 65536;
            data.Add((byte)(_tid / 256));
            data.Add((byte)(_tid % 256));
            data.Add(0x00);
            data.Add(0x00);

            data.Add((byte)(pdu.Count / 256));
            data.Add((byte)(pdu.Count % 256));
            data.AddRange(pdu);

            PrirelinResult<bool> openRel = _commUnit.Open(100);
            if (openRel.IsSuccess)
            {
                (_commUnit as CommUnitModbusTcp).SendAsync(data, (resp) =>
                {
                    //失败和设备返回的异常码都通过回调告知调用方
                    if (!resp.IsSuccess)
                    {
                        result.IsSuccess = false;
                        result.Message = resp.Message;
                        callback?.Invoke(result);
                        return;
                    }

                    resp.Datas.RemoveRange(0, 6);

                    if (resp.Datas[1] > 0x80)
                    {
                        byte errorCode = resp.Datas[2];
                        result.IsSuccess = false;
                        result.Message = ModbusErrors.Errors[errorCode];
                        callback?.Invoke(result);
                        return;
                    }
                    // DataBytes keeps the raw payload, while Datas gets the same bytes decoded
                    // into T values by ReadValuesByBytes.
                    List<byte> bytes = resp.Datas.GetRange(3, resp.Datas.Count - 3);
                    result.DataBytes.AddRange(bytes);
                    result.Datas.AddRange(ReadValuesByBytes<T>(bytes));

                    callback?.Invoke(result);
                });
            }
            else
            {
                result.IsSuccess = false;
                result.Message = openRel.Message;
                callback?.Invoke(result);
            }
        }

       

        /// <summary>
        /// This client offers no raw send or receive; both methods return a failed result with a
        /// fixed message.
        /// </summary>
        public PrirelinResult SendMsgc(byte[] bytes, int timeout = 1500)
        {
            return new PrirelinResult { IsSuccess = false, Message = "不支持该操作" };
        }

        public PrirelinResult<byte> ReceiveMsg(int timeout= 2000, int bytesLen = 1024)
        {
            return new PrirelinResult<byte> { IsSuccess = false, Message = "不支持该操作" };
        }
    }
}
