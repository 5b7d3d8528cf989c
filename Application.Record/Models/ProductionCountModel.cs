/*
 * Observable display model for production counts. Each setter goes through SetProperty, which
 * raises change notification only when the value differs, so bound views refresh. It holds the OK,
 * NG and total counts, the record key and the last counted barcode.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Application.Record.Models;

/// <summary>
/// 生产计数的显示模型
/// </summary>
public class ProductionCountModel : ObservableObject
{
    private int _id;
    private int _moduleOKCount;
    private int _moduleNGCount;
    private int _moduleCount;
    /// <summary>
    /// Rate and time are stored as text, so any formatting has to happen before they are assigned.
    /// </summary>
    private string? _moduleOkRate;
    private string? _recordTime;
    private string? _barcode;

    /// <summary>
    /// 数据库记录的主键，更新时按它写回
    /// </summary>
    public int Id
    {
        get => _id;
        set => SetProperty(ref _id, value);
    }

    public int ModuleOKCount
    {
        get => _moduleOKCount;
        set => SetProperty(ref _moduleOKCount, value);
    }

    public int ModuleNGCount
    {
        get => _moduleNGCount;
        set => SetProperty(ref _moduleNGCount, value);
    }

    public int ModuleCount
    {
        get => _moduleCount;
        set => SetProperty(ref _moduleCount, value);
    }

    public string? ModuleOkRate
    {
        get => _moduleOkRate;
        set => SetProperty(ref _moduleOkRate, value);
    }

    public string? RecordTime
    {
        get => _recordTime;
        set => SetProperty(ref _recordTime, value);
    }

    /// <summary>
    /// 最近计数的条码，同一条码不重复计数
    /// </summary>
    public string? Barcode
    {
        get => _barcode;
        set => SetProperty(ref _barcode, value);
    }
}
