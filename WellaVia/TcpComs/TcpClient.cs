/*
 * Validates the IP and port in ConnectionOptions, then creates a CommUnitTcp, opens it, and passes
 * sends and receives straight through to it.
 */
using System.Net;
using WellaVia.Cores;
using WellaVia.Utilities.Results;

namespace WellaVia.TcpComs;

public class TcpClient: ICommDevice
{
    public ConnectionOptions Options { get; private set; }
    private ICommUnit _commUnit;
    public bool IsConnected
    {
        get
        {
            return _commUnit != null && _commUnit.IsConnected;
        }
    }
    /// <summary>
    /// 实例化TCP的界面
    /// </summary>
    public TcpClient( )
    {
    }

    /// <inheritdoc />
    public PrirelinResult Connect( ConnectionOptions connectionOptions )
    {
        var result = new PrirelinResult( );
        Options = connectionOptions;
        // IPAddress.TryParse rejects host names, so only literal addresses pass.
        if(string.IsNullOrEmpty( Options.Ip ) || !IPAddress.TryParse( Options.Ip, out _ ))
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
        // An online unit is kept, and no new one is created.
        if(IsConnected)
        {
            result.IsSuccess = true;
            result.Message = $"Tcp【{Options.Ip}:{Options.Port}】的连接已经在线，不需要重复连接";
            return result;
        }
        _commUnit = new CommUnitTcp( Options.Ip, Options.Port );
        // Options.ConnectTimeout is the whole Open budget, while each attempt inside waits the
        // unit's own ConnectTimeout of 1000 ms. A 3000 budget therefore allows about three
        // attempts.
        return _commUnit.Open( Options.ConnectTimeout );
    }

    /// <inheritdoc />
    public void Disconnect( ) { _commUnit?.Close( ); }

    /// <inheritdoc />
    public PrirelinResult SendMsgc( byte[] bytes, int timeout = 1500 ) { return _commUnit.SendMsgc(bytes, timeout); }

    /// <inheritdoc />
    public PrirelinResult<byte> ReceiveMsg( int timeout = 2000, int bytesLen = 1024 ) { return _commUnit.ReceiveMsg(timeout,bytesLen); }
}
