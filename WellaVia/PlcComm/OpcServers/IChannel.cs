/*
 * Members for configuring from a property list, connecting, reading an untyped value by address
 * text, and disconnecting.
 */
using System.Collections.Generic;

namespace PlcComm.OpcServers
{
    /// <summary>
    /// 协议通道：NodeManager 按协议名找到实现类，逐个变量连接、读取、断开
    /// </summary>
    internal interface IChannel
    {
        void Connect();

        void Disconnect();

        object Read(string address);

        void SetProperties(List<PropertyModel> properties);
    }
}
