using Prism.Events;

namespace Application.Share.Events;

/// <summary>
/// 分档流程控制：true工作，false停止
/// </summary>
public class WorkControlEvent : PubSubEvent<bool>
{
}
