/*
 * Contract for making a database backup with default options.
 */
namespace Zaltaria.Prodigi.Launcher.Service.Database;

public interface IProdigiDbBackupService
{
    void CreateDatabaseBackupWithDefaults();
}
