// Stand-in for LiveCharts.Wpf.Charts.Base.Series: what every series carries.
namespace LiveCharts.Wpf.Charts.Base;

public abstract class Series : ISeriesView
{
    public IChartValues Values { get; set; }

    public string Title { get; set; }

    /// <summary>是否在点上显示数值</summary>
    public bool DataLabels { get; set; }
}
