// Stand-in for LiveCharts.Wpf.Charts.Base.Chart: holds the series, the axes and the legend position that it is
// given, and redraws when they change or when Update is called.
using System.Collections;
using System.Collections.Specialized;
using System.Windows;

namespace LiveCharts.Wpf.Charts.Base;

public abstract class Chart : FrameworkElement
{
    /// <summary>
    /// Only assigning a new SeriesCollection redraws here; LiveCharts also redraws when series or
    /// their ChartValues change.
    /// </summary>
    public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
        nameof(Series), typeof(SeriesCollection), typeof(Chart),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    protected Chart()
    {
        AxisX.CollectionChanged += OnAxesChanged;
        AxisY.CollectionChanged += OnAxesChanged;
    }

    public SeriesCollection Series
    {
        get => (SeriesCollection)GetValue(SeriesProperty);
        set => SetValue(SeriesProperty, value);
    }

    public AxesCollection AxisX { get; } = new AxesCollection();

    public AxesCollection AxisY { get; } = new AxesCollection();

    public LegendLocation LegendLocation { get; set; }

    /// <summary>重新绘制图表</summary>
    public void Update(bool restartView = false, bool force = false)
    {
        // Both arguments are ignored here, while LiveCharts uses them.
        InvalidateVisual();
    }

    // 轴是图表的逻辑子元素，这样轴上的绑定能拿到图表的 DataContext
    protected override IEnumerator LogicalChildren => AxisX.Concat(AxisY).GetEnumerator();

    private void OnAxesChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.OldItems != null)
        {
            foreach (Axis axis in e.OldItems) RemoveLogicalChild(axis);
        }

        if (e.NewItems != null)
        {
            foreach (Axis axis in e.NewItems) AddLogicalChild(axis);
        }

        InvalidateVisual();
    }
}
