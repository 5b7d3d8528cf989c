/*
 * Protocol-neutral contract for reading and writing bool, Int16, Int32, float, double and string
 * values by string address, combined with ICommDevice and IDisposable into ICommService; the
 * per-protocol interfaces add no members and only tell services apart by type.
 */
using System.Text;
using WellaVia.Utilities.Results;

namespace WellaVia.Cores
{
    /// <summary>
    /// 按地址读写设备数据
    /// </summary>
    public interface ICommReadWrite
    {
        /// <summary>
        /// Returns a non-generic result, so the shape of the data it returns is up to the
        /// implementation; length defaults to 1.
        /// </summary>
        PrirelinResult ReadByAddress(string address, ushort length = 1);
        PrirelinResult<bool> ReadBool(string address);
        PrirelinResult<short> ReadInt16(string address);
        PrirelinResult<int> ReadInt32(string address);
        PrirelinResult<float> ReadFloat(string address);
        PrirelinResult<double> ReadDouble(string address);
        /// <summary>
        /// Without an Encoding argument, the implementation picks the text encoding.
        /// </summary>
        PrirelinResult<string> ReadString(string address, ushort length);
        PrirelinResult<string> ReadString(string address, ushort length, Encoding encoding);
        PrirelinResult Write(string address, bool value);
        PrirelinResult Write(string address, short value);
        PrirelinResult Write(string address, int value);
        PrirelinResult Write(string address, float value);
        PrirelinResult Write(string address, double value);
        PrirelinResult Write(string address, string value);
    }

    /// <summary>
    /// 通讯服务：连接设备并读写数据
    /// </summary>
    public interface ICommService : ICommReadWrite, ICommDevice, IDisposable
    {
    }

    public interface IModbusTcpCommService : ICommService { }

    public interface IS7CommService : ICommService { }

    public interface ICipCommService : ICommService { }

    public interface ITcpCommService : ICommService { }

    public interface IOpcUaCommService : ICommService { }
}
