using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Zaltaria.Prodigi.Common.Models.Persistence;
using Zaltaria.Prodigi.ProdigiCommon.Constants;
using Zaltaria.Prodigi.ProdigiCommon.Data.Models;

namespace Zaltaria.Prodigi.ProdigiCommon.Data;

/// <summary>
/// The launcher's SQLite database at ProdigiConstants.DATABASE_PATH.
/// </summary>
public sealed class DataContext : DbContext
{
    public DbSet<ExternalApplicationDAO> ExternalApplications => Set<ExternalApplicationDAO>();

    public DbSet<CrashLog> CrashLogs => Set<CrashLog>();

    public DbSet<SettingValueDAO> SettingValues => Set<SettingValueDAO>();

    public static void With(Action<DataContext> action)
    {
        using var context = new DataContext();
        action(context);
    }

    public static T With<T>(Func<DataContext, T> func)
    {
        using var context = new DataContext();
        return func(context);
    }

    /// <summary>
    /// Creates the database folder when it is missing and tells whether the database file exists.
    /// </summary>
    public bool CheckDatabaseExists()
    {
        Directory.CreateDirectory(ProdigiConstants.DATABASE_FOLDER_PATH);
        return File.Exists(ProdigiConstants.DATABASE_PATH);
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // The migration is written by hand, without a model snapshot.
        optionsBuilder.UseSqlite($"Data Source={ProdigiConstants.DATABASE_PATH}")
                      .ConfigureWarnings(w => w.Ignore(RelationalEventId.PendingModelChangesWarning));
    }
}
