/*
 * Counts for one tray: tray number, actual and maximum counts, and layer.
 */
namespace Application.Share.Models;

/// <summary>
/// 档位的数量信息
/// </summary>
public class TrayInfo
{
    public int TrayNo { get; set; }
    public int ActCount { get; set; }
    public int MaxCount { get; set; }
    public int Layer { get; set; }
}
