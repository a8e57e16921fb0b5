using System;

/// <summary>
/// Entry point
/// </summary>
internal static class Program
{
    /// <summary>
    /// Application entry point
    /// </summary>
    [STAThread]
    private static void Main(string[] args)
    {
        // STAThread puts this thread in a single-threaded apartment, which COM-based Windows UI
        // components require.
        LauncherStartup.Run(args);
    }
}
