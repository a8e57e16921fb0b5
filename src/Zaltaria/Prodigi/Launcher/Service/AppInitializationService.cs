/*
 * Stores whether the licence agreement was accepted under one settings key. It also checks,
 * creates and deletes a desktop shortcut, named after the application, that points at the running
 * executable. The shortcut path is worked out again on each use from the current user's desktop
 * folder.
 */
using System.Runtime.InteropServices;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Storage.Interfaces;

namespace Zaltaria.Prodigi.Launcher.Service;

/// <summary>
/// Keeps the licence agreement choice and the launcher's desktop shortcut.
/// </summary>
public sealed class AppInitializationService(ILocalApplicationSettings localApplicationSettings) : IAppInitializationService
{
    /// <summary>
    /// IsLicenseAgreementAccepted and SaveLicenseAgreementValue both go through this key, so
    /// renaming it hides any choice saved under the old name.
    /// </summary>
    private const string LicenseAgreementKey = "LicenseAgreementAccepted";

    private static string ShortcutPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
        LauncherProductInformations.APPLICATIONNAME + ".lnk");

    public bool IsLicenseAgreementAccepted() => localApplicationSettings.GetValue<bool>(LicenseAgreementKey);

    public void SaveLicenseAgreementValue(bool accepted) => localApplicationSettings.SetValue(LicenseAgreementKey, accepted);

    public bool IsShortcutCreated() => File.Exists(ShortcutPath);

    /// <summary>
    /// File.Delete does nothing when the shortcut file is already absent.
    /// </summary>
    public void DeleteShortcut() => File.Delete(ShortcutPath);

    /// <summary>
    /// Writes the shortcut through the Windows shell; without it the failure is logged.
    /// </summary>
    public void CreateShortcut()
    {
        IWshShell3? shell = null;
        IWshShortcut? link = null;
        try
        {
            // Passing true makes a missing WScript.Shell registration throw, so the catch below
            // logs it instead of the launcher crashing.
            shell = (IWshShell3)Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true)!)!;
            link = (IWshShortcut)shell.CreateShortcut(ShortcutPath);
            // The shortcut targets the executable of the running process, so it opens whichever
            // build created it.
            link.TargetPath = Environment.ProcessPath!;
            link.Save();
        }
        catch (Exception ex)
        {
            NLogger.Warn("Desktop shortcut not created", ex, source: nameof(AppInitializationService));
        }
        finally
        {
            // Each COM object is released only if it was created; if the shell fails to start,
            // link and shell can still be null here.
            if (link is not null)
            {
                Marshal.FinalReleaseComObject(link);
            }

            if (shell is not null)
            {
                Marshal.FinalReleaseComObject(shell);
            }
        }
    }
}
