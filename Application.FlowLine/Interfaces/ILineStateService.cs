using Application.FlowLine.Interfaces.Dtos;

namespace Application.FlowLine.Interfaces;

/// <summary>
/// 流水线状态（数据库中）：组件是否到位
/// </summary>
public interface ILineStateService
{
    /// <summary>
    /// 读取流水线状态，没有时为null
    /// </summary>
    Task<LineStateDto?> GetLineStateAsync();

    /// <summary>
    /// 保存流水线状态，返回是否成功
    /// </summary>
    Task<bool> UpdateLineStateAsync(LineStateDto lineState);
}
