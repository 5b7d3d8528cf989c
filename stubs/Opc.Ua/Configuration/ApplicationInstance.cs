// 替身：代替 OPC UA SDK 的 Opc.Ua.Configuration.ApplicationInstance，只含本项目调用的成员。
namespace Opc.Ua.Configuration
{
    /// <summary>
    /// Start hands the stored configuration to the server on a pool thread.
    /// </summary>
    public class ApplicationInstance
    {
        public ApplicationConfiguration ApplicationConfiguration { get; set; }

        /// <summary>替身不建安全通道，不生成证书：只查配置是否指明了应用证书</summary>
        public Task<bool> CheckApplicationInstanceCertificate(bool silent, ushort minimumKeySize)
        {
            return Task.FromResult(ApplicationConfiguration.SecurityConfiguration?.ApplicationCertificate != null);
        }

        /// <summary>启动服务器：建地址空间，开始监听</summary>
        public Task Start(Server.ServerBase server)
        {
            return Task.Run(() => server.Start(ApplicationConfiguration));
        }
    }
}
