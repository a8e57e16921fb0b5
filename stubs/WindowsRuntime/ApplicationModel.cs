// Stand-in for Windows.ApplicationModel: installed packages, their app list entries, display names and logos.
using Windows.Storage;
using Windows.Storage.Streams;

namespace Windows.ApplicationModel
{
    public enum PackageSignatureKind { None, Developer, Enterprise, Store, System }

    public sealed class PackageId
    {
        internal PackageId(string fullName, string familyName, string name) { FullName = fullName; FamilyName = familyName; Name = name; }
        public string FullName { get; }
        public string FamilyName { get; }
        public string Name { get; }
    }

    public sealed class PackageStatus
    {
        internal PackageStatus(bool notAvailable, bool tampered, bool disabled, bool isPartiallyStaged)
        {
            NotAvailable = notAvailable; Tampered = tampered; Disabled = disabled; IsPartiallyStaged = isPartiallyStaged;
        }
        public bool NotAvailable { get; }
        public bool Tampered { get; }
        public bool Disabled { get; }
        public bool IsPartiallyStaged { get; }
        public bool VerifyIsOK() => !NotAvailable && !Tampered && !Disabled;
    }

    public sealed class Package
    {
        private readonly IReadOnlyList<AppListEntry> _entries;
        internal Package(PackageId id, StorageFolder location, bool isFramework, bool isResourcePackage, bool isOptional, bool isStub,
            PackageSignatureKind signatureKind, PackageStatus status, IReadOnlyList<AppListEntry> entries)
        {
            Id = id; InstalledLocation = location; IsFramework = isFramework; IsResourcePackage = isResourcePackage;
            IsOptional = isOptional; IsStub = isStub; SignatureKind = signatureKind; Status = status;
            _entries = entries;
        }

        public PackageId Id { get; }
        public StorageFolder InstalledLocation { get; }
        public bool IsFramework { get; }
        public bool IsResourcePackage { get; }
        public bool IsOptional { get; }
        public bool IsStub { get; }
        public PackageSignatureKind SignatureKind { get; }
        public PackageStatus Status { get; }

        public IReadOnlyList<AppListEntry> GetAppListEntries() => _entries;
        public Task<IReadOnlyList<AppListEntry>> GetAppListEntriesAsync() => Task.FromResult(_entries);
    }

    public sealed class AppListEntry
    {
        internal AppListEntry(string appUserModelId, AppDisplayInfo displayInfo) { AppUserModelId = appUserModelId; DisplayInfo = displayInfo; }
        public string AppUserModelId { get; }
        public AppDisplayInfo DisplayInfo { get; }
    }

    public sealed class AppDisplayInfo
    {
        private readonly string? _logoPath;
        internal AppDisplayInfo(string displayName, string description, string? logoPath)
        {
            DisplayName = displayName; Description = description; _logoPath = logoPath;
        }
        public string DisplayName { get; }
        public string Description { get; }

        // The size is accepted for the caller's sake; the one logo file is returned at any size.
        public RandomAccessStreamReference GetLogo(Windows.Foundation.Size size) => new(_logoPath);
    }
}
