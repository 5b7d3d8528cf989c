/*
 * Contract for an OPC UA client session: anonymous connect to a discovery URL, batched reads and
 * writes of RequestNode lists, and disconnect. Results come back as PrirelinResult, and each batch
 * takes an optional callback.
 */
using WellaVia.Nodes;
using WellaVia.Utilities.Results;
using System;
using System.Collections.Generic;

namespace WellaVia.OpcComs
{
    /// <summary>
    /// OpcUa会话服务
    /// </summary>
    public interface IOpcUaService
    {
        /// <summary>
        /// 会话是否已经连接
        /// </summary>
        bool IsConnected { get; }

        PrirelinResult AnonymousConnect(string discoveryUrl, string sessionName, uint sessionTimeout = 3000);

        void DisConnect();

        PrirelinResult UARead(List<RequestNode> nodes, Action? inputCallback);

        PrirelinResult UAWrite(List<RequestNode> nodes, Action? inputCallback);
    }
}
