using System.Diagnostics;
using Windows.Management.Deployment;
using Zaltaria.Prodigi.ProdigiCommon.Constants;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;

namespace Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems.Windows;

public sealed class WindowsPackageManagerService : IPackageManagerService
{
    /// <summary>
    /// The current user's packages; the version is the second part of the package's full name.
    /// </summary>
    public IEnumerable<ProdigiPackage> GetProdigiPackages(Func<ProdigiPackage, bool> filter) =>
        new PackageManager().FindPackagesForUser(string.Empty)
                            .Select(p => new ProdigiPackage(p.Id.Name, p.Id.FullName.Split('_').ElementAtOrDefault(1) ?? string.Empty))
                            .Where(filter)
                            .ToList();

    /// <summary>
    /// Tells whether a process of the application runs. Bringing another process's window forward is
    /// a Windows shell call; here the answer alone is given.
    /// </summary>
    public Task<bool> IsApplicationRunningAsync(string application, bool bringToForeground)
    {
        var processes = Process.GetProcessesByName(ProdigiConstants.GetApplicationProcessName(application));
        Array.ForEach(processes, p => p.Dispose());
        return Task.FromResult(processes.Length > 0);
    }
}
