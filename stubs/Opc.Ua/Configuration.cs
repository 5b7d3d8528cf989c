// 替身：代替 OPC UA SDK（Opc.Ua）的应用配置、证书校验与用户身份，只含本项目调用的成员。
// 替身不建安全通道：安全策略和证书库只被记下，身份的用户名和密码在本机回环连接上明文传送。
using System.Security.Cryptography.X509Certificates;

namespace Opc.Ua
{
    /// <summary>
    /// Configuration objects here only hold values: Validate checks for base addresses or client
    /// settings and passes SecurityConfiguration to the certificate validator. The trust lists,
    /// store paths, key size and SHA-1 settings are stored but never read, unlike the SDK, which
    /// loads those stores and enforces those settings.
    /// </summary>
    public class ApplicationConfiguration
    {
        public string ApplicationName { get; set; }
        public string ApplicationUri { get; set; }
        public ApplicationType ApplicationType { get; set; }
        public ServerConfiguration ServerConfiguration { get; set; }
        public ClientConfiguration ClientConfiguration { get; set; }
        public SecurityConfiguration SecurityConfiguration { get; set; }
        public TransportQuotas TransportQuotas { get; set; }
        public CertificateValidator CertificateValidator { get; set; }

        /// <summary>检查所给类型的应用必需的配置，并备好证书校验器</summary>
        public Task Validate(ApplicationType applicationType)
        {
            if (applicationType == ApplicationType.Server && (ServerConfiguration == null || ServerConfiguration.BaseAddresses.Count == 0))
                throw ServiceResultException.Create(StatusCodes.Bad, "Server configuration requires at least one base address.");
            if (applicationType == ApplicationType.Client && ClientConfiguration == null)
                throw ServiceResultException.Create(StatusCodes.Bad, "Client configuration not specified.");
            ApplicationType = applicationType;
            CertificateValidator ??= new CertificateValidator();
            return CertificateValidator.Update(SecurityConfiguration);
        }
    }

    public class ServerConfiguration
    {
        public StringCollection BaseAddresses { get; set; } = new StringCollection();
        public UserTokenPolicyCollection UserTokenPolicies { get; set; } = new UserTokenPolicyCollection();
        public ServerSecurityPolicyCollection SecurityPolicies { get; set; } = new ServerSecurityPolicyCollection();
    }

    public class ServerSecurityPolicy
    {
        public MessageSecurityMode SecurityMode { get; set; }
        public string SecurityPolicyUri { get; set; }
    }

    public class ServerSecurityPolicyCollection : List<ServerSecurityPolicy> { }

    public class StringCollection : List<string> { }

    public class UserTokenPolicy
    {
        public UserTokenPolicy(UserTokenType tokenType) { TokenType = tokenType; }

        public UserTokenType TokenType { get; set; }
    }

    public class UserTokenPolicyCollection : List<UserTokenPolicy> { }

    public class ClientConfiguration
    {
        public int DefaultSessionTimeout { get; set; }
        public int MinSubscriptionLifetime { get; set; }
    }

    public class TransportQuotas
    {
        public int OperationTimeout { get; set; }
    }

    public class SecurityConfiguration
    {
        public bool RejectSHA1SignedCertificates { get; set; }
        public ushort MinimumCertificateKeySize { get; set; }
        public bool AutoAcceptUntrustedCertificates { get; set; }
        public CertificateIdentifier ApplicationCertificate { get; set; }
        public CertificateTrustList TrustedUserCertificates { get; set; }
        public CertificateTrustList TrustedPeerCertificates { get; set; }
        public CertificateTrustList TrustedIssuerCertificates { get; set; }
        public CertificateTrustList UserIssuerCertificates { get; set; }
        public CertificateTrustList RejectedCertificateStore { get; set; }
    }

    public class CertificateIdentifier
    {
        public string StoreType { get; set; }
        public string StorePath { get; set; }
        public string SubjectName { get; set; }
    }

    public class CertificateTrustList
    {
        public string StoreType { get; set; }
        public string StorePath { get; set; }
    }

    public interface ICertificateValidator
    {
        void Validate(X509Certificate2 certificate);
    }

    public class CertificateValidator : ICertificateValidator
    {
        private SecurityConfiguration? _configuration;

        public event EventHandler<CertificateValidationEventArgs>? CertificateValidation;

        public Task Update(SecurityConfiguration configuration)
        {
            _configuration = configuration;
            return Task.CompletedTask;
        }

        /// <summary>替身没有证书库，信任表不被读取：每张证书都按未受信处理（见 Validate）</summary>
        public void Update(CertificateTrustList issuerStore, CertificateTrustList trustedStore, CertificateTrustList rejectedCertificateStore)
        {
        }

        public ICertificateValidator GetChannelValidator() => this;

        public void Validate(X509Certificate2 certificate)
        {
            // Only the validity period is checked before the untrusted path is taken, whereas the
            // SDK also builds and verifies the issuer chain.
            if (DateTime.Now < certificate.NotBefore || DateTime.Now > certificate.NotAfter)
                throw ServiceResultException.Create(StatusCodes.BadCertificateInvalid, "Certificate {0} is outside its validity period.", certificate.Subject);
            var args = new CertificateValidationEventArgs(new ServiceResult(StatusCodes.BadCertificateUntrusted));
            CertificateValidation?.Invoke(this, args);
            if (!args.Accept && _configuration?.AutoAcceptUntrustedCertificates != true)
                throw ServiceResultException.Create(StatusCodes.BadCertificateUntrusted, "Certificate {0} is not trusted.", certificate.Subject);
        }
    }

    public class CertificateValidationEventArgs : EventArgs
    {
        public CertificateValidationEventArgs(ServiceResult error) { Error = error; }

        public ServiceResult Error { get; }

        public bool Accept { get; set; }
    }

    public class ServiceResult
    {
        public ServiceResult(StatusCode statusCode) { StatusCode = statusCode; }

        public StatusCode StatusCode { get; }
    }

    public class ServiceResultException : Exception
    {
        public ServiceResultException(StatusCode statusCode, string message) : base(message) { StatusCode = statusCode; }

        public StatusCode StatusCode { get; }

        public static ServiceResultException Create(uint code, string format, params object[] args) => new ServiceResultException(code, Utils.Format(format, args));
    }

    public class EndpointDescription
    {
        public string EndpointUrl { get; set; }
    }

    public class ConfiguredEndpoint
    {
        /// <summary>
        /// Neither the collection nor the configuration argument is kept, whereas the SDK's
        /// ConfiguredEndpoint stores both.
        /// </summary>
        public ConfiguredEndpoint(object? collection, EndpointDescription description, object? configuration) { Description = description; }

        public EndpointDescription Description { get; }
    }

    public interface IUserIdentity
    {
        UserIdentityToken GetIdentityToken();
    }

    public class UserIdentity : IUserIdentity
    {
        private readonly UserIdentityToken _token;

        /// <summary>匿名身份</summary>
        public UserIdentity() { _token = new AnonymousIdentityToken(); }

        public UserIdentity(string userName, string password)
        {
            _token = new UserNameIdentityToken { UserName = userName, DecryptedPassword = password };
        }

        public UserIdentityToken GetIdentityToken() => _token;
    }

    public abstract class UserIdentityToken { }

    public class AnonymousIdentityToken : UserIdentityToken { }

    public class UserNameIdentityToken : UserIdentityToken
    {
        public string UserName { get; set; }
        public string DecryptedPassword { get; set; }
    }

    public class X509IdentityToken : UserIdentityToken
    {
        public X509Certificate2 Certificate { get; set; }
    }
}
