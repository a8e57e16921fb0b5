using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Microsoft.Data.Sqlite;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus;

[assembly: AvaloniaTestApplication(typeof(Prodigi.Tests.TestApp))]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Prodigi.Tests;

/// <summary>
/// Starts the launcher's App as the program does, headless, with the user's data in a folder of
/// its own holding a legacy database in the application's local folder.
/// </summary>
public static class TestApp
{
    public static readonly string DataHome = Directory.CreateTempSubdirectory("prodigi-tests-").FullName;

    public static string LocalFolder => Path.Combine(DataHome, "Packages", "Prodigi.Launcher", "LocalState");

    public static Window? Shell { get; private set; }

    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        Directory.CreateDirectory(LocalFolder);
        using (var legacy = new SqliteConnection($"Data Source={Path.Combine(LocalFolder, "prodigi.db")};Pooling=False"))
        {
            legacy.Open();
            using var command = legacy.CreateCommand();
            command.CommandText = "CREATE TABLE Legacy (Id INTEGER); CREATE TABLE CategorySettings (Id INTEGER);";
            command.ExecuteNonQuery();
        }

        return LauncherStartup.BuildAvaloniaApp()
                              .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
                              .AfterSetup(_ => Shell = ProdigiFocusDispatcher.MainWindow);
    }
}
