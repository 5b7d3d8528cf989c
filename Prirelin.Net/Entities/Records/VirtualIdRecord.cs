/*
 * Row mapping a virtual number, VirId, to a tray number and layer, keyed by an auto-increment Id.
 */
using SqlSugar;

namespace Prirelin.Net.Entities.Records;

/// <summary>
/// 虚拟号对应的档位和层数
/// </summary>
public class VirtualIdRecord
{
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int Id { get; set; }

    public int VirId { get; set; }
    public int TrayNo { get; set; }
    public int Layer { get; set; }
}
