/*
 * Process-wide tally of released layers per tray. Every method locks the list itself, so calls
 * from several threads stay consistent.
 */
namespace Application.Share.Models;

/// <summary>
/// 队列分档：每个档位已放行的组件层数
/// </summary>
public static class QueueGradingInfo
{
    private static readonly List<TrayInfo> _trayInfos = new();

    /// <summary>
    /// 所有档位，还没有记录时为null
    /// </summary>
    public static List<TrayInfo>? GetTrayInfos()
    {
        lock (_trayInfos)
        {
            // Returns a copy of the list, so callers can enumerate it without the lock; the
            // TrayInfo objects inside are still shared.
            return _trayInfos.Count == 0 ? null : _trayInfos.ToList();
        }
    }

    public static TrayInfo? GetTrayInfo(int trayNo)
    {
        lock (_trayInfos)
        {
            return _trayInfos.FirstOrDefault(m => m.TrayNo == trayNo);
        }
    }

    /// <summary>
    /// 档位放行了一个组件：层数加一
    /// </summary>
    public static void AddOrUpdateTrayInfo(int trayNo)
    {
        lock (_trayInfos)
        {
            var info = _trayInfos.FirstOrDefault(m => m.TrayNo == trayNo);
            if (info == null)
            {
                // A tray seen for the first time starts at 0, so it has Layer 1 after this call;
                // its second release makes it 2.
                info = new TrayInfo { TrayNo = trayNo };
                _trayInfos.Add(info);
            }

            info.Layer += 1;
        }
    }
}
