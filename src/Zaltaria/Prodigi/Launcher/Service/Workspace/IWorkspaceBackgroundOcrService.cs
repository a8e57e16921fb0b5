namespace Zaltaria.Prodigi.Launcher.Service.Workspace;

/// <summary>
/// Background text recognition of the workspace; the launcher registers none.
/// </summary>
public interface IWorkspaceBackgroundOcrService
{
}
