/*
 * Carries request-and-reply exchanges with a device over one TCP socket, reading each reply as a
 * 4-byte header followed by the rest of the frame, whose total length is given in header bytes 2
 * and 3. Open must succeed before SendAndReceive is useful. Open keeps replacing _socket and
 * starting an asynchronous connect until the socket is online or its time budget runs out, and
 * SendAndReceive then uses whatever socket Open left. The connect callback hands its outcome back
 * to Open through _connectState and _timeoutObject.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using WellaVia.Cores;
using WellaVia.TcpComs;
using WellaVia.Utilities.Locks;
using WellaVia.Utilities.Results;

namespace WellaVia.S7Coms;

/// <summary>
/// TCP Socket的通讯对象
/// </summary>
public class CommUnitS7: ICommUnit
{
    /// <summary>
    /// Replaced on every connect attempt in Open and set to null by Close, so readers must allow
    /// for null.
    /// </summary>
    private Socket _socket;

    /// <summary>
    /// 交互锁，读写数据的时候，进行互斥操作
    /// </summary>
    protected SimpleHybirdLock _interactiveLock;

    /// <summary>
    /// Kept apart from the socket so that a value set while _socket is null still reaches the next
    /// socket Open creates.
    /// </summary>
    private int  _readTimeout = 1000;
    /// <summary>
    /// 从服务器接受数据的超时时间，单位：ms
    /// </summary>
    public int ReadTimeout
    {
        get => _readTimeout;
        set
        {
            _readTimeout = value;
            if(_socket != null)
            {
                _socket.ReceiveTimeout = value;
            }
        }
    }
    /// <summary>
    /// 网络连接的超时时间，单位：ms
    /// </summary>
    public int ConnectTimeout   { get; set; } = 1000;
    private string             IP             { get; set; }
    public int                 Port           { get; set; }
    /// <summary>
    /// Written by the connect callback and read by Open after the wait on _timeoutObject.
    /// </summary>
    private bool               _connectState;
    /// <summary>
    /// Reset before each attempt and set by the callback, so Open waits at most ConnectTimeout ms
    /// per attempt.
    /// </summary>
    private ManualResetEvent   _timeoutObject = new ManualResetEvent(false);

    /// <summary>
    /// 设备是否在线
    /// </summary>
    public bool       IsConnected   => _socket != null && _socket.Connected && ( _socket.Poll( 1000, SelectMode.SelectRead ) == false || _socket.Available != 0 );
    public EndPoint   LocalEndPoint => _socket?.LocalEndPoint;
    /// <summary>
    /// The port defaults to 102. The socket made here is never connected, so the first pass of Open
    /// replaces it.
    /// </summary>
    public CommUnitS7( string ip, int port = 102 )
    {
        _socket       = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp ); //初始化一个Socket对象
        _socket.ReceiveTimeout = ReadTimeout;
        IP             = ip;
        Port           = port;
        _interactiveLock = new SimpleHybirdLock( );
    }

    /// <inheritdoc />
    public void Close()
    {
        if(_socket != null)
        {
            _socket.Dispose( );
            _socket = null;
        }
    }

    /// <inheritdoc />
    public PrirelinResult<bool> Open( int timeout )
    {
        var result = new PrirelinResult<bool> { IsSuccess = false };

        try
        {
            // One budget covers all attempts. With timeout 3000 and ConnectTimeout 1000, about
            // three attempts fit. A timeout of zero or less skips the loop and goes straight to
            // the final check.
            var st = new Stopwatch( ); //建立内部秒表
            st.Start( ); //启动秒表
            while (st.ElapsedMilliseconds < timeout)
            {
                // IsConnected needs a Connected socket whose 1000 µs read poll is either not
                // readable or has bytes waiting. Readable with zero bytes available means the peer
                // closed, which counts as offline, so a new attempt starts.
                if(IsConnected)
                {
                    result.IsSuccess = true;
                    return result;
                }
                try
                {
                    // The old socket is closed before a new one is made, so a failed connection is
                    // never retried on the same object.
                    _socket?.Close( );
                    _socket?.Dispose( );
                    _socket = null;
                    _socket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp ); //初始化一个Socket对象
                    _socket.ReceiveTimeout = ReadTimeout;
                    // Must come before BeginConnect, or a signal left over from the previous
                    // attempt would end the wait at once.
                    _timeoutObject.Reset( );
                    _socket.BeginConnect( IP, Port,
                        callback =>
                        {
                            // Callbacks from sockets that a later attempt has already replaced
                            // return without touching _connectState or the event.
                            if(callback.AsyncState != _socket) return; //已被替换的上一次连接的回调不处理
                            _connectState = false;
                            var client = callback.AsyncState as Socket;
                            if(client != null)
                            {
                                // EndConnect is only called for a connected socket. A failed
                                // attempt leaves _connectState false, and the loop tries again.
                                _connectState = client.Connected;
                                if(client.Connected)
                                {
                                    client.EndConnect( callback );
                                }
                            }
                            _timeoutObject.Set( );
                        }, _socket ); //此次连接要传入Socket
                    // The wait result is ignored; _connectState is read afterwards whether or not
                    // the callback ran.
                    _timeoutObject.WaitOne( ConnectTimeout, false );
                    if(_connectState)
                    {
                        result.IsSuccess = true;
                        break;
                    }
                }
                catch(SocketException se)
                {
                    // Any exception in a single attempt ends Open at once with that exception's
                    // message instead of retrying.
                    result.IsSuccess = false;
                    result.Message   = se.Message;
                    return result;
                }
                catch(Exception ex)
                {
                    result.IsSuccess = false;
                    result.Message   = ex.Message;
                    return result;
                }
            }
            // Checked even after a successful break, so a socket that fails the IsConnected probe
            // at this point is still reported as "网络连接失败".
            if(!IsConnected)
            {
                result.IsSuccess = false;
                result.Message   = "网络连接失败";
            }
        }
        catch(Exception ex)
        {
            result.IsSuccess = false;
            result.Message   = ex.Message;
        }
        return result;
    }

    /// <inheritdoc />
    public PrirelinResult<byte> SendAndReceive( List<byte> req, int receiveLen = 0, int errorLen = 0 )
    {
        var result = new PrirelinResult<byte>( );
        // Keeps one request and its reply together, so concurrent callers cannot interleave sends
        // or read each other's replies.
        _interactiveLock.Enter( ); //进入独占
        try
        {
            //第一步：判断设备是否连接
            if(_socket == null)
            {
                result.IsSuccess = false;
                result.Message   = "Socket未实例化";
                return result;
            }
            //第二步：发送数据包
            _socket.Send( req.ToArray( ), 0, req.Count, SocketFlags.None ); //将数据从磁盘发送到网络
            _socket.RaiseSent( req);
            //第三步：接收数据包
            var recDatas = new byte[4];
            // ReceiveExactly is used because a single Receive can return fewer bytes than asked. A
            // count below 4 means the peer closed before the header was complete.
            var recLen   = ReceiveExactly( recDatas, 4 ); //获取tsap长度
            _socket.RaiseReceived( recDatas, recLen);
            if(recLen < 4)
            {
                result.IsSuccess = false;
                result.Message   = "未接收到响应数据";
                return result;
            }
            // The bytes are passed in swapped order, so on a little-endian machine bytes 2 and 3
            // are read big-endian. Example: header 03 00 00 16 gives 0x0016 = 22, leaving 18 bytes
            // to read.
            var length = BitConverter.ToUInt16( new[] { recDatas[3], recDatas[2] } ); //得到帧长度
            // Rejects values below 4, which the subtraction would underflow. A length of exactly 4
            // leaves nothing to read, so recLen is 0 and the call ends as no response.
            if(length < 4)
            {
                result.IsSuccess = false;
                result.Message   = $"响应数据帧长度[{length}]不正确";
                return result;
            }
            length -= 4;
            var recDatas2 = new byte[length];
            recLen = ReceiveExactly( recDatas2, length );
            _socket.RaiseReceived( recDatas2, recLen);
            if(recLen == 0 || recLen < length)
            {
                result.IsSuccess = false;
                result.Message   = "未接收到响应数据";
                return result;
            }
            // The header is joined to the body, so the caller receives the whole frame.
            result.Datas.AddRange( recDatas);
            result.Datas.AddRange( recDatas2);
        }
        catch(Exception ex)
        {
            result.IsSuccess = false;
            result.Message   = ex.Message;
        }
        finally
        {
            _interactiveLock.Leave( ); //结束独占
        }
        return result;
    }

    /// <summary>
    /// Returns the bytes read, which equals count unless Receive returned 0 because the peer
    /// closed. An expired ReceiveTimeout throws instead of returning.
    /// </summary>
    private int ReceiveExactly( byte[] buffer, int count )
    {
        var total = 0;
        while (total < count)
        {
            var n = _socket.Receive( buffer, total, count - total, SocketFlags.None );
            if(n == 0)
            {
                break;
            }
            total += n;
        }
        return total;
    }

    /// <inheritdoc />
    public void SendAsync( List<byte> reqBytes, Action<PrirelinResult<byte>> callback ) { throw new NotSupportedException( ); }

    /// <inheritdoc />
    public PrirelinResult SendMsgc( byte[] bytes, int timeout = 1500 ) { throw new NotSupportedException( ); }

    /// <inheritdoc />
    public PrirelinResult<byte> ReceiveMsg( int timeout = 2000, int bytesLen = 1024 ) { throw new NotSupportedException( ); }
}
