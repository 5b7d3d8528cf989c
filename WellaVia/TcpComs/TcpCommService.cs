/*
 * Wraps a TcpClient behind ITcpCommService. Connect checks the options and creates a new
 * TcpClient, which repeats the same checks and opens its own CommUnitTcp. Sends and receives pass
 * straight through, and Dispose disconnects once.
 */
using WellaVia.Cores;
using WellaVia.Utilities.Results;

namespace WellaVia.TcpComs;

public class TcpCommService: CommReadWrite, ITcpCommService
{
    private bool _disposed;

    public ConnectionOptions Options { get; private set; }
    public TcpClient Tcp { get; private set; }
    public bool IsConnected
    {
        get
        {
            return Tcp != null && Tcp.IsConnected;
        }
    }
    public TcpCommService( ) { }

    protected virtual void Dispose( bool disposing )
    {
        // Makes repeated Dispose calls disconnect only once.
        if(!_disposed)
        {
            if(disposing)
            {
                Disconnect( );
            }
            _disposed = true;
        }
    }

    public void Dispose( )
    {
        Dispose( true );
        GC.SuppressFinalize( this );
    }

    /// <inheritdoc />
    public PrirelinResult Connect( ConnectionOptions connectionOptions )
    {
        var result = new PrirelinResult( );
        Options = connectionOptions;
        if(string.IsNullOrEmpty( Options.Ip ) || !System.Net.IPAddress.TryParse( Options.Ip, out _ ))
        {
            result.IsSuccess = false;
            result.Message   = "Ip[" + Options.Ip + "]为空或者格式不正确";
            return result;
        }
        if(Options.Port  < 0 || Options.Port > 65535)
        {
            result.IsSuccess = false;
            result.Message   = $"Port[{Options.Port}]不正确";
            return result;
        }
        // Options has already been replaced above, even though an online connection stays with the
        // earlier TcpClient.
        if(IsConnected)
        {
            result.IsSuccess = true;
            result.Message = $"Tcp【{Options.Ip}:{Options.Port}】的连接已经在线，不需要重复连接";
            return result;
        }
        Tcp = new TcpClient( );
        return Tcp.Connect( Options );
    }

    /// <inheritdoc />
    public void Disconnect( ) { Tcp?.Disconnect( ); }

    /// <inheritdoc />
    public PrirelinResult SendMsgc( byte[] bytes, int timeout = 1500 ) { return Tcp.SendMsgc( bytes, timeout ); }

    /// <inheritdoc />
    public PrirelinResult<byte> ReceiveMsg( int timeout = 2000, int bytesLen = 1024 )
    {
        return Tcp.ReceiveMsg( timeout, bytesLen );
    }
}
