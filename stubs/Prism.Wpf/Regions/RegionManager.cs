// Stand-in for Prism.Wpf's Prism.Regions: a region is a ContentControl named by the RegionManager.RegionName attached
// property; it shows the first view registered for its name, whether the view or the region comes first.
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions;

public interface IRegionManager
{
    IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
}

public class RegionManager : IRegionManager
{
    public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
        "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

    private static readonly object Lock = new();
    private static readonly Dictionary<string, ContentControl> Regions = new();
    private static readonly Dictionary<string, Func<object>> Views = new();

    private readonly IContainerProvider _container;

    public RegionManager(IContainerProvider container)
    {
        _container = container;
    }

    public static void SetRegionName(DependencyObject regionTarget, string regionName) =>
        regionTarget.SetValue(RegionNameProperty, regionName);

    public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
    {
        ContentControl? region;
        lock (Lock)
        {
            // A second registration for the same region name is ignored here, whereas Prism keeps
            // every view type registered for a region.
            if (Views.ContainsKey(regionName)) return this;

            Views[regionName] = () => _container.Resolve(viewType);
            Regions.TryGetValue(regionName, out region);
        }

        if (region != null) region.Dispatcher.Invoke(() => Show(region, regionName));
        return this;
    }

    private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // A target that is not a ContentControl throws here, whereas Prism also accepts
        // ItemsControl and Selector targets as regions.
        var region = (ContentControl)d;
        var regionName = (string)e.NewValue;
        lock (Lock) Regions[regionName] = region;

        Show(region, regionName);
    }

    private static void Show(ContentControl region, string regionName)
    {
        Func<object>? view;
        lock (Lock) Views.TryGetValue(regionName, out view);

        if (view != null && region.Content == null) region.Content = view();
    }
}

public static class RegionManagerExtensions
{
    public static IRegionManager RegisterViewWithRegion<T>(this IRegionManager regionManager, string regionName) =>
        regionManager.RegisterViewWithRegion(regionName, typeof(T));
}
