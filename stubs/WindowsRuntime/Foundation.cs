// Stand-in for Windows.Foundation, Windows.Storage.Streams and the WinRT interop extensions: tasks and file streams.
namespace Windows.Foundation
{
    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    // An asynchronous operation carried by a Task; only this library makes them.
    public interface IAsyncOperation<TResult>
    {
        internal Task<TResult> Task { get; }
    }

    internal sealed class TaskAsyncOperation<TResult>(Task<TResult> task) : IAsyncOperation<TResult>
    {
        Task<TResult> IAsyncOperation<TResult>.Task => task;
    }
}

namespace Windows.Storage.Streams
{
    using global::Windows.Foundation;

    public interface IRandomAccessStreamWithContentType : IDisposable
    {
        string ContentType { get; }
        internal Stream Stream { get; }
    }

    internal sealed class FileRandomAccessStream(Stream stream, string contentType) : IRandomAccessStreamWithContentType
    {
        public string ContentType => contentType;
        Stream IRandomAccessStreamWithContentType.Stream => stream;
        public void Dispose() => stream.Dispose();
    }

    public sealed class RandomAccessStreamReference
    {
        private readonly string? _path;
        internal RandomAccessStreamReference(string? path) { _path = path; }

        public IAsyncOperation<IRandomAccessStreamWithContentType> OpenReadAsync() =>
            new TaskAsyncOperation<IRandomAccessStreamWithContentType>(OpenAsync());

        private async Task<IRandomAccessStreamWithContentType> OpenAsync()
        {
            await Task.Yield();
            if (_path == null) throw new FileNotFoundException("The app has no logo.");
            var stream = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 4096, true);
            string type = Path.GetExtension(_path).ToLowerInvariant() switch
            {
                ".png" => "image/png",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".gif" => "image/gif",
                ".bmp" => "image/bmp",
                ".ico" => "image/x-icon",
                _ => "application/octet-stream",
            };
            return new FileRandomAccessStream(stream, type);
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    using global::Windows.Foundation;
    using global::Windows.Storage.Streams;

    public static class WindowsRuntimeExtensions
    {
        public static Task<T> AsTask<T>(this IAsyncOperation<T> op) => op.Task;
        public static Stream AsStream(this IRandomAccessStreamWithContentType stream) => stream.Stream;
    }
}
