using WellaVia.Utilities.Results;
using System;
using System.Collections.Generic;
using System.Net;

namespace WellaVia.Cores
{
    /// <summary>
    /// 通讯载体的接口
    /// </summary>
    public interface ICommUnit
    {
        /// <summary>
        /// 读取设备时，建立连接的等待时间（毫秒）
        /// </summary>
        public int ConnectTimeout { get; set; }

        /// <summary>
        /// 打开连接通道
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        PrirelinResult<bool> Open(int timeout);

        /// <summary>
        /// 关闭连接通道
        /// </summary>
        /// <returns></returns>
        void Close();

        /// <summary>
        /// 发送和接收数据
        /// </summary>
        /// <param name="req"></param>
        /// <param name="receiveLen"></param>
        /// <param name="errorLen"></param>
        /// <returns></returns>
        PrirelinResult<byte> SendAndReceive(List<byte> req, int receiveLen = 1024,int errorLen=0);


        /// <summary>
        /// 异步发送数据
        /// </summary>
        /// <param name="reqBytes"></param>
        /// <param name="callback"></param>
        void SendAsync(List<byte> reqBytes, Action<PrirelinResult<byte>> callback);

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        PrirelinResult SendMsgc(byte[] bytes, int timeout = 1500);

        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="timeout"></param>
        /// <param name="bytesLen"></param>
        /// <returns></returns>
        PrirelinResult<byte> ReceiveMsg(int timeout = 2000, int bytesLen = 1024);


        /// <summary>
        /// 是否连接
        /// </summary>
        bool IsConnected { get; }


        /// <summary>
        /// 本地的连接节点信息
        /// </summary>
        EndPoint LocalEndPoint { get; }
    }
}
