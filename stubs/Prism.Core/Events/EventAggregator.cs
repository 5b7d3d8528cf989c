// Stand-in for Prism.Core's Prism.Events (IEventAggregator, EventAggregator): one event instance per event type.
namespace Prism.Events;

public interface IEventAggregator
{
    TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
}

public class EventAggregator : IEventAggregator
{
    private readonly Dictionary<Type, EventBase> _events = new();

    public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
    {
        lock (_events)
        {
            if (!_events.TryGetValue(typeof(TEventType), out var existing))
            {
                // Created without a synchronization context, unlike Prism, which hands each new
                // event the one captured by its aggregator.
                existing = new TEventType();
                _events[typeof(TEventType)] = existing;
            }

            return (TEventType)existing;
        }
    }
}
