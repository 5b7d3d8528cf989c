using Prism.Events;

namespace Application.Share.Events;

/// <summary>
/// 到位信号："0"或"1"
/// </summary>
public class InPositionDisplayEvent : PubSubEvent<string>
{
}
