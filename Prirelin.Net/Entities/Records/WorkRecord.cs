/*
 * One finished work item: completion time, barcode, virtual number, tray and layer, angle, rotate
 * and flip flags and values, worksheet number, state, remark and time taken.
 */
using SqlSugar;

namespace Prirelin.Net.Entities.Records;

/// <summary>
/// 工作记录
/// </summary>
public class WorkRecord
{
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int Id { get; set; }

    public DateTime CompletedTime { get; set; }
    public string? Barcode { get; set; }
    public int VirtualId { get; set; }
    public int TrayNo { get; set; }
    public int Layer { get; set; }
    /// <summary>
    /// These flags are strings, not bools, so whatever text the writer stores is kept as is.
    /// </summary>
    public string? IsAngle { get; set; }
    public string? IsRotate { get; set; }
    public string? IsFlip { get; set; }
    public string? Remark { get; set; }
    public string? WorkSheetNo { get; set; }
    public string? State { get; set; }
    public string? AngleStr { get; set; }
    public string? RotateStr { get; set; }
    public string? FlipStr { get; set; }

    /// <summary>
    /// 耗时（毫秒）
    /// </summary>
    public double TimeCost { get; set; }
}
