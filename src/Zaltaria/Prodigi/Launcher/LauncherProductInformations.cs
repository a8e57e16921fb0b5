/*
 * Holds the launcher's display name as a compile-time constant.
 */
namespace Zaltaria.Prodigi.Launcher;

public static class LauncherProductInformations
{
    public const string APPLICATIONNAME = "Prodigi Launcher";
}
