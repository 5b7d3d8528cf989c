/*
 * Database row for a project. It holds feature switches, the line device connection, line
 * addresses, recipe commands, grading limits and retry settings. Four one-to-many lists are filled
 * only when a query includes them. ProjectInfo keeps the row whose IsEnabled is set.
 */
using SqlSugar;

namespace Prirelin.Net.Entities.Projects;

/// <summary>
/// 项目配置：流水线设备、地址、分档和写入设置
/// </summary>
public class ProjectConfig
{
    /// <summary>
    /// Auto-increment key, which child rows store as their ProjectConfigId.
    /// </summary>
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int Id { get; set; }

    /// <summary>
    /// 当前启用的项目
    /// </summary>
    public bool IsEnabled { get; set; }

    public bool QueueGradingEnabled { get; set; }
    public bool VirIdEnabled { get; set; }
    public bool AngleEnabled { get; set; }
    public bool FlipEnabled { get; set; }
    public bool RotateEnabled { get; set; }

    /// <summary>
    /// 到位信号取自数据库中的流水线状态
    /// </summary>
    public bool BarcodeCheckFlag { get; set; }

    public bool GradingDeviceEnabled { get; set; }
    public bool GradingDevice2Enabled { get; set; }
    public bool FLFeedbackEnabled { get; set; }
    public bool ScannerEnabled { get; set; }
    public bool ReverseString { get; set; }

    // 流水线地址
    public string? FLVirIdAddr { get; set; }
    public string? FLTrayNoAddr { get; set; }
    public string? FLAngleAddr { get; set; }
    public string? FLFlipAddr { get; set; }
    public string? FLRotateAddr { get; set; }
    public string? FLFeedbackAddr { get; set; }
    public string? FLHbAddr { get; set; }
    public string? FLInpositionAddr { get; set; }
    public string? BarcodeAddress { get; set; }
    public int? BarcodeLength { get; set; }

    /// <summary>
    /// 心跳间隔（毫秒）
    /// </summary>
    public int FLHbInterval { get; set; }

    // 流水线设备
    public string? FlowLineDeviceType { get; set; }
    public string? FlowLineDeviceName { get; set; }
    public string? FlowLineDeviceIp { get; set; }
    public int FlowLineDevicePort { get; set; }
    public string? FlowLineEndianType { get; set; }
    public int FlowLineAddrOffset { get; set; }

    // 配方命令
    public string? AngleOkCmd { get; set; }
    public string? RotateLeftCmd { get; set; }
    public string? RotateRightCmd { get; set; }
    public string? FlipOkCmd { get; set; }

    // 分档
    public int MaxTrays { get; set; }
    public int GradingCount { get; set; }
    public int Grading2Count { get; set; }

    // 重试
    public int LayerFailedCount { get; set; }
    public int DataWriteFailedCount { get; set; }
    public int DataWriteFailedDelayMs { get; set; }

    /// <summary>
    /// Navigate links the child rows whose ProjectConfigId equals this Id; without Includes the
    /// list stays null. GradingTrays and Grading2Trays use this same key, so each would hold every
    /// tray of the project unless the query filters by DeviceIndex, as ProjectInfo does.
    /// </summary>
    [Navigate(NavigateType.OneToMany, nameof(FlowLinePosition.ProjectConfigId))]
    public List<FlowLinePosition>? FlowLinePositions { get; set; }

    [Navigate(NavigateType.OneToMany, nameof(Ingredient.ProjectConfigId))]
    public List<Ingredient>? Ingredients { get; set; }

    /// <summary>
    /// 分档机1的档位（DeviceIndex为1）
    /// </summary>
    [Navigate(NavigateType.OneToMany, nameof(GradingTray.ProjectConfigId))]
    public List<GradingTray>? GradingTrays { get; set; }

    /// <summary>
    /// 分档机2的档位（DeviceIndex为2）
    /// </summary>
    [Navigate(NavigateType.OneToMany, nameof(GradingTray.ProjectConfigId))]
    public List<GradingTray>? Grading2Trays { get; set; }
}
