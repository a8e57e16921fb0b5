using Windows.Storage;
using Zaltaria.Prodigi.Common.Wrappers.Storage.Enums;

namespace Zaltaria.Prodigi.Common.Wrappers.Storage;

/// <summary>
/// The application's folders: Local is the package's local folder, Logs is under it, Common is
/// shared by the suite's applications.
/// </summary>
public sealed class LocalApplicationData : ILocalApplicationData
{
    public string GetFolderPath(FolderType folderType)
    {
        var local = ApplicationData.Current.LocalFolder.Path;
        var path = folderType switch
        {
            FolderType.Logs => Path.Combine(local, "Logs"),
            FolderType.Common => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.DoNotVerify), "Prodigi", "Common"),
            _ => local
        };
        Directory.CreateDirectory(path);
        return path;
    }

    public Task CreateFileAsync(string content, string fileName, FolderType folderType) =>
        File.WriteAllTextAsync(Path.Combine(GetFolderPath(folderType), fileName), content);

    public Task CreateFolderAsync(string folderName, FolderType folderType)
    {
        Directory.CreateDirectory(Path.Combine(GetFolderPath(folderType), folderName));
        return Task.CompletedTask;
    }

    public Task DeleteItemAsync(string name, FolderType folderType)
    {
        var path = Path.Combine(GetFolderPath(folderType), name);
        if (Directory.Exists(path))
        {
            Directory.Delete(path, true);
        }
        else if (File.Exists(path))
        {
            File.Delete(path);
        }

        return Task.CompletedTask;
    }
}
