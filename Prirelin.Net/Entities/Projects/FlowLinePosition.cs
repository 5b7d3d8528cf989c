/*
 * Database row for a line position, owned by a project through ProjectConfigId; Id is
 * auto-increment.
 */
using SqlSugar;

namespace Prirelin.Net.Entities.Projects;

/// <summary>
/// 流水线井口：名称和虚拟号地址
/// </summary>
public class FlowLinePosition
{
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int Id { get; set; }

    public int ProjectConfigId { get; set; }

    public string? Name { get; set; }

    public string? VirtualAddr { get; set; }
}
