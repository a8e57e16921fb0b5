/*
 * Contract for listing the installed engine libraries, implemented by DLLRepository.
 */
using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Prodigi.Launcher.Service.Repositories;

public interface IDLLRepository
{
    Task<IEnumerable<InstalledComponent>> GetInstalledDLLsAsync();
}
