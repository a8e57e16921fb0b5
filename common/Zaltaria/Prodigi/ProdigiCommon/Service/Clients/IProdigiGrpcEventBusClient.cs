using Zaltaria.Prodigi.Grpc.Generator;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Clients;

public interface IProdigiGrpcEventBusClient
{
    void Publish(CrossApplicationEventPayload payload);

    /// <summary>
    /// Receives every event published on the bus until the returned subscription is disposed.
    /// </summary>
    IDisposable Subscribe(Action<CrossApplicationEventPayload> onEvent);
}
