using EventBusProto;
using Grpc.Core;
using Zaltaria.Prodigi.Grpc.Generator;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Clients;

public sealed class ProdigiGrpcEventBusClient : IProdigiGrpcEventBusClient
{
    private readonly GrpcEventBusService.GrpcEventBusServiceClient _client = new(PipeClient.Channel);

    public void Publish(CrossApplicationEventPayload payload)
    {
        try
        {
            _client.Publish(payload);
        }
        catch (RpcException ex)
        {
            NLogger.Warn($"Event {payload.EventId} not published", ex, source: nameof(ProdigiGrpcEventBusClient));
        }
    }

    public IDisposable Subscribe(Action<CrossApplicationEventPayload> onEvent)
    {
        var cancellation = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            // The stream is opened again after a failure, for as long as the subscription lives.
            while (!cancellation.IsCancelled())
            {
                try
                {
                    using var call = _client.Subscribe(new SubscribeRequest { Subscriber = NLogger.APP_NAME }, cancellationToken: cancellation.Token);
                    while (await call.ResponseStream.MoveNext(cancellation.Token))
                    {
                        onEvent(call.ResponseStream.Current);
                    }
                }
                catch (Exception ex) when (!cancellation.IsCancelled())
                {
                    NLogger.Debug("Event bus subscription lost: " + ex.Message, nameof(ProdigiGrpcEventBusClient));
                    await Task.Delay(1000).ConfigureAwait(false);
                }
                catch
                {
                    // Cancelled by Dispose.
                }
            }
        });
        return cancellation;
    }
}

internal static class CancellationExtensions
{
    public static bool IsCancelled(this CancellationTokenSource source)
    {
        try
        {
            return source.IsCancellationRequested;
        }
        catch (ObjectDisposedException)
        {
            return true;
        }
    }
}
