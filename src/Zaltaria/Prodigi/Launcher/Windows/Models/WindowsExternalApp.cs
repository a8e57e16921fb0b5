/*
 * Represents an external app on Windows as a file path, with a display name, an optional icon, a
 * pin flag and an optional COM shortcut. Launch opens the path through the shell. IsInstalled
 * checks both the path and the target of a shortcut read through a COM shell object. Dispose
 * releases the icon and the held shortcut.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Avalonia.Media.Imaging;
using Zaltaria.Prodigi.Launcher.Exceptions;
using Zaltaria.Prodigi.Launcher.Models;

namespace Zaltaria.Prodigi.Launcher.Windows.Models;

internal sealed class WindowsExternalApp : IExternalApp, IDisposable
{
    /// <summary>
    /// Equals and GetHashCode use Id, which is Path. Changing Path while the app is in a hashed
    /// collection breaks lookups.
    /// </summary>
    public string Id => Path;

    public required string Name { get; set; }

    public required string Path { get; set; }

    public Bitmap? Icon { get; set; }

    public bool IsPinned { get; set; }

    public IWshShortcut? ShortcutLink { get; set; }

    public void Launch()
    {
        // An empty path does nothing, while a path to a missing file throws
        // AppNotInstalledException.
        if (string.IsNullOrEmpty(Path))
        {
            return;
        }

        if (File.Exists(Path))
        {
            // UseShellExecute lets Windows open non-executable files, such as shortcuts, with
            // their associated handler.
            var info = new ProcessStartInfo(Path) { UseShellExecute = true };
            Process.Start(info);
        }
        else
        {
            throw new AppNotInstalledException(Name, default!);
        }
    }

    /// <summary>
    /// True only when both the shortcut file and the file named by its TargetPath exist.
    /// </summary>
    public bool IsInstalled()
    {
        if (string.IsNullOrEmpty(Path) || !File.Exists(Path))
        {
            return false;
        }

        IWshShell3? shell = null;
        IWshShortcut? link = null;

        try
        {
            shell = (IWshShell3)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00000000-0000-0000-0000-000000000000"))!)!;
            link = (IWshShortcut)shell.CreateShortcut(Path);

            return File.Exists(link.TargetPath);
        }
        finally
        {
            // The finally block releases both COM objects even when CreateShortcut or TargetPath
            // throws.
            if (shell is not null)
            {
                _ = Marshal.FinalReleaseComObject(shell);
            }

            if (link is not null)
            {
                _ = Marshal.FinalReleaseComObject(link);
            }
        }
    }

    public override bool Equals(object? obj) => obj is WindowsExternalApp other && Id == other.Id;

    public override int GetHashCode() => Id.GetHashCode();

    /// <summary>
    /// Dispose releases the icon and the ShortcutLink COM object this instance holds.
    /// </summary>
    public void Dispose()
    {
        Icon?.Dispose();
        if (ShortcutLink is not null)
        {
            _ = Marshal.FinalReleaseComObject(ShortcutLink);
        }
    }
}
