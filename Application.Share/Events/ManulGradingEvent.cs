using Prism.Events;

namespace Application.Share.Events;

/// <summary>
/// 手动分档，参数为档位号
/// </summary>
public class ManulGradingEvent : PubSubEvent<int>
{
}
