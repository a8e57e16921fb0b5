namespace Zaltaria.Prodigi.Launcher.Service.Interfaces;

/// <summary>
/// Scheduler of background jobs; the launcher registers none.
/// </summary>
public interface IQuartzSchedulerService
{
    void Shutdown(bool waitForJobsToComplete);
}
