/*
 * Converts between raw PLC byte buffers and .NET values in both directions. The array readers
 * slice the buffer, reorder each value by EndianType and hand it to BitConverter. TransDataModel
 * instead fills a model's PlcMap-tagged properties through the lazily built Translators table.
 * Writing goes through AnalysyseAddresAdndGetBytes, which first asks the virtual AnalysyseAddres
 * for the target type, so a subclass can choose the type from the address text. EndianType and
 * IsStringReverseByteWord are shared settings read by the array readers, the string conversions
 * and the writer.
 */
using WellaVia.S7Coms.S7Utils;
using WellaVia.Utilities.Attributes;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.DataLibs;
using WellaVia.Utilities.Extensions;
using WellaVia.Utilities.Results;
using WellaVia.Utilities.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection.PortableExecutable;
using System.Runtime.InteropServices;
using System.Text;

namespace WellaVia.Cores
{
    public class ByteTransformBase : IByteTransform
    {
        public bool IsStringReverseByteWord { get; set; }

        public byte Offset { get; set; }

        /// <summary>
        /// Read by TransArray and by the writer's GetByteArrayFrom* calls; S7ByteTransformBase
        /// starts it at ABCD and OpcUaCommService.Connect sets it to DCBA.
        /// </summary>
        public EndianType EndianType { get; set; }

        /// <summary>
        /// Turns a word.bit style address into a buffer index. A single part is parsed as the index
        /// itself. With two parts, only the last character of the first part is read and doubled,
        /// then the second part's parity is added: "W3.1" gives 3*2+1 = 7 and "W12.0" gives 2*2+0 =
        /// 4. A part that is not numeric makes int.Parse throw.
        /// </summary>
        public static int GetBufferAddressByWRW(string buffReadDataAddress)
        {
            if (string.IsNullOrEmpty(buffReadDataAddress)) Oops.Oh($"【{buffReadDataAddress}】转换索引出错");
            int buffIndex = 0;
            var buffIndexs = buffReadDataAddress.Split('.');
            if (buffIndexs.Length == 1)
            {
                buffIndex = int.Parse(buffIndexs[0]);
            }
            else
            {
                var str = buffIndexs[0];
                buffIndex = int.Parse(str.Substring(str.Length - 1)) * 2 + int.Parse(buffIndexs[1]) % 2;
            }
            return buffIndex;
        }
        /// <summary>
        /// Creates an instance of type with its parameterless constructor and fills each property
        /// that carries PlcMapAttribute; properties without it keep their defaults. Each tagged
        /// property is decoded by the translator keyed by the attribute's DataType, from Offset for
        /// DataTypeLength() bytes. The first tagged property whose DataType has no translator makes
        /// the whole call return a failed result. The final cast to T throws if type cannot be cast
        /// to T.
        /// </summary>
        public PrirelinResult<T> TransDataModel<T>(byte[] vs, Type type)
        {
            PrirelinResult<T> result = new PrirelinResult<T>();
            var props = type.GetProperties();
            var model = Activator.CreateInstance(type);
            foreach(var prop in props)
            {
                var att = prop.GetCustomAttributes(typeof(PlcMapAttribute), false) as PlcMapAttribute[];
                if (att == null || att.Length == 0) continue ;
                if(att != null && att.Length > 0)
                {
                    var trans = Translators.FirstOrDefault(pre => pre.Key == att[0].DataType);
                    if (trans.Value == null)
                    {
                        result.IsSuccess = false;
                        result.Message = $"传入双字节数据不足4个字节，转换布尔量失败 Reality:{att[0].T.ToTypeName()}";
                        return result;
                    }
                    // The slice is copied out and starts at zero, so every translator is invoked
                    // with index 0; a buffer shorter than Offset plus the length leaves fewer
                    // bytes, and a translator that needs more then throws.
                    var content = vs.Skip(att[0].Offset).Take(att[0].DataType.DataTypeLength()).ToArray();
                    var operation = trans.Value.Invoke(content, 0);           
                    prop.SetValue(model, operation);
                }
                
                
            }

            result.Content = (T)model;
            result.IsSuccess = true;
            return result;
        }

        private Dictionary<Type, Func<byte[], int, object>> _translators = null;
        /// <summary>
        /// Built on first access and reused afterwards. Each entry decodes from the start of the
        /// slice it gets. short swaps its two bytes, so {0x01,0x02} reads as 0x0102 = 258 on a
        /// little-endian host. int rearranges four bytes into the order 2,3,0,1 before decoding.
        /// bool is true when the first byte is non-zero. byte returns buffer[index], and float
        /// reads the bytes as given.
        /// </summary>
        public Dictionary<Type, Func<byte[], int, object>> Translators
        {
            get
            {
                if(_translators == null)
                {
                    _translators = new Dictionary<Type, Func<byte[], int, object>>
                    {
                       {
                            typeof(bool), (buffer, _ )=>
                            {
                                 return BitConverter.ToBoolean(buffer, 0);
                            }
                        },
                       {
                            typeof(byte), (buffer, index)=>
                            {
                                 return buffer[index];
                            }
                        },
                        {
                           typeof(short), (buffer, _) =>
                            {
                                var hton = buffer.Skip(0 * 2).Take(2).ToArray();
                                var temp = hton[1];
                                hton[1] = hton[0];
                                hton[0] = temp;
                                return BitConverter.ToInt16(hton, 0);     
                            }
                         },
                        {
                            typeof(int), (buffer,_) =>
                            {
                                var datas = new byte[] { buffer[2], buffer[3], buffer[0], buffer[1] };
                                return BitConverter.ToInt32(datas, 0);
                            }
                        },
                        {
                             typeof(float), (buffer, _) =>
                             {
                                return BitConverter.ToSingle(buffer, 0);
                             }
                        }
                    };
                    
                }
                return _translators;
            }
        }
        
        /// <summary>
        /// These single-value readers decode in host byte order at a byte offset;
        /// S7ByteTransformBase overrides TransInt16 and the short[] writer below.
        /// </summary>
        public virtual short TransInt16(byte[] buffer, int index) => BitConverter.ToInt16(buffer, index);
        public virtual ushort TransUInt16(byte[] buffer, int index) => BitConverter.ToUInt16(buffer, index);
        public virtual int TransInt32(byte[] buffer, int index) => BitConverter.ToInt32(buffer, index);
        public virtual uint TransUInt32(byte[] buffer, int index) => BitConverter.ToUInt32(buffer, index);
        public virtual float TransSingle(byte[] buffer, int index) => BitConverter.ToSingle(buffer, index);

        /// <summary>
        /// Places each short's BitConverter bytes back to back, so n values give 2n bytes in host
        /// order and an empty array gives an empty result.
        /// </summary>
        public virtual byte[] TransByte(short[] values)
        {
            byte[] bytes = new byte[values.Length * 2];
            for (int i = 0; i < values.Length; i++)
            {
                BitConverter.GetBytes(values[i]).CopyTo(bytes, i * 2);
            }
            return bytes;
        }


        /// <summary>
        /// 按字节序从index处的字节开始，每size个字节转换出一个值，共length个
        /// </summary>
        private T[] TransArray<T>(byte[] buffer, int index, int length, int size, Func<byte[], int, T> convert)
        {
            // Value i starts at byte index + i*size, so with index 4 and size 2 the fourth value
            // (i = 3) comes from bytes 10 and 11; if the buffer ends early the slice is short and
            // the converter throws.
            var values = new T[length];
            for (int i = 0; i < length; i++)
            {
                var bytes = buffer.Skip(index + i * size).Take(size).ToArray().Reorder(EndianType);
                // On little-endian hosts the reordered bytes are reversed before BitConverter
                // decodes them at offset 0.
                if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
                values[i] = convert(bytes, 0);
            }
            return values;
        }

        /// <summary>
        /// Skips index bytes, expands the rest into bits with GetBitArrayFromByteArray and keeps
        /// the first length of them; if fewer bits exist the result is simply shorter.
        /// </summary>
        [DataConvertTypeName("bool")]
        public bool[] TransBool(byte[] buffer, int index, int length) => buffer.Skip(index).ToArray().GetBitArrayFromByteArray().Take(length).ToArray();
        [DataConvertTypeName("int16")]
        public short[] TransInt16(byte[] buffer, int index, int length) => TransArray(buffer, index, length, 2, BitConverter.ToInt16);
        [DataConvertTypeName("uint16")]
        public ushort[] TransUInt16(byte[] buffer, int index, int length) => TransArray(buffer, index, length, 2, BitConverter.ToUInt16);
        [DataConvertTypeName("int32")]
        public int[] TransInt32(byte[] buffer, int index, int length) => TransArray(buffer, index, length, 4, BitConverter.ToInt32);
        [DataConvertTypeName("uint32")]
        public uint[] TransUInt32(byte[] buffer, int index, int length) => TransArray(buffer, index, length, 4, BitConverter.ToUInt32);
        [DataConvertTypeName("single")]
        public float[] TransSingle(byte[] buffer, int index, int length) => TransArray(buffer, index, length, 4, BitConverter.ToSingle);
        [DataConvertTypeName("double")]
        public double[] TransDouble(byte[] buffer, int index, int length) => TransArray(buffer, index, length, 8, BitConverter.ToDouble);

        /// <summary>
        /// 字节转换为字符串，IsStringReverseByteWord时每个字内的两个字节先交换
        /// </summary>
        public string TransString(byte[] buffer, Encoding encoding)
        {
            var bytes = IsStringReverseByteWord ? buffer.Reorder(EndianType.BADC) : buffer;
            // The whole buffer is decoded, so zero bytes added by StringBytes come back as '\0'
            // characters.
            return encoding.GetString(bytes);
        }

        public byte[] TransByte(short value) => TransByte(new[] { value });

        /// <summary>
        /// Wraps the single value in an array so it takes the same type lookup and byte-order path
        /// as the array overload.
        /// </summary>
        public byte[] AnalysyseAddresAdndGetBytes<T>(string address, T value) => AnalysyseAddresAdndGetBytes(address, new[] { value });

        /// <summary>
        /// 按地址对应的数据类型和字节序把值转换为字节
        /// </summary>
        public byte[] AnalysyseAddresAdndGetBytes<T>(string address, T[] values)
        {
            // The target type comes from the address and the first element only, so an empty array
            // throws IndexOutOfRangeException here, and every later element is converted to that
            // same type.
            var type = AnalysyseAddres(address, values[0]);
            var bytes = new List<byte>();
            foreach (var value in values)
            {
                // Strings bypass conversion. Any other value goes through Convert.ChangeType,
                // which throws when it cannot cast or the value does not fit: 70000 aimed at a
                // short address overflows. A bool is written as one byte, 0 or 1.
                object data = value is string ? value : Convert.ChangeType(value, type);
                bytes.AddRange(data switch
                {
                    bool b => new[] { (byte)(b ? 1 : 0) },
                    byte b => new[] { b },
                    short v => v.GetByteArrayFromShort(EndianType),
                    ushort v => v.GetByteArrayFromUShort(EndianType),
                    int v => v.GetByteArrayFromInt(EndianType),
                    uint v => v.GetByteArrayFromUInt(EndianType),
                    long v => v.GetByteArrayFromLong(EndianType),
                    ulong v => v.GetByteArrayFromULong(EndianType),
                    float v => v.GetByteArrayFromFloat(EndianType),
                    double v => v.GetByteArrayFromDouble(EndianType),
                    string v => StringBytes(v),
                    _ => throw Oops.Oh($"不支持的数据类型{type.Name}")
                });
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// 字符串按字补齐为偶数个字节，IsStringReverseByteWord时每个字内的两个字节交换
        /// </summary>
        private byte[] StringBytes(string value)
        {
            // The UTF-8 bytes get one trailing zero when their count is odd, so "ABC" becomes four
            // bytes and always fills whole words before the optional swap.
            var bytes = Encoding.UTF8.GetBytes(value);
            if (bytes.Length % 2 == 1) bytes = bytes.Append((byte)0).ToArray();
            return IsStringReverseByteWord ? bytes.Reorder(EndianType.BADC) : bytes;
        }

        /// <summary>
        /// The base type choice is the declared T, regardless of the address; S7ByteTransformBase
        /// overrides this to read the type letter of DB addresses.
        /// </summary>
        public virtual Type AnalysyseAddres<T>(string address, T value) 
        {
            return typeof(T);
        }

        /// <summary>
        /// The base version recognises no address form, so it leaves addressType null and returns
        /// false.
        /// </summary>
        public virtual bool AnalysyseAddresType(ref string address, out Type addressType)
        {
            addressType = null;
            return false;
        }
    }
}
