/*
 * Raised when an application is not installed; it keeps the application's name for the handler.
 */
namespace Zaltaria.Prodigi.Launcher.Exceptions;

public sealed class AppNotInstalledException(string appName, Exception? innerException)
    : Exception($"{appName} is not installed", innerException)
{
    public string AppName { get; } = appName;
}
