/*
 * Holds one OPC UA client session and runs connection, read, write and browse operations on it.
 * Each of the three connect methods first closes any existing session, then builds an
 * ApplicationConfiguration, picks an endpoint from the discovery URL and stores the new session in
 * _session, which every other method checks before use. UARead, UAWrite and DisConnect hold
 * _interactiveLock, so a synchronous read or write cannot overlap a close; UAReadAsync and
 * BrowseNodes do not take it. Requests are lists of RequestNode whose fields are filled in place.
 */
using WellaVia.Nodes;
using WellaVia.S7Coms.S7Utils;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Extensions;
using WellaVia.Utilities.Locks;
using WellaVia.Utilities.Results;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace WellaVia.OpcComs
{
    /// <summary>
    /// OpcUa通信交互
    /// </summary>
    public class OpcUaService : IOpcUaService
    {
        /// <summary>
        /// Opc异步会话
        /// </summary>
        private Opc.Ua.Client.Session? _session = null;

        /// <summary>
        /// 默认的通信的锁服务
        /// </summary>
        protected readonly SimpleHybirdLock _interactiveLock;
        /// <summary>
        /// 设备是否已经连接
        /// </summary>
        public bool IsConnected => _session is not null && _session.Connected;

        /// <summary>
        /// Only the lock is created here; _session stays null, and IsConnected false, until a
        /// connect method succeeds.
        /// </summary>
        public OpcUaService()
        {
            _interactiveLock = new SimpleHybirdLock();
        }

        /// <summary>
        /// A blocking anonymous connect that reports every failure, including exceptions, through
        /// the returned result rather than throwing.
        /// </summary>
        public PrirelinResult AnonymousConnect(string discoveryUrl, string sessionName, uint sessionTimeout = 3000)
        {
            PrirelinResult Result = new PrirelinResult();
            try
            {
                // DisConnect takes the lock and drops the old session first, so a failed connect
                // leaves the service disconnected rather than on the previous session.
                DisConnect(); //先关闭之前的会话
                // 配置ApplicationConfiguration
                Opc.Ua.ApplicationConfiguration configuration = new()
                {
                    ClientConfiguration = new Opc.Ua.ClientConfiguration
                    {
                        DefaultSessionTimeout = -1,
                        MinSubscriptionLifetime = -1,
                    }
                };
                //选择OPC端点
                var selectedEndpoint = Opc.Ua.Client.CoreClientUtils.SelectEndpoint(discoveryUrl, useSecurity: false);
                //设置端点URL
                selectedEndpoint.EndpointUrl = discoveryUrl;
                // SelectEndpoint was asked for an endpoint without message security, and its URL
                // was then overwritten with discoveryUrl, so the session connects to the address
                // the caller gave even if the server describes itself under another host name.
                Opc.Ua.ConfiguredEndpoint endpoint = new Opc.Ua.ConfiguredEndpoint(null, selectedEndpoint, null);
                bool updateBeforeConnect = false; //是否在连接之前更新服务器信息

                // The user identity to use when creating the session
                // this is null or empty, a anonymous identity will be created in the Session constructor
                Opc.Ua.IUserIdentity identity = new Opc.Ua.UserIdentity();

                IList<string> preferredLocales = new List<string>();

                // A sessionTimeout of 0 is replaced with 3000 ms; any other value, such as the
                // 10000 that OpcUaCommService passes, is used as given.
                var task = Opc.Ua.Client.Session.Create(
                                   configuration: configuration,
                                   endpoint: endpoint,
                                   updateBeforeConnect: updateBeforeConnect,
                                   sessionName: sessionName,
                                   sessionTimeout: sessionTimeout == 0 ? 3000 : sessionTimeout,
                                   identity: identity,
                                   preferredLocales: preferredLocales);
                  // GetAwaiter().GetResult() blocks on the task and rethrows the original
                  // exception, not an AggregateException, so the catch below reports the library's
                  // own message.
                  _session = task.GetAwaiter().GetResult();


                // Success needs both a session object and a live connection; a session that was
                // created but is not connected is still kept in _session.
                if (_session != null && _session.Connected)
                {
                    Result.IsSuccess = true;
                    Result.Message = "Connected OK";
                }
                else
                {
                    Result.IsSuccess = false;
                    Result.Message = "Connected failed";
                }
            }
            catch (Exception ex)
            {
                Result.IsSuccess = false;
                Result.Message = ex.Message;
            }
            return Result;
        }
        /// <summary>
        /// Connects with a username and password. Unlike AnonymousConnect it has no try/catch, so
        /// failures reach the awaiting caller. It returns the created session, which is also stored
        /// in _session, and passes sessionTimeout unchanged, 0 included.
        /// </summary>
        public async Task<Opc.Ua.Client.Session> UserNameConnectAsync(string userName, string pwd, string discoveryUrl, string sessionName, uint sessionTimeout)
        {
            DisConnect(); //先关闭之前的会话
            // Setup a certificate validator; untrusted certificates are rejected
            Opc.Ua.CertificateValidator certificateValidator = new Opc.Ua.CertificateValidator();
            var securityConfiguration = new Opc.Ua.SecurityConfiguration
            {
                // Reject SHA1 signed certificates, which are deprecated as of 4/2014.
                RejectSHA1SignedCertificates = true
            };
            // The validator gets the SHA1-rejecting security settings before it is attached to the
            // application configuration below.
            certificateValidator.Update(securityConfiguration);

            // Update the (global) application configuration to make usage of the new certificate validator
            // Define some basic configuration parameters for the user certificate
            var configuration = new Opc.Ua.ApplicationConfiguration
            {
                CertificateValidator = certificateValidator,
                ClientConfiguration = new Opc.Ua.ClientConfiguration
                {
                    DefaultSessionTimeout = -1,
                    MinSubscriptionLifetime = -1,
                }
            };
            //选择带消息安全的OPC端点，用户名和密码不以明文传送
            var selectedEndpoint = Opc.Ua.Client.CoreClientUtils.SelectEndpoint(discoveryUrl, useSecurity: true);
            
            Opc.Ua.ConfiguredEndpoint endpoint = new Opc.Ua.ConfiguredEndpoint(null, selectedEndpoint, null);
            bool updateBeforeConnect = false; //是否在连接之前更新服务器信息

            // The user identity to use when creating the session
            // this is null or empty, a anonymous identity will be created in the Session constructor
            Opc.Ua.IUserIdentity identity = new Opc.Ua.UserIdentity(userName: userName, password: pwd);
           
            IList<string> preferredLocales = new List<string>();
            // The credentials travel in a UserIdentity token, and the new session replaces the one
            // closed at the start.
            return _session = await Opc.Ua.Client.Session.Create(
                                configuration: configuration,
                                endpoint: endpoint,
                                updateBeforeConnect: updateBeforeConnect,
                                sessionName: sessionName,
                                sessionTimeout: sessionTimeout,
                                identity: identity,
                                preferredLocales: preferredLocales);
                            
        }

        /// <summary>
        /// Connects with an application instance certificate plus a username and password. The
        /// steps must run in this order: build the configuration, validate it as a client, check
        /// the instance certificate, then select the endpoint and create the session. Like
        /// UserNameConnectAsync, it lets exceptions reach the caller.
        /// </summary>
        public async Task<Opc.Ua.Client.Session> CertificateConnectAsync(string userName, string pwd, string appName, string appHost, string discoveryUrl, string sessionName, uint sessionTimeout)
        {
            DisConnect(); //先关闭之前的会话
            // Setup a certificate validator
            // Define the UA Client application
            Opc.Ua.ApplicationConfiguration configuration = new Opc.Ua.ApplicationConfiguration();
            configuration.ClientConfiguration = new Opc.Ua.ClientConfiguration();
            // untrusted certificates are rejected
            Opc.Ua.CertificateValidator certificateValidator = new Opc.Ua.CertificateValidator();
            configuration.CertificateValidator = certificateValidator;

            // The application name and config file names
            configuration.ApplicationName = appName;
            // ApplicationUri is built as urn:host:name, so appHost "line1" and appName "Reader"
            // give "urn:line1:Reader".
            configuration.ApplicationUri = "urn:" + appHost + ":" + appName;

            // Define a simple SecurityConfiguration, since the user certificate is not related to server secury this could be skipped
            var securityConfiguration = new Opc.Ua.SecurityConfiguration
            {
                // Reject SHA1 signed certificates, which are deprecated as of 4/2014.
                RejectSHA1SignedCertificates = true,
                MinimumCertificateKeySize = 2048,
                ApplicationCertificate = new Opc.Ua.CertificateIdentifier
                {
                    StoreType = "X509Store",
                    StorePath = "CurrentUser\\" + appName,
                    SubjectName = appName
                }
            };

            // The application certificate is looked up in the current user's X509 store, under a
            // store path and subject name both derived from appName, and keys below 2048 bits are
            // refused.
            configuration.SecurityConfiguration = securityConfiguration;

            // Validate must see the complete configuration, including the security section just
            // assigned, before the application instance is built from it.
            await configuration.Validate(Opc.Ua.ApplicationType.Client);
            var application = new Opc.Ua.Configuration.ApplicationInstance
            {
                ApplicationConfiguration = configuration
            };
            // Called with silent set to false and a 2048-bit minimum key size, before any endpoint
            // is contacted.
            await application.CheckApplicationInstanceCertificate(false, 2048);
            // create a session based on a URL and a security configuration
            var selectedEndpoint = Opc.Ua.Client.CoreClientUtils.SelectEndpoint(discoveryUrl, useSecurity: true);
            Opc.Ua.ConfiguredEndpoint endpoint = new Opc.Ua.ConfiguredEndpoint(null, selectedEndpoint, null);
            bool updateBeforeConnect = false; //是否在连接之前更新服务器信息

            // The user identity to use when creating the session
            // this is null or empty, a anonymous identity will be created in the Session constructor
            Opc.Ua.IUserIdentity identity = new Opc.Ua.UserIdentity(userName: userName, password: pwd);

            IList<string> preferredLocales = new List<string>();
            return _session = await Opc.Ua.Client.Session.Create(
                                configuration: configuration,
                                endpoint: endpoint,
                                updateBeforeConnect: updateBeforeConnect,
                                sessionName: sessionName,
                                sessionTimeout: sessionTimeout,
                                identity: identity,
                                preferredLocales: preferredLocales);

        }

        /// <summary>
        /// Synchronous batch read. Every node's ReadVarValue is cleared first, and nodes with an
        /// empty address stay in the list but are not sent, so a skipped node ends with an empty
        /// string. The callback, when given, runs after a bad response and after a good one, but
        /// not on the early returns or on an exception. IsDataTypeByAddress is set only on success.
        /// </summary>
        public PrirelinResult UARead(List<RequestNode> nodes, Action? inputCallback)
        {
            PrirelinResult Result = new PrirelinResult();
            try
            {
                // Entering inside the try lets the finally release the lock on every path,
                // including the early returns below.
                _interactiveLock.Enter();
                //判断会话状态
                if (_session == null || !_session.Connected)
                {
                    Result.IsSuccess = false;
                    Result.Message = $"OpcUa Session is not created";
                    return Result;
                }
                //判断节点状态
                if (nodes == null || nodes.Count == 0)
                {
                    Result.IsSuccess = false;
                    Result.Message = "OpcUs nodes is zero";
                    return Result;
                }
                Opc.Ua.ReadValueIdCollection readScope = new Opc.Ua.ReadValueIdCollection(); // 打包的读取
                foreach (RequestNode node in nodes)
                {
                    node.ReadVarValue = string.Empty;
                    if (!string.IsNullOrEmpty(node.NodeAddress))
                    {
                        // Addresses are trimmed and converted implicitly to a NodeId; a string the
                        // conversion rejects throws and ends in the catch.
                        string address = node.NodeAddress.Trim();
                        //_session.ReadValue(nodeId) 是一个opcua的常规读取
                        readScope.Add(new Opc.Ua.ReadValueId() { NodeId = address, AttributeId = Opc.Ua.Attributes.Value });
                    }
                }

                //使用节点服务器的请求头
                Opc.Ua.RequestHeader requestHeader = new Opc.Ua.RequestHeader();
                //OPC读取
                Opc.Ua.ResponseHeader response = _session.Read(
                    requestHeader, //节点的 请求头
                    0, //相对距离 || 差异时间                                           
                    Opc.Ua.TimestampsToReturn.Both, //默认返回2侧时间
                    readScope,   //Array<new Opc.Ua.ReadValueId() { NodeId = nodeId, AttributeId = Opc.Ua.Attributes.Value }>
                    out Opc.Ua.DataValueCollection results,
                    out Opc.Ua.DiagnosticInfoCollection diagnosticInfos);

                //成功不会 != null  where response .ServiceResult ==  null 代表无错误
                if (response == null || !Opc.Ua.StatusCode.IsGood(response.ServiceResult))
                {
                    if (inputCallback != null) inputCallback();
                    Result.IsSuccess = false;
                    Result.Message = $"OpcUa[{_session.SessionName}] => Read value result is bad";
                    return Result;
                }
                //给节点赋值，地址为空的节点没有读取，不占结果
                for (int i = 0, j = 0; i < nodes.Count; i++)
                {
                    // i walks all nodes and j only the ones sent, which keeps each result paired
                    // with its node. For nodes [A, "", B], results[0] goes to A and results[1] to
                    // B, while the middle node keeps its empty string and its previous
                    // ReadVarType.
                    if (string.IsNullOrEmpty(nodes[i].NodeAddress)) continue;
                    //给节点赋值
                    nodes[i].ReadVarValue = results[j].Value;  
                    // The Variant's BuiltInType is mapped to DeviceValueTypeEnum, which
                    // OpcUaCommService.Read later uses to choose a CLR type.
                    Opc.Ua.BuiltInType builtInType = results[j++].WrappedValue.TypeInfo.BuiltInType;
                    nodes[i].ReadVarType = TypeConverter(builtInType);
                }
               
                //添加完成标记
                if (inputCallback != null) inputCallback();
                Result.IsSuccess = true;
                Result.Message = "Read Ok";
                Result.IsDataTypeByAddress = true;
                return Result;
            }
            catch (Exception ex)
            {
                // Exceptions from NodeId conversion or from the service call become a failed
                // result carrying the exception text.
                Result.IsSuccess = false;
                Result.Message = ex.Message;
                return Result;
            }
            finally
            {
                _interactiveLock.Leave();
            }
        }

        /// <summary>
        /// Boolean, the signed and unsigned integer types, Float, Double, String and DateTime each
        /// map to their enum member; every other case, and the default, leave the value at None.
        /// </summary>
        private DeviceValueTypeEnum TypeConverter(Opc.Ua.BuiltInType builtInType)
        {
            DeviceValueTypeEnum enumValue = DeviceValueTypeEnum.None;
            switch (builtInType)
            {
                case Opc.Ua.BuiltInType.Boolean:
                    enumValue = DeviceValueTypeEnum.@bool;
                    break;
                case Opc.Ua.BuiltInType.SByte:
                    enumValue = DeviceValueTypeEnum.@sbyte;
                    break;
                case Opc.Ua.BuiltInType.Byte:
                    enumValue = DeviceValueTypeEnum.@byte;
                    break;
                case Opc.Ua.BuiltInType.Int16:
                    enumValue = DeviceValueTypeEnum.@short;
                    break;
                case Opc.Ua.BuiltInType.UInt16:
                    enumValue = DeviceValueTypeEnum.@ushort;
                    break;
                case Opc.Ua.BuiltInType.Int32:
                    enumValue = DeviceValueTypeEnum.@int;
                    break;
                case Opc.Ua.BuiltInType.UInt32:
                    enumValue = DeviceValueTypeEnum.@uint;
                    break;
                case Opc.Ua.BuiltInType.Int64:
                    enumValue = DeviceValueTypeEnum.@long;
                    break;
                case Opc.Ua.BuiltInType.UInt64:
                    enumValue = DeviceValueTypeEnum.@ulong;
                    break;
                case Opc.Ua.BuiltInType.Float:
                    enumValue = DeviceValueTypeEnum.@float;
                    break;
                case Opc.Ua.BuiltInType.Double:
                    enumValue = DeviceValueTypeEnum.@double;
                    break;
                case Opc.Ua.BuiltInType.String:
                    enumValue = DeviceValueTypeEnum.@string;
                    break;
                case Opc.Ua.BuiltInType.DateTime:
                    enumValue = DeviceValueTypeEnum.datetime;
                    break;
                case Opc.Ua.BuiltInType.Null:
                    break;
                case Opc.Ua.BuiltInType.Guid:
                    break;
                case Opc.Ua.BuiltInType.ByteString:
                    break;
                case Opc.Ua.BuiltInType.XmlElement:
                    break;
                case Opc.Ua.BuiltInType.NodeId:
                    break;
                case Opc.Ua.BuiltInType.ExpandedNodeId:
                    break;
                case Opc.Ua.BuiltInType.StatusCode:
                    break;
                case Opc.Ua.BuiltInType.QualifiedName:
                    break;
                case Opc.Ua.BuiltInType.LocalizedText:
                    break;
                case Opc.Ua.BuiltInType.ExtensionObject:
                    break;
                case Opc.Ua.BuiltInType.DataValue:
                    break;
                case Opc.Ua.BuiltInType.Variant:
                    break;
                case Opc.Ua.BuiltInType.DiagnosticInfo:
                    break;
                case Opc.Ua.BuiltInType.Number:
                    break;
                case Opc.Ua.BuiltInType.Integer:
                    break;
                case Opc.Ua.BuiltInType.UInteger:
                    break;
                case Opc.Ua.BuiltInType.Enumeration:
                    break;
                default:
                    break;
            };
            return enumValue;
        }

        /// <summary>
        /// Reads through BeginRead with a completion callback, then blocks until that callback has
        /// finished. Unlike UARead it takes no lock and sends every node, and it sets only
        /// ReadVarValue, leaving ReadVarType as it was.
        /// </summary>
        public PrirelinResult UAReadAsync(List<RequestNode> nodes, Action inputCallback)
        {
            PrirelinResult Result = new PrirelinResult();
           
            try
            {
                //判断会话状态
                if (this._session == null || !this._session.Connected)
                {
                    Result.IsSuccess = false;
                    Result.Message = $"OpcUa Session is not created";
                    return Result;
                }
                //判断节点状态
                if (nodes == null || nodes.Count == 0)
                {
                    Result.IsSuccess = false;
                    Result.Message = "OpcUs nodes is zero";
                    return Result;
                }
                //使用节点服务器的请求头
                Opc.Ua.RequestHeader _requestHeader = new Opc.Ua.RequestHeader();
                Opc.Ua.ReadValueIdCollection _readScope = new Opc.Ua.ReadValueIdCollection(); // 打包的读取
                foreach (RequestNode node in nodes)
                {
                    // Every node is sent, so results[i] in the callback pairs with nodes[i] one to
                    // one.
                    _readScope.Add(new Opc.Ua.ReadValueId() { NodeId = node.NodeAddress, AttributeId = Opc.Ua.Attributes.Value });
                }
                bool assigned = false;
                // done is set in the callback's finally, so Wait returns even when EndRead throws;
                // assigned then stays false and the result reports an incomplete read.
                var done = new ManualResetEventSlim();
                //节点服务器的请求头，opc通信开头    
                var asyncResult = _session.BeginRead(
                    _requestHeader,  //默认请求, 
                    0, //相对距离 || 差异时间                                           
                    Opc.Ua.TimestampsToReturn.Both, //默认返回2侧时间
                    _readScope,   //Array<new Opc.Ua.ReadValueId() { NodeId = nodeId, AttributeId = Opc.Ua.Attributes.Value }>
                    //callback
                    (result) =>
                    {
                        try
                        {
                            _session.EndRead(result, out Opc.Ua.DataValueCollection results,
                                    out Opc.Ua.DiagnosticInfoCollection diagnosticInfos);
                            for (int i = 0; i < nodes.Count; i++)
                            {
                                nodes[i].ReadVarValue = results[i].Value;
                            }
                            assigned = true;
                            inputCallback?.Invoke();
                        }
                        finally { done.Set(); }
                    },
                     _session);
                // When BeginRead returns null, the method returns without waiting on done.
                if (asyncResult == null)
                {
                    Result.IsSuccess = false;
                    Result.Message = "Read result is null";
                    return Result;
                }
                // Wait has no timeout, so this call blocks until the callback runs.
                done.Wait(); //等回调给节点赋值之后（读取的句柄在回调之前就已置位）
                if (assigned)
                {
                    Result.IsSuccess = true;
                    Result.Message = "Read Ok";
                }
                else
                {
                    Result.IsSuccess = false;
                    Result.Message = "Read is not completed";
                }
                return Result;
            }
            catch (Exception ex)
            {
                Result.IsSuccess = false;
                Result.Message = ex.Message;
                return Result;
            }
        }

        /// <summary>
        /// Lists the references of the node named by nodeId using the library Browser with its
        /// default settings. The session is checked before the try, and a node id string the
        /// library cannot use, or a failed browse, comes back as a failed result.
        /// </summary>
        public PrirelinResult<Opc.Ua.ReferenceDescriptionCollection> BrowseNodes(string nodeId)
        {
            PrirelinResult<Opc.Ua.ReferenceDescriptionCollection> Result = new PrirelinResult<Opc.Ua.ReferenceDescriptionCollection>();
            if (this._session == null || !this._session.Connected)
            {
                Result.IsSuccess = false;
                Result.Message = $"OpcUa Session is not created";
                return Result;
            }
            try
            {
                var browser = new Opc.Ua.Client.Browser(_session);
                Opc.Ua.ReferenceDescriptionCollection referenceDescriptionCollection = browser.Browse(new Opc.Ua.NodeId(nodeId));
                Result.IsSuccess = true;
                Result.Content = referenceDescriptionCollection;
                return Result;
            }
            catch (Exception ex)
            {
                Result.IsSuccess = false;
                Result.Message = ex.Message;
                return Result;
            }
        }

        /// <summary>
        /// Closes and disposes the session under the lock, so it waits for any UARead or UAWrite in
        /// progress. Every exception is swallowed, which lets each connect method call it
        /// unconditionally, even with no session.
        /// </summary>
        public void DisConnect()
        {
            try
            {
                _interactiveLock.Enter();
                _session?.Close();
                _session?.Dispose();
                _session = null;
            }catch { }
            finally { _interactiveLock.Leave(); }
        }

        /// <summary>
        /// Synchronous batch write that mirrors UARead. Nodes with empty addresses are skipped, the
        /// lock is held for the whole call, and the callback runs after a good or bad response but
        /// not on an early return or an exception. Each node's ReadVarValue is cleared here as
        /// well.
        /// </summary>
        public PrirelinResult UAWrite(List<RequestNode> nodes, Action? inputCallback)
        {
            PrirelinResult Result = new PrirelinResult();

            try
            {
                _interactiveLock.Enter();
                //判断会话状态
                if (this._session == null || !this._session.Connected)
                {
                    Result.IsSuccess = false;
                    Result.Message = $"OpcUa Session is not created";
                    return Result;
                }
                //判断节点状态
                if (nodes == null || nodes.Count == 0)
                {
                    Result.IsSuccess = false;
                    Result.Message = "OpcUs nodes is zero";
                    return Result;
                }
                Opc.Ua.WriteValueCollection writeScope = new Opc.Ua.WriteValueCollection(); // 打包的写入
                foreach (RequestNode node in nodes)
                {
                    node.ReadVarValue = string.Empty;
                    if (!string.IsNullOrEmpty(node.NodeAddress))
                    {
                        string address = node.NodeAddress.Trim();
                        Opc.Ua.WriteValue writeValue = new Opc.Ua.WriteValue() { NodeId = address, AttributeId = Opc.Ua.Attributes.Value };
                        // The raw WriteVarValue goes into the Variant inside the WriteValue's
                        // DataValue, so its .NET type decides the type sent to the server.
                        writeValue.Value.Value = node.WriteVarValue!;
                        writeScope.Add(writeValue);
                    }
                }



                //使用节点服务器的请求头
                Opc.Ua.RequestHeader requestHeader = new Opc.Ua.RequestHeader();
                 
                Opc.Ua.ResponseHeader response = _session.Write(
                    requestHeader, //节点的 请求头                                          
                    writeScope,   //Array<new Opc.Ua.WriteValue() { NodeId = nodeId, AttributeId = Opc.Ua.Attributes.Value }>
                    out Opc.Ua.StatusCodeCollection results,
                    out Opc.Ua.DiagnosticInfoCollection diagnosticInfos);

                //成功不会 != null  where response .ServiceResult ==  null 代表无错误
                if (response == null || !Opc.Ua.StatusCode.IsGood(response.ServiceResult))
                {
                    if (inputCallback != null) inputCallback();
                    Result.IsSuccess = false;
                    Result.Message = $"OpcUa[{_session.SessionName}] => Write value result is bad";
                    return Result;
                }
                Result.IsSuccess = true;
                // results follow writeScope, not nodes, so only the items actually sent are
                // checked. IsSuccess ends true only when every item status is good: three writes
                // with the second rejected give false, even though the service call itself
                // succeeded.
                for (int i = 0; i < writeScope.Count; i++)
                {
                    Result.IsSuccess &= Opc.Ua.StatusCode.IsGood(results[i]);
                }
                //添加完成标记
                if (inputCallback != null) inputCallback();
                Result.Message = "Write Ok";
                return Result;
            }
            catch (Exception ex)
            {
                Result.IsSuccess = false;
                Result.Message = ex.Message;
                return Result;
            }
            finally
            {
                _interactiveLock.Leave();
            }
        }
    }
}
