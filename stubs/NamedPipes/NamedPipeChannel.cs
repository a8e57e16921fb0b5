// Stand-in for GrpcDotNetNamedPipes: gRPC client (CallInvoker) over named pipes, one connection per call.
using System.IO.Pipes;
using Grpc.Core;

namespace GrpcDotNetNamedPipes;

public sealed class NamedPipeChannel : CallInvoker
{
    const int ConnectTimeoutMs = 1000;
    readonly string _serverName, _pipeName;

    public NamedPipeChannel(string serverName, string pipeName)
    {
        _serverName = serverName;
        _pipeName = pipeName;
    }

    public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request) =>
        AsyncUnaryCall(method, host, options, request).ResponseAsync.GetAwaiter().GetResult();

    public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request)
    {
        var call = new Call(this, options.CancellationToken);
        var response = call.UnaryAsync(method, request);
        return new AsyncUnaryCall<TResponse>(response, Task.FromResult(new Metadata()), () => call.Status, () => new Metadata(), call.Dispose);
    }

    public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request)
    {
        var call = new Call(this, options.CancellationToken);
        var reader = new StreamReader<TResponse>(call, call.StartAsync(method.FullName, method.RequestMarshaller.Serialize(request)), method.ResponseMarshaller);
        return new AsyncServerStreamingCall<TResponse>(reader, Task.FromResult(new Metadata()), () => call.Status, () => new Metadata(), call.Dispose);
    }

    public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options) =>
        throw new NotSupportedException("Client streaming is not supported.");

    public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options) =>
        throw new NotSupportedException("Duplex streaming is not supported.");

    // One call: a pipe connection; cancelling or disposing closes it, which the server sees as cancellation.
    sealed class Call : IDisposable
    {
        readonly NamedPipeChannel _channel;
        readonly CancellationToken _token;
        readonly NamedPipeClientStream _pipe;
        readonly CancellationTokenRegistration _registration;
        Frames? _frames;
        volatile bool _disposed;
        public Status Status { get; private set; }

        public Call(NamedPipeChannel channel, CancellationToken token)
        {
            _channel = channel;
            _token = token;
            _pipe = new NamedPipeClientStream(channel._serverName, channel._pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            _registration = token.Register(Dispose);
        }

        public async Task StartAsync(string method, byte[] request)
        {
            try
            {
                await _pipe.ConnectAsync(ConnectTimeoutMs, _token).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException && !_disposed)
            {
                throw Fail(new Status(StatusCode.Unavailable, $"Cannot connect to pipe '{_channel._pipeName}': {e.Message}"));
            }
            catch (Exception)
            {
                throw Fail(new Status(StatusCode.Cancelled, "Call cancelled."));
            }
            _frames = new Frames(_pipe);
            await Guard(() => _frames.WriteAsync(Frames.Request, Frames.EncodeRequest(method, request))).ConfigureAwait(false);
        }

        // Next response message, or null after an OK status; throws RpcException on a failed status.
        public async Task<byte[]?> NextAsync(CancellationToken ct)
        {
            using var reg = ct.Register(Dispose);
            (byte Type, byte[] Payload)? frame = null;
            await Guard(async () => frame = await _frames!.ReadAsync().ConfigureAwait(false)).ConfigureAwait(false);
            if (frame is not { } f)
                throw Fail(_disposed ? new Status(StatusCode.Cancelled, "Call cancelled.") : new Status(StatusCode.Unavailable, "Connection closed."));
            if (f.Type == Frames.Message) return f.Payload;
            Status = Frames.DecodeStatus(f.Payload);
            Dispose();
            if (Status.StatusCode != StatusCode.OK) throw new RpcException(Status);
            return null;
        }

        public async Task<TResponse> UnaryAsync<TRequest, TResponse>(Method<TRequest, TResponse> method, TRequest request)
        {
            await StartAsync(method.FullName, method.RequestMarshaller.Serialize(request)).ConfigureAwait(false);
            var bytes = await NextAsync(default).ConfigureAwait(false)
                ?? throw Fail(new Status(StatusCode.Internal, "No response message."));
            var response = method.ResponseMarshaller.Deserialize(bytes);
            await NextAsync(default).ConfigureAwait(false);
            return response;
        }

        async Task Guard(Func<Task> io)
        {
            try { await io().ConfigureAwait(false); }
            catch (Exception e) when (e is not RpcException)
            {
                throw Fail(_disposed ? new Status(StatusCode.Cancelled, "Call cancelled.") : new Status(StatusCode.Unavailable, e.Message));
            }
        }

        RpcException Fail(Status status)
        {
            Status = status;
            Dispose();
            return new RpcException(status);
        }

        public void Dispose()
        {
            _disposed = true;
            _registration.Dispose();
            _pipe.Dispose();
        }
    }

    sealed class StreamReader<T>(Call call, Task started, Marshaller<T> marshaller) : IAsyncStreamReader<T>
    {
        public T Current { get; private set; }

        public async Task<bool> MoveNext(CancellationToken cancellationToken)
        {
            await started.ConfigureAwait(false);
            var bytes = await call.NextAsync(cancellationToken).ConfigureAwait(false);
            if (bytes == null) return false;
            Current = marshaller.Deserialize(bytes);
            return true;
        }
    }
}
