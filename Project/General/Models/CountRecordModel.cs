/*
 * Display row for the counts and virtual-number history page: record id, index on the current
 * page, creation time as text, comma-separated raw and total counts, and one int per position.
 */
using Application.Share.Attributes;

namespace Project.General.Models;

/// <summary>
/// 数量和虚拟号记录的一行
/// 每个井口一个虚拟号属性：属性名与它的 VirDescription（井口名称，即 FlowLinePosition.Name）相同，
/// 因为记录按井口名称填值，视图按井口名称绑定
/// </summary>
public class CountRecordModel
{
    public int Id { get; set; }

    /// <summary>
    /// 本页序号
    /// </summary>
    public int Index { get; set; }

    /// <summary>
    /// Kept as text, so any date formatting happens where the row is built.
    /// </summary>
    public string? CreateTime { get; set; }

    /// <summary>
    /// 分档机数量信息（逗号分隔）
    /// </summary>
    public string? Raw { get; set; }

    /// <summary>
    /// 统计总数量信息（逗号分隔）
    /// </summary>
    public string? Total { get; set; }

    /// <summary>
    /// The attribute's second argument runs from 1 to 8, in step with the suffix of the name.
    /// </summary>
    [VirDescription("井口1", 1)]
    public int 井口1 { get; set; }

    [VirDescription("井口2", 2)]
    public int 井口2 { get; set; }

    [VirDescription("井口3", 3)]
    public int 井口3 { get; set; }

    [VirDescription("井口4", 4)]
    public int 井口4 { get; set; }

    [VirDescription("井口5", 5)]
    public int 井口5 { get; set; }

    [VirDescription("井口6", 6)]
    public int 井口6 { get; set; }

    [VirDescription("井口7", 7)]
    public int 井口7 { get; set; }

    [VirDescription("井口8", 8)]
    public int 井口8 { get; set; }
}
