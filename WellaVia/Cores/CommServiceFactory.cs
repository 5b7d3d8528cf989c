/*
 * Creates the communication service for a protocol by scanning this assembly for the first
 * concrete ICommService type whose ProtocolTypeAttribute matches, then instantiating that type.
 */
using System.Reflection;
using WellaVia.Utilities.Attributes;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Results;

namespace WellaVia.Cores
{
    /// <summary>
    /// 按协议类型创建通讯服务
    /// </summary>
    public static class CommServiceFactory
    {
        public static PrirelinResult<ICommService> CreateService(ProtocolType? protocolType)
        {
            if (protocolType == null)
            {
                return new PrirelinResult<ICommService>(false, "未指定协议类型");
            }
            // The scan runs again on every call; if two types match, whichever one GetTypes lists
            // first wins.
            var type = typeof(CommServiceFactory).Assembly.GetTypes().FirstOrDefault(m =>
                !m.IsAbstract && typeof(ICommService).IsAssignableFrom(m)
                && m.GetCustomAttribute<ProtocolTypeAttribute>()?.ProtocolType == protocolType);
            if (type == null)
            {
                return new PrirelinResult<ICommService>(false, $"协议类型【{protocolType}】没有对应的通讯服务");
            }
            // The type needs a public parameterless constructor; any exception from CreateInstance
            // propagates out uncaught.
            return PrirelinResult.CreateSuccessResult((ICommService)Activator.CreateInstance(type));
        }
    }
}
