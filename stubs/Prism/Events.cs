// Stand-in for Prism.Events: an in-process event aggregator with PubSubEvent.
using System.Collections.Concurrent;

namespace Prism.Events;

public abstract class EventBase
{
}

public class SubscriptionToken : IEquatable<SubscriptionToken>
{
    private readonly Guid _id = Guid.NewGuid();
    public bool Equals(SubscriptionToken? other) => other is not null && other._id == _id;
    public override bool Equals(object? obj) => Equals(obj as SubscriptionToken);
    public override int GetHashCode() => _id.GetHashCode();
}

public class PubSubEvent : EventBase
{
    private readonly List<(SubscriptionToken Token, Action Action)> _subscribers = new();

    public SubscriptionToken Subscribe(Action action)
    {
        var token = new SubscriptionToken();
        lock (_subscribers) _subscribers.Add((token, action));
        return token;
    }

    public void Unsubscribe(SubscriptionToken token)
    {
        lock (_subscribers) _subscribers.RemoveAll(s => s.Token.Equals(token));
    }

    public void Unsubscribe(Action action)
    {
        lock (_subscribers)
        {
            int i = _subscribers.FindIndex(s => s.Action == action);
            if (i >= 0) _subscribers.RemoveAt(i);
        }
    }

    public bool Contains(SubscriptionToken token)
    {
        lock (_subscribers) return _subscribers.Exists(s => s.Token.Equals(token));
    }

    public void Publish()
    {
        (SubscriptionToken, Action)[] snapshot;
        lock (_subscribers) snapshot = _subscribers.ToArray();
        foreach (var (_, action) in snapshot) action();
    }
}

public class PubSubEvent<TPayload> : EventBase
{
    private readonly List<(SubscriptionToken Token, Action<TPayload> Action, Predicate<TPayload>? Filter)> _subscribers = new();

    public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, null!);

    public SubscriptionToken Subscribe(Action<TPayload> action, Predicate<TPayload> filter)
    {
        var token = new SubscriptionToken();
        lock (_subscribers) _subscribers.Add((token, action, filter));
        return token;
    }

    public void Unsubscribe(SubscriptionToken token)
    {
        lock (_subscribers) _subscribers.RemoveAll(s => s.Token.Equals(token));
    }

    public void Unsubscribe(Action<TPayload> action)
    {
        lock (_subscribers)
        {
            int i = _subscribers.FindIndex(s => s.Action == action);
            if (i >= 0) _subscribers.RemoveAt(i);
        }
    }

    public bool Contains(SubscriptionToken token)
    {
        lock (_subscribers) return _subscribers.Exists(s => s.Token.Equals(token));
    }

    public virtual void Publish(TPayload payload)
    {
        (SubscriptionToken, Action<TPayload>, Predicate<TPayload>?)[] snapshot;
        lock (_subscribers) snapshot = _subscribers.ToArray();
        foreach (var (_, action, filter) in snapshot)
            if (filter == null || filter(payload)) action(payload);
    }
}

public interface IEventAggregator
{
    TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
}

public class EventAggregator : IEventAggregator
{
    private readonly ConcurrentDictionary<Type, EventBase> _events = new();

    public TEvent GetEvent<TEvent>() where TEvent : EventBase, new() =>
        (TEvent)_events.GetOrAdd(typeof(TEvent), _ => new TEvent());
}
