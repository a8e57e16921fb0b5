/*
 * Finds the apps installed on Windows, keeps an observable list of them, and stores which ones the
 * user has pinned. RefreshAllExternalAppsAsync collects desktop apps from Start Menu shortcut
 * files and packaged apps from the package manager at the same time. It marks an app as pinned
 * when the settings service lists its id, then merges the result into the list by id and loads
 * icons only for new entries. The shortcut COM objects made during discovery stay on the apps
 * until their icons are loaded and are released at the end of that refresh. Pinning, unpinning and
 * reordering go to the settings service, and each pinned app's icon is stored in a file whose path
 * is derived from the app id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Zaltaria.Prodigi.Common.Models.Persistence;
using Zaltaria.Prodigi.Common.Wrappers.Storage;
using Zaltaria.Prodigi.Common.Wrappers.Storage.Enums;
using Zaltaria.Prodigi.Launcher.Models;
using Zaltaria.Prodigi.Launcher.Service;
using Zaltaria.Prodigi.Launcher.Windows.Models;
using Zaltaria.Prodigi.ProdigiCommon.Data.Models;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using IExternalApp = Zaltaria.Prodigi.Launcher.Models.IExternalApp;

namespace Zaltaria.Prodigi.Launcher.Windows.External;

internal sealed class WindowsExternalAppService : IExternalAppService
{
    readonly IProdigiSettingServiceClient _settingServiceClient;
    readonly ILocalApplicationData _localApplicationData;
    /// <summary>
    /// Lets only one refresh run at a time, so two refreshes cannot both diff and edit
    /// _externalApps at once.
    /// </summary>
    readonly SemaphoreSlim _refreshLock = new(1, 1);

    /// <summary>
    /// Only RefreshAllExternalAppsAsync changes this list, and only while it holds _refreshLock.
    /// </summary>
    readonly ObservableCollection<IExternalApp> _externalApps;
    readonly ReadOnlyObservableCollection<IExternalApp> _readOnlyExternalApps;

    public WindowsExternalAppService(IProdigiSettingServiceClient settingServiceClient, ILocalApplicationData localApplicationData)
    {
        _settingServiceClient = settingServiceClient;
        _localApplicationData = localApplicationData;
        _externalApps = new ObservableCollection<IExternalApp>();
        // The read-only wrapper is a live view over _externalApps, so consumers see every add,
        // remove and replace made by a refresh.
        _readOnlyExternalApps = new ReadOnlyObservableCollection<IExternalApp>(_externalApps);
    }

    public ReadOnlyObservableCollection<IExternalApp> ExternalApps => _readOnlyExternalApps;

    public async Task RefreshAllExternalAppsAsync()
    {
        await _refreshLock.WaitAsync();
        try
        {
            // Snapshot of the current list keyed by Id, taken before any changes. ToDictionary
            // throws on a duplicate key, so the list must hold unique Ids.
            var existingApps = _externalApps.ToDictionary(a => a.Id, a => a);
            // Shortcut scanning is synchronous COM work, so it runs on the thread pool while the
            // store scan and the settings call are in flight.
            var allInstalledApps = Task.Run(() => FindInstalledExternalApps());
            var allStorePackagedAppsTask = GetAllStorePackagedAppsAsync();
            var allPinnedAppsTask = _settingServiceClient.GetPinnedExternalAppsAsync();
            await Task.WhenAll(allInstalledApps, allStorePackagedAppsTask, allPinnedAppsTask);

            var winInstalledApps = allInstalledApps.Result;
            var winMsStoreApps = allStorePackagedAppsTask.Result;

            IExternalApp[] systemApps = [..winInstalledApps, ..winMsStoreApps];
            // Pinned records keep the app id in LaunchPath, so that field is the set that Id is
            // matched against.
            var pinnedApps = (await allPinnedAppsTask)
                .Select(a => a.LaunchPath)
                .ToHashSet();

            foreach (var app in systemApps)
            {
                app.IsPinned = pinnedApps.Contains(app.Id);
            }

            // Diff by Id. For example, existing {A, B} and system {B, C} give C as added and A as
            // removed. B counts as modified only if its pinned flag changed.
            var systemIds = systemApps.Select(s => s.Id).ToHashSet();
            var addedApps = systemApps.Where(s => !existingApps.ContainsKey(s.Id)).ToArray();
            var removedApps = _externalApps.Where(e => !systemIds.Contains(e.Id)).ToArray();
            var modifiedApps = systemApps.Where(s => existingApps.TryGetValue(s.Id, out var a) && a.IsPinned != s.IsPinned).ToArray();

            if (addedApps.Length > 0)
            {
                // Icons are loaded before AddRange, so new entries already have their icon when
                // they appear in the list.
                await Parallel.ForEachAsync(addedApps, async (app, _) =>
                {
                    if (app is WindowsExternalApp winApp)
                    {
                        await LoadIcon(winApp);
                    }
                    else if (app is WindowsPackagedApp storeApp)
                    {
                        await LoadIcon(storeApp);
                    }
                });
                // AddRange on an ObservableCollection comes from a helper outside this file.
                _externalApps.AddRange(addedApps);
            }

            foreach (var removedApp in removedApps)
            {
                _externalApps.Remove(removedApp);
                // Removed apps leave the list first and are then disposed.
                removedApp.Dispose();
            }

            foreach (var modifiedApp in modifiedApps)
            {
                var index = _externalApps.IndexOf(modifiedApp);
                var existingApp = _externalApps[index];
                // The replacement entry has no icon loaded, so it takes over the icon of the entry
                // it replaces.
                modifiedApp.Icon = existingApp.Icon;
                _externalApps[index] = modifiedApp;
            }

            // Runs after the icon loads above, because LoadIcon reads ShortcutLink. Each link is
            // then released, including links of apps that were discarded because they already
            // existed.
            foreach (var installed in winInstalledApps)
            {
                if (installed.ShortcutLink != null)
                {
                    Marshal.FinalReleaseComObject(installed.ShortcutLink);
                    installed.ShortcutLink = null;
                }
            }
        }
        finally
        {
            _refreshLock.Release();
        }
    }

    static WindowsExternalApp[] FindInstalledExternalApps()
    {
        // Both shell objects are released in the finally block below, even when the scan throws.
        IWshShell3? wshShell = null;
        dynamic? wscript = null;
        try
        {
            // The IWshShell3 instance makes the shortcut objects that ProcessShortcut reads.
            wshShell = (IWshShell3)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00000000-0000-0000-0000-000000000000"))!)!;

            // The WScript.Shell object is optional. If the ProgID is not registered, wscript stays
            // null and GetFriendlyNameFromFile falls back to file names.
            var shellType = Type.GetTypeFromProgID("WScript.Shell");
            if (shellType != null)
            {
                wscript = Activator.CreateInstance(shellType);
            }

            var concurrentInstalledSoftwareResult = new ConcurrentBag<WindowsExternalApp>();
            string[] targetFolders = [Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), Environment.GetFolderPath(Environment.SpecialFolder.StartMenu)];

            foreach (var targetFolder in targetFolders)
            {
                if (Directory.Exists(targetFolder))
                {
                    var allShortcuts = GetAllShortcuts(targetFolder);

                    // Uses half the cores, but at least one: 8 cores give 4 threads and 1 core
                    // gives 1. All threads share the same wshShell and wscript objects.
                    Parallel.ForEach(allShortcuts, new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount / 2) }, ProcessShortcut);
                }
            }

            var index = 0;
            // The bag is read only after every Parallel.ForEach has finished, so Count matches the
            // number of items copied. The order follows the bag's enumeration, not the folders.
            var appsResult = new WindowsExternalApp[concurrentInstalledSoftwareResult.Count];
            foreach (var item in concurrentInstalledSoftwareResult)
            {
                appsResult[index] = item;
                index++;
            }

            return appsResult;

            void ProcessShortcut(string shortcutFile)
            {
                // The link is kept on the app for icon loading. RefreshAllExternalAppsAsync
                // releases it later; a link that is not kept is released here.
                var link = (IWshShortcut)wshShell.CreateShortcut(shortcutFile);
                // wscript may be null here. In that case the name is the shortcut's file name
                // without extension.
                var appName = GetFriendlyNameFromFile(shortcutFile, wscript);
                if (IsValidExecutable(link, appName))
                {
                    concurrentInstalledSoftwareResult.Add(
                        new WindowsExternalApp
                        {
                            Name = appName,
                            Path = shortcutFile,
                            ShortcutLink = link
                        });
                }
                else
                {
                    // A rejected link is not kept anywhere, so it is released right away.
                    Marshal.FinalReleaseComObject(link);
                }
            }
        }
        finally
        {
            if (wshShell != null)
            {
                Marshal.FinalReleaseComObject(wshShell);
            }

            if (wscript != null)
            {
                Marshal.FinalReleaseComObject(wscript);
            }
        }
    }

    /// <summary>
    /// Walks the folder tree breadth-first with a queue instead of recursion, collecting every .lnk
    /// file path.
    /// </summary>
    static List<string> GetAllShortcuts(string targetFolder)
    {
        var folders = new Queue<string>();
        folders.Enqueue(targetFolder);

        var shortcuts = new List<string>();

        while (folders.Count > 0)
        {
            var currentPath = folders.Dequeue();

            try
            {
                // If GetFiles throws, GetDirectories is never reached, so an unreadable folder's
                // subfolders are skipped too.
                var shortcutsInFolder = Directory.GetFiles(currentPath, "*.lnk");
                foreach (var file in shortcutsInFolder)
                {
                    shortcuts.Add(file);
                }

                var subdirectories = Directory.GetDirectories(currentPath);
                foreach (var subdirectory in subdirectories)
                {
                    folders.Enqueue(subdirectory);
                }
            }
            catch (UnauthorizedAccessException)
            {
                // skip inaccessible directories
            }
            catch (DirectoryNotFoundException)
            {
                // skip invalid directories
            }
        }

        return shortcuts;
    }

    /// <summary>
    /// Keeps only shortcuts whose TargetPath ends in ".exe" and exists on disk. Drops any whose
    /// name or TargetPath contains "unin", ignoring case.
    /// </summary>
    static bool IsValidExecutable(IWshShortcut link, string appName)
    {
        // The checks are short-circuited, so File.Exists and the "unin" checks run only for a
        // non-empty TargetPath ending in ".exe".
        return !string.IsNullOrEmpty(link.TargetPath) &&
               link.TargetPath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) &&
               File.Exists(link.TargetPath) &&
               !appName.Contains("unin", StringComparison.CurrentCultureIgnoreCase) &&
               !link.TargetPath.Contains("unin", StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// Asks the shell for the display name of the file. On a null shell, any exception, or no
    /// matching item, it returns the file name without extension, so "Foo.lnk" gives "Foo".
    /// </summary>
    static string GetFriendlyNameFromFile(string filePath, dynamic shell)
    {
        if (shell == null)
        {
            return Path.GetFileNameWithoutExtension(filePath);
        }

        Folder? folder = null;
        FolderItem? folderItem = null;
        try
        {
            try
            {
                var directory = Path.GetDirectoryName(filePath);
                var fileName = Path.GetFileName(filePath);
                folder = shell.NameSpace(directory);
                folderItem = folder.ParseName(fileName);
                if (folderItem != null)
                {
                    // The finally block still runs after this return. It releases folderItem once
                    // Name has been read.
                    return folderItem.Name;
                }
            }
            catch
            {
                // ignored
            }

            return Path.GetFileNameWithoutExtension(filePath);
        }
        finally
        {
            if (folderItem != null)
            {
                Marshal.FinalReleaseComObject(folderItem);
            }

            if (folder != null)
            {
                Marshal.FinalReleaseComObject(folder);
            }
        }
    }

    /// <summary>
    /// Runs on the thread pool. ShortcutLink must not yet be released, which
    /// RefreshAllExternalAppsAsync ensures by releasing links only after all icons load. Without a
    /// link, the default asset icon is used.
    /// </summary>
    static Task LoadIcon(WindowsExternalApp app)
    {
        return Task.Run(() =>
        {
            if (app.ShortcutLink != null)
            {
                app.Icon = AppIconLoader.LoadIconFromWshShortcut(app.ShortcutLink);
                return;
            }
            app.Icon = AppIconLoader.LoadFromAsset(LauncherAssets.GetUri(LauncherAssets.DefaultAppIcon));
        });
    }

    /// <summary>
    /// Lists the current user's packages and turns every app list entry of each accepted package
    /// into its own WindowsPackagedApp, with the AppUserModelId as its Id.
    /// </summary>
    static async Task<WindowsPackagedApp[]> GetAllStorePackagedAppsAsync()
    {
        var concurrentInstalledSoftware = new ConcurrentBag<WindowsPackagedApp>();
        var packageManager = new PackageManager();
        var packages = packageManager.FindPackagesForUser(string.Empty);

        var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount / 2) };
        await Parallel.ForEachAsync(packages, parallelOptions, async (package, _) =>
        {
            try
            {
                // Skips frameworks, resource, optional and stub packages, packages that fail
                // status verification or are partially staged, and system-signed packages.
                if (package.IsFramework || package.IsResourcePackage || package.IsOptional ||
                    !package.Status.VerifyIsOK() || package.IsStub ||
                    package.SignatureKind == PackageSignatureKind.System ||
                    package.Status.IsPartiallyStaged)
                {
                    return;
                }

                var appListEntries = await package.GetAppListEntriesAsync();
                foreach (var appListEntry in appListEntries)
                {
                    // A failure on one entry is logged and the package's other entries are still
                    // added. A failure on the package itself is logged by the outer catch.
                    try
                    {
                        var displayInfo = appListEntry.DisplayInfo;
                        var app = new WindowsPackagedApp
                        {
                            Name = displayInfo.DisplayName,
                            Id = appListEntry.AppUserModelId
                        };
                        app.SetPackage(package);
                        app.SetDisplayInfo(displayInfo);
                        concurrentInstalledSoftware.Add(app);
                    }
                    catch (Exception ex)
                    {
                        NLogger.Warn($"Failed to process packaged app {appListEntry.AppUserModelId}", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                NLogger.Warn($"Failed to process packaged source {package.Id.FullName}", ex);
            }
        });

        // Copied only after ForEachAsync finishes, so no more adds can happen and Count matches
        // the number of items copied.
        var index = 0;
        var appsResult = new WindowsPackagedApp[concurrentInstalledSoftware.Count];
        foreach (var item in concurrentInstalledSoftware)
        {
            appsResult[index] = item;
            index++;
        }

        return appsResult;
    }

    /// <summary>
    /// Uses the display info's icon, or the default asset when there is no display info or the
    /// loader returns null. If loading throws, the error is logged and Icon is left as it was.
    /// </summary>
    static async Task LoadIcon(WindowsPackagedApp app)
    {
        try
        {
            if (app.GetDisplayInfo() != null)
            {
                app.Icon = await AppIconLoader.LoadIconFromDisplayInfo(app.GetDisplayInfo()) ?? AppIconLoader.LoadFromAsset(LauncherAssets.GetUri(LauncherAssets.DefaultAppIcon));
            }
            else
            {
                app.Icon = AppIconLoader.LoadFromAsset(LauncherAssets.GetUri(LauncherAssets.DefaultAppIcon));
            }
        }
        catch (Exception ex)
        {
            NLogger.Warn($"Failed to set Packaged Icon: {app.Name}", ex);
        }
    }

    public async Task<List<IExternalApp>> GetPinnedExternalAppsAsync()
    {
        var pinnedExternalAppsDao = await _settingServiceClient.GetPinnedExternalAppsAsync();
        // Rebuilds app objects from the stored records. Icons come from the saved icon file or the
        // default asset. Records with an unknown AppType map to null and are filtered out.
        var loadedPinnedApps = await Task.Run(() => pinnedExternalAppsDao.Select(dao =>
        {
            var icon = File.Exists(dao.IconPath) ? new Bitmap(dao.IconPath) : AppIconLoader.LoadFromAsset(LauncherAssets.GetUri(LauncherAssets.DefaultAppIcon));
            IExternalApp? app = dao.AppType switch
            {
                ExternalAppType.Win32 => new WindowsExternalApp
                {
                    Name = dao.AppName,
                    Path = dao.LaunchPath,
                    Icon = icon,
                    IsPinned = true
                },
                ExternalAppType.MicrosoftStore => new WindowsPackagedApp
                {
                    Name = dao.AppName,
                    Id = dao.LaunchPath,
                    Icon = icon,
                    IsPinned = true
                },
                _ => null
            };
            return app;
        }).Where(a => a != null).Cast<IExternalApp>().ToList());
        return loadedPinnedApps;
    }

    public async Task PinExternalAppAsync(IExternalApp app)
    {
        var icon = app.Icon;
        // A packaged app that still has its package and display info gets its icon loaded again
        // from them, instead of using the icon already on the app.
        if (app is WindowsPackagedApp packagedApp && packagedApp.GetPackage() != null && packagedApp.GetDisplayInfo() != null)
        {
            icon = await AppIconLoader.LoadIconFromStorePackagedApp(packagedApp.GetPackage(), packagedApp.GetDisplayInfo());
        }

        var fileName = ToAppIconPath(app);
        // The icon file is written before the type check below, at the same path that
        // UnpinExternalAppAsync later deletes.
        icon?.Save(fileName);

        var externalApp = new ExternalApplicationDAO
        {
            AppName = app.Name,
            IconPath = icon != null ? fileName : string.Empty,
            LaunchPath = app.Id
        };
        if (app is WindowsExternalApp)
        {
            externalApp.AppType = ExternalAppType.Win32;
        }
        else if (app is WindowsPackagedApp)
        {
            externalApp.AppType = ExternalAppType.MicrosoftStore;
        }
        else
        {
            // Only the two Windows app types can be stored. Any other IExternalApp is rejected.
            throw new InvalidOperationException("Invalid app type");
        }

        await _settingServiceClient.AddPinnedAppAsync(externalApp);
    }

    public async Task UnpinExternalAppAsync(IExternalApp app)
    {
        var fileName = ToAppIconPath(app);
        // The record is deleted first, and the icon file only after that call succeeds.
        await _settingServiceClient.DeletePinnedAppAsync(app.Id);
        if (File.Exists(fileName))
        {
            File.Delete(fileName);
        }
    }

    public Task SwitchAppsAsync(IExternalApp appA, IExternalApp appB)
    {
        // Only the two ids are sent. Any reordering is done by the settings service.
        return _settingServiceClient.SwitchPinnedAppsAsync(appA.Id, appB.Id);
    }

    /// <summary>
    /// The folder is created on first use. The file is named after the app's id, which is unique
    /// among pinned apps; characters not allowed in file names are stripped: "A:B?" gives "AB.png".
    /// </summary>
    string ToAppIconPath(IExternalApp app)
    {
        var appFolder = Path.Combine(_localApplicationData.GetFolderPath(FolderType.Local), ".appstate");
        if (Directory.Exists(appFolder) == false)
        {
            Directory.CreateDirectory(appFolder);
        }

        var safeName = string.Concat(app.Id.Split(Path.GetInvalidFileNameChars()));
        var fileName = Path.Combine(appFolder, $"{safeName}.png");
        return fileName;
    }
}
