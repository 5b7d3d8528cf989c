/*
 * S7-specific byte transform. It defaults EndianType to ABCD, overrides the 16-bit read and the
 * short[] write to swap the bytes of each word, and derives the value type of a DB address from
 * the letter after "DB" in its second part.
 */
using WellaVia.Cores;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Tools;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WellaVia.S7Coms.S7Utils
{
    public class S7ByteTransformBase : ByteTransformBase
    {
        /// <summary>
        /// Keys are the single letter at position 2 of the second address part: "DB1.DBW4" gives
        /// "W" and therefore short.
        /// </summary>
        private Dictionary<string, Type> _addressTypes = new Dictionary<string, Type>
        { 
            {   "X", typeof(bool) },
            {   "B", typeof(byte) },
            {    "W", typeof(short) },
            { "D", typeof(int) },
            { "R", typeof(float) }
        };
        public S7ByteTransformBase() : base() 
        {
            EndianType = EndianType.ABCD;
        }
        public override short TransInt16(byte[] buffer, int index)
        {
            // index counts words, not bytes: index 3 reads bytes 6 and 7, and after the swap
            // {0x00,0x05} decodes to 5 on a little-endian host.
            var hton = buffer.Skip(index * 2).Take(2).ToArray();
            var temp = hton[1];
            hton[1] = hton[0];
            hton[0] = temp;
            return BitConverter.ToInt16(hton, 0);
        }

        /// <summary>
        /// Each short's BitConverter bytes are swapped within their word, so 5 becomes {0x00,0x05}
        /// on a little-endian host.
        /// </summary>
        public override byte[] TransByte(short[] values)
        {
            var datas = new byte[values.Length * 2];
            for (var i = 0; i < values.Length; i++)
            {
                BitConverter.GetBytes(values[i]).CopyTo(datas, i * 2);
                var temp = datas[i * 2 + 1];
                datas[i * 2 + 1] = datas[i * 2];
                datas[i * 2] = temp;
            }
            return datas;
        }


        public override Type AnalysyseAddres<T>(string address, T value)
        {
            // An address shorter than two characters throws in Substring. "DB1" with no second
            // part throws in the indexer, and a letter not in _addressTypes throws
            // KeyNotFoundException. Addresses not starting with DB keep the caller's T.
            if (address.Substring(0, 2).ToUpperInvariant() == "DB")
            {
                var type = address.Split('.')[1].Substring(2, 1).ToUpperInvariant();
                return _addressTypes[type];
            }
            return typeof(T);
        }
        public override bool AnalysyseAddresType(ref string address, out Type addressType)
        {
            addressType = null;
            if (address.Substring(0, 2).ToUpperInvariant() == "DB")
            {     
                var addrs = address.Split('.');
                var type = addrs[1].Substring(2, 1).ToUpperInvariant();
                addressType = _addressTypes[type];
                // A third part is a bit number and is accepted only with X, so "DB1.DBX0.3" gives
                // bool while "DB1.DBW0.1" throws; the address itself is never changed.
                if(addrs.Length == 3)
                {
                    if(type == "X")
                    {
                        addressType = typeof(bool);
                    }
                    else
                    {
                        throw Oops.Oh($"地址【{address}】无法解析");
                    }
                }
                return true;
            }                  
           return false;
        }
    }
}
