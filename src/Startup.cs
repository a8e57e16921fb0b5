/*
 * Starts the launcher's Avalonia desktop app and hosts the named-pipe gRPC server that the other
 * Prodigi applications talk to. LauncherGrpcStarterService opens the pipe, prepares the SQLite
 * database, binds six gRPC services resolved from the Prism container, and moves events between
 * the local event aggregator and the cross-application bus. It also hooks the desktop lifetime's
 * Exit event, so that closing the app broadcasts a shutdown, briefly waits for sibling processes,
 * and then kills the pipe. DatabaseBackupService copies the database files into a Backup folder,
 * and ViewFactory builds the App or MainWindow by type name.
 */
using Zaltaria.Prodigi.Launcher.Service.Database;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.Launcher.Windows;
using Zaltaria.Prodigi.Launcher.Windows.Views;
using GrpcDotNetNamedPipes;
using Zaltaria.Prodigi.Grpc.Generator;
using Zaltaria.Prodigi.ProdigiCommon.Constants;
using Zaltaria.Prodigi.ProdigiCommon.Data;
using Zaltaria.Prodigi.ProdigiCommon.Events;
using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications;
using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Foreground;
using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Ocr;
using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Settings;
using Zaltaria.Prodigi.ProdigiCommon.Events.Foreground;
using Zaltaria.Prodigi.ProdigiCommon.Extensions;
using Zaltaria.Prodigi.ProdigiCommon.Service;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.Extensions.Configuration;
using Prism.Events;
using Prism.Ioc;
using Prodigi.Grpc.Service.Services;
using System.ComponentModel;
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.ReactiveUI;
using Applications = Zaltaria.Prodigi.ProdigiCommon.Constants.ProdigiConstants.Applications;


/// <summary>
/// Starts the launcher's Avalonia application with a desktop lifetime.
/// </summary>
public static class LauncherStartup
{
    /// <summary>
    /// Blocks until the desktop lifetime ends; the exit code returned by
    /// StartWithClassicDesktopLifetime is discarded.
    /// </summary>
    public static void Run(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UsePlatformDetect().UseReactiveUI();
}

[EditorBrowsable(EditorBrowsableState.Never)]
public static class ViewFactory
{
    #pragma warning disable CS0618
    /// <summary>
    /// Compares viewName case-insensitively with the full type names of App and MainWindow and
    /// creates a new instance on a match; serviceProvider is never read, and any other name yields
    /// null.
    /// </summary>
    public static object CreateInstance(IServiceProvider? serviceProvider, string viewName)
    {
        if (string.Equals(
                viewName,
                typeof(App).FullName,
                StringComparison.OrdinalIgnoreCase))
        {
            return new App();
        }

        if (string.Equals(
                viewName,
                typeof(MainWindow).FullName,
                StringComparison.OrdinalIgnoreCase))
        {
            return new MainWindow();
        }

        return default!;
    }
    #pragma warning restore CS0618
    /// <summary>
    /// Convenience overload that passes no service provider.
    /// </summary>
    public static object CreateInstance(string viewName) => CreateInstance(serviceProvider: null, viewName);
}

public sealed class DatabaseBackupService : IProdigiDbBackupService
{
    private readonly string _databaseFolderPath = ProdigiConstants.DATABASE_FOLDER_PATH;

    /// <summary>
    /// Writes the backup to a fixed "Backup" subfolder of the database folder, replacing whatever
    /// that folder already held.
    /// </summary>
    public void CreateDatabaseBackupWithDefaults()
    {
        CreateDatabaseBackup(Path.Combine(_databaseFolderPath, "Backup"));
    }

    /// <summary>
    /// Copies the main SQLite file together with its -wal and -shm companions, so the backup keeps
    /// data that has not yet been checkpointed into the main file.
    /// </summary>
    private void CreateDatabaseBackup(string backupFolderPath)
    {
        var originalFilePath = Path.Combine(_databaseFolderPath, "ProdigiLauncher.db");

        var walFilePath = Path.Combine(_databaseFolderPath, "ProdigiLauncher.db-wal");
        var shmFilePath = Path.Combine(_databaseFolderPath, "ProdigiLauncher.db-shm");

        var backupFilePath = Path.Combine(backupFolderPath, "ProdigiLauncher.db");
        var backupWalFilePath = Path.Combine(backupFolderPath, "ProdigiLauncher.db-wal");
        var backupShmFilePath = Path.Combine(backupFolderPath, "ProdigiLauncher.db-shm");

        try
        {
            // The old backup folder is deleted recursively and recreated, so the File.Copy calls
            // below, which do not overwrite, never hit an existing target.
            if (Directory.Exists(backupFolderPath))
            {
                Directory.Delete(backupFolderPath, true);
            }

            Directory.CreateDirectory(backupFolderPath);
            File.Copy(originalFilePath, backupFilePath);
            File.Copy(walFilePath, backupWalFilePath);
            File.Copy(shmFilePath, backupShmFilePath);
        }
        catch (Exception ex)
        {
            // Any failure, such as a missing -wal or -shm file, is only logged at debug level and
            // not rethrown, so a partial backup can remain; files copied before the failure stay
            // in the folder.
            NLogger.Debug("Error on database backup: " + ex, nameof(DatabaseBackupService));
        }
    }
}

public sealed class LauncherGrpcStarterService
    : BaseGrpcStarterService, IGrpcStarterService
{
    private NamedPipeServer _serverPipe;
    private readonly IPackageManagerService _packageManagerService;

    /// <summary>
    /// The pipe server is created here but only started in BindGrpcServices.
    /// </summary>
    public LauncherGrpcStarterService(
        IProdigiGrpcEventBusClient prodigiGrpcEventBusClient,
        IEventAggregator eventAggregator,
        IPackageManagerService packageManagerService,
        IConfiguration configuration)
        : base(prodigiGrpcEventBusClient, eventAggregator, configuration)
    {
        _packageManagerService = packageManagerService;
        _serverPipe = new NamedPipeServer(ProdigiConstants.PIPE_CHANNEL_NAME);

        // Cleanup is hooked to Exit only when the current application runs under a classic desktop
        // lifetime; under any other lifetime nothing here calls it on shutdown.
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
        {
            lifetime.Exit += OnExit;
        }
    }

    /// <summary>
    /// Order: start the pipe, bring the database schema up to date, drop tables that are no longer
    /// used, then register each gRPC service implementation on the pipe's binder.
    /// </summary>
    public override void BindGrpcServices()
    {
        _serverPipe.Start();

        var containerProvider = ContainerLocator.Current;

        // Runs inside DataContext.With, which supplies the db context to the lambda; migrations
        // are applied before the raw SQL runs.
        DataContext.With(db =>
        {
            db.CheckDatabaseExists();

            if (db.Database.GetPendingMigrations() != null)
            {
                db.Database.Migrate();
            }

            // IF EXISTS makes this idempotent, so it runs harmlessly on every start once the
            // tables are gone.
            db.Database.ExecuteSqlRaw(@"
                DROP TABLE IF EXISTS CategorySettings;
                DROP TABLE IF EXISTS UserColorPrimary;
                DROP TABLE IF EXISTS UserColorSecondary;
                DROP TABLE IF EXISTS UserColorTertiary;
                DROP TABLE IF EXISTS UserFonts;
                DROP TABLE IF EXISTS SoundQuality;
                DROP TABLE IF EXISTS SpeechMode;
                DROP TABLE IF EXISTS SpeechRateLevel;
                DROP TABLE IF EXISTS InterfaceMode;
                DROP TABLE IF EXISTS ButtonBannerVisibility;
                DROP TABLE IF EXISTS FontSize;
                DROP TABLE IF EXISTS ColorTheme;
                DROP TABLE IF EXISTS UIMode;
                DROP TABLE IF EXISTS UserIconSize;
                DROP TABLE IF EXISTS Locator;
                DROP TABLE IF EXISTS Locator_StopMonitoring;
            ");
        });

        // Each BindService pairs a generated proto service definition with an implementation
        // resolved from the container, so those implementations must be registered before this
        // method runs.
        EventBusProto.GrpcEventBusService.BindService(
            _serverPipe.ServiceBinder,
            containerProvider.Resolve<EventBusService>()
        );

        SettingsServiceProto.GrpcSettingService.BindService(
            _serverPipe.ServiceBinder,
            containerProvider.Resolve<SettingService>()
        );

        TtsServiceProto.GrpcTtsService.BindService(
            _serverPipe.ServiceBinder,
            containerProvider.Resolve<TtsService>()
        );

        LicenseAuthServiceProto.GrpcLicenseAuthService.BindService(
            _serverPipe.ServiceBinder,
            containerProvider.Resolve<LicenseAuthService>()
        );

        FeatureLockServiceProto.GrpcFeatureLockService.BindService(
            _serverPipe.ServiceBinder,
            containerProvider.Resolve<FeatureLockService>()
        );

        ProviderTokenServiceProto.GrpcProviderTokenService.BindService(
            _serverPipe.ServiceBinder,
            containerProvider.Resolve<ProviderTokenService>()
        );
    }

    /// <summary>
    /// Each call passes one local event type to the base class's PropagateEventToGrpc, which the
    /// base class uses to forward that event onto the gRPC event bus.
    /// </summary>
    protected override void RegisterEventToPublishToEventBus()
    {
        PropagateEventToGrpc<CultureInfoChanged>();
        PropagateEventToGrpc<LocatorThemeChanged>();
        PropagateEventToGrpc<ColorThemeChanged>();
        PropagateEventToGrpc<ButtonBannerVisibilityChanged>();
        PropagateEventToGrpc<InterfaceModeChanged>();
        PropagateEventToGrpc<SpeechModeChangedEvent>();
        PropagateEventToGrpc<SoundChangedEvent>();
        PropagateEventToGrpc<SpeechRateChangedEvent>();
        PropagateEventToGrpc<RanOcrAsynchronouslyEvent>();
        PropagateEventToGrpc<LauncherShutdownEvent>();
        PropagateEventToGrpc<FactoryResetEvent>();
        PropagateEventToGrpc<CameraForegroundEvent>();
        PropagateEventToGrpc<ApplicationIsLaunchedEvent>();
        PropagateEventToGrpc<ForceReconnectionEvent>();
        PropagateEventToGrpc<IsLauncherAuthorizedEvent>();
        PropagateEventToGrpc<RefreshFilesCarouselEvent>();
        PropagateEventToGrpc<TtsEngineErrorEvent>();
        PropagateEventToGrpc<FeatureLockStateChangedEvent>();
        PropagateEventToGrpc<ApplicationVisibilityChangedEvent>();
        PropagateEventToGrpc<WindowModeChangedEvent>();
    }

    /// <summary>
    /// Republishes an incoming cross-application payload on the local aggregator when its EventId
    /// matches one of these event names.
    /// </summary>
    protected override void PropagateEvents(CrossApplicationEventPayload crossPayload)
    {
        switch (crossPayload.EventId)
        {
            // The two OCR events return early and skip base.PropagateEvents; the other four
            // matched events, and any unmatched ID, still reach the base handler.
            case nameof(RunOcrAsynchronouslyEvent):
                _eventAggregator.GetEvent<RunOcrAsynchronouslyEvent>().Publish(crossPayload);
                return;
            case nameof(ClearOrcQueueEvent):
                _eventAggregator.GetEvent<ClearOrcQueueEvent>().Publish(crossPayload);
                return;
            case nameof(ExcludeFromWorkspaceWatcherEvent):
                _eventAggregator.GetEvent<ExcludeFromWorkspaceWatcherEvent>().Publish(crossPayload);
                break;
            case nameof(ForceReconnectionEvent):
                _eventAggregator.GetEvent<ForceReconnectionEvent>().Publish(crossPayload);
                break;
            case nameof(IsLauncherAuthorizedEvent):
                _eventAggregator.GetEvent<IsLauncherAuthorizedEvent>().Publish(crossPayload);
                break;
            case nameof(FeatureLockStateChangedEvent):
                _eventAggregator.GetEvent<FeatureLockStateChangedEvent>().Publish(crossPayload);
                break;
        }

        base.PropagateEvents(crossPayload);
    }


    /// <summary>
    /// Walks the list in order and stops at the first application for which
    /// IsApplicationRunningAsync(app, true) returns true, so the list order sets the priority.
    /// </summary>
    public async Task GiveFocusToOtherProdigiApplicationAsync()
    {
        List<string> applicationsToBringForeground = new List<string>
        {
            Applications.Camera,
            Applications.Locator,
            Applications.Documents,
            Applications.Office,
            Applications.Books,
            Applications.Builder,
        };

        foreach (var app in applicationsToBringForeground)
        {
            if(await _packageManagerService.IsApplicationRunningAsync(app, true))
                break;
        }
    }

    /// <summary>
    /// Runs when the desktop lifetime exits; only wired up by the constructor.
    /// </summary>
    private void OnExit(object? sender, ControlledApplicationLifetimeExitEventArgs e)
    {
        Cleanup();
    }

    /// <summary>
    /// Polls for up to about two seconds for Camera, Office, Books and Documents processes to end;
    /// Locator and Builder are not waited for.
    /// </summary>
    private static void WaitProdigiAppsAreClosed()
    {
        var applicationNames = new List<string> {
            ProdigiConstants.GetApplicationProcessName(Applications.Camera),
            ProdigiConstants.GetApplicationProcessName(Applications.Office),
            ProdigiConstants.GetApplicationProcessName(Applications.Books),
            ProdigiConstants.GetApplicationProcessName(Applications.Documents)
            };

        var stopwatch = new Stopwatch();
        stopwatch.Start();

        bool isRunning;
        // Each pass scans the names in order, sleeps 500 ms on the first one still running, and
        // starts over. For example, if Camera never closes, the sleeps end near 500, 1000, 1500
        // and 2000 ms, and the loop stops once the elapsed time reaches 2000 ms. If no listed
        // process is found on a pass, it exits at once.
        do
        {
            isRunning = false;
            foreach (var name in applicationNames)
            {
                var runningApps = Process.GetProcessesByName(name);
                if (runningApps.Length > 0)
                {
                    isRunning = true;
                    NLogger.Info("Waiting for application: " + name, nameof(LauncherGrpcStarterService));
                    Thread.Sleep(500);
                    break;
                }
            }
        }
        while (isRunning && stopwatch.ElapsedMilliseconds < 2000);

        stopwatch.Stop();
    }

    /// <summary>
    /// The shutdown event is broadcast first so the other apps can close during the wait. The pipe
    /// server is killed only after the wait and base cleanup have finished.
    /// </summary>
    public override void Cleanup()
    {
        _eventAggregator.GetEvent<LauncherShutdownEvent>().PublishCrossApplicationEvent(string.Empty);
        WaitProdigiAppsAreClosed();
        base.Cleanup();
        _serverPipe?.Kill();
    }
}
