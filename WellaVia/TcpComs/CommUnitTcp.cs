/*
 * Moves raw bytes over one TCP socket, either as a request followed by one reply (SendAndReceive)
 * or as separate send and receive calls (SendMsgc, ReceiveMsg). Open repeatedly replaces the
 * socket and starts an asynchronous connect. It waits on _timeoutObject for the callback to report
 * through _connectState, until the socket is online or time runs out. Reads return whatever one
 * Receive delivers, with no framing. SendAndReceive and SendMsgc serialize on _interactiveLock,
 * but ReceiveMsg does not take it.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using WellaVia.Cores;
using WellaVia.Utilities.Locks;
using WellaVia.Utilities.Results;

namespace WellaVia.TcpComs;

/// <summary>
/// TCP Socket的通讯对象
/// </summary>
public class CommUnitTcp: ICommUnit
{
    private Socket _socket;

    /// <summary>
    /// 交互锁，读写数据的时候，进行互斥操作
    /// </summary>
    protected SimpleHybirdLock _interactiveLock;

    private bool flag;
    /// <summary>
    /// Kept apart so that a value set while _socket is null reaches each socket Open creates.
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
    public int ConnectTimeout { get; set; } = 1000;
    private string IP { get; set; }
    public int Port { get; set; }
    private bool _connectState;
    private ManualResetEvent _timeoutObject = new ManualResetEvent(false);
    /// <summary>
    /// 设备是否在线
    /// </summary>
    public bool          IsConnected   => _socket != null && _socket.Connected && ( _socket.Poll( 200, SelectMode.SelectRead ) == false || _socket.Available != 0 );

    public EndPoint      LocalEndPoint => _socket?.LocalEndPoint;
    /// <summary>
    /// The socket created here is never connected, so the first pass of Open replaces it.
    /// </summary>
    public CommUnitTcp( string ip, int port = 102 )
    {
        _socket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp ); //初始化一个Socket对象
        _socket.ReceiveTimeout = ReadTimeout;
        IP                     = ip;
        Port                   = port;
        _interactiveLock       = new SimpleHybirdLock( );
    }

    /// <inheritdoc />
    public void Close()
    {
        flag = false;
        if(_socket != null)
        {
            _socket.Dispose( );
            _socket = null;
        }
    }

    /// <inheritdoc />
    public PrirelinResult<bool> Open( int timeout )
    {
        var result = new PrirelinResult<bool>( ) { IsSuccess = false };

        try
        {
            var st = new Stopwatch( );
            st.Start( );
            // One budget covers all attempts. With timeout 3000 and ConnectTimeout 1000, about
            // three attempts fit. A timeout of zero or less goes straight to the final check.
            while (st.ElapsedMilliseconds < timeout)
            {
                // Online means a Connected socket whose 200 µs read poll is not readable or has
                // bytes waiting. Readable with nothing available means the peer closed.
                if(IsConnected)
                {
                    result.IsSuccess = true;
                    return result;
                }
                try
                {
                    _socket?.Close( );
                    _socket?.Dispose( );
                    _socket = null;
                    _socket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp ); //初始化一个Socket对象
                    _socket.ReceiveTimeout = ReadTimeout;
                    // Must precede BeginConnect so that a signal left from the last attempt does
                    // not end the wait early.
                    _timeoutObject.Reset( );
                    _socket.BeginConnect( IP, Port,
                        callback =>
                        {
                            _connectState = false;
                            var client = callback.AsyncState as Socket;
                            if(client != null)
                            {
                                _connectState = client.Connected;
                                if(client.Connected)
                                {
                                    // EndConnect is only called for a connected socket. A failed
                                    // attempt leaves _connectState false, and the loop retries.
                                    client.EndConnect( callback );
                                }
                            }
                            _timeoutObject.Set( );
                        }, _socket ); //此次连接要传入Socket
                    // The wait result is ignored; _connectState decides the outcome.
                    _timeoutObject.WaitOne( ConnectTimeout, false );
                    if(_connectState)
                    {
                        result.IsSuccess = true;
                        break;
                    }
                }
                catch(SocketException se)
                {
                    // An exception in any attempt ends Open immediately with its message.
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
            // Runs after a break too, so a socket failing the IsConnected probe here is reported
            // as "网络连接失败".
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
    public PrirelinResult<byte> SendAndReceive( List<byte> req, int receiveLen = 1024, int errorLen = 0 )
    {
        var result = new PrirelinResult<byte>( );
        // Keeps each request and its reply together across threads.
        _interactiveLock.Enter( ); //进入独占
        try
        {
            //第一步：开始发送数据
            _socket.Send( req.ToArray( ), 0, req.Count, SocketFlags.None );
            //触发发送成功的通知事件
            _socket.RaiseSent( req );
            //第二步：开始接受数据
            var recDatas = new byte[receiveLen];
            //开始接收  
            var recLen = _socket.Receive( recDatas, SocketFlags.None );
            // Zero bytes means the peer closed the connection.
            if(recLen == 0)
            {
                result.IsSuccess = false;
                result.Message   = "未接收到响应数据";
                return result;
            }
            //接收字段，一部分数据流
            result.Datas.AddRange( recDatas.Take( recLen ) );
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
    /// <inheritdoc />
    public void SendAsync( List<byte> reqBytes, Action<PrirelinResult<byte>> callback ) { throw new NotSupportedException( ); }

    /// <inheritdoc />
    public PrirelinResult SendMsgc( byte[] bytes, int timeout = 1500 )
    {
        var result = new PrirelinResult( ) { IsSuccess = true };
        _interactiveLock.Enter( );
        try
        {
            var sendLen = _socket.Send( bytes, 0, bytes.Length, SocketFlags.None );
            //触发发送成功的通知事件
            _socket.RaiseSent( bytes );
            // A partial send is reported as a failure showing both lengths.
            if(sendLen != bytes.Length)
            {
                result.IsSuccess = false;
                result.Message   = $"发送数据长度为:{sendLen}，不等于需要发送的长度:{bytes.Length}";
                return result;
            }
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

    /// <inheritdoc />
    public PrirelinResult<byte> ReceiveMsg( int timeout = 2000, int bytesLen = 1024 )
    {
        var result = new PrirelinResult<byte>( );
        var recDatas = new byte[bytesLen];
        // A socket that is null before Open or after Close gives a failed result instead of
        // throwing.
        if(_socket == null)
        {
            1000.Sleep( );
            result.IsSuccess = false;
            result.Message   = "Socket未初始化";
            return result;
        }
        //开始接收  
        _socket.ReceiveTimeout = timeout;
        int recLen;
        try
        {
            recLen = _socket.Receive( recDatas, SocketFlags.None );
        }
        finally
        {
            _socket.ReceiveTimeout = ReadTimeout; //恢复为ReadTimeout
        }
        // Zero bytes means the peer closed the connection.
        if(recLen == 0)
        {
            result.IsSuccess = false;
            result.Message   = "获取的数据为空";
            return result;
        }
        //接收字段，一部分数据流
        result.Datas.AddRange( recDatas.Take( recLen ) );
        return result;
    }
}
