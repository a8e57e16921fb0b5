using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Prodigi.Launcher.Mappers;

public static class VersionMapper
{
    /// <summary>
    /// "Name version" of the package, or null when its version is unknown.
    /// </summary>
    public static ReadableString? GetPackageInfo(ProdigiPackage package) =>
        string.IsNullOrEmpty(package.Version) ? null : $"{package.Name} {package.Version}";
}
