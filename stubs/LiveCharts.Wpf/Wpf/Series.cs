// Stand-in for LiveCharts.Wpf's ColumnSeries and LineSeries: the values, title and options that the chart draws.
using LiveCharts.Wpf.Charts.Base;

namespace LiveCharts.Wpf;

public class ColumnSeries : Series
{
    /// <summary>最大柱宽</summary>
    public double MaxColumnWidth { get; set; } = 35;
}

public class LineSeries : Series
{
}
