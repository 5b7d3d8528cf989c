using Prism.Events;

namespace Application.Share.Events;

/// <summary>
/// 关闭程序
/// </summary>
public class CloseAppEvent : PubSubEvent<bool>
{
}
