/*
 * Supplies readable messages for Modbus exception codes, keyed by the code number.
 */
using System.Collections.Generic;

namespace WellaVia.ModbusComs.ModbusUtil
{
    public class ModbusErrors
    {
        public static Dictionary<int, string> Errors
        {
            get {
                // A fresh dictionary is built on every read; codes 7 and 9 are absent, so indexing
                // with them throws KeyNotFoundException.
                return new Dictionary<int,string>()
                {
                  {1, "非法功能码"},
                  {2, "非法数据地址"},
                  {3, "非法数据值"},
                  {4, "从站设备故障"},
                  {5, "确认，从站需要一个耗时操作"},
                  {6, "从站忙"},
                  {8, "存储奇偶性差错"},
                  {10, "不可用网关路径"},
                  {11, "网关目标设备响应失败" }
                };
            }
        }

    }
}
