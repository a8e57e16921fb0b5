/*
 * Wraps NLog in static methods. Each call builds a log event with the message, an optional
 * exception and a source property, and hands it to a logger named from APP_NAME. Configuration is
 * built on the first write. It always adds a file target for all levels. When UDP_PORT parses as
 * an integer, it also adds a UDP target bound only to the logger named exactly APP_NAME.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using Zaltaria.Prodigi.Common.Wrappers.Storage;
using Zaltaria.Prodigi.Common.Wrappers.Storage.Enums;

namespace Zaltaria.Prodigi.ProdigiCommon.Utils;

/// <summary>
/// The suite's logger: every line goes to the application's log file in the Logs folder and, when
/// UDP_PORT is set, to that UDP port on this machine.
/// </summary>
public static class NLogger
{
    public const string CONSISTENT_USER_REPORT_FOLDER_NAME = "ConsistentUserReport.zip";
    public const string MANUAL_USER_REPORT_FOLDER_NAME = "ManualUserReport.zip";

    /// <summary>
    /// Also serves as the event bus subscriber and sender name. Events whose Sender equals it are
    /// dropped, so each application needs its own name.
    /// </summary>
    public static string APP_NAME = "Prodigi";
    public static string UDP_PORT = string.Empty;

    public enum LogDestination { All, File }

    /// <summary>
    /// Set before Configure runs, so a log call made during configuration does not configure again.
    /// </summary>
    private static bool _configured;

    private static Logger GetLogger(LogDestination destination)
    {
        if (!_configured)
        {
            _configured = true;
            Configure();
        }

        // Example: with APP_NAME "Prodigi", File uses logger "Prodigi.File", which matches only
        // the file rule. All uses "Prodigi", which the UDP rule also matches.
        return LogManager.GetLogger(destination == LogDestination.File ? APP_NAME + ".File" : APP_NAME);
    }

    /// <summary>
    /// Read once, at the first line logged: APP_NAME and UDP_PORT must be set before it.
    /// </summary>
    private static void Configure()
    {
        var config = new LoggingConfiguration();
        const string layout = "${longdate}|${level:uppercase=true}|${event-properties:source}|${message}${onexception:|${exception:format=tostring}}";
        var logsFolder = new LocalApplicationData().GetFolderPath(FolderType.Logs);
        config.AddRuleForAllLevels(new FileTarget("file") { FileName = Path.Combine(logsFolder, APP_NAME + ".log"), Layout = layout });
        // An empty or non-numeric UDP_PORT fails TryParse and leaves only the file target.
        if (int.TryParse(UDP_PORT, out var port))
        {
            // The APP_NAME pattern limits this rule to the logger of exactly that name, so
            // File-destination lines skip UDP.
            config.AddRuleForAllLevels(new NetworkTarget("udp") { Address = $"udp://127.0.0.1:{port}", Layout = layout }, APP_NAME);
        }

        LogManager.Configuration = config;
    }

    public static void Trace(string message, string? source = null) => Write(LogLevel.Trace, message, null, source);

    public static void Debug(string message, string? source = null) => Write(LogLevel.Debug, message, null, source);

    public static void Info(string message, string? source = null) => Write(LogLevel.Info, message, null, source);

    public static void Warn(string message, Exception? exception = null, int level = 0, string? source = null) =>
        Write(LogLevel.Warn, message, exception, source);

    public static void Error(string message, Exception? exception = null, LogDestination destination = LogDestination.All,
        string? source = null, int line = 0) => Write(LogLevel.Error, message, exception, source, destination);

    private static void Write(LogLevel level, string message, Exception? exception, string? source,
        LogDestination destination = LogDestination.All)
    {
        // The source goes into the property that the layout reads as ${event-properties:source}; a
        // null source prints empty.
        var logEvent = LogEventInfo.Create(level, APP_NAME, exception, null, message);
        logEvent.Properties["source"] = source;
        GetLogger(destination).Log(logEvent);
    }
}
