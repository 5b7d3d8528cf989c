using System.Collections.Generic;

namespace WellaVia.S7Coms.S7Utils
{
    public class S7Errors
    {
        public S7Errors() { }

        public static Dictionary<byte, string> DataItemCode = new Dictionary<byte, string>()
        {
            {(byte)255, "请求成功" },
            {(byte)1,   "硬件错误" },
            {(byte)3,   "对象不允许访问" },
            {(byte)5,   "地址越界，所需的地址超出此PLC的极限" },
            {(byte)6,   "请求的数据类型与存储类型不一致" },
            {(byte)7,   "日期类型不一致" },
            {(byte)10,  "对象不存在" },
        };

    }
}
