namespace Application.FlowLine.Interfaces.Dtos;

/// <summary>
/// 流水线状态：组件是否到位及其条码
/// </summary>
public record LineStateDto(bool ModuleInPosition, string Barcode);
