/*
 * Contract for checking for crash logs and sending logs by e-mail.
 */
namespace Zaltaria.Prodigi.Launcher.Service.Interfaces;

public interface ILogsService
{
    Task<bool> CheckForCrashLogs();

    Task<bool> SendLogsEmailAsync(bool includeAllLogs = false);
}
