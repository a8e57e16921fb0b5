// Stand-in for GrpcDotNetNamedPipes: length-prefixed frames ([type][int32 length][payload]) over a pipe.
using System.Buffers.Binary;
using System.Text;
using Grpc.Core;

namespace GrpcDotNetNamedPipes;

internal sealed class Frames(Stream stream)
{
    public const byte Request = 1, Message = 2, Status = 3;
    readonly SemaphoreSlim _writeLock = new(1, 1);

    public async Task WriteAsync(byte type, byte[] payload, CancellationToken ct = default)
    {
        var buf = new byte[5 + payload.Length];
        buf[0] = type;
        BinaryPrimitives.WriteInt32LittleEndian(buf.AsSpan(1), payload.Length);
        payload.CopyTo(buf, 5);
        await _writeLock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            await stream.WriteAsync(buf, ct).ConfigureAwait(false);
            await stream.FlushAsync(ct).ConfigureAwait(false);
        }
        finally { _writeLock.Release(); }
    }

    // Returns null at end of stream.
    public async Task<(byte Type, byte[] Payload)?> ReadAsync(CancellationToken ct = default)
    {
        var head = new byte[5];
        if (await stream.ReadAtLeastAsync(head, 5, false, ct).ConfigureAwait(false) < 5) return null;
        var payload = new byte[BinaryPrimitives.ReadInt32LittleEndian(head.AsSpan(1))];
        await stream.ReadExactlyAsync(payload, ct).ConfigureAwait(false);
        return (head[0], payload);
    }

    public static byte[] EncodeRequest(string method, byte[] request)
    {
        var name = Encoding.UTF8.GetBytes(method);
        var buf = new byte[4 + name.Length + request.Length];
        BinaryPrimitives.WriteInt32LittleEndian(buf, name.Length);
        name.CopyTo(buf, 4);
        request.CopyTo(buf, 4 + name.Length);
        return buf;
    }

    public static (string Method, byte[] Request) DecodeRequest(byte[] p)
    {
        int n = BinaryPrimitives.ReadInt32LittleEndian(p);
        return (Encoding.UTF8.GetString(p, 4, n), p[(4 + n)..]);
    }

    public static byte[] EncodeStatus(Status s)
    {
        var detail = Encoding.UTF8.GetBytes(s.Detail ?? "");
        var buf = new byte[4 + detail.Length];
        BinaryPrimitives.WriteInt32LittleEndian(buf, (int)s.StatusCode);
        detail.CopyTo(buf, 4);
        return buf;
    }

    public static Status DecodeStatus(byte[] p) =>
        new((StatusCode)BinaryPrimitives.ReadInt32LittleEndian(p), Encoding.UTF8.GetString(p, 4, p.Length - 4));
}

/// <summary>
/// Runs a marshaller through its contextual form, which both generated and simple marshallers have.
/// </summary>
internal static class MarshallerExtensions
{
    public static byte[] Serialize<T>(this Grpc.Core.Marshaller<T> marshaller, T value)
    {
        var context = new BytesSerializationContext();
        marshaller.ContextualSerializer(value, context);
        return context.Result;
    }

    public static T Deserialize<T>(this Grpc.Core.Marshaller<T> marshaller, byte[] bytes) =>
        marshaller.ContextualDeserializer(new BytesDeserializationContext(bytes));

    private sealed class BytesSerializationContext : Grpc.Core.SerializationContext
    {
        private System.Buffers.ArrayBufferWriter<byte>? _writer;

        public byte[] Result { get; private set; } = [];

        public override void Complete(byte[] payload) => Result = payload;

        public override System.Buffers.IBufferWriter<byte> GetBufferWriter() => _writer ??= new();

        public override void Complete() => Result = _writer?.WrittenSpan.ToArray() ?? [];
    }

    private sealed class BytesDeserializationContext(byte[] bytes) : Grpc.Core.DeserializationContext
    {
        public override int PayloadLength => bytes.Length;

        public override byte[] PayloadAsNewBuffer() => (byte[])bytes.Clone();

        public override System.Buffers.ReadOnlySequence<byte> PayloadAsReadOnlySequence() => new(bytes);
    }
}
