// 替身：代替 OPC UA SDK 的 Opc.Ua.Client（会话、浏览器、端点选择），只含本项目调用的成员。
// 会话连到端点地址的主机和端口，以替身自己的协议（见 Wire.cs）读、写、浏览。
using System.Net.Sockets;

namespace Opc.Ua.Client
{
    public class Session : IDisposable
    {
        private readonly TcpClient _client;
        private readonly WireConnection _connection;
        private readonly object _lock = new object();
        private bool _closed;

        private Session(TcpClient client, string sessionName)
        {
            _client = client;
            _connection = new WireConnection(client.GetStream());
            SessionName = sessionName;
        }

        public bool Connected => !_closed && _client.Connected;

        public string SessionName { get; }

        /// <summary>连接端点并以所给身份建立会话；服务器拒绝时抛出 ServiceResultException</summary>
        public static async Task<Session> Create(ApplicationConfiguration configuration, ConfiguredEndpoint endpoint, bool updateBeforeConnect,
            string sessionName, uint sessionTimeout, IUserIdentity identity, IList<string> preferredLocales)
        {
            Uri url = new Uri(endpoint.Description.EndpointUrl);
            TcpClient client = new TcpClient();
            try
            {
                await client.ConnectAsync(url.Host, url.Port);
                // sessionTimeout becomes the socket's read timeout here, while in the SDK it is
                // how long the server keeps an idle session; configuration, updateBeforeConnect
                // and preferredLocales are ignored.
                client.ReceiveTimeout = (int)sessionTimeout;
                Session session = new Session(client, sessionName);
                UserIdentityToken token = (identity ?? new UserIdentity()).GetIdentityToken();
                session.Call(new WireMessage
                {
                    Op = "CreateSession",
                    SessionName = sessionName,
                    TokenType = token is UserNameIdentityToken ? UserTokenType.UserName : UserTokenType.Anonymous,
                    UserName = (token as UserNameIdentityToken)?.UserName,
                    Password = (token as UserNameIdentityToken)?.DecryptedPassword
                });
                return session;
            }
            catch
            {
                client.Dispose();
                throw;
            }
        }

        /// <summary>
        /// maxAge and timestampsToReturn are ignored, and no timestamps or diagnostics come back,
        /// while the SDK passes both to the server.
        /// </summary>
        public ResponseHeader Read(RequestHeader requestHeader, double maxAge, TimestampsToReturn timestampsToReturn, ReadValueIdCollection nodesToRead,
            out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            WireMessage request = new WireMessage { Op = "Read" };
            foreach (ReadValueId node in nodesToRead)
                request.Items.Add(new WireItem { NodeId = node.NodeId.ToString() });
            WireMessage reply = Call(request);
            results = new DataValueCollection();
            foreach (WireItem item in reply.Items)
                results.Add(new DataValue { Value = item.GetValue(), StatusCode = item.Status });
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader { ServiceResult = reply.Status };
        }

        public IAsyncResult BeginRead(RequestHeader requestHeader, double maxAge, TimestampsToReturn timestampsToReturn, ReadValueIdCollection nodesToRead,
            AsyncCallback callback, object asyncState)
        {
            var task = Task.Factory.StartNew(_ =>
            {
                ResponseHeader header = Read(requestHeader, maxAge, timestampsToReturn, nodesToRead, out DataValueCollection results, out DiagnosticInfoCollection infos);
                return (header, results, infos);
            }, asyncState);
            if (callback != null)
                task.ContinueWith(t => callback(t));
            return task;
        }

        public ResponseHeader EndRead(IAsyncResult result, out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            var (header, values, infos) = ((Task<(ResponseHeader, DataValueCollection, DiagnosticInfoCollection)>)result).GetAwaiter().GetResult();
            results = values;
            diagnosticInfos = infos;
            return header;
        }

        public ResponseHeader Write(RequestHeader requestHeader, WriteValueCollection nodesToWrite,
            out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            WireMessage request = new WireMessage { Op = "Write" };
            foreach (WriteValue node in nodesToWrite)
                request.Items.Add(WireItem.Of(node.NodeId.ToString(), node.Value.Value));
            WireMessage reply = Call(request);
            results = new StatusCodeCollection();
            foreach (WireItem item in reply.Items)
                results.Add(item.Status);
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader { ServiceResult = reply.Status };
        }

        internal ReferenceDescriptionCollection Browse(NodeId nodeId)
        {
            WireMessage request = new WireMessage { Op = "Browse" };
            request.Items.Add(new WireItem { NodeId = nodeId.ToString() });
            WireMessage reply = Call(request);
            ReferenceDescriptionCollection references = new ReferenceDescriptionCollection();
            foreach (WireItem item in reply.Items)
            {
                NodeId target = new NodeId(item.NodeId!);
                references.Add(new ReferenceDescription
                {
                    NodeId = target,
                    BrowseName = new QualifiedName(item.BrowseName!, target.NamespaceIndex),
                    DisplayName = item.DisplayName!
                });
            }
            return references;
        }

        public void Close()
        {
            // Only closes the socket; the SDK's Close first asks the server to close the session.
            _closed = true;
            _client.Close();
        }

        public void Dispose() => Close();

        /// <summary>发一条请求、等它的应答；服务失败时抛出 ServiceResultException</summary>
        private WireMessage Call(WireMessage request)
        {
            lock (_lock)
            {
                _connection.Send(request);
                WireMessage reply = _connection.Receive()
                    ?? throw ServiceResultException.Create(StatusCodes.Bad, "The server closed the connection.");
                if (StatusCode.IsBad(reply.Status))
                    throw new ServiceResultException(reply.Status, reply.Text ?? "");
                return reply;
            }
        }
    }

    public class Browser
    {
        private readonly Session _session;

        public Browser(Session session) { _session = session; }

        /// <summary>列出节点的正向引用所指的节点</summary>
        public ReferenceDescriptionCollection Browse(NodeId nodeId) => _session.Browse(nodeId);
    }

    public static class CoreClientUtils
    {
        /// <summary>替身没有发现服务，也没有安全通道：端点就是所给的地址</summary>
        public static EndpointDescription SelectEndpoint(string discoveryUrl, bool useSecurity) => new EndpointDescription { EndpointUrl = discoveryUrl };
    }
}
