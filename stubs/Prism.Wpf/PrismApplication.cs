// Stand-in for Prism.Wpf's PrismApplication: on start-up it creates the container and the Prism services, lets the
// program register its types and modules, creates the shell, loads the start-up modules and shows the shell.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Prism;

public abstract class PrismApplication : System.Windows.Application
{
    /// <summary>
    /// Fixed here, unlike Prism, where CreateContainerExtension chooses the container.
    /// </summary>
    private readonly ContainerExtension _containerExtension = new();

    public IContainerProvider Container => _containerExtension;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        ViewModelLocationProvider.SetDefaultViewModelFactory(type => _containerExtension.Resolve(type));
        var moduleCatalog = CreateModuleCatalog();
        _containerExtension.RegisterInstance(typeof(IModuleCatalog), moduleCatalog);
        _containerExtension.RegisterSingleton(typeof(IModuleManager), typeof(ModuleManager));
        _containerExtension.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
        _containerExtension.RegisterSingleton(typeof(IRegionManager), typeof(RegionManager));
        _containerExtension.RegisterSingleton(typeof(IDialogService), typeof(DialogService));
        RegisterTypes(_containerExtension);
        ConfigureModuleCatalog(moduleCatalog);

        // Unlike Prism, the shell is not wired to its view model and is not given the region
        // manager, and regions are not updated before the modules load.
        var shell = CreateShell();
        if (shell != null) MainWindow = shell;

        InitializeModules();
        OnInitialized();
    }

    protected abstract Window CreateShell();

    protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

    protected virtual IModuleCatalog CreateModuleCatalog() => new ModuleCatalog();

    protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
    {
    }

    protected virtual void InitializeModules() => Container.Resolve<IModuleManager>().Run();

    protected virtual void OnInitialized() => MainWindow?.Show();
}
