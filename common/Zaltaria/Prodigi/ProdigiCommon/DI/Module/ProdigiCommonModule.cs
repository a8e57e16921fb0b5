using Prism.Ioc;
using Zaltaria.Prodigi.Common.Wrappers.Storage;
using Zaltaria.Prodigi.ProdigiCommon.ContextMenu.Factories;
using Zaltaria.Prodigi.ProdigiCommon.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Service;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Buttons.Factory;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Storage;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Storage.Interfaces;

namespace Zaltaria.Prodigi.ProdigiCommon.DI.Module;

public static class ProdigiCommonModule
{
    public static void RegisterEssentialTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterSingleton<ILocalApplicationData, LocalApplicationData>();
        containerRegistry.RegisterSingleton<ILocalApplicationSettings, LocalApplicationSettings>();
        containerRegistry.RegisterSingleton<IProdigiGrpcEventBusClient, ProdigiGrpcEventBusClient>();
        containerRegistry.RegisterSingleton<IProdigiSettingServiceClient, ProdigiSettingServiceClient>();
        containerRegistry.RegisterSingleton<IProdigiTtsServiceClient, ProdigiTtsServiceClient>();
        containerRegistry.RegisterSingleton<IProdigiLicenseAuthServiceClient, ProdigiLicenseAuthServiceClient>();
        containerRegistry.RegisterSingleton<IProdigiFeatureLockServiceClient, ProdigiFeatureLockServiceClient>();
        containerRegistry.RegisterSingleton<ProdigiFocusDispatcher>();
        containerRegistry.RegisterSingleton<IEmailService, GraphEmailService>();
        containerRegistry.RegisterSingleton<WindowControlsViewModel>();
        RegisterTypes(containerRegistry);
    }

    public static void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.Register<IProdigiHotkeyService, ProdigiHotkeyService>();
        containerRegistry.Register<IApplicationLauncherService, ApplicationLauncherService>();
        containerRegistry.Register<IProdigiButtonFactory, ProdigiButtonFactory>();
        containerRegistry.Register<IContextMenuItemFactory, ContextMenuItemFactory>();
    }
}
