// Stand-in for LiveCharts 0.9's core types (namespace LiveCharts): the series collection, the chart values
// that a series holds, and the legend position.
using System.Collections;
using System.Collections.ObjectModel;

namespace LiveCharts;

/// <summary>A series as the chart sees it: its values and its title.</summary>
public interface ISeriesView
{
    IChartValues Values { get; set; }

    string Title { get; set; }
}

/// <summary>The values of a series, read and written by index.</summary>
public interface IChartValues : IList
{
}

public class ChartValues<T> : ObservableCollection<T>, IChartValues
{
}

public class SeriesCollection : ObservableCollection<ISeriesView>
{
}

public enum LegendLocation
{
    Top
}
