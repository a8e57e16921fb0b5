/*
 * Registers the launcher's platform services in the Prism container. The essential registration
 * adds three singletons (the operating-system information and settings controllers and the
 * external app service), then the services of RegisterTypes.
 */
using Prism.Ioc;
using Prodigi.HostServices;
using Zaltaria.Prodigi.Common.Wrappers.Systems;
using Zaltaria.Prodigi.Launcher.Service;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.Launcher.Service.Repositories;
using Zaltaria.Prodigi.Launcher.Windows.External;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

namespace Zaltaria.Prodigi.Launcher.DI.Module;

public static class LauncherServiceModule
{
    public static void RegisterEssentialTypes(IContainerRegistry containerRegistry)
    {
        // As singletons, every consumer shares one instance and whatever state it keeps.
        containerRegistry.RegisterSingleton<IOperatingSystemInformationController, OperatingSystemInformationController>();
        containerRegistry.RegisterSingleton<IOperatingSystemSettingsController, OperatingSystemSettingsController>();
        containerRegistry.RegisterSingleton<IExternalAppService, WindowsExternalAppService>();
        RegisterTypes(containerRegistry);
    }

    /// <summary>
    /// Calling this alone leaves out the three singletons.
    /// </summary>
    public static void RegisterTypes(IContainerRegistry containerRegistry)
    {
        // Registered transient: each resolve builds a new instance, so state kept in one is not
        // seen by another.
        containerRegistry.Register<ISoundPlayer, SoundPlayer>();
        containerRegistry.Register<ISpeechController, SpeechController>();
        containerRegistry.Register<IEnginesInformationController, EnginesInformationController>();
        containerRegistry.Register<IAppInitializationService, AppInitializationService>();
        containerRegistry.Register<ISettingsExportService, SettingsExportService>();
        containerRegistry.Register<ICrashLogsRepository, CrashLogsRepository>();
        containerRegistry.Register<IDLLRepository, DLLRepository>();
        containerRegistry.Register<ITtsSettingsRepository, TtsSettingsRepository>();
    }
}
