using Prism.Events;
using Zaltaria.Prodigi.Grpc.Generator;

namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications;

/// <summary>
/// Base of the events that travel between the applications of the suite through the event bus;
/// the payload's EventId is the event's type name.
/// </summary>
public abstract class CrossApplicationEvent : PubSubEvent<CrossApplicationEventPayload>
{
}
