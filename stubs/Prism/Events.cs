// Stand-in for Prism.Events: an in-process event aggregator with PubSubEvent.
using System.Collections.Concurrent;

namespace Prism.Events;

public abstract class EventBase
{
    private readonly List<(SubscriptionToken Token, Delegate Action)> _subscribers = new();

    protected SubscriptionToken Add(Delegate action)
    {
        var token = new SubscriptionToken();
        lock (_subscribers) _subscribers.Add((token, action));
        return token;
    }

    public void Unsubscribe(SubscriptionToken token)
    {
        lock (_subscribers) _subscribers.RemoveAll(s => s.Token == token);
    }

    // A copy, so that a handler may unsubscribe while the event is published.
    protected Delegate[] Snapshot()
    {
        lock (_subscribers) return _subscribers.Select(s => s.Action).ToArray();
    }
}

public class SubscriptionToken;

public class PubSubEvent : EventBase
{
    /// <summary>
    /// The delegate is held strongly here, so a subscriber stays alive until it unsubscribes, while
    /// Prism's Subscribe by default keeps only a weak reference.
    /// </summary>
    public SubscriptionToken Subscribe(Action action) => Add(action);

    public void Publish()
    {
        foreach (Action action in Snapshot()) action();
    }
}

public class PubSubEvent<TPayload> : EventBase
{
    public SubscriptionToken Subscribe(Action<TPayload> action) => Add(action);

    public virtual void Publish(TPayload payload)
    {
        foreach (Action<TPayload> action in Snapshot()) action(payload);
    }
}

public interface IEventAggregator
{
    TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
}

public class EventAggregator : IEventAggregator
{
    private readonly ConcurrentDictionary<Type, EventBase> _events = new();

    public TEvent GetEvent<TEvent>() where TEvent : EventBase, new() => (TEvent)_events.GetOrAdd(typeof(TEvent), _ => new TEvent());
}
