/*
 * Holds a Fins address as a memory area plus a 16-bit word address and an 8-bit byte address, set
 * either through the constructor or through the writable properties.
 */
using WellaVia.FinsComs.FinsUtils;

namespace WellaVia.FinsComs;

/// <summary>
/// Fins设备相关的信息地址类
/// </summary>
public sealed class FinsAddress
{

    /// <summary>
    /// 地址对应的区域
    /// </summary>
    public FinsAreas Area { get; set; }

    /// <summary>
    /// 字地址
    /// </summary>
    public ushort WordAddress { get; set; }

    /// <summary>
    /// 字节地址
    /// </summary>
    public byte ByteAddress { get; set; }


    /// <summary>
    /// Leaves Area at its default value and both addresses at zero until the properties are
    /// assigned.
    /// </summary>
    public FinsAddress() { }

    /// <summary>
    /// 实例化一个Fins地址信息的对象
    /// </summary>
    /// <param name="areas">Fins指令区域</param>
    /// <param name="wordAddress">字地址</param>
    /// <param name="byteAddress">位地址</param>
    public FinsAddress(FinsAreas areas, ushort wordAddress, byte byteAddress)
    {
        Area = areas;
        WordAddress = wordAddress;
        ByteAddress = byteAddress;
    }

}
