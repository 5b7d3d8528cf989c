using Prism.Events;

namespace Application.Share.Events;

/// <summary>
/// 刷新流水线组件数量
/// </summary>
public class TriggerCountEvent : PubSubEvent
{
}
