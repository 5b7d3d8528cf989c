/*
 * Prism module for the counting feature. Its constructor stores the VirDescriptionAttribute
 * descriptions of CountRecordModel in VirRecordNames.Names, in reflection order rather than by the
 * attribute's Index. At startup it registers FlowLineView for navigation and for FlowLineRegion,
 * and CountRecordView as a dialog.
 */
using System.ComponentModel;
using System.Reflection;
using Application.Share.Attributes;
using Application.Share.Prisms;
using Project.General.Models;
using Project.General.Views;

namespace Project.General;

using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

[Module(ModuleName = "ApplicationGenerialModule")]
[MenuItem(Header = "计数功能", IconCode = "\ue8a7", IsParent = true, IsProject = true)]
public class ApplicationGeneralModule : IModule
{
    public ApplicationGeneralModule()
    {
        VirRecordNames.Names = typeof(CountRecordModel).GetProperties()
              .Where(m => m.IsDefined(typeof(VirDescriptionAttribute)))
              .Select(m => m.GetCustomAttribute<VirDescriptionAttribute>().Description)
              .ToList();
    }
    public void OnInitialized(IContainerProvider containerProvider)
    {
        var regionManager = containerProvider.Resolve<IRegionManager>();
        regionManager.RegisterViewWithRegion<FlowLineView>("FlowLineRegion");
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterForNavigation<FlowLineView>();

        containerRegistry.RegisterDialog<CountRecordView>();
    }
}
