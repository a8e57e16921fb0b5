/*
 * Checks the state the launcher starts in: the main window's title, its first page while the
 * licence is not accepted, and the move of the old database file.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using System.Reactive.Linq;
using Microsoft.Data.Sqlite;
using Prism.Ioc;
using Prism.Regions;
using Zaltaria.Prodigi.Launcher;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.Launcher.Views.UserAgreement;
using Zaltaria.Prodigi.Launcher.Windows.ViewModels.UserAgreement;
using Zaltaria.Prodigi.Launcher.Windows.Views;
using Zaltaria.Prodigi.ProdigiCommon.Constants;
using Zaltaria.Prodigi.ProdigiCommon.Images.Icons;
using Zaltaria.Prodigi.ProdigiCommon.Prism;

namespace Prodigi.Tests;

public class LauncherStartTests
{
    [AvaloniaFact]
    public void OpensTheTitledMainWindowOnTheLicenceAgreementWhileItIsNotAccepted()
    {
        ContainerLocator.Current.Resolve<IAppInitializationService>().SaveLicenseAgreementValue(false);
        var window = TestApp.Shell!;
        Assert.Equal(LauncherProductInformations.APPLICATIONNAME, window.Title);

        TestApp.ShowShell();
        // Execute on a reactive command returns an observable that runs only once it is subscribed
        // to, so Subscribe is what runs the load.
        window.DataContext!.LoadedCommand.Execute().Subscribe();

        var page = ContainerLocator.Current.Resolve<IRegionManager>().GetRegion(Regions.MAIN_REGION).ActiveView;
        Assert.IsType<WindowsLicenseAgreementViewModel>(Assert.IsType<LicenseAgreementView>(page).DataContext);
        Assert.Equal(Icons.logo_prodigi, window.DataContext!.Logo);
    }

    [AvaloniaFact]
    public void MovesTheLegacyDatabaseFromTheLocalFolderAtStart()
    {
        Assert.False(File.Exists(Path.Combine(TestApp.LocalFolder, "prodigi.db")));
        // Pooling is off, so disposing the connection closes the database file instead of keeping
        // it open in a pool.
        using var db = new SqliteConnection($"Data Source={ProdigiConstants.DATABASE_PATH};Pooling=False");
        db.Open();
        using var command = db.CreateCommand();
        command.CommandText = "SELECT count(*) FROM sqlite_master WHERE name = 'Legacy'";
        // A table named Legacy in the current database shows that the old file's content was moved
        // there.
        Assert.Equal(1L, command.ExecuteScalar());
    }
}
