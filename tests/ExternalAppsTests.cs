/*
 * Exercises pinning, launching, install checks and icon loading of external apps against a package
 * written into the test data folder. NotesPackage rebuilds that package on disk on each call and
 * returns it through the package manager, so each test can call it on its own. The pin test goes
 * through the external app service from the container and unpins both apps it pinned at the end.
 */
using Avalonia.Headless.XUnit;
using Prism.Ioc;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using Zaltaria.Prodigi.Launcher.Exceptions;
using Zaltaria.Prodigi.Launcher.Models;
using Zaltaria.Prodigi.Launcher.Service;
using Zaltaria.Prodigi.Launcher.Windows.Models;
using Zaltaria.Prodigi.Launcher.Windows.Views;

namespace Prodigi.Tests;

public class ExternalAppsTests
{
    const string Family = "Contoso.Notes_abc";

    // One package of the stand-in: "App" with a 16-pixel logo, "Bare" without one.
    static Package NotesPackage()
    {
        var dir = Directory.CreateDirectory(Path.Combine(TestApp.DataHome, "WindowsApps", "Contoso.Notes_1.0_x64__abc")).FullName;
        using (var logo = new System.Drawing.Bitmap(16, 16))
            logo.Save(Path.Combine(dir, "logo.png"));
        File.WriteAllText(Path.Combine(dir, "package.json"),
            $$"""{"FamilyName":"{{Family}}","Apps":[{"Id":"App","DisplayName":"Notes","Logo":"logo.png"},{"Id":"Bare"}]}""");
        // Single throws unless exactly one package of the family is found.
        return new PackageManager().FindPackagesForUser("", Family).Single();
    }

    /// <summary>
    /// Cached icon file of a pinned app, named after the app's id.
    /// </summary>
    static string IconFile(string name) => Path.Combine(TestApp.LocalFolder, ".appstate", name + ".png");

    [AvaloniaFact]
    public async Task PinsListsSwitchesAndUnpinsAppsThroughTheSettingsService()
    {
        TestApp.ShowShell();
        var service = ContainerLocator.Current.Resolve<IExternalAppService>();
        var package = NotesPackage();
        var entry = package.GetAppListEntries()[0];
        var tool = new WindowsExternalApp { Name = "Tool", Path = "/usr/bin/true", Icon = AppIconLoader.LoadFromAsset(LauncherAssets.GetUri(LauncherAssets.DefaultAppIcon)) };
        var notes = new WindowsPackagedApp { Name = "Notes", Id = entry.AppUserModelId };
        notes.SetPackage(package);
        notes.SetDisplayInfo(entry.DisplayInfo);

        await service.PinExternalAppAsync(tool);
        await service.PinExternalAppAsync(notes);
        var pinned = await service.GetPinnedExternalAppsAsync();
        // A plain app's id is its path and a packaged app's id is family!App; they are listed in
        // pin order.
        Assert.Equal(["/usr/bin/true", Family + "!App"], pinned.Select(a => a.Id));
        Assert.Equal("/usr/bin/true", Assert.IsType<WindowsExternalApp>(pinned[0]).Path);
        Assert.IsType<WindowsPackagedApp>(pinned[1]);
        Assert.All(pinned, a => Assert.True(a.IsPinned));
        // The packaged app's icon comes from the 16-pixel logo.
        Assert.Equal(16, pinned[1].Icon!.PixelSize.Width);

        // With the cached icon deleted, the reload after the swap gives a 64-pixel icon instead of
        // the logo.
        File.Delete(IconFile(notes.Id));
        await service.SwitchAppsAsync(tool, notes);
        pinned = await service.GetPinnedExternalAppsAsync();
        // SwitchAppsAsync swapped the two, so notes now comes first.
        Assert.Equal([notes.Id, tool.Id], pinned.Select(a => a.Id));
        Assert.Equal(64, pinned[0].Icon!.PixelSize.Width);

        await service.UnpinExternalAppAsync(tool);
        Assert.Equal([notes.Id], (await service.GetPinnedExternalAppsAsync()).Select(a => a.Id));
        // Unpinning removes the cached icon; its name is the id without slashes, so /usr/bin/true
        // gives usrbintrue.
        Assert.False(File.Exists(IconFile("usrbintrue")));
        await service.UnpinExternalAppAsync(notes);
    }

    [Fact]
    public async Task LaunchStartsTheFileAndThrowsWhenItIsGone()
    {
        var script = Path.Combine(TestApp.DataHome, "tool.sh");
        // The script shows that it ran by writing "ran" to a file next to itself; it has to be
        // executable so that it can be started.
        File.WriteAllText(script, $"#!/bin/sh\necho ran > '{script}.out'\n");
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        new WindowsExternalApp { Name = "Tool", Path = script }.Launch();
        // Polls up to about five seconds, 50 tries of 100 ms, for the output file.
        for (var i = 0; i < 50 && !File.Exists(script + ".out"); i++)
            await Task.Delay(100);
        Assert.Equal("ran\n", File.ReadAllText(script + ".out"));

        // A path that does not exist throws AppNotInstalledException, which carries the app's
        // Name.
        var gone = Assert.Throws<AppNotInstalledException>(new WindowsExternalApp { Name = "Gone", Path = script + ".gone" }.Launch);
        Assert.Equal("Gone", gone.AppName);
    }

    [Fact]
    public void PackagedAppIsInstalledOnlyWhenItsPackageListsTheWholeId()
    {
        NotesPackage();
        // The app part of the id matches case-insensitively, so "app" finds the listed App.
        Assert.True(new WindowsPackagedApp { Name = "n", Id = Family + "!app" }.IsInstalled());
        Assert.False(new WindowsPackagedApp { Name = "n", Id = Family + "!Other" }.IsInstalled());
        Assert.False(new WindowsPackagedApp { Name = "n", Id = "Other_abc!App" }.IsInstalled());
        // An id with no exclamation mark and no app part does not count as installed, even though
        // the family exists.
        Assert.False(new WindowsPackagedApp { Name = "n", Id = Family }.IsInstalled());
    }

    [AvaloniaFact]
    public async Task PackagedIconsComeFromTheLogoAndAreNullWithoutOne()
    {
        var package = NotesPackage();
        var (app, bare) = (package.GetAppListEntries()[0].DisplayInfo, package.GetAppListEntries()[1].DisplayInfo);

        Assert.Equal(16, (await AppIconLoader.LoadIconFromDisplayInfo(app))!.PixelSize.Width);
        Assert.Null(await AppIconLoader.LoadIconFromDisplayInfo(bare));
        // Loading through the package gives the same results: 16 pixels from the logo, or null
        // without a logo.
        Assert.Equal(16, (await AppIconLoader.LoadIconFromStorePackagedApp(package, app))!.PixelSize.Width);
        Assert.Null(await AppIconLoader.LoadIconFromStorePackagedApp(package, bare));
    }
}
