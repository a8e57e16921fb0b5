// Stand-in for the Windows system information and event log: OS, CPU and memory come from .NET;
// crash logs are the JSON files ({"ApplicationName", "TimeGenerated", "Message"}) in the folder
// CrashLogsFolder, and a new file there raises EntryWrittenEvent.
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Prism.Events;
using Zaltaria.Prodigi.Common.Models.Persistence;
using Zaltaria.Prodigi.Common.Wrappers.Systems;
using Zaltaria.Prodigi.ProdigiCommon.Events.Systems;

namespace Prodigi.HostServices;

public sealed class OperatingSystemInformationController : IOperatingSystemInformationController
{
    private readonly FileSystemWatcher _watcher;

    public OperatingSystemInformationController(IEventAggregator eventAggregator)
    {
        Directory.CreateDirectory(CrashLogsFolder);
        _watcher = new FileSystemWatcher(CrashLogsFolder, "*.json") { EnableRaisingEvents = true };
        _watcher.Created += (_, _) => eventAggregator.GetEvent<EntryWrittenEvent>().Publish();
        _watcher.Renamed += (_, _) => eventAggregator.GetEvent<EntryWrittenEvent>().Publish();
    }

    public static string CrashLogsFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        "Prodigi", "CrashLogs");

    public string GetOperatingSystemInfo() => RuntimeInformation.OSDescription;

    public string GetCPUInfo()
    {
        var model = File.Exists("/proc/cpuinfo")
            ? File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"))?.Split(':', 2)[1].Trim()
            : null;
        return $"{model ?? RuntimeInformation.ProcessArchitecture.ToString()} ({Environment.ProcessorCount} cores)";
    }

    public RamInfo GetRAMInfo() => new(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes);

    /// <summary>
    /// The crash logs in the folder; a file that is not (yet) a whole log is left for a later call.
    /// </summary>
    public IEnumerable<CrashLog> GetCrashLogs()
    {
        foreach (var file in Directory.GetFiles(CrashLogsFolder, "*.json").Order())
        {
            CrashLog? log = null;
            try
            {
                log = JsonConvert.DeserializeObject<CrashLog>(File.ReadAllText(file));
            }
            catch (Exception ex) when (ex is JsonException or IOException)
            {
            }

            if (log?.ApplicationName is not null)
            {
                yield return log;
            }
        }
    }
}
