/*
 * Contract for looking up and storing crash logs, implemented by CrashLogsRepository.
 */
using Zaltaria.Prodigi.Common.Models.Persistence;

namespace Zaltaria.Prodigi.Launcher.Service.Repositories;

public interface ICrashLogsRepository
{
    Task<bool> CrashLogExistsAsync(CrashLog crashLog);

    Task AddCrashLogAsync(CrashLog crashLog);
}
