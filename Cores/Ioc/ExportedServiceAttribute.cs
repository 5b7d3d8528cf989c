/*
 * Marker read by ContainerExtensions to register services and optionally create them eagerly.
 */
namespace Cores.Ioc;

/// <summary>
/// 导出的服务：注册为单例（自身和它的接口），AutoIntilize为true时模块初始化时创建
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ExportedServiceAttribute : Attribute
{
    public bool AutoIntilize { get; set; }
}
