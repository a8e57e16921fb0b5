namespace Zaltaria.Prodigi.ProdigiCommon.Interfaces;

/// <summary>
/// Starts the suite's applications; the launcher's main window takes it for the pages that do.
/// </summary>
public interface IApplicationLauncherService
{
}
