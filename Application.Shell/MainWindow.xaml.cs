/*
 * Code-behind for the main window. After InitializeComponent it builds menu groups from MenuItem
 * attributes found in PrismProvider.Assemblies. Its handlers turn toolbar and menu actions into
 * events on the shared aggregator: work start and stop, manual trigger, manual grading, clearing
 * the line, recount, project reload, language change and app close. PrismProvider must be filled
 * before the window is created, which App.CreateShell does.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Application.Share.Attributes;
using Application.Share.Events;
using Application.Share.Models;
using Application.Share.Prisms;
using Application.Share.Types;
using Cores.Events;
using Cores.Ioc;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace Application.Shell;

/// <summary>
/// 主窗口：模块的区域、[MenuItem]菜单、语言菜单和发布流程事件的工具栏
/// </summary>
public partial class MainWindow : Window
{
    private readonly IDialogService _dialogService;

    public MainWindow(IDialogService dialogService)
    {
        _dialogService = dialogService;
        InitializeComponent();
        // AddMenuItems needs MainMenu, so it runs after InitializeComponent.
        AddMenuItems();
    }

    /// <summary>
    /// IsParent的为菜单组，其他的归入Title所指的组，以对话框打开TargetView，视图模型为带特性的类
    /// </summary>
    private void AddMenuItems()
    {
        var items = PrismProvider.Assemblies.SelectMany(a => a.GetTypes())
            .Select(t => (Type: t, Item: t.GetCustomAttribute<MenuItemAttribute>()))
            .Where(m => m.Item != null)
            .ToList();
        // Groups appear in assembly and type order; an item whose Title matches no group Header is
        // never shown.
        foreach (var group in items.Where(m => m.Item.IsParent))
        {
            var groupItem = new MenuItem { Header = group.Item.Header };
            foreach (var item in items.Where(m => !m.Item.IsParent && m.Item.Title == group.Item.Header))
            {
                var target = item.Item.TargetView;
                // The view is looked up in the view model's own assembly by short or full name;
                // First throws when nothing matches.
                var viewType = item.Type.Assembly.GetTypes().First(t => t.Name == target || t.FullName == target);
                // Maps the view's type name to the attributed class, so Prism's view-model locator
                // uses that class when the dialog view is built.
                ViewModelLocationProvider.Register(viewType.ToString(), item.Type);

                var menuItem = new MenuItem { Header = item.Item.Header };
                // The target string also serves as the dialog name, so it must equal the name used
                // in RegisterDialog, such as RecordHistoryView's full type name.
                menuItem.Click += (_, _) => _dialogService.ShowDialog(target, new DialogParameters(), _ => { });
                groupItem.Items.Add(menuItem);
            }

            // Inserting before the last entry keeps the menu item declared last in XAML at the
            // end.
            MainMenu.Items.Insert(MainMenu.Items.Count - 1, groupItem);
        }
    }

    /// <summary>
    /// The sender's Tag holds a language code such as en-US; the dictionary is reloaded before
    /// SetLanguageEvent tells views to refresh.
    /// </summary>
    private void SetLanguage(object sender, RoutedEventArgs e)
    {
        ((LanguageManager)PrismProvider.LanguageManager).Language = (string)((MenuItem)sender).Tag;
        PrismProvider.EventAggregator.GetEvent<SetLanguageEvent>().Publish();
    }

    /// <summary>
    /// A null IsChecked counts as false, which means stop.
    /// </summary>
    private void WorkControl(object sender, RoutedEventArgs e) =>
        PrismProvider.EventAggregator.GetEvent<WorkControlEvent>().Publish(((ToggleButton)sender).IsChecked == true);

    /// <summary>
    /// Starts a fresh context at the MANUAL step, carrying no other data.
    /// </summary>
    private void ManualTrigger(object sender, RoutedEventArgs e) =>
        PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Publish(new ProcessContext { CurrentEvent = ProcessEventType.MANUAL });

    private void ManualGrading(object sender, RoutedEventArgs e)
    {
        // Text that is not an integer publishes nothing.
        if (int.TryParse(TrayNoBox.Text, out var trayNo))
        {
            PrismProvider.EventAggregator.GetEvent<ManulGradingEvent>().Publish(trayNo);
        }
    }

    private void ClearLine(object sender, RoutedEventArgs e) =>
        PrismProvider.EventAggregator.GetEvent<ClearLineEvent>().Publish(((ToggleButton)sender).IsChecked == true);

    private void TriggerCount(object sender, RoutedEventArgs e) =>
        PrismProvider.EventAggregator.GetEvent<TriggerCountEvent>().Publish();

    private void ReloadProject(object sender, RoutedEventArgs e)
    {
        // The project is reloaded before the event is published, so subscribers read the new
        // ProjectInfo.Project.
        ProjectInfo.OnUpdateProject();
        PrismProvider.EventAggregator.GetEvent<UpdateProjectEvent>().Publish();
    }

    private void GradingVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Publishes only when the grading view becomes visible, with the name in the current
        // language.
        if ((bool)e.NewValue)
        {
            PrismProvider.EventAggregator.GetEvent<MainFunctionActiveEvent>().Publish(PrismProvider.LanguageManager["分档主功能"]);
        }
    }

    protected override void OnClosed(EventArgs e)
    {
        // Subscribers receive the close notice before the base close handling runs.
        PrismProvider.EventAggregator.GetEvent<CloseAppEvent>().Publish(true);
        base.OnClosed(e);
    }
}
