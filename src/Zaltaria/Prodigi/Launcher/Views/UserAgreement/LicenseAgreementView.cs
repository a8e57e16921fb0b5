namespace Zaltaria.Prodigi.Launcher.Views.UserAgreement;

/// <summary>
/// The agreement page of the licence, a view type of its own so that it has its own view model.
/// </summary>
public sealed class LicenseAgreementView : UserAgreementView;
