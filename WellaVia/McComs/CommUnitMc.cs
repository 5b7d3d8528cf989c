/*
 * TCP transport for MC protocol 3E frames. Open replaces any socket with a new one and connects
 * within the given timeout; SendAndReceive then sends one request and reads exactly one response
 * frame while holding a lock, so concurrent callers cannot interleave; Close disposes the socket.
 * Framing is driven by length: ReceiveFrame reads the 9-byte header in full, takes the body length
 * from header bytes 7 and 8, and reads that many more bytes. The async and message-style members
 * throw NotSupportedException.
 */
using System.Net;
using System.Net.Sockets;
using WellaVia.Cores;
using WellaVia.Utilities.Extensions;
using WellaVia.Utilities.Locks;
using WellaVia.Utilities.Results;

namespace WellaVia.McComs
{
    /// <summary>
    /// MC协议3E帧的TCP通讯单元：先收9字节头，再按头中[7..8]的长度收其余字节
    /// </summary>
    public class CommUnitMc : ICommUnit
    {
        /// <summary>
        /// Null before a successful Open and after Close; SendAndReceive checks it while holding
        /// the lock.
        /// </summary>
        protected Socket? _socket;

        /// <summary>
        /// 交互锁，一次完整的收发互斥进行
        /// </summary>
        private readonly SimpleHybirdLock _interactiveLock = new SimpleHybirdLock();

        private string IP { get; }
        private int Port { get; }
        private int ReadTimeout { get; }

        public CommUnitMc(string ip, int port, int readTimeoutMs)
        {
            IP = ip;
            Port = port;
            ReadTimeout = readTimeoutMs;
        }

        public int ConnectTimeout { get; set; }

        public bool IsConnected => _socket.IsConnectedExt();

        public EndPoint LocalEndPoint => _socket?.LocalEndPoint;

        /// <summary>
        /// The timeout argument bounds the connect wait in ms; ReadTimeout becomes the socket's
        /// ReceiveTimeout, so each blocking read fails after that long.
        /// </summary>
        public PrirelinResult<bool> Open(int timeout)
        {
            var result = new PrirelinResult<bool> { IsSuccess = false };
            try
            {
                _socket?.Dispose();
                _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = ReadTimeout };
                // On timeout, the pending connect is left running and Close disposes its socket.
                if (!_socket.ConnectAsync(IPAddress.Parse(IP), Port).Wait(timeout))
                {
                    result.Message = $"连接[{IP}:{Port}]超时";
                    Close();
                    return result;
                }
                result.IsSuccess = true;
                result.Content = true;
            }
            catch (Exception ex)
            {
                // A refused connect surfaces from Wait as an AggregateException, so the inner
                // message is used; a bad IP string fails in Parse with no inner exception.
                result.Message = $"连接[{IP}:{Port}]失败：{(ex.InnerException ?? ex).Message}";
                Close();
            }
            return result;
        }

        public void Close()
        {
            _socket?.Dispose();
            _socket = null;
        }

        /// <summary>
        /// receiveLen is only handed on to ReceiveFrame for overrides; on success, the frame's
        /// bytes are appended to result.Datas. Errors, including read timeouts, come back as a
        /// failed result rather than an exception.
        /// </summary>
        public PrirelinResult<byte> SendAndReceive(List<byte> req, int receiveLen = 1024, int errorLen = 0)
        {
            var result = new PrirelinResult<byte>();
            _interactiveLock.Enter();
            try
            {
                if (_socket == null)
                {
                    result.IsSuccess = false;
                    result.Message = "未连接";
                    return result;
                }
                _socket.Send(req.ToArray());
                result.Datas.AddRange(ReceiveFrame(receiveLen));
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.Message = ex.Message;
            }
            finally
            {
                _interactiveLock.Leave();
            }
            return result;
        }

        /// <summary>
        /// 接收一帧响应
        /// </summary>
        protected virtual byte[] ReceiveFrame(int receiveLen)
        {
            byte[] head = ReceiveExactly(9);
            // << binds tighter than |, so this is head[7] + head[8]*256 in little-endian order:
            // bytes 0x0C, 0x00 give a 12-byte body and a 21-byte frame.
            byte[] body = ReceiveExactly(head[7] | head[8] << 8);
            return head.Concat(body).ToArray();
        }

        /// <summary>
        /// Loops because one Receive can return fewer bytes than asked for; a return of 0 means the
        /// peer closed.
        /// </summary>
        private byte[] ReceiveExactly(int count)
        {
            byte[] buffer = new byte[count];
            int total = 0;
            while (total < count)
            {
                int n = _socket!.Receive(buffer, total, count - total, SocketFlags.None);
                if (n == 0)
                {
                    throw new Exception("未接收到响应数据");
                }
                total += n;
            }
            return buffer;
        }

        public void SendAsync(List<byte> reqBytes, Action<PrirelinResult<byte>> callback) { throw new NotSupportedException(); }

        public PrirelinResult SendMsgc(byte[] bytes, int timeout = 1500) { throw new NotSupportedException(); }

        public PrirelinResult<byte> ReceiveMsg(int timeout = 2000, int bytesLen = 1024) { throw new NotSupportedException(); }
    }
}
