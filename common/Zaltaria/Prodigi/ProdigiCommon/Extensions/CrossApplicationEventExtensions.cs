using Prism.Events;
using Zaltaria.Prodigi.Grpc.Generator;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Zaltaria.Prodigi.ProdigiCommon.Extensions;

public static class CrossApplicationEventExtensions
{
    /// <summary>
    /// Publishes the event locally with a payload named after the event's type and sent by this
    /// application; the starter service forwards it to the other applications.
    /// </summary>
    public static void PublishCrossApplicationEvent<TEvent>(this TEvent crossEvent, string data)
        where TEvent : PubSubEvent<CrossApplicationEventPayload>
    {
        crossEvent.Publish(new CrossApplicationEventPayload { EventId = crossEvent.GetType().Name, Data = data, Sender = NLogger.APP_NAME });
    }
}
