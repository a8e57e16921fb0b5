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
    private readonly StatusDescription _s;
    internal PackageStatus(StatusDescription s) => _s = s;
    public bool IsPartiallyStaged => _s.IsPartiallyStaged;
    public bool VerifyIsOK() => !_s.NotAvailable && !_s.Tampered && !_s.Disabled;
}

public sealed class Package
{
    private readonly PackageDescription _d;
    private readonly IReadOnlyList<AppListEntry> _entries;

    // Missing names come from the folder name: "Name_Version_..." gives Name, which is also the family.
    internal Package(string dir, PackageDescription d)
    {
        string fullName = string.IsNullOrEmpty(d.FullName) ? Path.GetFileName(dir) : d.FullName;
        string name = string.IsNullOrEmpty(d.Name) ? fullName.Split('_')[0] : d.Name;
        string family = string.IsNullOrEmpty(d.FamilyName) ? name : d.FamilyName;
        _d = d;
        Id = new PackageId(fullName, family, name);
        InstalledLocation = new StorageFolder(dir);
        Status = new PackageStatus(d.Status ?? new());
        _entries = (d.Apps ?? []).Select(a => new AppListEntry($"{family}!{a.Id}", new AppDisplayInfo(a.DisplayName ?? name,
            a.Description ?? "", string.IsNullOrEmpty(a.Logo) ? null : StorageFolder.Resolve(dir, a.Logo)))).ToList();
    }

    public PackageId Id { get; }
    public StorageFolder InstalledLocation { get; }
    public bool IsFramework => _d.IsFramework;
    public bool IsResourcePackage => _d.IsResourcePackage;
    public bool IsOptional => _d.IsOptional;
    public bool IsStub => _d.IsStub;
    public PackageSignatureKind SignatureKind => _d.SignatureKind;
    public PackageStatus Status { get; }

    public IReadOnlyList<AppListEntry> GetAppListEntries() => _entries;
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
