using Prism.Events;

namespace Application.Share.Events;

/// <summary>
/// 项目已更新（ProjectInfo重新加载后）
/// </summary>
public class UpdateProjectEvent : PubSubEvent
{
}
