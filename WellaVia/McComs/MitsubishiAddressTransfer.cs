/*
 * Maps a plain Mitsubishi address (D100, M10, X1F, SM400, ...) into an McAddress: the prefix is
 * matched against the McAddressArea names, two letters first and then one, and the rest is the
 * start (hexadecimal for X and Y, as the callers read it).
 */
using WellaVia.CommBase.Interfaces;

namespace WellaVia.McComs
{
    [McPlc(McPLCType.McPlc)]
    public class MitsubishiAddressTransfer : IAddressTransfer
    {
        public McAddress TransferAddress(string address)
        {
            string[] names = Enum.GetNames(typeof(McAddressArea));
            string text = address.Trim().ToUpperInvariant();
            string prefix = text.Length > 1 && names.Contains(text[..2]) ? text[..2] : text[..Math.Min(1, text.Length)];
            if (!names.Contains(prefix) || prefix.Length == text.Length)
            {
                throw new Exception($"无法将地址[{address}]转换为三菱的数据区域名称");
            }
            return new McAddress(Enum.Parse<McAddressArea>(prefix), text.Substring(prefix.Length));
        }
    }
}
