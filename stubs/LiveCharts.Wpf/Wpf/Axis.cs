// Stand-in for LiveCharts.Wpf's Axis, Separator and AxesCollection: an axis's labels (bindable), lowest value and
// label step.
using System.Collections.ObjectModel;
using System.Windows;

namespace LiveCharts.Wpf;

public class Axis : FrameworkElement
{
    public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register(
        nameof(Labels), typeof(IList<string>), typeof(Axis),
        new PropertyMetadata(null, (d, e) => ((Axis)d).Redraw()));

    public IList<string> Labels
    {
        get => (IList<string>)GetValue(LabelsProperty);
        set => SetValue(LabelsProperty, value);
    }

    /// <summary>轴的最小值，NaN 表示按数据</summary>
    public double MinValue { get; set; } = double.NaN;

    public Separator Separator { get; set; } = new Separator();

    private void Redraw() => (Parent as UIElement)?.InvalidateVisual();
}

public class Separator
{
    /// <summary>每隔几个标签显示一个，NaN 表示每个都显示</summary>
    public double Step { get; set; } = double.NaN;
}

public class AxesCollection : ObservableCollection<Axis>
{
}
