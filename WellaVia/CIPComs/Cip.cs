/*
 * Talks to a CIP controller through a comm unit. Connect opens the unit and registers a session,
 * and the stored handle is stamped into every later request header; Disconnect unregisters and
 * then closes. A read turns each dotted tag path into a request, wraps the requests in a command
 * block ending with the slot, adds a 24-byte header, sends it, checks the header status at offset
 * 8 and extracts each item's data from the reply. Reads longer than one element are split into
 * fragment requests of at most 100 elements, and the results are concatenated. The static packers
 * only build bytes and are shared by both read paths.
 */
using WellaVia.CIPComs.CipUtils;
using WellaVia.Cores;
using WellaVia.FinsComs;
using WellaVia.Utilities.Results;
using static WellaVia.Utilities.Tools.StringResources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace WellaVia.CIPComs
{
    public class Cip : ICommDevice
    {
        /// <summary>
        /// Null until Connect and again after Disconnect; IsConnected and every send go through it,
        /// so reads require a prior successful Connect.
        /// </summary>
        private ICommUnit _commUnit;
        /// <summary>
        /// Zero until HandShake succeeds. It is taken from bytes 4-7 of the registration reply and
        /// written into bytes 4-7 of every later header, including the unregister request.
        /// </summary>
        public uint SessionHandle { get; private set; }
        /// <summary>
        /// Used only to decode reply header fields (status at offset 8, session at offset 4) in the
        /// DCBA order that CipByteTransformBase sets. Request fields are written with BitConverter
        /// in host byte order instead.
        /// </summary>
        protected readonly IByteTransform _byteTransform;

        /// <summary>
        /// PackRequestRead writes this value, while PackRequestReadSegment
        /// and PackCommandSpecificData use CIP_READ_FRAGMENT.
        /// </summary>
        public const byte CIP_READ_DATA = 0x4C;
        public const int CIP_WRITE_DATA = 0x4D;
        public const int CIP_READ_WRITE_DATA = 0x4E;
        public const int CIP_READ_FRAGMENT = 0x52;
        public const int CIP_WRITE_FRAGMENT = 0x53;
        public const int CIP_MULTIREAD_DATA = 0x1000;

        /// <summary>
        /// A CIP type which represents a bool value.
        /// </summary>
        public const ushort CIP_Type_Bool = 0xC1;
        /// <summary>
        /// A CIP type which represents a byte value.
        /// </summary>
        public const ushort CIP_Type_Byte = 0xC2;
        /// <summary>
        /// A CIP type which represents a word value, or a 16 bit integer.
        /// </summary>
        public const ushort CIP_Type_Word = 0xC3;
        /// <summary>
        /// A CIP type which represents a double word, or a 32 bit integer.
        /// </summary>
        public const ushort CIP_Type_DWord = 0xC4;
        /// <summary>
        /// A CIP type which represents a long word, or a 64 bit integer.
        /// </summary>
        public const ushort CIP_Type_LInt = 0xC5;
        /// <summary>
        /// A CIP type which represents a floating point value.
        /// </summary>
        public const ushort CIP_Type_Real = 0xCA;
        /// <summary>
        /// A CIP type which represents a double floating point value.
        /// 64位浮点数
        /// </summary>
        public const ushort CIP_Type_Double = 0xCB;
        /// <summary>
        /// A type representing a structure definition
        /// </summary>
        public const ushort CIP_Type_Struct = 0xCC;
        /// <summary>
        /// A type representing a control logix strings
        /// </summary>
        public const ushort CIP_Type_String = 0xD0;
        /// <summary>
        /// A 8 bit structure which is arranged as an array
        /// </summary>
        public const ushort CIP_Type_BitArray = 0xD3;

        /// <summary>
        /// 客户端槽号，一般默认0
        /// </summary>
        private byte _slot;

        /// <summary>
        /// Fixes the transform used by CheckResponse and HandShake; the byte order configured in
        /// CipCommService does not reach it.
        /// </summary>
        public Cip()
        {
            _byteTransform = new CipByteTransformBase();
        }

        public int ArraySegment { get; set; } = 100;


        /// <summary>
        /// 获取通信的连接信息
        /// </summary>
        public ConnectionOptions Options { get; private set; }
        /// <summary>
        /// 获取或设置槽号
        /// </summary>
        public byte Slot
        {
            // The slot is written as the last byte of every block that PackCommandSpecificData
            // builds, so set it before reading.
            get { return _slot; }
            set { _slot = value; }
        }
        /// <summary>
        /// 返回客户端是否已经连接远程服务器
        /// </summary>
        public bool IsConnected
        {
            get { return _commUnit == null ? false : _commUnit.IsConnected; }
        }
        /// <summary>
        /// Validation comes first, and Options is overwritten even when validation fails. A unit
        /// that is already open returns success without registering again; otherwise a new
        /// CommUnitCip replaces the old one, and the session is registered.
        /// </summary>
        public PrirelinResult Connect(ConnectionOptions connectionOptions)
        {
            PrirelinResult rto = new PrirelinResult();
            Options = connectionOptions;
            // IPAddress.TryParse rejects host names, so only literal addresses pass.
            if (string.IsNullOrEmpty(Options.Ip) || !IPAddress.TryParse(Options.Ip, out _))
            {
                rto.IsSuccess = false;
                rto.Message = "Ip[" + Options.Ip + "]为空或者格式不正确";
                return rto;
            }
            if (Options.Port < 0 || Options.Port > 65535)
            {
                rto.IsSuccess = false;
                rto.Message = $"Port[{Options.Port}]不正确";
                return rto;
            }
            if (IsConnected)
            {
                rto.IsSuccess = true;
                rto.Message = $"Cip【{Options.Ip}:{Options.Port}】的连接已经在线，不需要重复连接";
                return rto;
            }

            _commUnit = new CommUnitCip(Options.Ip.Trim(), Options.Port);
            var openRto = _commUnit.Open(Options.ConnectTimeout);
            if (!openRto.IsSuccess)
            {
                rto.IsSuccess = false;
                rto.Message = openRto.Message;
                return rto;
            }

            // A successful Open is not enough: HandShake also checks the encapsulation status and
            // stores the session handle, and its result is what Connect returns.
            rto = HandShake();
            if (!rto.IsSuccess)
            {
                _commUnit.Close();
                _commUnit = null;
            }
            return rto;
        }

        /// <summary>
        /// Sends the unregister request on the still-open unit before closing it. The outcome of
        /// that exchange is not checked, so the unit is closed regardless, and SessionHandle keeps
        /// its last value.
        /// </summary>
        public void Disconnect()
        {
            if (_commUnit == null)
            {
                return;
            }
            ExtraOnDisconnect();
            _commUnit?.Close();
            _commUnit = null;
        }

        public PrirelinResult<byte> ReceiveMsg(int timeout = 2000, int bytesLen = 1024)
        {
            throw new NotImplementedException();
        }

        public PrirelinResult SendMsgc(byte[] bytes, int timeout = 1500)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Sends a registration header with session 0, checks the reply status and only then reads
        /// the assigned handle, so a handle is only ever taken from a reply whose status at offset
        /// 8 is zero.
        /// </summary>
        private PrirelinResult HandShake()
        {
            PrirelinResult rto = new PrirelinResult();
            byte[] request = RegisterSessionHandle();
            PrirelinResult<byte> rtoReceive = _commUnit.SendAndReceive(request.ToList(), 1024,0);
            if (!rtoReceive.IsSuccess)
            {
                return rtoReceive;
            }
            PrirelinResult result = CheckResponse(rtoReceive.Datas.ToArray());
            if (!result.IsSuccess)
            {
                return result;
            }
            SessionHandle = _byteTransform.TransUInt32(rtoReceive.Datas.ToArray(), 4);
            return result;
        }

        /// <summary>
        /// Reads the 32-bit status at offset 8 of the reply header. Zero means success; the listed
        /// nonzero codes map to localized session messages and any other code to UnknownError, with
        /// the status kept as the result's code. Any exception thrown while reading, such as on a
        /// reply too short for offset 8, becomes a failed result carrying the exception's message.
        /// </summary>
        private PrirelinResult CheckResponse(byte[] response)
        {
            try
            {
                var status = _byteTransform.TransInt32(response, 8);
                if (status == 0)
                {
                    return PrirelinResult.CreateSuccessResult();
                }
                var statusMessage = String.Empty;
                switch (status)
                {
                    case 0x0001: statusMessage = Language.AllenBradleySessionStatus01; break;
                    case 0x0002: statusMessage = Language.AllenBradleySessionStatus02; break;
                    case 0x0003: statusMessage = Language.AllenBradleySessionStatus03; break;
                    case 0x0064: statusMessage = Language.AllenBradleySessionStatus64; break;
                    case 0x0065: statusMessage = Language.AllenBradleySessionStatus65; break;
                    case 0x0069: statusMessage = Language.AllenBradleySessionStatus69; break;
                    default: statusMessage = Language.UnknownError; break;
                }
                return new PrirelinResult(status, statusMessage);
            }
            catch (Exception ex)
            {
                return new PrirelinResult(ex.Message);
            }
        }

        /// <summary>
        /// Session is 0 because no handle exists yet; the four command bytes make a 28-byte request
        /// (24 + 4).
        /// </summary>
        public byte[] RegisterSessionHandle()
        {
            byte[] command = new byte[] { 0x01, 0x00, 0x00, 0x00 };
            return PackRequestHeader(0x0065, 0, command);
        }

        /// <summary>
        /// Has no body, so the request is just the 24-byte header carrying the current handle.
        /// </summary>
        public byte[] UnRegisterSessionHandle()
        {
            return PackRequestHeader(0x0066, SessionHandle, new byte[0]);
        }

        /// <summary>
        /// Needs a non-null _commUnit; Disconnect checks for that before calling here.
        /// </summary>
        protected PrirelinResult ExtraOnDisconnect()
        {
            PrirelinResult<byte> readRto = _commUnit.SendAndReceive(UnRegisterSessionHandle().ToList(), 1024,0);
            if (!readRto.IsSuccess)
            {
                return readRto;
            }
            return PrirelinResult.CreateSuccessResult();
        }
        /// <summary>
        /// Builds the block placed after the 24-byte header: a fixed 26-byte prefix that includes
        /// the read-fragment service code, then the request body, then four trailing bytes ending
        /// in the slot. With one cip the body is that cip as is; with several it is a six-byte
        /// prefix, a count, an offset table and the cips. Bytes 24-25 and 14-15 are patched at the
        /// end. Example: one 10-byte cip gives 26 + 10 + 4 = 40 bytes, with 10 at offset 24 and 24
        /// at offset 14.
        /// </summary>
        public static byte[] PackCommandSpecificData(byte slot, params byte[][] cips)
        {
            MemoryStream ms = new MemoryStream();
            ms.WriteByte(0x00);
            ms.WriteByte(0x00);
            ms.WriteByte(0x00);
            ms.WriteByte(0x00);
            ms.WriteByte(0x01);
            ms.WriteByte(0x00);

            ms.WriteByte(0x02);
            ms.WriteByte(0x00);
            ms.WriteByte(0x00);
            ms.WriteByte(0x00);
            ms.WriteByte(0x00);
            ms.WriteByte(0x00);
            ms.WriteByte(0xB2);
            ms.WriteByte(0x00);

            ms.WriteByte(0x00);
            ms.WriteByte(0x00);
            ms.WriteByte(CIP_READ_FRAGMENT);
            ms.WriteByte(0x02);
            ms.WriteByte(0x20);
            ms.WriteByte(0x06);
            ms.WriteByte(0x24);
            ms.WriteByte(0x01);
            ms.WriteByte(0x0A);
            ms.WriteByte(0xF0);

            ms.WriteByte(0x00);
            ms.WriteByte(0x00);
            // typelen counts only the body between the 26-byte prefix and the four-byte trailer.
            int typelen = 0;
            if (cips.Length == 1)
            {
                ms.Write(cips[0], 0, cips[0].Length);
                typelen += cips[0].Length;
            }
            else
            {
                // These six fixed bytes plus the two count bytes below account for the 8 added to
                // typelen; an empty cips array also takes this branch, with a count of 0.
                ms.WriteByte(0x0A);
                ms.WriteByte(0x02);
                ms.WriteByte(0x20);
                ms.WriteByte(0x02);
                ms.WriteByte(0x24);
                ms.WriteByte(0x01);
                typelen += 8;

                ms.Write(BitConverter.GetBytes((ushort)cips.Length), 0, 2);
                // Offsets are measured from the count field, which together with the table takes 2
                // + 2n bytes, so the first cip starts there. Example: cips of 10 and 12 bytes give
                // count 2, offsets 6 and 16, and typelen 8 + 4 + 22 = 34.
                ushort offset = (ushort)(2 + (2 * cips.Length));
                typelen += 2 * cips.Length;
                for (int i = 0; i < cips.Length; i++)
                {
                    ms.Write(BitConverter.GetBytes(offset), 0, 2);
                    offset = (ushort)(offset + cips[i].Length);
                }
                for (int i = 0; i < cips.Length; i++)
                {
                    ms.Write(cips[i], 0, cips[i].Length);
                    typelen += cips[i].Length;
                }
            }

            // The trailer is included in the length at bytes 14-15 but not in typelen; its last
            // byte is the controller slot.
            ms.WriteByte(0x01);
            ms.WriteByte(0x00);
            ms.WriteByte(0x01);
            ms.WriteByte(slot);

            byte[] buffer = ms.ToArray();
            ms.Dispose();

            // Both lengths are 16-bit values in host byte order. Bytes 14-15 get buffer.Length -
            // 16, which covers everything from offset 16 to the end.
            BitConverter.GetBytes((short)typelen).CopyTo(buffer, 24);
            buffer[14] = BitConverter.GetBytes((short)(buffer.Length - 16))[0];
            buffer[15] = BitConverter.GetBytes((short)(buffer.Length - 16))[1];
            return buffer;
        }

        /// <summary>
        /// Turns a dotted tag path into segments. Each dot-separated part becomes 0x91, the name
        /// length, the ASCII name padded to an even length, and then one segment for each
        /// comma-separated number in brackets. Example: "Arr[3,300].x" gives 91 03 'A' 'r' 'r' 00
        /// 28 03 29 00 2C 01, then 91 01 'x' 00. The output length is always even, and the callers'
        /// word-count division relies on that.
        /// </summary>
        private static byte[] BuildRequestPathCommand(string address)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // RemoveEmptyEntries keeps doubled or trailing dots from producing empty segments.
                string[] analysis = address.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < analysis.Length; i++)
                {
                    string indexText = string.Empty;
                    int indexOf = analysis[i].IndexOf('[');
                    int indexOf2 = analysis[i].IndexOf(']');
                    // Brackets are parsed only when '[' is not the first character and a ']'
                    // follows it. The name is cut at '[', so any text after ']' is dropped; when
                    // the test fails, the whole part, brackets included, is sent as the name.
                    if (indexOf > 0 && indexOf2 > 0 && indexOf2 > indexOf)
                    {
                        indexText = analysis[i].Substring(indexOf + 1, indexOf2 - indexOf - 1);
                        analysis[i] = analysis[i].Substring(0, indexOf);
                    }
                    ms.WriteByte(0x91); // ANSI Ext symbol data type
                    // Length counts characters, which equals the number of bytes the ASCII
                    // encoding writes next.
                    ms.WriteByte((byte)analysis[i].Length);
                    byte[] buffer = Encoding.ASCII.GetBytes(analysis[i]);
                    ms.Write(buffer, 0, buffer.Length);
                    if ((buffer.Length % 2) == 1)
                    {
                        ms.WriteByte(0x00); // pad to an even length
                    }
                    if (!string.IsNullOrEmpty(indexText))
                    {
                        string[] split = indexText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int j = 0; j < split.Length; j++)
                        {
                            // Convert.ToInt32 throws on a non-numeric index; both callers catch it
                            // and report "Address Wrong:".
                            int number = Convert.ToInt32(split[j]);
                            // Numbers under 256 use the two-byte form. Larger ones use four bytes:
                            // a pad byte, then the low two bytes of the number in host order.
                            if (number < 256)
                            {
                                ms.WriteByte(0x28);
                                ms.WriteByte((byte)number);
                            }
                            else
                            {
                                ms.WriteByte(0x29);
                                ms.WriteByte(0x00);
                                ms.WriteByte(BitConverter.GetBytes(number)[0]);
                                ms.WriteByte(BitConverter.GetBytes(number)[1]);
                            }

                        }

                    }
                }
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Builds one read request: the service byte, the path size in 16-bit words, the path and a
        /// two-byte element count. Example: "Tag" with length 1 gives 4C 03 91 03 'T' 'a' 'g' 00 01
        /// 00, ten bytes, because the six-byte path is three words.
        /// </summary>
        public static byte[] PackRequestRead(string address, int length)
        {
            // A 1024-byte scratch buffer is filled and then trimmed to the bytes actually written.
            byte[] plcCommand = new byte[1024];
            int offset = 0;
            plcCommand[offset++] = CIP_READ_DATA;
            offset++;
            byte[] buffer = BuildRequestPathCommand(address);
            buffer.CopyTo(plcCommand, offset);
            offset += buffer.Length;
            // Set after the path is copied, because only then is its size known; the division is
            // exact because BuildRequestPathCommand always emits an even byte count.
            plcCommand[1] = (byte)((offset - 2) / 2);
            // 再指定读取的数量
            plcCommand[offset++] = BitConverter.GetBytes(length)[0];
            plcCommand[offset++] = BitConverter.GetBytes(length)[1];

            byte[] command = new byte[offset];
            Array.Copy(plcCommand, 0, command, 0, offset);
            return command;
        }
        /// <summary>
        /// Builds the 24-byte header and appends the body: command at bytes 0-1, body length at 2-3
        /// and session at 4-7, all in host order. Bytes 8-23, which include the status field that
        /// CheckResponse reads in replies, stay zero from array initialization.
        /// </summary>
        public static byte[] PackRequestHeader(ushort command, uint session, byte[] commandSpecificData)
        {
            // 构建数据命令
            byte[] buffer = new byte[24 + commandSpecificData.Length];

            BitConverter.GetBytes(command).CopyTo(buffer, 0);
            BitConverter.GetBytes((ushort)commandSpecificData.Length).CopyTo(buffer, 2);
            BitConverter.GetBytes(session).CopyTo(buffer, 4);
            Array.Copy(commandSpecificData, 0, buffer, 24, commandSpecificData.Length);
            return buffer;
        }

        /// <summary>
        /// Pairs address[i] with length[i], builds one read request for each pair, wraps them with
        /// the slot and adds a header carrying the current SessionHandle. One address gives the
        /// single-cip layout, several give the offset-table layout. Path errors come back as a
        /// failed result prefixed "Address Wrong:" instead of an exception.
        /// </summary>
        public PrirelinResult<byte[]> BuildReadCommand(string[] address, int[] length)
        {
            if (address == null || length == null)
            {
                return new PrirelinResult<byte[]>("address or length is null");
            }

            if (address.Length != length.Length)
            {
                return new PrirelinResult<byte[]>("address and length is not same array");
            }

            // 地址分析，并生成所有的CIP地址信息
            try
            {
                var cips = new List<byte[]>();
                for (int i = 0; i < address.Length; i++)
                {
                    cips.Add(PackRequestRead(address[i], length[i]));
                }
                // 转换为CIP指令
                var command = PackCommandSpecificData(_slot, cips.ToArray());
                byte[] buffer = PackRequestHeader(0x006F, SessionHandle, command);
                return PrirelinResult.CreateSuccessResult(buffer);
            }
            catch (Exception ex)
            {
                return new PrirelinResult<byte[]>("Address Wrong:" + ex.Message);
            }
        }
        /// <summary>
        /// Reads one element per address by filling the length array with 1s.
        /// </summary>
        public PrirelinResult<byte[]> BuildReadCommand(string[] address)
        {
            if (address == null)
            {
                return new PrirelinResult<byte[]>("address or length is null");
            }
            int[] length = new int[address.Length];
            for (int i = 0; i < address.Length; i++)
            {
                length[i] = 1;
            }

            return BuildReadCommand(address, length);
        }
        /// <summary>
        /// Runs the full exchange: build, send, check the header status, then extract the item
        /// data. Each failure stops the chain, and its message is copied into the byte[] result. On
        /// success, Content holds the data of all replies joined in reply order.
        /// </summary>
        public PrirelinResult<byte[]> Read(string[] address, int[] length)
        {
            PrirelinResult<byte[]> rto = new PrirelinResult<byte[]>();
            PrirelinResult<byte[]> buildRto = BuildReadCommand(address, length);
            if (!buildRto.IsSuccess)
            {
                return buildRto;
            }
            // 核心数据交互
            PrirelinResult<byte> read = _commUnit.SendAndReceive(buildRto.Content.ToList(), 1024,0);
            if (!read.IsSuccess)
            {
                rto.IsSuccess = false;
                rto.Message = read.Message;
                return rto;
            }
            // 错误代码验证
            PrirelinResult check = CheckResponse(read.Datas.ToArray());
            // CreateFailedResult carries the header-status failure over into the byte[] result
            // type.
            if (!check.IsSuccess) return PrirelinResult.CreateFailedResult<byte[]>(check);

            PrirelinResult<byte> extra = ExtractActualData(read.Datas.ToArray(), true);
            if (!extra.IsSuccess)
            {
                rto.IsSuccess = false;
                rto.Message = extra.Message;
                return rto;
            }
            rto.Content = extra.Datas.ToArray();
            return rto;
        }

        /// <summary>
        /// Lengths above 1 go through ReadSegment, starting at element 0 and using fragment
        /// requests; lengths 0 and 1 use a single plain read. Example: length 250 becomes fragment
        /// reads of 100, 100 and 50 elements.
        /// </summary>
        public PrirelinResult<byte[]> Read(string address, UInt16 length)
        {
            PrirelinResult<byte[]> rto = new PrirelinResult<byte[]>();

            //大范围读取
            if (length > 1)
            {
                PrirelinResult<byte> rtoBig = ReadSegment(address, 0, length);
                if (rtoBig.IsSuccess)
                {
                    rto.Content = rtoBig.Datas?.ToArray();
                }
                else
                {
                    rto.IsSuccess = false;
                    rto.Message = rtoBig.Message;
                }

            }
            else
            {
                rto = Read(new string[] { address }, new int[] { length });
            }
            return rto;
        }
        /// <summary>
        /// 读取CIP信息
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="length">数据长度</param>
        /// <returns>带有成功标志的byte数组</returns>
        public PrirelinResult<byte> ReadSegment(string address, int startIndex, int length)
        {

            PrirelinResult<byte> rto = new PrirelinResult<byte>();
            try
            {
                List<byte> buffer = new();
                UInt16 readCount = 0;
                // Each round trip asks for at most 100 elements, starting at startIndex plus the
                // elements already read, and appends that chunk's data. Example: startIndex 0 with
                // length 250 requests [0] for 100, [100] for 100 and [200] for 50. The first
                // failing chunk's result is returned, and bytes already gathered are dropped.
                while (readCount < length)
                {
                    UInt16 currentLength = (UInt16)Math.Min(length - readCount, 100);
                    var transRto = ReadByCips(PackRequestReadSegment(address, startIndex + readCount, currentLength));
                    if (!transRto.IsSuccess)
                    {
                        return transRto;
                    }
                    buffer.AddRange(transRto.Datas);
                    readCount += currentLength;
                }
                rto.Datas = buffer;
                return rto;
            }
            catch (Exception ex)
            {
                // Exceptions from path building, such as a non-numeric index, are reported with
                // the "Address Wrong:" prefix.
                rto.IsSuccess = false;
                rto.Message = "Address Wrong:" + ex.Message;
                return rto;
            }
        }
        /// <summary>
        /// 打包读取的数组
        /// </summary>
        /// <param name="address"></param>
        /// <param name="startIndex"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static byte[] PackRequestReadSegment(string address, int startIndex, int length)
        {
            // Builds a fragment read: the service byte, the path size in words, the path with
            // [startIndex] appended, a two-byte element count and four zero bytes. Example: "Arr"
            // with start 100 and length 200 gives path 91 03 'A' 'r' 'r' 00 28 64, so the request
            // is 52 04, the path, C8 00 and 00 00 00 00, sixteen bytes in all.
            byte[] plcCommand = new byte[1024];
            int offset = 0;
            plcCommand[offset++] = CIP_READ_FRAGMENT;
            offset++;
            // An address that already ends in ']' is sent unchanged, so startIndex has no effect
            // on it.
            byte[] readBytes = BuildRequestPathCommand(address + (!address.EndsWith("]") ? String.Format("[{0}]", startIndex) : String.Empty));
            readBytes.CopyTo(plcCommand, offset);
            offset += readBytes.Length;
            plcCommand[1] = (byte)((offset - 2) / 2);
            // 再指定读取的数量
            plcCommand[offset++] = BitConverter.GetBytes(length)[0];
            plcCommand[offset++] = BitConverter.GetBytes(length)[1];
            // BitConverter.GetBytes(0) yields four zero bytes, which fill the trailing four-byte
            // field.
            plcCommand[offset++] = BitConverter.GetBytes(0)[0];
            plcCommand[offset++] = BitConverter.GetBytes(0)[1];
            plcCommand[offset++] = BitConverter.GetBytes(0)[2];
            plcCommand[offset++] = BitConverter.GetBytes(0)[3];
            // 根据前面的写入长度重新赋值
            byte[] buffer = new byte[offset];
            Array.Copy(plcCommand, 0, buffer, 0, offset);
            return buffer;
        }

        /// <summary>
        /// Runs one exchange and extracts the data of every reply; ReadSegment calls it with a
        /// single fragment request.
        /// </summary>
        private PrirelinResult<byte> ReadByCips(params byte[][] cips)
        {
            var rtoRead = ReadCipFromServer(cips);
            if (!rtoRead.IsSuccess)
            {
                return rtoRead;
            }
            return ExtractActualData(rtoRead.Datas.ToArray(), true);
        }

        /// <summary>
        /// Wraps the cips with the slot, adds a header carrying the current SessionHandle, sends it
        /// and checks the header status. The raw reply is returned so that the caller extracts the
        /// data itself.
        /// </summary>
        public PrirelinResult<byte> ReadCipFromServer(params byte[][] cips)
        {
            var command = PackCommandSpecificData(_slot, cips);
            byte[] buffer = PackRequestHeader(0x006F, SessionHandle, command);
            // 核心数据交互
            PrirelinResult<byte> read = _commUnit.SendAndReceive(buffer.ToList(), 1024,0);
            if (!read.IsSuccess) return read;
            // 错误代码验证
            PrirelinResult check = CheckResponse(read.Datas.ToArray());
            if (!check.IsSuccess) return PrirelinResult.CreateFailedResult<byte>(check);

            return read;
        }

        /// <summary>
        /// Parses the part of the reply that follows the 24-byte header and rejects responses
        /// shorter than 0x2C (44) bytes. If the 32-bit host-order value at 0x28 is 0x8A, the reply
        /// is read as a list of items through an offset table at 0x2C; otherwise it is read as one
        /// item whose length is the 16-bit value at 0x26. A failing item status stops parsing with
        /// a localized message. When isRead is true, the item data bytes are appended in order.
        /// </summary>
        public static PrirelinResult<byte> ExtractActualData(byte[] response, bool isRead)
        {
            PrirelinResult<byte> rto = new PrirelinResult<byte>();
            List<byte> buffer = new List<byte>();

            if (response == null || response.Length < 0x2C)
            {
                return CreateResponseLengthError();
            }

            int index = 0x26;
            // count is used only in the single-item branch, as the byte length of the item that
            // starts two bytes later.
            UInt16 count = BitConverter.ToUInt16(response, 0x26);
            if (BitConverter.ToInt32(response, 0x28) == 0x8a)
            {
                index = 0x2C;
                if (response.Length < index + 2)
                {
                    return CreateResponseLengthError();
                }
                // itemLen is the number of replies. The table of itemLen 16-bit offsets follows
                // it, each offset relative to 0x2C, and the whole table must fit inside the
                // response.
                UInt16 itemLen = BitConverter.ToUInt16(response, index);
                if (response.Length < index + 2 + itemLen * 2)
                {
                    return CreateResponseLengthError();
                }

                for (int i = 0; i < itemLen; i++)
                {
                    // Each reply runs from its own offset to the next one, and the last reply runs
                    // to the end of the response. Example: offsets 6 and 16 put reply 0 at bytes
                    // 50-59 and reply 1 at byte 60 to the end; reply 0's data is bytes 56-59.
                    int start = BitConverter.ToUInt16(response, index + 2 + i * 2) + index;
                    int end = i == itemLen - 1 ? response.Length : BitConverter.ToUInt16(response, index + 4 + i * 2) + index;
                    if (start + 4 > response.Length || end > response.Length)
                    {
                        return CreateResponseLengthError();
                    }
                    // The reply status is the 16-bit value two bytes into the reply. Only 0x0000,
                    // or a 0x0006 that passes the byte test below, falls through to data copying;
                    // any unlisted code fails with UnknownError.
                    ushort err = BitConverter.ToUInt16(response, start + 2);
                    switch (err)
                    {
                        case 0x0000: break;
                        case 0x0004:
                            {
                                return new PrirelinResult<byte>()
                                {
                                    IsSuccess = false,
                                    ErrorCode = err,
                                    Message = Language.AllenBradley04
                                };
                            }
                        case 0x0005:
                            {
                                return new PrirelinResult<byte>()
                                {
                                    IsSuccess = false,
                                    ErrorCode = err,
                                    Message = Language.AllenBradley05
                                };
                            }
                        case 0x0006:
                            {
                                // Status 0x0006 fails only when the byte at 0x2E (index + 2) is
                                // 0xD2 or 0xCC; otherwise the reply's data is still taken.
                                if (response[index + 2] == 0xD2 || response[index + 2] == 0xCC)
                                {
                                    return new PrirelinResult<byte>()
                                    {
                                        IsSuccess = false,
                                        ErrorCode = err,
                                        Message = Language.AllenBradley06
                                    };
                                }
                                break;
                            }
                        case 0x000A:
                            {
                                return new PrirelinResult<byte>()
                                {
                                    IsSuccess = false,
                                    ErrorCode = err,
                                    Message = Language.AllenBradley0A
                                };
                            }
                        case 0x0013:
                            {
                                return new PrirelinResult<byte>()
                                {
                                    IsSuccess = false,
                                    ErrorCode = err,
                                    Message = Language.AllenBradley13
                                };
                            }
                        case 0x001C:
                            {
                                return new PrirelinResult<byte>()
                                {
                                    IsSuccess = false,
                                    ErrorCode = err,
                                    Message = Language.AllenBradley1C
                                };
                            }
                        case 0x001E:
                            {
                                return new PrirelinResult<byte>()
                                {
                                    IsSuccess = false,
                                    ErrorCode = err,
                                    Message = Language.AllenBradley1E
                                };
                            }
                        case 0x0026:
                            {
                                return new PrirelinResult<byte>()
                                {
                                    IsSuccess = false,
                                    ErrorCode = err,
                                    Message = Language.AllenBradley26
                                };
                            }
                        default:
                            {
                                return new PrirelinResult<byte>()
                                {
                                    IsSuccess = false,
                                    ErrorCode = err,
                                    Message = Language.UnknownError
                                };
                            }
                    }

                    // Data starts six bytes into the reply, after the status word.
                    if (isRead)
                    {
                        for (int k = start + 6; k < end; k++)
                        {
                            buffer.Add(response[k]);
                        }
                    }
                }
            }
            else
            {
                // In the single-item form the status is the one byte at 0x2A (index + 4), and the
                // same messages are used; the 0x0006 byte test here reads 0x28.
                var err = response[index + 4];
                switch (err)
                {
                    case 0x0000: break;
                    case 0x0004:
                        {
                            return new PrirelinResult<byte>()
                            {
                                IsSuccess = false,
                                ErrorCode = err,
                                Message = Language.AllenBradley04
                            };
                        }
                    case 0x0005:
                        {
                            return new PrirelinResult<byte>()
                            {
                                IsSuccess = false,
                                ErrorCode = err,
                                Message = Language.AllenBradley05
                            };
                        }
                    case 0x0006:
                        {
                            if (response[index + 2] == 0xD2 || response[index + 2] == 0xCC)
                            {
                                return new PrirelinResult<byte>()
                                {
                                    IsSuccess = false,
                                    ErrorCode = err,
                                    Message = Language.AllenBradley06
                                };
                            }
                            break;
                        }
                    case 0x000A:
                        {
                            return new PrirelinResult<byte>()
                            {
                                IsSuccess = false,
                                ErrorCode = err,
                                Message = Language.AllenBradley0A
                            };
                        }
                    case 0x0013:
                        {
                            return new PrirelinResult<byte>()
                            {
                                IsSuccess = false,
                                ErrorCode = err,
                                Message = Language.AllenBradley13
                            };
                        }
                    case 0x001C:
                        {
                            return new PrirelinResult<byte>()
                            {
                                IsSuccess = false,
                                ErrorCode = err,
                                Message = Language.AllenBradley1C
                            };
                        }
                    case 0x001E:
                        {
                            return new PrirelinResult<byte>()
                            {
                                IsSuccess = false,
                                ErrorCode = err,
                                Message = Language.AllenBradley1E
                            };
                        }
                    case 0x0026:
                        {
                            return new PrirelinResult<byte>()
                            {
                                IsSuccess = false,
                                ErrorCode = err,
                                Message = Language.AllenBradley26
                            };
                        }
                    default:
                        {
                            return new PrirelinResult<byte>()
                            {
                                IsSuccess = false,
                                ErrorCode = err,
                                Message = Language.UnknownError
                            };
                        }
                }
                if (isRead)
                {
                    // The item occupies count bytes starting at 0x28, and its data starts at 0x2E.
                    // Example: count 10 yields the four bytes 0x2E-0x31.
                    if (index + 2 + count > response.Length)
                    {
                        return CreateResponseLengthError();
                    }
                    for (int i = index + 8; i < index + 2 + count; i++)
                    {
                        buffer.Add(response[i]);
                    }
                }
            }
            // Data is copied into rto.Datas only after every item has passed, so a failure never
            // returns partial data.
            rto.IsSuccess = true;
            rto.Datas.AddRange(buffer.ToArray());
            return rto;
        }

        /// <summary>
        /// Shared failure for every length and bounds check in ExtractActualData; it sets no error
        /// code.
        /// </summary>
        private static PrirelinResult<byte> CreateResponseLengthError()
        {
            return new PrirelinResult<byte>()
            {
                IsSuccess = false,
                Message = "响应数据长度不足或格式不正确"
            };
        }
    }
}
