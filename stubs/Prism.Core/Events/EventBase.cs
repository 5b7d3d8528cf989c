// Stand-in for Prism.Core's Prism.Events (EventBase, ThreadOption, SubscriptionToken): subscribers are held
// strongly (keepSubscriberReferenceAlive is accepted and not needed), filters run on the publisher's thread.
namespace Prism.Events;

/// <summary>
/// Has no UIThread member, unlike Prism's ThreadOption, so no subscriber is ever called on the UI
/// thread.
/// </summary>
public enum ThreadOption
{
    PublisherThread,
    BackgroundThread
}

/// <summary>
/// This token cannot unsubscribe anything, unlike Prism's, which is disposable and removes its
/// subscription.
/// </summary>
public class SubscriptionToken
{
}

public abstract class EventBase
{
    private readonly List<(SubscriptionToken Token, Action<object?> Action, ThreadOption Option, Predicate<object?> Filter)> _subscriptions = new();

    protected SubscriptionToken InternalSubscribe(Action<object?> action, ThreadOption threadOption, Predicate<object?> filter)
    {
        var token = new SubscriptionToken();
        lock (_subscriptions)
        {
            _subscriptions.Add((token, action, threadOption, filter));
        }

        return token;
    }

    protected void InternalPublish(object? payload)
    {
        List<(SubscriptionToken Token, Action<object?> Action, ThreadOption Option, Predicate<object?> Filter)> subscriptions;
        lock (_subscriptions)
        {
            subscriptions = _subscriptions.ToList();
        }

        foreach (var subscription in subscriptions)
        {
            if (!subscription.Filter(payload)) continue;

            var action = subscription.Action;
            switch (subscription.Option)
            {
                case ThreadOption.BackgroundThread:
                    Task.Run(() => action(payload));
                    break;
                default:
                    action(payload);
                    break;
            }
        }
    }
}
