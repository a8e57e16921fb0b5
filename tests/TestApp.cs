using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Zaltaria.Prodigi.Launcher.Windows;

[assembly: AvaloniaTestApplication(typeof(Prodigi.Tests.TestApp))]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Prodigi.Tests;

/// <summary>
/// Starts the launcher's App headless, with the user's data in a folder of its own.
/// </summary>
public static class TestApp
{
    public static readonly string DataHome = Directory.CreateTempSubdirectory("prodigi-tests-").FullName;

    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).UseReactiveUI();
    }
}
