/*
 * Runs the startup steps that need no UI, in a fixed order. Settings load first because the
 * language and database paths come from them. Then the event aggregator and module manager are
 * registered, PrismProvider is filled, and the enabled project is loaded.
 */
using Cores.Ioc;
using Prirelin.Net.Repositories;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using WellaVia.Cores;

namespace Application.Share.Prisms;

/// <summary>
/// 程序启动中不需要界面的部分：设置、PrismProvider、数据库、项目和模块管理（界面程序和测试共用）
/// </summary>
public static class AppStartup
{
    /// <summary>
    /// 读取设置文件，给PrismProvider赋值，打开数据库并加载项目；返回加载模块的模块管理器
    /// </summary>
    /// <param name="container">容器</param>
    /// <param name="moduleCatalog">程序的模块目录</param>
    /// <param name="settingsFile">设置文件，一般在程序旁</param>
    public static IModuleManager Start(IContainerExtension container, IModuleCatalog moduleCatalog, string settingsFile)
    {
        EapConfig.Load(settingsFile);

        // An aggregator the host has already registered is kept, so all code shares one instance.
        if (!container.IsRegistered<IEventAggregator>())
        {
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
        }

        container.RegisterInstance(moduleCatalog);
        container.RegisterSingleton<IModuleManager, ModuleManager>();

        PrismProvider.EventAggregator = container.Resolve<IEventAggregator>();
        PrismProvider.LanguageManager = new LanguageManager(Path.Combine(AppContext.BaseDirectory, "Languages"), EapConfig.Language);
        PrismProvider.DB = DbContext.Open(EapConfig.DatabaseFile);
        // 模块的程序集和WellaVia（设备目录）
        PrismProvider.Assemblies = moduleCatalog.Modules.Select(m => m.ModuleType.Assembly)
            .Append(typeof(CommServiceFactory).Assembly)
            .Distinct()
            .ToList();
        // This comes last because it queries PrismProvider.DB, which is set just above; a load
        // failure leaves ProjectInfo.Project null instead of throwing.
        ProjectInfo.OnUpdateProject();

        // No module is loaded here; the caller runs the returned manager.
        return container.Resolve<IModuleManager>();
    }
}
