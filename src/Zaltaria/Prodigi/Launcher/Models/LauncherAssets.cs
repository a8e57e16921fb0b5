/*
 * Builds avares URIs for files in the launcher's Assets folder.
 */
namespace Zaltaria.Prodigi.Launcher.Models;

public static class LauncherAssets
{
    public const string DefaultAppIcon = "default_app_icon.png";

    public static Uri GetUri(string asset) => new($"avares://Prodigi.Launcher.Windows/Assets/{asset}");
}
