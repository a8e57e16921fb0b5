using Zaltaria.Prodigi.Common.Wrappers.Systems;
using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Prodigi.Launcher.Service.Repositories;

/// <summary>
/// The speech voices installed on this computer.
/// </summary>
public sealed class TtsSettingsRepository(IEnginesInformationController enginesInformationController) : ITtsSettingsRepository
{
    public IEnumerable<InstalledComponent> GetInstalledTtsVoices() => enginesInformationController.GetInstalledVoices();
}
