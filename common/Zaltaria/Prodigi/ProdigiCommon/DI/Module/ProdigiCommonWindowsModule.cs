using Prism.Ioc;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems.Windows;

namespace Zaltaria.Prodigi.ProdigiCommon.DI.Module;

public static class ProdigiCommonWindowsModule
{
    public static void RegisterEssentialTypes(IContainerRegistry containerRegistry) => RegisterTypes(containerRegistry);

    public static void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.Register<IProcessController, WindowsProcessController>();
        containerRegistry.Register<IOperatingSystemControllers, WindowsOperatingSystemControllers>();
        containerRegistry.Register<IPackageManagerService, WindowsPackageManagerService>();
    }
}
