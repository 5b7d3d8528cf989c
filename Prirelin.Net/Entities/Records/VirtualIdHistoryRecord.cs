/*
 * Header row of a virtual-number history snapshot, holding its creation time and the raw and full
 * position data as text; SqlSugar links its FlowLineRecord children through their
 * VirtualIdHistoryRecordId.
 */
using SqlSugar;

namespace Prirelin.Net.Entities.Records;

/// <summary>
/// 流水线虚拟号的历史记录
/// </summary>
public class VirtualIdHistoryRecord
{
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int Id { get; set; }

    public DateTime CreateTime { get; set; }
    public string? RawPositionData { get; set; }
    public string? FullPositionData { get; set; }

    [Navigate(NavigateType.OneToMany, nameof(FlowLineRecord.VirtualIdHistoryRecordId))]
    public List<FlowLineRecord>? FlowLineRecords { get; set; }
}
