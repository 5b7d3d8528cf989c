/*
 * Splits an address of the form "word.bit" into its two integers. When the text is empty, has no
 * dot, has more than one dot, fails to parse, or has a bit outside 0 to 15, it returns false with
 * both outputs set to -1.
 */
using System;

namespace WellaVia.ModbusComs
{
    internal static class ModbusExtensions
    {
        /// <summary>
        /// 索引地址是否存在小数点。如果存在，解析为 wordIndex + bitIndex
        /// </summary>
        internal static bool TryParseBitIndex(this string address, out int wordIndex, out int bitIndex)
        {
            if (!string.IsNullOrEmpty(address))
            {
                if (address.IndexOf('.') > -1)
                {
                    var splited = address.Split('.');
                    if (splited.Length == 2)
                    {
                        // For example, "100.3" gives wordIndex 100 and bitIndex 3. "100.16" fails
                        // the range check and falls through to the -1 reset below.
                        if (int.TryParse(splited[0], out wordIndex) && int.TryParse(splited[1], out bitIndex) && bitIndex >= 0 && bitIndex <= 15)
                        {
                            return true;
                        }
                    }
                }
            }
            wordIndex = -1;
            bitIndex = -1;
            return false;
        }
    }
}
