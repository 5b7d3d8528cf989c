/*
 * Holds one TCP socket to a Modbus TCP device and exchanges requests and responses over it. The
 * constructor checks the IP and port and stores them along with the read timeout. Open then
 * discards and recreates the socket in a retry loop until it connects or the timeout runs out.
 * SendAndReceive and SendAsync share InteractiveLock from the send until the response is read, so
 * only one request is in flight at a time. SendAndReceive also checks the transaction id and
 * length field of the 6-byte header before it reads the body. Failures come back in IsSuccess and
 * Message, except that a failed send in SendAsync is rethrown.
 */
using WellaVia.Utilities.ComTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace WellaVia.ModbusComs
{
    public class CommUnitModbusTcp : Cores.ICommUnit
    {
        #region 网络的属性
        private System.Net.Sockets.Socket _socket;
        /// <summary>
        /// 网络是否已经连接
        /// </summary>
        public bool IsConnected
        {
            // Connected only reflects the last socket operation, so Poll is checked as well. A
            // socket that is readable with 0 bytes available means the peer has closed, and it
            // counts as disconnected. A socket that is readable with data pending still counts as
            // connected.
            get { return _socket != null && _socket.Connected && (!_socket.Poll(10, System.Net.Sockets.SelectMode.SelectRead) || _socket.Available != 0); }
        }
        /// <summary>
        /// 获取或设置Socket通讯的接收超时时间，单位ms，默认2000ms
        /// </summary>
        private int ReadTimeout { get; set; } = 2000;
        #endregion
        #region 新增的变量
        private ManualResetEvent _timeoutObject = new ManualResetEvent(false);
        /// <summary>
        /// 连接状态
        /// </summary>
        private bool _connectState = false;


        #endregion
        #region 新增构造方法
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="options"></param>
        public CommUnitModbusTcp(Cores.ConnectionOptions options)
        {
            //1.判断IP是否合法
            if (string.IsNullOrEmpty(options.Ip))
            {
                throw new Exception($"Ip[{options.Ip}]为空或者格式不正确");
            }
            else if (!System.Net.IPAddress.TryParse(options.Ip, out System.Net.IPAddress address))
            {
                // TryParse accepts only IP literals, so host names fail here; Open later relies on
                // this check when it calls IPAddress.Parse on the same text.
                throw new Exception($"Ip[{options.Ip}]为空或者格式不正确");
            }
            // Ports 0 through 65535 inclusive pass this check.
            if (options.Port < 0 || options.Port > 65535)
            {
                throw new Exception($"Port[{options.Port}]不正确");
            }
            if (InteractiveLock == null)
            {
                // Creates the lock that SendAndReceive and SendAsync share to keep exchanges on
                // the socket one at a time.
                InteractiveLock = new WellaVia.Utilities.Locks.SimpleHybirdLock();
            }
            if (_socket == null)
            {
                // This socket only carries the receive timeout until Open runs, because Open
                // closes it and builds a new one before each connect attempt.
                _socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            }

            _socket.ReceiveTimeout = options.ReadTimeout;
            // Kept so that every socket that Open creates gets the same receive timeout.
            ReadTimeout = options.ReadTimeout;
            IP = options.Ip;
            Port = options.Port;
        }

        #endregion
        #region 任务锁

       /// <summary>
       /// 任务锁
       /// </summary>
        protected Utilities.Locks.SimpleHybirdLock InteractiveLock;
        #endregion
        #region 网络连接和关闭
        private string IP { get; set; }
        private int Port { get; set; }
        /// <summary>
        /// 获取或设置Socket通讯的连接超时时间，单位ms
        /// </summary>
        public int ConnectTimeout { get; set; }
        /// <summary>
        /// Null when no socket has been created.
        /// </summary>
        public System.Net.EndPoint LocalEndPoint => _socket?.LocalEndPoint;

        /// <summary>
        /// Shutdown is attempted only on a connected socket, and any error from it is ignored, so
        /// Dispose still runs afterwards.
        /// </summary>
        public void Close()
        {
            try
            {
                if (_socket != null && _socket.Connected)
                {
                    _socket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                }
            }
            catch
            { }
            _socket?.Dispose();
        }

        /// <summary>
        /// Retries until connected or until timeout milliseconds have passed. Each pass waits up to
        /// the full timeout for its own connect, so a single slow pass can use the whole budget.
        /// Example: with timeout 3000 and a host that refuses at once, EndConnect throws a
        /// SocketException, its message is recorded, and the loop retries straight away until 3000
        /// ms have elapsed.
        /// </summary>
        public Utilities.Results.PrirelinResult<bool> Open(int timeout)
        {
            // Starts as a failure, so a timeout of 0 or less, where the loop never runs, returns
            // this initial failure.
            Utilities.Results.PrirelinResult<bool> resultInfo = new Utilities.Results.PrirelinResult<bool>() { IsSuccess = false, Message = "网络连接失败" };
            try
            {
                System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
                watch.Start();
                while (watch.ElapsedMilliseconds < timeout)
                {
                    // A connection that is already live returns success without reconnecting.
                    if (this.IsConnected)
                    {
                        resultInfo.IsSuccess = true;
                        return resultInfo;
                    }
                    try
                    {
                        _connectState = false;
                        // Each attempt starts from a fresh socket, and errors while closing the
                        // old one are ignored so they cannot stop the retry.
                        try
                        {
                            _socket?.Close();
                            _socket?.Dispose();
                            _socket = null;
                        }
                        catch
                        { }
                        _socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);

                        _socket.ReceiveTimeout = this.ReadTimeout;//设置接收超时时间
                        //在超时时间内等待连接，超时则关闭套接字；EndConnect抛出连接失败的原因
                        IAsyncResult ar = _socket.BeginConnect(System.Net.IPAddress.Parse(this.IP), this.Port, null, null);
                        // When the wait times out, the socket is closed, so Connected reads false
                        // and the loop retries while time remains.
                        if (ar.AsyncWaitHandle.WaitOne(timeout)) _socket.EndConnect(ar); else _socket.Close();
                        _connectState = _socket.Connected;
                        if (_connectState)
                        {
                            resultInfo.IsSuccess = true;
                            break;
                        }

                    }
                    catch (System.Net.Sockets.SocketException sex)
                    {
                        //连接超时、被拒绝等
                        resultInfo.IsSuccess = false;
                        resultInfo.Message = sex.Message;
                    }
                    catch (System.Exception ex)
                    {
                        resultInfo.IsSuccess = false;
                        resultInfo.Message = ex.Message;
                    }
                }
                // Rechecks the live state after the loop, so a success flag set inside the loop is
                // cleared if the connection has already dropped.
                if (!this.IsConnected)
                {
                    resultInfo.IsSuccess = false;//保留最后一次连接失败的原因
                }
            }
            catch (System.Exception ex)
            {
                resultInfo.IsSuccess = false;
                resultInfo.Message = ex.Message;
            }
            return resultInfo;
        }
        #endregion
        #region 收发的方法
        /// <summary>
        /// 已获取锁的方式与服务器端交互，应对无锁纯异步环境
        /// 注意：使用该方法后，拆包、发送/接收、解包的整个过程，一定不能存在并发冲突
        /// 发送报文数据，并返回一条完整的可用于解析至设备所需要的报文
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public Utilities.Results.PrirelinResult<byte> SendAndReceive(List<byte> req, int receiveLen, int errorLen)
        {
            Utilities.Results.PrirelinResult<byte> resultInfo = new Utilities.Results.PrirelinResult<byte>();
            // The lock is held from the send until the response has been read or has failed, and
            // it is released in finally. Other callers and SendAsync wait until then.
            this.InteractiveLock.Enter();
            try
            {

                // Uses the first two request bytes, swapped, as the transaction id and compares it
                // with the first two bytes of the response header read the same way.
                var ret = Extensions.BitConverter.ToInt16(new byte[] { req[1], req[0] });
                _socket.Send(req.ToArray(), 0, req.Count, System.Net.Sockets.SocketFlags.None);
                _socket.RaiseSent(req);
                byte[] head = new byte[6];
                // Reads the 6-byte header first; its bytes 4 and 5 give the length of the rest of
                // the response.
                var len = _socket.Receive(head, 0, 6, System.Net.Sockets.SocketFlags.None);
                _socket.RaiseReceived(head, len);
                if (len == 0)
                {
                    throw new Exception("未接收到响应数据");
                }
                var msgRet = Extensions.BitConverter.ToInt16(new byte[] { head[1], head[0] });//收到应答报文的通信标识
                // On an id mismatch the response does not belong to this request. After a 100 ms
                // pause, any buffered bytes are read and discarded so the next exchange starts
                // from an empty buffer, and then the call fails.
                if (msgRet != ret)
                {
                    Extensions.Sleep(100);
                    //当TCP缓冲区内已经存在数据时，此时返回的信息是不准确的
                    if (_socket.Available > 0)
                    {
                        //读取缓存区数据
                        byte[] tempBuffer = new byte[_socket.Available];
                        var tempLen = _socket.Receive(tempBuffer, 0, _socket.Available, System.Net.Sockets.SocketFlags.None);
                        _socket.RaiseReceived(tempBuffer, tempLen);
                    }

                    throw new Exception($"【{DateTime.Now.ToString("HH:mm:ss.fff")}】报文1序号不一致，发送:{ret}，接收:{msgRet}，错误");
                }
                else
                {
                    //报文2
                    int bodyLen = Extensions.BitConverter.ToInt16(new byte[] { head[5], head[4] });//第二部分字节长度
                    // The body is read only when exactly bodyLen bytes are already buffered; one
                    // 100 ms wait is allowed for the rest to arrive. Example: with a header length
                    // of 9 and 5 bytes buffered, the code waits; if 5 bytes are still buffered,
                    // they are drained and the call fails. Having more bytes buffered than bodyLen
                    // also fails.
                    if (bodyLen != _socket.Available || _socket.Available == 0)
                    {
                        Extensions.Sleep(100);
                        if (bodyLen != _socket.Available || _socket.Available == 0)
                        {
                            //当TCP缓冲区内已经存在数据时，此时返回的信息是不准确的
                            if (_socket.Available > 0)
                            {
                                //读取缓存区数据
                                byte[] tempBuffer = new byte[_socket.Available];
                                var tempLen = _socket.Receive(tempBuffer, 0, _socket.Available, System.Net.Sockets.SocketFlags.None);
                                _socket.RaiseReceived(tempBuffer, tempLen);
                            }
                            throw new Exception($"【{DateTime.Now.ToString("HH:mm:ss.fff")}】报文2长度为:{_socket.Available}，实际读取长度为{bodyLen}，两者不一致错误");
                        }
                    }
                    byte[] body = new byte[bodyLen];
                    len = _socket.Receive(body, 0, bodyLen, System.Net.Sockets.SocketFlags.None);
                    _socket.RaiseReceived(body, len);
                    if (len == 0)
                    {
                        throw new Exception("未接收到响应数据");
                    }
                    else
                    {
                        // The result holds the whole frame, the 6 header bytes followed by the
                        // body, so a length field of 9 gives 15 bytes.
                        resultInfo.Datas.AddRange(head);
                        resultInfo.Datas.AddRange(body);

                    }
                }
            }
            catch (Exception ex)
            {
                resultInfo.IsSuccess = false;
                resultInfo.Message = ex.Message;
            }
            finally
            {
                this.InteractiveLock.Leave();
            }
            return resultInfo;
        }
        /// <summary>
        ///  异步发送并带相应
        /// </summary>
        /// <param name="reqBytes"></param>
        /// <param name="callback"></param>
        public void SendAsync(List<byte> reqBytes, Action<Utilities.Results.PrirelinResult<byte>> callback)
        {
            //与SendAndReceive共用任务锁，发送到接收完成之间其他报文不能使用套接字，接收完成后释放
            this.InteractiveLock.Enter();
            // If the send succeeds, the lock stays held after this method returns and is released
            // by the receive handed to InBackground.
            try
            {
                _socket.Send(reqBytes.ToArray(), 0, reqBytes.Count, System.Net.Sockets.SocketFlags.None);
                _socket.RaiseSent(reqBytes);
            }
            catch
            {
                // A failed send releases the lock here, because no receive will run to release it,
                // and then rethrows to the caller.
                this.InteractiveLock.Leave();
                throw;
            }
            // The method returns after the send. The response is read inside the action passed to
            // Extensions.InBackground and reaches the caller only through callback.
            Extensions.InBackground(new Action(() =>
            {
                Utilities.Results.PrirelinResult<byte> resultInfo = new Utilities.Results.PrirelinResult<byte>();
                try
                {
                    byte[] head = new byte[6];
                    var len = _socket.Receive(head, 0, 6, System.Net.Sockets.SocketFlags.None);
                    _socket.RaiseReceived(head, len);
                    if (len == 0) { throw new Exception("未接收到响应数据"); }
                    //报文2
                    int bodyLen = Extensions.BitConverter.ToInt16(new byte[] { head[5], head[4] });//第二部分字节长度
                    // Unlike SendAndReceive, the body length comes straight from the header and is
                    // not compared with Available; Receive waits up to the socket's receive
                    // timeout, and a timeout is reported through the callback.
                    byte[] body = new byte[bodyLen];
                    len = _socket.Receive(body, 0, bodyLen, System.Net.Sockets.SocketFlags.None);
                    _socket.RaiseReceived(body, len);
                    if (len == 0) { throw new Exception("未接收到响应数据"); }
                    else
                    {
                        resultInfo.Datas.AddRange(head);
                        resultInfo.Datas.AddRange(body);

                    }
                }
                catch (Exception ex)
                {
                    //连接断开或接收超时也要通过回调告知调用方
                    resultInfo.IsSuccess = false;
                    resultInfo.Message = ex.Message;
                }
                finally
                {
                    // The lock is released before the callback runs, so a request issued from the
                    // callback does not wait on this one.
                    this.InteractiveLock.Leave();
                }
                // A null callback drops the result.
                callback?.Invoke(resultInfo);
                Console.WriteLine("接收完成");

            }), false);
            Console.WriteLine("发送完成");
        }

        /// <summary>
        /// Returns a failure result without touching the socket.
        /// </summary>
        public Utilities.Results.PrirelinResult SendMsgc(byte[] bytes, int timeout = 1500)
        {
            return new Utilities.Results.PrirelinResult { IsSuccess = false, Message = "不支持该操作" };
        }

        /// <summary>
        /// Returns a failure result without touching the socket.
        /// </summary>
        public Utilities.Results.PrirelinResult<byte> ReceiveMsg(int timeout = 2000, int bytesLen = 1024)
        {
            return new Utilities.Results.PrirelinResult<byte> { IsSuccess = false, Message = "不支持该操作" };
        }

        #endregion
    }
}
