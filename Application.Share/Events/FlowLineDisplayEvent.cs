using Prism.Events;

namespace Application.Share.Events;

/// <summary>
/// 流水线连接状态文本（在线/掉线）
/// </summary>
public class FlowLineDisplayEvent : PubSubEvent<string>
{
}
