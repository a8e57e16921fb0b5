// Stand-in for Windows.ApplicationModel: installed packages, their app list entries, display names and logos.
using Windows.Management.Deployment;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Windows.ApplicationModel;

public enum PackageSignatureKind { None, Developer, Enterprise, Store, System }

public sealed class PackageId
{
    internal PackageId(string fullName, string familyName, string name) => (FullName, FamilyName, Name) = (fullName, familyName, name);
    public string FullName { get; }
    public string FamilyName { get; }
    public string Name { get; }
}

public sealed class PackageStatus
{
    private readonly StatusDescription _description;
    internal PackageStatus(StatusDescription description) => _description = description;
    public bool IsPartiallyStaged => _description.IsPartiallyStaged;
    public bool VerifyIsOK() => !_description.NotAvailable && !_description.Tampered && !_description.Disabled;
}

public sealed class Package
{
    private readonly PackageDescription _description;
    private readonly IReadOnlyList<AppListEntry> _entries;

    // Missing names come from the folder name: "Name_Version_..." gives Name, which is also the family.
    internal Package(string dir, PackageDescription description)
    {
        string fullName = string.IsNullOrEmpty(description.FullName) ? Path.GetFileName(dir) : description.FullName;
        string name = string.IsNullOrEmpty(description.Name) ? fullName.Split('_')[0] : description.Name;
        string family = string.IsNullOrEmpty(description.FamilyName) ? name : description.FamilyName;
        _description = description;
        Id = new PackageId(fullName, family, name);
        InstalledLocation = new StorageFolder(dir);
        Status = new PackageStatus(description.Status ?? new());
        _entries = (description.Apps ?? []).Select(a => new AppListEntry($"{family}!{a.Id}", new AppDisplayInfo(a.DisplayName ?? name,
            a.Description ?? "", string.IsNullOrEmpty(a.Logo) ? null : StorageFolder.Resolve(dir, a.Logo)))).ToList();
    }

    public PackageId Id { get; }
    public StorageFolder InstalledLocation { get; }
    public bool IsFramework => _description.IsFramework;
    public bool IsResourcePackage => _description.IsResourcePackage;
    public bool IsOptional => _description.IsOptional;
    public bool IsStub => _description.IsStub;
    public PackageSignatureKind SignatureKind => _description.SignatureKind;
    public PackageStatus Status { get; }

    public IReadOnlyList<AppListEntry> GetAppListEntries() => _entries;
    /// <summary>
    /// This gives a Task that is already complete, where Windows returns an IAsyncOperation.
    /// </summary>
    public Task<IReadOnlyList<AppListEntry>> GetAppListEntriesAsync() => Task.FromResult(_entries);
}

public sealed class AppListEntry
{
    internal AppListEntry(string appUserModelId, AppDisplayInfo displayInfo) =>
        (AppUserModelId, DisplayInfo) = (appUserModelId, displayInfo);
    public string AppUserModelId { get; }
    public AppDisplayInfo DisplayInfo { get; }
}

public sealed class AppDisplayInfo
{
    private readonly string? _logoPath;
    internal AppDisplayInfo(string displayName, string description, string? logoPath) =>
        (DisplayName, Description, _logoPath) = (displayName, description, logoPath);
    public string DisplayName { get; }
    public string Description { get; }

    // The one logo file is returned at any size.
    public RandomAccessStreamReference GetLogo(Windows.Foundation.Size size) => new(_logoPath);
}
