/*
 * Attribute whose only data is a byte array passed to its constructor.
 */
namespace WellaVia.McComs.McComsUtil
{
    /// <summary>
    /// A1E报文地址机构
    /// </summary>
    public class McA1EAddressAttribute:Attribute
    {
        /// <summary>
        /// 地址类型
        /// </summary>
        public byte[] Bytes { get; set; }

        public McA1EAddressAttribute(byte[] bytes)
        {
            // Keeps the caller's array reference itself, not a copy.
            Bytes = bytes;
        }
    }
}
