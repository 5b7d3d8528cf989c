/*
 * Keeps a device address as a 16-bit number: Parse reads it from decimal text, subclasses may
 * override Parse, and ToString prints the number back.
 */
namespace WellaVia.CommBase.Addresses;

/// <summary>
/// 设备地址信息基类
/// </summary>
public class DeviceAddressBase
{
    /// <summary>
    /// 地址
    /// </summary>
    public ushort Address { get; set; }
    /// <summary>
    /// 解析设备地址
    /// </summary>
    /// <param name="address"></param>
    public virtual void Parse(string address)
    {
        // ushort.Parse throws on text outside 0–65535 (for example "70000") or on non-numeric
        // text, and Address is then left unchanged.
        this.Address = ushort.Parse(address);
    }

    /// <summary>
    /// 转换成字符串
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        return Address.ToString();
    }
}
