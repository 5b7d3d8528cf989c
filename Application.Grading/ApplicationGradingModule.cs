/*
 * Prism module, loaded only on demand, that wires up the grading screen. RegisterTypes registers
 * the executing assembly's types and makes GradingView a navigation target. OnInitialized then
 * runs the assembly initialisation against the container and attaches GradingView to the
 * "GradingRegion" region.
 */
using Application.Grading.Views;
using Cores.Extensions;
using Cores.Ioc;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System.Reflection;

namespace Application.Grading
{
    [Module(ModuleName = "ApplicationGradingModule", OnDemand = true)]
    public class ApplicationGradingModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            containerProvider.InitilizaAssembly(Assembly.GetExecutingAssembly());

            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion<GradingView>("GradingRegion");
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterAssembly(Assembly.GetExecutingAssembly());

            containerRegistry.RegisterForNavigation<GradingView>();
        }
    }
}
