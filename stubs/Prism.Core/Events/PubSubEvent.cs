// Stand-in for Prism.Core's Prism.Events.PubSubEvent and PubSubEvent<TPayload>.
namespace Prism.Events;

/// <summary>
/// Only Subscribe and Publish here, unlike Prism's PubSubEvent, which also has thread-option
/// overloads, Unsubscribe and Contains.
/// </summary>
public class PubSubEvent : EventBase
{
    public SubscriptionToken Subscribe(Action action)
    {
        return InternalSubscribe(_ => action(), ThreadOption.PublisherThread, _ => true);
    }

    public void Publish()
    {
        InternalPublish(null);
    }
}

public class PubSubEvent<TPayload> : EventBase
{
    public SubscriptionToken Subscribe(Action<TPayload> action)
    {
        return Subscribe(action, ThreadOption.PublisherThread, false, _ => true);
    }

    public SubscriptionToken Subscribe(Action<TPayload> action, Predicate<TPayload> filter)
    {
        return Subscribe(action, ThreadOption.PublisherThread, false, filter);
    }

    public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive,
        Predicate<TPayload> filter)
    {
        return InternalSubscribe(payload => action((TPayload)payload!), threadOption, payload => filter((TPayload)payload!));
    }

    public void Publish(TPayload payload)
    {
        InternalPublish(payload);
    }
}
