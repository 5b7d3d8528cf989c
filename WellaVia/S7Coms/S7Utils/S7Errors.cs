/*
 * Looks up the Chinese message for an S7 data item return code; 255 means success, and each other
 * listed code names a failure.
 */
using System.Collections.Generic;

namespace WellaVia.S7Coms.S7Utils
{
    public class S7Errors
    {
        public S7Errors() { }

        public static Dictionary<byte, string> DataItemCode = new Dictionary<byte, string>()
        {
            {255, "请求成功" },
            {1,   "硬件错误" },
            {3,   "对象不允许访问" },
            {5,   "地址越界，所需的地址超出此PLC的极限" },
            {6,   "请求的数据类型与存储类型不一致" },
            {7,   "日期类型不一致" },
            {10,  "对象不存在" },
        };

    }
}
