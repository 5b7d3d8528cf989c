using WellaVia.Utilities.Results;

namespace WellaVia.Cores
{
    /// <summary>
    /// 通讯所必须的协议基本方法的抽象
    /// </summary>
    public interface ICommDevice
    {
        /// <summary>
        /// 设备的连接配置选项
        /// </summary>
        public ConnectionOptions Options { get; }

        /// <summary>
        /// 开始帧设备的连接
        /// </summary>
        /// <param name="connectionOptions"></param>
        public PrirelinResult Connect(ConnectionOptions connectionOptions);


        /// <summary>
        /// 关闭连接
        /// </summary>
        public void Disconnect();

        /// <summary>
        /// 当前连接状态
        /// </summary>
        public bool IsConnected { get; }

        /// <summary>
        /// 发送命令
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="timeout"></param>
        public PrirelinResult SendMsgc(byte[] bytes , int timeout = 1500);

        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="timeout"></param>
        /// <param name="bytesLen"></param>
        /// <returns></returns>
        public PrirelinResult<byte> ReceiveMsg( int timeout = 2000,  int bytesLen = 1024);
        
    }
}
