using Avalonia;
using Zaltaria.Prodigi.Launcher.Windows.Views;
using Avalonia.Headless;
using Avalonia.Threading;
using Microsoft.Data.Sqlite;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus;

[assembly: AvaloniaTestApplication(typeof(Prodigi.Tests.TestApp))]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Prodigi.Tests;

/// <summary>
/// Starts the launcher's App as the program does, headless, with the user's data and temporary files
/// in a folder of its own holding a legacy database in the application's local folder.
/// </summary>
public static class TestApp
{
    public static readonly string DataHome = Directory.CreateTempSubdirectory("prodigi-tests-").FullName;

    public static string LocalFolder => Path.Combine(DataHome, "Packages", "Prodigi.Launcher", "LocalState");

    public static MainWindow? Shell { get; private set; }

    /// <summary>
    /// Shows the main window; once loaded it starts the services on the named pipe.
    /// </summary>
    public static void ShowShell()
    {
        Shell!.Show();
        Dispatcher.UIThread.RunJobs();
    }

    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        // The named pipe lives in the temporary folder, so this run's pipe is its own.
        Environment.SetEnvironmentVariable("TMPDIR", DataHome);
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
                              .AfterSetup(_ => Shell = (MainWindow?)ProdigiFocusDispatcher.MainWindow);
    }
}
