/*
 * Prism application entry. It catalogs four modules and runs AppStartup while the shell is
 * created, so PrismProvider, the database and the project exist before MainWindow is resolved.
 * Module initialization follows.
 */
using System.IO;
using System.Windows;
using Application.FlowLine;
using Application.Grading;
using Application.Record;
using Application.Share.Prisms;
using Cores.Ioc;
using Prism;
using Prism.Ioc;
using Prism.Modularity;
using Project.General;

namespace Application.Shell;

/// <summary>
/// 程序：容器、启动设置、模块（按需模块也在启动时加载）和主窗口
/// </summary>
public partial class App : PrismApplication
{
    protected override void RegisterTypes(IContainerRegistry containerRegistry)
    {
    }

    protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
    {
        moduleCatalog.AddModule<ApplicationGeneralModule>();
        moduleCatalog.AddModule<ApplicationRecordModule>();
        moduleCatalog.AddModule<ApplicationFlowLineModule>();
        moduleCatalog.AddModule<ApplicationGradingModule>();
    }

    protected override Window CreateShell()
    {
        // PrismProvider的值、数据库和项目在主窗口和模块之前
        PrismProvider.Dispatcher = Dispatcher;
        // Prism calls ConfigureModuleCatalog before CreateShell, so the catalog resolved here
        // already holds the four modules.
        AppStartup.Start(Container.Resolve<IContainerExtension>(), Container.Resolve<IModuleCatalog>(),
            Path.Combine(AppContext.BaseDirectory, EapConfig.FileName));
        return Container.Resolve<MainWindow>();
    }

    protected override void InitializeModules()
    {
        var moduleManager = Container.Resolve<IModuleManager>();
        // Run loads the modules Prism starts by itself; the two calls after it load FlowLine and
        // Grading by name.
        moduleManager.Run();
        moduleManager.LoadModule("ApplicationFlowLineModule");
        moduleManager.LoadModule("ApplicationGradingModule");
    }
}
