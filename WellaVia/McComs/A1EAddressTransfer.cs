/*
 * Maps an address for the A1E frame into an McAddress whose text is the start number followed by
 * the area's A1E code bytes. It resolves the area name from McAddressArea, reads
 * McA1EAddressAttribute on that member, and caches the result per exact address text in a static
 * dictionary shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using WellaVia.Cores;
using WellaVia.CommBase;
using WellaVia.CommBase.Interfaces;
using WellaVia.Utilities.ComTypes;
using WellaVia.McComs.McComsUtil;
using WellaVia.Utilities.Extensions;

namespace WellaVia.McComs
{
    [McPlc(McPLCType.Mitsubishi_Fx3U)]
    public class A1EAddressTransfer : IAddressTransfer
    {
        private static Dictionary<string, McAddress> _dicts = new Dictionary<string, McAddress>();
        private static object _lock = new object();
        public McAddress TransferAddress(string address)
        {
            lock (_lock)
            {
                if (_dicts.Keys.Contains(address))
                {
                    return _dicts[address];
                }
            }
            Type t = typeof(McAddressArea);

            if (!t.IsEnum) {
                throw new Exception("未获取到Keyence_KV8000的地址枚举类型");
            }

            string[] namesArr = Enum.GetNames(t).Where(m => m.Length == 2).ToArray();
            // The address needs at least two characters or Substring throws; the two-character
            // prefix is kept only when it matches a two-letter enum name, and otherwise the first
            // character alone is used.
            string prefix = address.Substring(0, 2).ToUpperInvariant();
            if (!namesArr.Contains(prefix))
            {
                prefix = address.Substring(0, 1).ToUpperInvariant();
            }

            if (!Enum.TryParse<McAddressArea>(prefix, out var mcType))
            {
                throw new Exception("无法将地址[address]转换为基恩士的数据区域名称");
            }
            byte[] addressBytes = (mcType.GetAttributeExt(typeof(McA1EAddressAttribute)) as McA1EAddressAttribute).Bytes;

            // The bytes are joined as decimal numbers, so start "100" with two area bytes becomes
            // "100" followed by both bytes, comma-separated.
            string area = string.Join<byte>(",", addressBytes);
            string startAddress = address.Substring(prefix.Length);
            string newAddress= startAddress+","+area;
            
            lock (_lock) {
                if (!_dicts.Keys.Contains(address))
                {
                    _dicts.Add(address, new McAddress(mcType, newAddress));
                }
            }
            

            return new McAddress(mcType, newAddress);
        }
    }
}
