/*
 * Registers services with a Prism container registry. The essential entry point adds three
 * singletons and then calls the general entry point, which adds two more types as plain
 * registrations.
 */
using Zaltaria.Prodigi.Launcher.Mappers;
using Zaltaria.Prodigi.Launcher.Service.Database;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.DI;
using Prism.Ioc;

public sealed class ProdigiModule : IProdigiModule
{
    public ProdigiModule()
    {
    }

    public static void RegisterEssentialTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterSingleton<ITendukeAuthClient, TendukeAuthorizer>();
        containerRegistry.RegisterSingleton<IGrpcStarterService, LauncherGrpcStarterService>();
        containerRegistry.RegisterSingleton<ILogsService, CrashLogService>();
        RegisterTypes(containerRegistry);
    }

    public static void RegisterTypes(IContainerRegistry containerRegistry)
    {
        // Register, unlike RegisterSingleton, gives a new instance on each resolve.
        containerRegistry.Register<IProdigiDbBackupService, DatabaseBackupService>();
        containerRegistry.Register<MenuMapperLauncher, MenuMapperLauncherWindows>();
    }
}
