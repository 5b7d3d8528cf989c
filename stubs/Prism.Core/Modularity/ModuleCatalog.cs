// Stand-in for Prism.Core's Prism.Modularity module catalogue: modules are added by type and described by their
// [Module] attribute (name defaults to the class name).
using System.Reflection;

namespace Prism.Modularity;

/// <summary>
/// Unlike Prism's ModuleInfo, it has no DependsOn, so module dependencies are neither ordered nor
/// checked.
/// </summary>
public class ModuleInfo
{
    public ModuleInfo(Type moduleType)
    {
        var attribute = moduleType.GetCustomAttribute<ModuleAttribute>();
        ModuleType = moduleType;
        ModuleName = string.IsNullOrEmpty(attribute?.ModuleName) ? moduleType.Name : attribute.ModuleName;
        OnDemand = attribute?.OnDemand ?? false;
    }

    public string ModuleName { get; }

    public Type ModuleType { get; }

    public bool OnDemand { get; }

    public bool IsInitialized { get; set; }
}

public interface IModuleCatalog
{
    IEnumerable<ModuleInfo> Modules { get; }

    IModuleCatalog AddModule(Type moduleType);
}

public class ModuleCatalog : IModuleCatalog
{
    private readonly List<ModuleInfo> _modules = new();

    public IEnumerable<ModuleInfo> Modules
    {
        get
        {
            lock (_modules) return _modules.ToList();
        }
    }

    public IModuleCatalog AddModule(Type moduleType)
    {
        // Duplicate names are not checked, unlike Prism's catalogue, which rejects them with
        // DuplicateModuleException when it is validated.
        lock (_modules) _modules.Add(new ModuleInfo(moduleType));
        return this;
    }
}

public static class ModuleCatalogExtensions
{
    public static IModuleCatalog AddModule<T>(this IModuleCatalog catalog) where T : IModule => catalog.AddModule(typeof(T));
}
