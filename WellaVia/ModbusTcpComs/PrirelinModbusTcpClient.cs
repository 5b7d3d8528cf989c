/*
 * Builds Modbus TCP request frames for the read and write function codes, sends them over one TCP
 * socket and checks the replies. The read and write methods each assemble a frame from a 7-byte
 * MBAP header (transaction and protocol ids left at zero, then the length), the unit id from
 * SlaveAddress, the function code and big-endian address and count fields. Each frame goes to
 * SendAndReceive, and the method then checks the reply length or compares the reply with the
 * echoed request. SendAndReceive holds InteractiveLock for the whole exchange and reconnects by
 * itself using the _ip and _port that Connect stored, so Connect must have been called with a
 * valid address before any read or write can succeed. Connect creates a new socket in tcpclient on
 * each real attempt and DisConnect sets the field back to null. The typed multi-register write
 * overloads convert their values in ABCD order and all funnel into PreSetMultiByteArray.
 */
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.DataLibs;
using WellaVia.Utilities.Locks;
using WellaVia.Utilities.Results;
using WellaVia.Utilities.Validations;

using Newtonsoft.Json;

using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Net;

namespace WellaVia.ModbusTcpComs
{
    /// <summary>
    /// Modbus Tcp协议是基于Modbus的TCP实现，通过MBAP头和TCP连接及断开完成的
    /// Modbus RTU协议是通过串口进行通信，需要有请求头和校验码
    /// </summary>
    public class PrirelinModbusTcpClient
    {
        #region 本类内部方法

        /// <summary>
        /// Serializes whole request and reply exchanges in SendAndReceive so that concurrent
        /// callers' frames and replies do not interleave on the shared socket; it stays held during
        /// any automatic reconnect as well.
        /// </summary>
        private readonly WellaVia.Utilities.Locks.SimpleHybirdLock InteractiveLock = new SimpleHybirdLock();
        /// <summary>
        /// Held only inside Connect, around replacing and connecting the socket; SendAndReceive
        /// calls Connect while holding InteractiveLock, so an automatic reconnect takes both locks
        /// in that order.
        /// </summary>
        private readonly WellaVia.Utilities.Locks.SimpleHybirdLock InteractiveConnectionLock = new SimpleHybirdLock();

        /// <summary>
        /// The single socket every exchange uses; it is null before the first Connect, after
        /// DisConnect and after a timed-out connect, and SendAndReceive treats null as
        /// disconnected.
        /// </summary>
        private Socket tcpclient = null;

        /// <summary>
        /// 向PLC发送消息并接收反馈，做底层实现之用，在程序内部自行调用
        /// </summary>
        /// <param name="SendByte"></param>
        /// <returns></returns>
        private PrirelinResult<byte[]> SendAndReceive(byte[] SendByte)
        {
            // 改方法用到了通讯类的对象
            InteractiveLock.Enter();

            // Failure paths leave Content unset and put the reason in Message; a message written
            // by a successful reconnect stays on the result even when the exchange that follows
            // succeeds.
            PrirelinResult<byte[]> result = new PrirelinResult<byte[]>();
            try
            {
                bool isConnected = false;
                if (tcpclient != null)
                {
                    // 判定套接字的连接状态
                    bool isConnectState = tcpclient.Connected;
                    // Poll waits 1 microsecond for each check; a socket reported both readable and
                    // writable is treated as closed. Example: Connected true, readable true and
                    // writable true gives isConnected false and triggers a reconnect.
                    bool isReadable = tcpclient.Poll(1, SelectMode.SelectRead);
                    bool isWritable = tcpclient.Poll(1, SelectMode.SelectWrite);
                    // 判定连接状态
                    isConnected = isConnectState && !(isReadable && isWritable);
                }

                // 未连接知乎，尝试进行重连
                if (!isConnected)
                {
                    // The counter grows each time an exchange finds the socket down and is reset
                    // only by a successful reconnect. Example: two failed calls leave it at 2, and
                    // a third call that reconnects reports 3 and then resets it to 0.
                    _failedConnectionCount++;
                    // 尝试进行断网重连

                    var connectionResult = Connect(_ip, _port.ToString());
                    // 重连成功处理过程
                    if (connectionResult.IsSuccess)
                    {
                        result.Message = $"断线重连失败【{_failedConnectionCount}】次后重连成功";
                        _failedConnectionCount = 0;

                        // Short pause after a fresh connect before the first frame is sent on it.
                        System.Threading.Thread.Sleep(10);
                    }
                    else
                    {
                        // 重连失败处理过程
                        result.IsSuccess = false;
                        result.Message = $"断线重连失败【{_failedConnectionCount}】次，原因: {connectionResult.Message}";
                        // Returning from inside try still runs finally, so InteractiveLock is
                        // released on this path too.
                        return result;
                    }
                }

                // 1.进行连接的发送
                this.tcpclient.Send(SendByte, SendByte.Length, SocketFlags.None);

                // 2.接收发送后的结果
                System.Threading.Thread.Sleep(10);
                // 获取发送后读取到的字节数长度
                int Available = this.tcpclient.Available;
                // 用于计算发送消息到接收消息后总共多少次
                int WaitTime = 0;
                // Waits for the first reply bytes: after the fixed 10 ms pause it checks Available
                // once per 1 ms sleep and gives up when WaitTime exceeds WaitTimes, so with the
                // default 100 it sleeps at most 101 more times before reporting failure.
                while (Available == 0)
                {
                    // 睡眠时间是1ms
                    WaitTime++;
                    System.Threading.Thread.Sleep(1);

                    Available = this.tcpclient.Available;
                    if (WaitTime > WaitTimes)
                        break;
                }

                // 3.提取数据内容
                byte[] BakBytes = new byte[Available];
                // Available still 0 after the wait means no reply arrived; this is reported as a
                // failure without closing the socket.
                if (Available == 0)
                {
                    result.IsSuccess = false;
                    result.Message = $"连接的Available结果为【{Available}】";
                }
                else
                {
                    // Only the bytes already buffered at the last Available check are taken; the
                    // calling methods compare this count with the frame length they expect.
                    this.tcpclient.Receive(BakBytes, Available, SocketFlags.None);
                    result.IsSuccess = true;
                    result.Content = BakBytes;
                }
            }
            catch (Exception e)
            {
                // Socket errors, such as a send that exceeds SendTimeOut, become a failed result
                // instead of propagating; the socket is left as is and the next call's state check
                // decides whether to reconnect.
                result.IsSuccess = false;
                result.Message = e.Message;
            }
            finally
            {
                // 异常和错误情况可以不反馈，避免队列里的任务被阻塞住
                InteractiveLock.Leave();
            }

            return result;
        }

        /// <summary>
        /// 是否是第一次连接
        /// </summary>
        private bool _connectedOnce = false;

        /// <summary>
        /// IP内部变量
        /// </summary>
        private string _ip = string.Empty;

        /// <summary>
        /// 端口内部变量
        /// </summary>
        private int _port = 0;

        /// <summary>
        /// 断线重连次数
        /// </summary>
        private int _failedConnectionCount = 0;

        #endregion

        #region 核心配置参数

        /// <summary>
        /// 发送消息超时时间，单位为ms
        /// </summary>
        [JsonProperty("SendTimeOut")]
        [DefaultValue(2000)]
        public int SendTimeOut { get; set; } = 2000;

        /// <summary>
        /// 接收消息超时时间，单位为ms
        /// </summary>
        [JsonProperty("ReceiveTimeOut")]
        [DefaultValue(2000)]
        public int ReceiveTimeOut { get; set; } = 2000;

        /// <summary>
        /// 等待 Available 不为 0 的最大等待次数
        /// </summary>
        [JsonProperty("WaitTimes")]
        [DefaultValue(100)]
        public int WaitTimes { get; set; } = 100;

        /// <summary>
        /// 从站地址
        /// </summary>
        [JsonProperty("SlaveAddress")]
        [DefaultValue(1)]
        public byte SlaveAddress { get; set; } = 1;

        /// <summary>
        /// 是否从起始位开始
        /// </summary>
        [JsonProperty("AddressStartWithZero")]
        [DefaultValue(true)]
        public bool AddressStartWithZero { get; set; } = true;

        /// <summary>
        /// 多字节数据的格式
        /// </summary>
        [JsonProperty("DataFormat")]
        [DefaultValue(EndianType.ABCD)]
        public EndianType DataFormat { get; set; }

        /// <summary>
        /// 连接超时时间，单位为毫秒
        /// </summary>
        [JsonProperty("ConnectTimeOut")]
        [DefaultValue(2000)]
        public int ConnectTimeOut { get; set; } = 2000;

        /// <summary>
        /// 字符串是否反转，考虑到字符按照双字节解析或者单字节解析的情况
        /// </summary>
        [JsonProperty("IsStringReverse")]
        [DefaultValue(false)]
        public bool IsStringReverse { get; set; } = false;

        /// <summary>
        /// 是否处于中途连接过程中，导致此时PLC还没连接上
        /// </summary>
        public bool IsConnecting { get; set; } = false;

        #endregion

        #region 核心客户端方法-连接-断开-2
        /// <summary>
        /// 连接到PLC
        /// </summary>
        /// <param name="ip">连接的IP</param>
        /// <param name="port">端口连接</param>
        /// <returns></returns>
        public PrirelinResult<bool> Connect(string ip, string port)
        {
            PrirelinResult<bool> result = new PrirelinResult<bool>();

            // Trims surrounding spaces; a null ip stays null and is rejected together with an
            // empty one by the next check.
            ip = ip?.Trim();
            // 确保调用连接函数的时候。 从界面中读取的属性已经是最新的属性
            if (string.IsNullOrEmpty(ip))
            {
                result.IsSuccess = false;
                result.Message = "IP不能为空";
                return result;
            }

            // 首先判断IP和端口号不许为空
            bool isipvalid = ValidationUtility.IsValidIpAddress(ip);
            // Both the project validator and IPAddress.TryParse must accept the string, so host
            // names are rejected; the parsed address is reused for the endpoint below.
            bool isAddcorrect = System.Net.IPAddress.TryParse(ip, out IPAddress address);

            // 如果IP不满足规则，则直接返回错误
            if (!isipvalid || !isAddcorrect)
            {
                result.IsSuccess = false;
                result.Message = $"IP【{ip}】不符合IP的规则";
                return result;
            }

            // 判定端口情况
            int myiPort;
            // The port must parse as an integer from 1 to 65534: "502" passes, while "0", "65535"
            // and "abc" are rejected before any lock is taken.
            if (!int.TryParse(port, out myiPort) || myiPort <= 0 || myiPort >= 65535)
            {
                result.IsSuccess = false;
                result.Message = $"Port【{port}】不符合Port的规则";
                return result;
            }

            // 本次调用是否进行了连接的锁定，只有锁定过才在finally中解锁
            bool isLocked = false;
            try
            {
                // 判定端口是否被连接，否则无需进行重复的连接
                if (tcpclient != null && tcpclient.Connected)
                {
                    // An already connected socket is reported as success without reconnecting and
                    // without updating _ip and _port, so a different address passed here has no
                    // effect until DisConnect.
                    result.IsSuccess = tcpclient.Connected;
                    result.Message = "当前客户端已经连接，不需要重复连接";
                    return result;
                }

                // 如果是连接中的状态，不需要进行重复连接
                if (IsConnecting)
                {
                    // A caller that finds IsConnecting already set gets an immediate failure
                    // instead of waiting on the connection lock.
                    result.IsSuccess = false;
                    result.Message = "正在连接中，不需要重复连接... ...";
                    return result;
                }

                // 进行联合连接的锁定
                InteractiveConnectionLock.Enter();
                // Marks that this call owns the lock, so only this call's finally releases it and
                // clears IsConnecting; the early returns above leave both untouched.
                isLocked = true;

                IsConnecting = true;

                // 将连接的IP和网络端口号信息赋值给内部变量
                // 变量IP和 端口号。
                // 他的作用是，后面可能会变连接的IP和端口，这两个变量保存着从IP上次连接成功后的保存信息
                // 是为了方便IP端口断开连接，设备重启后尝试连接的必要逻辑
                this._ip = ip;
                // The target is stored before the attempt, so even a failed connect changes where
                // the automatic reconnects in SendAndReceive go.
                this._port = myiPort;
                // 创建TCP套接字
                this.tcpclient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                // 设置接收数据和发送数据的超时时间
                this.tcpclient.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, ReceiveTimeOut);
                // Both timeouts are set on each new socket, so changes to SendTimeOut or
                // ReceiveTimeOut take effect only on the next real connect.
                this.tcpclient.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, SendTimeOut);
                // iep为当前IP和程序端口号的组合
                var iep = new IPEndPoint(address, myiPort);

                // 开启异步的连接方式，解决连接风险IP的时候，长时间阻塞问题
                IAsyncResult ar = this.tcpclient.BeginConnect(iep, null, null);
                // BeginConnect with WaitOne bounds the wait to ConnectTimeOut milliseconds;
                // bConnectSuccess is true whenever the attempt finished in time, whether it
                // succeeded or not, so Connected is checked as well.
                bool bConnectSuccess = ar.AsyncWaitHandle.WaitOne(ConnectTimeOut, true);

                // 无论是否连接超时，无论是否连接成功，都要执行我们想要的结果
                if (!ar.IsCompleted)
                {
                    // 判定为当前socket连接是不成功状态
                    DisConnect();

                    // DisConnect has set tcpclient to null, so the next exchange goes through a
                    // full reconnect.
                    result.Message = "连接超时失败";
                    result.IsSuccess = false;
                }
                else if (bConnectSuccess && this.tcpclient.Connected)
                {
                    result.Message = "连接成功";
                    result.IsSuccess = true;
                    _connectedOnce = true;
                }
                else
                {
                    // The attempt finished in time but the connection was not established; the
                    // next SendAndReceive sees the socket as not connected and tries again.
                    result.Message = "连接未超时，但是socket连接失败";
                    result.IsSuccess = false;
                }
            }
            catch (Exception ex)
            {
                // Errors from creating or configuring the socket or from BeginConnect end here as
                // a failed result.
                result.IsSuccess = false;
                result.Message = $"连接出错， 原因: {ex.Message}";
            }
            finally
            {
                // 解除连接锁
                if (isLocked)
                {
                    InteractiveConnectionLock.Leave();
                    IsConnecting = false;
                }
            }
            return result;
        }

        /// <summary>
        /// 判断连接状态
        /// </summary>
        /// <returns>上次调用此方法之后到该方法的时间内套接字是否已断开或连接</returns>
        public bool IsConnected
        {
            get
            {
                if (this.tcpclient != null)
                {
                    // Socket.Connected reflects the last send, receive or connect, so it can still
                    // read true after the peer has gone; SendAndReceive adds the Poll check for
                    // that case.
                    return this.tcpclient.Connected;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 断开与PLC的连接
        /// </summary>
        public void DisConnect()
        {
            // Shutdown is called only on a connected socket; Close and Dispose release it in any
            // state, and the finally clears the field even if one of them throws, while the
            // exception still reaches the caller.
            try
            {
                // 不明确是否需要脱离之前的连接，这里进行显示的脱离
                if (this.tcpclient != null)
                {
                    // 未连接的套接字不能Shutdown，只需关闭
                    if (this.tcpclient.Connected) this.tcpclient.Shutdown(SocketShutdown.Both);
                    this.tcpclient.Close();
                    this.tcpclient.Dispose();
                }
            }
            finally
            {
                this.tcpclient = null;
            }
        }

        #endregion

        #region 核心内部功能函数区域

        #region 功能函数一，读取离散寄存器写入线圈

        /// <summary>
        /// 1.【核心功能函数-在master端读取线圈-功能码:01】
        /// </summary>
        /// <remarks>
        /// 可以读取线圈的通断状态，从机的输出点
        /// </remarks>
        /// <param name="iAddress">起始的离散输出线圈地址</param>
        /// <param name="iLength">读取的长度</param>
        /// <returns>读取的字节的返回值，失败就返回详细的错误信息</returns>
        public PrirelinResult<byte[]> ReadOutputStatus(int iAddress, int iLength)
        {
            // 用于结构存储
            PrirelinResult<byte[]> result = new PrirelinResult<byte[]>();
            // Request bytes: transaction 00 00, protocol 00 00, length 00 06, unit id, function
            // 01, address hi lo, count hi lo, 12 in all; the length 6 counts the unit id and the
            // five PDU bytes after it.
            ByteArray ba = new ByteArray();
            ba.Add(0x00, 0x00, 0x00, 0x00, 0x00, 0x06, SlaveAddress, 0x01);
            // Address and count are split high byte first: iAddress 300 gives 0x01, 0x2C. Both
            // must lie within 0 to 65535 to fit in their two bytes.
            ba.Add((byte)(iAddress / 256));
            ba.Add((byte)(iAddress % 256));

            ba.Add((byte)(iLength / 256));
            ba.Add((byte)(iLength % 256));

            // 发送并且接收消息
            result = SendAndReceive(ba.array);
            // 如果设备处于离线状态或者通信出错
            if (!result.IsSuccess)
                return result;
            // Reply layout: 7-byte MBAP header, function code at index 7, byte count at index 8,
            // coil bits from index 9. The byte count is iLength rounded up to whole bytes, so 10
            // coils give 2 bytes and an 11-byte reply with 2 at index 8; a 9-byte exception reply
            // fails this check.
            byte[] revByteArray = result.Content;

            // 判断读取的线圈的个数是不是8的倍数，如果能被8整除则是字节数就是读取长度除以8，反之多1 
            int length = iLength % 8 != 0 ? iLength / 8 + 1 : iLength / 8;

            // 异常响应或字节数不符时读取失败
            if (revByteArray.Length == 9 + length && length == revByteArray[8])
            {
                // 从字节数组中获取需要的结果
                byte[] BoolInHex = revByteArray.GetByteArray(9, length);
                // Content is replaced by only the packed coil bytes, eight coils per byte as
                // Modbus packs them, without the header.
                result.Content = BoolInHex;
            }
            else
            {
                // The length check failed: IsSuccess false and Content null, and Message is not
                // set on this path.
                result.IsSuccess = false;
                result.Content = null;
            }

            return result;
        }

        /// <summary>
        /// 2.【核心功能函数-在master端读取离散输入-功能码:02】
        /// </summary>
        /// <remarks>功能说明：可以读取离散的，不能修改的量，类似于只读的线圈属性，当触点断开时，返回的结果为 00，当触点闭合时，返回结果为01</remarks>
        /// <param name="iAddress">起始的地址编号</param>
        /// <param name="iLength">读取长度</param>
        /// <returns>返回读取的线圈的信息</returns>
        public PrirelinResult<byte[]> ReadInputStatus(int iAddress, int iLength)
        {
            // Same frame layout and reply checks as ReadOutputStatus, with function code 0x02 for
            // read-only discrete inputs.
            PrirelinResult<byte[]> result = new PrirelinResult<byte[]>();
            ByteArray ba = new ByteArray();
            ba.Add(0x00, 0x00, 0x00, 0x00, 0x00, 0x06, SlaveAddress, 0x02);
            ba.Add((byte)(iAddress / 256));
            ba.Add((byte)(iAddress % 256));

            ba.Add((byte)(iLength / 256));
            ba.Add((byte)(iLength % 256));

            // 发送并且接收消息
            result = SendAndReceive(ba.array);
            // 如果设备处于离线状态或者通信出错
            if (!result.IsSuccess)
                return result;

            byte[] revByteArray = result.Content;

            // 判断读取的线圈的个数是不是8的倍数，如果能被8整除则是字节数就是读取长度除以8，反之多1 
            int length = iLength % 8 != 0 ? iLength / 8 + 1 : iLength / 8;

            // 异常响应或字节数不符时读取失败
            if (revByteArray.Length == 9 + length && length == revByteArray[8])
            {
                // 从字节数组中获取需要的结果
                byte[] BoolInHex = revByteArray.GetByteArray(9, length);
                result.Content = BoolInHex;
            }
            else
            {
                result.IsSuccess = false;
                result.Content = null;
            }

            return result;
        }

        #endregion

        #region 功能函数二，读取寄存器

        /// <summary>
        /// 3.【核心功能函数-在master端读取保持型寄存器-功能码:03】
        /// </summary>
        /// <remarks>
        /// 可以读取服务器端保存在双字节寄存器中的数据内容
        /// </remarks>
        /// <param name="iAddress">变量起始地址</param>
        /// <param name="iLength">读取长度</param>
        /// <returns>带有字节对象的返回结果类对象</returns>
        public PrirelinResult<byte[]> ReadKeepReg(int iAddress, int iLength)
        {
            // Function 0x03 frame; the count field is in 16-bit registers, not bytes.
            PrirelinResult<byte[]> result = new PrirelinResult<byte[]>();
            ByteArray ba = new ByteArray();
            ba.Add(0x00, 0x00, 0x00, 0x00, 0x00, 0x06, SlaveAddress, 0x03);
            ba.Add((byte)(iAddress / 256));
            ba.Add((byte)(iAddress % 256));

            ba.Add((byte)(iLength / 256));
            ba.Add((byte)(iLength % 256));

            // 发送并且接收消息
            result = SendAndReceive(ba.array);
            // 如果设备处于离线状态或者通信出错
            if (!result.IsSuccess)
                return result;

            byte[] revByteArray = result.Content;
            // Each register takes two bytes: iLength 2 expects byte count 4 at index 8 and a
            // 13-byte reply.
            int length = iLength * 2;
            if (revByteArray.Length == 9 + length)
            {
                if (length == revByteArray[8])
                {
                    // 从字节数组中获取需要的结果
                    byte[] BoolInHex = revByteArray.GetByteArray(9, length);
                    // Content holds the register bytes in wire order, two per register; callers
                    // such as PreSetBoolReg decode them.
                    result.Content = BoolInHex;
                }
                return result;
            }
            else
            {
                result.IsSuccess = false;
                result.Content = null;
                return result;
            }
        }

        /// <summary>
        /// 4.【核心功能函数-在master端读取输入寄存器-功能码:04】
        /// </summary>
        /// <remarks>
        /// 功能：可以读取PLC中的双字节的寄存器中的数据
        /// </remarks>
        /// <param name="iAddress"></param>
        /// <param name="iLength"></param>
        /// <returns></returns>
        public PrirelinResult<byte[]> ReadInputReg(int iAddress, int iLength)
        {
            // Function 0x04 frame with the same reply checks as ReadKeepReg.
            PrirelinResult<byte[]> result = new PrirelinResult<byte[]>();
            ByteArray ba = new ByteArray();
            ba.Add(0x00, 0x00, 0x00, 0x00, 0x00, 0x06, SlaveAddress, 0x04);
            ba.Add((byte)(iAddress / 256));
            ba.Add((byte)(iAddress % 256));

            ba.Add((byte)((iLength / 256)));
            ba.Add((byte)(iLength % 256));

            // 发送并且接收消息
            result = SendAndReceive(ba.array);
            // 如果设备处于离线状态或者通信出错
            if (!result.IsSuccess)
                return result;
            byte[] revByteArray = result.Content;

            int length = iLength * 2;
            if (revByteArray.Length == 9 + length)
            {
                if (length == revByteArray[8])
                {
                    // 从字节数组中获取需要的结果
                    byte[] BoolInHex = revByteArray.GetByteArray(9, length);
                    result.Content = BoolInHex;
                }
                return result;
            }
            else
            {
                result.IsSuccess = false;
                result.Content = null;
                return result;
            }
        }
        #endregion

        #region 功能函数三，写入线圈和单寄存器

        /// <summary>
        /// 5.【核心功能函数-在master端强制单线圈-功能码:05】
        /// </summary>
        /// <remarks>
        /// 强制单个线圈的操作，强制线圈0xFF00表示接通，强制线圈0x0000表示断开；返回的报文与发送的报文一致表示成功
        /// </remarks>
        /// <param name="iAddress">线圈地址</param>
        /// <param name="Value">true代表线圈接通，false代表线圈断开</param>
        /// <returns></returns>
        public PrirelinResult<bool> ForceCoil(int iAddress, bool Value)
        {
            // Function 0x05 frame; the value field is FF 00 for on and 00 00 for off.
            PrirelinResult<bool> result = new PrirelinResult<bool>();
            ByteArray MosBus = new ByteArray();
            MosBus.Add(0x00, 0x00, 0x00, 0x00, 0x00, 0x06, SlaveAddress, 0x05);
            MosBus.Add((byte)(iAddress / 256));
            MosBus.Add((byte)(iAddress % 256));
            // 写入线圈的结果
            if (Value)
                MosBus.Add(0xFF);
            else
                MosBus.Add(0x00);
            MosBus.Add(0x00);
            // 读取结果
            PrirelinResult<byte[]> reads = SendAndReceive(MosBus.array);
            if (!reads.IsSuccess)
            {
                result.IsSuccess = false;
                result.Content = false;
                result.Message = reads.Message;
                result.ErrorCode = reads.ErrorCode;
                return result;
            }

            // A successful reply echoes the request exactly, including the zero transaction id, so
            // the first 12 reply bytes are compared with the sent frame; IsSuccess reports the
            // exchange and Content whether the device confirmed the write.
            byte[] IsRight = reads.Content.GetByteArray(0, 12);
            result.IsSuccess = true;
            result.Content = IsRight.ByteArrayEquals(MosBus.array);
            return result;
        }

        /// <summary>
        /// 线程安全 的预置位某个寄存器里面的某个BIT位</summary>
        /// <param name="iAddress">寄存器地址，带小数点如100.6</param>
        /// <param name="SetValue">设置的结果</param>
        /// <returns></returns>
        public PrirelinResult<bool> PreSetBoolReg(string iAddress, bool SetValue)
        {
            // Sets one bit of a holding register by reading it, changing the bit and writing the
            // whole register back with function 0x06. Example: "100.6" reads register 100, sets or
            // clears bit 6 in its two bytes as DataFormat lays them out, and writes the result
            // back to register 100.
            PrirelinResult<bool> result = new PrirelinResult<bool>();

            // 判断起始地址是否通过小数点的方式指出了偏移量
            if (!iAddress.Contains('.'))
            {
                // Input errors return here before any traffic, without setting IsSuccess in this
                // method.
                result.Message = "地址iAddress输入参数不含有.";
                return result;
            }

            // 拆分小数点前和小数点后的位的位置
            string[] adds = iAddress.Split(new char[] { '.' });
            // Input such as "100.6.1" splits into three parts and is rejected.
            if (adds.Length != 2)
            {
                result.Message = $"SetValue输入参数的长度为{adds.Length}";
                return result;
            }

            // 起始位的地址、第几个字节的位置
            if (!int.TryParse(adds[0], out int address) || !int.TryParse(adds[1], out int offset))
            {
                result.Message = $"iAddress输入参数【{iAddress}】的地址和bit位必须是数字";
                return result;
            }

            // bit位的偏移量最大16位
            if (offset >= 16 || offset < 0)
            {
                // A register holds 16 bits, so only offsets 0 to 15 are accepted.
                result.Message = "iAddress输入参数的中bit的数值不符合字节的要求，必须在[0,15]之间";
                return result;
            }

            // The read and the write below are two separate exchanges, each holding
            // InteractiveLock only for its own duration.
            PrirelinResult<byte[]> reads = ReadKeepReg(address, 1);
            if (!reads.IsSuccess)
            {
                result.Message = reads.Message;
                result.ErrorCode = reads.ErrorCode;
                return result;
            }
            byte[] hexBytes = reads.Content;
            // A successful one-register read yields exactly two bytes; anything else stops before
            // the write.
            if (hexBytes.Length != 2)
            {
                result.Content = false;
                result.Message = $"预置双字寄存器的读取数据结果的长度不等于2";
                return result;
            }
            else
            {
                // DataFormat decides which byte holds the bit; the resulting value is written
                // through PreSetSingleReg, which sends its two bytes in ABCD order.
                return PreSetSingleReg(address, hexBytes.SetbitValueFrom2ByteArray(offset, SetValue, DataFormat));
            }
        }

        /// <summary>
        /// 15 预置多个线圈状态(功能码：15)
        /// </summary>
        /// <remarks>
        /// 预置多个线圈的状态
        /// </remarks>
        /// <param name="iAddress">起始地址</param>
        /// <param name="SetValue">设置的结果</param>
        /// <returns></returns>
        public PrirelinResult<bool> ForceMultiCoil(int iAddress, bool[] SetValue)
        {
            // Function 15 frame: the bool array is packed into bytes and sent after the coil count
            // and the byte count.
            PrirelinResult<bool> result = new PrirelinResult<bool>();
            byte[] BoolArray = SetValue.GetByteArrayFromBoolArray();
            ByteArray MosBus = new ByteArray();
            MosBus.Add(new byte[4]);
            // 整个打包的对象的长度
            int length = 7 + BoolArray.Length;
            // The MBAP length covers unit id, function, address (2), quantity (2) and byte count
            // (1), which is 7, plus the packed bytes; 10 coils packed into 2 bytes give 9.
            MosBus.Add((byte)(length / 256));
            MosBus.Add((byte)(length % 256));
            MosBus.Add(SlaveAddress, 15);
            // 起始地址
            MosBus.Add((byte)(iAddress / 256));
            MosBus.Add((byte)(iAddress % 256));

            // The quantity field is the number of coils, not the number of packed bytes.
            MosBus.Add((byte)(SetValue.Length / 256));
            MosBus.Add((byte)(SetValue.Length % 256));

            MosBus.Add((byte)BoolArray.Length);
            MosBus.Add(BoolArray);

            PrirelinResult<byte[]> reads = SendAndReceive(MosBus.array);
            if (reads.IsSuccess)
            {
                byte[] SuccessBytes = reads.Content;
                // A multi-write reply repeats the first 12 request bytes with the MBAP length
                // changed to 6, so the expected reply is rebuilt that way and must equal the whole
                // received reply.
                byte[] expected = MosBus.array.GetByteArray(0, 12);
                expected[4] = 0x00;
                expected[5] = 0x06;
                result.Content = expected.ByteArrayEquals(SuccessBytes);
                result.IsSuccess = true;
            }
            else
            {
                result.IsSuccess = false;
                result.Message = reads.Message;
                result.ErrorCode = reads.ErrorCode;
            }
            return result;
        }

        /// <summary>
        /// 线程安全 的预置位某个寄存器的的值</summary>
        /// <remarks>
        /// 【核心功能函数-在master端预置单寄存器-功能码:06】
        /// </remarks>
        /// <param name="iAddress">寄存器地址</param>
        /// <param name="SetValue">设置的结果</param>
        /// <returns></returns>
        public PrirelinResult<bool> PreSetSingleReg(int iAddress, short SetValue)
        {
            // Function 0x06 frame whose value is the two bytes of SetValue in ABCD order,
            // independent of DataFormat; the device echoes the request when the write succeeds.
            PrirelinResult<bool> result = new PrirelinResult<bool>();
            byte[] write = null;
            ByteArray MosBus = new ByteArray();
            MosBus.Add(0x00, 0x00, 0x00, 0x00, 0x00, 0x06, SlaveAddress, 0x06);
            MosBus.Add((byte)(iAddress / 256));
            MosBus.Add((byte)(iAddress % 256));
            MosBus.Add(SetValue.GetByteArrayFromShort(EndianType.ABCD));
            PrirelinResult<byte[]> reads = SendAndReceive(MosBus.array);
            if (!reads.IsSuccess)
            {
                result.IsSuccess = false;
                result.Content = false;
                result.Message = reads.Message;
                result.ErrorCode = reads.ErrorCode;
                return result;
            }
            write = reads.Content.GetByteArray(0, 12);
            byte[] sendByte = MosBus.array.GetByteArray(0, 12);
            // The length field of this frame is already 6, so the expected echo equals the sent
            // frame.
            sendByte[5] = 0x06;
            result.Content = write.ByteArrayEquals(sendByte);
            result.IsSuccess = true;
            return result;
        }

        /// <summary>
        /// 线程安全 的预置位某个寄存器的的值</summary>
        /// <remarks>
        /// 功能码 - 06
        /// </remarks>
        /// <param name="iAddress">寄存器地址</param>
        /// <param name="SetValue">设置的结果</param>
        /// <returns></returns>
        public PrirelinResult<bool> PreSetSingleReg(int iAddress, ushort SetValue)
        {
            // Same exchange as the short overload; only the conversion of SetValue to bytes
            // differs.
            PrirelinResult<bool> result = new PrirelinResult<bool>();
            byte[] write = null;
            ByteArray MosBus = new ByteArray();
            MosBus.Add(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x06, SlaveAddress, 0x06 });
            MosBus.Add((byte)(iAddress / 256));
            MosBus.Add((byte)(iAddress % 256));
            MosBus.Add(SetValue.GetByteArrayFromUShort(EndianType.ABCD));
            PrirelinResult<byte[]> reads = SendAndReceive(MosBus.array);
            if (!reads.IsSuccess)
            {
                result.IsSuccess = false;
                result.Content = false;
                result.Message = reads.Message;
                result.ErrorCode = reads.ErrorCode;
                return result;
            }
            write = reads.Content.GetByteArray(0, 12);
            byte[] sendByte = MosBus.array.GetByteArray(0, 12);
            // 响应报文的长度字段
            sendByte[5] = 0x06;
            result.Content = write.ByteArrayEquals(sendByte);
            result.IsSuccess = true;
            return result;
        }

        #endregion

        #region 功能函数四，写入寄存器

        /// <summary>
        /// 16多个寄存器的写入
        /// </summary>
        /// <remarks>
        /// 功能码 - 16
        /// 写入多个寄存器
        /// </remarks>
        /// <param name="iAddress"></param>
        /// <param name="SetValue"></param>
        /// <returns></returns>
        public PrirelinResult<bool> PreSetMultiByteArray(int iAddress, byte[] SetValue)
        {
            PrirelinResult<bool> result = new PrirelinResult<bool>();
            // An empty or odd byte count cannot fill whole 16-bit registers and is rejected before
            // any traffic.
            if (SetValue == null || SetValue.Length == 0 || SetValue.Length % 2 == 1)
            {
                result.IsSuccess = false;
                result.Content = false;
                result.Message = "SetValue输入的数量列表为空，或者数量为奇数";
                return result;
            }
            // 写入的结果数据
            int count = SetValue.Length / 2;      // 写入的寄存器的个数
            ByteArray MosBus = new ByteArray();
            MosBus.Add(new byte[4]);
            // 整个打包的对象的长度
            int length = 7 + SetValue.Length;
            // The MBAP length is 7 fixed bytes plus the data: writing 4 bytes gives a register
            // count of 2 and a length of 11.
            MosBus.Add((byte)(length / 256));
            MosBus.Add((byte)(length % 256));
            MosBus.Add(SlaveAddress, 0x10);
            // 起始地址
            MosBus.Add((byte)(iAddress / 256));
            MosBus.Add((byte)(iAddress % 256));

            MosBus.Add((byte)(count / 256));
            MosBus.Add((byte)(count % 256));

            // The PDU byte count is a single byte, so SetValue must stay within 255 bytes.
            MosBus.Add((byte)SetValue.Length);
            MosBus.Add(SetValue);

            PrirelinResult<byte[]> reads = SendAndReceive(MosBus.array);
            if (reads.IsSuccess)
            {
                byte[] SuccessBytes = reads.Content;
                // Expected reply rebuilt from the request as in ForceMultiCoil: first 12 bytes
                // with the length set to 6.
                byte[] expected = MosBus.array.GetByteArray(0, 12);
                expected[4] = 0x00;
                expected[5] = 0x06;
                result.Content = expected.ByteArrayEquals(SuccessBytes);
                result.IsSuccess = true;
                return result;
            }
            else
            {
                result.IsSuccess = false;
                result.Message = reads.Message;
                result.ErrorCode = reads.ErrorCode;
                return result;
            }

        }

        /// <summary>
        /// 线程安全 的预置位某个寄存器的的值
        /// 功能码16
        /// </summary>
        /// <param name="iAddress">偏移地址</param>
        /// <param name="SetValue"></param>
        /// <returns></returns>
        public PrirelinResult<bool> PreSetMultiReg(int iAddress, float SetValue)
        {
            // The PreSetMultiReg overloads convert with EndianType.ABCD rather than DataFormat and
            // hand the bytes to PreSetMultiByteArray, which rejects an empty or odd-length result.
            return PreSetMultiByteArray(iAddress, SetValue.GetByteArrayFromFloat(EndianType.ABCD));
        }

        /// <summary>
        /// 线程安全 的预置位某个寄存器的的值
        /// 功能码16
        /// </summary>
        /// <param name="iAddress">偏移地址</param>
        /// <param name="SetValue"></param>
        /// <returns></returns>
        public PrirelinResult<bool> PreSetMultiReg(int iAddress, int SetValue)
        {
            return PreSetMultiByteArray(iAddress, SetValue.GetByteArrayFromInt(EndianType.ABCD));
        }

        /// <summary>
        /// 线程安全 的预置位某个寄存器的的值
        /// 功能码16
        /// </summary>
        /// <param name="iAddress">偏移地址</param>
        /// <param name="SetValue"></param>
        /// <returns></returns>
        public PrirelinResult<bool> PreSetMultiReg(int iAddress, uint SetValue)
        {
            return PreSetMultiByteArray(iAddress, SetValue.GetByteArrayFromUInt(EndianType.ABCD));
        }

        /// <summary>
        /// 线程安全 的预置位某个寄存器的的值
        /// 功能码16
        /// </summary>
        /// <param name="iAddress">偏移地址</param>
        /// <param name="SetValue"></param>
        /// <returns></returns>
        public PrirelinResult<bool> PreSetMultiReg(int iAddress, float[] SetValue)
        {
            return PreSetMultiByteArray(iAddress, SetValue.GetByteArrayFromFloatArray(EndianType.ABCD));
        }

        /// <summary>
        /// 线程安全 的预置位某个寄存器的的值
        /// 功能码16
        /// </summary>
        /// <param name="iAddress">偏移地址</param>
        /// <param name="SetValue"></param>
        /// <returns></returns>
        public PrirelinResult<bool> PreSetMultiReg(int iAddress, int[] SetValue)
        {
            return PreSetMultiByteArray(iAddress, SetValue.GetByteArrayFromIntArray(EndianType.ABCD));
        }

        /// <summary>
        /// 线程安全 的预置位某个寄存器的的值
        /// 功能码16
        /// </summary>
        /// <param name="iAddress">偏移地址</param>
        /// <param name="SetValue"></param>
        /// <returns></returns>
        public PrirelinResult<bool> PreSetMultiReg(int iAddress, short[] SetValue)
        {
            return PreSetMultiByteArray(iAddress, SetValue.GetByteArrayFromShortArray(EndianType.ABCD));
        }

        /// <summary>
        /// 线程安全 的预置位某个寄存器的的值
        /// 功能码16
        /// </summary>
        /// <param name="iAddress">偏移地址</param>
        /// <param name="SetValue"></param>
        /// <returns></returns>
        public PrirelinResult<bool> PreSetMultiReg(int iAddress, uint[] SetValue)
        {
            return PreSetMultiByteArray(iAddress, SetValue.GetByteArrayFromUIntArray(EndianType.ABCD));
        }

        /// <summary>
        /// 线程安全 的预置位某个寄存器的的值
        /// 功能码16
        /// </summary>
        /// <param name="iAddress">偏移地址</param>
        /// <param name="SetValue"></param>
        /// <returns></returns>
        public PrirelinResult<bool> PreSetMultiReg(int iAddress, ushort[] SetValue)
        {
            return PreSetMultiByteArray(iAddress, SetValue.GetByteArrayFromUShortArray(EndianType.ABCD));
        }

        /// <summary>
        /// 线程安全 的预置位某个寄存器的的值
        /// 功能码16
        /// </summary>
        /// <param name="iAddress">偏移地址</param>
        /// <param name="SetValue">需要写入的值</param>
        /// <returns></returns>
        public PrirelinResult<bool> PreSetMultiReg(int iAddress, long SetValue)
        {
            return PreSetMultiByteArray(iAddress, SetValue.GetByteArrayFromLong(EndianType.ABCD));
        }

        /// <summary>
        /// 线程安全 的预置位某个寄存器的的值
        /// 功能码16
        /// </summary>
        /// <param name="iAddress">偏移地址</param>
        /// <param name="SetValue">需要写入的值</param>
        /// <returns></returns>
        public PrirelinResult<bool> PreSetMultiReg(int iAddress, ulong SetValue)
        {
            return PreSetMultiByteArray(iAddress, SetValue.GetByteArrayFromULong(EndianType.ABCD));
        }

        /// <summary>
        /// 线程安全 的预置位某个寄存器的的值
        /// 功能码16
        /// </summary>
        /// <param name="iAddress">偏移地址</param>
        /// <param name="SetValue">需要写入的值</param>
        /// <returns></returns>
        public PrirelinResult<bool> PreSetMultiReg(int iAddress, double SetValue)
        {
            return PreSetMultiByteArray(iAddress, SetValue.GetByteArrayFromDouble(EndianType.ABCD));
        }
        /// <summary>
        /// 线程安全 的预置位某个寄存器的的值
        /// 功能码16
        /// </summary>
        /// <param name="iAddress">偏移地址</param>
        /// <param name="SetValue">需要写入的值</param>
        /// <returns></returns>
        public PrirelinResult<bool> PreSetMultiReg(int iAddress, long[] SetValue)
        {
            return PreSetMultiByteArray(iAddress, SetValue.GetByteArrayFromLongArray(EndianType.ABCD));
        }
        /// <summary>
        /// 线程安全 的预置位某个寄存器的的值
        /// 功能码16
        /// </summary>
        /// <param name="iAddress">偏移地址</param>
        /// <param name="SetValue">需要写入的值</param>
        /// <returns></returns>
        public PrirelinResult<bool> PreSetMultiReg(int iAddress, ulong[] SetValue)
        {
            return PreSetMultiByteArray(iAddress, SetValue.GetByteArrayFromULongArray(EndianType.ABCD));
        }
        /// <summary>
        /// 线程安全 的预置位某个寄存器的的值
        /// 功能码16
        /// </summary>
        /// <param name="iAddress">偏移地址</param>
        /// <param name="SetValue">需要写入的值</param>
        /// <returns></returns>
        public PrirelinResult<bool> PreSetMultiReg(int iAddress, double[] SetValue)
        {
            // Same path as the other overloads; the number of registers written is the converted
            // byte length divided by two.
            return PreSetMultiByteArray(iAddress, SetValue.GetByteArrayFromDoubleArray(EndianType.ABCD));
        }
        #endregion

        #endregion
    }
}
