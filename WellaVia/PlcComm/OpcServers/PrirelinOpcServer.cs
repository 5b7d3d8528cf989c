/*
 * Runs the OPC UA server, plugs in NodeManager as its custom node manager and checks user
 * identities when sessions activate. On start it subscribes to the session manager's impersonation
 * event. User name tokens are compared against the account stored in PlcComm.json. X.509 tokens
 * are validated by a user certificate validator that GetUserTokenPolicies builds into a field,
 * with the server's own validator used while that field is null.
 */
using System.Text.Json;
using Opc.Ua;
using Opc.Ua.Server;

namespace PlcComm.OpcServers
{
    public class PrirelinOpcServer : StandardServer
    {
        /// <summary>
        /// Set by GetUserTokenPolicies and read by the impersonation handler.
        /// </summary>
        ICertificateValidator m_userCertificateValidator;

        protected override void OnServerStarted(IServerInternal server)
        {
            Console.WriteLine("Opc 服务已经启动，正在监听... ...");
            // Hooked before the base call so every later session activation passes through the
            // handler.
            server.SessionManager.ImpersonateUser += new ImpersonateEventHandler(SessionManager_ImpersonateUser);
            base.OnServerStarted(server);
        }

        public override UserTokenPolicyCollection GetUserTokenPolicies(ApplicationConfiguration configuration, EndpointDescription description)
        {
            // Only certificate policies with both trust lists configured build a validator,
            // rebuilt on every call; the policy list itself still comes from the base call.
            foreach (UserTokenPolicy userTokenPolicy in configuration.ServerConfiguration.UserTokenPolicies)
            {
                if (userTokenPolicy.TokenType != UserTokenType.Certificate)
                {
                    continue;
                }

                if (configuration.SecurityConfiguration.TrustedUserCertificates == null)
                {
                    continue;
                }
                if (configuration.SecurityConfiguration.TrustedIssuerCertificates == null)
                {
                    continue;
                }
                // Loads the security configuration, then swaps in the user issuer and trusted user
                // stores so user certificates are checked against those lists.
                CertificateValidator cerValidator = new CertificateValidator();
                cerValidator.Update(configuration.SecurityConfiguration).Wait();
                cerValidator.Update(
                    configuration.SecurityConfiguration.UserIssuerCertificates,
                    configuration.SecurityConfiguration.TrustedUserCertificates,
                    configuration.SecurityConfiguration.RejectedCertificateStore);
                m_userCertificateValidator = cerValidator.GetChannelValidator();
            }

            return base.GetUserTokenPolicies(configuration, description);
        }

        private void SessionManager_ImpersonateUser(Session session, ImpersonateEventArgs args)
        {
            // User name tokens are checked first, certificate tokens second.
            UserNameIdentityToken userNameIdentityToken = args.NewIdentity as UserNameIdentityToken;

            if (userNameIdentityToken != null)
            {
                string username = userNameIdentityToken.UserName;
                string password = userNameIdentityToken.DecryptedPassword;
                Console.WriteLine("用户名密码正在登录：" + username);
                // 登录账号取自运行目录下的 PlcComm.json（与 NodeDatas.xml 同处）
                JsonElement account = JsonDocument.Parse(File.ReadAllText("PlcComm.json")).RootElement;
                // The file is read and parsed on every user name login; a missing file or key
                // throws before the comparison instead of producing BadUserAccessDenied.
                if (username != account.GetProperty("UserName").GetString() || password != account.GetProperty("Password").GetString())
                {
                    Console.WriteLine("登录失败！用户名或密码错误");
                    // Throwing from the handler rejects the session activation with this status.
                    throw ServiceResultException.Create(StatusCodes.BadUserAccessDenied, "用户名或密码错误: {0}.", args.NewIdentity);
                }
                Console.WriteLine("登录成功！");
                return;
            }

            // Anonymous and other token types match neither branch and are accepted without
            // further checks here.
            X509IdentityToken x509IdentityToken = args.NewIdentity as X509IdentityToken;
            if (x509IdentityToken != null)
            {
                try
                {
                    if (m_userCertificateValidator != null)
                    {
                        m_userCertificateValidator.Validate(x509IdentityToken.Certificate);
                    }
                    else
                    {
                        // Used while no user validator has been built, e.g. before
                        // GetUserTokenPolicies has run or when it found no eligible policy.
                        this.CertificateValidator.Validate(x509IdentityToken.Certificate);
                    }
                }
                catch
                {
                    // Any validation exception, whatever its cause, is reported as
                    // BadCertificateInvalid.
                    throw ServiceResultException.Create(StatusCodes.BadCertificateInvalid, "证书验证错误: {0}.", args.NewIdentity);
                }
                return;
            }
        }

        protected override MasterNodeManager CreateMasterNodeManager(IServerInternal server, ApplicationConfiguration configuration)
        {
            // The namespace URI Prirelin_Nodes gives the NamespaceIndex used by all node ids in
            // NodeManager.
            INodeManager customNodeManager = new NodeManager(server, configuration, "Prirelin_Nodes");
            // An empty dynamic namespace URI is passed, and the custom manager is the single extra
            // manager handed to the master.
            return new MasterNodeManager(server, configuration, "", new INodeManager[] { customNodeManager });
        }
    }
}
