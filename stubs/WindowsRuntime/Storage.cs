// Stand-in for Windows.Storage: application data, folders and files over the file system.
namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new();
        private ApplicationData() { }

        public StorageFolder LocalFolder
        {
            get
            {
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
                    "Packages", "Prodigi.Launcher", "LocalState");
                Directory.CreateDirectory(path);
                return new StorageFolder(path);
            }
        }
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path) { Path = System.IO.Path.GetFullPath(path); }
        public string Path { get; }
        public string Name => System.IO.Path.GetFileName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar));

        public Task<StorageFile> GetFileAsync(string name)
        {
            string? path = Resolve(Path, name);
            return path != null && File.Exists(path)
                ? Task.FromResult(new StorageFile(path))
                : Task.FromException<StorageFile>(new FileNotFoundException($"File not found: {name}", System.IO.Path.Combine(Path, name)));
        }

        public Task<StorageFolder> GetFolderAsync(string name)
        {
            string? path = Resolve(Path, name);
            return path != null && Directory.Exists(path)
                ? Task.FromResult(new StorageFolder(path))
                : Task.FromException<StorageFolder>(new DirectoryNotFoundException($"Folder not found: {name}"));
        }

        public Task<IReadOnlyList<StorageFile>> GetFilesAsync()
        {
            IReadOnlyList<StorageFile> files = Directory.EnumerateFiles(Path)
                .OrderBy(f => System.IO.Path.GetFileName(f), StringComparer.OrdinalIgnoreCase)
                .Select(f => new StorageFile(f)).ToList();
            return Task.FromResult(files);
        }

        // Joins a relative path with '\' or '/' separators; each part is matched case-insensitively as on Windows.
        internal static string? Resolve(string root, string relative)
        {
            if (relative.Split('\\', '/').All(p => p.Length == 0 || p == ".")) return null;
            string current = root;
            foreach (string part in relative.Split('\\', '/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (part == ".") continue;
                string next = System.IO.Path.Combine(current, part);
                if (part != ".." && !File.Exists(next) && !Directory.Exists(next) && Directory.Exists(current))
                    next = Directory.EnumerateFileSystemEntries(current)
                        .FirstOrDefault(e => string.Equals(System.IO.Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase)) ?? next;
                current = next;
            }
            return current;
        }
    }

    public sealed class StorageFile
    {
        internal StorageFile(string path) { Path = System.IO.Path.GetFullPath(path); }
        public string Path { get; }
        public string Name => System.IO.Path.GetFileName(Path);
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStorageExtensions
    {
        public static Task<Stream> OpenStreamForReadAsync(this global::Windows.Storage.StorageFile file)
        {
            try
            {
                return Task.FromResult<Stream>(new FileStream(file.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 4096, true));
            }
            catch (Exception ex)
            {
                return Task.FromException<Stream>(ex);
            }
        }
    }
}
