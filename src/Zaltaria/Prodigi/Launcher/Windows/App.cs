/*
 * Starts and stops the Windows launcher as a Prism application on Avalonia. Initialize reads
 * appsettings.json into a static field before XAML loading and base initialization, and the
 * IConfiguration registration in RegisterTypes returns that stored instance. CreateShell keeps the
 * resolved main window, which the exit handler later uses. On a classic desktop lifetime, the Exit
 * event disposes or stops the background, gRPC and scheduler services, shuts down logging and
 * forces garbage collection. OnInitialized makes sure the database folder exists, then runs the
 * UWP cleanup before moving a database from the old location.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Zaltaria.Prodigi.Common.Windows;
using Zaltaria.Prodigi.Launcher.DI.Module;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.Launcher.Service.Workspace;
using Zaltaria.Prodigi.Launcher.ViewModels;
using Zaltaria.Prodigi.Launcher.Views;
using Zaltaria.Prodigi.Launcher.Windows.ViewModels;
using Zaltaria.Prodigi.Launcher.Windows.Views;
using Zaltaria.Prodigi.ProdigiCommon;
using Zaltaria.Prodigi.ProdigiCommon.Constants;
using Zaltaria.Prodigi.ProdigiCommon.DI.Module;
using Zaltaria.Prodigi.ProdigiCommon.Helpers;
using Zaltaria.Prodigi.ProdigiCommon.Prism.Behaviors;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.Views.ButtonBanner;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;
using Microsoft.Extensions.Configuration;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Prodigi.Grpc.Service.DI;
using ReactiveUI;
using Windows.Storage;

namespace Zaltaria.Prodigi.Launcher.Windows;

public sealed class App : BasePrismApplication
{
    // Once your shell window exists you can keep a strong reference to it
    private MainWindow? mainWindow;

    // Once you have a configuration you can also keep a strong reference to it so we don't requery the JSON file later on
    private static IConfiguration? configuration;

    /// <summary>
    /// The logger's app name and the trial flag are set here, before Initialize or any registration
    /// runs.
    /// </summary>
    public App()
    {
        NLogger.APP_NAME = "Prodigi.Launcher.Windows";
        IsTrial          = true;
    }

    public static IConfiguration? GetConfiguration()
    {
        return configuration;
    }

    private static void SetConfiguration(IConfiguration? value)
    {
        configuration = value;
    }

    /// <summary>
    /// Each call builds a new configuration. The JSON file is added without the optional flag, so
    /// Build throws when appsettings.json is missing.
    /// </summary>
    public static IConfiguration? BuildConfiguration()
    {
        return new ConfigurationBuilder()
                   .AddJsonFile("appsettings.json")
                   .Build();
    }

    public override void Initialize()
    {
        // The value is stored first, because every IConfiguration resolution reads this static
        // field and would otherwise get null.
        SetConfiguration(BuildConfiguration());

        // The indexer returns null for an absent key, so NLogger.UDP_PORT keeps its existing value
        // unless "udpPort" is configured.
        bool existsUdpPort = GetConfiguration()!["udpPort"] is not null;

        if (existsUdpPort)
        {
            NLogger.UDP_PORT = GetConfiguration()!["udpPort"]!;
        }


        AvaloniaXamlLoader.Load(this);
        RxApp.DefaultExceptionHandler = new WindowsExceptionHandler();
        base.Initialize();
    }

    protected override void RegisterTypes(IContainerRegistry containerRegistry)
    {
        ProdigiCommonModule.RegisterEssentialTypes(containerRegistry);
        ProdigiCommonWindowsModule.RegisterEssentialTypes(containerRegistry);
        LauncherRegionManagerModule.RegisterEssentialTypes(containerRegistry);
        LauncherServiceModule.RegisterEssentialTypes(containerRegistry);
        ProdigiModule.RegisterEssentialTypes(containerRegistry);
        GrpcServiceModule.RegisterEssentialTypes(containerRegistry);

        // The factory runs on each resolve and returns the same stored configuration each time.
        // The ! hides a null if Initialize has not set it yet.
        containerRegistry.Register<IConfiguration>(() => GetConfiguration()!);
        base.RegisterTypes(containerRegistry);
    }

    protected override AvaloniaObject CreateShell()
    {
        // The reference is kept so the exit handler can call CleanupLoadingOverlay on this same
        // window.
        this.mainWindow = Container.Resolve<MainWindow>();
        return mainWindow;
    }

    protected override void ConfigureViewModelLocator()
    {
        base.ConfigureViewModelLocator();

        // View models are keyed by the view type's ToString name, so these registrations pair each
        // view with its view model by that string.
        ViewModelLocationProvider.Register(typeof(MainWindow).ToString(), typeof(MainWindowViewModel));
        ViewModelLocationProvider.Register(typeof(MenuSettingsView).ToString(), typeof(MenuSettingsViewModel));
        ViewModelLocationProvider.Register(typeof(ButtonBannerView).ToString(), typeof(ButtonBannerViewModel));
    }


    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
        {
            IOperatingSystemControllers operatingSystemControllers = ContainerLocator.Current.Resolve<IOperatingSystemControllers>();
            _ = operatingSystemControllers.ProcessController.IsAlreadyRunning();

            // The cleanup handler is attached only for a classic desktop lifetime, so other
            // lifetimes get none of the shutdown steps below.
            lifetime.Exit += ShutdownBackgroundServicesOrGrpcServiceOrOthersServices;
        }

        base.OnFrameworkInitializationCompleted();
    }

    protected override void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors)
    {
        // AddIfMissing leaves any behavior already registered under this name in place.
        regionBehaviors.AddIfMissing(PrismBehaviorNames.DISPOSE_CLOSED_VIEWS_BEHAVIOR_NAME, typeof(DisposeClosedViewsBehavior));

        base.ConfigureDefaultRegionBehaviors(regionBehaviors);
    }

    private void ShutdownBackgroundServicesOrGrpcServiceOrOthersServices(object? sender, ControlledApplicationLifetimeExitEventArgs e)
    {
        // Each service is handled only if it is registered. Its resolved implementation must
        // implement IDisposable, or the cast throws InvalidCastException.
        if (Container.IsRegistered<IWorkspaceBackgroundOcrService>())
        {
            ((IDisposable)Container.Resolve<IWorkspaceBackgroundOcrService>()).Dispose();
        }

        if (Container.IsRegistered<IWorkspaceBackgroundDocxService>())
        {
            ((IDisposable)Container.Resolve<IWorkspaceBackgroundDocxService>()).Dispose();
        }

        if (Container.IsRegistered<IGrpcStarterService>())
        {
            Container.Resolve<IGrpcStarterService>().UnsubscribeToRPCEventBus();
        }

        if (Container.IsRegistered<IQuartzSchedulerService>())
        {
            Container.Resolve<IQuartzSchedulerService>().Shutdown(false);
        }


        mainWindow?.CleanupLoadingOverlay();

        // Logging is shut down after the services above have stopped, so messages they write while
        // stopping still pass through NLog before it flushes.
        NLog.LogManager.Shutdown();

        // Force garbage collection
        GC.Collect();
        // The first collection queues unreachable objects for finalization. After the finalizers
        // run, the second collection reclaims what they released.
        GC.WaitForPendingFinalizers();
        GC.Collect();
    }


    protected override void OnInitialized()
    {
        base.OnInitialized();

        Process currentProcess = Process.GetCurrentProcess();
        currentProcess.PriorityClass = ProcessPriorityClass.Normal;

        // Both limits are set to zero, so libvips keeps no cached operations and no cached open
        // files.
        NetVips.Cache.Max = 0;
        NetVips.Cache.MaxFiles = 0;

        // CreateDirectory does nothing if the folder exists. It must run before the migrations,
        // because File.Move needs the target folder.
        Directory.CreateDirectory(ProdigiConstants.DATABASE_FOLDER_PATH);

        // Order matters. If the local folder is empty, the first step deletes the current
        // database, and the second step then finds no old database to move.
        MigrateDatabaseAfterUwpIfNeeded();
        MigrateDatabaseNewBuildIfNeeded();
    }

    private static void MigrateDatabaseAfterUwpIfNeeded()
    {
        string databaseShmPath = ProdigiConstants.DATABASE_PATH + "-shm";
        string databaseWalPath = ProdigiConstants.DATABASE_PATH + "-wal";

        // migration from uwp to new version
        var applicationStorageHasFile = Directory.EnumerateFileSystemEntries(ApplicationData.Current.LocalFolder.Path).Any();
        // For example, with an empty LocalFolder and an existing database, the database and its
        // -shm and -wal files are deleted. If LocalFolder has any entry, nothing happens.
        if (!applicationStorageHasFile && File.Exists(ProdigiConstants.DATABASE_PATH))
        {
            File.Delete(ProdigiConstants.DATABASE_PATH);
            IOHelper.DeleteFileIfExists(databaseShmPath);
            IOHelper.DeleteFileIfExists(databaseWalPath);
        }
    }

    private static void MigrateDatabaseNewBuildIfNeeded()
    {
        string newSHM   = ProdigiConstants.DATABASE_PATH + "-shm";
        string newWal   = ProdigiConstants.DATABASE_PATH + "-wal";
        string oldDatabasePath = Path.Combine(ApplicationData.Current.LocalFolder.Path, "prodigi.db");

        if (File.Exists(oldDatabasePath))
        {
            // With overwrite true, the old database replaces any file at DATABASE_PATH. Each
            // sidecar file is moved only if it exists next to the old database.
            File.Move(oldDatabasePath, ProdigiConstants.DATABASE_PATH, overwrite: true);

            string oldSHM = oldDatabasePath + "-shm";

            if (File.Exists(oldSHM))
            {
                File.Move(oldSHM, newSHM, overwrite: true);
            }

            string oldWal = oldDatabasePath + "-wal";

            if (File.Exists(oldWal))
            {
                File.Move(oldWal, newWal, overwrite: true);
            }
        }
    }
}
