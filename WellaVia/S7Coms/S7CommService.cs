/*
 * Adapts a Siemens PLC link to the byte-level Read and Write of CommReadWrite. Connect picks the
 * byte order and rack/slot from the PLC type named in the options, then creates a fresh S7Plc and
 * connects it. Read and Write delegate to that S7Plc, so both need a prior Connect. Dispose
 * disconnects once.
 */
using WellaVia.Cores;
using WellaVia.S7Coms.S7Utils;
using WellaVia.TcpComs;
using WellaVia.Utilities.Attributes;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Results;

namespace WellaVia.S7Coms;

[ProtocolType(ProtocolType.S7)]
public class S7CommService : CommReadWrite, IS7CommService
{
    private bool _disposed;

    /// <summary>
    /// This is the caller's own object; since members are assigned through it, rack and slot
    /// changes made in Connect are visible to the caller.
    /// </summary>
    public ConnectionOptions Options { get; private set; }
    public S7Plc S7Plc { get; private set; }
    public bool IsConnected
    {
        get
        {
            return S7Plc != null && S7Plc.IsConnected;
        }
    }
    /// <summary>
    /// 实例化一个S7的通讯对象
    /// </summary>
    public S7CommService( )
    {
        _byteTransform = new S7ByteTransformBase( );
    }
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
        Options = connectionOptions;
        if(IsConnected)
        {
            // Returns before PlcName is parsed, so an online service keeps its current byte order
            // and S7Plc.
            return new PrirelinResult( ) { IsSuccess = true, Message = $"S7【{Options.Ip}:{Options.Port}】的连接已经在线，不需要重复连接" };
        }

        // Enum.Parse is case-sensitive and throws on a null or unknown name, and nothing here
        // catches it.
        var plcType = (SiemensPlcType)Enum.Parse( typeof(SiemensPlcType), connectionOptions.PlcName );
        switch(plcType)
        {
            // S7200 sets no rack or slot, and S7300 sets no EndianType, so the transform keeps the
            // order it already had.
            case SiemensPlcType.S7200:
            {
                _byteTransform.EndianType = EndianType.ABCD;
                break;
            }
            case SiemensPlcType.S7200Smart:
            {
                _byteTransform.EndianType = EndianType.ABCD;
                Options.Rack                = 0;
                Options.Slot                = 1;
                break;
            }
            case SiemensPlcType.S7300:
            {
                Options.Rack = 0;
                Options.Slot = 2;
                break;
            }
            case SiemensPlcType.S71200:
            {
                Options.Rack              = 0;
                Options.Slot              = 0;
                // IsOptimized selects DCBA order; otherwise ABCD is used.
                _byteTransform.EndianType =  Options.IsOptimized ? EndianType.DCBA : EndianType.ABCD;
                break;
            }
            case SiemensPlcType.S71500:
            {
                Options.Rack              = 0;
                Options.Slot              = 0;
                _byteTransform.EndianType =  Options.IsOptimized ? EndianType.DCBA : EndianType.ABCD;
                break;
            }
        }
        S7Plc = new S7Plc( );
        WordLength = 1;
        return S7Plc.Connect( Options );
    }

    /// <inheritdoc />
    public void Disconnect( ) { S7Plc?.Disconnect( ); }
    public override PrirelinResult<byte[]> Read(string address, ushort length)
    {
        // Word, double-word and DBR prefixes become DBB, so the area is read as raw bytes:
        // "DB1.DBW10" becomes "DB1.DBB10", and length counts bytes. The replacement applies
        // anywhere in the string.
        address = address.Trim().Replace("DBD", "DBB")
            .Replace("DBW", "DBB")
            .Replace("DBR", "DBB");
        // S7Plc is null until Connect runs, so calling this first throws NullReferenceException.
        var res = S7Plc.Read<byte>(address, length);
        var transResult = new PrirelinResult<byte[]>();
        if(res.IsSuccess)
        {
            transResult.Content = res.Datas.ToArray();
        }
        else
        {
            transResult.IsSuccess = false;
            transResult.Message = res.Message;
        }
        return transResult;
    }

    public override PrirelinResult Write(string address, byte[] value)
    {
        // The address is passed unchanged, unlike in Read.
        return S7Plc.Write( address, value );
    }

    /// <inheritdoc />
    public PrirelinResult SendMsgc( byte[] bytes, int timeout = 1500 ) { throw new NotSupportedException( ); }

    /// <inheritdoc />
    public PrirelinResult<byte> ReceiveMsg( int timeout = 2000, int bytesLen = 1024 ) { throw new NotSupportedException( ); }
}
