/*
 * Windows process controller: it detects another instance by process name and activates the main
 * window.
 */
using System.Diagnostics;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus;

namespace Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems.Windows;

public sealed class WindowsProcessController : IProcessController
{
    /// <summary>
    /// True when another process of this program runs.
    /// </summary>
    public bool IsAlreadyRunning()
    {
        using var current = Process.GetCurrentProcess();
        // The current process is among those with its name, so a count above one means another
        // instance is running.
        var running = Process.GetProcessesByName(current.ProcessName).Length > 1;
        if (running)
        {
            NLogger.Info($"{current.ProcessName} is already running", nameof(WindowsProcessController));
        }

        return running;
    }

    /// <summary>
    /// Does nothing when no main window is known.
    /// </summary>
    public void ForceCurrentWindowToForeground() => ProdigiFocusDispatcher.MainWindow?.Activate();
}
