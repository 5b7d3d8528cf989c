// Stand-in for Microsoft.Xaml.Behaviors.Wpf's TriggerBase, EventTrigger, TriggerAction and TriggerActionCollection:
// a trigger attached to an element runs its actions when the named event of that element fires.
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace Microsoft.Xaml.Behaviors;

[ContentProperty("Actions")]
public abstract class TriggerBase : Freezable
{
    private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
        nameof(Actions), typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata(null));

    protected TriggerBase()
    {
        SetValue(ActionsPropertyKey, new TriggerActionCollection());
    }

    public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsPropertyKey.DependencyProperty);

    protected DependencyObject? AssociatedObject { get; private set; }

    internal void Attach(DependencyObject obj)
    {
        AssociatedObject = obj;
        OnAttached();
    }

    protected virtual void OnAttached()
    {
    }

    protected void InvokeActions(object? parameter)
    {
        foreach (var action in Actions) action.CallInvoke(parameter);
    }
}

/// <summary>元素的 EventName 事件发生时执行动作</summary>
public class EventTrigger : TriggerBase
{
    /// <summary>
    /// Defaults to null here, so an unset name fails on attach, while the library's EventTrigger
    /// defaults to Loaded.
    /// </summary>
    public string? EventName { get; set; }

    protected override void OnAttached()
    {
        var eventInfo = AssociatedObject!.GetType().GetEvent(EventName!)
                        ?? throw new ArgumentException($"{AssociatedObject.GetType().Name} has no event {EventName}");
        var method = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance)!;
        // The event always comes from the attached element here; the library can also take it from
        // SourceName or SourceObject.
        eventInfo.AddEventHandler(AssociatedObject, Delegate.CreateDelegate(eventInfo.EventHandlerType!, this, method));
    }

    private void OnEvent(object? sender, EventArgs e) => InvokeActions(e);

    protected override Freezable CreateInstanceCore() => new EventTrigger();
}

public abstract class TriggerAction : Freezable
{
    internal void CallInvoke(object? parameter) => Invoke(parameter);

    protected abstract void Invoke(object? parameter);
}

public sealed class TriggerActionCollection : FreezableCollection<TriggerAction>
{
    protected override Freezable CreateInstanceCore() => new TriggerActionCollection();
}
