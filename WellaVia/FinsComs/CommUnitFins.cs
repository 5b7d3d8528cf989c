/*
 * Manages one TCP connection to an Omron controller speaking Fins and exchanges request and reply
 * frames over it. Open retries asynchronous connects on fresh sockets, waiting on a shared event
 * for each callback, until the overall time limit runs out. SendAndReceive holds the interaction
 * lock while it sends a request, reads an 8-byte header and reads a body sized from that header.
 * The reply is returned as one byte list. Errors are reported through the result's success flag
 * and message instead of as exceptions.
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
/// 欧姆龙Fins通讯
/// </summary>
public class CommUnitFins : ICommUnit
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
        // Polls for 200 microseconds on top of Connected: a socket that reads as ready but has
        // zero bytes available has been closed by the peer.
        get { return (_socket != null && _socket.Connected && (!_socket.Poll(200, SelectMode.SelectRead) || _socket.Available != 0)); }
    }

    /// <summary>
    /// 读取超时时间(刷新数据超时建议2s)
    /// </summary>
    public int ReadTimeout
    {
        get { return _readTimeout; }
        set
        {
            // Kept in a field so that every socket Open creates later gets the same receive
            // timeout.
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
    public EndPoint? LocalEndPoint => _socket?.LocalEndPoint;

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
    /// Serialises SendAndReceive calls, so one caller's request and reply are never mixed with
    /// another's.
    /// </summary>
    protected SimpleHybirdLock _interactiveLock;

    /// <summary>
    /// Only builds the socket; nothing is connected until Open is called.
    /// </summary>
    public CommUnitFins(string ip, int port)
    {
        _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        _socket.ReceiveTimeout = ReadTimeout;
        this.IP = ip;
        this.Port = port;
        _interactiveLock = new SimpleHybirdLock();
    }

    /// <summary>
    /// Disposes the socket without clearing the field, and Open later replaces it.
    /// </summary>
    public void Close()
    {
        if (_socket != null)
        {
            _socket.Dispose();
        }
    }

    /// <summary>
    /// Shared between the connect callback and Open; the callback sets it from socket.Connected.
    /// </summary>
    bool _connectState = false;
    /// <summary>
    /// Loops until timeout milliseconds have elapsed, and each connect attempt is bounded by
    /// ConnectTimeout. For example, a timeout of 2500 with the default 1000 allows roughly three
    /// attempts.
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
                    // The previous socket is closed and replaced on every attempt, and ReadTimeout
                    // is applied again to the new one.
                    this._socket?.Close();
                    this._socket?.Dispose();
                    this._socket = null;

                    this._socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    this._socket.ReceiveTimeout = ReadTimeout;

                    // Cleared before each connect so that the wait below is released only by this
                    // attempt's callback.
                    _timeoutObject.Reset();
                    // On success the callback completes the connect with EndConnect. Any exception
                    // raised there marks res as failed with its message, and the event is always
                    // set afterwards.
                    this._socket.BeginConnect(this.IP, this.Port, new AsyncCallback(delegate (IAsyncResult callback)
                    {
                        // A callback of an earlier, already replaced socket is ignored.
                        if (callback.AsyncState != this._socket) return;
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
                        return;
                    }), this._socket);

                    // Stops waiting after ConnectTimeout even if the callback has not run, and
                    // then the loop starts another attempt.
                    _timeoutObject.WaitOne(this.ConnectTimeout, false);
                    if (_connectState)
                    {
                        res.IsSuccess = true;
                        break;
                    }
                }
                catch (SocketException x)
                {
                    // Socket error code 10060 returns immediately. Any other exception is
                    // swallowed so that the loop keeps retrying until the time limit.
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
            // The outcome depends on this last check, which turns any ending without a live link
            // into the failure message.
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
    /// Returns the 8-byte header and the body together in Datas. Exceptions such as receive
    /// timeouts become IsSuccess false with a message, and the lock is released in finally.
    /// </summary>
    public PrirelinResult<byte> SendAndReceive(List<byte> req, int receiveLen = 1024, int errorLen = 0)
    {
        PrirelinResult<byte> res = new PrirelinResult<byte>();
        _interactiveLock.Enter();
        try
        {
            //发送请求
            this._socket.Send(req.ToArray(), 0, req.Count, SocketFlags.None);

            // Each block of raw bytes is passed to RaiseSent or RaiseReceived right after the
            // socket call that moved it.
            this._socket.RaiseSent(req);

            byte[] head = new byte[8];
            int revLen = this._socket.Receive(head, 0, 8, SocketFlags.None);

            this._socket.RaiseReceived(head, revLen);
            if (revLen == 0)
            {
                res.IsSuccess = false;
                res.Message = "未接收到响应数据";
                return res;
            }
            // The header holds the body length in bytes 4 to 7, which are passed to the converter
            // in reverse order. For example, header bytes 00 00 00 1A arrive as {1A, 00, 00, 00}.
            int bodyLength = Extensions.BitConverter.ToInt32(new byte[] { head[7], head[6], head[5], head[4] });
            // A negative length is rejected before any buffer is allocated from it.
            if (bodyLength < 0)
            {
                res.IsSuccess = false;
                res.Message = "响应数据长度无效";
                return res;
            }
            // The buffer is capped at the larger of the socket's receive buffer size and the bytes
            // already waiting. A length of 26 with a 65536-byte buffer gives 26 bytes, while a
            // claimed length of 1,000,000 gives 65536 unless more is already available.
            byte[] input = new byte[Math.Min(bodyLength, Math.Max(this._socket.ReceiveBufferSize, this._socket.Available))];
            // Receive is called until input is full, as the body may arrive in several segments;
            // revLen is the number actually received, and less than input.Length means it was cut off.
            revLen = 0;
            while (revLen < input.Length)
            {
                int got = this._socket.Receive(input, revLen, input.Length - revLen, SocketFlags.None);
                if (got == 0) break;
                revLen += got;
            }

            this._socket.RaiseReceived(input, revLen);

            if (revLen == 0 || revLen < input.Length)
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
    /// Only SendAndReceive is available for exchanging data: this member and the next two throw
    /// NotSupportedException.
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
