/*
 * Registers the launcher's four navigable pages in the Prism container, each under its navigation
 * region name.
 */
using Prism.Ioc;
using Zaltaria.Prodigi.Launcher.ViewModels;
using Zaltaria.Prodigi.Launcher.Views;
using Zaltaria.Prodigi.Launcher.Views.UserAgreement;
using Zaltaria.Prodigi.Launcher.Windows.ViewModels.UserAgreement;
using Zaltaria.Prodigi.ProdigiCommon.Prism;

namespace Zaltaria.Prodigi.Launcher.DI.Module;

/// <summary>
/// The pages that the launcher's regions navigate to.
/// </summary>
public static class LauncherRegionManagerModule
{
    /// <summary>
    /// Delegates entirely to RegisterTypes, so both entry points register the same pages.
    /// </summary>
    public static void RegisterEssentialTypes(IContainerRegistry containerRegistry) => RegisterTypes(containerRegistry);

    public static void RegisterTypes(IContainerRegistry containerRegistry)
    {
        // The agreement views are bound explicitly to their Windows view models.
        containerRegistry.RegisterForNavigation<LicenseAgreementView, WindowsLicenseAgreementViewModel>(NavigationRegions.LICENSE_AGREEMENT);
        containerRegistry.RegisterForNavigation<BetaDisclaimerView, WindowsBetaDisclaimerViewModel>(NavigationRegions.BETA_DISCLAIMER);
        // Registered without a view model type.
        containerRegistry.RegisterForNavigation<UserView>(NavigationRegions.USER);
        containerRegistry.RegisterForNavigation<MenuSettingsView, MenuSettingsViewModel>(NavigationRegions.MENU_SETTINGS);
    }
}
