/*
 * Loads stored work records from the database a page at a time, newest first, and can narrow them
 * to records whose barcode contains the Barcode text. The constructor reads the current project
 * and then loads page 1. After that, the refresh and paging commands change PageIndex and call
 * RefreshRecords. RefreshRecords runs the page query, recomputes TotalPages from a matching count
 * query and refills RecordModels on the UI thread. The project's angle, rotate and flip switches
 * are copied onto every row, and stored status labels are shown through the language manager.
 */
using Application.Record.Models;
using Application.Share.Attributes;
using Application.Share.Loggers;
using Application.Share.Prisms;
using Prirelin.Net.Entities.Projects;
using Prirelin.Net.Entities.Records;
using Prirelin.Net.Repositories;
using Cores.Extensions;
using Cores.Ioc;
using Mapster;
using Prism.Commands;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace Application.Record.ViewModels;

[MenuItem(Title = "记录功能",
    Header = "工作记录",
    IconCode = "\xE8A7",
    TargetView = "Application.Record.Views.RecordHistoryView")]
public class RecordHistoryViewModel : DialogViewModelBase
{
    /// <summary>
    /// The bound collection is cleared and refilled in place on each refresh rather than replaced,
    /// so the paging code never goes through this setter.
    /// </summary>
    private ObservableCollection<WorkRecordModel> _recordModels = new ObservableCollection<WorkRecordModel>();
    private ProjectConfig? _projectData;
    private string? _barcode;
    private int _totalPages;
    /// <summary>
    /// This is a 1-based page number; RefreshRecords turns it into a skip count of (PageIndex - 1)
    /// * PageSize.
    /// </summary>
    private int _pageIndex = 1;
    /// <summary>
    /// This is both the rows per page and the divisor for TotalPages, so it is expected to stay
    /// positive.
    /// </summary>
    private int _pageSize = 20;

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
    /// 过滤的二维码
    /// </summary>
    public string? Barcode
    {
        get => _barcode;
        set
        {
            // The comparison is ordinal, so null and empty count as different and changing from
            // null to empty still notifies.
            if (string.Equals(_barcode, value, StringComparison.Ordinal)) return;
            _barcode = value;
            // Each command property builds a new DelegateCommand on every read, so raising change
            // notifications for them makes bindings fetch fresh command instances.
            OnPropertyChanged(nameof(RefreshCommand));
            OnPropertyChanged(nameof(PagePreCommand));
            OnPropertyChanged(nameof(PageNextCommand));
            OnPropertyChanged(nameof(Barcode));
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
            // PageNextCommand caps the page against TotalPages, so its binding is refreshed
            // whenever the page count changes.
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
            OnPropertyChanged(nameof(RefreshCommand));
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
            OnPropertyChanged(nameof(RefreshCommand));
            OnPropertyChanged(nameof(PagePreCommand));
            OnPropertyChanged(nameof(PageNextCommand));
            OnPropertyChanged(nameof(PageSize));
        }
    }

    public RecordHistoryViewModel()
    {
        // ProjectData must be loaded before the first refresh, because each row's angle, rotate
        // and flip flags are copied from it.
        UpdateProject();
        RefreshRecords(PageIndex);
    }

    /// <summary>
    /// 刷新命令
    /// </summary>
    public ICommand RefreshCommand => new DelegateCommand<TextBox>(txt =>
    {
        // A non-blank filter restarts at page 1, since the old page number may lie beyond the
        // filtered result; with no filter the current page is reloaded.
        if (!string.IsNullOrWhiteSpace(Barcode)) PageIndex = 1;
        RefreshRecords(PageIndex);
    });

    /// <summary>
    /// 清除筛选命令
    /// </summary>
    public ICommand ClearBarcodeCommand => new DelegateCommand<TextBox>(txt => { Barcode = string.Empty; });

    /// <summary>
    /// 更新项目数据
    /// </summary>
    public void UpdateProject()
    {
        // If ProjectInfo has no project, the previously held ProjectData is kept rather than
        // cleared.
        var project = ProjectInfo.Project;
        if (project is null) return;
        ProjectData = project;
    }

    /// <summary>
    /// 刷新工作记录
    /// </summary>
    /// <param name="pageIndex"></param>
    private void RefreshRecords(int pageIndex)
    {
        try
        {
            // Records come newest first by Id, so page 3 with PageSize 20 skips 40 rows and takes
            // up to 20. The filtered branch keeps only records with a non-empty barcode that
            // contains the Barcode text.
            var records =
                string.IsNullOrWhiteSpace(Barcode)
                    ? PrismProvider.DB.Queryable<WorkRecord>()
                        .OrderByDescending(m => m.Id)
                        .Skip((pageIndex - 1) * PageSize)
                        .Take(PageSize).ToList()
                    : PrismProvider.DB.Queryable<WorkRecord>()
                        .Where(m => !string.IsNullOrEmpty(m.Barcode) && m.Barcode.Contains(Barcode))
                        .OrderByDescending(m => m.Id)
                        .Skip((pageIndex - 1) * PageSize)
                        .Take(PageSize).ToList();

            // The collection and page count are updated inside the dispatcher so bound controls
            // change on the UI thread; the count query runs there as well.
            PrismProvider.Dispatcher.Invoke(() =>
            {
                RecordModels.Clear();
                int index = 1;
                // The page count is the matching record count divided by PageSize and rounded up.
                // For example, 45 matches at 20 per page gives 2.25, so 3 pages; no matches gives
                // 0.
                TotalPages =
                    (int)Math.Ceiling(
                        (
                            string.IsNullOrWhiteSpace(Barcode)
                                ? PrismProvider.DB.Queryable<WorkRecord>().Count()
                                : PrismProvider.DB.Queryable<WorkRecord>()
                                    .Where(m => !string.IsNullOrEmpty(m.Barcode) &&
                                                m.Barcode.Contains(Barcode))
                                    .Count()
                        ) * 1.0d / PageSize);
                if (records is not null && records.Count > 0)
                    foreach (var record in records)
                    {
                        var model = record.Adapt<WorkRecordModel>();
                        // The stored time text is parsed back into a DateTime and reformatted with
                        // ToDateTimeString.
                        model.CompletedTime = Convert.ToDateTime(model.CompletedTime).ToDateTimeString();
                        model.AngleEnabled = ProjectData?.AngleEnabled ?? false;
                        model.RotateEnabled = ProjectData?.RotateEnabled ?? false;
                        model.FlipEnabled = ProjectData?.FlipEnabled ?? false;
                        // The status and the angle, rotate and flip labels are stored as keys and
                        // shown through the language manager; empty values stay empty instead of
                        // being looked up.
                        model.State = string.IsNullOrEmpty(model.State)
                            ? string.Empty
                            : PrismProvider.LanguageManager[model.State];
                        model.AngleStr = string.IsNullOrEmpty(model.AngleStr)
                            ? string.Empty
                            : PrismProvider.LanguageManager[model.AngleStr];
                        model.RotateStr = string.IsNullOrEmpty(model.RotateStr)
                            ? string.Empty
                            : PrismProvider.LanguageManager[model.RotateStr];
                        model.FlipStr = string.IsNullOrEmpty(model.FlipStr)
                            ? string.Empty
                            : PrismProvider.LanguageManager[model.FlipStr];
                        // Index numbers the rows from 1 upward within the current page, not across
                        // all pages.
                        model.Index = index++;
                        RecordModels.Add(model);
                    }
            });
        }
        catch (Exception ex)
        {
            // Failures are logged and not rethrown; the view keeps whatever the collection held at
            // that point.
            LoggerService.LoggerInfo($"【记录】刷新工作记录失败:{ex.Message}", null, "RefreshRecords",
                $"【Record】Refresh work records error: {ex.Message}");
        }
    }

    public ICommand PagePreCommand => new DelegateCommand(() =>
    {
        // Steps back one page and floors at 1, so on page 1 this simply reloads page 1.
        PageIndex -= 1;
        PageIndex = PageIndex < 1 ? 1 : PageIndex;
        RefreshRecords(PageIndex);
    });

    public ICommand PageNextCommand => new DelegateCommand(() =>
    {
        // Steps forward, caps at TotalPages, then lifts 0 to 1. With 3 pages, page 3 goes to 4 and
        // back to 3. With 0 pages, page 1 goes to 2, then 0, then 1.
        PageIndex += 1;
        PageIndex = PageIndex > TotalPages ? TotalPages : PageIndex;
        PageIndex = PageIndex == 0 ? 1 : PageIndex;
        RefreshRecords(PageIndex);
    });
}
