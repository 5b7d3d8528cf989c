/*
 * Talks S7 through a CommUnitS7 connection. Connect opens TCP, sends a COTP connection request and
 * then the S7 setup, and disconnects if either step fails. Read and Write parse the address with a
 * regex into area, DB number, bit offset, and a bit flag, build a one-item request with
 * CreateItem, and send it through SendAndCheck. SendAndCheck wraps each message in the header,
 * with a PDU reference that increases per message, and turns header errors and item return codes
 * into failure results. Read and Write use the unit that Connect creates, so Connect must run
 * first.
 */
using System.Text.RegularExpressions;
using WellaVia.Cores;
using WellaVia.S7Coms.S7Utils;
using WellaVia.Utilities.Results;

namespace WellaVia.S7Coms;

/// <summary>
/// 西门子S7协议（ISO-on-TCP）的读写对象，支持DB、M、I、Q区的字节和位
/// </summary>
public class S7Plc : ICommDevice
{
    private CommUnitS7 _commUnit;
    /// <summary>
    /// Incremented before each SendAndCheck message; as a ushort it wraps from 65535 to 0.
    /// </summary>
    private ushort     _pduRef;

    /// <summary>
    /// 传输配置
    /// </summary>
    public ConnectionOptions Options { get; private set; }

    /// <summary>
    /// 是否已经联机
    /// </summary>
    public bool IsConnected => _commUnit != null && _commUnit.IsConnected;

    public S7Plc( ) { }

    /// <summary>
    /// 建立TCP连接后，发送COTP连接请求（机架号、槽号）和S7通讯设置
    /// </summary>
    public PrirelinResult Connect( ConnectionOptions connectionOptions )
    {
        Options   = connectionOptions;
        // A new unit is built on every Connect with the configured connect and read timeouts.
        _commUnit = new CommUnitS7( Options.Ip, Options.Port ) { ConnectTimeout = Options.ConnectTimeout, ReadTimeout = Options.ReadTimeout };
        var open = _commUnit.Open( Options.ConnectTimeout );
        if(!open.IsSuccess)
        {
            return PrirelinResult.CreateFailedResult( open.Message );
        }

        //第一步：COTP连接请求，目标TSAP为 机架号*0x20+槽号
        var cr = _commUnit.SendAndReceive( new List<byte>
        {
            0x03, 0x00, 0x00, 0x16, 0x11, 0xE0, 0x00, 0x00, 0x00, 0x01, 0x00, 0xC0, 0x01, 0x0A,
            0xC1, 0x02, 0x01, 0x00, 0xC2, 0x02, 0x01, (byte)( Options.Rack * 0x20 + Options.Slot )
        } );
        // The reply counts as accepted only when it has at least 6 bytes with 0xD0 at index 5;
        // otherwise the unit is closed. The last request byte is rack*0x20+slot, so rack 0 slot 2
        // gives 0x02 and rack 1 slot 1 gives 0x21.
        if(!cr.IsSuccess || cr.Datas.Count < 6 || cr.Datas[5] != 0xD0)
        {
            Disconnect( );
            return PrirelinResult.CreateFailedResult( cr.IsSuccess ? $"S7【{Options.Ip}:{Options.Port}】拒绝了连接请求（机架{Options.Rack}，槽{Options.Slot}）" : cr.Message );
        }

        //第二步：S7通讯设置
        var setup = SendAndCheck( new List<byte> { 0xF0, 0x00, 0x00, 0x01, 0x00, 0x01, 0x03, 0xC0 }, new List<byte>( ) );
        // The setup parameter starts with 0xF0, so SendAndCheck skips the item return-code check
        // for it.
        if(!setup.IsSuccess)
        {
            Disconnect( );
            return setup;
        }
        return PrirelinResult.CreateSuccessResult( );
    }

    /// <inheritdoc />
    public void Disconnect( )
    {
        _commUnit?.Close( );
    }

    /// <summary>
    /// 读取数据，位地址（DBn.DBXb.bit、Mb.bit）读取一个位，结果在字节的第0位
    /// </summary>
    /// <param name="address">地址，如 DB1.DBB0、DB1.DBX0.1、MB10、M10.1、IB0、Q0.0</param>
    /// <param name="count">字节数</param>
    public PrirelinResult<T> Read<T>( string address, ushort count )
    {
        if(!AnalysisAddress( address, out var area, out var db, out var start, out var isBit ))
        {
            return PrirelinResult.CreateFailedResult<T>( "地址错误:" + address );
        }
        // count is in bytes; for a bit address, CreateItem marks the transport as bits.
        var read = SendAndCheck( CreateItem( 0x04, area, db, start, isBit, count ), new List<byte>( ) );
        if(!read.IsSuccess)
        {
            return PrirelinResult.CreateFailedResult<T>( read );
        }
        //数据项：返回码 传输类型 长度（04为位数） 数据
        var datas  = read.Datas;
        // The item length is at bytes 23–24. When the transport type at byte 22 is 0x04, the
        // length is in bits and is divided by 8, so a length of 32 takes 4 bytes starting at index
        // 25.
        var length = datas[23] * 256 + datas[24];
        if(datas[22] == 0x04)
        {
            length /= 8;
        }
        var result = new PrirelinResult<T>( );
        // Cast<T> does not convert, so T must be byte or object; any other T throws during
        // AddRange.
        result.Datas.AddRange( datas.Skip( 25 ).Take( length ).Cast<T>( ) );
        return result;
    }

    /// <summary>
    /// 写入数据，位地址写入一个字节（0或1）
    /// </summary>
    public PrirelinResult Write( string address, byte[] value )
    {
        if(!AnalysisAddress( address, out var area, out var db, out var start, out var isBit ))
        {
            return PrirelinResult.CreateFailedResult( "地址错误:" + address );
        }
        // A bit address sends only value[0], so value must not be empty, with transport 0x03 and
        // length 1. Otherwise every byte is sent with transport 0x04 and a length in bits, so 2
        // bytes give 16.
        var data   = isBit ? new byte[] { value[0] } : value;
        var bits   = isBit ? 1 : data.Length * 8;
        var values = new List<byte> { 0x00, (byte)( isBit ? 0x03 : 0x04 ), (byte)( bits / 256 ), (byte)( bits % 256 ) };
        values.AddRange( data );
        var write = SendAndCheck( CreateItem( 0x05, area, db, start, isBit, (ushort)data.Length ), values );
        return write.IsSuccess ? PrirelinResult.CreateSuccessResult( ) : write;
    }

    /// <summary>
    /// 读写的参数：功能码 项数 变量规格 传输类型（02字节，01位） 数量 DB号 区域 地址（字节*8+位）
    /// </summary>
    private static List<byte> CreateItem( byte function, byte area, ushort db, int start, bool isBit, ushort count )
    {
        // Example: DB1.DBX10.3 gives db bytes 0x00 0x01, area 0x84, and start 83 split as 0x00
        // 0x00 0x53.
        return new List<byte>
        {
            function, 0x01, 0x12, 0x0A, 0x10, (byte)( isBit ? 0x01 : 0x02 ), (byte)( count / 256 ), (byte)( count % 256 ),
            (byte)( db / 256 ), (byte)( db % 256 ), area, (byte)( start / 65536 ), (byte)( start / 256 % 256 ), (byte)( start % 256 )
        };
    }

    /// <summary>
    /// 组装TPKT、COTP和S7头发送，检查响应的错误码和数据项的返回码
    /// </summary>
    private PrirelinResult<byte> SendAndCheck( List<byte> parameter, List<byte> data )
    {
        _pduRef++;
        // 17 is the size of the header list built below, so the 8-byte setup parameter with no
        // data gives a length of 25.
        var length = 17 + parameter.Count + data.Count;
        var req = new List<byte>
        {
            0x03, 0x00, (byte)( length / 256 ), (byte)( length % 256 ), 0x02, 0xF0, 0x80,
            0x32, 0x01, 0x00, 0x00, (byte)( _pduRef / 256 ), (byte)( _pduRef % 256 ),
            (byte)( parameter.Count / 256 ), (byte)( parameter.Count % 256 ), (byte)( data.Count / 256 ), (byte)( data.Count % 256 )
        };
        req.AddRange( parameter );
        req.AddRange( data );
        var res = _commUnit.SendAndReceive( req );
        if(!res.IsSuccess)
        {
            return res;
        }
        var datas = res.Datas;
        // Response bytes 17 and 18 are the error class and error code, and both must be zero.
        if(datas.Count < 19 || datas[17] != 0 || datas[18] != 0)
        {
            return PrirelinResult.CreateFailedResult<byte>( datas.Count < 19 ? "S7响应数据长度不正确" : $"S7响应错误，错误类{datas[17]:X2}，错误码{datas[18]:X2}" );
        }
        //读写的响应在参数后带有数据项的返回码
        if(parameter[0] != 0xF0)
        {
            // The item return code sits at index 21. A response too short to contain it is treated
            // as code 0, which fails the 0xFF check.
            var code = datas.Count > 21 ? datas[21] : (byte)0;
            if(code != 0xFF)
            {
                // Codes not found in S7Errors.DataItemCode are reported in hex.
                return PrirelinResult.CreateFailedResult<byte>( S7Errors.DataItemCode.TryGetValue( code, out var msg ) ? msg : $"未知的返回码{code:X2}" );
            }
        }
        return res;
    }

    /// <summary>
    /// 解析地址：DBn.DB[X|B|W|D|R]start[.bit]，或 M/I/Q[B|W|D]start[.bit]
    /// </summary>
    private static bool AnalysisAddress( string address, out byte area, out ushort db, out int start, out bool isBit )
    {
        area  = 0;
        db    = 0;
        start = 0;
        isBit = false;
        // Examples after upper-casing: "db1.dbw4" gives DB 1, type W, start 32; "M10.1" gives area
        // M, no type letter, start 81; "MB10" gives start 80.
        var match = Regex.Match( address?.Trim( ).ToUpperInvariant( ) ?? string.Empty, @"^(?:DB(\d{1,5})\.DB([XBWDR])|([MIQ])([BWD]?))(\d{1,5})(?:\.([0-7]))?$" );
        if(!match.Success)
        {
            return false;
        }
        var type = match.Groups[2].Value + match.Groups[4].Value;
        // A bit suffix is allowed only with DBX or with bare M, I, or Q, so DB1.DBW4.1 and MB10.1
        // are rejected.
        if(match.Groups[6].Success && type != "X" && type != "")
        {
            return false;
        }
        if(match.Groups[1].Success)
        {
            // Five digits can exceed 65535, so DB70000 fails here.
            if(!ushort.TryParse( match.Groups[1].Value, out db ))
            {
                return false;
            }
        }
        // Area byte: 0x84 for DB, 0x83 for M, 0x81 for I, and 0x82 for Q.
        area  = match.Groups[1].Success ? (byte)0x84 : match.Groups[3].Value switch { "M" => (byte)0x83, "I" => (byte)0x81, _ => (byte)0x82 };
        // DBX without a suffix is still a bit read at bit 0, so DB1.DBX5 gives start 40. The B, W,
        // D, and R letters only affect bit validation, and the size comes from count.
        isBit = type == "X" || match.Groups[6].Success;
        start = int.Parse( match.Groups[5].Value ) * 8 + ( match.Groups[6].Success ? int.Parse( match.Groups[6].Value ) : 0 );
        return true;
    }

    /// <inheritdoc />
    public PrirelinResult SendMsgc( byte[] bytes, int timeout = 1500 ) { throw new NotSupportedException( ); }

    /// <inheritdoc />
    public PrirelinResult<byte> ReceiveMsg( int timeout = 2000, int bytesLen = 1024 ) { throw new NotSupportedException( ); }
}
