using System.Net;
using System.Security.Cryptography.X509Certificates;
using Opc.Ua;
using Opc.Ua.Configuration;

namespace PlcComm.OpcServers
{
    public class OpcServerBase
    {
        public void Execute()
        {
            ApplicationInstance application = new ApplicationInstance();

            //初始化服务配置
            ApplicationConfiguration config = new ApplicationConfiguration
            {
                ApplicationName = "PrirelinOpcServer",
                ApplicationType = ApplicationType.Server,
                ApplicationUri = Utils.Format("urn:" + Dns.GetHostName() + ":PrirelinOpcServer"),
                ServerConfiguration = new ServerConfiguration()
                {
                    BaseAddresses = new StringCollection() { "opc.tcp://localhost:9876" },
                    UserTokenPolicies = new UserTokenPolicyCollection() {
                        new UserTokenPolicy(UserTokenType.Anonymous),
                        new UserTokenPolicy(UserTokenType.UserName),
                        new UserTokenPolicy(UserTokenType.Certificate)
                    }

                }
            };

            // 添加安全策略
            config.ServerConfiguration.SecurityPolicies.Add(new ServerSecurityPolicy() { SecurityMode = MessageSecurityMode.SignAndEncrypt, SecurityPolicyUri = SecurityPolicies.Basic256Sha256 });

            // The application certificate subject becomes CN=PrirelinOpcServer,DC=<host>;
            // untrusted peer certificates are not auto-accepted and keys under 2048 bits are
            // rejected.
            config.SecurityConfiguration = new SecurityConfiguration()
            {
                RejectSHA1SignedCertificates = true,
                // SecurityPolicy选项Basic256Sha256    Sign 和 SignAndEncrypt 的安全证书
                ApplicationCertificate = new CertificateIdentifier()
                {
                    StoreType = @"Directory",
                    StorePath = @"%CommonApplicationData%/PrirelinOPC/CertificateStores/MachineDefault",
                    SubjectName = "CN=" + config.ApplicationName + ",DC=" + Utils.GetHostName()
                },
                TrustedUserCertificates = new CertificateTrustList
                {
                    StoreType = @"Directory",
                    StorePath = @"%CommonApplicationData%\PrirelinOPC\CertificateStores\TrustedUser"
                },
                TrustedPeerCertificates = new CertificateTrustList(),
                TrustedIssuerCertificates = new CertificateTrustList(),
                RejectedCertificateStore = new CertificateTrustList(),
                MinimumCertificateKeySize = 2048,
                AutoAcceptUntrustedCertificates = false,
            };

            // 15000 ms, so a single operation may run up to 15 seconds.
            config.TransportQuotas = new TransportQuotas
            {
                OperationTimeout = 15000
            };

            // Validate checks the configuration and throws on errors; Wait blocks and rethrows
            // them wrapped in an AggregateException.
            config.Validate(ApplicationType.Server).Wait();
            // Must be assigned before the certificate check, which reads the configuration from
            // the instance and, with a 2048-bit minimum, looks up or creates the certificate in
            // the MachineDefault store.
            application.ApplicationConfiguration = config;

            // 检查应用证书，用于OPC安全通道
            application.CheckApplicationInstanceCertificate(false, 2048).Wait();

            //运行服务
            application.Start(new PrirelinOpcServer()).Wait();
        }
    }
}
