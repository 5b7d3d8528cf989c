/*
 * Carries one component's data through the process steps on ProcessEvent. Handlers advance it with
 * SetNextProcess and republish it. It holds the barcode, virtual id, tray and layer, recipe
 * command values, result and timings, plus lists of virtual and tray info.
 */
using Application.Share.Types;

namespace Application.Share.Models;

/// <summary>
/// 一个组件的流程数据，随ProcessEvent传递
/// </summary>
public class ProcessContext
{
    /// <summary>
    /// 当前步骤
    /// </summary>
    public ProcessEventType CurrentEvent { get; set; }

    public string? Barcode { get; set; }
    public int VirtualId { get; set; }
    public int TrayNo { get; set; }
    public int Layer { get; set; }

    // 配方：护角、翻转、旋转的命令值
    public string? IngredientAngle { get; set; }
    public string? IngredientFlip { get; set; }
    public string? IngredientRotate { get; set; }

    /// <summary>
    /// 流水线已放行组件
    /// </summary>
    public bool ReleaseModule { get; set; }

    /// <summary>
    /// 结果：合格/失败
    /// </summary>
    public bool Result { get; set; }

    public string? Description { get; set; }
    public string? WorkSheetNo { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }

    /// <summary>
    /// 耗时（毫秒）
    /// </summary>
    public double TimeCost => (EndTime - StartTime).TotalMilliseconds;

    /// <summary>
    /// Both lists start empty, so they are non-null unless a caller assigns null.
    /// </summary>
    public List<VirtualInfo> VirtualInfos { get; set; } = new();
    public List<TrayInfo> TrayInfos { get; set; } = new();

    /// <summary>
    /// 进入下一个步骤
    /// </summary>
    public void SetNextProcess(ProcessEventType eventType)
    {
        CurrentEvent = eventType;
    }
}
