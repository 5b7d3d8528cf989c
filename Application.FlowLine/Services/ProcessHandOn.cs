/*
 * Links process steps on the ProcessEvent bus. Its ExportedService attribute marks it for creation
 * by InitilizaAssembly, and the constructor then subscribes twice: every SCHED context is
 * republished as FEEDBACK, and every FCOMP context as Record.
 */
using Application.Share.Events;
using Application.Share.Types;
using Cores.Extensions;
using Cores.Ioc;

namespace Application.FlowLine.Services;

/// <summary>
/// 流程衔接：已分配档位（SCHED）后反馈数据（FEEDBACK），反馈完成（FCOMP）后记录（Record）
/// </summary>
[ExportedService(AutoIntilize = true)]
public class ProcessHandOn
{
    public ProcessHandOn()
    {
        var processEvent = PrismProvider.EventAggregator.GetEvent<ProcessEvent>();
        processEvent.Subscribe(ctx =>
        {
            // The deep copy leaves the received context untouched, so other subscribers still see
            // it at SCHED.
            var next = ctx.DeepCopy();
            next.SetNextProcess(ProcessEventType.FEEDBACK);
            processEvent.Publish(next);
        }, arg => arg.CurrentEvent == ProcessEventType.SCHED);
        processEvent.Subscribe(ctx =>
        {
            var next = ctx.DeepCopy();
            next.SetNextProcess(ProcessEventType.Record);
            processEvent.Publish(next);
        }, arg => arg.CurrentEvent == ProcessEventType.FCOMP);
    }
}
