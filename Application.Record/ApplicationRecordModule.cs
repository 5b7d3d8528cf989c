/*
 * Prism module for the record features. On initialization it places RecordView and WorkStateView
 * into their named regions, and it registers RecordHistoryView as a dialog named by its full type
 * name. Because IsParent is true, MainWindow makes a menu group from it and places under it the
 * items whose Title equals this Header.
 */
using Application.Record.Views;
using Application.Share.Attributes;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace Application.Record;

[Module(ModuleName = "ApplicationRecordModule")]
[MenuItem(Header = "记录功能", IconCode = "\xE8A7", IsParent = true)]
public class ApplicationRecordModule : IModule
{
    public void OnInitialized(IContainerProvider containerProvider)
    {
        var regionManager = containerProvider.Resolve<IRegionManager>();
        regionManager.RegisterViewWithRegion<RecordView>("RecordRegion");
        regionManager.RegisterViewWithRegion<WorkStateView>("WorkStateRegion");
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        // 对话框名称即 RecordHistoryViewModel 菜单项的 TargetView（视图的完整类型名）
        containerRegistry.RegisterDialog<RecordHistoryView>(typeof(RecordHistoryView).FullName);
    }
}
