/*
 * Passes the engine controller's list of installed engines through as an already completed task,
 * to fit the asynchronous repository interface.
 */
using Zaltaria.Prodigi.Common.Wrappers.Systems;
using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Prodigi.Launcher.Service.Repositories;

/// <summary>
/// The engine libraries installed on this computer.
/// </summary>
public sealed class DLLRepository(IEnginesInformationController enginesInformationController) : IDLLRepository
{
    /// <summary>
    /// Nothing runs asynchronously here; the list is read before the task is returned.
    /// </summary>
    public Task<IEnumerable<InstalledComponent>> GetInstalledDLLsAsync() =>
        Task.FromResult<IEnumerable<InstalledComponent>>(enginesInformationController.GetInstalledEngines());
}
