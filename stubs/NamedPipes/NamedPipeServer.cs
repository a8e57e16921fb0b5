// Stand-in for GrpcDotNetNamedPipes: gRPC server over named pipes (unary and server-streaming calls, one call per connection).
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Text;
using Grpc.Core;

namespace GrpcDotNetNamedPipes;

public sealed class NamedPipeServer(string pipeName) : IDisposable
{
    delegate Task Handler(byte[] request, Stream pipe, ServerCallContext context);

    readonly Binder _binder = new();
    readonly CancellationTokenSource _kill = new();
    NamedPipeServerStream? _listening;

    public ServiceBinderBase ServiceBinder => _binder;

    public void Start() => Task.Run(AcceptLoop);

    // Each connection has a token linked to _kill that, when cancelled, also closes its pipe.
    public void Kill()
    {
        _kill.Cancel();
        _listening?.Dispose();
    }

    public void Dispose() => Kill();

    async Task AcceptLoop()
    {
        while (!_kill.IsCancellationRequested)
        {
            NamedPipeServerStream? pipe = null;
            try
            {
                _listening = pipe = new(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await pipe.WaitForConnectionAsync(_kill.Token);
                _ = Task.Run(() => Serve(pipe));
            }
            catch
            {
                pipe?.Dispose();
                if (!_kill.IsCancellationRequested)
                    await Task.Delay(100);
            }
        }
    }

    async Task Serve(NamedPipeServerStream pipe)
    {
        var cts = CancellationTokenSource.CreateLinkedTokenSource(_kill.Token);
        cts.Token.Register(pipe.Dispose);
        try
        {
            if (await pipe.ReadFrameAsync(cts.Token) is not { Type: Frames.Request } requestFrame
                || await pipe.ReadFrameAsync(cts.Token) is not { } request)
                return;
            // The client sends nothing more; end of stream means it went away (cancelled the call).
            _ = pipe.ReadFrameAsync(cts.Token).ContinueWith(_ => cts.Cancel());
            var method = Encoding.UTF8.GetString(requestFrame.Payload);
            var context = new PipeServerCallContext(method, pipeName, cts.Token);
            Status status;
            try
            {
                var handler = _binder.Handlers.GetValueOrDefault(method)
                    ?? throw new RpcException(new Status(StatusCode.Unimplemented, $"Method {method} is not implemented."));
                await handler(request.Payload, pipe, context);
                status = context.Status;
            }
            catch (RpcException e)
            {
                status = e.Status;
            }
            catch (Exception e)
            {
                status = new Status(StatusCode.Unknown, "Exception was thrown by handler. " + e.Message);
            }
            await pipe.WriteFrameAsync(Frames.Status, Frames.EncodeStatus(status), cts.Token);
        }
        catch { }
        finally
        {
            try { cts.Cancel(); } catch { }
        }
    }

    sealed class Binder : ServiceBinderBase
    {
        public readonly ConcurrentDictionary<string, Handler> Handlers = new();

        public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, UnaryServerMethod<TRequest, TResponse>? handler) =>
            AddMethod(method, async (TRequest req, IServerStreamWriter<TResponse> writer, ServerCallContext ctx) =>
                await writer.WriteAsync(await handler!(req, ctx)));

        public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, ServerStreamingServerMethod<TRequest, TResponse>? handler) =>
            Handlers[method.FullName] = (req, pipe, ctx) =>
                handler!(method.RequestMarshaller.Deserialize(req), new PipeStreamWriter<TResponse>(pipe, method.ResponseMarshaller, ctx), ctx);

        /// <summary>
        /// Client-streaming and duplex methods cannot be bound here, while the library serves all
        /// four gRPC call types.
        /// </summary>
        public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, ClientStreamingServerMethod<TRequest, TResponse>? handler) =>
            throw new NotSupportedException();

        public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, DuplexStreamingServerMethod<TRequest, TResponse>? handler) =>
            throw new NotSupportedException();
    }

    sealed class PipeStreamWriter<T>(Stream pipe, Marshaller<T> marshaller, ServerCallContext context) : IServerStreamWriter<T>
    {
        public WriteOptions? WriteOptions { get; set; }
        public Task WriteAsync(T message) => pipe.WriteFrameAsync(Frames.Message, marshaller.Serialize(message), context.CancellationToken);
    }
}

internal sealed class PipeServerCallContext(string method, string host, CancellationToken token) : ServerCallContext
{
    protected override string MethodCore => method;
    protected override string HostCore => host;
    protected override string PeerCore => "pipe:" + host;
    /// <summary>
    /// No deadline ever reaches the handler here, while GrpcDotNetNamedPipes passes the client's
    /// deadline on.
    /// </summary>
    protected override DateTime DeadlineCore => DateTime.MaxValue;
    /// <summary>
    /// Request headers are always empty and response headers are dropped in this stub, while the
    /// library carries metadata both ways.
    /// </summary>
    protected override Metadata RequestHeadersCore { get; } = new();
    protected override CancellationToken CancellationTokenCore => token;
    protected override Metadata ResponseTrailersCore { get; } = new();
    protected override Status StatusCore { get; set; } = Status.DefaultSuccess;
    protected override WriteOptions? WriteOptionsCore { get; set; }
    protected override AuthContext AuthContextCore { get; } = new(null, new Dictionary<string, List<AuthProperty>>());
    protected override ContextPropagationToken CreatePropagationTokenCore(ContextPropagationOptions? options) => throw new NotSupportedException();
    protected override Task WriteResponseHeadersAsyncCore(Metadata responseHeaders) => Task.CompletedTask;
}
