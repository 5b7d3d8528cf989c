using Application.Share.Models;
using Prism.Events;

namespace Application.Share.Events;

/// <summary>
/// 流程事件，参数的CurrentEvent为当前步骤
/// </summary>
public class ProcessEvent : PubSubEvent<ProcessContext>
{
}
