using Zaltaria.Prodigi.Common.Wrappers.Storage.Enums;

namespace Zaltaria.Prodigi.Common.Wrappers.Storage;

public interface ILocalApplicationData
{
    string GetFolderPath(FolderType folderType);

    Task CreateFileAsync(string content, string fileName, FolderType folderType);

    Task CreateFolderAsync(string folderName, FolderType folderType);

    /// <summary>
    /// Deletes the file or folder of that name, when there is one.
    /// </summary>
    Task DeleteItemAsync(string name, FolderType folderType);
}
