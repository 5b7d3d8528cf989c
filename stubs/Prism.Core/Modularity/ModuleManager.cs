// Stand-in for Prism.Core's Prism.Modularity.IModuleManager: Run loads the modules that are not on demand,
// LoadModule loads one by name; loading a module creates it, then calls RegisterTypes and OnInitialized.
using Prism.Ioc;

namespace Prism.Modularity;

public interface IModuleManager
{
    void Run();

    void LoadModule(string moduleName);
}

public class ModuleManager : IModuleManager
{
    private readonly IModuleCatalog _catalog;
    private readonly IContainerExtension _container;

    public ModuleManager(IModuleCatalog catalog, IContainerExtension container)
    {
        _catalog = catalog;
        _container = container;
    }

    public void Run()
    {
        foreach (var module in _catalog.Modules.Where(m => !m.OnDemand))
        {
            Load(module);
        }
    }

    public void LoadModule(string moduleName)
    {
        var module = _catalog.Modules.FirstOrDefault(m => m.ModuleName == moduleName)
                     ?? throw new InvalidOperationException($"module {moduleName} is not in the catalogue");
        Load(module);
    }

    private void Load(ModuleInfo module)
    {
        lock (module)
        {
            if (module.IsInitialized) return;

            var instance = (IModule)_container.Resolve(module.ModuleType);
            instance.RegisterTypes(_container);
            instance.OnInitialized(_container);
            module.IsInitialized = true;
        }
    }
}
