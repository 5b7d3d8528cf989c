/*
 * Maps a Keyence KV7500 address into an McAddress made of an McAddressArea and the text after the
 * device prefix. The prefix is matched against KeyenceAddressArea names, trying two letters first
 * and then one, and the results are cached per exact address text in a static dictionary.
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
    [McPlc(McPLCType.Keyence_KV7500)]
    public class KeyenceKV7500AddressTransfer : IAddressTransfer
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
            if (!t.IsEnum)
            {
                throw new Exception("未获取到Keyence_KV7500的地址枚举类型");
            }

            string[] namesArr = Enum.GetNames(t).Where(m => m.Length == 2).ToArray();
            string prefix = address.Substring(0, 2).ToUpperInvariant();
            if (!namesArr.Contains(prefix))
            {
                prefix = address.Substring(0, 1).ToUpperInvariant();
            }

            if (!Enum.TryParse<KeyenceAddressArea>(prefix, out var mcType))
            {
                throw new Exception("无法将地址[address]转换为基恩士的数据区域名称");
            }
            // The area is read from the McAddress attribute on the matched KeyenceAddressArea member.
            McAddressArea area = ((McAddressAttribute)mcType.GetAttributeExt(typeof(McAddressAttribute))!).McAddressArea;
            string startAddress = address.Substring(prefix.Length);
            lock (_lock) {
                if (!_dicts.Keys.Contains(address))
                {
                    _dicts.Add(address,new McAddress(area, startAddress));
                }
            }
            

            return new McAddress(area, startAddress);
        }
        /// <summary>
        /// Keys use the default case-sensitive comparison, so "d100" and "D100" are cached
        /// separately; a first call returns a fresh McAddress, and later calls return the cached
        /// instance.
        /// </summary>
        private static Dictionary<string, McAddress> _dicts = new Dictionary<string, McAddress>();
        private static object _lock = new object();
    }
}
