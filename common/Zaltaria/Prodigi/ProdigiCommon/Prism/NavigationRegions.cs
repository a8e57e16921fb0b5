namespace Zaltaria.Prodigi.ProdigiCommon.Prism;

/// <summary>
/// Names of the pages that regions navigate to.
/// </summary>
public static class NavigationRegions
{
    public const string USER = "UserView";
    public const string LICENSE_AGREEMENT = "LicenseAgreementView";
    public const string BETA_DISCLAIMER = "BetaDisclaimerView";
    public const string MENU_SETTINGS = "MenuSettingsView";
}
