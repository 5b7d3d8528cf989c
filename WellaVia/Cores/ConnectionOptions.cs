/*
 * Connection settings for any supported protocol: endpoint, timeouts, and protocol-specific fields
 * such as slave id, byte order, address offset, string reversal, rack, slot and MC PLC type.
 */
using WellaVia.McComs;
using WellaVia.Utilities.ComTypes;

namespace WellaVia.Cores
{
    /// <summary>
    /// 设备的连接配置选项
    /// </summary>
    public class ConnectionOptions
    {
        public ConnectionOptions() { }

        /// <summary>
        /// The other options keep their defaults: 3000 ms to connect, 2000 ms to read, slave id 1,
        /// and zero or false for the rest.
        /// </summary>
        public ConnectionOptions(string ip, int port, string plcName)
        {
            Ip = ip;
            Port = port;
            PlcName = plcName;
        }

        public string Ip { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// 建立连接的等待时间（毫秒）
        /// </summary>
        public int ConnectTimeout { get; set; } = 3000;
        /// <summary>
        /// 接收数据的超时时间（毫秒）
        /// </summary>
        public int ReadTimeout { get; set; } = 2000;
        /// <summary>
        /// A byte, so only values from 0 to 255 fit.
        /// </summary>
        public byte SlaveId { get; set; } = 1;
        public EndianType EndianType { get; set; }
        /// <summary>
        /// 首地址的偏移
        /// </summary>
        public int FirstAddress { get; set; }
        public bool StringReverse { get; set; }
        public string PlcName { get; set; }
        public int Rack { get; set; }
        public int Slot { get; set; }
        public bool IsOptimized { get; set; }
        /// <summary>
        /// 三菱MC协议的PLC类型
        /// </summary>
        public McPLCType PlcType { get; set; }
        /// <summary>
        /// 会话名称
        /// </summary>
        public string? OptionName { get; set; }
    }
}
