namespace Application.Share.Types;

/// <summary>
/// 流程步骤
/// </summary>
public enum ProcessEventType
{
    /// <summary>
    /// 开始（没有条码地址时手动触发）
    /// </summary>
    START,

    /// <summary>
    /// 手动触发
    /// </summary>
    MANUAL,

    /// <summary>
    /// 已扫码
    /// </summary>
    SCANED,

    /// <summary>
    /// 已分配档位
    /// </summary>
    SCHED,

    /// <summary>
    /// 反馈数据到流水线
    /// </summary>
    FEEDBACK,

    /// <summary>
    /// 反馈完成
    /// </summary>
    FCOMP,

    /// <summary>
    /// 记录
    /// </summary>
    Record,

    /// <summary>
    /// 流程结束
    /// </summary>
    EndFlow
}
