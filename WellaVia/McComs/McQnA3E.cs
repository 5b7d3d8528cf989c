/*
 * Reads and writes PLC device memory over a TCP link using hand-built 3E binary frames. Connect
 * validates the IP and port, stores the options and PLC type, and opens the communication unit
 * that every later read and write sends through. Each operation builds a request from a fixed
 * header, a request-length field, command and subcommand codes, then a 3-byte device address and
 * an area code per device. It sends the request with SendAndReceive, and treats reply bytes 9–10
 * as an end code that is looked up in Errors.ResponseError when nonzero. Typed reads convert the
 * bytes after offset 11 with a BitConverter method chosen by reflection. Most failures, including
 * exceptions inside the try blocks, come back as a PrirelinResult with IsSuccess false rather than
 * being thrown.
 */
using WellaVia.Cores;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Results;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using WellaVia.McComs.McComsUtil;

namespace WellaVia.McComs
{
    /// <summary>
    /// 三菱Qna 3E帧格式通讯
    /// 默认采用TCP连接
    /// </summary>
    public class McQnA3E : ICommDevice
    {
        /// <summary>
        /// Stays null until a Connect call passes validation while not connected, and is then
        /// replaced by a new unit. Every read and write dereferences it with the null-forgiving
        /// operator, so calling them before Connect raises a NullReferenceException, which their
        /// catch blocks turn into a failed result.
        /// </summary>
        private ICommUnit? _commUnit;

        /// <summary>
        /// 当前连接的类型
        /// </summary>
        public McPLCType McPLCType { get; private set; }

        /// <summary>
        /// 连接选项
        /// </summary>
        public ConnectionOptions Options { get; private set; }

        /// <summary>
        /// 是否就绪
        /// </summary>
        public bool IsConnected { get { return (_commUnit != null) && (_commUnit.IsConnected); } }

        /// <summary>
        /// McPLCType and Options keep their default values until Connect assigns them, so address
        /// resolution through McHelper.McTransferAddress should not be used before Connect.
        /// </summary>
        public McQnA3E() { }

        #region connect 连接

        /// <summary>
        /// 三菱PLC连接初始化
        /// </summary>
        /// <param name="connectionOptions"></param>
        public PrirelinResult Connect(ConnectionOptions connectionOptions)
        {
            PrirelinResult result = new PrirelinResult();
            // The PLC type and options are stored before any validation, so a Connect that fails
            // on a bad IP or port still replaces the values used by later address resolution in
            // ReadBytes, Write and the string overload of BatchRead.
            McPLCType = connectionOptions.PlcType;
            Options = connectionOptions;

            // 初始化连接对象
            if (string.IsNullOrEmpty(Options.Ip) || !IPAddress.TryParse(Options.Ip, out _))
            {
                result.IsSuccess = false;
                result.Message = $"Ip[{Options.Ip}]为空或者格式不正确";
                return result;
            }
            // Accepts the full 0–65535 range including 0. The IP check above rejects empty strings
            // and anything IPAddress.TryParse cannot read, such as host names.
            if (Options.Port < 0 || Options.Port > 65535)
            {
                result.IsSuccess = false;
                result.Message = $"Port[{Options.Port}]不正确";
                return result;
            }
            // A live connection is reused and reported as success without reopening, even if the
            // new options name a different IP or port. The message still shows the newly stored
            // values.
            if (IsConnected)
            {
                result.IsSuccess = true;
                result.Message = $"Mc【{Options.Ip}:{Options.Port}】的连接已经在线，不需要重复连接";
                return result;
            }
            // Only reached when there is no connected unit, so a unit that was closed or dropped
            // is discarded and replaced rather than reopened. The IP is trimmed here, after
            // validation ran on the untrimmed string.
            _commUnit = new CommUnitMc(Options.Ip.Trim(), Options.Port, 1000);
            // The result of Open is returned unchanged, so a connect failure surfaces with
            // whatever message the communication unit produces.
            return _commUnit.Open(Options.ConnectTimeout);
        }


        /// <summary>
        /// 断开三菱PLC连接
        /// </summary>
        public void Disconnect()
        {
            // Closes the unit but keeps the reference. IsConnected then reflects the closed unit,
            // and the next Connect builds a fresh one.
            _commUnit?.Close();
        }

        #endregion

        #region Read

        #region ReadBytes

        /// <summary>
        /// 按字批量读取，返回原始字节
        /// </summary>
        /// <param name="startAddr"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public PrirelinResult<byte[]> ReadBytes(string startAddr, ushort length)
        {
            PrirelinResult<byte[]> result = new PrirelinResult<byte[]>();
            try
            {
                // Subcommand 0x00 selects word units, so length counts 16-bit words, and the reply
                // carries two bytes per word after the header.
                byte subcommand = 0x00;
                List<byte> cmd = new List<byte>();

                // 地址解析
                var transfer = McHelper.McTransferAddress(startAddr, McPLCType);
                string address = transfer.Address;
                McAddressArea memoryArea = transfer.Area;
                // X and Y addresses are parsed as hexadecimal and all other areas as decimal, and
                // the value is then sent as three little-endian bytes. For example D1000 gives
                // 1000 = 0x0003E8, sent as E8 03 00, and X1A0 gives 0x1A0, sent as A0 01 00.
                if (!int.TryParse(address, memoryArea == McAddressArea.X || memoryArea == McAddressArea.Y ? NumberStyles.HexNumber : NumberStyles.Integer, null, out int softElementAddress))
                {
                    result.IsSuccess = false;
                    result.Message = "【McQnA3E】软元件地址不支持！";
                    return result;
                }

                // 软元件地址转换成2进制数组
                cmd.Add((byte)(softElementAddress % 256));
                cmd.Add((byte)(softElementAddress / 256 % 256));
                cmd.Add((byte)(softElementAddress / 256 / 256 % 256));

                // The fixed request length 0x000C equals the bytes after the length field: timer 2
                // + command 2 + subcommand 2 + address 3 + area 1 + point count 2 = 12. It stays
                // correct only because a batch-read request never carries data.
                var send = new List<byte>
                {
                    // 报文头部采用三菱Qna协议头，前两位为固定写法
                    0x50, 0x00,
                    // 网络编号
                    0x00,
                    // IO编号
                    0xFF, 0xFF,
                    // 数据标识
                    0x03,
                    // 未知（保留）
                    0x00,

                    // 请求数据长度
                    0x0C, 0x00,

                    // CPU监视计时器
                    0x0A, 0x00,

                    // 3E帧批量读写
                    0x01, 0x04,

                    // 是否是字软元件读取
                    subcommand, 0x00,
                };
                send.AddRange(cmd);
                send.Add((byte)memoryArea);
                // The point count goes out as two bytes in host byte order, which is little-endian
                // on common hosts, so 10 words becomes 0A 00.
                send.AddRange(BitConverter.GetBytes(length));

                // 发送并接收返回值
                var rece = _commUnit!.SendAndReceive(send, 1024);

                // 分析返回通讯结果报文信息
                if (!rece.IsSuccess)
                {
                    result.IsSuccess = false;
                    result.Message = "【McQnA3E】" + rece.Message;
                    return result;
                }

                // 通讯结果字节（把9-10取出来，反转一下）
                List<byte> statusCode = rece.Datas.GetRange(9, 2);
                // Reply bytes 9 and 10 hold the end code low byte first. Reversing them and
                // formatting as hex gives a key such as "C051" for bytes 51 C0, and "0000" means
                // success.
                statusCode.Reverse();
                string status = string.Join("", statusCode.Select(s => s.ToString("X2")));
                if (status != "0000")
                {
                    result.IsSuccess = false;
                    if (Errors.ResponseError.ContainsKey(status))
                    {
                        result.Message = "【McQnA3E】" + Errors.ResponseError[status];
                    }
                    else
                    {
                        result.Message = "【McQnA3E】未知异常";
                    }
                    return result;
                }

                // 返回的有效字节
                List<byte> receByts = rece.Datas.GetRange(11, rece.Datas.Count - 11);
                // Content holds every byte after the 11-byte reply header and end code,
                // unconverted. With word reads that is two bytes per requested word.
                result.Content = receByts.ToArray();
                result.IsSuccess = true;
            }
            catch (Exception ex)
            {
                // Exceptions, including a reply shorter than 11 bytes making GetRange throw, are
                // reported through the result with a class-name prefix instead of propagating.
                result.IsSuccess = false;
                result.Message = "【McQnA3E】Error: " + ex.Message;
            }
            return result;
        }

        #endregion

        #region BatchRead

        /// <summary>
        /// 批量读取
        /// </summary>
        /// <param name="area"></param>
        /// <param name="startAddr"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public PrirelinResult<T> BatchRead<T>(McAddressArea area, string startAddr, ushort count)
        {
            PrirelinResult<T> result = new PrirelinResult<T>();
            try
            {
                // 判断是否是位读取
                byte subcommand = 0x01;
                // For bool, one point per value is requested in bit units. For other types the
                // point count per value is the struct size in 16-bit words, for example int or
                // float (4 bytes) give 2 and short gives 1.
                int batchCount = 1;
                if (typeof(T) != typeof(bool))
                {
                    subcommand = 0x00;
                    batchCount = Marshal.SizeOf(typeof(T)) / 2;
                }

                List<byte> cmd = new List<byte>();
                // X and Y addresses are hex text: "1A0" is padded to "0001A0", split into the
                // bytes 00 01 A0, then reversed to A0 01 00 so the low byte goes first, matching
                // the decimal branch below.
                if (area == McAddressArea.X || area == McAddressArea.Y)
                {
                    string startMcAddress = startAddr.PadLeft(6, '0');
                    for (int i = 0; i < 6; i += 2)
                    {
                        string hex = startMcAddress[i].ToString() + startMcAddress[i + 1].ToString();
                        cmd.Add(Convert.ToByte(hex, 16));
                    }
                    cmd.Reverse();
                }
                else
                {
                    // Other areas take a decimal address. Anything int.TryParse rejects returns a
                    // failure before any frame is sent.
                    if (!int.TryParse(startAddr, out int softElementAddress))
                    {
                        result.IsSuccess = false;
                        result.Message = "软元件地址不支持！";
                        return result;
                    }
                    cmd.Add((byte)(softElementAddress % 256));
                    cmd.Add((byte)(softElementAddress / 256 % 256));
                    cmd.Add((byte)(softElementAddress / 256 / 256 % 256));
                }

                var send = new List<byte>
                {
                    // 报文头部采用三菱Qna协议头，前两位为固定写法
                    0x50, 0x00,
                    // 网络编号
                    0x00,
                    // IO编号
                    0xFF, 0xFF,
                    // 数据标识
                    0x03,
                    // 未知（保留）
                    0x00,

                    // 请求数据长度
                    0x0C, 0x00,

                    // CPU监视计时器
                    0x0A, 0x00,

                    // 3E帧批量读写
                    0x01, 0x04,

                    // 是否是字软元件读取
                    subcommand, 0x00,
                };
                send.AddRange(cmd);
                send.Add((byte)area);
                // The total points requested are the words per value times count, for example 5
                // int values give 2 × 5 = 10 words. The cast to ushort keeps only the low 16 bits
                // of the product.
                send.AddRange(BitConverter.GetBytes((ushort)(batchCount * count)));

                var rece = _commUnit!.SendAndReceive(send, 1024);

                // 分析返回通讯结果报文信息
                if (!rece.IsSuccess)
                {
                    result.IsSuccess = false;
                    result.Message = rece.Message;
                    return result;
                }

                // The same end-code check as ReadBytes, but messages carry no class prefix here.
                List<byte> statusCode = rece.Datas.GetRange(9, 2);
                statusCode.Reverse();
                string status = string.Join("", statusCode.Select(s => s.ToString("X2")));
                if (status != "0000")
                {
                    result.IsSuccess = false;
                    if (Errors.ResponseError.ContainsKey(status))
                    {
                        result.Message = Errors.ResponseError[status];
                    }
                    else
                    {
                        result.Message = "未知异常";
                    }
                    return result;
                }

                // Everything after the 11-byte header and end code is treated as payload. The
                // decoding below assumes it holds exactly the requested points.
                List<byte> receByts = rece.Datas.GetRange(11, rece.Datas.Count - 11);
                // The raw payload is kept in DataBytes alongside the converted values, so callers
                // can reinterpret it.
                result.DataBytes.AddRange(receByts);
                #region 字节数据转化
                if (typeof(T) == typeof(bool))  // 位操作的
                {
                    // In bit units each reply byte carries two points: even indexes read bit 0x10
                    // and odd indexes read bit 0x01, and lag advances after each odd index. For
                    // example count 3 with bytes [0x10, 0x00] yields true, false, false.
                    int lag = 0;
                    for (int i = 0; i < count; i++)
                    {
                        bool temp = false;
                        if (i % 2 == 0)
                            temp = (receByts[lag] & 0b0001_0000) != 0;
                        else
                        {
                            temp = (receByts[lag] & 0b0000_0001) != 0;
                            lag++;
                        }
                        result.Datas.Add(temp);
                    }
                }
                else
                {
                    // Each value occupies two bytes per word, so int takes 4-byte chunks, and the
                    // loop walks the payload in steps of len until it is consumed.
                    int len = batchCount * 2; // 字节长度  
                    int count2 = 0;
                    while(count2 < receByts.Count)
                    {
                        // GetRange throws if fewer than len bytes remain, so a payload that is not
                        // a multiple of len ends in the catch block.
                        List<byte> tem = receByts.GetRange(count2, len);
                        if (tem == null || tem.Count == 0)
                        {
                            result.IsSuccess = false;
                            result.Message = "数据字节为空";
                            return result;
                        }
                        // 根据泛型T动态选择BitConverter的转换方法
                        Type converterType = typeof(BitConverter);

                        // 查找匹配的方法
                        MethodInfo converterMethod = converterType.GetMethods(BindingFlags.Static | BindingFlags.Public)
                            .FirstOrDefault(mi => mi.ReturnType == typeof(T) && mi.GetParameters().Length == 2);

                        // The lookup takes the first public static BitConverter method that
                        // returns T and has two parameters, for example ToInt32(byte[], int) for
                        // int or ToSingle for float. The method is searched again for every chunk,
                        // and it is invoked with the chunk and offset 0.
                        if (converterMethod == null)
                        {
                            result.IsSuccess = false;
                            result.Message = "未找到匹配的数据类型转换方法";
                            return result;
                        }

                       // 调用转换方法
                        result.Datas.Add((T)(converterMethod.Invoke(converterType, new object[] { tem.ToArray(), 0 })
                            ?? throw new Exception("字节到数据的转换的方式Invoke失败")));
                        // Advancing by the full chunk size keeps values aligned, so the n-th value
                        // comes from bytes n × len onward.
                        count2 += len;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.Message = ex.Message;
            }
            return result;
        }
        /// <summary>
        /// Resolves a combined address string into area and offset with McHelper.McTransferAddress
        /// using the stored PLC type, then delegates. Exceptions thrown by the resolution are
        /// caught and reported through the result.
        /// </summary>
        public PrirelinResult<T> BatchRead<T>(string address, ushort count)
        {
            PrirelinResult<T> result = new PrirelinResult<T>();
            try
            {
                var transfer = McHelper.McTransferAddress(address, McPLCType);
                result = BatchRead<T>(transfer.Area, transfer.Address, count);
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.Message = ex.Message;
            }
            return result;
        }

        #endregion

        #region RandomRead

        /// <summary>
        /// 随机读取
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public PrirelinResult RandomRead(List<McDataParameter> parameters)
        {
            // Starts as success, so the result stays successful unless an address, the transport,
            // the end code or a conversion fails.
            PrirelinResult result = new PrirelinResult() { IsSuccess = true };
            try
            {
                // The length bytes 0x0C 0x00 are a placeholder that is overwritten once the device
                // list has been appended.
                var cmdContent = new List<byte>
                {
                    // 主副标头，表示请求
			        0x50,0x00,
					// 网络编号
					0x00,
					// I/O编号
					0xFF,0xFF,
					// 多点信息
					0x03,
					// 保留码
					0x00,
					// 请求数据长度
					0x0C, 0x00,
					// CPU监视定时器
					0x0A, 0x00,
					// 随机读取
					0x03, 0x04,
					// 子命令
					0x00,
					// 子命令
					0x00
                };
                // OrderBy is stable and sorts false before true, so all word entries come first in
                // their original order, followed by double words. The reply follows this same
                // order, which is why decoding below walks sortParameters rather than parameters.
                var sortParameters = parameters.OrderBy(p => p.IsDoubleWord).ToList();
                // The word count byte and then the double-word count byte are sent, each as the
                // low byte of the count.
                cmdContent.Add(BitConverter.GetBytes(sortParameters.Count(s => !s.IsDoubleWord))[0]); // 转成1个字节，出去高位留低位
                cmdContent.Add(BitConverter.GetBytes(sortParameters.Count(s => s.IsDoubleWord))[0]);  // 转成1个字节，出去高位留低位
                foreach (var item in sortParameters)
                {
                    var itemContent = new List<byte>();
                    // Each device adds four bytes: a 3-byte address, encoded as in BatchRead with
                    // hex for X and Y and decimal otherwise, followed by the area code.
                    if (item.Area == McAddressArea.X || item.Area == McAddressArea.Y)
                    {
                        string startMcAddress = item.Start.PadLeft(6, '0');
                        for (int i = 0; i < 6; i += 2)
                        {
                            string hex = startMcAddress[i].ToString() + startMcAddress[i + 1].ToString();
                            itemContent.Add(Convert.ToByte(hex, 16));
                        }
                        itemContent.Reverse();
                    }
                    else
                    {
                        if (!int.TryParse(item.Start, out int softElementAddress))
                        {
                            result.Message = "软元件地址不支持！";
                            result.IsSuccess = false;
                            return result;
                        }
                        //软元件地址转换成2进制数组，//地址为3个字节，偏移地址
                        itemContent.Add((byte)(softElementAddress % 256));
                        itemContent.Add((byte)(softElementAddress / 256 % 256));
                        itemContent.Add((byte)(softElementAddress / 256 / 256 % 256));
                    }
                    //存入命令
                    cmdContent.AddRange(itemContent);
                    //字元件类型
                    cmdContent.Add((byte)item.Area);
                }

                // 根据实际长度进行修正
                ushort commandLen = (ushort)(cmdContent.Count - 9);
                // The length field counts every byte after itself. The 9 bytes before that point
                // are 7 header bytes plus the 2 length bytes, so one word device gives 21 − 9 =
                // 12, written low byte first.
                cmdContent[7] = BitConverter.GetBytes(commandLen)[0];
                cmdContent[8] = BitConverter.GetBytes(commandLen)[1];

                //获取并解析返回命令
                var receive = _commUnit!.SendAndReceive(cmdContent, 1024);
                if (!receive.IsSuccess)
                {
                    result.Message = receive.Message;
                    result.IsSuccess = false;
                    return result;
                }
                // The same end-code handling as the batch methods, and nothing is added to any
                // item's Datas when it fails.
                List<byte> statusCode = receive.Datas.GetRange(9, 2);  // 通讯结果字节
                statusCode.Reverse();
                string status = string.Join("", statusCode.Select(s => s.ToString("X2")));
                if (status != "0000")
                {
                    if (Errors.ResponseError.ContainsKey(status))
                    {
                        result.Message = Errors.ResponseError[status];
                    }
                    else
                    {
                        result.Message = "未知异常";
                    }
                    result.IsSuccess = false;
                    return result;
                }

                // Values are taken from the payload in sorted order, with lag as the running
                // offset into it.
                List<byte> receByts = receive.Datas.GetRange(11, receive.Datas.Count - 11);
                int lag = 0;
                foreach (var item in sortParameters)
                {
                    // Each item consumes Marshal.SizeOf(DataType) bytes, for example 2 for short
                    // or 4 for int, and the matching BitConverter method converts it. Results are
                    // appended to the caller's own McDataParameter objects, so repeated calls on
                    // the same list accumulate values.
                    int receByteLen = Marshal.SizeOf(item.DataType);
                    List<byte> tem = receByts.GetRange(lag, receByteLen);

                    // 根据数据类型动态选择BitConverter的转换方法
                    Type converterType = typeof(BitConverter);

                    // 查找匹配的方法
                    MethodInfo converterMethod = converterType.GetMethods(BindingFlags.Static | BindingFlags.Public)
                        .FirstOrDefault(mi => mi.ReturnType == item.DataType && mi.GetParameters().Length == 2)
                        ?? throw new Exception($"未获取到[{item.DataType}]对应类型的转换方法");

                    if (converterMethod == null)
                    {
                        result.Message = "未找到匹配的数据类型转换方法";
                        result.IsSuccess = false;
                        return result;
                    }

                    // 调用转换方法
                    item.Datas.Add(converterMethod.Invoke(converterType, new object[] { tem.ToArray(), 0 })
                        ?? throw new Exception($"数据类型[{item.DataType}]对应类型的转换方法Invoke失败"));
                    // Moving lag by the item's size keeps later items aligned. A DataType whose
                    // size differs from what the PLC returned shifts every following value.
                    lag += receByteLen;
                }
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.Message = ex.Message;
            }
            return result;
        }
        #endregion
        #region MultiRead

        /// <summary>
        /// 随机批量读取（此方法未验证可用性，可做参考！！推荐使用RandomRead方法）
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public PrirelinResult MultiRead(List<McDataParameter> parameters)
        {
            // Unlike RandomRead, the length field here is computed in advance and not patched
            // after the device list is built.
            PrirelinResult result = new PrirelinResult() { IsSuccess = true };
            try
            {
                // 8 covers timer 2 + command 2 + subcommand 2 + the two count bytes, and each
                // device adds address 3 + area 1 + points 2 = 6. For example two devices give 2 ×
                // 6 + 8 = 20.
                ushort contentLength = (ushort)(parameters.Count * 6 + 8);  // 命令长度，不包含长度

                var cmdContent = new List<byte>
                {
                    // 主副标头，表示请求
			        0x50,0x00,
					// 网络编号
					0x00,
					// I/O编号
					0xFF,0xFF,
					// 多点信息
					0x03,
					// 保留码
					0x00
                };
                // 请求数据长度(与后面数据有关 ushort)
                cmdContent.AddRange(BitConverter.GetBytes(contentLength));

                cmdContent.AddRange(new byte[] { 0x0A, 0x00 }); // CPU 监视计时器
                cmdContent.AddRange(new byte[] { 0x06, 0x04 }); // 随机批量读取
                cmdContent.AddRange(new byte[2]); // 子命令，置为0

                // Sorted with words first, like RandomRead, and the counts are sent before the
                // device blocks.
                var sortParameters = parameters.OrderBy(p => p.IsDoubleWord).ToList();
                cmdContent.Add(BitConverter.GetBytes(sortParameters.Count(s => !s.IsDoubleWord))[0]);  // 转成1个字节，出去高位留低位
                cmdContent.Add(BitConverter.GetBytes(sortParameters.Count(s => s.IsDoubleWord))[0]);   // 转成1个字节，出去高位留低位

                foreach (var item in sortParameters)
                {
                    var itemContent = new List<byte>();
                    if (item.Area == McAddressArea.X || item.Area == McAddressArea.Y)
                    {
                        string startMcAddress = item.Start.PadLeft(6, '0');
                        for (int i = 0; i < 6; i += 2)
                        {
                            string hex = startMcAddress[i].ToString() + startMcAddress[i + 1].ToString();
                            itemContent.Add(Convert.ToByte(hex, 16));
                        }
                        itemContent.Reverse();
                    }
                    else
                    {
                        if (!int.TryParse(item.Start, out int softElementAddress))
                        {
                            throw new Exception("软元件地址不支持！");
                        }
                        //软元件地址转换成2进制数组，//地址为3个字节，偏移地址
                        itemContent.Add((byte)(softElementAddress % 256));
                        itemContent.Add((byte)(softElementAddress / 256 % 256));
                        itemContent.Add((byte)(softElementAddress / 256 / 256 % 256));
                    }
                    //存入命令
                    cmdContent.AddRange(itemContent);
                    //字元件类型
                    cmdContent.Add((byte)item.Area);
                    //软元件点数（占2个字节）
                    var length = (ushort)(Marshal.SizeOf(item.DataType) / 2 * item.Count);
                    // The point count is the value size in words times item.Count, for example int
                    // with Count 3 gives 4 / 2 × 3 = 6 words.
                    cmdContent.AddRange(BitConverter.GetBytes(length));
                }

                //获取并解析返回命令
                var receive = _commUnit!.SendAndReceive(cmdContent, 1024);
                if (!receive.IsSuccess)
                {
                    result.IsSuccess = false;
                    result.Message = receive.Message;
                    return result;
                }

                List<byte> statusCode = receive.Datas.GetRange(9, 2); // 通讯结果字节
                statusCode.Reverse();
                string status = string.Join("", statusCode.Select(s => s.ToString("X2")));
                if (status != "0000")
                {
                    if (Errors.ResponseError.ContainsKey(status))
                    {
                        result.IsSuccess = false;
                        result.Message = Errors.ResponseError[status];
                    }
                    else
                    {
                        result.IsSuccess = false;
                        result.Message = "未知异常";
                    }
                    return result;
                }

                // The payload is assumed to hold each item's block back to back in sorted order.
                List<byte> receByts = receive.Datas.GetRange(11, receive.Datas.Count - 11);
                // lag is a single running offset across all items and all their values.
                int lag = 0;  // 截取位置 
                foreach (var item in sortParameters)
                {
                    // Each item yields item.Count values of Marshal.SizeOf(DataType) bytes each,
                    // converted one at a time and appended to item.Datas.
                    for (int i = 0; i < item.Count; i++)
                    {
                        int receByteLen = Marshal.SizeOf(item.DataType);
                        List<byte> tem = receByts.GetRange(lag, receByteLen);

                        // 根据数据类型动态选择BitConverter的转换方法
                        Type converterType = typeof(BitConverter);

                        // 查找匹配的方法
                        MethodInfo converterMethod = converterType.GetMethods(BindingFlags.Static | BindingFlags.Public)
                            .FirstOrDefault(mi => mi.ReturnType == item.DataType && mi.GetParameters().Length == 2)
                            ?? throw new Exception($"未获取到[{item.DataType}]对应类型的转换方法");

                        if (converterMethod == null)
                        {
                            result.IsSuccess = false;
                            result.Message = "未找到匹配的数据类型转换方法";
                        }

                        // 调用转换方法
                        item.Datas.Add(converterMethod?.Invoke(converterType, new object[] { tem.ToArray(), 0 })
                            ?? throw new Exception($"数据类型[{item.DataType}]对应类型的转换方法Invoke失败"));

                        lag += receByteLen;
                    }
                }
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.Message = ex.Message;
            }
            return result;
        }

        #endregion

        #endregion

        #region Write

        #region Write(Mc按字写入)

        /// <summary>
        /// 按字写入
        /// </summary>
        /// <param name="startAddr"></param>
        /// <param name="data">每两个字节一个字 [byte0,byte1,...]</param>
        /// <returns></returns>
        public PrirelinResult Write(string startAddr, byte[] data)
        {
            // 地址解析
            var transfer = McHelper.McTransferAddress(startAddr, McPLCType);
            // The byte array is folded into shorts, one per two bytes, starting at even offsets,
            // so the write goes out in word units with one point per short.
            List<short> tem = new List<short>();
            for (int i = 0; i < data.Length; i += 2)
                tem.Add(Extensions.BitConverter.ToInt16(data[i..]));
            // Delegates to the generic batch writer with T = short, so subcommand 0x00 is used and
            // the point count equals tem.Count.
            return BatchWrite(transfer.Area, transfer.Address, tem);
        }
        #endregion

        #region BatchWrite

        /// <summary>
        /// 批量写入
        /// </summary>
        /// <param name="area"></param>
        /// <param name="startAddr"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public PrirelinResult BatchWrite<T>(McAddressArea area, string startAddr, List<T> values)
        {
            PrirelinResult result = new PrirelinResult();
            // Starts as success. A nonzero end code later flips it to false without returning
            // early.
            result.IsSuccess = true;

            try
            {
                // 判断是否是位写入
                byte subcommand = 0x01;
                // The same unit selection as BatchRead: bool writes bits, and other types write
                // Marshal.SizeOf(T) / 2 words per value.
                int batchCount = 1;
                if (typeof(T) != typeof(bool))
                {
                    subcommand = 0x00;
                    batchCount = Marshal.SizeOf(typeof(T)) / 2;  // 这个是跟数据类型有关的
                }
                List<byte> cmd = new List<byte>();
                // Address encoding matches BatchRead, but an unparseable decimal address throws
                // into the catch block instead of returning directly.
                if (area == McAddressArea.X || area == McAddressArea.Y)
                {
                    string startMcAddress = startAddr.PadLeft(6, '0');
                    for (int i = 0; i < 6; i += 2)
                    {
                        string hex = startMcAddress[i].ToString() + startMcAddress[i + 1].ToString();
                        cmd.Add(Convert.ToByte(hex, 16));
                    }
                    cmd.Reverse();
                }
                else
                {
                    if (!int.TryParse(startAddr, out int softElementAddress))
                    {
                        throw new Exception("软元件地址不支持！");
                    }
                    cmd.Add((byte)(softElementAddress % 256));
                    cmd.Add((byte)(softElementAddress / 256 % 256));
                    cmd.Add((byte)(softElementAddress / 256 / 256 % 256));
                }

                var send = new List<byte>
                {
                    // 副标题
                    0x50,0x00,
                    // 网络编号
                    0x00,
                    // I/O编号
                    0xFF,0xFF,
                    // 多点信息
                    0x03,
                    // 保留
                    0x00,

                    // 请求数据长度
                    0x0C, 0x00,

                    // CPU监视计时器
                    0x0A,0x00,

                    // 批量写入命令，
                    0x01, 0x14,

                    // 0x01代表按位，0x00代表按字
                    subcommand, 0x00,
                };
                send.AddRange(cmd);
                send.Add((byte)area);

                // 软元件点数
                ushort length = (ushort)(batchCount * values.Count);
                // This declares points, not bytes. For example 3 int values give 2 × 3 = 6 words,
                // and 5 bools give 5 bits.
                send.AddRange(BitConverter.GetBytes(length));

                // 批量单线圈写入的数据融入到命令中
                if (subcommand == 0x01)
                {
                    // Bits are packed two per byte: a zero byte is appended at each even index, a
                    // true even value sets 0x10 in it, and a true odd value sets 0x01. For example
                    // [true, false, true] produces 0x10 0x10.
                    for (int i = 0; i < values.Count; i++)
                    {
                        if (i % 2 == 0)
                        {
                            send.Add(0x00);
                        }
                        // Each value goes through ToString and bool.Parse, so only values whose
                        // text is "true" or "false" (in any letter case) work. Anything else
                        // throws and fails the whole write.
                        string? tem = values[i]?.ToString() ?? throw new Exception($"位操作[{i}]中的值[{values[i]}]转换为String类型为空");
                        if (bool.Parse(tem))
                        {
                            byte temByte = 0x01;
                            if (i % 2 == 0)
                                temByte *= 0x10;
                            send[^1] |= temByte;
                        }
                    }
                }
                else
                {
                    // In word units each value is serialised with
                    // Extensions.BitConverter.GetBytes, and its full byte output is appended. The
                    // PLC therefore expects Marshal.SizeOf(T) bytes per value to match the point
                    // count sent above.
                    for (int i = 0; i < values.Count; i++)
                    {
                        if (values[i] == null)
                        {
                            throw new Exception($"位操作[{i}]的values数组中的值为空");
                        }
                        T temValue = values[i];
                        send.AddRange(Extensions.BitConverter.GetBytes(temValue));
                    }
                }
                // 根据实际长度进行修正
                ushort commandLen = (ushort)(send.Count - 9);
                // The placeholder length is replaced with the bytes after the length field. For
                // example two shorts give timer 2 + command 2 + subcommand 2 + address 3 + area 1
                // + points 2 + data 4 = 16.
                send[7] = BitConverter.GetBytes(commandLen)[0];
                send[8] = BitConverter.GetBytes(commandLen)[1];

                // 发送和收取信息
                var receive = _commUnit!.SendAndReceive(send, 1024);
                if (!receive.IsSuccess)
                {
                    result.IsSuccess = false;
                    result.Message = receive.Message;
                    return result;
                }
                // This method checks that the reply holds an end code before reading bytes 9–10,
                // and reports a short reply as an exception message.
                if (receive.Datas.Count < 9 + 2)
                {
                    throw new Exception($"收到 {receive.Datas.Count} 字节数据，无法获取状态码。");
                }
                List<byte> statusCode = receive.Datas.GetRange(9, 2);
                statusCode.Reverse();
                string status = string.Join("", statusCode.Select(s => s.ToString("X2")));
                // Without an early return, a failed end code falls through to the shared return
                // with IsSuccess already set to false.
                if (status != "0000")
                {
                    if (Errors.ResponseError.ContainsKey(status))
                    {
                        result.IsSuccess = false;
                        result.Message = Errors.ResponseError[status];
                    }
                    else
                    {
                        result.IsSuccess = false;
                        result.Message = "未知异常";
                    }
                }
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.Message = ex.Message;
            }
            return result;
        }

        #endregion

        #region RandomWrite

        /// <summary>
        /// 随机一次写入字、双字或者位
        /// </summary>
        /// <param name="parameters"></param>
        public PrirelinResult RandomWrite(List<McDataParameter> parameters, McSubCommands subCmd = McSubCommands.Word)
        {
            // subCmd picks the layout of the whole request: Bit sends one count and a single
            // on/off byte per device, and any other value uses the word and double-word layout.
            PrirelinResult result = new PrirelinResult() { IsSuccess = true };
            try
            {
                // The fourth-from-last byte is the subcommand itself, cast from McSubCommands, and
                // the length bytes are patched after the body is built.
                var cmdContent = new List<byte>
                {
                    // 主副标头，表示请求
			        0x50,0x00,
					// 网络编号
					0x00,
					// I/O编号
					0xFF,0xFF,
					// 多点信息
					0x03,
					// 保留码
					0x00,
					// 请求数据长度(与后面数据有关 ushort)
						0x0C, 0x00,
					// CPU监视定时器
						0x0A, 0x00,

					// 随机写入
						0x02, 0x14,
					// 选择写入（字=0x00,位=0x01）
						(byte)subCmd,
					// 保留码
						0x00
                };

                if (subCmd == McSubCommands.Bit)  // 位输出
                {
                    // Only the low byte of the device count is sent. Every entry is treated as one
                    // bit point, whatever its IsDoubleWord flag.
                    cmdContent.Add(BitConverter.GetBytes(parameters.Count)[0]);  // 转成1个字节，出去高位留低位

                    foreach (var item in parameters)
                    {
                        var itemContent = new List<byte>();
                        if (item.Area == McAddressArea.X || item.Area == McAddressArea.Y)
                        {
                            string startMcAddress = item.Start.PadLeft(6, '0');
                            for (int i = 0; i < 6; i += 2)
                            {
                                string hex = startMcAddress[i].ToString() + startMcAddress[i + 1].ToString();
                                itemContent.Add(Convert.ToByte(hex, 16));
                            }
                            itemContent.Reverse();
                        }
                        else
                        {
                            if (!int.TryParse(item.Start, out int softElementAddress))
                            {
                                throw new Exception("软元件地址不支持！");
                            }
                            //软元件地址转换成2进制数组，//地址为3个字节，偏移地址
                            itemContent.Add((byte)(softElementAddress % 256));
                            itemContent.Add((byte)(softElementAddress / 256 % 256));
                            itemContent.Add((byte)(softElementAddress / 256 / 256 % 256));
                        }
                        //存入命令
                        cmdContent.AddRange(itemContent);
                        //字元件类型
                        cmdContent.Add((byte)item.Area);
                        // 写入内容为true则为ON，否则为OFF
                        string? tem = item.Datas[0]?.ToString() ?? throw new Exception($"值[{item.Datas[0]}]转换为String类型为空");
                        // Only the first entry of each item's Datas is written, parsed as text
                        // with bool.Parse and sent as 0x01 for on and 0x00 for off.
                        if (bool.Parse(tem))
                        {
                            cmdContent.Add(0x01);
                        }
                        else
                        {
                            cmdContent.Add(0x00);
                        }
                    }
                }
                else
                {
                    /*   字和双字输出
                     *   先发送字和双字的个数(各占1个字节)
                     *   再按字和双字的顺序发送输出地址和输出值
                     */
                    //存入命令
                    cmdContent.Add(BitConverter.GetBytes(parameters.Count(p => !p.IsDoubleWord))[0]);  // 转成1个字节，出去高位留低位
                    cmdContent.Add(BitConverter.GetBytes(parameters.Count(p => p.IsDoubleWord))[0]);  // 转成1个字节，出去高位留低位

                    // The counts above are taken from the unsorted list, which is fine because
                    // counting does not depend on order. The body must still follow words-first
                    // order, so it is sorted here.
                    var sortParameters = parameters.OrderBy(p => p.IsDoubleWord).ToList();
                    foreach (var item in sortParameters)
                    {
                        var itemContent = new List<byte>();
                        if (item.Area == McAddressArea.X || item.Area == McAddressArea.Y)
                        {
                            string startMcAddress = item.Start.PadLeft(6, '0');
                            for (int i = 0; i < 6; i += 2)
                            {
                                string hex = startMcAddress[i].ToString() + startMcAddress[i + 1].ToString();
                                itemContent.Add(Convert.ToByte(hex, 16));
                            }
                            itemContent.Reverse();
                        }
                        else
                        {
                            if (!int.TryParse(item.Start, out int softElementAddress))
                            {
                                throw new Exception("软元件地址不支持！");
                            }
                            //软元件地址转换成2进制数组，//地址为3个字节，偏移地址
                            itemContent.Add((byte)(softElementAddress % 256));
                            itemContent.Add((byte)(softElementAddress / 256 % 256));
                            itemContent.Add((byte)(softElementAddress / 256 / 256 % 256));
                        }

                        //存入命令
                        cmdContent.AddRange(itemContent);
                        //字元件类型
                        cmdContent.Add((byte)item.Area);
                        // Only item.Datas[0] is sent. Its serialised bytes must number at least
                        // two for a word, and at least four when IsDoubleWord is set.
                        byte[] bytes = Extensions.BitConverter.GetBytes(item.Datas[0]);
                        cmdContent.Add(bytes[0]);
                        cmdContent.Add(bytes[1]);

                        // A double word sends four value bytes and a word sends two, so the flag
                        // must match the value's type or the device blocks fall out of step.
                        if (item.IsDoubleWord)
                        {
                            cmdContent.Add(bytes[2]);
                            cmdContent.Add(bytes[3]);
                        }
                    }
                }
                // 根据实际长度进行修正
                ushort commandLen = (ushort)(cmdContent.Count - 9);
                // The length again counts bytes after the 9-byte prefix. For example one word
                // device in word mode gives 2 + 2 + 2 + 1 + 1 + 4 + 2 = 14.
                cmdContent[7] = BitConverter.GetBytes(commandLen)[0];
                cmdContent[8] = BitConverter.GetBytes(commandLen)[1];
                //发送命令并获取返回命令
                var receive = _commUnit!.SendAndReceive(cmdContent, 1024);
                if (!receive.IsSuccess)
                {
                    result.IsSuccess = false;
                    result.Message = receive.Message;
                    return result;
                }
                List<byte> statusCode = receive.Datas.GetRange(9, 2);    // 通讯结果字节
                statusCode.Reverse();
                string status = string.Join("", statusCode.Select(s => s.ToString("X2")));
                if (status != "0000")
                {
                    if (Errors.ResponseError.ContainsKey(status))
                    {
                        result.IsSuccess = false;
                        result.Message = Errors.ResponseError[status];
                    }
                    else
                    {
                        result.IsSuccess = false;
                        result.Message = "未知异常";
                    }
                }
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.Message = ex.Message;
            }
            return result;
        }

        #endregion

        #region MultiWrite

        /// <summary>
        /// 随机批量写入（此方法未验证可用性，可做参考！！推荐使用RandomWrite方法）
        /// </summary>
        /// <param name="parameters"></param>
        public PrirelinResult MultiWrite(List<McDataParameter> parameters)
        {
            // Starts as success and only end-code, transport or exception paths clear it.
            PrirelinResult result = new PrirelinResult() { IsSuccess = true };
            try
            {
                var cmdContent = new List<byte>
                {
                    // 主副标头，表示请求
			        0x50,0x00,
					// 网络编号
					0x00,
					// I/O编号
					0xFF,0xFF,
					// 多点信息
					0x03,
					// 保留码
					0x00,
					// 请求数据长度(与后面数据有关 ushort)
					0x0C, 0x00,
					// CPU监视定时器
					0x0A, 0x00,

					// 随机批量写入
					0x06, 0x14,
					// 子命令，置为0
						0x00, 0x00
                };
                //存入命令
                cmdContent.Add(BitConverter.GetBytes(parameters.Count(s => !s.IsDoubleWord))[0]);  // 转成1个字节，出去高位留低位
                cmdContent.Add(BitConverter.GetBytes(parameters.Count(s => s.IsDoubleWord))[0]);   // 转成1个字节，出去高位留低位

                // Sorted words-first so the body follows the order of the two count bytes written
                // just above.
                foreach (var item in parameters.OrderBy(p => p.IsDoubleWord).ToList())
                {
                    var itemContent = new List<byte>();
                    if (item.Area == McAddressArea.X || item.Area == McAddressArea.Y)
                    {
                        string startMcAddress = item.Start.PadLeft(6, '0');
                        for (int i = 0; i < 6; i += 2)
                        {
                            string hex = startMcAddress[i].ToString() + startMcAddress[i + 1].ToString();
                            itemContent.Add(Convert.ToByte(hex, 16));
                        }
                        itemContent.Reverse();
                    }
                    else
                    {
                        if (!int.TryParse(item.Start, out int softElementAddress))
                        {
                            throw new Exception("软元件地址不支持！");
                        }
                        //软元件地址转换成2进制数组，//地址为3个字节，偏移地址
                        itemContent.Add((byte)(softElementAddress % 256));
                        itemContent.Add((byte)(softElementAddress / 256 % 256));
                        itemContent.Add((byte)(softElementAddress / 256 / 256 % 256));
                    }

                    //存入命令
                    cmdContent.AddRange(itemContent);
                    //字元件类型
                    cmdContent.Add((byte)item.Area);
                    //软元件点数（占2个字节）
                    cmdContent.AddRange(BitConverter.GetBytes((ushort)item.Datas.Count));

                    // Each value contributes exactly its first two serialised bytes, so every
                    // entry takes one word point, matching the point count of Datas.Count sent
                    // above.
                    foreach (object mData in item.Datas)
                    {
                        cmdContent.Add(Extensions.BitConverter.GetBytes(mData)[0]);
                        cmdContent.Add(Extensions.BitConverter.GetBytes(mData)[1]);
                    }
                }
                // 根据实际长度进行修正
                ushort commandLen = (ushort)(cmdContent.Count - 9);
                // The length patch is the same as in RandomWrite: the byte count after the 9-byte
                // prefix, written low byte first.
                cmdContent[7] = BitConverter.GetBytes(commandLen)[0];
                cmdContent[8] = BitConverter.GetBytes(commandLen)[1];

                //获取并解析返回命令
                var receive = _commUnit!.SendAndReceive(cmdContent, 1024);
                if (!receive.IsSuccess)
                {
                    result.IsSuccess = false;
                    result.Message = receive.Message;
                    return result;
                }
                List<byte> statusCode = receive.Datas.GetRange(9, 2);    // 通讯结果字节
                statusCode.Reverse();
                string status = string.Join("", statusCode.Select(s => s.ToString("X2")));
                if (status != "0000")
                {
                    if (Errors.ResponseError.ContainsKey(status))
                    {
                        result.IsSuccess = false;
                        result.Message = Errors.ResponseError[status];
                    }
                    else
                    {
                        result.IsSuccess = false;
                        result.Message = "未知异常";
                    }
                }
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.Message = ex.Message;
            }
            return result;
        }

        #endregion

        #endregion

        /// <summary>
        /// Raw sending is not offered by this device: every frame is built and exchanged inside the
        /// read and write methods through _commUnit.SendAndReceive.
        /// </summary>
        public PrirelinResult SendMsgc(byte[] bytes, int timeout = 1500)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Raw receiving is not offered either, because each read and write gets its reply from the
        /// same SendAndReceive call that sent the request.
        /// </summary>
        public PrirelinResult<byte> ReceiveMsg(int timeout = 2000, int bytesLen = 1024)
        {
            throw new NotSupportedException();
        }
    }
}
