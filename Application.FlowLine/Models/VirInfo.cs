/*
 * Caches one virtual number together with its tray, its layer and how many times it was read.
 */
namespace Application.FlowLine.Models;

/// <summary>
/// 虚拟号缓存：档位、层数和本次读取到的次数
/// </summary>
public class VirInfo
{
    public int VirId { get; set; }
    public int TrayNo { get; set; }
    public int Layer { get; set; }
    public int Count { get; set; }
}
