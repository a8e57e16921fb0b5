/*
 * Holds one packaged Windows app for the launcher: its Id, name, optional icon and pin flag, plus
 * a package object and display info that callers attach through the get/set pairs. IsInstalled
 * queries the current user's packages afresh on each call. Equality and hashing rest on Id alone.
 */
using Avalonia.Media.Imaging;
using System;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using Zaltaria.Prodigi.Launcher.Models;

namespace Zaltaria.Prodigi.Launcher.Windows.Models;

/// <summary>
/// Windows packaged application.
/// </summary>
internal sealed class WindowsPackagedApp : IExternalApp, IDisposable
{
    private Package? _package;

    private AppDisplayInfo? _displayInfo;

    public required string Id { get; set; }

    public required string Name { get; set; }

    public Bitmap? Icon { get; set; } 

    public bool IsPinned { get; set; }

    public Package? GetPackage()
        => _package;

    public void SetPackage(Package? value)
        => _package = value;

    public AppDisplayInfo? GetDisplayInfo()
        => _displayInfo;

    public void SetDisplayInfo(AppDisplayInfo? value)
        => _displayInfo = value;

    public bool IsInstalled()
    {
        // Id is split at '!' and the first part is used as the package family name, e.g.
        // "Family_x!App" gives "Family_x"; an Id with no '!' counts as not installed without any
        // package query.
        var parts = Id.Split('!');
        if (parts.Length < 2)
            return false;

        var packageFamilyName = parts[0];

        var packageManager = new PackageManager();
        var packages = packageManager.FindPackagesForUser(string.Empty, packageFamilyName);

        foreach (var pkg in packages)
        {
            var entries = pkg.GetAppListEntries();
            foreach (var entry in entries)
            {
                // A match needs the full Id among the package's app entries, ignoring case, so
                // finding the family alone is not enough.
                if (entry.AppUserModelId.Equals(Id, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
        }

        return false;
    }

    public override bool Equals(object? obj) =>
        obj is WindowsPackagedApp other && Id == other.Id;

    public override int GetHashCode() => Id.GetHashCode();

    public void Dispose()
    {
        Icon?.Dispose();
    }
}
