/*
 * Contract for listing installed speech voices, implemented by TtsSettingsRepository.
 */
using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Prodigi.Launcher.Service.Repositories;

public interface ITtsSettingsRepository
{
    IEnumerable<InstalledComponent> GetInstalledTtsVoices();
}
