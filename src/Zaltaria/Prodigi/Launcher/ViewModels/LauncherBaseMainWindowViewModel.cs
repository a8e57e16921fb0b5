using System.Reactive;
using Avalonia.Controls;
using Microsoft.Extensions.Configuration;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using ReactiveUI;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Prism;
using Zaltaria.Prodigi.ProdigiCommon.Service;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Storage.Interfaces;

namespace Zaltaria.Prodigi.Launcher.ViewModels;

/// <summary>
/// The launcher's main window: it starts the suite's services and opens the licence agreement until
/// it is accepted, then the user page.
/// </summary>
public abstract class LauncherBaseMainWindowViewModel : BaseMainWindowViewModel
{
    private static bool _servicesStarted;

    protected readonly IRegionManager _regionManager;
    protected readonly IEventAggregator _eventAggregator;
    protected readonly IAppInitializationService _appInitializationService;
    private readonly IGrpcStarterService _grpcStarterService;

    protected LauncherBaseMainWindowViewModel(IRegionManager regionManager, IConfiguration configuration, IEventAggregator eventAggregator,
        IAppInitializationService appInitializationService, IProdigiTtsServiceClient ttsServiceClient, IProdigiHotkeyService hotkeyService,
        IPackageManagerService packageManagerService, ProdigiFocusDispatcher focusDispatcher, WindowControlsViewModel windowControlsViewModel,
        ILocalApplicationSettings localApplicationSettings, IApplicationLauncherService applicationLauncherService)
    {
        _regionManager = regionManager;
        _eventAggregator = eventAggregator;
        _appInitializationService = appInitializationService;
        // Made with the shell, so its Exit handler runs before App's, which shuts logging down.
        _grpcStarterService = ContainerLocator.Current.Resolve<IGrpcStarterService>();
        LoadedCommand = ReactiveCommand.Create(OnLoaded);
    }

    public ReactiveCommand<Unit, Unit> LoadedCommand { get; }

    public IFocusableViewEventListener? EventListener { get; set; }

    public bool AllowHotkeyExecution { get; set; } = true;

    public bool PreventHotkeyExecution => !AllowHotkeyExecution;

    /// <summary>
    /// Opens the window maximized.
    /// </summary>
    public void Init()
    {
        WindowState = WindowState.Maximized;
    }

    /// <summary>
    /// Once the window is up (after the legacy database has moved), starts the services on the named
    /// pipe and the crash-log watch, once per process, and opens the first page.
    /// </summary>
    private void OnLoaded()
    {
        if (!_servicesStarted)
        {
            _servicesStarted = true;
            _grpcStarterService.Start();
            ContainerLocator.Current.Resolve<ILogsService>();
        }

        _regionManager.RequestNavigate(Regions.MAIN_REGION,
            _appInitializationService.IsLicenseAgreementAccepted() ? NavigationRegions.USER : NavigationRegions.LICENSE_AGREEMENT);
    }
}
