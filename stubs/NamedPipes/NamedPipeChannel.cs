// Stand-in for GrpcDotNetNamedPipes: gRPC client (CallInvoker) over named pipes, one connection per call.
using System.IO.Pipes;
using System.Text;
using Grpc.Core;

namespace GrpcDotNetNamedPipes;

public sealed class NamedPipeChannel(string serverName, string pipeName) : CallInvoker
{
    public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request) =>
        AsyncUnaryCall(method, host, options, request).ResponseAsync.GetAwaiter().GetResult();

    public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request)
    {
        Call<TRequest, TResponse> call = new(serverName, pipeName, method, options.CancellationToken);
        // Response headers and trailers are always empty here, while GrpcDotNetNamedPipes passes
        // on the metadata the server sends.
        return new(call.UnaryAsync(request), Task.FromResult(new Metadata()), () => call.Status, () => new Metadata(), call.Dispose);
    }

    public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request)
    {
        Call<TRequest, TResponse> call = new(serverName, pipeName, method, options.CancellationToken);
        call.Start(request);
        return new(call, Task.FromResult(new Metadata()), () => call.Status, () => new Metadata(), call.Dispose);
    }

    /// <summary>
    /// Client-streaming and duplex calls throw here, while GrpcDotNetNamedPipes supports all four
    /// gRPC call types.
    /// </summary>
    public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options) =>
        throw new NotSupportedException();

    public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options) =>
        throw new NotSupportedException();

    // One call is one pipe connection; cancelling or disposing closes it, which the server sees as cancellation.
    sealed class Call<TRequest, TResponse>(string serverName, string pipeName, Method<TRequest, TResponse> method, CancellationToken token)
        : IAsyncStreamReader<TResponse>
    {
        readonly NamedPipeClientStream _pipe = new(serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        CancellationTokenRegistration _registration;
        Task _started;
        volatile bool _disposed;

        public Status Status { get; private set; }
        public TResponse Current { get; private set; }

        public void Start(TRequest request)
        {
            _registration = token.Register(Dispose);
            _started = StartAsync(method.RequestMarshaller.Serialize(request));
        }

        async Task StartAsync(byte[] request)
        {
            var errorPrefix = $"Cannot connect to pipe '{pipeName}': ";
            try
            {
                await _pipe.ConnectAsync(1000, token).ConfigureAwait(false);
                errorPrefix = "";
                await _pipe.WriteFrameAsync(Frames.Request, Encoding.UTF8.GetBytes(method.FullName)).ConfigureAwait(false);
                await _pipe.WriteFrameAsync(Frames.Message, request).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw Fail(e, errorPrefix);
            }
        }

        public async Task<TResponse> UnaryAsync(TRequest request)
        {
            Start(request);
            var response = await MoveNext(default).ConfigureAwait(false)
                ? Current
                : throw Fail(new Status(StatusCode.Internal, "No response message."));
            await MoveNext(default).ConfigureAwait(false);
            return response;
        }

        // False after an OK status; throws RpcException on a failed status.
        public async Task<bool> MoveNext(CancellationToken cancellationToken)
        {
            await _started.ConfigureAwait(false);
            using var reg = cancellationToken.Register(Dispose);
            (byte Type, byte[] Payload) frame;
            try
            {
                frame = await _pipe.ReadFrameAsync().ConfigureAwait(false) ?? throw new IOException("Connection closed.");
            }
            catch (Exception e)
            {
                throw Fail(e);
            }
            if (frame.Type == Frames.Message)
            {
                Current = method.ResponseMarshaller.Deserialize(frame.Payload);
                return true;
            }
            Status = Frames.DecodeStatus(frame.Payload);
            Dispose();
            if (Status.StatusCode != StatusCode.OK)
                throw new RpcException(Status);
            return false;
        }

        RpcException Fail(Exception e, string errorPrefix = "") =>
            Fail(e is OperationCanceledException || _disposed
                ? new Status(StatusCode.Cancelled, "Call cancelled.")
                : new Status(StatusCode.Unavailable, errorPrefix + e.Message));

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
}
