/*
 * Carries cross-application events over the gRPC event bus on the shared named pipe channel.
 * Publish sends one payload and only logs an RpcException, so a failed send never reaches the
 * caller. Subscribe runs a background loop that streams events to the callback under this
 * application's name. It returns a disposable whose cancellation ends that loop.
 */
using EventBusProto;
using System.Reactive.Disposables;
using Grpc.Core;
using Zaltaria.Prodigi.Grpc.Generator;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Clients;

public sealed class ProdigiGrpcEventBusClient : IProdigiGrpcEventBusClient
{
    /// <summary>
    /// Built on the static pipe channel, which each client shown here also uses.
    /// </summary>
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
            while (!cancellation.IsCancellationRequested)
            {
                try
                {
                    using var call = _client.Subscribe(new SubscribeRequest { Subscriber = NLogger.APP_NAME }, cancellationToken: cancellation.Token);
                    while (await call.ResponseStream.MoveNext(cancellation.Token))
                    {
                        // The callback runs on the background task, not on the UI thread, one
                        // event at a time.
                        onEvent(call.ResponseStream.Current);
                    }
                }
                catch (Exception ex) when (!cancellation.IsCancellationRequested)
                {
                    NLogger.Debug("Event bus subscription lost: " + ex.Message, nameof(ProdigiGrpcEventBusClient));
                    // The one-second pause keeps an unreachable service from being retried in a
                    // tight loop. The delay takes no token, so a cancel during it ends the loop
                    // only after the second has passed.
                    await Task.Delay(1000).ConfigureAwait(false);
                }
                catch
                {
                    // Cancelled by Dispose.
                }
            }
        });
        // Disposing the subscription cancels the stream; disposing the source alone would not.
        return Disposable.Create(cancellation.Cancel);
    }
}
