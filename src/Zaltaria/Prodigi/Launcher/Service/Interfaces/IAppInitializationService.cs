/*
 * Contract for the licence agreement choice and the desktop shortcut, implemented by
 * AppInitializationService.
 */
namespace Zaltaria.Prodigi.Launcher.Service.Interfaces;

public interface IAppInitializationService
{
    bool IsShortcutCreated();

    void DeleteShortcut();

    void CreateShortcut();

    void SaveLicenseAgreementValue(bool accepted);

    bool IsLicenseAgreementAccepted();
}
