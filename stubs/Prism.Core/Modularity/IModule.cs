// Stand-in for Prism.Core's Prism.Modularity.IModule and ModuleAttribute.
using Prism.Ioc;

namespace Prism.Modularity;

public interface IModule
{
    void RegisterTypes(IContainerRegistry containerRegistry);

    void OnInitialized(IContainerProvider containerProvider);
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ModuleAttribute : Attribute
{
    public string ModuleName { get; set; } = string.Empty;

    public bool OnDemand { get; set; }
}
