/*
 * Caches the enabled project from the database in Project. OnUpdateProject reloads it with its
 * positions, ingredients and the trays of both grading machines. On any failure it logs the error
 * and sets Project to null.
 */
using Application.Share.Loggers;
using Cores.Ioc;
using Prirelin.Net.Entities.Projects;

namespace Application.Share.Prisms;

/// <summary>
/// 当前启用的项目
/// </summary>
public static class ProjectInfo
{
    public static ProjectConfig? Project { get; private set; }

    /// <summary>
    /// 从数据库重新加载启用的项目，包括井口、配方和两个分档机的档位
    /// </summary>
    public static ProjectConfig? OnUpdateProject()
    {
        try
        {
            // Both tray lists share one foreign key, so the DeviceIndex filters are what split the
            // trays between machine 1 and machine 2. If several projects are enabled, only the
            // first is used.
            Project = PrismProvider.DB.Queryable<ProjectConfig>()
                .Includes(m => m.FlowLinePositions)
                .Includes(m => m.Ingredients)
                .Includes(x => x.Grading2Trays.Where(h => h.DeviceIndex == 2).ToList())
                .Includes(y => y.GradingTrays.Where(n => n.DeviceIndex == 1).ToList())
                .First(m => m.IsEnabled);
        }
        catch (Exception ex)
        {
            LoggerService.LoggerError($"【项目】加载项目出错:{ex.Message}", ex, null, nameof(OnUpdateProject),
                $"【Project】Load project error: {ex.Message}");
            // Clearing Project keeps callers from using a stale project after a failed reload.
            Project = null;
        }

        return Project;
    }
}
