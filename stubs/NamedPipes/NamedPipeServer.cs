// Stand-in for GrpcDotNetNamedPipes: gRPC server over named pipes (unary and server-streaming calls, one call per connection).
using System.Collections.Concurrent;
using System.IO.Pipes;
using Grpc.Core;

namespace GrpcDotNetNamedPipes;

public sealed class NamedPipeServer : IDisposable
{
    delegate Task Handler(byte[] request, Frames frames, ServerCallContext context);

    readonly string _pipeName;
    readonly ConcurrentDictionary<string, Handler> _handlers = new();
    readonly ConcurrentDictionary<NamedPipeServerStream, CancellationTokenSource> _active = new();
    readonly CancellationTokenSource _kill = new();
    NamedPipeServerStream? _listening;
    bool _started;

    public NamedPipeServer(string pipeName)
    {
        _pipeName = pipeName;
        ServiceBinder = new Binder(this);
    }

    public ServiceBinderBase ServiceBinder { get; }

    public void Start()
    {
        if (_started || _kill.IsCancellationRequested) return;
        _started = true;
        _ = Task.Run(AcceptLoop);
    }

    public void Kill()
    {
        if (_kill.IsCancellationRequested) return;
        _kill.Cancel();
        Interlocked.Exchange(ref _listening, null)?.Dispose();
        foreach (var (pipe, cts) in _active)
        {
            try { cts.Cancel(); } catch { }
            pipe.Dispose();
        }
    }

    public void Dispose() => Kill();

    async Task AcceptLoop()
    {
        while (!_kill.IsCancellationRequested)
        {
            NamedPipeServerStream? pipe = null;
            try
            {
                pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                _listening = pipe;
                if (_kill.IsCancellationRequested) { pipe.Dispose(); break; }
                await pipe.WaitForConnectionAsync(_kill.Token).ConfigureAwait(false);
                _listening = null;
            }
            catch
            {
                pipe?.Dispose();
                if (_kill.IsCancellationRequested) break;
                await Task.Delay(100).ConfigureAwait(false);
                continue;
            }
            _ = Task.Run(() => Serve(pipe));
        }
    }

    async Task Serve(NamedPipeServerStream pipe)
    {
        var cts = CancellationTokenSource.CreateLinkedTokenSource(_kill.Token);
        _active[pipe] = cts;
        var frames = new Frames(pipe);
        try
        {
            if (_kill.IsCancellationRequested) return;
            var first = await frames.ReadAsync(cts.Token).ConfigureAwait(false);
            if (first is not { Type: Frames.Request } f) return;
            var (method, request) = Frames.DecodeRequest(f.Payload);
            _ = WatchForClose(frames, cts);
            var context = new PipeServerCallContext(method, _pipeName, cts.Token);
            Status status;
            if (!_handlers.TryGetValue(method, out var handler))
                status = new Status(StatusCode.Unimplemented, $"Method {method} is not implemented.");
            else
            {
                try
                {
                    await handler(request, frames, context).ConfigureAwait(false);
                    status = context.Status;
                }
                catch (RpcException e) { status = e.Status; }
                catch (Exception e)
                {
                    status = cts.IsCancellationRequested
                        ? new Status(StatusCode.Cancelled, "Call cancelled.")
                        : new Status(StatusCode.Unknown, "Exception was thrown by handler. " + e.Message);
                }
            }
            await frames.WriteAsync(Frames.Status, Frames.EncodeStatus(status), cts.Token).ConfigureAwait(false);
        }
        catch { }
        finally
        {
            _active.TryRemove(pipe, out _);
            try { cts.Cancel(); } catch { }
            pipe.Dispose();
        }
    }

    // The client sends nothing after the request; end of stream means the client went away (cancelled).
    static async Task WatchForClose(Frames frames, CancellationTokenSource cts)
    {
        try { while (await frames.ReadAsync(cts.Token).ConfigureAwait(false) != null) { } } catch { }
        try { cts.Cancel(); } catch { }
    }

    sealed class Binder(NamedPipeServer server) : ServiceBinderBase
    {
        public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, UnaryServerMethod<TRequest, TResponse>? handler) =>
            server._handlers[method.FullName] = async (req, frames, ctx) =>
            {
                var response = await handler!(method.RequestMarshaller.Deserialize(req), ctx).ConfigureAwait(false);
                await frames.WriteAsync(Frames.Message, method.ResponseMarshaller.Serialize(response), ctx.CancellationToken).ConfigureAwait(false);
            };

        public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, ServerStreamingServerMethod<TRequest, TResponse>? handler) =>
            server._handlers[method.FullName] = (req, frames, ctx) =>
                handler!(method.RequestMarshaller.Deserialize(req), new StreamWriter<TResponse>(frames, method.ResponseMarshaller, ctx), ctx);

        public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, ClientStreamingServerMethod<TRequest, TResponse>? handler) =>
            throw new NotSupportedException("Client streaming is not supported.");

        public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, DuplexStreamingServerMethod<TRequest, TResponse>? handler) =>
            throw new NotSupportedException("Duplex streaming is not supported.");
    }

    sealed class StreamWriter<T>(Frames frames, Marshaller<T> marshaller, ServerCallContext context) : IServerStreamWriter<T>
    {
        public WriteOptions? WriteOptions { get; set; }

        public Task WriteAsync(T message) =>
            frames.WriteAsync(Frames.Message, marshaller.Serialize(message), context.CancellationToken);
    }
}

internal sealed class PipeServerCallContext(string method, string host, CancellationToken token) : ServerCallContext
{
    readonly Metadata _trailers = new();
    Status _status = Status.DefaultSuccess;
    WriteOptions? _writeOptions;

    protected override string MethodCore => method;
    protected override string HostCore => host;
    protected override string PeerCore => "pipe:" + host;
    protected override DateTime DeadlineCore => DateTime.MaxValue;
    protected override Metadata RequestHeadersCore { get; } = new();
    protected override CancellationToken CancellationTokenCore => token;
    protected override Metadata ResponseTrailersCore => _trailers;
    protected override Status StatusCore { get => _status; set => _status = value; }
    protected override WriteOptions? WriteOptionsCore { get => _writeOptions; set => _writeOptions = value; }
    protected override AuthContext AuthContextCore { get; } = new(null, new Dictionary<string, List<AuthProperty>>());
    protected override ContextPropagationToken CreatePropagationTokenCore(ContextPropagationOptions? options) => throw new NotSupportedException();
    protected override Task WriteResponseHeadersAsyncCore(Metadata responseHeaders) => Task.CompletedTask;
}
