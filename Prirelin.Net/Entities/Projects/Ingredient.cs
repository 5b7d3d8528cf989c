/*
 * Recipe row linked to its project by ProjectConfigId, with an auto-increment key.
 */
using SqlSugar;

namespace Prirelin.Net.Entities.Projects;

/// <summary>
/// 项目的配方
/// </summary>
public class Ingredient
{
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int Id { get; set; }

    public int ProjectConfigId { get; set; }
}
