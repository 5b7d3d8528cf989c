/*
 * Plain display row for a work record, without change notification, so a bound view does not pick
 * up later changes. The angle, rotate and flip results are text, and a flag says whether each
 * column applies.
 */
namespace Application.Record.Models;

/// <summary>
/// 工作记录的显示模型
/// </summary>
public class WorkRecordModel
{
    /// <summary>
    /// 本页序号
    /// </summary>
    public int Index { get; set; }

    public string? Barcode { get; set; }
    public int TrayNo { get; set; }
    public string? State { get; set; }
    public string? AngleStr { get; set; }
    public string? RotateStr { get; set; }
    public string? FlipStr { get; set; }
    public string? CompletedTime { get; set; }

    /// <summary>
    /// 项目是否启用包护角、旋转、翻转（决定对应列是否显示）
    /// </summary>
    public bool AngleEnabled { get; set; }
    public bool RotateEnabled { get; set; }
    public bool FlipEnabled { get; set; }
}
