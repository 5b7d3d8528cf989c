/*
 * Manages one TCP connection to a Rockwell controller and exchanges request and reply frames over
 * it. Open keeps replacing the socket and starting an asynchronous connect until the overall time
 * limit runs out. Each attempt waits on a shared event until the connect callback reports the
 * outcome. SendAndReceive holds the interaction lock while it sends a request, reads a 24-byte
 * header and then reads the body whose length the header gives, so replies from concurrent callers
 * cannot interleave. Failures come back as PrirelinResult objects with a message instead of as
 * exceptions.
 */
using WellaVia.Cores;
using WellaVia.Utilities.Locks;
using WellaVia.Utilities.Results;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace WellaVia.FinsComs;

/// <summary>
/// 罗克韦尔设备的以太网通信单元
/// </summary>
public class CommUnitCip : ICommUnit
{

    /// <summary>
    /// Socket对象
    /// </summary>
    private Socket _socket = null;

    /// <summary>
    /// 判断socket是否连接成功
    /// </summary>
    public bool IsConnected
    {
        // Connected only reflects the last socket operation, so the socket is also polled for 200
        // microseconds. If the socket is readable but has no bytes available, the peer has closed
        // the link, and that counts as disconnected.
        get { return (_socket != null && _socket.Connected && (!_socket.Poll(200, SelectMode.SelectRead) || _socket.Available != 0)); }
    }

    /// <summary>
    /// 读取超时时间(刷新数据超时建议2s)
    /// </summary>
    public int ReadTimeout
    {
        get { return _readTimeout; }
        // The value is stored so that Open can apply it to every new socket it builds, and the
        // current socket gets it at once.
        set
        {
            _readTimeout = value;
            if (_socket != null)
            {
                _socket.ReceiveTimeout = value;
            }
        }
    }

    /// <summary>
    /// Ip服务器IP地址
    /// </summary>
    private string IP { get; set; }

    /// <summary>
    /// 服务器端口，通过修改端口实现数据交换
    /// </summary>
    public int Port { get; set; }

    /// <summary>
    /// 本地终结点对象
    /// </summary>
    public EndPoint? LocalEndPoint => this._socket?.LocalEndPoint;

    /// <summary>
    /// 连接超时时间
    /// </summary>
    public int ConnectTimeout { get; set; } = 1000;

    private int _readTimeout = 1000;

    /// <summary>
    /// 阻塞线程
    /// </summary>
    private ManualResetEvent _timeoutObject = new ManualResetEvent(false);

    /// <summary>
    /// Held for the whole send-and-receive exchange, so each reply is read by the caller that sent
    /// the matching request.
    /// </summary>
    protected SimpleHybirdLock _interactiveLock;

    /// <summary>
    /// Creates the socket without connecting it, so Open must succeed before SendAndReceive can
    /// exchange data.
    /// </summary>
    public CommUnitCip(string ip, int port)
    {
        _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        _socket.ReceiveTimeout = ReadTimeout;
        this.IP = ip;
        this.Port = port;
        _interactiveLock = new SimpleHybirdLock();
    }

    /// <summary>
    /// Disposes the socket but keeps the reference, and a later Open closes it again and builds a
    /// fresh one.
    /// </summary>
    public void Close()
    {
        if (_socket != null)
        {
            _socket.Dispose();
        }
    }

    /// <summary>
    /// Written by the connect callback on another thread and read by Open after the wait; each
    /// callback first resets it to false.
    /// </summary>
    bool _connectState = false;
    /// <summary>
    /// Retries until timeout milliseconds have passed, and each attempt waits at most
    /// ConnectTimeout. With timeout 3000 and ConnectTimeout 1000, about three attempts are made.
    /// Returns at once if a connection already exists.
    /// </summary>
    public PrirelinResult<bool> Open(int timeout)
    {
        PrirelinResult<bool> res = new PrirelinResult<bool>
        {
            IsSuccess = true,
        };
        try
        {
            Stopwatch sp = new Stopwatch();
            sp.Start();
            while (sp.ElapsedMilliseconds < timeout)
            {
                if (this.IsConnected) { res.IsSuccess = true; return res; }
                try
                {
                    // Each attempt throws away the previous socket and builds a new one,
                    // reapplying ReadTimeout to it.
                    _socket?.Close();
                    _socket?.Dispose();
                    _socket = null;

                    _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    _socket.ReceiveTimeout = ReadTimeout;

                    // Reset before connecting, so that WaitOne below waits for this attempt's
                    // callback and not for an earlier one.
                    _timeoutObject.Reset();
                    // The callback gets the socket through AsyncState and records whether it
                    // connected. It completes the connect with EndConnect only on success, and any
                    // exception is written into res, which Open still returns.
                    _socket.BeginConnect(IP, Port, new AsyncCallback((callback) =>
                    {
                        // A callback of an earlier, already replaced socket is ignored.
                        if (callback.AsyncState != _socket) return;
                        _connectState = false;
                        try
                        {
                            Socket? socket = callback.AsyncState as Socket;
                            if (socket != null)
                            {
                                _connectState = socket.Connected;
                                if (socket.Connected)
                                {
                                    socket.EndConnect(callback);
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            res.IsSuccess = false;
                            res.Message = x.Message;
                        }
                        _timeoutObject.Set();
                    }), _socket);

                    // Returns when the callback signals or after ConnectTimeout milliseconds,
                    // whichever comes first; if no connection is recorded, the loop tries again.
                    _timeoutObject.WaitOne(ConnectTimeout, false);
                    if (_connectState)
                    {
                        res.IsSuccess = true;
                        break;
                    }
                }
                catch (SocketException x)
                {
                    // Socket error code 10060 ends all attempts at once with its message. Other
                    // socket errors, and any other exception, are ignored and the loop retries.
                    if (x.ErrorCode == 10060)
                    {
                        res.IsSuccess = false;
                        res.Message = x.Message;
                        return res;
                    }
                }
                catch (Exception)
                {
                }
            }
            // This final check decides the outcome, so the failure message is reported whenever
            // the loop ends without a live connection, even if res was marked successful earlier.
            if (!this.IsConnected)
            {
                res.IsSuccess = false;
                res.Message = "网络连接失败";
                return res;
            }
        }
        catch (Exception x)
        {
            res.IsSuccess = false;
            res.Message = x.Message;
        }
        return res;
    }
    /// <summary>
    /// Returns the 24-byte header followed by the body in Datas. Errors, including receive timeouts
    /// set through ReadTimeout, come back with IsSuccess false and a message, and finally always
    /// releases the lock.
    /// </summary>
    public PrirelinResult<byte> SendAndReceive(List<byte> req, int receiveLen = 1024, int errorLen = 0)
    {
        PrirelinResult<byte> res = new PrirelinResult<byte>();
        _interactiveLock.Enter();
        try
        {
            if (_socket == null)
            {
                res.IsSuccess = false;
                res.Message = "Socket未连接";
                return res;
            }
            //发送请求
            _socket.Send(req.ToArray(), 0, req.Count, SocketFlags.None);

            // The raw bytes are handed to RaiseSent here and to RaiseReceived after each receive.
            _socket.RaiseSent(req);

            byte[] head = new byte[24];
            int revLen = this._socket.Receive(head, 0, 24, SocketFlags.None);

            _socket.RaiseReceived(head, revLen);
            if (revLen == 0)
            {
                res.IsSuccess = false;
                res.Message = "未接收到响应数据";
                return res;
            }
            // Bytes 2 and 3 of the header give the body length and are passed in the order
            // received, unlike the Fins unit, which reverses its length bytes. For example, header
            // bytes 0x1E, 0x00 reach the converter as {0x1E, 0x00}.
            ushort len = Extensions.BitConverter.ToUInt16(new byte[] { head[2], head[3] });
            byte[] input = new byte[len];
            // Receive is called until the body is full, as it may arrive in several segments;
            // revLen is the count actually read, and less than len means the reply was cut off.
            revLen = 0;
            while (revLen < len)
            {
                int got = this._socket.Receive(input, revLen, len - revLen, SocketFlags.None);
                if (got == 0) break;
                revLen += got;
            }

            _socket.RaiseReceived(input, revLen);

            if (revLen == 0 || revLen < len)
            {
                res.IsSuccess = false;
                res.Message = "未接收到响应数据";
                return res;
            }
            res.Datas.AddRange(head);
            res.Datas.AddRange(input);
            return res;
        }
        catch (Exception x)
        {
            res.IsSuccess = false;
            res.Message = x.Message;
        }
        finally
        {
            _interactiveLock.Leave();
        }
        return res;
    }

    /// <summary>
    /// Only the synchronous SendAndReceive exchange is available: this member and the next two
    /// ICommUnit members throw NotSupportedException.
    /// </summary>
    public PrirelinResult<byte> ReceiveMsg(int timeout = 2000, int bytesLen = 1024)
    {
        throw new NotSupportedException();
    }

    public void SendAsync(List<byte> reqBytes, Action<PrirelinResult<byte>> callback)
    {
        throw new NotSupportedException();
    }

    public PrirelinResult SendMsgc(byte[] bytes, int timeout = 1500)
    {
        throw new NotSupportedException();
    }
}
