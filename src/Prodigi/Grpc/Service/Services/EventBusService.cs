/*
 * Sends each published payload to every open subscription. Each Subscribe call gets its own
 * unbounded channel, which is kept in a shared dictionary while the call lasts and streamed to its
 * client.
 */
using System.Collections.Concurrent;
using System.Threading.Channels;
using EventBusProto;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Zaltaria.Prodigi.Grpc.Generator;

namespace Prodigi.Grpc.Service.Services;

/// <summary>
/// The suite's event bus: every published event goes to every subscriber, in order.
/// </summary>
public sealed class EventBusService : GrpcEventBusService.GrpcEventBusServiceBase
{
    /// <summary>
    /// Keyed by a fresh id for each call, so removal takes out only that caller's channel.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, Channel<CrossApplicationEventPayload>> _subscribers = new();

    public override Task<Empty> Publish(CrossApplicationEventPayload request, ServerCallContext context)
    {
        foreach (var subscriber in _subscribers.Values)
        {
            // Writing to an unbounded channel never waits, so Publish returns without waiting for
            // slow subscribers.
            subscriber.Writer.TryWrite(request);
        }

        return Task.FromResult(new Empty());
    }

    public override async Task Subscribe(SubscribeRequest request, IServerStreamWriter<CrossApplicationEventPayload> responseStream,
        ServerCallContext context)
    {
        var id = Guid.NewGuid();
        var events = Channel.CreateUnbounded<CrossApplicationEventPayload>();
        _subscribers[id] = events;
        try
        {
            await foreach (var payload in events.Reader.ReadAllAsync(context.CancellationToken))
            {
                await responseStream.WriteAsync(payload);
            }
        }
        catch (OperationCanceledException)
        {
            // The subscriber left.
        }
        finally
        {
            // This also runs when writing to the stream fails, so a broken subscription stops
            // receiving payloads.
            _subscribers.TryRemove(id, out _);
        }
    }
}
