/*
 * Shared, mutable list of virtual-number record column names, starting empty.
 */
namespace Application.Share.Prisms;

/// <summary>
/// 虚拟号记录的列名
/// </summary>
public static class VirRecordNames
{
    public static List<string> Names { get; set; } = new();
}
