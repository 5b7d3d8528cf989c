using Prism.Events;

namespace Application.Share.Events;

/// <summary>
/// 清线：true开始，false结束
/// </summary>
public class ClearLineEvent : PubSubEvent<bool>
{
}
