/*
 * Minimal raw read/write contract for a networked device addressed by string: it reads bytes, a
 * bool or an Int16 and writes bytes, one Int16 or an Int16 array, each wrapped in a
 * PrirelinResult; IPrirelinNetWork is an empty marker.
 */
using WellaVia.Utilities.Results;

namespace WellaVia.CommBase.Interfaces
{
    /// <summary>
    /// 网络设备的读写
    /// </summary>
    public interface IReadWriteNet
    {
        PrirelinResult<byte[]> Read(string address, ushort length);
        PrirelinResult<bool> ReadBool(string address);
        PrirelinResult<short> ReadInt16(string address);
        PrirelinResult Write(string address, byte[] values);
        PrirelinResult Write(string address, short value);
        PrirelinResult Write(string address, short[] values);
    }

    /// <summary>
    /// 网络设备的标记
    /// </summary>
    public interface IPrirelinNetWork
    {
    }
}
