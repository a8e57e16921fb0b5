/*
 * Shows the license agreement in an embedded web view and stores the user's answer through the app
 * initialization service. Building the view model recreates the desktop shortcut and starts a
 * background database check that applies pending migrations. Accepting saves true, shows the web
 * view's overlay and moves the main region to the user region with a licenseAccepted flag.
 * Declining saves false and shuts the app down when it runs under a classic desktop lifetime.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Zaltaria.Prodigi.Common.Windows.Utils.Controls;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.Launcher.Views.Overlay;
using Zaltaria.Prodigi.ProdigiCommon.WebViews.Helpers;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Prism;
using Zaltaria.Prodigi.ProdigiCommon.Service;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Controls;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;
using Microsoft.EntityFrameworkCore;
using Prism.Events;
using Prism.Regions;
using Zaltaria.Prodigi.ProdigiCommon.Data;

namespace Zaltaria.Prodigi.Launcher.Windows.ViewModels.UserAgreement;

public sealed class
    WindowsLicenseAgreementViewModel : WindowsBaseUserAgreementViewModel
{
    private readonly IRegionManager _regionManager;
    /// <summary>
    /// Holds the answer store and shortcut handling, which are used in the constructor and in both
    /// commands.
    /// </summary>
    private readonly IAppInitializationService
        _appInitializationService;

    public
        WindowsLicenseAgreementViewModel(
            IEventAggregator eventAggregator,
            IRegionManager regionManager,
            ISoundPlayer soundPlayer,
            IProdigiTtsServiceClient ttsServiceClient,
            IAppInitializationService
                appInitializationService,
            IProdigiHotkeyService hotkeyService,
            WindowControlsViewModel windowControlsViewModel,
            IOperatingSystemControllers
                operatingSystemControllers) : base(eventAggregator,
            soundPlayer, ttsServiceClient,
            hotkeyService, windowControlsViewModel,
            operatingSystemControllers)
    {
        _regionManager = regionManager;
        _appInitializationService =
            appInitializationService;
        // Any existing shortcut is deleted and a new one is created. As a result, every
        // construction leaves exactly one freshly created shortcut.
        bool
            isShortcutCreated =
                appInitializationService
                    .IsShortcutCreated();
        if (isShortcutCreated)
            appInitializationService
                .DeleteShortcut();
        appInitializationService.
            CreateShortcut();
        // The constructor does not wait for the database work. It returns at once, and an
        // exception from it is logged.
        _ = Task.Run(() =>
        {
            bool databaseExists =
                DataContext
                    .With(
                        context =>
                            context
                                .CheckDatabaseExists());
            // Migrate runs only when at least one migration is pending. When none are pending, the
            // database is left untouched.
            bool pendingMigrations =
                DataContext
                    .With(
                        context =>
                            context.Database
                                .GetPendingMigrations().Any());
            if (pendingMigrations)
                DataContext
                    .With(
                        context =>
                            context.Database
                                .Migrate());
        }).ContinueWith(task => NLogger.Error("database migration failed", task.Exception,
            source: nameof(WindowsLicenseAgreementViewModel)), TaskContinuationOptions.OnlyOnFaulted);
    }

    public override string
        Title => Resources.Launcher
            .license_terms
            .DisplayString;

    public override string WebViewContent =>
        Resources.License
            .Prodigi_EULA;

    public override void
        OnNavigatedTo(
            NavigationContext navigationContext)
    {
        // Unlike the beta disclaimer, this uses no WebViewConfiguration, passes null to
        // GetThemedUri and keeps the overlay's default colours. It is assigned before
        // base.OnNavigatedTo runs.
        EmbeddedWebView =
            new MicrosoftWebView(
                WebViewHelper.GetThemedUri(null),
                WebViewContent)
            {
                Content =
                    new UserAgreementOverlayView(),
                PositionAnchor =
                    OverlayPositionAnchor?.Invoke()
            };
        base.OnNavigatedTo(
            navigationContext);
    }

    protected override void
        AcceptExecute()
    {
        // After the tick, the overlay is shown over the web view. The cast throws if the view is
        // not a NativeControlHostWithOverlay, and ?. skips the call when EmbeddedWebView is null.
        _soundPlayer.PlayDebounceAsync(
            PlayableSoundEffect
                .Tick);
        ((NativeControlHostWithOverlay)
            EmbeddedWebView)
        ?.ShowOverlay(true);
        // The answer is saved before navigating, so the user region can rely on it being stored.
        _appInitializationService
            .SaveLicenseAgreementValue(true);
        // The licenseAccepted parameter tells the user region that it was reached through
        // acceptance.
        _regionManager
            .RequestNavigate(Regions.MAIN_REGION,
                NavigationRegions.USER,
                new NavigationParameters
                {
                    { "licenseAccepted", true }
                });
    }

    protected override void
        DeclineExecute()
    {
        _soundPlayer.PlayDebounceAsync(
            PlayableSoundEffect
                .Tick);
        // False is saved before any shutdown, so the refusal is recorded even though the app
        // closes next.
        _appInitializationService
            .SaveLicenseAgreementValue(false);
        // Shutdown happens only under a classic desktop lifetime. Under any other lifetime the app
        // stays on this page.
        if (Avalonia.Application.Current
                ?.ApplicationLifetime is
            IClassicDesktopStyleApplicationLifetime
                lifetime)
            lifetime.Shutdown();
    }
}
