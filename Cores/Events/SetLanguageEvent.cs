using Prism.Events;

namespace Cores.Events;

/// <summary>
/// 语言已切换
/// </summary>
public class SetLanguageEvent : PubSubEvent
{
}
