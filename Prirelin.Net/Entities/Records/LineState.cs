/*
 * Table row holding whether a module is in position on the line and its barcode, keyed by an
 * auto-increment Id.
 */
using SqlSugar;

namespace Prirelin.Net.Entities.Records;

/// <summary>
/// 流水线状态：组件是否到位及其条码（一行）
/// </summary>
public class LineState
{
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int Id { get; set; }

    public bool ModuleInPosition { get; set; }
    public string? Barcode { get; set; }
}
