using Zaltaria.Prodigi.Common.Models.Persistence;

namespace Zaltaria.Prodigi.Common.Wrappers.Systems;

public interface IOperatingSystemInformationController
{
    string GetOperatingSystemInfo();

    string GetCPUInfo();

    RamInfo GetRAMInfo();

    IEnumerable<CrashLog> GetCrashLogs();
}
