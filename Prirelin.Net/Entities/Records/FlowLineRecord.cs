/*
 * Row of a virtual-number history snapshot: one named position and its virtual number, linked to
 * its parent by VirtualIdHistoryRecordId.
 */
using SqlSugar;

namespace Prirelin.Net.Entities.Records;

/// <summary>
/// 历史记录中一个井口的虚拟号
/// </summary>
public class FlowLineRecord
{
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int Id { get; set; }

    public int VirtualIdHistoryRecordId { get; set; }
    public string? Name { get; set; }
    public int VirtualId { get; set; }
}
