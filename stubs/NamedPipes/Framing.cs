// Stand-in for GrpcDotNetNamedPipes: length-prefixed frames ([type][int32 length][payload]) over a pipe.
using System.Buffers;
using System.Text;
using Grpc.Core;

namespace GrpcDotNetNamedPipes;

internal static class Frames
{
    // A call sends a Request frame (method name) and a Message frame (request); the reply is Message frames and a Status frame.
    public const byte Request = 1, Message = 2, Status = 3;

    public static async Task WriteFrameAsync(this Stream stream, byte type, byte[] payload, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested(); // writes on a cancelled call throw OperationCanceledException, which handlers expect
        await stream.WriteAsync((byte[])[type, .. BitConverter.GetBytes(payload.Length), .. payload], ct).ConfigureAwait(false);
    }

    // Returns null at end of stream.
    public static async Task<(byte Type, byte[] Payload)?> ReadFrameAsync(this Stream stream, CancellationToken ct = default)
    {
        var head = new byte[5];
        if (await stream.ReadAtLeastAsync(head, 5, false, ct).ConfigureAwait(false) < 5)
            return null;
        var payload = new byte[BitConverter.ToInt32(head, 1)];
        await stream.ReadExactlyAsync(payload, ct).ConfigureAwait(false);
        return (head[0], payload);
    }

    // Status payload: [int32 code][detail].
    public static byte[] EncodeStatus(Status status) => [.. BitConverter.GetBytes((int)status.StatusCode), .. Encoding.UTF8.GetBytes(status.Detail ?? "")];

    public static Status DecodeStatus(byte[] payload) => new((StatusCode)BitConverter.ToInt32(payload), Encoding.UTF8.GetString(payload, 4, payload.Length - 4));
}

// Marshallers run through their contextual form: generated protobuf marshallers only implement that one.
internal static class MarshallerExtensions
{
    public static byte[] Serialize<T>(this Marshaller<T> marshaller, T value)
    {
        var context = new BytesSerializationContext();
        marshaller.ContextualSerializer(value, context);
        return context.Result;
    }

    public static T Deserialize<T>(this Marshaller<T> marshaller, byte[] bytes) =>
        marshaller.ContextualDeserializer(new BytesDeserializationContext(bytes));

    sealed class BytesSerializationContext : SerializationContext
    {
        ArrayBufferWriter<byte>? _writer;
        public byte[] Result = [];
        public override void Complete(byte[] payload) => Result = payload;
        public override IBufferWriter<byte> GetBufferWriter() => _writer ??= new();
        public override void Complete() => Result = _writer?.WrittenSpan.ToArray() ?? [];
    }

    sealed class BytesDeserializationContext(byte[] bytes) : DeserializationContext
    {
        public override int PayloadLength => bytes.Length;
        public override byte[] PayloadAsNewBuffer() => (byte[])bytes.Clone();
        public override ReadOnlySequence<byte> PayloadAsReadOnlySequence() => new(bytes);
    }
}
