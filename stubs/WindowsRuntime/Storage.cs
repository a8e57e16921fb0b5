// Stand-in for Windows.Storage: application data, folders and files over the file system.
namespace Windows.Storage;

public sealed class ApplicationData
{
    private ApplicationData() { }
    public static ApplicationData Current { get; } = new();

    /// <summary>
    /// Windows gives the LocalState folder of the running package; this stub always builds it under
    /// one fixed package folder name beneath local application data, and creates it on every read.
    /// </summary>
    public StorageFolder LocalFolder => new(Directory.CreateDirectory(System.IO.Path.Combine(Environment.GetFolderPath(
        Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Packages", "Prodigi.Launcher",
        "LocalState")).FullName);
}

// The *Async methods complete at once; failures come back in the task.
public sealed class StorageFolder
{
    internal StorageFolder(string path) => Path = System.IO.Path.GetFullPath(path);
    public string Path { get; }

    public async Task<StorageFile> GetFileAsync(string name) => Resolve(Path, name) is { } path && File.Exists(path)
        ? new StorageFile(path)
        : throw new FileNotFoundException($"File not found: {name}", System.IO.Path.Combine(Path, name));

    public async Task<StorageFolder> GetFolderAsync(string name) => Resolve(Path, name) is { } path && Directory.Exists(path)
        ? new StorageFolder(path)
        : throw new DirectoryNotFoundException($"Folder not found: {name}");

    public async Task<IReadOnlyList<StorageFile>> GetFilesAsync() =>
        Directory.EnumerateFiles(Path).Select(f => new StorageFile(f)).OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase).ToList();

    // Joins a relative path; each part is matched case-insensitively as on Windows.
    internal static string? Resolve(string root, string relative)
    {
        if (relative.Split('\\', '/').All(p => p.Length == 0 || p == ".")) return null;
        foreach (string part in relative.Split(['\\', '/'], StringSplitOptions.RemoveEmptyEntries).Where(p => p != "."))
        {
            string next = System.IO.Path.Combine(root, part);
            root = part == ".." || File.Exists(next) || Directory.Exists(next) || !Directory.Exists(root) ? next
                : Directory.EnumerateFileSystemEntries(root)
                    .FirstOrDefault(e => string.Equals(System.IO.Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase)) ?? next;
        }
        return root;
    }
}

public sealed class StorageFile
{
    internal StorageFile(string path) => Path = System.IO.Path.GetFullPath(path);
    public string Path { get; }
    public string Name => System.IO.Path.GetFileName(Path);
}
