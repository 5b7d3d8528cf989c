/*
 * Writes each finished process run to the database as a work record, keeps a running OK/NG
 * production counter, and shows the latest records a page at a time. The constructor loads the
 * enabled project, the first page and the stored counter, then subscribes to the process event
 * twice. The Record handler inserts the record with up to five attempts, republishes the context
 * as EndFlow and updates the counter. The EndFlow handler clears the provider's flow flags.
 * ProjectData supplies the command values used to label each record and the switches copied onto
 * each displayed row.
 */
using Application.Record.Models;
using Application.Share.Events;
using Application.Share.Loggers;
using Application.Share.Models;
using Application.Share.Prisms;
using Application.Share.Types;
using Prirelin.Net.Entities.Projects;
using Prirelin.Net.Entities.Records;
using Prirelin.Net.Repositories;
using Cores.Extensions;
using Cores.Ioc;
using Mapster;
using Prism.Commands;
using Prism.Events;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Application.Record.ViewModels;

public class RecordViewModel : ObservableObject
{
    /// <summary>
    /// While this is true, each insert that completes without an exception reloads the current
    /// page; while false, the list stays as it is until the user pages.
    /// </summary>
    private bool _refreshRecordFlag = true;
    private ObservableCollection<WorkRecordModel> _recordModels = new ObservableCollection<WorkRecordModel>();
    private ProjectConfig? _projectData;
    private int _totalPages;
    private int _pageIndex = 1;
    private int _pageSize = 10;
    /// <summary>
    /// This is the in-memory copy of the production counter row. Its Barcode holds the last counted
    /// barcode, so the same part is not counted twice in a row.
    /// </summary>
    private ProductionCountModel _proCount = new ProductionCountModel();

    /// <summary>
    /// 是否实时关注刷新记录
    /// </summary>
    public bool RefreshRecordFlag
    {
        get => _refreshRecordFlag;
        set
        {
            if (_refreshRecordFlag == value) return;
            _refreshRecordFlag = value;
            OnPropertyChanged(nameof(RefreshRecordFlag));
        }
    }

    /// <summary>
    /// 工作记录集合
    /// </summary>
    public ObservableCollection<WorkRecordModel> RecordModels
    {
        get => _recordModels;
        set
        {
            if (Equals(_recordModels, value)) return;
            _recordModels = value;
            OnPropertyChanged(nameof(RecordModels));
        }
    }

    /// <summary>
    /// 当前的项目数据
    /// </summary>
    public ProjectConfig? ProjectData
    {
        get => _projectData;
        set
        {
            if (Equals(_projectData, value)) return;
            _projectData = value;
            OnPropertyChanged(nameof(ProjectData));
        }
    }

    /// <summary>
    /// 总页数
    /// </summary>
    public int TotalPages
    {
        get => _totalPages;
        set
        {
            if (_totalPages == value) return;
            _totalPages = value;
            OnPropertyChanged(nameof(PageNextCommand));
            OnPropertyChanged(nameof(TotalPages));
        }
    }

    /// <summary>
    /// 当前页码
    /// </summary>
    public int PageIndex
    {
        get => _pageIndex;
        set
        {
            if (_pageIndex == value) return;
            _pageIndex = value;
            OnPropertyChanged(nameof(PagePreCommand));
            OnPropertyChanged(nameof(PageNextCommand));
            OnPropertyChanged(nameof(PageIndex));
        }
    }

    /// <summary>
    /// 每页数量
    /// </summary>
    public int PageSize
    {
        get => _pageSize;
        set
        {
            if (_pageSize == value) return;
            _pageSize = value;
            OnPropertyChanged(nameof(PagePreCommand));
            OnPropertyChanged(nameof(PageNextCommand));
            OnPropertyChanged(nameof(PageSize));
        }
    }

    public ProductionCountModel ProCount
    {
        get => _proCount;
        set
        {
            if (Equals(_proCount, value)) return;
            _proCount = value;
            OnPropertyChanged(nameof(ResetCounterCommand));
            OnPropertyChanged(nameof(ProCount));
        }
    }

    /// <summary>
    /// Holds the most recent deep copy of a published context, which the Record handler reuses and
    /// mutates.
    /// </summary>
    private ProcessContext? _context;

    /// <summary>
    /// 构造函数
    /// </summary>
    public RecordViewModel()
    {
        // Order matters here: ProjectData is loaded first because RefreshRecords copies its
        // switches onto each row.
        UpdateProject();
        RefreshRecords(PageIndex);
        InitCount();
        // 订阅记录事件
        PrismProvider.EventAggregator
            .GetEvent<ProcessEvent>()
            .Subscribe(context =>
            {
                // The handler works on a DeepCopy of the published context, and EndTime is stamped
                // before the record is built.
                _context = context.DeepCopy();
                _context.EndTime = DateTime.Now;
                // Up to five attempts are made. An exception logs the message and stack trace,
                // waits 300 ms and retries. Any attempt that finishes without an exception breaks
                // out, even when the insert reports zero rows. After five failures the flow
                // continues with no record saved.
                for (int i = 0; i < 5; i++)
                {
                    // Queue grading tray info is updated only for released modules when the
                    // project enables queue grading. Because it sits inside the attempt, a retry
                    // repeats it.
                    try
                    {
                        // 新增队列分级处理记录
                        if (_context.ReleaseModule && ProjectData is not null && ProjectData.QueueGradingEnabled)
                            QueueGradingInfo.AddOrUpdateTrayInfo(_context.TrayNo);
                        // A true Result stores one fixed status label and false stores the other;
                        // a null IngredientRotate is stored as an empty string.
                        var record = new WorkRecord
                        {
                            CompletedTime = DateTime.Now,
                            Barcode = _context.Barcode,
                            VirtualId = _context.VirtualId,
                            TrayNo = _context.TrayNo,
                            Layer = _context.Layer,
                            IsAngle = _context.IngredientAngle,
                            IsRotate = _context.IngredientRotate ?? string.Empty,
                            IsFlip = _context.IngredientFlip,
                            Remark = _context.Description,
                            TimeCost = _context.TimeCost,
                            WorkSheetNo = _context.WorkSheetNo,
                            State = _context.Result ? "合格" : "失败",
                        };
                        // Labels are derived only when a project is loaded, by comparing the
                        // context's commands with the project's configured command values. They
                        // are stored as fixed text that RefreshRecords later uses as language
                        // keys.
                        if (ProjectData is not null)
                        {
                            record.AngleStr = _context.IngredientAngle == ProjectData.AngleOkCmd
                                ? "包护角"
                                : "不包护角";
                            // Rotation has three outcomes: a match with RotateLeftCmd, a match
                            // with RotateRightCmd, or any other value, which counts as no
                            // rotation.
                            record.RotateStr = _context.IngredientRotate == ProjectData.RotateLeftCmd
                                ? "左旋转"
                                : _context.IngredientRotate == ProjectData.RotateRightCmd
                                    ? "右旋转"
                                    : "不旋转";
                            record.FlipStr = _context.IngredientFlip == ProjectData.FlipOkCmd ? "翻转" : "不翻转";
                        }

                        // The insert returns the affected row count, and a count above zero is
                        // logged as success.
                        var insertResult = PrismProvider.DB.Insertable(record).ExecuteCommand();
                        var logInfo =
                            $"【记录数据】结果:{(insertResult > 0 ? "成功" : "失败")}，总耗时:{record.TimeCost}ms";
                        LoggerService.LoggerInfo(logInfo, _context.Barcode, ".ctor",
                            $"【Record】Result:{(insertResult > 0 ? "OK" : "NG")}，time cost:{record.TimeCost}ms");
                        // Only the currently shown page is reloaded, and only while live refresh
                        // is on.
                        if (RefreshRecordFlag) RefreshRecords(PageIndex);
                    }
                    catch (Exception e)
                    {
                        LoggerService.LoggerInfo($"【记录数据】出错[{i + 1}]次:{e.Message}，重新写入数据到数据库", _context.Barcode,
                            ".ctor", $"【Record】Error:{e.Message}");
                        LoggerService.LoggerInfo($"【记录数据】出错[{i + 1}]次:{e.StackTrace}", _context.Barcode,
                            ".ctor", $"【Record】Error:{e.StackTrace}");
                        Task.Delay(300).Wait();
                        continue;
                    }
                    break;
                }

                // This runs after the loop, so the flow moves on to EndFlow even after five failed
                // attempts. Publishing hands the same copy to the EndFlow subscriber below.
                _context.SetNextProcess(ProcessEventType.EndFlow);
                PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Publish(_context);

                // The counter advances only when the barcode differs from the last counted one.
                // For example, 9 OK out of 12 gives an OK rate of 0.75, formatted as a percentage
                // string.
                if (_context.Barcode != ProCount.Barcode)
                {
                    ProCount.ModuleOKCount = _context.Result ? ProCount.ModuleOKCount + 1 : ProCount.ModuleOKCount;
                    ProCount.ModuleNGCount = !_context.Result ? ProCount.ModuleNGCount + 1 : ProCount.ModuleNGCount;
                    ProCount.ModuleCount += 1;
                    ProCount.Barcode = _context.Barcode ?? string.Empty;
                    ProCount.ModuleOkRate = (ProCount.ModuleOKCount * 1.0 / ProCount.ModuleCount).ToString("P");
                    try
                    {
                        // A failed counter update is only logged; the in-memory counts still keep
                        // the increment.
                        PrismProvider.DB.Updateable(ProCount.Adapt<ProductionCount>()).ExecuteCommand();
                    }
                    catch (Exception e)
                    {
                        LoggerService.LoggerInfo($"【记录】更新生产计数失败:{e.Message}");
                    }
                }
            }, arg => arg.CurrentEvent == ProcessEventType.Record);

        // 订阅结束流程事件
        PrismProvider.EventAggregator
            .GetEvent<ProcessEvent>()
            .Subscribe(context =>
            {
                // This handler runs on a background thread and only for contexts whose
                // CurrentEvent is EndFlow. The finally block resets the manual trigger and process
                // flags whether or not logging throws.
                try
                {
                    LoggerService.LoggerInfo("【结束流程】本次流程结束", context.Barcode);
                }
                catch (Exception e)
                {
                    LoggerService.LoggerInfo($"【结束流程】出错:{e.Message}", context.Barcode);
                }
                finally
                {
                    PrismProvider.ManulTriggerFlow = false;
                    PrismProvider.PrcressFlag = false;
                }
            }, ThreadOption.BackgroundThread, false, arg => arg.CurrentEvent == ProcessEventType.EndFlow);
    }

    private void InitCount()
    {
        // Takes the first counter row with a positive Id. If there is none, a zeroed row is
        // inserted and the returned entity is adopted, so the model carries the database's values
        // for later updates.
        var productionCount = PrismProvider.DB.Queryable<ProductionCount>().First(m => m.Id > 0);
        if (productionCount is null)
        {
            ProCount.ModuleOKCount = 0;
            ProCount.ModuleNGCount = 0;
            ProCount.ModuleCount = 0;
            ProCount.ModuleOkRate = "0%";
            ProCount.RecordTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var result = PrismProvider.DB.Insertable(ProCount.Adapt<ProductionCount>()).ExecuteReturnEntity();
            if (result == null)
            {
                // If the insert returns nothing, a message box is shown and ProCount stays as the
                // zeroed, unsaved model.
                MessageBox.Show("生产数据添加失败", "生产数据添加失败提醒");
                return;
            }

            ProCount = result.Adapt<ProductionCountModel>();
            return;
        }
        ProCount = productionCount.Adapt<ProductionCountModel>();
    }

    /// <summary>
    /// 更新项目数据
    /// </summary>
    public void UpdateProject()
    {
        try
        {
            // Loads the first enabled project with its flow line positions, its ingredients and
            // both grading tray lists. Grading2Trays is filtered to DeviceIndex 2 and GradingTrays
            // to DeviceIndex 1. On failure a message box shows the error and ProjectData keeps its
            // previous value.
            ProjectData = PrismProvider.DB.Queryable<ProjectConfig>()
                .Includes(m => m.FlowLinePositions)
                .Includes(m => m.Ingredients)
                .Includes(x => x.Grading2Trays.Where(h => h.DeviceIndex == 2).ToList())
                .Includes(y => y.GradingTrays.Where(n => n.DeviceIndex == 1).ToList())
                .First(m => m.IsEnabled);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "RecordViewModel记录项目更新");
        }
    }

    /// <summary>
    /// 刷新工作记录
    /// </summary>
    /// <param name="pageIndex"></param>
    private void RefreshRecords(int pageIndex)
    {
        // Any failure here is swallowed without logging, leaving the list as it stood.
        try
        {
            // Records come newest first by Id; with the default PageSize of 10, page 2 skips 10
            // rows and takes up to 10.
            var records = PrismProvider.DB.Queryable<WorkRecord>()
                .OrderByDescending(m => m.Id)
                .Skip((pageIndex - 1) * PageSize)
                .Take(PageSize).ToList();
            PrismProvider.Dispatcher.Invoke(() =>
            {
                RecordModels.Clear();
                int index = 1;
                // Total pages is the full record count over PageSize, rounded up, so 23 records
                // give 3 pages.
                TotalPages = (int)Math.Ceiling(PrismProvider.DB.Queryable<WorkRecord>().Count() * 1.0d / PageSize);
                if (records is not null && records.Count > 0)
                {
                    // A mapping config is built on each refresh; it formats CompletedTime with
                    // ToDateTimeString while copying the other fields.
                    var config = new TypeAdapterConfig();
                    config.ForType<WorkRecord, WorkRecordModel>()
                        .Map(dest => dest.CompletedTime, src => src.CompletedTime.ToDateTimeString());
                    foreach (var record in records)
                    {
                        var model = record.Adapt<WorkRecordModel>(config);
                        model.AngleEnabled = ProjectData?.AngleEnabled ?? false;
                        model.RotateEnabled = ProjectData?.RotateEnabled ?? false;
                        model.FlipEnabled = ProjectData?.FlipEnabled ?? false;
                        // Labels are read from the entity, so whitespace-only values also stay
                        // empty; non-empty values go through the language manager.
                        model.State = string.IsNullOrWhiteSpace(record.State)
                            ? ""
                            : PrismProvider.LanguageManager[record.State];
                        model.AngleStr = string.IsNullOrWhiteSpace(record.AngleStr)
                            ? ""
                            : PrismProvider.LanguageManager[record.AngleStr];
                        model.RotateStr = string.IsNullOrWhiteSpace(record.RotateStr)
                            ? ""
                            : PrismProvider.LanguageManager[record.RotateStr];
                        model.FlipStr = string.IsNullOrWhiteSpace(record.FlipStr)
                            ? ""
                            : PrismProvider.LanguageManager[record.FlipStr];
                        model.Index = index++;
                        RecordModels.Add(model);
                    }
                }
            });
        }
        catch
        {
            // ignored
        }
    }

    public ICommand PagePreCommand => new DelegateCommand(() =>
    {
        // Steps back one page and floors at 1 before reloading.
        PageIndex -= 1;
        PageIndex = PageIndex < 1 ? 1 : PageIndex;
        RefreshRecords(PageIndex);
    });

    public ICommand PageNextCommand => new DelegateCommand(() =>
    {
        // Steps forward, caps at TotalPages, and lifts 0 to 1 when there are no pages.
        PageIndex += 1;
        PageIndex = PageIndex > TotalPages ? TotalPages : PageIndex;
        PageIndex = PageIndex == 0 ? 1 : PageIndex;
        RefreshRecords(PageIndex);
    });

    public ICommand ResetCounterCommand => new DelegateCommand(() =>
    {
        // Only an explicit No cancels. On Yes, all counts, the rate and the record time are reset
        // and written back to the database.
        if (MessageBox.Show("是否复位所有的计数?", "计数复位", MessageBoxButton.YesNo) == MessageBoxResult.No) return;
        ProCount.ModuleOKCount = 0;
        ProCount.ModuleNGCount = 0;
        ProCount.ModuleCount = 0;
        ProCount.ModuleOkRate = "0%";
        ProCount.RecordTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        PrismProvider.DB.Updateable(ProCount.Adapt<ProductionCount>()).ExecuteCommand();
    });
}
