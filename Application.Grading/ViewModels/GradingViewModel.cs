/*
 * Feeds a LiveCharts chart with per-tray counts for the grading screen. The constructor reads the
 * project to fix the tray count, then subscribes to events: grading updates write actual and set
 * counts into series 1 and 2 (and queue layers into series 0), and flow-line updates count items
 * per tray into series 0. Only UpdateChartData builds the series, first when LoadedEventCommand
 * hands over the view's chart, then again on view switches and language changes. The update
 * handlers share _lock and skip while _updateChart marks a pending rebuild; until the series
 * exist, their data is dropped.
 */
using Application.Grading.Views;
using Application.Share.Events;
using Application.Share.Loggers;
using Application.Share.Models;
using Application.Share.Prisms;

using Prirelin.Net.Entities.Projects;

using CommunityToolkit.Mvvm.ComponentModel;

using Cores.Events;
using WellaVia.Utilities.Locks;
using Cores.Ioc;

using LiveCharts;
using LiveCharts.Wpf;

using Mapster;

using Prism.Commands;
using Prism.Events;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Application.Grading.ViewModels
{
    public class GradingViewModel : ObservableObject
    {
        private SeriesCollection _seriesCollection;
        public SeriesCollection SeriesCollection
        {
            get => _seriesCollection;
            set
            {
                if (Equals(_seriesCollection, value)) return;

                _seriesCollection = value;
                // Also signals LoadedEventCommand; its getter builds a new command on each read,
                // so bindings pick up a fresh instance.
                OnPropertyChanged(nameof(LoadedEventCommand));
                OnPropertyChanged(nameof(SeriesCollection));
            }
        }

        private ObservableCollection<string> _labels;
        public ObservableCollection<string> Labels
        {
            get => _labels;
            set
            {
                if (Equals(_labels, value)) return;

                _labels = value;
                OnPropertyChanged(nameof(LoadedEventCommand));
                OnPropertyChanged(nameof(Labels));
            }
        }

        private ProjectConfig _project;
        /// <summary>
        /// Counts grading updates dropped because the chart does not exist yet; only some of them
        /// are logged.
        /// </summary>
        private int countFailed = 0;
        /// <summary>
        /// Maximum column width applied to both column series.
        /// </summary>
        private int _columnWidth = 20;
        /// <summary>
        /// True while a view-switch or language rebuild is pending; both update handlers return at
        /// once instead of writing into series that are being replaced.
        /// </summary>
        private bool _updateChart = false;
        /// <summary>
        /// Serialises the grading and flow-line handlers' writes into the series.
        /// </summary>
        private SimpleHybirdLock _lock = new SimpleHybirdLock();

        /// <summary>
        /// Chart control taken from the view on first load; needed to push a rebuilt series set
        /// onto it.
        /// </summary>
        private LiveCharts.Wpf.CartesianChart _lvc;
        /// <summary>
        /// Number of trays (x-axis categories) the chart is built with; set by UpdateProject.
        /// </summary>
        private int _trayCount = 0;
        /// <summary>
        /// Makes the empty-project message box appear only once.
        /// </summary>
        private bool _init = false;

        private readonly IEventAggregator _ea;

        public GradingViewModel(IEventAggregator ea)
        {
            this._ea = ea;

            // Runs before subscribing so _trayCount is known when the view first loads.
            UpdateProject();

            PrismProvider.EventAggregator.GetEvent<UpdateProjectEvent>().Subscribe(() =>
            {
                UpdateProject();
            });

            PrismProvider.EventAggregator.GetEvent<GradingEvent>().Subscribe((ctx) =>
            {
                if (_updateChart) return;

                try
                {
                    _lock.Enter();

                    if (SeriesCollection == null || SeriesCollection.Count == 0)
                    {
                        // The post-increment means dropped updates 1, 21, 41 and so on are logged
                        // (countFailed values 0, 20, 40).
                        if (countFailed++ % 20 == 0)
                        {
                            LoggerService.LoggerInfo($"【分档机图表】事件中的图表未初始化", null, ".ctor", $"【Chart】Has not initialized");
                        }

                        return; // 没初始化好的话，这里先不处理
                    }

                    // Sorted by tray number; TrayNo is 1-based, so tray 3 writes index 2 of each
                    // series.
                    List<TrayInfo> infos = ctx.OrderBy(m => m.TrayNo).ToList();
                    if (infos == null || infos.Count == 0) return;

                    for (int i = 0; i < ctx.Count; i++)
                    {
                        (SeriesCollection[1].Values as IChartValues)[infos[i].TrayNo - 1] = infos[i].ActCount;
                        (SeriesCollection[2].Values as IChartValues)[infos[i].TrayNo - 1] = infos[i].MaxCount;

                        // In queue mode, series 0 shows the queue layer for the tray, or 0 when
                        // the queue has no entry for it.
                        if (_project != null && _project.QueueGradingEnabled && QueueGradingInfo.GetTrayInfos() != null)
                        {
                            TrayInfo info = QueueGradingInfo.GetTrayInfo(infos[i].TrayNo);
                            int layer = info?.Layer ?? 0;
                            (SeriesCollection[0].Values as IChartValues)[infos[i].TrayNo - 1] = layer;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerService.LoggerError($"【分档机图表】错误消息【{ex.Message}】", ex, null, ".ctor", $"【Chart】error: {ex.Message}");
                }
                finally
                {
                    _lock.Leave();
                }
            });

            PrismProvider.EventAggregator.GetEvent<FlowLineNodeEvent>().Subscribe((ctx) =>
            {
                if (_updateChart) return;

                try
                {
                    _lock.Enter();

                    if (ctx == null || ctx.Count == 0) return;

                    // Maps a zero-based tray index to the number of distinct virtual items on that
                    // tray.
                    Dictionary<int, int> dict = new Dictionary<int, int>();

                    // Each VirtualId counts once: nodes A(tray 2), A(tray 2), B(tray 2) and C(tray
                    // 1) give {1: 2, 0: 1}, so series 0 becomes 1, 2, 0, 0 and so on.
                    var virtualInfos = ctx.Adapt<List<VirtualInfo>>().DistinctBy(m => m.VirtualId).ToList();
                    foreach (var node in virtualInfos)
                    {
                        int key = node.TrayNo - 1;
                        // Nodes with TrayNo 0 or below belong to no tray and are skipped.
                        if (key < 0) continue;

                        if (dict.ContainsKey(key)) dict[key] += 1;
                        else dict.Add(node.TrayNo - 1, 1);
                    }

                    if (SeriesCollection == null || SeriesCollection.Count == 0) return; // 没初始化好的话，这里先不处理

                    // Walks the existing series length, so dictionary keys beyond the built tray
                    // count are ignored.
                    for (int i = 0; i < SeriesCollection[0].Values.Count; i++)
                    {
                        // 有就先重置数量，没有就默认0
                        if (dict.ContainsKey(i))
                        {
                            (SeriesCollection[0].Values as IChartValues)[i] = dict.TryGetValue(i, out int val) ? val : 0;
                        }
                        else
                        {
                            (SeriesCollection[0].Values as IChartValues)[i] = 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerService.LoggerError($"【流水线图表】错误消息【{ex.Message}】", ex, null, ".ctor", $"【Chart】error: {ex.Message}");
                }
                finally
                {
                    _lock.Leave();
                }
            });

            // 主功能选择事件，切换视图的时候再重新刷新下X轴的名称
            _ea.GetEvent<MainFunctionActiveEvent>().Subscribe((str) =>
            {
                // The filter below limits this handler to the payload equal to the localized name
                // of the grading function.
                try
                {
                    // Set before the wait so incoming updates skip until the rebuild finishes; the
                    // finally block resets it even if the invoke throws.
                    _updateChart = true;

                    // Blocks the publishing thread for 200 ms before rebuilding on the UI
                    // dispatcher.
                    System.Threading.Tasks.Task.Delay(200).Wait();
                    PrismProvider.Dispatcher.Invoke(() =>
                    {
                        UpdateChartData(_trayCount);
                    });
                }
                finally
                {
                    _updateChart = false;
                }
            }, arg => arg.Equals(PrismProvider.LanguageManager["分档主功能"]));

            // 语言切换后，重新的横坐标也要刷新下
            PrismProvider.EventAggregator.GetEvent<SetLanguageEvent>().Subscribe(() =>
            {
                // Nothing to redraw until the view's chart has been captured.
                if (_lvc == null) return;

                try
                {
                    _updateChart = true;

                    System.Threading.Tasks.Task.Delay(200).Wait();
                    PrismProvider.Dispatcher.Invoke(() =>
                    {
                        UpdateChartData(_trayCount);
                    });
                }
                finally
                {
                    _updateChart = false;
                }
            });
        }

        /// <summary>
        /// Invoked with the GradingView. It keeps the first view's chart and rebuilds the series on
        /// every load, which resets all values to 0 until new updates arrive.
        /// </summary>
        public ICommand LoadedEventCommand
        {
            get => new DelegateCommand<GradingView>((view) =>
            {
                if (_lvc == null)
                {
                    _lvc = view.lvc;
                }

                UpdateChartData(_trayCount);
            });
        }

        /// <summary>
        /// 更新项目
        /// </summary>
        public void UpdateProject()
        {
            // Falls back to ProjectInfo.OnUpdateProject when no current project exists; if there
            // is still none, _trayCount stays as it was.
            _project = ProjectInfo.Project;
            if (_project == null)
            {
                _project = ProjectInfo.OnUpdateProject();
                if (_project == null)
                {
                    if (!_init)
                    {
                        _init = true;
                        MessageBox.Show("【项目】更新后还是为空");
                    }

                    LoggerService.LoggerInfo($"【项目】项目为空", null, nameof(UpdateProject), $"【Porject】Has no enabled project");
                    return;
                }
            }

            // Sums the trays of enabled devices: device 1 with 12 trays and device 2 with 8 gives
            // 20. With neither device enabled, GradingCount is used alone.
            int trayCount = 0;
            if (_project.GradingDeviceEnabled) trayCount += _project.GradingCount;
            if (_project.GradingDevice2Enabled) trayCount += _project.Grading2Count;
            if (trayCount == 0) trayCount = _project.GradingCount;

            LoggerService.LoggerInfo($"【项目】挡位总数:{trayCount}", null, nameof(UpdateProject), $"【Porject】Tray count is {trayCount}");

            // 设备个数有值
            if (trayCount == 0) return;

            // 之前的数量等于最新的数量，那么无需更新
            if (_trayCount == trayCount) return;

            // Only stores the count; the chart picks it up at its next rebuild (load, view switch
            // or language change).
            _trayCount = trayCount;
        }

        /// <summary>
        /// 更新图表数据
        /// </summary>
        /// <param name="maxTrays"></param>
        private void UpdateChartData(int maxTrays)
        {
            try
            {
                // Series titles depend on the project, so no project means no chart.
                if (_project == null) return;

                // 清空现有数据
                SeriesCollection?.Clear();

                // The index order is fixed: 0 is the queue or flow-line count, 1 the
                // grading-machine count, 2 the set tray count. The event handlers write by these
                // indices.
                SeriesCollection = new SeriesCollection()
                {
                    new ColumnSeries
                    {
                        Values = new ChartValues<int>(),
                        DataLabels = true,
                        Title = PrismProvider.LanguageManager[_project.QueueGradingEnabled ? "队列数量" : "流水线数量"],
                        MaxColumnWidth = _columnWidth,
                    },
                    new ColumnSeries
                    {
                        Values = new ChartValues<int>(),
                        DataLabels = true,
                        Title = PrismProvider.LanguageManager["分档机数量"],
                        MaxColumnWidth = _columnWidth,
                    },
                    new LineSeries
                    {
                        Values = new ChartValues<int>(),
                        DataLabels = true,
                        Title = PrismProvider.LanguageManager["挡位设定数量"],
                    }
                };

                LoggerService.LoggerInfo($"【项目】初始化图表", null, nameof(UpdateChartData), $"【Porject】Start to initialize chart");

                // Adds one zero point per series and one label per tray. For example, maxTrays 3
                // gives labels for trays 1 to 3 with the localized prefix; maxTrays 0 leaves
                // everything empty.
                Labels = new ObservableCollection<string>();
                for (int i = 0; i < maxTrays; i++)
                {
                    SeriesCollection[0].Values.Add(0);
                    SeriesCollection[1].Values.Add(0);
                    SeriesCollection[2].Values.Add(0);

                    Labels.Add($"{PrismProvider.LanguageManager["挡位"]}{i + 1}");
                }

                // 重新绘制（刷新下x轴的标题
                if (_lvc != null && _lvc.Series != null)
                {
                    // Assigned to the control directly, on the dispatcher, so the chart shows the
                    // new series and titles.
                    PrismProvider.Dispatcher.Invoke(() =>
                    {
                        _lvc.Series.Clear();
                        _lvc.Series = SeriesCollection;
                    });
                }
            }
            catch { }
        }
    }
}
