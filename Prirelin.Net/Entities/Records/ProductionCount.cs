/*
 * Production tally row: OK, NG and total module counts, with the OK rate and record time kept as
 * preformatted strings rather than numbers or dates.
 */
using SqlSugar;

namespace Prirelin.Net.Entities.Records;

/// <summary>
/// 生产计数
/// </summary>
public class ProductionCount
{
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int Id { get; set; }

    public int ModuleOKCount { get; set; }
    public int ModuleNGCount { get; set; }
    public int ModuleCount { get; set; }
    public string? ModuleOkRate { get; set; }
    public string? RecordTime { get; set; }
}
