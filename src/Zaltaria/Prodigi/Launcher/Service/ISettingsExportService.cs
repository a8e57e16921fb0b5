/*
 * Contract for saving support information to the desktop and describing the settings.
 */
namespace Zaltaria.Prodigi.Launcher.Service;

public interface ISettingsExportService
{
    Task<bool> SaveSupportInformationsToDesktopAsync();

    Task<string> AboutSettingsInfoAsync();
}
