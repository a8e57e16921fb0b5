namespace Zaltaria.Prodigi.Launcher.Service.Workspace;

/// <summary>
/// Background document conversion of the workspace; the launcher registers none.
/// </summary>
public interface IWorkspaceBackgroundDocxService
{
}
