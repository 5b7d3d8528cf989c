/*
 * Maps a Keyence KV8000 address into an McAddress, following the same steps as the KV7500 transfer
 * but keeping its own static cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using WellaVia.CommBase;
using WellaVia.CommBase.Interfaces;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Extensions;


namespace WellaVia.McComs 
{
    [McPlc(McPLCType.Keyence_KV8000)]
    public class KeyenceKV8000AddressTransfer : IAddressTransfer  
    {
        public McAddress TransferAddress(string address)
        {
            lock (_lock)
            {
                if (_dicts.Keys.Contains(address))
                {
                    return _dicts[address];
                }
            }
            Type t = typeof(KeyenceAddressArea);

            if (!t.IsEnum) {
                throw new Exception("未获取到Keyence_KV8000的地址枚举类型");
            }

            string[] namesArr = Enum.GetNames(t).Where(m => m.Length == 2).ToArray();
            // Addresses shorter than two characters make Substring throw; the upper-cased
            // two-character prefix is used only if it is a two-letter KeyenceAddressArea name, and
            // otherwise just the first character.
            string prefix = address.Substring(0, 2).ToUpperInvariant();
            if (!namesArr.Contains(prefix))
            {
                prefix = address.Substring(0, 1).ToUpperInvariant();
            }

            if (!Enum.TryParse<KeyenceAddressArea>(prefix, out var mcType))
            {
                throw new Exception("无法将地址[address]转换为基恩士的数据区域名称");
            }
            McAddressArea area = ((McAddressAttribute)mcType.GetAttributeExt(typeof(McAddressAttribute))!).McAddressArea;
            string startAddress = address.Substring(prefix.Length);

            // The key is checked again inside the lock so that two threads converting the same
            // address do not both call Add, which would throw on the duplicate key.
            lock (_lock) {
                if (!_dicts.Keys.Contains(address))
                {
                    _dicts.Add(address,new McAddress(area, startAddress));
                }
            }

            return new McAddress(area, startAddress);
        }
        private static Dictionary<string, McAddress> _dicts = new Dictionary<string, McAddress>();
        private static object _lock = new object();
    }
}
