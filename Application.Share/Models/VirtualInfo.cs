/*
 * A line position name with its virtual number, tray and layer.
 */
namespace Application.Share.Models;

/// <summary>
/// 流水线井口的虚拟号及其档位和层数
/// </summary>
public class VirtualInfo
{
    public string? Name { get; set; }
    public int VirtualId { get; set; }
    public int TrayNo { get; set; }
    public int Layer { get; set; }
}
