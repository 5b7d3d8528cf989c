using Prism.Events;

namespace Cores.Events;

/// <summary>
/// 主功能视图激活，参数为功能名称（当前语言）
/// </summary>
public class MainFunctionActiveEvent : PubSubEvent<string>
{
}
