/*
 * Database row for a grading tray. ProjectConfigId links it to its project, and DeviceIndex tells
 * which grading machine it belongs to, which ProjectInfo uses to split the two tray lists.
 */
using SqlSugar;

namespace Prirelin.Net.Entities.Projects;

/// <summary>
/// 分档机档位：数量地址和最大数量地址
/// </summary>
public class GradingTray
{
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int Id { get; set; }

    public int ProjectConfigId { get; set; }

    /// <summary>
    /// 档位号
    /// </summary>
    public int Index { get; set; }

    public string? Name { get; set; }

    public string? ActualCountAddr { get; set; }

    public string? MaxCountAddr { get; set; }

    /// <summary>
    /// 分档机序号：1或2
    /// </summary>
    public int DeviceIndex { get; set; }
}
