// Stand-in for Windows.Foundation, Windows.Storage.Streams and the WinRT interop extensions: tasks and file streams.
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    public struct Size(double width, double height)
    {
        public double Width { get; set; } = width;
        public double Height { get; set; } = height;
    }

    // Carries a Task; only this library makes them.
    public interface IAsyncOperation<TResult>
    {
        /// <summary>
        /// Unlike the real IAsyncOperation, which offers GetResults, Status and a Completed
        /// handler, this stub exposes only an internal Task, and AsTask hands that Task back
        /// unchanged.
        /// </summary>
        internal Task<TResult> Task { get; }
    }

    internal sealed class TaskAsyncOperation<TResult>(Task<TResult> task) : IAsyncOperation<TResult>
    {
        Task<TResult> IAsyncOperation<TResult>.Task => task;
    }
}

namespace Windows.Storage.Streams
{
    public interface IRandomAccessStreamWithContentType
    {
        internal Stream Stream { get; }
    }

    internal sealed class FileRandomAccessStream(Stream stream) : IRandomAccessStreamWithContentType
    {
        Stream IRandomAccessStreamWithContentType.Stream => stream;
    }

    public sealed class RandomAccessStreamReference
    {
        private readonly string? _path;
        internal RandomAccessStreamReference(string? path) => _path = path;

        public IAsyncOperation<IRandomAccessStreamWithContentType> OpenReadAsync() =>
            new TaskAsyncOperation<IRandomAccessStreamWithContentType>(OpenAsync());

        private async Task<IRandomAccessStreamWithContentType> OpenAsync()
        {
            await Task.Yield();
            if (_path == null) throw new FileNotFoundException("The app has no logo.");
            return new FileRandomAccessStream(WindowsRuntimeStorageExtensions.OpenRead(_path));
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeExtensions
    {
        public static Task<T> AsTask<T>(this IAsyncOperation<T> op) => op.Task;
        public static Stream AsStream(this IRandomAccessStreamWithContentType stream) => stream.Stream;
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStorageExtensions
    {
        public static async Task<Stream> OpenStreamForReadAsync(this StorageFile file) => OpenRead(file.Path);

        internal static FileStream OpenRead(string path) =>
            new(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 4096, true);
    }
}
