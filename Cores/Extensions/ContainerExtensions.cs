/*
 * Registers classes marked ExportedService in an assembly and can create them eagerly.
 * RegisterAssembly must run before InitilizaAssembly so that the resolved types are singletons.
 */
using System.Reflection;
using Cores.Ioc;
using Prism.Ioc;

namespace Cores.Extensions;

public static class ContainerExtensions
{
    /// <summary>
    /// 注册程序集中所有[ExportedService]的类：自身和它的接口共用一个单例
    /// </summary>
    public static void RegisterAssembly(this IContainerRegistry containerRegistry, Assembly assembly)
    {
        foreach (var type in ExportedTypes(assembly))
        {
            // The class and every interface it implements map to one shared singleton; for
            // LineStateService, that means the class itself and ILineStateService.
            containerRegistry.RegisterManySingleton(type, type.GetInterfaces().Prepend(type).ToArray());
        }
    }

    /// <summary>
    /// 创建程序集中AutoIntilize为true的服务
    /// </summary>
    public static void InitilizaAssembly(this IContainerProvider containerProvider, Assembly assembly)
    {
        // The attribute is always present here because ExportedTypes filters on it.
        foreach (var type in ExportedTypes(assembly).Where(t => t.GetCustomAttribute<ExportedServiceAttribute>()!.AutoIntilize))
        {
            // Resolving builds the singleton now, so side effects in its constructor, such as
            // event subscriptions, take effect at once.
            containerProvider.Resolve(type);
        }
    }

    private static IEnumerable<Type> ExportedTypes(Assembly assembly) =>
        assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(ExportedServiceAttribute)));
}
