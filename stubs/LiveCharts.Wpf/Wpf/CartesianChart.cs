// Stand-in for LiveCharts.Wpf.CartesianChart: draws its series simply (columns side by side per label, lines
// through the label centres, value labels, the first X axis's labels, a Y scale and the legend).
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using LiveCharts.Wpf.Charts.Base;

namespace LiveCharts.Wpf;

public class CartesianChart : Chart
{
    private static readonly Brush[] Palette =
    {
        new SolidColorBrush(Color.FromRgb(0x21, 0x96, 0xF3)),
        new SolidColorBrush(Color.FromRgb(0xF4, 0x43, 0x36)),
        new SolidColorBrush(Color.FromRgb(0xFF, 0xC1, 0x07)),
        new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50)),
        new SolidColorBrush(Color.FromRgb(0x9C, 0x27, 0xB0)),
    };

    private static readonly Pen AxisPen = new Pen(Brushes.Gray, 1);

    /// <summary>
    /// Draws everything in one pass on each render, with no animation and no hover tooltip, both of
    /// which LiveCharts gives by default.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
    {
        const double legendHeight = 24;
        var series = Series?.ToList() ?? new List<ISeriesView>();
        var values = series.Select(s => ReadValues(s.Values)).ToList();
        var labels = AxisX.FirstOrDefault()?.Labels;
        var count = Math.Max(values.Select(v => v.Count).DefaultIfEmpty(0).Max(), labels?.Count ?? 0);

        var all = values.SelectMany(v => v).ToList();
        var min = AxisY.FirstOrDefault()?.MinValue ?? double.NaN;
        if (double.IsNaN(min)) min = Math.Min(0, all.DefaultIfEmpty(0).Min());
        var max = Math.Max(min, all.DefaultIfEmpty(0).Max());
        if (max <= min) max = min + 1;

        var plot = new Rect(40, legendHeight, Math.Max(0, ActualWidth - 48), Math.Max(0, ActualHeight - legendHeight - 20));
        if (plot.Width <= 0 || plot.Height <= 0) return;

        double Y(double v) => plot.Bottom - (Math.Max(v, min) - min) / (max - min) * plot.Height;

        // 坐标轴与 Y 轴刻度
        dc.DrawLine(AxisPen, plot.TopLeft, plot.BottomLeft);
        dc.DrawLine(AxisPen, plot.BottomLeft, plot.BottomRight);
        for (var i = 0; i <= 4; i++)
        {
            var v = min + (max - min) * i / 4;
            DrawText(dc, v.ToString("0.##", CultureInfo.CurrentCulture), new Point(plot.Left - 4, Y(v)), 1, 0.5);
        }

        if (count > 0)
        {
            var slot = plot.Width / count;
            var columns = series.OfType<ColumnSeries>().ToList();

            for (var k = 0; k < series.Count; k++)
            {
                var brush = Palette[k % Palette.Length];
                var points = values[k].Select((v, i) => new Point(plot.Left + slot * (i + 0.5), Y(v))).ToList();

                if (series[k] is ColumnSeries column)
                {
                    var width = Math.Min(column.MaxColumnWidth, slot * 0.8 / columns.Count);
                    var offset = (columns.IndexOf(column) - columns.Count / 2.0) * width;
                    foreach (var p in points)
                    {
                        dc.DrawRectangle(brush, null, new Rect(p.X + offset, p.Y, width, plot.Bottom - p.Y));
                    }

                    points = points.Select(p => new Point(p.X + offset + width / 2, p.Y)).ToList();
                }
                else
                {
                    var pen = new Pen(brush, 2);
                    for (var i = 1; i < points.Count; i++) dc.DrawLine(pen, points[i - 1], points[i]);
                    foreach (var p in points) dc.DrawEllipse(brush, null, p, 3, 3);
                }

                if ((series[k] as Series)?.DataLabels == true)
                {
                    for (var i = 0; i < points.Count; i++)
                    {
                        DrawText(dc, values[k][i].ToString(CultureInfo.CurrentCulture), points[i], 0.5, 1);
                    }
                }
            }

            // X 轴标签
            if (labels != null)
            {
                var step = AxisX[0].Separator?.Step ?? double.NaN;
                // A NaN or sub-one step shows every label here, whereas LiveCharts chooses a step
                // by itself when Step is NaN.
                var every = double.IsNaN(step) || step < 1 ? 1 : (int)step;
                for (var i = 0; i < labels.Count; i += every)
                {
                    DrawText(dc, labels[i], new Point(plot.Left + slot * (i + 0.5), plot.Bottom + 2), 0.5, 0);
                }
            }
        }

        // 图例（在上方）
        var x = plot.Left;
        // The legend is always drawn above the plot, whatever LegendLocation holds, while
        // LiveCharts places it by that property.
        for (var k = 0; k < series.Count; k++)
        {
            dc.DrawRectangle(Palette[k % Palette.Length], null, new Rect(x, 7, 10, 10));
            x += 14 + DrawText(dc, series[k].Title ?? string.Empty, new Point(x + 14, 4), 0, 0) + 12;
        }
    }

    private static List<double> ReadValues(IChartValues? values)
    {
        var list = new List<double>();
        if (values == null) return list;

        for (var i = 0; i < values.Count; i++) list.Add(Convert.ToDouble(values[i], CultureInfo.InvariantCulture));
        return list;
    }

    /// <summary>在 anchor 处写字，alignX/alignY 为文字宽高的比例偏移；返回文字宽度</summary>
    private double DrawText(DrawingContext dc, string text, Point anchor, double alignX, double alignY)
    {
        var formatted = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
            new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
            11, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        dc.DrawText(formatted, new Point(anchor.X - formatted.Width * alignX, anchor.Y - formatted.Height * alignY));
        return formatted.Width;
    }
}
