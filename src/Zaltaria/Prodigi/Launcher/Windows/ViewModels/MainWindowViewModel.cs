/*
 * Windows main window view model that passes every dependency unchanged to the shared launcher
 * base class and adds no state of its own. On each window activation it registers six modules into
 * the current Prism container and then runs the base activation logic.
 */
using Zaltaria.GeneratedSettings;
using Prodigi.Grpc.Service.DI;
using Zaltaria.Prodigi.Launcher.DI.Module;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.DI.Module;
using Zaltaria.Prodigi.ProdigiCommon.Extensions;
using Zaltaria.Prodigi.ProdigiCommon.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Service;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Storage.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems.Windows;
using Microsoft.Extensions.Configuration;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using static Zaltaria.GeneratedSettings.Settings;

namespace Zaltaria.Prodigi.Launcher.Windows.ViewModels;

/// <summary>
/// Windows-specific MainWindow view model.
/// </summary>
public sealed class MainWindowViewModel(
    IRegionManager regionManager,
    IConfiguration configuration,
    IEventAggregator eventAggregator,
    IAppInitializationService appInitializationService,
    IProdigiTtsServiceClient ttsServiceClient,
    IProdigiHotkeyService customHotkeyService,
    IPackageManagerService packageManagerService,
    ProdigiFocusDispatcher focusDispatcher,
    WindowControlsViewModel windowControlsViewModel,
    ILocalApplicationSettings localApplicationSettings,
    IApplicationLauncherService applicationLauncherService)
    : Launcher.ViewModels.LauncherBaseMainWindowViewModel(
        regionManager, configuration!, eventAggregator, appInitializationService, ttsServiceClient, customHotkeyService,
        packageManagerService, focusDispatcher, windowControlsViewModel, localApplicationSettings,
        applicationLauncherService
    )
{
    protected override void OnWindowActivated()
    {
        // ContainerLocator.Current is the application-wide container, so these registrations
        // affect resolution everywhere, not only in this view model.
        var container = ContainerLocator.Current;

        // Registration runs on every activation, not once. The modules register in this fixed
        // order, and the base handler runs only after all of them have finished.
        ProdigiCommonModule.RegisterTypes(container);
        ProdigiCommonWindowsModule.RegisterTypes(container);
        LauncherRegionManagerModule.RegisterTypes(container);
        LauncherServiceModule.RegisterTypes(container);
        ProdigiModule.RegisterTypes(container);
        GrpcServiceModule.RegisterTypes(container);
        // Calling the base last means the base activation runs with all six modules already in the
        // container.
        base.OnWindowActivated();
    }
}
