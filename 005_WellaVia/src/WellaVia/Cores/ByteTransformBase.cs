using WellaVia.S7Coms.S7Utils;
using WellaVia.Utilities.ComTypes;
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
    public class ByteTransformBase
    {
        public bool IsStringReverse { get; set; }

        public byte Offset { get; set; }

        public EndianType EndianType { get; set; }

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
                    var trans = Transs.FirstOrDefault(pre => pre.Key == att[0].DataType);
                    if (trans.Value == null)
                    {
                        result.IsSuccess = false;
                        result.Message = $"传入双字节数据不足4个字节，转换布尔量失败 Reality:{att[0].T.ToTypeName()}";
                        return result;
                    }
                    var content = vs.Skip((int)att[0].Offset).Take(att[0].DataType.DataTypeLength()).ToArray();
                    var operation = trans.Value.Invoke(content, 0);           
                    prop.SetValue(model, operation);
                }
                
                
            }

            return result;
        }

        private Dictionary<Type, Func<byte[], int, object>> _trans = null;
        public Dictionary<Type, Func<byte[], int, object>> Transs
        {
            get
            {
                if(_trans == null)
                {
                    _trans = new Dictionary<Type, Func<byte[], int, object>>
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
                return _trans;
            }
        }
        
        public virtual short TransInt16(byte[] buffer, int index) => BitConverter.ToInt16(buffer, index);
        public virtual ushort TransUInt16(byte[] buffer, int index) => BitConverter.ToUInt16(buffer, index);
        public virtual int TransInt32(byte[] buffer, int index) => BitConverter.ToInt32(buffer, index);
        public virtual uint TransUInt32(byte[] buffer, int index) => BitConverter.ToUInt32(buffer, index);
        public virtual float TransSingle(byte[] buffer, int index) => BitConverter.ToSingle(buffer, index);

        public virtual byte[] TransByte(short[] values)
        {
            byte[] bytes = new byte[values.Length * 2];
            for (int i = 0; i < values.Length; i++)
            {
                BitConverter.GetBytes(values[i]).CopyTo(bytes, i * 2);
            }
            return bytes;
        }


        public virtual Type AnalysyseAddres<T>(string address, T value) 
        {
            return typeof(T);
        }

        public virtual bool AnalysyseAddresType(ref string address, out Type addressType)
        {
            addressType = null;
            return false;
        }
    }
}
