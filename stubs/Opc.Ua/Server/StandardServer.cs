// 替身：代替 OPC UA SDK 的 Opc.Ua.Server 服务器（StandardServer、会话管理、用户身份事件），只含本项目调用的成员。
// 服务器在第一个基地址的端口上只监听 127.0.0.1（环境变量 OPCUA_STANDIN_PORT 可另给端口），
// 以替身自己的协议（见 Wire.cs）回答会话的建立、读、写和浏览。
using System.Net;
using System.Net.Sockets;

namespace Opc.Ua.Server
{
    /// <summary>
    /// There is no secure channel and no ActivateSession step, unlike the SDK. A single
    /// CreateSession message checks the token type against the configured policies and raises
    /// ImpersonateUser, and Read, Write and Browse then run on that connection.
    /// </summary>
    public interface IServerInternal
    {
        SessionManager SessionManager { get; }
    }

    public delegate void ImpersonateEventHandler(Session session, ImpersonateEventArgs args);

    /// <summary>
    /// In the SDK a handler can also reject an identity through IdentityValidationError. This stub
    /// has only NewIdentity, so a handler must throw.
    /// </summary>
    public class ImpersonateEventArgs : EventArgs
    {
        public ImpersonateEventArgs(UserIdentityToken newIdentity) { NewIdentity = newIdentity; }

        public UserIdentityToken NewIdentity { get; }
    }

    /// <summary>服务器一侧的会话</summary>
    public class Session
    {
        internal Session(string sessionName) { SessionName = sessionName; }

        public string SessionName { get; }
    }

    public class SessionManager
    {
        public event ImpersonateEventHandler? ImpersonateUser;

        /// <summary>建立会话；ImpersonateUser 的处理者抛出异常即拒绝该身份</summary>
        internal Session CreateSession(string sessionName, UserIdentityToken identity)
        {
            Session session = new Session(sessionName);
            ImpersonateUser?.Invoke(session, new ImpersonateEventArgs(identity));
            return session;
        }
    }

    internal class ServerInternal : IServerInternal
    {
        private readonly List<string> _namespaceUris = new List<string> { "http://opcfoundation.org/UA/" };

        public ServerInternal(ApplicationConfiguration configuration) { _namespaceUris.Add(configuration.ApplicationUri); }

        public SessionManager SessionManager { get; } = new SessionManager();

        public ushort GetNamespaceIndex(string namespaceUri)
        {
            if (!_namespaceUris.Contains(namespaceUri))
                _namespaceUris.Add(namespaceUri);
            return (ushort)_namespaceUris.IndexOf(namespaceUri);
        }
    }

    public abstract class ServerBase
    {
        public CertificateValidator CertificateValidator { get; protected set; }

        internal abstract void Start(ApplicationConfiguration configuration);
    }

    public class StandardServer : ServerBase
    {
        private ServerInternal _server;
        private MasterNodeManager _nodeManager;
        private UserTokenPolicyCollection _userTokenPolicies;
        private TcpListener _listener;

        internal override void Start(ApplicationConfiguration configuration)
        {
            CertificateValidator = configuration.CertificateValidator ?? new CertificateValidator();
            string baseAddress = configuration.ServerConfiguration.BaseAddresses[0];
            _userTokenPolicies = GetUserTokenPolicies(configuration, new EndpointDescription { EndpointUrl = baseAddress });
            _server = new ServerInternal(configuration);
            _nodeManager = CreateMasterNodeManager(_server, configuration);
            _nodeManager.Startup();

            string? port = Environment.GetEnvironmentVariable("OPCUA_STANDIN_PORT");
            _listener = new TcpListener(IPAddress.Loopback, string.IsNullOrEmpty(port) ? new Uri(baseAddress).Port : int.Parse(port));
            _listener.Start();
            OnServerStarted(_server);
            Task.Run(AcceptClients);
        }

        protected virtual void OnServerStarted(IServerInternal server)
        {
        }

        public virtual UserTokenPolicyCollection GetUserTokenPolicies(ApplicationConfiguration configuration, EndpointDescription description)
        {
            return configuration.ServerConfiguration.UserTokenPolicies;
        }

        protected virtual MasterNodeManager CreateMasterNodeManager(IServerInternal server, ApplicationConfiguration configuration)
        {
            return new MasterNodeManager(server, configuration, "");
        }

        private async Task AcceptClients()
        {
            while (true)
            {
                TcpClient client = await _listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        }

        /// <summary>一个连接上先建会话，再逐条回答读、写、浏览，直到客户端断开</summary>
        private void Serve(TcpClient client)
        {
            using (client)
            {
                WireConnection connection = new WireConnection(client.GetStream());
                Session? session = null;
                try
                {
                    WireMessage? request;
                    while ((request = connection.Receive()) != null)
                    {
                        WireMessage reply = new WireMessage();
                        try
                        {
                            if (request.Op == "CreateSession")
                                session = _server.SessionManager.CreateSession(request.SessionName ?? "", GetIdentity(request));
                            else if (session == null)
                                throw ServiceResultException.Create(StatusCodes.Bad, "No session has been created.");
                            else if (request.Op == "Read")
                                reply.Items = request.Items.Select(item => Read(new NodeId(item.NodeId!))).ToList();
                            else if (request.Op == "Write")
                                reply.Items = request.Items.Select(Write).ToList();
                            else if (request.Op == "Browse")
                                reply.Items = Browse(new NodeId(request.Items[0].NodeId!));
                            else
                                throw ServiceResultException.Create(StatusCodes.Bad, "Unknown service {0}.", request.Op ?? "");
                        }
                        catch (Exception ex)
                        {
                            reply = new WireMessage { Status = (ex as ServiceResultException)?.StatusCode.Code ?? StatusCodes.Bad, Text = ex.Message };
                        }
                        connection.Send(reply);
                    }
                }
                catch (IOException)
                {
                    // 客户端断开
                }
            }
        }

        private UserIdentityToken GetIdentity(WireMessage request)
        {
            if (!_userTokenPolicies.Any(p => p.TokenType == request.TokenType))
                throw ServiceResultException.Create(StatusCodes.BadIdentityTokenInvalid, "User token type {0} is not allowed.", request.TokenType);
            if (request.TokenType == UserTokenType.UserName)
                return new UserNameIdentityToken { UserName = request.UserName!, DecryptedPassword = request.Password! };
            if (request.TokenType == UserTokenType.Anonymous)
                return new AnonymousIdentityToken();
            throw ServiceResultException.Create(StatusCodes.BadIdentityTokenInvalid, "User token type {0} is not supported.", request.TokenType);
        }

        /// <summary>读变量的值；状态为 Bad 的变量不带值</summary>
        private WireItem Read(NodeId nodeId)
        {
            NodeState? node = _nodeManager.Find(nodeId);
            if (node is not BaseDataVariableState variable)
                return new WireItem { Status = node == null ? StatusCodes.BadNodeIdUnknown : StatusCodes.BadAttributeIdInvalid };
            StatusCode status = variable.StatusCode;
            WireItem item = StatusCode.IsBad(status) ? new WireItem() : WireItem.Of(null, variable.Value);
            item.Status = status.Code;
            return item;
        }

        private WireItem Write(WireItem item)
        {
            NodeState? node = _nodeManager.Find(new NodeId(item.NodeId!));
            if (node is not BaseDataVariableState variable)
                return new WireItem { Status = node == null ? StatusCodes.BadNodeIdUnknown : StatusCodes.BadAttributeIdInvalid };
            // AccessLevel, UserAccessLevel and DataType are not checked, so any variable takes any
            // written value, whereas the SDK answers BadNotWritable or BadTypeMismatch. The item's
            // own status is ignored.
            variable.Value = item.GetValue();
            variable.StatusCode = StatusCodes.Good;
            variable.Timestamp = DateTime.Now;
            return new WireItem { Status = StatusCodes.Good };
        }

        private List<WireItem> Browse(NodeId nodeId)
        {
            // Every forward target and child is returned whatever its reference type, whereas the
            // SDK filters by the requested reference type and direction.
            IEnumerable<NodeState> targets = _nodeManager.Browse(nodeId)
                ?? throw ServiceResultException.Create(StatusCodes.BadNodeIdUnknown, "Node {0} is unknown.", nodeId);
            return targets.Select(n => new WireItem { NodeId = n.NodeId.ToString(), BrowseName = n.BrowseName.Name, DisplayName = n.DisplayName.Text }).ToList();
        }
    }
}
