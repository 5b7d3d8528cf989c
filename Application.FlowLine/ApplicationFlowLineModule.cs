/*
 * Prism module, loaded only on demand, that passes its own assembly to the Cores.Extensions
 * helpers: first for type registration, then for initialization once the container is built.
 */
using Cores.Extensions;
using Prism.Ioc;
using Prism.Modularity;
using System.Reflection;

namespace Application.FlowLine;

[Module(ModuleName = "ApplicationFlowLineModule", OnDemand = true)]
public class ApplicationFlowLineModule : IModule
{
    public void OnInitialized(IContainerProvider containerProvider)
    {
        containerProvider.InitilizaAssembly(Assembly.GetExecutingAssembly());
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterAssembly(Assembly.GetExecutingAssembly());
    }
}
