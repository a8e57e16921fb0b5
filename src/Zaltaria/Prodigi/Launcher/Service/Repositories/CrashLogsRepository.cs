using Microsoft.EntityFrameworkCore;
using Zaltaria.Prodigi.Common.Models.Persistence;
using Zaltaria.Prodigi.ProdigiCommon.Data;

namespace Zaltaria.Prodigi.Launcher.Service.Repositories;

/// <summary>
/// The crash logs already found, in the database; a log is the same when its application, time and
/// message are.
/// </summary>
public sealed class CrashLogsRepository : ICrashLogsRepository
{
    public async Task<bool> CrashLogExistsAsync(CrashLog crashLog)
    {
        await using var db = new DataContext();
        return await db.CrashLogs.AnyAsync(c => c.ApplicationName == crashLog.ApplicationName
                                                && c.TimeGenerated == crashLog.TimeGenerated
                                                && c.Message == crashLog.Message);
    }

    public async Task AddCrashLogAsync(CrashLog crashLog)
    {
        await using var db = new DataContext();
        db.CrashLogs.Add(crashLog);
        await db.SaveChangesAsync();
    }
}
